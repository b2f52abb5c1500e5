using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace weldeMex.KS {
public class GridColumn {

   /* Fields */
   internal int id;
   internal int width, height;
   internal string caption;
   internal bool visible, expanded, enabled;
   internal ContentAlignment alignment;
   internal Color color;
   internal GridColumns owner, children;
   internal object data;

   /* Properties */
   
   /// <summary>
   /// Gets the next GridColumn im grid.
   /// </summary>
   public GridColumn Next {
      get { return _getNext(); }
   }

   /// <summary>
   /// Gets the previous GridColumn im grid.
   /// </summary>
   public GridColumn Prev {
      get { return _getPrev(); }
   }

   /// <summary>
   /// Gets the last descendant GridColumn im grid.
   /// </summary>
   public GridColumn LastDescendant {
      get { return _getLastDescendant(); }
   }

   /// <summary>
   /// Gets the next visible GridColumn im grid.
   /// </summary>
   public GridColumn NextVisible {
      get { return _getNextVisible(); }
   }

   /// <summary>
   /// Gets the previous visible GridColumn in grid.
   /// </summary>
   public GridColumn PrevVisible {
      get { return _getPrevVisible(); }
   }

   /// <summary>
   /// Gets the parent GridColumn of this GridColumn.
   /// </summary>
   public GridColumn Parent {
      get { return _getParent(); }
   }

   /// <summary>
   /// Gets or sets the child GridColumns of this GridColumn.
   /// </summary>
   public GridColumns Children {
      get { return _getChildren(); }
      set { _setChildren(value); }
   }

   /// <summary>
   /// Gets or sets an integer value identifying the GridColumn.
   /// </summary>
   public int ID {
      get { return id; }
      set { id = value; }
   }

   /// <summary>
   /// Gets or sets the column's caption (title) text.
   /// </summary>
   public string Caption {
      get { return caption; }
      set { caption = value; }
   }

   /// <summary>
   /// Gets or sets whether the GridColumn is visible.
   /// </summary>
   public bool Visible {
      get { return _getVisible(); }
      set { _setVisible(value); }
   }

   /// <summary>
   /// Gets whether all ancestors of the column are also visible.
   /// </summary>
   public bool IsVisible {
      get { return _getIsVisible(); }
   }

   /// <summary>
   /// Gets or sets whether the GridColumn is expanded.
   /// </summary>
   public bool Expanded {
      get { return expanded; }
      set { owner.grid.setColumnExpanded(this, value); }
   }

   /// <summary>
   /// Gets or sets whether the GridColumn is enabled.
   /// </summary>
   public bool Enabled {
      get { return enabled; }
      set { enabled = value; }
   }

   /// <summary>
   /// Gets or sets whether the GridColumn has the focus.
   /// </summary>
   public bool Focused {
      get { return (owner.grid.focusedCol == this); }
      set { if (value) owner.grid.focusedCol = this; }
   }

   /// <summary>
   /// Gets or sets the GridColumn's width.
   /// </summary>
   public int Width {
      get { return width; }
      set { width = value; }
   }

   /// <summary>
   /// Gets or sets the GridColumn's height of caption.
   /// </summary>
   public int Height {
      get { return height; }
      set { height = value; }
   }

   /// <summary>
   /// Gets or sets the GridColumn's header background color.
   /// </summary>
   public Color Color {
      get { return color; }
      set { color = value; }
   }

   /// <summary>
   /// Gets or sets the GridColumn's text alignment.
   /// </summary>
   public ContentAlignment Alignment {
      get { return alignment; }
      set { alignment = value; }
   }

   /// <summary>
   /// Gets or sets the user-defined data.
   /// </summary>
   public object Data {
      get { return data; }
      set { data = value; }
   }

   /// <summary>
   /// Gets the grid in which the column is displayed.
   /// </summary>
   public ksGrid Grid {
      get { return _getGrid(); }
   }

   /* Constructors */

   /// <summary>
   /// GridColumn Constructor.
   /// </summary>
   public GridColumn() {
      visible  = true;
      expanded = false;
      enabled  = true;
      width    = 50;
      height   = 16;
      alignment= ContentAlignment.TopLeft;
      color    = Color.Transparent;
   }

   /* Methods */

   /// <summary>
   /// Expands the column, optionally child columns recursively.
   /// </summary>
   /// <param name="recurse">Whether to expand child columns recursively.</param>
   public void Expand(bool recurse) {
      _doExpand(recurse);
   }

   /// <summary>
   /// Collapses the column, optionally child columns recursively.
   /// </summary>
   /// <param name="recurse">Whether to collapse child columns recursively.</param>
   public void Collapse(bool recurse) {
      _doCollapse(recurse);
   }

   /// <summary>
   /// Make a copy of the GridColumn.
   /// </summary>
   public GridColumn Clone() {
      return _doClone();
   }

   /// <summary>
   /// Calls Remove() on this column's owner GridColumns.
   /// </summary>
   public void Free() {
      _doFree();
   }

   /* Internal routines */

   internal bool isLastVisible() {
   // test if this column is owner's last visible

      bool result =
         visible &&
         (_getParent() != null) &&
         (_getParent().expanded);

      if (result) {

         int thisPos = owner.IndexOf(this);
         // Walks back from the end of the owner's list and stops before this column, so a later
         // visible sibling means this is not the last visible one.
         for (int p = owner.columns.Count - 1; p > thisPos; p--) {
            if (owner[p].visible) {
               // found another visible one, after this one
               return false;
            }
         }
      }
      return result;
   }

   internal int getLeft() {
      int result = 0;
      GridColumn col = this;

      // Adds the widths of all siblings to the left, then climbs to the parent and repeats, so the
      // result is the offset from the left edge of the whole header.
      while (col != null) {

         GridColumns cols = col.owner;
         for (int i = 0; i < cols.columns.Count; i++) {
            GridColumn c = cols[i];
            if (c == col) {
               // Once the column is found its own width is not added; the loop continues with the
               // parent, and ends when a top-level column's parent is null.
               col = col._getParent();
               break;
            } else {
               result += c.getWidth();
            }
         }
      }
      return result;
   }

   internal int getWidth() {
      // width in pixels
      int result = 0;
      if (_getIsVisible()) {
         // is visible
         result = width;
         // An expanded column spans its visible children, so their summed width replaces its own
         // width. With children of 40 and 60 the result is 100, whatever the column's own width
         // is.
         if (expanded && (children != null)) {
            // expanded and has children,
            // so add width of visible child columns
            int w = 0;
            int cw;
            for (int i = 0; i < children.columns.Count; i++) {
               cw = children[i].getWidth();
               if (cw > 0) w += cw;
            }
            // If every child is hidden or has zero width the column keeps its own width, so a
            // collapsed or empty group never shrinks to nothing.
            if (w != 0) result = w;
         }
      }
      return result;
   }

   internal int getTop() {
      GridColumn p = _getParent();
      if (p == null) {
         // top level
         return 0;
      } else {
         // Each level sits below its parent's caption band. A parent at 0 with height 16 puts its
         // children at 16, and their children at 16 plus the child's height.
         return p.getTop() + p.height;
      }
   }

   internal int getHeight() {
      // By default the caption fills down to the bottom of the header area, so a leaf column
      // stretches across every level below it.
      int result = owner.grid.captionHeight - getTop();
      // Only an expanded column with visible children keeps its own height, leaving room for the
      // child row beneath it; the smaller value is used.
      if ((children != null) && expanded &&
         (children.getVisibleCount() > 0) &&
         (height < result)) {
         result = height;
      }
      return result;
   }

   internal Rectangle getRect() {
      Rectangle r = new Rectangle();
      r.X = getLeft();
      r.Width = getWidth();
      // The last visible child is widened to reach the parent's right edge. If the parent spans 0
      // to 100 and the children end at 90, the last child gains 10 pixels.
      if (isLastVisible()) {
         int g = _getParent().getLeft() + _getParent().getWidth();
         if (r.Right < g) r.Width += g - r.Right;
      }
      r.Y = getTop();
      r.Height = getHeight();
      return r;
   }

   /// <summary>
   /// The text form is fixed width with no separators: id, width and height as 8 hex digits, three
   /// flag characters, alignment, caption length and caption, a known-color flag and the color,
   /// then the child list. The reader must take the fields in exactly this order.
   /// </summary>
   internal string asStr() {
   // returns a text string representing the column info

      string result =
         id.ToString("X8") +
         width.ToString("X8") +
         height.ToString("X8") +
         (visible ? '1' : '0') +
         (expanded ? '1' : '0') +
         (enabled ? '1' : '0') +
         ((int)this.alignment).ToString("X8") +
         (this.caption ?? "").Length.ToString("X8") +
         (this.caption ?? "") +
         (this.color.IsKnownColor ? '1' : '0') +
         (this.color.IsKnownColor ?
            ((int)this.color.ToKnownColor()).ToString("X8") :
            ksHelper.ColorToInt(this.color).ToString("X8")
         );

      if (children != null) {
         result += children.asStr();
      } else {
         // A column with no children list writes a count of zero, which reads back the same as an
         // empty list.
         result += "00000000";
      }

      return result;
   }


   /* Internal property implementations */

   internal GridColumn _getNext() {
      // The order is depth first: a column's first child comes before its next sibling.
      if ((children != null) && (children.columns.Count > 0)) {
         return children[0];
      }

      GridColumn result = null;
      GridColumn col = this;

      while (true) {

         GridColumns cols = col.owner;
         int pos = cols.IndexOf(col);

         // If this is the last sibling, the walk climbs to the parent and looks for the parent's
         // next sibling. It returns null after the last top-level column.
         if (pos < cols.columns.Count - 1) {
            result = cols[pos + 1];
            break;
         } else {
            if (cols.owner == null) break;
            col = col._getParent();
         }
      }
      return result;
   }

   internal GridColumn _getPrev() {

      int pos = owner.IndexOf(this);
      // The first child's predecessor is its parent. Otherwise it is the deepest last descendant
      // of the previous sibling, which mirrors the depth-first order used by _getNext.
      if (pos == 0) {
         return _getParent();
      }
      GridColumn result = owner[pos - 1];
      GridColumn lastDescendant = result._getLastDescendant();
      if (lastDescendant != null)
         result = lastDescendant;

      return result;
   }

   internal GridColumn _getLastDescendant() {
   // returns the absolute last GridColumn

      if ((children == null) || (children.columns.Count == 0)) {
         return null;
      }
      GridColumn result = children[children.columns.Count - 1];
      GridColumn lastDescendant = result._getLastDescendant();
      if (lastDescendant != null)
         result = lastDescendant;

      return result;
   }

   internal GridColumn _getNextVisible() {
      int nextPos = (_getGrid().visibleColumns.IndexOf(this) + 1);
      // IndexOf returns -1 when this column is not in the grid's visible list, which makes nextPos
      // 0, so a hidden column has no next visible column.
      if ((nextPos > 0) && (nextPos < _getGrid().visibleColumns.Count)) {
         return _getGrid().visibleColumns[nextPos];
      }
      return null;
   }

   internal GridColumn _getPrevVisible() {
      // A column missing from the visible list gives -2 here and returns null.
      int prevPos = (_getGrid().visibleColumns.IndexOf(this) - 1);
      if (prevPos >= 0) {
         return _getGrid().visibleColumns[prevPos];
      }
      return null;
   }

   internal GridColumn _getParent() {
   // returns the parent of this GridColumn

      return owner.owner;
   }

   /// <summary>
   /// The children list is created on first access, so reading Children always returns a list. Code
   /// that only checks for children reads the field directly so that it does not create empty
   /// lists.
   /// </summary>
   internal GridColumns _getChildren() {
   // returns (and optionally creates) the child GridColumns of this GridColumn

      if (children == null) {
         children = new GridColumns();
         children.owner = this;
         if (owner != null)
            children._setGrid(owner.grid);
      }
      return children;
   }
    
   /// <summary>
   /// A detached list loses its owner and grid. A list that is attached takes this column's grid,
   /// or null when the column is not yet in any list.
   /// </summary>
   internal void _setChildren(GridColumns value) {
     if (this.children != value) {
         if (this.children != null) {
            children.owner = null;
            children._setGrid(null);
         }
         this.children = value;
         if (this.children != null) {
            children.owner = this;
            ksGrid g = (owner == null ? null : owner.grid);
            if (children.grid != g)
               children._setGrid(g);
         }
      }      
   }
    
   internal bool _getVisible() {
   // returns whether this GridColumn is shown in the grid

      return visible;
   }
    
   internal void _setVisible(bool value) {
   // sets whether this GridColumn is shown in the grid

      if (this.visible != value) {

         if (!value) {
         // hiding the column
            GridColumn newFocus = null;
            // Focus is moved away before the column is hidden when this column or one of its
            // descendants holds it.
            if (Focused ||
               ((children != null) && children.ownsColumn(owner.grid.focusedCol))
            ) {
               // When this is the only visible sibling, focus goes to the parent, which stays on
               // screen as a leaf once its last child is hidden.
               if ((_getParent() != null) && (owner.getVisibleCount() == 1)) {
                  // only visible column of its parent, so focus on parent
                  newFocus = _getParent();
               } else {
                  // focus on the visible column after this one's span, else the one before it
                  int first = -1, last = -1;
                  for (int i = 0; i < owner.grid.visibleColumns.Count; i++) {
                     GridColumn v = owner.grid.visibleColumns[i];
                     if ((v == this) || ((children != null) && children.ownsColumn(v))) {
                        if (first < 0) first = i;
                        last = i;
                     }
                  }
                  if ((last >= 0) && (last + 1 < owner.grid.visibleColumns.Count))
                     newFocus = owner.grid.visibleColumns[last + 1];
                  else if (first > 0)
                     newFocus = owner.grid.visibleColumns[first - 1];

               }
               owner.grid._setFocusedColumn(newFocus);
            }
         }

         // The flag is set before the grid's visible list is rebuilt, so the rebuild already
         // leaves this column out.
         this.visible = value;
         owner.grid.updateVisibleList();
      }      
   }
    
   internal bool _getIsVisible() {
   // fully visible only if visible and all parent GridColumns are visible

      object p = owner.owner;
      if (p == null) {
         return visible;
      }
      GridColumn par = (GridColumn)p;
      // A column is on screen only if every ancestor is both visible and expanded.
      return (visible && par.expanded && par._getIsVisible());
   }
    
   internal ksGrid _getGrid() {
   // returns the ksGrid in which this column is being displayed
   // can be null

      if (owner != null) {
         return owner.grid;
      }
      return null;
   }

   internal void _doExpand(bool recurse) {
   // expands the GridColumn

      owner.grid.BeginUpdate();
      try {

         // Children are expanded before this column; the column itself is set through Expanded,
         // which goes through the grid.
         if (recurse && (children != null)) {
         // recursively expand
            for (int i = 0; i < children.columns.Count; i++) {
               children[i]._doExpand(true);
            }
         }

         Expanded = true;

      } finally {
         owner.grid.EndUpdate();
      }
   }

   internal void _doCollapse(bool recurse) {
   // collapses the GridColumn

      owner.grid.BeginUpdate();
      try {

         Expanded = false;
         if (recurse && (children != null)) {
         // recursively collapse
            for (int i = 0; i < children.columns.Count; i++) {
               children[i]._doCollapse(true);
            }
         }

      } finally {
         owner.grid.EndUpdate();
      }
   }

   /// <summary>
   /// The child lists are copied recursively. Data is assigned by reference, so both copies share
   /// the same user object. The copy has no owner until it is added to a list.
   /// </summary>
   internal GridColumn _doClone() {
   // makes a copy of the GridColumn

      GridColumn result = new GridColumn();
      result.id = this.id;
      result.width = this.width;
      result.height = this.height;
      result.caption = this.caption;
      result.visible = this.visible;
      result.expanded = this.expanded;
      result.enabled = this.enabled;
      result.alignment = this.alignment;
      result.data = this.data;
      result.color = this.color;
      if (this.children != null) {
         result._setChildren(this.children._doClone());
      }
      return result;
   }

   internal void _doFree() {
   // removes the column from its owner

      if (owner != null) {
         owner.Remove(this);
      }
   }

}

[Serializable]
public class GridColumns : System.Collections.IEnumerable, ISerializable {

   internal GridColumn owner;
   internal ksGrid grid;
   internal System.Collections.Generic.List<GridColumn> columns;

   /* Properties */

   /// <summary>
   /// Gets the first GridColumn in grid.
   /// </summary>
   public GridColumn First {
      get { return _getFirst(); }
   }

   /// <summary>
   /// Gets the last GridColumn in the grid.
   /// </summary>
   public GridColumn Last {
      get { return _getLast(); }
   }

   public GridColumn FirstVisible {
      get { return _getFirstVisible(); }
   }

   public GridColumn LastVisible {
      get { return _getLastVisible(); }
   }

   /// <summary>
   /// Gets the number of direct child GridColumns in the GridColumns.
   /// </summary>
   public int Count {
      get { return _getCount(); }
   }

   /// <summary>
   /// Gets the total number of GridColumns in the GridColumns hierarchy.
   /// </summary>
   public int CountAll {
      get { return _getCountAll(); }
   }

   public int Width {
      get { return _getWidth(); }
   }

   /// <summary>
   /// Gets or sets the parent GridColumn.
   /// </summary>
   public GridColumn Owner {
      get { return _getOwner(); }
      set { _setOwner(value); }
   }

   /// <summary>
   /// Gets or sets the grid of this column.
   /// </summary>
   public ksGrid Grid {
      get { return _getGrid(); }
      set { _setGrid(value); }
   }

   /* Constructors */

   /// <summary>
   /// GridColumns Constructor.
   /// </summary>
   public GridColumns() {
      columns = new System.Collections.Generic.List<GridColumn>();
   }

   /* Methods */
   
   /// <summary>
   /// Appends a GridColumn.
   /// </summary>
   /// <param name="col">GridColumn to append.</param>
   public void Add(GridColumn col) {
      _doInsert(columns.Count, col);
   }
   
   /// <summary>
   /// Create a GridColumn and appends to the GridColumns.
   /// </summary>
   /// <param name="caption">Caption for the GridColumn.</param>
   /// <param name="id">Integer value identifying this GridColumn.</param>
   /// <param name="width">GridColumn width.</param>
   /// <returns>New GridColumn.</returns>
   public GridColumn Add(string caption, int id, int width) {
      GridColumn result = new GridColumn();
      result.ID = id;
      result.Width = width;
      result.Caption = caption;
      Add(result);
      return result;
   }
   
   /// <summary>
   /// Creates columns for the Grid and append to the GridColumns.
   /// </summary>
   /// <param name="caption">Array of column captions.</param>
   /// <param name="id">Array of column IDs.</param>
   /// <param name="width">Array of column widths.</param>
   public void Add(string[] caption, int[] id, int[] width) {
      for(int i = 0; i < caption.Length; i++) {
         Add(caption[i], id[i], width[i]);
      }
   }

   /// <summary>
   /// Inserts the specified GridColumn at the indicated location.
   /// </summary>
   /// <param name="index">The index location to insert the GridColumn.</param>
   /// <param name="col">The GridColumn to insert.</param>
   public void Insert(int index, GridColumn col) {
      _doInsert(index, col);
   }

   /// <summary>
   /// Removes the GridColumn at the indicated location.
   /// </summary>
   /// <param name="index">The index location of the GridColumn to remove.</param>
   public void RemoveAt(int index) {
      _doRemoveAt(index);
   }

   /// <summary>
   /// Removes the specified GridColumn.
   /// </summary>
   /// <param name="column">The GridColumn to remove.</param>
   public void Remove(GridColumn column) {
      _doRemoveAt(columns.IndexOf(column));
   }

   /// <summary>
   /// Removes all GridColumns.
   /// </summary>
   public void Clear() {
      _doClear();
   }

   /// <summary>
   /// Changes the position of a GridColumn in the GridColumns.
   /// </summary>
   /// <param name="fromIndex">Current index location within the GridColumns.</param>
   /// <param name="toIndex">New index location within the GridColumns.</param>
   public void Move(int fromIndex, int toIndex) {
      _doMove(fromIndex, toIndex);
   }

   /// <summary>
   /// Returns the index location of the specified GridColumn.
   /// </summary>
   /// <param name="column">The GridColumn for which to obtain the index location.</param>
   public int IndexOf(GridColumn column) {
      return columns.IndexOf(column);
   }

   /// <summary>
   /// Searches the hierarchy of GridColumns and returns the first GridColumn with the 
   /// specified ID property.
   /// </summary>
   /// <param name="id">The ID of the GridColumn to retrieve. </param>
   /// <returns>The GridColumn with the matching ID property.</returns>
   public GridColumn FindID(int id) {
      return _doFindID(id);
   }

   /// <summary>
   /// Makes a copy of the GridColumns.
   /// </summary>
   public GridColumns Clone() {
      return _doClone();
   }

   /// <summary>
   /// Supports simple iteration over a GridColumns.
   /// </summary>
   public System.Collections.IEnumerator GetEnumerator() {

      for (int i = 0; i < columns.Count; i++) {
         yield return columns[i];
      }
   }

   /// <summary>
   /// Gets the GridColumn at the indicated location.
   /// </summary>
   /// <param name="index">Index of the GridColumn</param>
   public GridColumn this[int index] {
      get { return columns[index]; }
   }

   /* Internal routines */

   internal void getVisibleCols(List<GridColumn> list) {

      // Expanded columns with visible children are replaced by their visible children. The result
      // is the leaf columns in left-to-right order, which is the set that takes cells.
      foreach (GridColumn col in columns) {

         if (col.visible) {

            if (col.expanded && (col.children != null) && (col.children.getVisibleCount() > 0)) {
               col.children.getVisibleCols(list);
            } else {
               list.Add(col);
            }
         }
      }
   }
   
   internal GridColumn getVisibleCol(int index) {

      List<GridColumn> list = new List<GridColumn>();
      getVisibleCols(list);

      if (index < list.Count) {
         return list[index];
      }
      return null;
   }
   
   internal int getVisibleCount() {
   // returns the number of visible direct child columns (does NOT include hidden columns)

      int result = 0;
      for (int i = 0; i < columns.Count; i++)
         if (this[i].visible) result++;

      return result;
   }

   /// <summary>
   /// Searches the whole subtree, not just the direct children.
   /// </summary>
   internal bool ownsColumn(GridColumn col) {
   // true if this GridColumns contains the column

      if (col != null) {
         foreach (GridColumn it in columns) {
            if (it == col) return true;
            if ((it.children != null) && it.children.ownsColumn(col)) {
               return true;
            }
         }
      }
      return false;
   }

   /* ISerializable Members */

   public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
   // used by .NET serialize

      if (info == null)
         throw new ArgumentNullException("info");

      info.AddValue("Data", this.asStr());
   }

   /// <summary>
   /// The stored string holds the child count followed by each column in the format written by
   /// asStr. Input that is cut short or malformed stops the loop, and any columns read up to that
   /// point are kept.
   /// </summary>
   private GridColumns(SerializationInfo info, StreamingContext context) {
   // used by .NET deserialize

      if (info == null)
         throw new System.ArgumentNullException("info");

      string s = (string)info.GetValue("Data", typeof(string));
      int pos = 0;
      int cols = getInt(ref s, ref pos);
      columns = new List<GridColumn>();
      try {
         while (cols-- > 0) {
            this.Add(getCol(ref s, ref pos));
         }
      } catch {
      }
   }

   internal string asStr() {
   // returns a text string representing the GridColumns

      string result = columns.Count.ToString("X8");
      int i;
      for (i = 0; i < columns.Count; i++) {
         result += columns[i].asStr();
      }
      return result;
   }

   private int getInt(ref string s, ref int pos) {

      int result = int.Parse(s.Substring(pos, 8),
         System.Globalization.NumberStyles.HexNumber);
      pos += 8;
      return result;
   }

   private GridColumn getCol(ref string s, ref int pos) {

      GridColumn col = new GridColumn();
      col.id = getInt(ref s, ref pos);
      col.width = getInt(ref s, ref pos);
      col.height = getInt(ref s, ref pos);
      col.visible = (s[pos++] == '1');
      col.expanded = (s[pos++] == '1');
      col.enabled = (s[pos++] == '1');
      col.alignment = (ContentAlignment)getInt(ref s, ref pos);
      int n = getInt(ref s, ref pos);
      // The caption is read using the stored length, so it may contain any characters, including
      // digits.
      col.caption = s.Substring(pos, n);
      pos += n;
      if (s[pos++] == '1') {
         col.color = Color.FromKnownColor((KnownColor)getInt(ref s, ref pos));
      } else {
         col.color = ksHelper.IntToColor(getInt(ref s, ref pos));
      }
      n = getInt(ref s, ref pos);
      while (n-- > 0) {
         // Children are read depth first, in the same order asStr writes them.
         col._getChildren().Add(getCol(ref s, ref pos));
      }
      return col;
   }

   internal GridColumn _getFirst() {
      if (columns.Count == 0) return null;
      return columns[0];
   }
    
   internal GridColumn _getLast() {
      if (columns.Count == 0) return null;
      return columns[this._getCount() - 1];
   }
    
   internal GridColumn _getFirstVisible() {
      List<GridColumn> lst = new List<GridColumn>();
      this.getVisibleCols(lst);
      if (lst.Count == 0) {
         return null;
      } else {
         return lst[0];
      }
   }
    
   internal GridColumn _getLastVisible() {
      List<GridColumn> lst = new List<GridColumn>();
      this.getVisibleCols(lst);
      if (lst.Count == 0) {
         return null;
      } else {
         return lst[lst.Count - 1];
      }
   }
    
   internal int _getCount() {
      return columns.Count;
   }
    
   internal int _getCountAll() {
      int result = _getCount();
      foreach (GridColumn col in columns) {
         if (col.children != null) {
            result += col.children._getCountAll();
         }
      }
      return result;
   }
    
   internal int _getWidth() {
      int result = 0;

      for (int i = 0; i < columns.Count; i++) {
         result += columns[i].getWidth();
      }

      return result;
   }
    
   internal GridColumn _getOwner() {
      return owner;
   }
    
   internal void _setOwner(GridColumn value) {
      owner = value;
   }

   internal ksGrid _getGrid() {
      return grid;
   }
    
   /// <summary>
   /// The grid is passed down through every nested children list, so all levels of the subtree
   /// point to the same grid.
   /// </summary>
   internal void _setGrid(ksGrid value) {
      grid = value;
      foreach (GridColumn child in columns) {
         if (child.children != null)
            child.children._setGrid(value);
      }
   }

   internal void _doInsert(int index, GridColumn col) {

      // The owner and grid are set before the column is inserted, so the grid's visible-list
      // rebuild already sees the column as attached.
      col.owner = this;
      if (col.children != null)
         col.children._setGrid(grid);

      columns.Insert(index, col);

      if (grid != null)
         grid.updateVisibleList();

      // The first visible column added to a grid that has no focus receives the focus.
      if (col.visible && (grid != null) && (grid.focusedCol == null)) {
         col.Focused = true;
      }
   }

   internal void _doRemoveAt(int index) {

      if (grid != null)
         grid.BeginUpdate();
      GridColumn c = columns[index];
      bool wasVisible = c.visible;
      // The column is hidden first, so that focus moves off it or its descendants while it is
      // still in the list and its neighbours can still be found.
      if (grid != null)
         c._setVisible(false);
      if (c.children != null)
         c.children._setGrid(null);
      c.owner = null;
      columns.RemoveAt(index);
      c.visible = wasVisible;
      if (grid != null) {
         grid.updateVisibleList();
         grid.EndUpdate();
      }
   }

   internal void _doClear() {

      if (grid != null)
         grid.BeginUpdate();
      
      try {

         // Removes from the end, so the indices still to be removed do not shift. Each removal's
         // own BeginUpdate and EndUpdate nest inside the outer pair.
         for (int i = this._getCount(); i > 0; i--) {
            this._doRemoveAt(i - 1);
         }

      } finally {
         if (grid != null)
            grid.EndUpdate();
      }
   }

   internal void _doMove(int fromIndex, int toIndex) {

      if (fromIndex != toIndex) {
         GridColumn c = columns[fromIndex];
         // toIndex refers to the list after the column is taken out. Moving a column from 0 to 2
         // in a list of four puts it after the original items 1 and 2.
         columns.RemoveAt(fromIndex);
         columns.Insert(toIndex, c);
         if (grid != null)
            grid.updateVisibleList();
      }
   }

   internal GridColumn _doFindID(int id) {
      foreach (GridColumn col in columns) {
         // The search is depth first. When ids are duplicated, the column met first in that order
         // is returned.
         if (col.id == id) return col;
         if (col.children != null) {
            GridColumn child = col.children._doFindID(id);
            if (child != null) return child;
         }
      }
      return null;
   }

   internal GridColumns _doClone() {
      GridColumns result = new GridColumns();
      GridColumn colClone;
      foreach (GridColumn col in columns) {
         colClone = col._doClone();
         // The copies are added while the new list has no grid, so they are neither focused nor
         // added to any grid's visible list.
         result.Add(colClone);
      }
      result._setGrid(null);
      result.owner = null;
      return result;
   }
}
}
