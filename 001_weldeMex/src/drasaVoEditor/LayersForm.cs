/*
 * Shows a draft's layers as a flat list of tree nodes beside a grid of per-layer columns, and
 * turns clicks, in-place edits and toolbar buttons into layer commands committed through the
 * current DraftEdit. GetLayers builds one node per layer in list order, and every handler maps a
 * node back to its layer by that same index, so the two orders must match. Ctrl+Z and Ctrl+Y drive
 * the DraftEdit's undo stack while no node is being edited, and Escape closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using weldeMex.drasaVo;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor
{
	public class LayersForm : Form
	{
		internal ksTree _tree;
		internal ksGrid _grid;
		private Editor _editor;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton newButton;
		private System.Windows.Forms.ToolStripButton deleteButton;
		private System.Windows.Forms.ToolStripButton editButton;
		private System.Windows.Forms.ToolStripButton upButton;
		private System.Windows.Forms.ToolStripButton downButton;
		private Panel panel1;
		internal ksContainer ksContainer1;
		private Panel panel2;
		private Panel panel3;
		private ColorDialog _colorDialog;

		internal LayersForm(Editor editor)
		{
			_colorDialog = new ColorDialog();
			InitializeComponent();
			_editor = editor;

			// With zero indent and no lines, the tree reads as a flat list.
			_tree = ksContainer1.Tree;
			_tree.DrawLines = false;
			_tree.Indent = 0;
			// A finished in-place edit becomes a LayerRenameCommand, so renames are undoable like
			// the other layer changes.
			_tree.PostEdit += delegate(Object sender, NodeEditedEventArgs e)
				{
					new LayerRenameCommand(GetLayer(e.Node), DraftEdit, e.Text).Commit();
				};

			_grid = ksContainer1.AddGrid(50, 50);
			_grid.FocusColor = Color.White;
			// Column IDs 1 to 5 are the keys that CellPaint and CellClick switch on, and each
			// header breaks across two lines with \r\n.
			AddColumn(1, 33, "Теку-\r\nщий");
			AddColumn(2, 37, "Види-\r\nмый");
			AddColumn(3, 53, "Выби-\r\nраемый");
			AddColumn(4, 35, "Цвет линий");
			AddColumn(5, 46, "Прими-\r\nтивов");

			_grid.CellPaint += new CellPaintEventHandler(LayersGrid_CellPaint);
			_grid.CellClick += new CellMouseEventHandler(LayersGrid_CellClick);

			KeyPreview = true;
			this.KeyDown += delegate(object sender, KeyEventArgs e)
				{
					// Keys pressed during a rename do not undo, redo or close the form.
					if (!_tree.IsEditing)
					{
						switch (e.KeyCode)
						{
							case Keys.Z:
								if (e.Control) DraftEdit.UndoRedo.Undo();
								break;
							case Keys.Y:
								if (e.Control) DraftEdit.UndoRedo.Redo();
								break;
							case Keys.Escape:
								Close();
								break;
						}
					}
				};
			this.toolStrip.MouseMove += delegate(object sender, MouseEventArgs e)
			{
				Focus();
			};
		}

		/// <summary>
		/// Clears and refills the tree in draft.Layers order, so node index i then stands for layer
		/// i.
		/// </summary>
		public void GetLayers(Draft draft)
		{
			_tree.BeginUpdate();
			_tree.Nodes.Clear();
			foreach (Layer layer in draft.Layers)
			{
				_tree.Add(null, 0, layer.Name, 0);
			}
			_tree.EndUpdate();
		}

		private void AddColumn(int id, int width, string text)
		{
			_grid.AddColumn(id, width, text, ContentAlignment.TopCenter, null);
		}

		/// <summary>
		/// This relies on the node index being equal to the layer's list index, as set up by
		/// GetLayers.
		/// </summary>
		private Layer GetLayer(ksNode node)
		{
			return DraftEdit.Draft.Layers[node.Index];
		}

		private void LayersGrid_CellPaint(object sender, CellPaintEventArgs e)
		{
			if (e.Node != null)
			{
				Layer layer = GetLayer(e.Node);
				switch (e.Column.ID)
				{
					case 4:
						e.Rect.Width -= 1;
						e.Rect.Height -= 1;
						using (Brush brush = new SolidBrush(layer.Color))
						{
							e.Graphics.FillRectangle(brush, e.Rect);
						}
						break;
					case 5:
						_grid.DrawString(layer.Count.ToString(), e.Rect, ContentAlignment.MiddleRight, true, _grid.Font, Brushes.Black, e.Graphics);
						break;
					default:
						// Columns 1 to 3 draw a checkbox. Column 1 is checked only for the
						// DraftEdit's current layer, and columns 2 and 3 mirror the layer's
						// Visible and Selectable flags.
						bool isChecked = false;
						switch (e.Column.ID)
						{
							case 1:
								isChecked = DraftEdit.CurrentLayerIndex == e.Node.Index;
								break;
							case 2:
								isChecked = layer.Visible;
								break;
							case 3:
								isChecked = layer.Selectable; 
								break;
						}
						_grid.DrawCheckBox(e.Rect, isChecked, Pens.Black, true, ContentAlignment.MiddleCenter, e.Graphics);
						break;
				}
			}
		}

		private void LayersGrid_CellClick(object sender, CellMouseEventArgs e)
		{
			if (e.Node != null)
			{
				Layer layer = GetLayer(e.Node);
				switch (e.Column.ID)
				{
					case 1:
						new LayerCurrentCommand(layer, DraftEdit).Commit();
						break;
					case 2:
						// The current layer must stay visible, so a click on its visibility cell
						// shows a message instead of committing a command.
						if (DraftEdit.CurrentLayerIndex == e.Node.Index)
							MessageBox.Show("Текущий слой не может быть невидимым");
						else
							new LayerPropertyCommand(layer, DraftEdit, true).Commit();
						break;
					case 3:
						// This uses the same command type as column 2, but with false, for the
						// selectable column.
						new LayerPropertyCommand(layer, DraftEdit, false).Commit();
						break;
					case 4:
						// The dialog opens on the layer's colour; cancelling leaves the layer
						// unchanged and creates no command.
						_colorDialog.Color = layer.Color;
						if (_colorDialog.ShowDialog() == DialogResult.OK)
						{
							new LayerColorCommand(layer, DraftEdit, _colorDialog.Color).Commit();
						}
						break;
				}
			}
		}

		private void newButton_Click(object sender, EventArgs e)
		{
			// The default name counts the existing layers: with 3 layers, the new one is named
			// "Слой 4".
			new LayerAddCommand(new Layer() { Name = "Слой " + (DraftEdit.Draft.Layers.Count + 1).ToString() }, DraftEdit).Commit();
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			if (_tree.FocusedNode != null)
			{
				// A lone layer is never removed; the user is offered to clear it instead, so the
				// draft keeps at least one layer.
				if (_tree.Nodes.Count == 1)
				{
					if (MessageBox.Show("Единственный слой удалить невозможно. Очистить его?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						new LayerClearCommand(DraftEdit.Draft.Layers[0], DraftEdit).Commit();
					}
				}
				else if (MessageBox.Show("Действительно удалить выбранный слой?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					new LayerRemoveCommand(GetLayer(_tree.FocusedNode), DraftEdit).Commit();
				}
			}
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			if (_tree.FocusedNode != null)
			{
				_tree.FocusedNode.Edit();
			}
		}

		private void upButton_Click(object sender, EventArgs e)
		{
			if (_tree.FocusedNode == null)
				return;
			int index = _tree.FocusedNode.Index;
			if (index > 0)
			{
				new LayerUpDownCommand(DraftEdit.Draft.Layers[index], DraftEdit, true).Commit();
			}
		}

		private void downButton_Click(object sender, EventArgs e)
		{
			if (_tree.FocusedNode == null)
				return;
			Layers layers = DraftEdit.Draft.Layers;
			int index = _tree.FocusedNode.Index;
			// Only layers above the last one can move down; with 4 layers, index 3 is rejected.
			if (index < layers.Count - 1)
			{
				new LayerUpDownCommand(layers[index], DraftEdit, false).Commit();
			}
		}

		/// <summary>
		/// This is read from the editor on each access, so the form follows whichever DraftEdit the
		/// editor holds at that moment.
		/// </summary>
		private DraftEdit DraftEdit
		{
			get { return _editor.DraftEdit; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ksContainer1 = new weldeMex.KS.ksContainer(this.components);
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.newButton = new System.Windows.Forms.ToolStripButton();
			this.deleteButton = new System.Windows.Forms.ToolStripButton();
			this.editButton = new System.Windows.Forms.ToolStripButton();
			this.upButton = new System.Windows.Forms.ToolStripButton();
			this.downButton = new System.Windows.Forms.ToolStripButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.ksContainer1.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ksContainer1
			// 
			this.ksContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ksContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ksContainer1.BottomColor = System.Drawing.SystemColors.Control;
			this.ksContainer1.CaptionHeight = 28;
			this.ksContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.ksContainer1.Location = new System.Drawing.Point(1, 22);
			this.ksContainer1.Name = "ksContainer1";
			this.ksContainer1.Size = new System.Drawing.Size(302, 172);
			this.ksContainer1.SplitterDistance = 92;
			this.ksContainer1.SplitterWidth = 1;
			this.ksContainer1.TabIndex = 0;
			this.ksContainer1.TopColor = System.Drawing.SystemColors.Control;
			// 
			// toolStrip
			// 
			this.toolStrip.AutoSize = false;
			this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
			this.toolStrip.ImageScalingSize = new System.Drawing.Size(10, 10);
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.newButton,
				this.deleteButton,
				this.editButton,
				this.upButton,
				this.downButton});
			this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			this.toolStrip.Location = new System.Drawing.Point(0, 2);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip.Size = new System.Drawing.Size(304, 17);
			this.toolStrip.TabIndex = 1;
			this.toolStrip.Text = "toolStrip";
			// 
			// newButton
			// 
			this.newButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.newButton.Image = global::weldeMex.Properties.Resources._new;
			this.newButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(23, 14);
			this.newButton.Text = "Создать новый слой";
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			// 
			// deleteButton
			// 
			this.deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.deleteButton.Image = global::weldeMex.Properties.Resources._delete;
			this.deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(23, 14);
			this.deleteButton.Text = "Удалить выбранныый слой";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// editButton
			// 
			this.editButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editButton.Image = global::weldeMex.Properties.Resources._edit;
			this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.editButton.Name = "editButton";
			this.editButton.Size = new System.Drawing.Size(23, 14);
			this.editButton.Text = "Переименовать выбранный слой";
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// upButton
			// 
			this.upButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.upButton.Image = global::weldeMex.Properties.Resources.up;
			this.upButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.upButton.Name = "upButton";
			this.upButton.Size = new System.Drawing.Size(23, 14);
			this.upButton.Text = "Переместить выбранный слой выше";
			this.upButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downButton
			// 
			this.downButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.downButton.Image = global::weldeMex.Properties.Resources.down;
			this.downButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.downButton.Name = "downButton";
			this.downButton.Size = new System.Drawing.Size(23, 14);
			this.downButton.Text = "Переместить выбранный слой ниже";
			this.downButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.ksContainer1);
			this.panel1.Controls.Add(this.toolStrip);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(306, 199);
			this.panel1.TabIndex = 37;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.SystemColors.ButtonShadow;
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 19);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(304, 2);
			this.panel3.TabIndex = 3;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.ButtonShadow;
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(304, 2);
			this.panel2.TabIndex = 2;
			// 
			// LayersForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(306, 199);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "LayersForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Слои";
			this.ksContainer1.ResumeLayout(false);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
