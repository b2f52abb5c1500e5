/*
 * A modal wait window that lists the OPC servers of one computer on a separate STA background
 * thread. GetOpcServers starts that thread from the Shown event. When the search ends, the thread
 * passes back to the UI thread and sets DialogResult: OK, or Cancel after an error message box.
 * The caller then reads _servers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using weldeMex.Opc;

namespace weldeMex.ksOpcBrowser
{
	/// <summary>
	/// Окно ожидания поиска OPC серверов на компьютере: поиск идёт в отдельном потоке, окно
	/// закрывается с OK, когда список готов, и с Cancel при ошибке или по кнопке "Отмена".
	/// </summary>
	public class ThreadForm : Form
	{
		/// <summary>
		/// Null if the enumeration threw; an empty list if it returned null.
		/// </summary>
		internal List<ksOpcServer> _servers;

		private string _machineName;
		private Thread _thread;
		private Label label1;
		private ProgressBar progressBar1;
		private Button cancelButton;

		public ThreadForm(string machineName)
		{
			_machineName = machineName;
			InitializeComponent();
			label1.Text = string.Format("Поиск OPC серверов на компьютере {0}...", machineName);
		}

		public DialogResult GetOpcServers()
		{
			_thread = new Thread(search);
			// Because it is a background thread, a search that is still running after Отмена does
			// not keep the process alive.
			_thread.IsBackground = true;
			_thread.SetApartmentState(ApartmentState.STA);
			// The search starts once the window is shown, so its end can always close it.
			Shown += delegate { _thread.Start(); };
			return ShowDialog();
		}

		private void search()
		{
			string error = null;
			try
			{
				ksOpcServer[] servers = ksOpcServer.EnumOpcServers(_machineName);
				_servers = new List<ksOpcServer>();
				if (servers != null) _servers.AddRange(servers);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			try
			{
				BeginInvoke(new MethodInvoker(delegate
				{
					if (error != null)
						MessageBox.Show(this, string.Format("Ошибка при поиске OPC серверов на {0}: {1}", _machineName, error), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					DialogResult = error == null ? DialogResult.OK : DialogResult.Cancel;
				}));
			}
			catch (InvalidOperationException)
			{
				// окно уже закрыто кнопкой "Отмена"
			}
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.progressBar1 = new ProgressBar();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.label1.Location = new Point(12, 12);
			this.label1.Size = new Size(300, 20);
			this.progressBar1.Location = new Point(12, 38);
			this.progressBar1.Size = new Size(300, 16);
			this.progressBar1.Style = ProgressBarStyle.Marquee;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(237, 64);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.Text = "Отмена";
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(324, 96);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Поиск OPC серверов";
			this.ResumeLayout(false);
		}
	}
}
