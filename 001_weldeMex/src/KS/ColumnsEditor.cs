/*
 * A modal dialog that edits a copy of a grid's column set in a transposed layout. A tree lists
 * property rows with node ids 1–6 (ID, Caption, Width, Visible, Enabled, Color), and the grid
 * shows one column per edited column, painting each cell by its row id. While editing, visibility
 * is parked in each column's Data field (non-null means visible) so that every column stays on
 * screen. OK_Click copies it back into the real visible flag. Keys, clicks and context-menu items
 * route to startGridEdit for text rows and to invert for check rows; the other menu handlers
 * change grid.focusedCol.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

namespace weldeMex.KS
{
  public class ColumnsEditor : Form
  {
    IContainer components;
    Button OK;
    Button Cancel;
    Panel panel1;
    ImageList imageList1;
    ColorDialog colorDialog1;
    ContextMenuStrip contextMenuStrip2;
    ToolStripMenuItem addRoot;
    ToolStripMenuItem addChild;
    ToolStripSeparator toolStripSeparator4;
    ToolStripMenuItem deleteMenu;
    ToolStripSeparator toolStripSeparator1;
    ToolStripMenuItem alignMenu;
    ToolStripMenuItem leftMenu;
    ToolStripMenuItem middleMenu;
    ToolStripMenuItem rightMenu;
    ToolStripMenuItem colorToolStripMenuItem;
    ToolStripMenuItem systemColors;
    ToolStripMenuItem knownColors;
    ToolStripMenuItem colorMenu;
    ToolStripMenuItem transparentToolStripMenuItem;

    ksTree tree;
    public ksGrid grid;
    ksContainer tg;
    /// <summary>
    /// The cell being edited; editedNode null means the column's header caption is being edited
    /// instead of a property row.
    /// </summary>
    ksNode editedNode;
    GridColumn editedCol;

    protected override void Dispose(bool disposing)
    {
      if(disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// OK and Cancel carry DialogResult values, so clicking either closes the modal form with that
    /// result; only OK also runs OK_Click.
    /// </summary>
    void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ColumnsEditor));
      this.OK = new Button();
      this.Cancel = new Button();
      this.panel1 = new Panel();
      this.imageList1 = new ImageList(this.components);
      this.colorDialog1 = new ColorDialog();
      this.contextMenuStrip2 = new ContextMenuStrip(this.components);
      this.addRoot = new ToolStripMenuItem();
      this.addChild = new ToolStripMenuItem();
      this.toolStripSeparator4 = new ToolStripSeparator();
      this.deleteMenu = new ToolStripMenuItem();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.alignMenu = new ToolStripMenuItem();
      this.leftMenu = new ToolStripMenuItem();
      this.middleMenu = new ToolStripMenuItem();
      this.rightMenu = new ToolStripMenuItem();
      this.colorToolStripMenuItem = new ToolStripMenuItem();
      this.systemColors = new ToolStripMenuItem();
      this.knownColors = new ToolStripMenuItem();
      this.colorMenu = new ToolStripMenuItem();
      this.transparentToolStripMenuItem = new ToolStripMenuItem();
      this.contextMenuStrip2.SuspendLayout();
      this.SuspendLayout();
      //
      // OK
      //
      this.OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.OK.DialogResult = DialogResult.OK;
      this.OK.Location = new Point(358, 360);
      this.OK.Name = "OK";
      this.OK.Size = new Size(75, 23);
      this.OK.TabIndex = 1;
      this.OK.Text = "OK";
      this.OK.UseVisualStyleBackColor = true;
      this.OK.Click += new EventHandler(this.OK_Click);
      //
      // Cancel
      //
      this.Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.Cancel.DialogResult = DialogResult.Cancel;
      this.Cancel.Location = new Point(439, 360);
      this.Cancel.Name = "Cancel";
      this.Cancel.Size = new Size(75, 23);
      this.Cancel.TabIndex = 2;
      this.Cancel.Text = "Cancel";
      this.Cancel.UseVisualStyleBackColor = true;
      //
      // panel1
      //
      this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.panel1.Location = new Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(525, 354);
      this.panel1.TabIndex = 3;
      //
      // imageList1
      //
      this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
      this.imageList1.TransparentColor = Color.Silver;
      this.imageList1.Images.SetKeyName(0, "");
      this.imageList1.Images.SetKeyName(1, "");
      this.imageList1.Images.SetKeyName(2, "");
      //
      // contextMenuStrip2
      //
      this.contextMenuStrip2.Items.AddRange(new ToolStripItem[] {
        this.addRoot,
        this.addChild,
        this.toolStripSeparator4,
        this.deleteMenu,
        this.toolStripSeparator1,
        this.alignMenu,
        this.colorToolStripMenuItem});
      this.contextMenuStrip2.Name = "contextMenuStrip2";
      this.contextMenuStrip2.Size = new Size(174, 126);
      //
      // addRoot
      //
      this.addRoot.ImageTransparentColor = Color.Silver;
      this.addRoot.Name = "addRoot";
      this.addRoot.Size = new Size(173, 22);
      this.addRoot.Text = "Add a root column";
      this.addRoot.Click += new EventHandler(this.addRoot_Click);
      //
      // addChild
      //
      this.addChild.ImageTransparentColor = Color.Silver;
      this.addChild.Name = "addChild";
      this.addChild.Size = new Size(173, 22);
      this.addChild.Text = "Add a child column";
      this.addChild.Click += new EventHandler(this.addChild_Click);
      //
      // toolStripSeparator4
      //
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new Size(170, 6);
      //
      // deleteMenu
      //
      this.deleteMenu.ImageTransparentColor = Color.Magenta;
      this.deleteMenu.Name = "deleteMenu";
      this.deleteMenu.Size = new Size(173, 22);
      this.deleteMenu.Text = "Delete";
      this.deleteMenu.Click += new EventHandler(this.deleteMenu_Click);
      //
      // toolStripSeparator1
      //
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new Size(170, 6);
      //
      // alignMenu
      //
      this.alignMenu.DropDownItems.AddRange(new ToolStripItem[] {
        this.leftMenu,
        this.middleMenu,
        this.rightMenu});
      this.alignMenu.ImageTransparentColor = Color.Silver;
      this.alignMenu.Name = "alignMenu";
      this.alignMenu.Size = new Size(173, 22);
      this.alignMenu.Text = "Caption alignment";
      //
      // leftMenu
      //
      this.leftMenu.ImageTransparentColor = Color.Silver;
      this.leftMenu.Name = "leftMenu";
      this.leftMenu.Size = new Size(115, 22);
      this.leftMenu.Text = "Left";
      this.leftMenu.Click += new EventHandler(this.leftMenu_Click);
      //
      // middleMenu
      //
      this.middleMenu.ImageTransparentColor = Color.Silver;
      this.middleMenu.Name = "middleMenu";
      this.middleMenu.Size = new Size(115, 22);
      this.middleMenu.Text = "Middle";
      this.middleMenu.Click += new EventHandler(this.middleMenu_Click);
      //
      // rightMenu
      //
      this.rightMenu.ImageTransparentColor = Color.Silver;
      this.rightMenu.Name = "rightMenu";
      this.rightMenu.Size = new Size(115, 22);
      this.rightMenu.Text = "Right";
      this.rightMenu.Click += new EventHandler(this.rightMenu_Click);
      //
      // colorToolStripMenuItem
      //
      this.colorToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.systemColors,
        this.knownColors,
        this.colorMenu,
        this.transparentToolStripMenuItem});
      this.colorToolStripMenuItem.Name = "colorToolStripMenuItem";
      this.colorToolStripMenuItem.Size = new Size(173, 22);
      this.colorToolStripMenuItem.Text = "Color";
      //
      // systemColors
      //
      this.systemColors.Name = "systemColors";
      this.systemColors.Size = new Size(150, 22);
      this.systemColors.Text = "SystemColors";
      //
      // knownColors
      //
      this.knownColors.Name = "knownColors";
      this.knownColors.Size = new Size(150, 22);
      this.knownColors.Text = "KnownColors";
      this.knownColors.Click += new EventHandler(this.knownColorClick);
      //
      // colorMenu
      //
      this.colorMenu.Name = "colorMenu";
      this.colorMenu.Size = new Size(150, 22);
      this.colorMenu.Text = "Dialog";
      this.colorMenu.Click += new EventHandler(this.color_Click);
      //
      // transparentToolStripMenuItem
      //
      this.transparentToolStripMenuItem.Name = "transparentToolStripMenuItem";
      this.transparentToolStripMenuItem.Size = new Size(150, 22);
      this.transparentToolStripMenuItem.Text = "Transparent";
      this.transparentToolStripMenuItem.Click += new EventHandler(this.transparentToolStripMenuItem_Click);
      //
      // ColumnsEditor
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(526, 386);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.Cancel);
      this.Controls.Add(this.OK);
      this.Name = "ColumnsEditor";
      this.Text = "ColumnsEditor";
      this.contextMenuStrip2.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Edits go to a clone from _doClone, not to cols itself. setVisibleData runs before painting
    /// so Data holds visibility. The direct grid_PostRowSize call copies the caption height into
    /// the container so the tree header lines up with the grid header.
    /// </summary>
    public ColumnsEditor(GridColumns cols)
    {
      InitializeComponent();

      tg = new ksContainer();
      tg.Parent = panel1;
      tg.SplitterDistance = 100;
      tg.IsSplitterFixed = true;
      tree = tg.Tree;
      grid = tg.AddGrid(100, 100);

      tree.defaultStyle.Images = imageList1;
      tree._setIndent(-6);
      tree.RowClickFocus = true;

      // These ids are the keys that every switch in this class dispatches on.
      addNode("ID", 1);
      addNode("Caption", 2);
      addNode("Width", 3);
      addNode("Visible", 4);
      addNode("Enabled", 5);
      addNode("Color", 6);

      grid.AllowColumnMove = true;
      grid.AllowColumnSize = true;
      grid.AllowRowSize = true;

      grid.BeginUpdate();
      GridColumns clone = cols._doClone();
      grid._setColumns(clone);
      setVisibleData(clone);
      grid._setCaptionHeight(cols.grid.captionHeight);
      grid_PostRowSize(null, null);
      grid.EndUpdate();

      // Each SystemColors property name is turned into its KnownColor through Color.FromName; the
      // Tag holds that KnownColor for knownColorClick.
      PropertyInfo[] props = typeof(SystemColors).GetProperties();
      for(int i = 0; i < props.Length; i++)
      {
        ToolStripMenuItem item = new ToolStripMenuItem(props[i].Name);
        item.Tag = Color.FromName(props[i].Name).ToKnownColor();
        item.Click += new EventHandler(knownColorClick);
        systemColors.DropDownItems.Add(item);
      }

      // Walks the KnownColor values from AliceBlue to YellowGreen in enum order, one menu item
      // each.
      for(KnownColor kc = KnownColor.AliceBlue; kc <= KnownColor.YellowGreen; kc++)
      {
        ToolStripMenuItem item = new ToolStripMenuItem(kc.ToString());
        item.Tag = kc;
        item.Click += new EventHandler(knownColorClick);
        knownColors.DropDownItems.Add(item);
      }

      tree.KeyDown += new KeyEventHandler(tree_KeyDown);
      grid.PostRowSize += new RowEventHandler(grid_PostRowSize);
      grid.MouseDown += new MouseEventHandler(grid_MouseDown);
      grid.CancelEdit += new EventHandler(grid_CancelEdit);
      grid.PostEdit += new EditedEventHandler(grid_PostEdit);
      grid.KeyDown += new KeyEventHandler(grid_KeyDown);
      grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
      grid.PreRowSize += new RowCancelSizingEventHandler(grid_PreRowSize);
      grid.CellClick += new CellMouseEventHandler(grid_CellClick);
    }

    /// <summary>
    /// Setting DialogResult on a modal form closes it. Return, F2 or Space open an editor on rows
    /// 1–3 and toggle rows 4–5; the Color row (6) ignores these keys.
    /// </summary>
    void grid_KeyDown(object sender, KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Escape)
      {
        DialogResult = DialogResult.Cancel;
        return;
      }

      if(e.KeyCode == Keys.Return ||
         e.KeyCode == Keys.F2 ||
         e.KeyCode == Keys.Space)
      {
        ksNode node = tree.focusedNode;
        GridColumn col = grid.focusedCol;

        switch(node.id)
        {
          case 1: case 2:
          case 3:
            startGridEdit(node, col);
            break;

          case 4: case 5:
            invert(node, col);
            break;
        }
      }
    }

    void grid_CellClick(object sender, CellMouseEventArgs e)
    {
      ksNode n = e.Node;
      GridColumn c = e.Column;
      if(e.Button == MouseButtons.Left && c != null && n != null)
      {
        switch(n.id)
        {
          case 1: case 2: case 3:
            // && binds tighter than ||, so this opens the editor on a double click, or on a single
            // click on the cell that is already focused.
            if(e.Clicks == 2 || n._getFocused() && c.Focused)
              startGridEdit(n, c);
            return;

          case 4: case 5:
            // The rightmost 22 pixels of the cell hold the check box, which is drawn
            // right-aligned. A single click there toggles the value; elsewhere in the cell a
            // double click is needed.
            Rectangle r = grid._doCellRect(c, grid._doNodeRow(n));
            r.X = r.Right - 22;
            r.Width = 22;
            if(r.Contains(e.X, e.Y))
            {
              if(e.Clicks == 1)
                invert(n, c);
            }
            else
            if(e.Clicks == 2)
              invert(n, c);
            break;
        }
      }
    }

    void grid_MouseDown(object sender, MouseEventArgs e)
    {
      GridColumn col = grid._doColumnAtPos(e.X, e.Y);

      // A double click on a column header with the default cursor opens an inline editor for that
      // header's caption. Column moving is switched off until grid_PostEdit or grid_CancelEdit
      // turns it back on.
      if(e.Clicks == 2 && Cursor.Current == Cursors.Default && e.Y < grid.captionHeight && col != null)
      {
        grid.endEdit();
        editedCol = col;
        editedNode = null;
        grid._doEdit(col, null, col.Caption, HorizontalAlignment.Left, grid.Font);
        grid.AllowColumnMove = false;
      }
      else
      if(e.Button == MouseButtons.Right && e.Clicks == 1)
      {
        // Column-specific items start disabled and are enabled only when the right-click hit a
        // column. That column is then focused, because every menu handler acts on grid.focusedCol.
        addChild.Enabled = false;
        deleteMenu.Enabled = false;
        colorMenu.Enabled = false;
        colorToolStripMenuItem.Enabled = false;
        alignMenu.Enabled = false;
        if(col != null)
        {
          colorToolStripMenuItem.Enabled = true;
          addChild.Enabled = true;
          deleteMenu.Enabled = true;
          colorMenu.Enabled = true;
          alignMenu.Enabled = true;
          leftMenu.Checked = col.Alignment == ContentAlignment.TopLeft;
          middleMenu.Checked = col.Alignment == ContentAlignment.TopCenter;
          rightMenu.Checked = col.Alignment == ContentAlignment.TopRight;
          col.Focused = true;
        }

        contextMenuStrip2.Show(grid, e.X, e.Y);
      }
    }

    /// <summary>
    /// A header edit (editedNode null) always stores the caption. For ID or Width, text that
    /// int.Parse rejects, such as "12a" or an empty string, is caught and e.OK is set to false
    /// instead of storing a value.
    /// </summary>
    void grid_PostEdit(object sender, EditedEventArgs e)
    {
      if(editedNode == null)
      {
        grid.AllowColumnMove = true;
        editedCol.Caption = e.Text;
        grid.Invalidate();
      }
      else
      try
      {
        switch(editedNode.id)
        {
          case 1:
            editedCol.ID = int.Parse(e.Text);
            break;

          case 2:
            editedCol.Caption = e.Text;
            break;

          case 3:
            editedCol.Width = int.Parse(e.Text);
            break;
        }

        grid.Invalidate();
      }
      catch { e.OK = false; }
    }

    void grid_CancelEdit(object sender, EventArgs e)
    {
      grid.AllowColumnMove = true;
    }

    /// <summary>
    /// Text rows and check rows are told apart by which local gets set. Rows 4–5 set value to 0 or
    /// 1 and leave text null; the focused cell is drawn in white.
    /// </summary>
    void grid_CellPaint(object sender, CellPaintEventArgs e)
    {
      if(e.Node != null)
      {
        string text = null;
        ContentAlignment align = ContentAlignment.MiddleRight;
        int value = -1;

        switch(e.Node.id)
        {
          case 1: // id
            text = e.Column.ID.ToString();
            break;

          case 2: // caption
            text = e.Column.Caption;
            align = ContentAlignment.MiddleLeft;
            break;

          case 3: // width
            text = e.Column.Width.ToString();
            break;

          case 4: // visible
            // Visibility is read from Data, where setVisibleData parked it, not from the column's
            // visible flag.
            value = e.Column.Data != null ? 1 : 0;
            break;

          case 5: // enabled
            value = e.Column.Enabled ? 1 : 0;
            break;

          case 6: // color
            text = e.Column.Color.ToString();
            // Color.ToString gives "Color [Red]"; Substring(7, length - 8) drops the leading
            // "Color [" and the trailing "]", leaving "Red".
            text = text.Substring(7, text.Length - 8);
            align = ContentAlignment.MiddleLeft;
            break;
        }

        if(text != null)
        {
          Brush b = e.Node._getFocused() && e.Column.Focused? Brushes.White: Brushes.Black;
          grid._doDrawString(text, e.Rect, align, true, grid.Font, b, e.Graphics);
        }
        else
        if(value != -1)
        {
          Pen p = e.Node._getFocused() && e.Column.Focused? Pens.White: Pens.Black;
          grid._doDrawCheck(e.Rect, value == 1, p, true, ContentAlignment.MiddleRight, e.Graphics);
        }
      }
    }

    void grid_PreRowSize(object sender, RowCancelSizingEventArgs e)
    {
      // Only row 0 may be resized; resizing any other row is cancelled.
      e.Cancel = e.Row != 0;
    }

    void grid_PostRowSize(object sender, RowEventArgs e)
    {
      tg.CaptionHeight = grid.captionHeight;
    }

    /// <summary>
    /// Numeric rows edit right-aligned and the caption left-aligned. Ids other than 1–3 leave text
    /// null, so no editor opens and editedNode/editedCol keep their previous values.
    /// </summary>
    void startGridEdit(ksNode node, GridColumn col)
    {
      string text = null;
      HorizontalAlignment align = HorizontalAlignment.Right;

      switch(node.id)
      {
        case 1: // id
          text = col.ID.ToString();
          break;

        case 2: // caption
          text = col.Caption;
          align = HorizontalAlignment.Left;
          break;

        case 3: // width
          text = col.Width.ToString();
          break;
      }

      if(text != null)
      {
        editedNode = node;
        editedCol = col;
        grid._doEdit(col, node, text, align, grid.Font);
      }
    }

    /// <summary>
    /// Recurses through child columns. Each visible flag is stashed in Data (this or null), and
    /// then every column is forced visible so hidden ones can still be edited.
    /// </summary>
    void setVisibleData(GridColumns cols)
    {
      for(int i = 0; i < cols._getCount(); i++)
      {
        GridColumn col = cols[i];
        if(col.visible)
          col.Data = this;
        else
          col.Data = null;
        col._setVisible(true);
 
        if(col.children != null)
          setVisibleData(col.children);
      }
    }

    /// <summary>
    /// The inverse of setVisibleData, run from OK_Click: the Data stash becomes the real visible
    /// flag again, recursing into children.
    /// </summary>
    void setVisible(GridColumns cols)
    {
      for(int i = 0; i < cols.columns.Count; i++)
      {
        GridColumn col = cols[i];
        col._setVisible(col.Data != null);

        if(col.children != null)
          setVisible(col.children);
      }
    }

    /// <summary>
    /// Visible toggles the Data stash rather than the column's own visibility, so the column stays
    /// on screen while it is edited.
    /// </summary>
    void invert(ksNode n, GridColumn col)
    {
      switch(n.id)
      {
        // visible
        case 4: col.Data = col.Data == null? this: null; break;

        // enabled
        case 5: col.Enabled = !col.Enabled; break;
      }
      grid.Invalidate();
    }

    ksNode addNode(string text, int id)
    {
      ksNode n = tree.nodes.Add();
      n.Text = text;
      n.RowSelect = true;
      n._setVisible(true);
      n.id = id;
      return n;
    }

    /// <summary>
    /// The new top-level column starts visible (Data = this) with an empty caption, and it is
    /// focused so the menu handlers act on it.
    /// </summary>
    void addRoot_Click(object sender, EventArgs e)
    {
      GridColumn col = new GridColumn();
      col.Caption = "";
      col.Data = this;
      grid.BeginUpdate();
      grid.columns.Add(col);
      grid._setFocusedColumn(col);
      grid.EndUpdate();
    }

    /// <summary>
    /// Needs a focused column to act as the parent. The parent is expanded so the new child is
    /// shown, then the child is focused.
    /// </summary>
    void addChild_Click(object sender, EventArgs e)
    {
      GridColumn col = new GridColumn();
      col.Caption = "";
      col.Data = this;
      grid.BeginUpdate();
      grid.focusedCol._getChildren().Add(col);
      grid.focusedCol._doExpand(false);
      grid._setFocusedColumn(col);
      grid.EndUpdate();
    }

    void deleteMenu_Click(object sender, EventArgs e)
    {
      grid.focusedCol._doFree();
      grid.Invalidate();
    }

    void color_Click(object sender, EventArgs e)
    {
      colorDialog1.Color = grid.focusedCol.Color;
      if(colorDialog1.ShowDialog() == DialogResult.OK)
      {
        grid.focusedCol.Color = colorDialog1.Color;
        grid.Invalidate();
      }
    }

    /// <summary>
    /// The KnownColors parent item is wired here too but has no Tag, so the type check makes clicks
    /// on it do nothing.
    /// </summary>
    void knownColorClick(object sender, EventArgs e)
    {
      ToolStripMenuItem item = (ToolStripMenuItem)sender;
      if(!(item.Tag is KnownColor))
        return;
      grid.focusedCol.Color = Color.FromKnownColor((KnownColor)item.Tag);
      grid.Invalidate();
    }

    void transparentToolStripMenuItem_Click(object sender, EventArgs e)
    {
      grid.focusedCol.Color = Color.Transparent;
      grid.Invalidate();
    }

    void leftMenu_Click(object sender, EventArgs e)
    {
      grid.focusedCol.Alignment = ContentAlignment.TopLeft;
      grid.Invalidate();
    }

    void middleMenu_Click(object sender, EventArgs e)
    {
      grid.focusedCol.Alignment = ContentAlignment.TopCenter;
      grid.Invalidate();
    }

    void rightMenu_Click(object sender, EventArgs e)
    {
      grid.focusedCol.Alignment = ContentAlignment.TopRight;
      grid.Invalidate();
    }

    /// <summary>
    /// Restores the real visible flags from the Data stash before the OK button's DialogResult
    /// closes the form.
    /// </summary>
    void OK_Click(object sender, EventArgs e)
    {
      grid.BeginUpdate();
      setVisible(grid.columns);
    }

    void tree_KeyDown(object sender, KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Escape)
      {
        DialogResult = DialogResult.Cancel;
      }
    }
  }
}
