/*
 * Builds a modal editor that works on a copy of a ksNodes collection: init copies the source
 * tree's layout settings, styles, DataMen sets and nodes into a working ksTree hosted in a
 * ksContainer, with a grid beside it whose columns show node properties. Each grid column is
 * identified by a numeric ID, and the same IDs drive painting (grid_CellPaint), mouse and keyboard
 * dispatch (grid_CellClick, grid_KeyDown) and value parsing (grid_PostEdit). While editing, a
 * node's data field marks whether it should be visible (this means visible, null means hidden),
 * and every node stays shown unless the checkbox asks otherwise. editedNode and editedCol are set
 * before an inline edit or a popup menu opens, and the handlers that finish those edits read them.
 * The toolbar adds, moves, indents and deletes nodes, and tree_PostChange keeps the buttons'
 * enabled state in step with the focused node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace weldeMex.KS
{
  public partial class NodesEditor : Form
  {
    /// <summary>
    /// Source collection; init reads its tree settings and copies its nodes, so edits go to the
    /// working tree and not here.
    /// </summary>
    private ksNodes nodes;
    public ksTree tree;
    private ksGrid grid;
    private ksContainer tg;
    /// <summary>
    /// Kept only to pass on to StylesEditor.
    /// </summary>
    private System.ComponentModel.ITypeDescriptorContext context;
    /// <summary>
    /// Image picker currently shown over the grid, if any; a new one replaces it.
    /// </summary>
    private GetImageControl getImageControl;

    /// <summary>
    /// Icon given to every DataMen set item built by createDmMenu.
    /// </summary>
    private Image dmImage = new Bitmap(weldeMex.Properties.Resources.dm);

    /// <summary>
    /// Target of the pending inline edit or menu choice; startGridEdit and menuEdit set these, and
    /// grid_PostEdit, extMenu_Click and dmMenu_Click read them.
    /// </summary>
    ksNode editedNode;
    GridColumn editedCol;

    /// <summary>
    /// Builds only the controls; without the source nodes init is not run and no working tree
    /// exists.
    /// </summary>
    public NodesEditor()
    {
      InitializeComponent();
    }
    public NodesEditor(ksNodes nodes, System.ComponentModel.ITypeDescriptorContext context)
    {
      InitializeComponent();
      this.nodes = nodes;
      this.context = context;
      init();
    }
    /// <summary>
    /// Must run after InitializeComponent, because it places the container in panel2 and fills
    /// styleMenu and dmMenu.
    /// </summary>
    private void init()
    {
      tg = new ksContainer();
      tg.Parent = panel2;
      tg.SplitterDistance = 200;
      tg.CaptionHeight = 20;

      tree = tg.Tree;
      grid = tg.AddGrid(100, 100);

      tree.RowClickFocus = true;
      tree.PostChange += new NodeEventHandler(tree_PostChange);
      tree.NodeDblClick += new NodeMouseEventHandler(tree_NodeDblClick);
      tree.KeyDown += new KeyEventHandler(tree_KeyDown);

      grid.AllowColumnSize = true;
      // Display order differs from ID order: 20 comes before 18 and 21 before 19. Every switch in
      // this class selects by ID, not by position.
      addCol(1, "ID", 27);
      addCol(2, "Tag", 29);
      addCol(3, "State", 34);
      addCol(4, "StateImage", 72);
      addCol(5, "ImageIndex", 65);
      addCol(6, "Image", 39);
      addCol(7, "HasChildren", 65);
      addCol(8, "Visible", 39);
      addCol(9, "Enabled", 47);
      addCol(10, "WordWrap", 61);
      addCol(11, "Centering", 54);
      addCol(12, "RowSelect", 62);
      addCol(13, "AutoRefresh", 69);
      addCol(14, "AutoHeight", 62);
      addCol(15, "Height", 39);
      addCol(20, "StyleIndex", 60);
      addCol(18, "Style", 68);
      addCol(21, "DataMen", 50);
      addCol(19, "DataMen", 69);
      addCol(16, "UserBool1", 57);
      addCol(17, "UserBool2", 58);

      grid.KeyDown += new KeyEventHandler(grid_KeyDown);
      grid.MouseDown += new MouseEventHandler(grid_MouseDown);
      grid.PostEdit += new EditedEventHandler(grid_PostEdit);
      grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
      grid.CellClick += new CellMouseEventHandler(grid_CellClick);

      tree.BeginUpdate();
      ksTree t = nodes.tree;
      tree.topSpace = t.topSpace;
      tree.bottomSpace = t.bottomSpace;
      tree.minTextWidth = t.minTextWidth;
      tree.drawHorzLines = t.drawHorzLines;
      tree.drawLines = t.drawLines;
      tree.LinesColor = t.LinesColor;

      // Styles are cloned so the editor does not change the source tree's style objects.
      tree._setDefaultStyle(t.defaultStyle.Clone());
      if (t.styles == null)
        tree._setStyles(null);
      else
      {
        tree._setStyles(new NodeStyles(tree));
        for (int i = 0; i < t.styles.Count; i++)
          tree.styles.Add(t.styles[i].Clone());
        createStyleMenu();
      }
      // Each DataMen set is rebuilt as a new DataMen with the same name and the same entries
      // added, giving the working tree its own set objects.
      for (int i = 0; i < t.dataMenSets.Count; i++)
      {
        DataMen d = new DataMen();
        DataMen d2 = t.dataMenSets[i];
        d.name = d2.name;
        tree.dataMenSets.Add(d);
        for (int k = 0; k < d2.Count; k++)
          d.Add(d2[k]);
      }
      createDmMenu();

      // All nodes are copied. A node that was visible is then marked with data = this; a hidden
      // node gets data = null and is made visible so it can still be edited.
      tree.nodes._doCopy(nodes);
      for (ksNode n = tree.nodes.First; n != null; n = n._getNext())
      {
        if (n.Visible)
          n.data = this;
        else
        {
          n.data = null;
          n._setVisible(true);
        }
      }
      // Sets the toolbar state for whatever node is focused after the copy.
      tree_PostChange(tree, new NodeEventArgs(tree.focusedNode));
      tree.EndUpdate();
    }
    #region init.helpMethods
    private void addCol(int id, string caption, int width)
    {
      GridColumn col = new GridColumn();
      col.ID = id;
      col.Caption = caption;
      col.Width = width;
      grid.columns.Add(col);
    }
    /// <summary>
    /// Item 0 (Default, Tag "-1") is kept, and every later item is unhooked and removed before one
    /// item per style is added. Each new item's Tag holds the style index as a string, which
    /// extMenu_Click parses.
    /// </summary>
    private void createStyleMenu()
    {
      for (int i = styleMenu.Items.Count -1 ; i > 0; i--)
      {
        ToolStripMenuItem m = (ToolStripMenuItem)styleMenu.Items[i];
        m.Click -= new EventHandler(extMenu_Click);
        styleMenu.Items.RemoveAt(i);
      }
      for (int i = 0; i < tree.styles.Count; i++)
      {
        ToolStripMenuItem m = new ToolStripMenuItem(tree.styles[i].Name);
        m.Tag = i.ToString();
        m.Image = ((ToolStripMenuItem)styleMenu.Items[0]).Image;
        m.Click += new EventHandler(extMenu_Click);
        styleMenu.Items.Add(m);
      }
    }
    /// <summary>
    /// Keeps item 0 (No DataMen, Tag "255") and rebuilds one item per DataMen set, tagged with its
    /// index for dmMenu_Click.
    /// </summary>
    private void createDmMenu()
    {
      for (int i = dmMenu.Items.Count - 1; i > 0; i--)
      {
        ToolStripMenuItem m = (ToolStripMenuItem)dmMenu.Items[i];
        m.Click -= new EventHandler(dmMenu_Click);
        dmMenu.Items.RemoveAt(i);
      }
      if(tree.dataMenSets != null)
      for (int i = 0; i < tree.dataMenSets.Count; i++)
      {
        ToolStripMenuItem m = new ToolStripMenuItem(tree.dataMenSets[i].name);
        m.Tag = i.ToString();
        m.Image = dmImage;
        m.ImageTransparentColor = Color.Magenta;
        m.Click += new EventHandler(dmMenu_Click);
        dmMenu.Items.Add(m);
      }
    }
    #endregion
    #region grid
    private void grid_CellPaint(object sender, CellPaintEventArgs e)
    {
      // With no node, only columns 18 and 19 are drawn here: an icon from imageList1 (index 2 for
      // Style, 3 for DataMen), then the caption moved 16 px right. Every other such cell returns
      // and keeps the default drawing.
      if (e.Node == null)
      {
        if (e.Column.ID == 18 || e.Column.ID == 19) // Style || DataMen
        {
          imageList1.Draw(e.Graphics, e.Rect.X + 2, e.Rect.Y + 1, e.Column.ID == 18 ? 2 : 3);
          e.Rect.X += 16;
          e.Rect.Width -= 16;
          grid._doDrawString( e.Column.ID == 18 ? "Style" : "DataMen", e.Rect, ContentAlignment.TopLeft, true, grid.Font, Brushes.Black, e.Graphics);
          e.DoDefaultDraw = false;
        }
        return;
      }
      switch (e.Column.ID)
      {
        case 1:
        case 2:
        case 3:
        case 5:
        case 15:
        case 18:
        case 19:
        case 20:
        case 21:
          // A null string draws nothing, for example a DataMen value with no matching set. The
          // focused cell is drawn in white.
          string s = getStr(e.Node, e.Column.ID);
          if (s != null)
            grid._doDrawString(s, e.Rect, ContentAlignment.MiddleRight, true, grid.Font,
              e.Node._getFocused() && e.Column.Focused ? Brushes.White : Brushes.Black, e.Graphics);
          break;
        case 7:
        case 8:
        case 9:
        case 10:
        case 11:
        case 12:
        case 13:
        case 14:
        case 16:
        case 17:
          grid._doDrawCheck(e.Rect, getCheck(e.Node, e.Column.ID),
            e.Node._getFocused() && e.Column.Focused ? Pens.White : Pens.Black, true, ContentAlignment.MiddleCenter, e.Graphics);
          break;
        case 4:
          // The state image is drawn only when State is below the count of the style's
          // StateImages, centred in a 16x16 box.
          ImageList images = e.Node._getStyle().StateImages;
          if (images != null && e.Node.State < images.Images.Count)
          {
            Rectangle r = new Rectangle(0, 0, 16, 16);
            ksHelper.AlignRectangle(e.Rect, ref r, ContentAlignment.MiddleCenter);
            images.Draw(e.Graphics, r.Location, e.Node.State);
          }
          break;
        case 6:
          // Needs 0 <= imageIndex < image count; otherwise the cell stays empty.
          images = e.Node._getStyle().Images;
          if (images != null && e.Node.imageIndex >= 0 &&
            e.Node.imageIndex < images.Images.Count)
          {
            Rectangle r = new Rectangle(0, 0, 16, 16);
            ksHelper.AlignRectangle(e.Rect, ref r, ContentAlignment.MiddleCenter);
            images.Draw(e.Graphics, r.Location, e.Node.imageIndex);
          }
          break;

      }
    }
    private string getStr(ksNode n, int col)
    {
      switch (col)
      {
        case 1:
          return n.id.ToString();
        case 2:
          return n.tag.ToString();
        case 3:
          return n.State.ToString();
        case 5:
          return n.imageIndex.ToString();
        case 15:
          return n.height.ToString();
        case 18:
          // An out-of-range style index (such as -1 from the Default menu item) is shown as
          // "Default".
          if (n.styleIndex >= 0 && n.styleIndex < tree.styles.Count)
            return n._getStyle().Name;
          return "Default";

        case 20:
          return n.styleIndex.ToString();
        case 21:
          return n.DataMen.ToString();
        case 19:
          // DataMen is a byte index into the sets. With 3 sets a value of 255 is out of range, so
          // null is returned and the cell stays blank.
          if (n.DataMen < tree.dataMenSets.Count)
            return tree.dataMenSets[n.DataMen].name;
          else
            return null;


        default:
          {
            return null;
          }
      }
    }
    private bool getCheck(ksNode n, int col)
    {
      switch (col)
      {
        case 7:
          return n.HasChildren;
        // The Visible column shows the editor's data marker, not the node's current Visible flag.
        case 8:
          return n.data != null;
        case 9:
          return n.Enabled;
        case 10:
          return n.WordWrap;
        case 11:
          return n.Centering;
        case 12:
          return n.RowSelect;
        case 13:
          return n.AutoRefresh;
        case 14:
          return n.AutoHeight;
        case 16:
          return n.UserBool1;
        case 17:
          return n.UserBool2;
        default:
          {
            return false;
          }
      }
    }
    #endregion

    #region buttons
    private void rootButton_Click(object sender, EventArgs e)
    {
      // New nodes are marked visible (data = this) and opened for text editing at once.
      ksNode n = tree.nodes.Add();
      n.data = this;
      n._setVisible(true);
      n._setFocused(true);
      n._doEdit();
    }
    private void childButton_Click(object sender, EventArgs e)
    {
      ksNode f = tree.focusedNode;
      tree.BeginUpdate();
      ksNode n = f._getChildren().Add();
      n.data = this;
      n._setVisible(true);
      // The parent is expanded so the new child can be shown and focused.
      if (!f.Expanded)
        f._doExpand(false);
      n._setFocused(true);
      tree.EndUpdate();
      // Editing starts after EndUpdate, once the tree has updated.
      n._doEdit();
    }
    private void siblingButton_Click(object sender, EventArgs e)
    {
      ksNode f = tree.focusedNode;
      tree.BeginUpdate();
      ksNode n = f.owner.Add();
      n.data = this;
      n._setVisible(true);
      n._setFocused(true);
      tree.EndUpdate();
      n._doEdit();
    }
    private void editButton_Click(object sender, EventArgs e)
    {
      tree.focusedNode._doEdit();
    }

    private void upButton_Click(object sender, EventArgs e)
    {
      tree.focusedNode.Index--;
    }
    private void downButton_Click(object sender, EventArgs e)
    {
      tree.focusedNode.Index++;
    }
    /// <summary>
    /// Moves the focused node one level up: a copy is added to the parent's own collection at
    /// parent index + 1, so it follows its former parent. The data marker is set explicitly and the
    /// original is freed.
    /// </summary>
    private void leftButton_Click(object sender, EventArgs e)
    {
      tree.BeginUpdate();
      ksNode f = tree.focusedNode;
      ksNode n = f._getParent().owner.Add();
      n._doCopy(f);
      n.data = f.data;
      n.Index = f._getParent().index + 1;
      n._setFocused(true);
      f._doFree();
      tree.EndUpdate();
    }
    /// <summary>
    /// Moves the focused node under its previous sibling as that sibling's last child.
    /// tree_PostChange enables this only when such a sibling exists.
    /// </summary>
    private void rightButton_Click(object sender, EventArgs e)
    {
      tree.BeginUpdate();
      ksNode f = tree.focusedNode;
      ksNode parent = f._getPrevSibling();
      ksNode n = parent._getChildren().Add();
      n._doCopy(f);
      n.data = f.data;
      if (!parent.Expanded)
        parent._doExpand(false);
      n._setFocused(true);
      f._doFree();
      tree.EndUpdate();
    }
    private void deleteButton_Click(object sender, EventArgs e)
    {
      tree.focusedNode._doFree();
      // Called directly so the buttons reflect the node focused after the deletion.
      tree_PostChange(null, new NodeEventArgs(tree.focusedNode));
    }
    #endregion
    #region customEvents
    private void tree_PostChange(object sender, NodeEventArgs e)
    {
      // For example, a node at index 0 of 3 roots: Up is off, Down is on (0 < 2), Left is off
      // (level 0), Right is off (no previous sibling).
      bool n = e.Node != null;
      RootButton.Enabled = true;
      ChildButton.Enabled = n;
      SiblingButton.Enabled = n;
      EditButton.Enabled = n;
      UpButton.Enabled = n && e.Node.index > 0;
      DownButton.Enabled = n && e.Node.index < e.Node.owner.nodes.Count - 1;
      LeftButton.Enabled = n && e.Node._getLevel() > 0;
      RightButton.Enabled = n && e.Node._getPrevSibling() != null;
      DeleteButton.Enabled = n;
    }
    private void tree_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        // Setting DialogResult on a modally shown form closes it.
        DialogResult = DialogResult.Cancel;
        return;
      }
      ksNode n = tree.focusedNode;
      if (n != null)
        switch (e.KeyCode)
        {
          case Keys.Enter:
          case Keys.F2:
            n._doEdit();
            break;
          case Keys.Delete:
            n._doFree();
            break;
        }
    }
    private void tree_NodeDblClick(object sender, NodeMouseEventArgs e)
    {
      e.Node._doEdit();
    }
    #endregion
    #region editedMethods
    /// <summary>
    /// The editor opens with the cell's current text; grid_PostEdit applies the typed value to
    /// editedNode.
    /// </summary>
    private void startGridEdit(ksNode n, GridColumn col)
    {
      string s = getStr(n, col.ID);
      editedNode = n;
      editedCol = col;
      grid._doEdit(col, n, s, HorizontalAlignment.Right, grid.Font);
    }

    /// <summary>
    /// Hides and disposes the current picker, if there is one.
    /// </summary>
    private void hideGetImageControl()
    {
      if (getImageControl != null)
      {
        getImageControl.Visible = false;
        getImageControl.Dispose();
      }

    }
    private void imageEdit(ksNode n, GridColumn col)
    {
      // Column 4 uses the style's StateImages and column 6 its Images. With no list, nothing
      // opens.
      ImageList il = col.ID == 4 ? n._getStyle().StateImages : n._getStyle().Images;
      if (il != null)
      {
        hideGetImageControl();
        bool isstate = col.ID == 4;
        GetImageControl igc = new GetImageControl(n,isstate, isstate ? n.State : n.imageIndex, grid);
        Point p = grid._doCellRect(col, grid._doNodeRow(n)).Location;
        // The picker goes just below the cell, and moves above it if it would pass the tree's
        // height. Example: cell top 200, row height 18, picker 150 high, tree 300 high gives 218 +
        // 150 > 300, so y = 218 - 150 - 18 = 50. It is also shifted left to fit within the grid's
        // width.
        p.Offset(0, n.height);
        if (p.Y + igc.Height > tree.Height)
          p.Offset(0, -igc.Height - n.height);
        if (p.X + igc.Width > grid.Width)
          p.Offset(grid.Width - p.X - igc.Width, 0);
        igc.Location = p;
        igc.Parent = grid;
        igc.Focus();
        getImageControl = igc;
      }
    }

    /// <summary>
    /// Records the target and drops the menu just below the cell; the item's click handler applies
    /// the choice.
    /// </summary>
    private void menuEdit(ksNode n, GridColumn col, ContextMenuStrip menu)
    {
      editedNode = n;
      editedCol = col;
      Point p = grid._doCellRect(col, grid._doNodeRow(n)).Location;
      p.Offset(0, n.height);
      menu.Show(grid, p);
    }
    #endregion

    #region gridEvents
    private void grid_CellClick(object sender, CellMouseEventArgs e)
    {
      ksNode n = e.Node;
      GridColumn col = e.Column;
      if (col != null && n != null)
        switch (col.ID)
        {
          case 7:
          case 8:
          case 9:
          case 10:
          case 11:
          case 12:
          case 13:
          case 14:
          case 16:
          case 17:
            // A 12x12 box is placed around the cell centre. Example: cell (100, 40, 40x20) has
            // centre (120, 50) and box (114, 43). A single click inside the box toggles the value;
            // outside it, only a double click does. The second click of a double click inside the
            // box therefore does not undo the first.
            Rectangle rect = grid._doCellRect(col, grid._doNodeRow(n));
            int x = (rect.Right - rect.Left) / 2 + rect.X;
            int y = (rect.Bottom - rect.Top) / 2 + rect.Y;
            rect = new Rectangle(x - 6, y - 7, 12, 12);
            if (rect.Contains(e.X, e.Y))
            {
              if (e.Clicks == 1)
                invert(n, col);
            }
            else if (e.Clicks == 2)
              invert(n, col);
            break;
          default:
            // Other columns open their editor on a double click, or on a single click in a cell
            // that is already focused.
            if (e.Clicks == 2 || (col.Focused && n._getFocused()))
              switch (col.ID)
              {
                case 1:
                case 2:
                case 3:
                case 5:
                case 20:
                case 21:
                  startGridEdit(n, col);
                  break;
                case 15:
                  // Height can be typed only while AutoHeight is off.
                  if (!n.AutoHeight)
                    startGridEdit(n, col);
                  break;
                case 4:
                case 6:
                  imageEdit(n, col);
                  break;
                case 18:
                  menuEdit(n, col, styleMenu);
                  break;
                case 19:
                  menuEdit(n, col, dmMenu);
                  break;
              }
            break;
        }
    }
    private void grid_MouseDown(object sender, MouseEventArgs e)
    {
      hideGetImageControl();
    }
    private void grid_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        DialogResult = DialogResult.Cancel;
        return;
      }
      ksNode n = tree.focusedNode;
      GridColumn col = grid.focusedCol;
      if (n != null && col != null)
        switch (e.KeyCode)
        {
          // The keys reach the same editors as clicks, except check columns toggle at once.
          case Keys.Return:
          case Keys.Space:
          case Keys.F2:
            switch (col.ID)
            {
              case 1:
              case 2:
              case 3:
              case 5:
              case 20:
              case 21:
                startGridEdit(n, col);
                break;
              case 15:
                if (!n.AutoHeight)
                  startGridEdit(n, col);
                break;
              case 7:
              case 8:
              case 9:
              case 10:
              case 11:
              case 12:
              case 13:
              case 14:
              case 16:
              case 17:
                invert(n, col);
                break;
              case 4:
              case 6:
                imageEdit(n, col);
                break;
              case 18:
                menuEdit(n, col, styleMenu);
                break;
              case 19:
                menuEdit(n, col, dmMenu);
                break;
            }
            break;


        }
    }
    private void grid_PostEdit(object sender, EditedEventArgs e)
    {
      try
      {
        // Every column is parsed as an int first. State also needs a byte value (0 to 255). Any
        // parse failure sets e.OK to false, which rejects the edit and skips the repaint.
        int v = int.Parse(e.Text);
        switch (editedCol.ID)
        {
          case 1:
            editedNode.id = v;
            break;
          case 2:
            editedNode.tag = v;
            break;
          case 3:
            editedNode._setState(byte.Parse(e.Text));
            break;
          case 5:
            editedNode._setImageIndex(v);
            break;
          case 15:
            editedNode.height = v;
            break;
          case 20:
            editedNode._setStyleIndex(v);
            break;
          case 21:
            editedNode.DataMen = (byte)v;
            break;
        }
        grid.Invalidate();
      }
      catch
      {
        e.OK = false;
      }
    }
    #endregion

    private void invert(ksNode n, GridColumn col)
    {
      tree.BeginUpdate();
      switch (col.ID)
      {
        case 7:
          // HasChildren can be toggled only on a node that has no real children.
          if (n._getChildren().nodes.Count == 0)
            n._setHasChildren(!n.HasChildren);
          break;
        case 8:
          if (n.data == null)
            n.data = this;
          else
            n.data = null;
          // Unmarking hides the node only while the checkbox is ticked; otherwise it stays shown.
          n._setVisible(n.data != null || !invisibleBox.Checked);
          break;
        case 9:
          n._setEnabled(!n.Enabled);
          break;
        case 10:
          n._setWordWrap(!n.WordWrap);
          break;
        case 11:
          n._setCentering(!n.Centering);
          break;
        case 12:
          n._setRowSelect(!n.RowSelect);
          break;
        case 13:
          n._setAutoRefresh(!n.AutoRefresh);
          break;
        case 14:
          n._setAutoHeight(!n.AutoHeight);
          break;
        case 16:
          n.UserBool1 = !n.UserBool1;
          break;
        case 17:
          n.UserBool2 = !n.UserBool2;
          break;
      }
      tree.EndUpdate();
    }

    private void invisibleBox_Click(object sender, EventArgs e)
    {
      tree.BeginUpdate();
      // Walks every node through _getNext. When ticked, only marked nodes are shown; when
      // unticked, all are shown.
      for (ksNode n = tree.nodes.First; n != null; n = n._getNext())
        if (invisibleBox.Checked)
          n._setVisible(n.data != null);
        else
          n._setVisible(true);
      tree.EndUpdate();
    }

    private void extMenu_Click(object sender, EventArgs e)
    {
      tree.BeginUpdate();
      // Tag "-1" comes from the Default item; others are style indexes from createStyleMenu.
      int id = int.Parse((string)((ToolStripMenuItem)sender).Tag);
      editedNode._setStyleIndex(id);
      tree.EndUpdate();

    }
    private void dmMenu_Click(object sender, EventArgs e)
    {
      // Tag "255" comes from the No DataMen item; others are set indexes from createDmMenu.
      byte id = byte.Parse((string)((ToolStripMenuItem)sender).Tag);
      editedNode.DataMen = id;
      grid.Invalidate();
    }

    /// <summary>
    /// Before the dialog closes with OK, hiding is forced on, so each node's Visible flag matches
    /// its data marker.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
      if (!invisibleBox.Checked)
      {
        invisibleBox.Checked = true;
        invisibleBox_Click(null, null);
      }
    }

    private void defaultStyle_Click(object sender, EventArgs e)
    {
      StyleEditor se = new StyleEditor();
      se.Style = tree.defaultStyle;
      List<ImageList> ils = new List<ImageList>();
      ils.Add(tree.defaultStyle.Images);
      se.Images = ils;
      // The style is replaced only when the dialog returns OK.
      if (se.ShowDialog() == DialogResult.OK)
        tree._setDefaultStyle(se.Style);
    }
    private void addStyles_Click(object sender, EventArgs e)
    {
      StylesEditor es = new StylesEditor(tree.styles,context);
      if (es.ShowDialog() == DialogResult.OK)
      {
        // The returned styles replace the tree's styles, and the menu is rebuilt so its items and
        // tags match the new list.
        tree._setStyles(((NodeStyles)es.value));
        createStyleMenu();
      }
    }
    
    private void dmButton_Click(object sender, EventArgs e)
    {
      DataMenEditor d = new DataMenEditor();
      // Gives the tree's DataMen as Sets along with a new empty list; the dialog's result is not
      // read here.
      d.Sets = tree.DataMen;
      d.DataMen = new List<DataMan>();
      d.ShowDialog();
    }




    /// <summary>
    /// Wired to OK, Cancel and the checkbox so Escape cancels from any of them.
    /// </summary>
    private void button1_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
        DialogResult = DialogResult.Cancel;
    }
  }
}
