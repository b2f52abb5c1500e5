/*
 * Shows measurement points in a tree with a grid of ID and type columns, built from a binary
 * stream when the form is constructed. Nodes can be dragged from the tree, and the dragged node is
 * exposed through DraggedNode. The grid's paint handler reads the ID or type from the data
 * attached to each node.
 */
using System;

namespace weldeMex.ksMnemoEdit
{
	public partial class DataBrowser : System.Windows.Forms.Form
	{
		private weldeMexTree _tree;
		private KS.ksGrid _grid;
		private KS.TreeDragger _dragger;

		public KS.ksNode DraggedNode { get { return _dragger.DraggedNode; } }
		public KS.ksTree Tree { get { return _tree; } }

		public DataBrowser(System.IO.BinaryReader reader)
		{
			InitializeComponent();

			ksContainer2 container2 = new ksContainer2();
			container2.Parent = panel2;
			container2.Dock = System.Windows.Forms.DockStyle.Fill;
			container2.SplitterDistance = 300;
			container2.CaptionHeight = 26;
			container2.BottomColor = container2.TopColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);

			// The container's tree is cast to weldeMexTree, whose static checks drive both
			// readNodes and GetStr.
			_tree = (weldeMexTree)container2.Tree;
			_grid = container2.AddGrid(100, 100);
			_grid.AddColumn(1, 50, "ID", System.Drawing.ContentAlignment.TopLeft);
			_grid.AddColumn(2, 70, "Тип", System.Drawing.ContentAlignment.TopLeft);
			_grid.AllowColumnSize = true;
			_grid.CellPaint += new KS.CellPaintEventHandler(grid_CellPaint);

			_dragger = new KS.TreeDragger(_tree);

			readNodes(reader, _tree.Nodes);
		}

		/// <summary>
		/// Stream layout: an Int32 count, then for each node an Int32 image and a string text. A
		/// tag node then reads a UInt16 id and has no children. Any other node reads a byte id if
		/// it is a logic device, then reads its children recursively in the same layout.
		/// </summary>
		private void readNodes(System.IO.BinaryReader reader, KS.ksNodes nodes)
		{
			int length = reader.ReadInt32();
			while (length-- > 0)
			{
				int img = reader.ReadInt32();
				string text = reader.ReadString();
				KS.ksNode node = _tree.Add(nodes.Owner, 0, text, img);
				if (weldeMexTree.IsTag(node))
				{
					node.Data = new ItemData { id = reader.ReadUInt16() };
				}
				else
				{
					if (weldeMexTree.IsLogicDevice(node))
					{
						node.Data = new DeviceData { id = reader.ReadByte() };
					}
					readNodes(reader, node.Children);
				}
			}
		}

		private void closeButton_Click(System.Object sender, System.EventArgs e)
		{
			Close();
		}

		private void grid_CellPaint(object sender, KS.CellPaintEventArgs e)
		{
			// When GetStr returns null the cell is left blank.
			string str = GetStr(e.Node, e.Column);
			if (str != null)
			{
				_grid.DrawString(str,
					e.Rect,
					System.Drawing.ContentAlignment.MiddleRight,
					true,
					this.Font,
					e.Node.Focused && e.Column.Focused ? System.Drawing.Brushes.White : System.Drawing.Brushes.Black,
					e.Graphics);
			}
		}

		/// <summary>
		/// Column 1 shows the id of a device or tag. Column 2 shows the type of a tag, taken from
		/// ItemData.getType. Every other case returns null.
		/// </summary>
		internal string GetStr(KS.ksNode node, KS.GridColumn column)
		{
			if (node != null)
			{
				switch (column.ID)
				{
					case 1:
						if (weldeMexTree.IsLogicDevice(node)) return ((DeviceData)node.Data).id.ToString();
						if (weldeMexTree.IsTag(node)) return ((ItemData)node.Data).id.ToString();
						break;
					case 2:
						if (weldeMexTree.IsTag(node)) return ItemData.getType(((ItemData)node.Data).id);
						break;
				}
			}
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
	}
}
