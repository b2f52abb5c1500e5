/*
 * Starts a drag-and-drop of a tree node only after the mouse, pressed on that node's icon or text,
 * has moved more than DragLimit pixels. MouseDown records the press point and the candidate node.
 * MouseMove checks the button, the distance and the selection, lets PreDrag subscribers cancel,
 * then runs DoDragDrop while DraggedNode exposes the node.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.KS
{
	public delegate void NodeCancelEventHandler(object sender, NodeCancelEventArgs e);

	public class TreeDragger : IDisposable
	{
		#region Variables

		private ksTree _tree;
		private ksNode _dragNode;
		private ksNode _downNode;

		private int _downX;
		private int _downY;

		#endregion

		/// <summary>Узел, который перетаскивается мышью </summary>
		public ksNode DraggedNode
		{
			get
			{
				return _dragNode;
			}
		}

		/// <summary>Расстояние, с которого начинается перенос</summary>
		public int DragLimit { get; set; }


		/// <summary>
		/// Subscribes to the tree's mouse events, so Dispose must be called to detach them;
		/// DragLimit defaults to 5 pixels.
		/// </summary>
		public TreeDragger(ksTree tree)
		{
			_tree = tree;
			_tree.MouseDown += new MouseEventHandler(tree_MouseDown);
			_tree.MouseMove += new MouseEventHandler(tree_MouseMove);
			DragLimit = 5;
		}

		public void Dispose()
		{
			// Removing a new delegate instance works because delegates for the same method and
			// target compare equal.
			_tree.MouseMove -= new MouseEventHandler(tree_MouseMove);
			_tree.MouseDown -= new MouseEventHandler(tree_MouseDown);
		}

		private void tree_MouseDown(object sender, MouseEventArgs e)
		{
			// Clears both nodes first, so a press outside any node's icon-to-text span cannot
			// reuse an earlier candidate.
			_downNode = _dragNode = null;
			_downX = e.X;
			_downY = e.Y;
			ksNode node = _tree.GetNodeAt(e.Y);
			_tree.FocusedNode = node;
			// Stops when the tree did not take the new focus or the press hit no node.
			if (_tree.FocusedNode != node || node == null) return;
			NodeGeometry geom = node.GetGeometry();
			// Only a press from the icon's left edge up to, but not including, the text's right
			// edge arms a drag.
			if (e.X < geom.Icon.Left || e.X >= geom.Text.Right)
				return;

			_downNode = node;
		}

		public event NodeCancelEventHandler PreDrag;

		private void tree_MouseMove(object sender, MouseEventArgs e)
		{
			ksNode down = _downNode;
			if (down == null) return;
			if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
				return;

			// With DragLimit 5, a move of 6 pixels on either axis starts the drag; 5 on both does
			// not.
			if (!ExceedDragMin(e.X - _downX, e.Y - _downY))
				return;

			// While a selection exists, only a node that belongs to it may be dragged.
			if (_tree.Selected.Count > 0 && !down.Selected)
				return;

			NodeCancelEventArgs args = new NodeCancelEventArgs(down);
			if (PreDrag != null)
				PreDrag(_tree, args);

			if (args.Cancel)
				return;

			// DoDragDrop blocks until the drop ends, so DraggedNode is non-null only for handlers
			// that run during the drag.
			_dragNode = down;
			_tree.DoDragDrop(down, DragDropEffects.Copy | DragDropEffects.Move);
			_dragNode = null;
		}

		private bool ExceedDragMin(int dx, int dy)
		{
			return Math.Abs(dx) > DragLimit || Math.Abs(dy) > DragLimit;
		}
	}
}
