using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime;

namespace weldeMex.KS
{
	/// <summary>
	/// Panel overlaying a tree on a time strip. Both fill the panel; the strip paints first and
	/// then asks the tree to paint over it.
	/// </summary>
	public class ksTimeTree : Panel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ksTimeTree()
		{

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			init();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private ksTimeStrip2 ts;
		private ksTree2 tree;

		public ksTimeStrip TimeStrip 
		{
			get { return ts; }
		}

			public ksTree Tree 
			{
				get { return tree; }
			}

	private void init()
	{
		ts = new ksTimeStrip2();
		ts.Parent = this;
		ts.Dock = DockStyle.Fill;

		tree = new ksTree2();
			tree.ts = ts;
			ts.Tree = tree;
				tree.Parent = this;
				tree.Dock = DockStyle.Fill;
				tree.HScroll = false;
				// The tree starts below the strip's scale so rows do not cover it.
				tree.TopSpace = ts.ScaleHeight;

				// The tree's vertical scrollbar is placed on the strip, between the scale and the
				// strip's horizontal scrollbar, and anchored to follow resizing.
				tree.vscroll.Parent = ts;
				tree.vscroll.Location = new Point(ts.Width - tree.vscroll.Width, ts.ScaleHeight);
				tree.vscroll.Height = ts.Height - ts.ScaleHeight - ts.hScroll.Height;
				tree.vscroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
	

		// The strip is redrawn after each tree update, because the tree is drawn as part of the
		// strip's paint.
		tree.OnEndUpdate += delegate(object sender, EventArgs d)
		{
			ts.Invalidate();
		};

		ts.PostPaint += delegate(object sender, PaintEventArgs e)
		{
			tree.doOnPaint(new PaintEventArgs(e.Graphics, new Rectangle(0, 0, tree.Width, tree.Height)));
		};

		// Mouse and key input arrive at the strip and are forwarded so the tree still reacts to
		// them.
		ts.MouseDown += delegate(object sender, MouseEventArgs e)
		{
			tree.doOnMouseDown(e);
		};

		ts.KeyDown += delegate(object sender, KeyEventArgs e)
		{
			tree.doOnKeyDown(e);
		};
	}
	}
}
