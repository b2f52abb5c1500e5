/*
 * Tool window that shows and edits the properties of the selected entities in a tree with one
 * value column. OnSelectionChange rebuilds one root node per selected entity, and OnPropertyChange
 * refreshes only the background and polyline nodes; Command.UpdateView calls one or the other.
 * Value cells are painted from a Property: either the one held in the node or the shared
 * Property.Properties[id] instance loaded from the node's root entity. Editing starts from a
 * click, a double-click or a key and goes through PropertyEditor. PreTextEdit confines the cursor
 * to the cell, and PostEdit releases it, updates dependent nodes and repaints the draft.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.drasaVo;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class SelectedForm : Form
    {
        private weldeMex.KS.ksTree _tree;

        private weldeMex.KS.ksGrid _grid;

        /// <summary>
        /// Node being edited. EditProperty sets it, and PreTextEdit and PostEdit read it later.
        /// </summary>
        protected weldeMex.KS.ksNode _editedNode;

        private System.ComponentModel.IContainer components;

        internal weldeMex.KS.ksContainer ksContainer2;

        public weldeMex.drasaVoEditor.Editor Editor
        {
            get;
            set;
        }

        protected weldeMex.drasaVoEditor.DraftEdit DraftEdit
        {
            get
            {
                return Editor.DraftEdit;
            }
        }

        private weldeMex.drasaVoEditor.PropertyEditor PropertyEditor
        {
            get;
            set;
        }

        /// <summary>
        /// Editor is assigned before InitGrid, which reads Editor.DraftEdit to configure
        /// PropertyEditor.
        /// </summary>
        internal SelectedForm(weldeMex.drasaVoEditor.Editor editor)
        {
            InitializeComponent();
            Editor = editor;
            Property.Init();
            InitTree();
            InitGrid();
        }

        public virtual void OnSelectionChange()
        {
            // Rebuilds all nodes between BeginUpdate and EndUpdate; each selected entity gets one
            // root node, which is expanded only when exactly one entity is selected.
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            foreach (weldeMex.drasaVo.Entity entity in DraftEdit.Selection)
            {
                weldeMex.KS.ksNode orCreateNode = _tree.Add(null, 0, entity.Name, 0);
                PropertyTree.Instance.EntityToNode(DraftEdit, entity, orCreateNode);
                if (DraftEdit.Selection.Count == 1)
                {
                    orCreateNode.Expand(false);
                }
            }
            _tree.EndUpdate();
            // The title shows the selection count; for example, three selected entities give
            // "(3)".
            Text = string.Format("Свойства выбранных элементов ({0})", DraftEdit.Selection.Count);
        }

        public virtual void OnPropertyChange()
        {
            _tree.BeginUpdate();

            // Root nodes carry their entity in Data. Only the background nodes, and for a Pline
            // the visibility of last-segment parameters, are refreshed here, not the whole tree.
            foreach (weldeMex.KS.ksNode ksNode in _tree.Nodes)
            {
                weldeMex.drasaVo.Entity entity = (weldeMex.drasaVo.Entity)ksNode.Data;
                PropertyTree.Instance.ShowBackground(DraftEdit, _tree, entity);
                Pline pline = entity as Pline;
                if (pline != null)
                {
                    PropertyTree.Instance.SetPlineLastSegmentParamsVisibility(DraftEdit, _tree, pline);
                }
            }
            _tree.EndUpdate();
        }

        public bool IsEditing()
        {
            // True while the grid's edit box exists and is visible.
            return _grid.editBox != null && _grid.editBox.Visible;
        }

        protected virtual void grid_CellPaint(object sender, CellPaintEventArgs e)
        {
            // Root rows (level 0) show only the entity name, so no value is painted for them.
            if (e.Node == null || e.Node.Level == 0)
                return;
            weldeMex.drasaVo.Entity entity = GetEntity(e.Node);
            int num = e.Node.ID;

            // Nodes with ID 0 carry their own Property in Data and are rendered as they are.
            if (num == 0)
            {
                Property data = e.Node.Data as Property;
                if (data != null)
                {
                    PropertyRender.Instance.Render(_grid, e.Graphics, data, e.Rect, e.Node.Focused);
                }
                return;
            }
            // The Properties entry is one shared instance per ID, so it is loaded from this row's
            // entity on every paint before drawing.
            Property property = Property.Properties[num];//собираем свойства по ID
            if (property == null)//если свойства нет - выходим из метода
                return;
            switch (num)
            {
                case Property.ID_POINT:
                case Property.ID_POINT_X:
                case Property.ID_POINT_Y:
                case Property.ID_BACKGROUND_PATH_GRADIENT_COLOR:
                case Property.ID_PLINE_SEGMENT_BULGE:
                case Property.ID_PLINE_SEGMENT_START_WIDTH:
                case Property.ID_PLINE_SEGMENT_END_WIDTH:
                case Property.ID_PLINE_SEGMENT_RADIUS:
                    // For these IDs the node's Tag is handed to the shared property before
                    // GetValue reads the value from the entity.
                    property.Tag = e.Node.Tag;
                    break;
                case Property.ID_BACKGROUND_PATH_GRADIENT_CENTER:
                    break;
                case Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_X:
                    break;
                case Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_Y:
                    break;
            }
            property.GetValue(property, entity);//задаем свойствам значения в соответствии с ID
            // For ID_FOREGROUND_PEN, the boolean read from the entity is negated before display.
            if (num == Property.ID_FOREGROUND_PEN)//ID свойства "Видимость"
            {
                ((PropertyBool)property).Value = !((PropertyBool)property).Value;
            }
            // Multi-line text is shortened by TrimMultiText and drawn as a plain string.
            if (entity is MultiString && num == Property.ID_STRING)//ID свойства "Текст"
            {
                string text = PropertyRender.Instance.TrimMultiText(property.ToString());
                PropertyRender.Instance.DrawString(e.Graphics, e.Rect, text, e.Node.Focused, _grid);
                return;
            }
            switch (property.ID)
            {
                case Property.ID_PLINE_SEGMENT_BULGE:
                case Property.ID_PLINE_SEGMENT_RADIUS:
                    // A NaN value leaves the cell empty, because break skips every drawing call;
                    // any other value is printed with Editor.NumberFormat.
                    float singleValue = ((PropertySingle)property).Value;
                    if (Single.IsNaN(singleValue))
                        break;
                    PropertyRender.Instance.DrawString(e.Graphics, e.Rect, singleValue.ToString(Editor.NumberFormat), e.Node.Focused, _grid);
                    return;
                // Foreground and background group rows get no value drawn.
                case Property.ID_FOREGROUND:
                    break;
                case Property.ID_BACKGROUND:
                    break;
                default:
                    PropertyRender.Instance.Render(_grid, e.Graphics, property, e.Rect, e.Node.Focused);
                    break;
            }
        }

        protected virtual void grid_CellClick(object sender, CellMouseEventArgs e)
        {
            if (e.Node != null)
            {
                // Editing starts on a click into a cell whose row and column already have focus,
                // or on a double-click.
                if ((e.Node.Focused && e.Column.Focused) || e.Clicks == 2)
                {
                    EditProperty(e.Node);
                }
            }
        }

        protected virtual void grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Shared by the tree and the grid. Enter, Space and F2 edit the focused node, Escape
            // closes the form, and Ctrl+Z or Ctrl+Y go to the draft's undo history. Modifiers must
            // equal Control exactly, so Ctrl+Shift+Z is ignored.
            switch (e.KeyCode)
            {
                case Keys.Return:
                case Keys.Space:
                case Keys.F2:
                    EditProperty(_tree.FocusedNode);
                    break;
                case Keys.Escape:
                    Close();
                    break;
                case Keys.Z:
                    if (e.Modifiers == Keys.Control)
                    {
                        DraftEdit.UndoRedo.Undo();
                    }
                    break;
                case Keys.Y:
                    if (e.Modifiers == Keys.Control)
                    {
                        DraftEdit.UndoRedo.Redo();
                    }
                    break;
            }
        }

        protected virtual void tree_PreCollapse(object sender, NodeCancelEventArgs e)
        {
            // With exactly one entity selected, the foreground and background group nodes cannot
            // be collapsed.
            if (DraftEdit.Selection.Count == 1 && (e.Node.ID == Property.ID_FOREGROUND ||
                                            e.Node.ID == Property.ID_BACKGROUND ||
                                            e.Node.ID == Property.ID_BACKGROUND_HATCH ||
                                            e.Node.ID == Property.ID_BACKGROUND_TEXTURE ||
                                            e.Node.ID == Property.ID_BACKGROUND_GRADIENT ||
                                            e.Node.ID == Property.ID_BACKGROUND_PATH_GRADIENT))
            {
                e.Cancel = true;
            }
        }

        protected virtual void EditProperty(weldeMex.KS.ksNode node)
        {
            // IsEditable rejects null nodes, root nodes and the foreground/background group nodes.
            if (!IsEditable(node))
                return;
            // Stored for PreTextEdit and PostEdit, which run later through PropertyEditor's
            // callbacks.
            _editedNode = node;
            weldeMex.drasaVo.Entity entity = GetEntity(node);
            weldeMex.drasaVo.Property property = node.Data as Property;
            // Rows without their own Property use the shared instance for their ID, loaded with
            // the node's Tag and entity in the same way as in grid_CellPaint.
            if (property == null)
            {
                property = Property.Properties[_editedNode.ID];
                property.Tag = _editedNode.Tag;
                property.GetValue(property, entity);
            }
            PropertyEditor.EditProperty(property, entity, node, _grid.Columns[0]);
        }

        private void InitTree()
        {
            _tree = ksContainer2.Tree;
            _tree.RowClickFocus = true;
            _tree.UseTextRenderer = true;
            NodeStyle nodeStyle = new NodeStyle();
            nodeStyle.FontColor = Color.Black;
            _tree.Styles.Add(nodeStyle);
            _tree.KeyDown += new KeyEventHandler(grid_KeyDown);
            _tree.PreCollapse += new NodeCancelEventHandler(tree_PreCollapse);
            // Draws the expand or collapse glyph from KS.Images, depending on whether the node is
            // expanded.
            _tree.PlusMinusDraw += new NodePlusMunusDrawEventHandler((object sender, NodePlusMinusDrawEventArgs e) => e.Graphics.DrawImage(e.Node.Expanded ? KS.Images.minus : KS.Images.plus, e.PlusMinusRect.Location));
        }

        private void InitGrid()
        {
            // The grid is added to the same container as the tree; ksContainer2_Panel2_SizeChanged
            // keeps its single value column sized to the panel.
            _grid = ksContainer2.AddGrid(50, 50);
            _grid.AddColumn(1, 90, "Значение", ContentAlignment.TopCenter, null);
            _grid.AllowColumnSize = true;
            PropertyEditor = new weldeMex.drasaVoEditor.PropertyEditor(_grid)
            {
                DraftEdit = Editor.DraftEdit,
                PostEdit = new Action(PostEdit),
                PreTextEdit = new Action(PreTextEdit)
            };
            _grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
            _grid.CellClick += new CellMouseEventHandler(grid_CellClick);
            _grid.KeyDown += new KeyEventHandler(grid_KeyDown);
            // Completed grid edits go to PropertyEditor.grid_PostEdit, and cancelling an edit
            // releases the cursor clip set by PreTextEdit.
            _grid.PostEdit += new EditedEventHandler(PropertyEditor.grid_PostEdit);
            _grid.CancelEdit += ((sender, e) => Cursor.Clip = Rectangle.Empty);
        }

        private void PreTextEdit()
        {
            // Converts the edited cell's rectangle to screen coordinates and confines the cursor
            // to it while text is being edited.
            Rectangle rectangle = _grid.CellRect(_grid.Columns[0], _editedNode);
            rectangle.Location = _grid.PointToScreen(rectangle.Location);
            Cursor.Clip = rectangle;
        }

        private void PostEdit()
        {
            Cursor.Clip = Rectangle.Empty;//возвращает курсор обратно
            weldeMex.drasaVo.Entity entity = GetEntity(_editedNode);
            // Refreshes the tree parts that depend on the edited value. A change of background
            // type rebuilds the background nodes, a texture image resizes its row, a path-gradient
            // color count rebuilds the surround-color nodes, and ID 0 rows are resized as font
            // nodes.
            switch (_editedNode.ID)//ID редактируемой ноды
            {
                case Property.ID_BACKGROUND_DEFAULT:
                case Property.ID_BACKGROUND_SOLID:
                case Property.ID_BACKGROUND_HATCH:
                case Property.ID_BACKGROUND_TEXTURE:
                case Property.ID_BACKGROUND_GRADIENT:
                case Property.ID_BACKGROUND_PATH_GRADIENT:
                case Property.ID_BACKGROUND_WINDOW: PropertyTree.Instance.ShowBackground(DraftEdit, _tree, entity);
                    break;
                case Property.ID_BACKGROUND_TEXTURE_IMAGE:
                    _tree.BeginUpdate();
                    PropertyTree.Instance.SetTextureNodeHeight(_editedNode);
                    _tree.EndUpdate();
                    break;
                case Property.ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT:
                    PropertyTree.Instance.SetPathSurroundColorsNodes(_tree, entity);
                    break;
                case 0:
                    PropertyTree.Instance.SetFontNodeHeight(_editedNode);
                    break;
                //------------------------------свойства, которые ничего не делают----------------------//
                case Property.ID_BACKGROUND_SOLID_COLOR:
                    break;
                case Property.ID_BACKGROUND_HATCH_BACKCOLOR:
                    break;
                case Property.ID_BACKGROUND_HATCH_STYLE:
                    break;
                case Property.ID_BACKGROUND_HATCH_FORECOLOR:
                    break;
            }
            // Every edit ends with a repaint of the draft and the grid, whichever branch ran.
            Editor.DraftEdit.NeedsRefresh = true;
            Editor.DraftEdit.Control.Invalidate();
            _grid.Invalidate();
        }

        private weldeMex.drasaVo.Entity GetEntity(weldeMex.KS.ksNode node)
        {
            // The entity of any row is taken from the Data of that row's root node.
            return (weldeMex.drasaVo.Entity)node.Root.Data;
        }

        private bool IsEditable(weldeMex.KS.ksNode node)
        {
            return node != null && node.Level != 0 && (node.ID != Property.ID_FOREGROUND && node.ID != Property.ID_BACKGROUND);
        }
        //Методы обрабатывающие события
        private void ksContainer2_Panel2_SizeChanged(object sender, EventArgs e)
        {
            // _grid is null until InitGrid runs, while this handler is attached in
            // InitializeComponent, which runs earlier.
            if (_grid != null)
            {
                _grid.BeginUpdate();
                // Makes the value column fill the panel width minus 4 pixels.
                _grid.Columns[0].Width = ksContainer2.Panel2.Width - 4;
                _grid.EndUpdate();
            }
        }

        /// <summary>
        /// Returns the bulge of a circular arc of the given radius through two points, computed as
        /// the tangent of a quarter of the included angle. Example: p1 (0,0), p2 (2,0) and radius 1
        /// give a chord of 2; asin(1) is pi/2, so the angle is 180 degrees and tan(180*pi/720) =
        /// tan(45°) = 1. A radius of -1 gives -1. A chord longer than twice |radius| returns
        /// float.MaxValue.
        /// </summary>
        float calcBulge(PointF p1, PointF p2, float radius)
        {
            float xVector = p2.X - p1.X;
            float yVector = p2.Y - p1.Y;

            double len2 = (Math.Sqrt((xVector * xVector) + (yVector * yVector)));

            if (len2 > Math.Abs(radius) * 2)
            {
                return float.MaxValue;
            }
            // calculate the angle
            len2 = 2 * (Math.Asin(len2 / (2 * radius)));

            // convert angle to degrees
            len2 = (len2 * 180 / Math.PI);

            // return the Bulge
            return (float)Math.Tan(len2 * Math.PI / 720);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ksContainer2 = new weldeMex.KS.ksContainer(this.components);
            this.ksContainer2.SuspendLayout();
            this.SuspendLayout();

            this.ksContainer2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ksContainer2.BottomColor = System.Drawing.SystemColors.Control;
            this.ksContainer2.CaptionHeight = 16;
            this.ksContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ksContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.ksContainer2.Location = new System.Drawing.Point(0, 0);
            this.ksContainer2.Name = "ksContainer2";
            this.ksContainer2.Panel2.SizeChanged += new System.EventHandler(this.ksContainer2_Panel2_SizeChanged);
            this.ksContainer2.Size = new System.Drawing.Size(281, 453);
            this.ksContainer2.SplitterDistance = 185;
            this.ksContainer2.SplitterWidth = 1;
            this.ksContainer2.TabIndex = 0;
            this.ksContainer2.TopColor = System.Drawing.SystemColors.Control;
            // 
            // SelectedForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 453);
            this.Controls.Add(this.ksContainer2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximumSize = new System.Drawing.Size(2000, 2000);
            this.MinimumSize = new System.Drawing.Size(249, 250);
            this.Name = "SelectedForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Свойства выбранных элементов";
            this.ksContainer2.ResumeLayout(false);

            this.ResumeLayout(false);
        }

        #endregion
    }
}
