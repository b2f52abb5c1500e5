using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.KS {

/* ============================================================
				ColumnEventArgs
=============================================================== */

public class ColumnEventArgs : EventArgs {
	/// <summary>
	/// The GridColumn involved in this event.
	/// <seealso cref="GridColumn"/>
	/// </summary>
	public GridColumn Column;

	/// <summary>
	/// ColumnEventArgs Constructor.
	/// </summary>
	public ColumnEventArgs (GridColumn column) {
		Column = column;
	}
}

/* ============================================================
				ColumnCancelEventArgs
=============================================================== */

public class ColumnCancelEventArgs : ColumnEventArgs {
	/// <summary>
	/// Set to true to cancel the event.
	/// </summary>
	public bool Cancel;

	/// <summary>
	/// ColumnCancelEventArgs Constructor.
	/// </summary>
	public ColumnCancelEventArgs(GridColumn column) : base (column) {
		// Stays false unless a handler sets it, so the action goes ahead by default.
		Cancel = false;
	}
}


/* ============================================================
				ColumnCancelSizingEventArgs
=============================================================== */

public class ColumnCancelSizingEventArgs : ColumnCancelEventArgs {
	/// <summary>
	/// Largest width allowed for the GridColumn.
	/// </summary>
	public int MaxWidth;
   /// <summary>
   /// Smallest width allowed for the GridColumn.
   /// </summary>
	public int MinWidth;

	/// <summary>
	/// ColumnCancelSizingEventArgs Constructor.
	/// </summary>
	public ColumnCancelSizingEventArgs(GridColumn column, int maxWidth,
      int minWidth) : base (column)
   {
		// Both bounds are passed as given; the constructor does not check that MinWidth is at most
		// MaxWidth.
		MaxWidth = maxWidth;
      MinWidth = minWidth;
	}

}


/* ============================================================
				ColumnMovingEventArgs
=============================================================== */

public class ColumnMovingEventArgs : ColumnCancelEventArgs {
	/// <summary>
	/// New index location for the GridColumn.
	/// </summary>
	public int NewIndex;

	/// <summary>
	/// ColumnMovingEventArgs Constructor.
	/// </summary>
	public ColumnMovingEventArgs(GridColumn column, int newIndex) :
   base (column) {
		NewIndex = newIndex;
	}
}


/* ============================================================
				CellEventArgs
=============================================================== */

public class CellEventArgs : NodeEventArgs {
	/// <summary>
	/// The row's GridColumn.
	/// </summary>
	public GridColumn Column;
	/// <summary>
	/// The visible row index location.
	/// </summary>
	public int Row;

	/// <summary>
	/// CellEventArgs Constructor.
	/// </summary>
	public CellEventArgs(ksNode node, GridColumn column, int row) : base (node) {
		Column = column;
		// Row counts only the rows currently shown, not positions in the node tree.
		Row = row;
	}
}


/* ============================================================
				CellCancelEventArgs
=============================================================== */

public class CellCancelEventArgs : CellEventArgs {
	/// <summary>
	/// Set to true to cancel the event.
	/// </summary>
	public bool Cancel;

	/// <summary>
	/// CellCancelEventArgs Constructor.
	/// </summary>
	public CellCancelEventArgs(ksNode node, GridColumn column, int row) :
   base (node, column, row) {
		Cancel = false;
	}
}


/* ============================================================
				CellMouseEventArgs
=============================================================== */

public class CellMouseEventArgs : MouseEventArgs {
	/// <summary>
	/// The cell's ksNode.
	/// </summary>
	public ksNode Node;
	/// <summary>
	/// The cell's GridColumn.
	/// </summary>
	public GridColumn Column;
	/// <summary>
	/// The visible row index location.
	/// </summary>
	public int Row;

	/// <summary>
	/// CellMouseEventArgs Constructor.
	/// </summary>
	public CellMouseEventArgs(ksNode node, GridColumn column, int row,
         MouseEventArgs e) :
         base(e.Button, e.Clicks, e.X, e.Y, e.Delta) {

      // The button, clicks, position and wheel delta come from the original mouse event, so X and
      // Y are in the same coordinates as e.
      Node = node;
		Column = column;
		Row = row;
	}
}


/* ============================================================
				CellPaintEventArgs
=============================================================== */

public class CellPaintEventArgs : CellEventArgs {
	/// <summary>
	/// Cell area to paint.
	/// </summary>
	public Rectangle Rect;
	/// <summary>
	/// Set to false to cancel the default paint of the cell.
	/// </summary>
	public bool DoDefaultDraw;
	/// <summary>
	/// Graphics object for painting.
	/// </summary>
	public Graphics Graphics;

	/// <summary>
	/// CellPaintEventArgs Constructor.
	/// </summary>
	public CellPaintEventArgs(ksNode node, GridColumn column, int row,
         Rectangle rect, Graphics graphics) :
         base (node, column, row) {

		// A new Rectangle is built from the given location and size.
		Rect = new Rectangle(rect.Location, rect.Size);
		// Default drawing runs unless a handler turns it off.
		DoDefaultDraw = true;
		Graphics = graphics;
	}
}


/* ============================================================
				RowEventArgs
=============================================================== */

public class RowEventArgs : EventArgs {
	/// <summary>
	/// The row's GridColumn.
	/// </summary>
	public GridColumn Column;

	/// <summary>
	/// The visible row index location.
	/// </summary>
	public int Row;

	/// <summary>
	/// RowEventArgs Constructor.
	/// </summary>
	public RowEventArgs(GridColumn column, int row) {
		Column = column;
		// Row counts only visible rows.
		Row = row;
	}
}


/* ============================================================
				RowCancelSizingEventArgs
=============================================================== */

public class RowCancelSizingEventArgs : RowEventArgs {
	/// <summary>
	/// The node for the cancel-sizing row.
	/// </summary>
	public ksNode Node;

	/// <summary>
	/// Set to true to cancel the event.
	/// </summary>
	public bool Cancel;

	/// <summary>
	/// Largest height allowed for the row.
	/// </summary>
	public int MaxHeight;

   /// <summary>
   /// Smallest height allowed for the row.
   /// </summary>
	public int MinHeight;

	/// <summary>
	/// RowCancelSizingEventArgs Constructor.
	/// </summary>
	public RowCancelSizingEventArgs(GridColumn column, int row, ksNode node,
   int maxHeight, int minHeight) : base (column, row) {
      Node = node;
		// Row sizing goes ahead unless a handler cancels it. The bounds are stored as given,
		// without checking their order.
		Cancel = false;
		MaxHeight = maxHeight;
		MinHeight = minHeight;
	}
}
}
