/*
 * Runs a caller's delegate on a worker thread while a borderless modal dialog with a cycling
 * progress bar is shown, then returns the delegate's outcome. Each static entry point builds a
 * form, stores the delegate in a field, starts the thread and blocks in ShowDialog. The worker
 * waits until the form is visible, runs the delegate, stores its result or an exception flag, and
 * posts DialogResult to close the dialog. A one-second timer moves the bar and closes the dialog
 * if the worker has already ended.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace weldeMex
{
	/// <summary>
	/// Summary description for WaitForm.
	/// </summary>
	public class WaitForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set before ShowDialog runs the message loop, so the timer's IsAlive check finds it
		/// assigned.
		/// </summary>
		Thread _thread;
		WaitFormDelegate _proc;
		WaitBoolDelegate _boolProc;
		WaitIntDelegate _intProc;
		WaitObjDelegate _objProc;

		/// <summary>
		/// Written by the worker before its close request is posted, and read by the static methods
		/// only after ShowDialog returns.
		/// </summary>
		bool _exception;
		bool _boolResult;
		int _intResult;
		object _objResult;

        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;
        private IContainer components;

		//---------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------
		public WaitForm() 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			CreateHandle(); // the worker posts its result to it even before ShowDialog runs
		}

		public static bool Run(WaitFormDelegate proc) {
			using (WaitForm waitform = new WaitForm()) {
				waitform.run(proc);
				// Run reports a failed delegate as false instead of throwing.
				return !waitform._exception;
			}
		}

		public static bool AskBool(WaitBoolDelegate proc) {
			using (WaitForm waitform = new WaitForm()) {
				waitform.askBool(proc);
				if (waitform._exception) {
					// The thrown exception is a new, empty one, so the delegate's original
					// exception and message are lost.
					throw (new System.Exception());
				}
				return waitform._boolResult;
			}
		}

		public static int AskInt(WaitIntDelegate proc) {
			using (WaitForm waitform = new WaitForm()) {
				waitform.askInt(proc);
				if (waitform._exception) {
					throw (new System.Exception());
				}
				return waitform._intResult;
			}
		}

		public static object AskObject(WaitObjDelegate proc) {
			using (WaitForm waitform = new WaitForm()) {
				waitform.askObj(proc);
				if (waitform._exception) {
					throw(new System.Exception());
				} else {
					return waitform._objResult;
				}
			}
		}

		private void run(WaitFormDelegate proc) {
			_proc = proc;
			_thread = new Thread(new ThreadStart(doProc));
			_thread.Start();
			// Blocks until the worker's posted DialogResult or the timer ends the modal loop.
			ShowDialog();
        }

		private void askBool(WaitBoolDelegate proc) {
			_boolProc = proc;
			_thread = new Thread(new ThreadStart(_askBool));
			_thread.Start();
			ShowDialog();
		}

		private void askInt(WaitIntDelegate proc) {
			_intProc = proc;
			_thread = new Thread(new ThreadStart(_askInt));
			_thread.Start();
			ShowDialog();
		}

		private void askObj(WaitObjDelegate proc) {
			_objProc = proc;
			_thread = new Thread(new ThreadStart(_askObj));
			_thread.Start();
			ShowDialog();
		}

		private void timer1_Tick(object sender, System.EventArgs e) {
			// A task that ended before ShowDialog began had its DialogResult reset by it: close now.
			if (!_thread.IsAlive) DialogResult = DialogResult.OK;
			// The bar cycles through 1 to 10 and wraps. It starts at 10, so the ticks show 1, 2,
			// …, 10, then 1 again.
			if (progressBar1.Value == 10) {
				progressBar1.Value = 1;
			} else {
				progressBar1.Value += 1;
			}
		}

		private void doProc() {
			_exception = false;
			// Waits until ShowDialog has shown the form, so a fast task does not set DialogResult
			// before ShowDialog resets it (the dialog would then never close).
			while (!Visible) Thread.Sleep(20);
			if (_proc != null) {
				try {
					_proc();
				} catch (System.Exception) {
					_exception = true;
				}
			}
			// Setting DialogResult is what ends ShowDialog. It is posted to the dialog's thread: set
			// from the worker, Mono's modal loop would not wake up for it.
			BeginInvoke((MethodInvoker)delegate { DialogResult = DialogResult.OK; });
		}

		private void _askBool() {
			// Same sequence as doProc. If _boolProc is null, nothing runs, no exception is
			// flagged, and AskBool returns false.
			_exception = false;
			while (!Visible) Thread.Sleep(20);
			if (_boolProc != null) {
				try {
					_boolResult = _boolProc();
				} catch {
					_exception = true;
				}
			}
			BeginInvoke((MethodInvoker)delegate { DialogResult = DialogResult.OK; });

		}

		private void _askInt() {
			// With a null _intProc, AskInt returns 0.
			_exception = false;
			while (!Visible) Thread.Sleep(20);
			if (_intProc != null) {
				try {
					_intResult = _intProc();
				} catch {
					_exception = true;
				}
			}
			BeginInvoke((MethodInvoker)delegate { DialogResult = DialogResult.OK; });
		}
		private void _askObj() {
			// With a null _objProc, AskObject returns null.
			_exception = false;
			while (!Visible) Thread.Sleep(20);
			if (_objProc != null) {
				try {
					_objResult = _objProc();
				} catch (System.Exception) {
					_exception = true;
				}
			}
			BeginInvoke((MethodInvoker)delegate { DialogResult = DialogResult.OK; });
		}


		/// <summary>
		/// Disposing components also releases timer1, which was created inside that container.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if ( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 9);
            this.progressBar1.Maximum = 10;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(160, 23);
            this.progressBar1.TabIndex = 2;
            this.progressBar1.Value = 10;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // WaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(183, 41);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WaitForm";
            this.ResumeLayout(false);
		}
	}
}
