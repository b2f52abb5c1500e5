/*
 * A WinForms control that paints a header band of nested, expandable columns above rows taken from
 * an attached tree, and turns mouse and keyboard input into column sizing, row sizing, column
 * moving, expand/collapse, cell focus and in-place text editing. Every state change is wrapped in
 * BeginUpdate/EndUpdate. OnPaint draws nothing while updateCount is nonzero, and the outermost
 * EndUpdate recomputes the horizontal scroll bar, refreshes and raises OnEndUpdate. X positions
 * are column offsets minus hscrollPos. Y positions start at captionHeight and add node heights
 * along the tree's topNode/nextVisible chain. Row 0 is the caption band, rows from 1 are visible
 * nodes, and -1 means no row. Drags keep their state in gridState, prevX/prevY, prevCol and
 * draggedCol from mouse down through mouse up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace weldeMex.KS
{
	[DefaultProperty("Columns")]
	[DefaultEvent("CellPaint")]
	public class ksGrid : UserControl
	{
		#region Fields
		/// <summary>
		/// Backing delegates for the custom events below. Every raise site reads the field directly
		/// and invokes it only when it is non-null.
		/// </summary>
		private EventHandler onEndUpdate;
		private EventHandler cancelEdit;
		private ColumnCancelEventHandler preExpand;
		private ColumnCancelEventHandler preCollapse;
		private ColumnEventHandler postExpand;
		private ColumnEventHandler postCollapse;
		private ColumnEventHandler postColumnMove;
		private ColumnEventHandler postColumnSize;
		private ColumnCancelSizingEventHandler preColumnSize;
		private ColumnMovingEventHandler preColumnMove;
		private CellCancelEventHandler preCellFocus;
		private CellEventHandler postCellFocus;
		private CellEventHandler cellEnter;
		private CellEventHandler cellExit;
		private CellMouseEventHandler cellClick;
		private CellPaintEventHandler cellPaint;
		private RowCancelSizingEventHandler preRowSize;
		private RowEventHandler postRowSize;
		private EditedEventHandler postEdit;
		private PlusMinusDraw plusMinusDraw;
		private PaintEventHandler postPaint;

		/// <summary>
		/// Supplies the row layout (topNode, the nextVisible chain, node heights and node tops). It
		/// is assigned through _setTree, which keeps exactly one OnEndUpdate subscription and one
		/// vertical scroll subscription on the current tree.
		/// </summary>
		internal ksTree tree;
		/// <summary>
		/// Collection currently shown. _doEnterColumn swaps in a clone of one column's children,
		/// and _doExitColumn restores the saved collection.
		/// </summary>
		internal GridColumns columns;
		/// <summary>
		/// Column holding keyboard focus. It is combined with the tree's focused node to find the
		/// highlighted cell.
		/// </summary>
		internal GridColumn focusedCol;

		/// <summary>
		/// Together with mouseOverRow, this records the cell under the pointer, so CellExit and
		/// CellEnter fire only when that cell changes.
		/// </summary>
		internal GridColumn mouseOverCol;
		/// <summary>
		/// Column being resized or moved. During row sizing it is the column whose caption band or
		/// row is being dragged.
		/// </summary>
		internal GridColumn draggedCol;

		/// <summary>
		/// Backing fields for the colour properties. The properties read and write them by index
		/// through _getColor and _setColor.
		/// </summary>
		internal Color lineColor;
		internal Color focusColor;
		internal Color focusRowColor;
		internal Color focusColColor;
		internal Color transparentColor;
		internal Color captionFontColor;
		internal Color captionTopColor;
		internal Color captionBottomColor;
		internal bool allowColumnSize;
		internal bool allowRowSize;
		internal bool allowColumnMove;
		/// <summary>
		/// Height in pixels of the caption band. The first body row starts at this Y.
		/// </summary>
		internal int captionHeight;
		/// <summary>
		/// Client position where the last reversible line was drawn. Drawing again at the same spot
		/// erases that line. Mouse up resets both values to -1.
		/// </summary>
		internal int prevX;
		internal int prevY;
		/// <summary>
		/// Row index under the pointer, with -1 meaning none. It is compared on each move to detect
		/// cell changes.
		/// </summary>
		internal int mouseOverRow;
		/// <summary>
		/// Pixel offset subtracted from every column's X. updateScrollBar clamps it to the range
		/// the scroll bar allows.
		/// </summary>
		internal int hscrollPos;
		/// <summary>
		/// Nesting depth of BeginUpdate. Painting is skipped while it is above zero.
		/// </summary>
		internal int updateCount;
		internal GridState gridState;
		internal HScrollBar hscroll;
		/// <summary>
		/// Typed as object because it holds two kinds of value. During a column move it holds the
		/// current drop-target GridColumn. During row sizing it holds the ksNode being resized, or
		/// null for the caption band.
		/// </summary>
		internal object prevCol;
		/// <summary>
		/// Stack of triples pushed by _doEnterColumn in the order hscrollPos, focusedCol, columns.
		/// _doExitColumn pops them using offsets from the end.
		/// </summary>
		internal List<object> enterList;

		/// <summary>
		/// In-place editor, created on the first call to _doEdit. Its Visible flag marks whether an
		/// edit is in progress.
		/// </summary>
		public TextBox editBox;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Flat, left-to-right list of the visible leaf columns that the caption band resolves to.
		/// Hit testing, body drawing and width sums index into this list, so it must be rebuilt
		/// whenever columns or expansion change.
		/// </summary>
		internal List<GridColumn> visibleColumns = new List<GridColumn>();
		#endregion

		#region Props
		/// <summary>
		/// Assigning a collection rebinds it to this grid, rebuilds visibleColumns and focuses its
		/// first visible column, all inside one update.
		/// </summary>
		[Editor(typeof(KS._ColumnsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public GridColumns Columns
		{
			get { return _getColumns(); }
			set { _setColumns(value); }
		}

		public ksTree Tree
		{
			get { return _getTree(); }
			set { _setTree(value); }
		}

		/// <summary>
		/// Routed through an update pair so the outermost EndUpdate re-runs updateScrollBar. The
		/// border width enters the fit test there, and the control then repaints.
		/// </summary>
		public BorderStyle BorderStyle
		{
			get { return base.BorderStyle; }
			set
			{
				if(base.BorderStyle != value)
				{
					BeginUpdate();
					base.BorderStyle = value;
					EndUpdate();
				}
			}
		}

		public int CaptionHeight
		{
			get { return _getCaptionHeight(); }
			set { _setCaptionHeight(value); }
		}

		/// <summary>
		/// The setter does not clamp. The EndUpdate that follows runs updateScrollBar, which limits
		/// the value to 0..(total width - Width) when the bar shows and resets it to 0 otherwise.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int HScrollPos
		{
			get { return _getHScrollPos(); }
			set { _setHScrollPos(value); }
		}

		/// <summary>
		/// Setting a column that is not visible does nothing. PreCellFocus can also veto the
		/// change.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GridColumn FocusedColumn
		{
			get { return _getFocusedColumn(); }
			set { _setFocusedColumn(value); }
		}

		/// <summary>
		/// These three flags are read only by the mouse handlers, when choosing split cursors and
		/// when starting a column move.
		/// </summary>
		public bool AllowColumnSize
		{
			get { return allowColumnSize; }
			set { allowColumnSize = value; }
		}

		public bool AllowRowSize
		{
			get { return allowRowSize; }
			set { allowRowSize = value; }
		}

		public bool AllowColumnMove
		{
			get { return allowColumnMove; }
			set { allowColumnMove = value; }
		}

		/// <summary>
		/// Index 0 maps to base.BackColor. The other colour properties use indices 2 through 9 as
		/// laid out in _getColor.
		/// </summary>
		public override Color BackColor
		{
			get { return _getColor(0); }
			set { _setColor(0, value); }
		}

		public Color CaptionTopColor
		{
			get { return _getColor(8); }
			set { _setColor(8, value); }
		}

		public Color CaptionBottomColor
		{
			get { return _getColor(9); }
			set { _setColor(9, value); }
		}

		public Color CaptionFontColor
		{
			get { return _getColor(2); }
			set { _setColor(2, value); }
		}

		public Color FocusColor
		{
			get { return _getColor(3); }
			set { _setColor(3, value); }
		}

		public Color FocusRowColor
		{
			get { return _getColor(4); }
			set { _setColor(4, value); }
		}

		public Color FocusColumnColor
		{
			get { return _getColor(5); }
			set { _setColor(5, value); }
		}

		public Color LineColor
		{
			get { return _getColor(6); }
			set { _setColor(6, value); }
		}

		public Color TransparentColor
		{
			get { return _getColor(7); }
			set { _setColor(7, value); }
		}
		#endregion

		public ksGrid() : base()
		{
			InitializeComponent();
			init();
		}

		/// <summary>
		/// Adds the control to the designer container before the usual initialisation.
		/// </summary>
		public ksGrid(System.ComponentModel.IContainer container) : base()
		{
			container.Add(this);
			InitializeComponent();
			init();
		}

		#region Public Methods
		/// <summary>
		/// Calls nest, and each one needs exactly one matching EndUpdate. Only the call that brings
		/// the count back to zero repaints.
		/// </summary>
		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			_doEndUpdate();
		}

		/// <summary>
		/// X is in client coordinates. Returns the visible leaf column covering it, or null past
		/// the last column.
		/// </summary>
		public GridColumn ColumnAtX(int X)
		{
			return _doColumnAtX(X);
		}

		/// <summary>
		/// Inside the caption band this returns the header whose band contains Y, which can be a
		/// parent column. Below the band it returns the leaf column.
		/// </summary>
		public GridColumn ColumnAtPos(int X, int Y)
		{
			return _doColumnAtPos(X, Y);
		}

		public int RowAtY(int Y)
		{
			return _doRowAtY(Y);
		}

		public ksNode NodeAtY(int Y)
		{
			return _doNodeAtY(Y);
		}

		/// <summary>
		/// Row 1 is the tree's top node. Rows 0 and -1 give null.
		/// </summary>
		public ksNode NodeAtRow(int row)
		{
			return _doNodeAtRow(row);
		}

		/// <summary>
		/// Returns 0 for a null node, meaning the caption row. Returns -1 for a node not within the
		/// control's height.
		/// </summary>
		public int NodeRow(ksNode node)
		{
			return _doNodeRow(node);
		}

		public Rectangle CellRect(GridColumn column, ksNode node)
		{
			return _doCellRect(column, node);
		}

		public Rectangle CellRect(GridColumn column, int row)
		{
			return _doCellRect(column, row);
		}

		public bool IsFocused(GridColumn column, ksNode node)
		{
			return _doIsFocused(column, node);
		}

		public int GetVisibleHeight()
		{
			return _doGetVisibleHeight();
		}

		public int GetVisibleWidth()
		{
			return _doGetVisibleWidth();
		}

		/// <summary>
		/// Draws with GDI through TextRenderer. DrawString below uses GDI+ with a 2 px inset.
		/// </summary>
		public void DrawText(string text, Rectangle rect, ContentAlignment alignment, bool singleLine, Font font, Color foreColor, Graphics graphics)
		{
			_doDrawText(text, rect, alignment, singleLine, font, foreColor, graphics);
		}

		public void DrawString(string text, Rectangle rect, ContentAlignment alignment, bool singleLine, Font font, Brush brush, Graphics graphics)
		{
			_doDrawString(text, rect, alignment, singleLine, font, brush, graphics);
		}

		public void DrawCheckBox(Rectangle rect, bool check, Pen pen, bool drawRectangle, ContentAlignment ca, Graphics graphics)
		{
			_doDrawCheck(rect, check, pen, drawRectangle, ca, graphics);
		}

		/// <summary>
		/// Appends the column to the top-level collection, or to parent's children when a parent is
		/// given. The caller keeps the returned column to set further properties.
		/// </summary>
		public GridColumn AddColumn(int id, int width, string text, ContentAlignment ca = ContentAlignment.TopLeft, GridColumn parent = null)
		{
			GridColumn column = new GridColumn();
			column.ID = id; // pomocny identifikator
			column.Width = width;
			column.Caption = text;
			column.Alignment = ca;

			if(parent == null)
			{
				Columns.Add(column);
			}
			else
			{
				parent.Children.Add(column);
			}

			return column;
		}

		/// <summary>
		/// Replaces the displayed columns with a clone of column.children and saves the current
		/// view. Each call must be balanced by ExitColumn.
		/// </summary>
		public void EnterColumn(GridColumn column)
		{
			_doEnterColumn(column);
		}

		public void ExitColumn()
		{
			_doExitColumn();
		}

		public void Edit(Rectangle rect, string text, HorizontalAlignment alignment, Font font)
		{
			_doEdit(rect, text, alignment, font);
		}

		public void Edit(GridColumn column, ksNode node, string text, HorizontalAlignment alignment, Font font)
		{
			_doEdit(column, node, text, alignment, font);
		}
		#endregion

		#region Events
		/// <summary>
		/// Every custom event uses the same lock-free accessor. It reads the current delegate,
		/// builds the combined or reduced delegate, and stores it with CompareExchange only if the
		/// field still holds what was read.
		/// </summary>
		public event EventHandler OnEndUpdate
		{
			add
			{
				EventHandler prev;
				EventHandler cur = onEndUpdate;
				do
				{
					prev = cur;
					// CompareExchange returns the value it found. If another thread changed the
					// field in between, that value differs from prev and the loop retries from it.
					cur = Interlocked.CompareExchange
						(ref onEndUpdate, (EventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				EventHandler prev;
				EventHandler cur = onEndUpdate;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref onEndUpdate, (EventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised by endEdit when Escape or a scroll hides the editor without committing its text.
		/// </summary>
		public event EventHandler CancelEdit
		{
			add
			{
				EventHandler prev;
				EventHandler cur = cancelEdit;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cancelEdit, (EventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				EventHandler prev;
				EventHandler cur = cancelEdit;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cancelEdit, (EventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised by setColumnExpanded before a column opens. Setting Cancel leaves the column
		/// collapsed and the layout untouched.
		/// </summary>
		public event ColumnCancelEventHandler PreExpand
		{
			add
			{
				ColumnCancelEventHandler prev;
				ColumnCancelEventHandler cur = preExpand;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preExpand, (ColumnCancelEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnCancelEventHandler prev;
				ColumnCancelEventHandler cur = preExpand;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preExpand, (ColumnCancelEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		public event ColumnCancelEventHandler PreCollapse
		{
			add
			{
				ColumnCancelEventHandler prev;
				ColumnCancelEventHandler cur = preCollapse;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preCollapse, (ColumnCancelEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnCancelEventHandler prev;
				ColumnCancelEventHandler cur = preCollapse;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preCollapse, (ColumnCancelEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised inside the expand update, after visibleColumns is rebuilt and focus has moved to
		/// the first child. A handler's changes are painted by the same final refresh.
		/// </summary>
		public event ColumnEventHandler PostExpand
		{
			add
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postExpand;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postExpand, (ColumnEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postExpand;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postExpand, (ColumnEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		public event ColumnEventHandler PostCollapse
		{
			add
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postCollapse;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postCollapse, (ColumnEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postCollapse;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postCollapse, (ColumnEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised on mouse up after the dragged column is reinserted at the drop target's index.
		/// </summary>
		public event ColumnEventHandler PostColumnMove
		{
			add
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postColumnMove;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postColumnMove, (ColumnEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postColumnMove;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postColumnMove, (ColumnEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		public event ColumnEventHandler PostColumnSize
		{
			add
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postColumnSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postColumnSize, (ColumnEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnEventHandler prev;
				ColumnEventHandler cur = postColumnSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postColumnSize, (ColumnEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised twice for a column resize. On hover it carries zero limits and decides whether
		/// the split cursor appears. On mouse down it carries the screen-derived maximum width and
		/// a minimum of 5.
		/// </summary>
		public event ColumnCancelSizingEventHandler PreColumnSize
		{
			add
			{
				ColumnCancelSizingEventHandler prev;
				ColumnCancelSizingEventHandler cur = preColumnSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preColumnSize, (ColumnCancelSizingEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnCancelSizingEventHandler prev;
				ColumnCancelSizingEventHandler cur = preColumnSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preColumnSize, (ColumnCancelSizingEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised each time the drop target under the pointer changes during a column drag. Cancel
		/// keeps the previous target and marker.
		/// </summary>
		public event ColumnMovingEventHandler PreColumnMove
		{
			add
			{
				ColumnMovingEventHandler prev;
				ColumnMovingEventHandler cur = preColumnMove;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preColumnMove, (ColumnMovingEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				ColumnMovingEventHandler prev;
				ColumnMovingEventHandler cur = preColumnMove;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preColumnMove, (ColumnMovingEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised by _setFocusedColumn with the tree's focused node and its row. Cancel keeps the
		/// old column focused.
		/// </summary>
		public event CellCancelEventHandler PreCellFocus
		{
			add
			{
				CellCancelEventHandler prev;
				CellCancelEventHandler cur = preCellFocus;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preCellFocus, (CellCancelEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				CellCancelEventHandler prev;
				CellCancelEventHandler cur = preCellFocus;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preCellFocus, (CellCancelEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		public event CellEventHandler PostCellFocus
		{
			add
			{
				CellEventHandler prev;
				CellEventHandler cur = postCellFocus;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postCellFocus, (CellEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				CellEventHandler prev;
				CellEventHandler cur = postCellFocus;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postCellFocus, (CellEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised when the pointer moves onto a different cell. Row 0 means a caption cell.
		/// </summary>
		public event CellEventHandler CellEnter
		{
			add
			{
				CellEventHandler prev;
				CellEventHandler cur = cellEnter;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellEnter, (CellEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				CellEventHandler prev;
				CellEventHandler cur = cellEnter;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellEnter, (CellEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised when the pointer leaves the previously hovered cell, and also when the control
		/// loses focus.
		/// </summary>
		public event CellEventHandler CellExit
		{
			add
			{
				CellEventHandler prev;
				CellEventHandler cur = cellExit;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellExit, (CellEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				CellEventHandler prev;
				CellEventHandler cur = cellExit;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellExit, (CellEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised on mouse down in a cell, unless the press hit a plus/minus box or started a
		/// column move. It fires before focus moves to the clicked cell.
		/// </summary>
		public event CellMouseEventHandler CellClick
		{
			add
			{
				CellMouseEventHandler prev;
				CellMouseEventHandler cur = cellClick;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellClick, (CellMouseEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				CellMouseEventHandler prev;
				CellMouseEventHandler cur = cellClick;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellClick, (CellMouseEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// For caption cells (row 0), DoDefaultDraw in the args decides whether the caption text is
		/// drawn. For body cells it is raised once per visible node and column, and the grid paints
		/// no cell content itself.
		/// </summary>
		public event CellPaintEventHandler CellPaint
		{
			add
			{
				CellPaintEventHandler prev;
				CellPaintEventHandler cur = cellPaint;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellPaint, (CellPaintEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				CellPaintEventHandler prev;
				CellPaintEventHandler cur = cellPaint;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref cellPaint, (CellPaintEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised both on hover, with zero limits, and on mouse down, with the maximum height and a
		/// 5 px minimum. Cancel suppresses the split cursor or the drag.
		/// </summary>
		public event RowCancelSizingEventHandler PreRowSize
		{
			add
			{
				RowCancelSizingEventHandler prev;
				RowCancelSizingEventHandler cur = preRowSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preRowSize, (RowCancelSizingEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				RowCancelSizingEventHandler prev;
				RowCancelSizingEventHandler cur = preRowSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref preRowSize, (RowCancelSizingEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Carries row 0 when a caption band height was dragged, and the node's row otherwise.
		/// </summary>
		public event RowEventHandler PostRowSize
		{
			add
			{
				RowEventHandler prev;
				RowEventHandler cur = postRowSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postRowSize, (RowEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				RowEventHandler prev;
				RowEventHandler cur = postRowSize;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postRowSize, (RowEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised when an edit is committed by Return or focus loss. A handler that sets OK to
		/// false keeps the editor visible.
		/// </summary>
		public event EditedEventHandler PostEdit
		{
			add
			{
				EditedEventHandler prev;
				EditedEventHandler cur = postEdit;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postEdit, (EditedEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				EditedEventHandler prev;
				EditedEventHandler cur = postEdit;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postEdit, (EditedEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		/// <summary>
		/// Raised for each caption that shows a plus/minus glyph. DoDefaultDraw false suppresses
		/// the built-in image.
		/// </summary>
		public event PlusMinusDraw PlusMinusDraw
		{
			add
			{
				PlusMinusDraw prev;
				PlusMinusDraw cur = plusMinusDraw;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref plusMinusDraw, (PlusMinusDraw)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				PlusMinusDraw prev;
				PlusMinusDraw cur = plusMinusDraw;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref plusMinusDraw, (PlusMinusDraw)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}

		public event PaintEventHandler PostPaint
		{
			add
			{
				PaintEventHandler prev;
				PaintEventHandler cur = postPaint;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postPaint, (PaintEventHandler)Delegate.Combine(prev, value), prev);
				} while(cur != prev);
			}
			remove
			{
				PaintEventHandler prev;
				PaintEventHandler cur = postPaint;
				do
				{
					prev = cur;
					cur = Interlocked.CompareExchange
						(ref postPaint, (PaintEventHandler)Delegate.Remove(prev, value), prev);
				} while(cur != prev);
			}
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Resizing only repositions the scroll bar. The update pair then refits it and repaints.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			_doOnResize(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			_doOnMouseMove(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			_doOnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			_doOnMouseUp(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			_doOnKeyDown(e);
		}

		/// <summary>
		/// Returning true makes paging, home/end and arrow keys reach OnKeyDown instead of being
		/// used for focus navigation. Every other key returns false without consulting the base
		/// class.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch(keyData)
			{
				case Keys.Prior: case Keys.Next:
				case Keys.End: case Keys.Home:
				case Keys.Left: case Keys.Up:
				case Keys.Right: case Keys.Down:
					return true;
				default:
					return false;
			}
		}

		protected override void OnLeave(EventArgs e)
		{
			_doOnLeave(e);
			base.OnLeave(e);
		}
		#endregion

		#region Draw Method
		/// <summary>
		/// Paints in three passes over visibleColumns: column background fills, then row fills and
		/// grid lines, then per-cell CellPaint. The caption band is painted first. clipRectangle is
		/// not consulted, so the whole visible area is drawn each time.
		/// </summary>
		internal void draw(Graphics g, Rectangle clipRectangle)
		{
			if(columns == null)
			{
				return;
			}

			// Right edge of the last column in client coordinates, limited to the control width,
			// so the caption gradient stops where the columns end.
			int width = columns._getWidth() - hscrollPos;
			
			if(width > Width)
			{
				width = Width;
			}

			// Vertical gradient from the top colour at y 0 to the bottom colour just past the
			// caption band.
			using(LinearGradientBrush bs = new LinearGradientBrush
			(
				new Point(0, 0),
				new Point(0, captionHeight + 1),
				captionTopColor,
				captionBottomColor
			))
			{
				using(Pen p = new Pen(this.ForeColor))
				{
					// With a caption of 2 px or less the fill height would be zero or negative, so
					// the header is skipped entirely.
					if(captionHeight > 2)
					{
						g.FillRectangle(bs, 0, 1, width - 1, captionHeight - 2);
						GridColumn col = columns._getFirst();
						for(; col != null; col = col._getNext())
						{
							if(col._getIsVisible())
							{
								Rectangle r = _doCellRect(col, 0);

								// Columns are laid out left to right, so once one starts past the
								// control's width none of the rest can be visible.
								if(r.Left > Width)
								{
									break;
								}

								int addWidth = 0;
								bool b;
								// A header with visible children gets an 8x8 plus/minus glyph
								// inset 3 px from its corner. Its caption text is shifted 13 px
								// right, which clears the 3 px inset plus the 8 px glyph.
								if(col.children != null && col.children.getVisibleCount() > 0)
								{
									Rectangle tmp = new Rectangle(r.Left + 3, r.Top + 3, 8, 8);
									if(plusMinusDraw != null)
									{
										PlusMinusDrawEventArgs args = new PlusMinusDrawEventArgs(col, tmp, g);
										plusMinusDraw(this, args);
										b = args.DoDefaultDraw;
									}
									else
									{
										b = true;
									}
									if(b)
									{
										g.DrawImage(col.Expanded ? Images.minus : Images.plus, tmp.Location);
									}
									addWidth = 13;
								}

								r.X += addWidth;
								r.Width -= addWidth;

								b = true;
								if(cellPaint != null)
								{
									CellPaintEventArgs args = new CellPaintEventArgs(null, col, 0, r, g);
									cellPaint(this, args);
									b = args.DoDefaultDraw;
								}
								if(b)
								{
									// Caption text is drawn with word wrap rather than single-line
									// ellipsis.
									_doDrawText(col.caption, r, col.alignment, false, Font, captionFontColor, g);
								}

								// Restores the full cell rectangle so the bevel lines also frame
								// the glyph area.
								r.X -= addWidth;
								r.Width += addWidth;

								// A header cell taller than the band, such as a leaf under nested
								// headers, has its bevel bottom cut at captionHeight.
								int height = (r.Bottom <= captionHeight) ? r.Bottom : captionHeight;

								// WhiteSmoke on the top and left with Gray on the bottom and right
								// gives each header a raised look.
								p.Color = Color.WhiteSmoke;
								g.DrawLine(p, r.Left, height - 1, r.Left, r.Top);
								g.DrawLine(p, r.Left, r.Top, r.Right - 1, r.Top);
								p.Color = Color.Gray;
								g.DrawLine(p, r.Left, height - 1, r.Right - 1, height - 1);
								g.DrawLine(p, r.Right - 1, height - 1, r.Right - 1, r.Top - 1);
								p.Color = this.ForeColor;
							}
						}
					}

					if(tree != null)
					{
						using(SolidBrush sb = new SolidBrush(Color.Transparent))
						{
							// tmpWidth accumulates each column's right edge in client coordinates,
							// starting at -hscrollPos so scrolled-off columns come out negative.
							int tmpWidth = -hscrollPos;

							// Pixel bottom of the last drawn row, including the caption and capped
							// at Height. The column fills and vertical lines stop there.
							int b = _doGetVisibleHeight();
							for(int i = 0; i < visibleColumns.Count; i++)
							{
								GridColumn col = visibleColumns[i];
								width = col.getWidth();

								tmpWidth += width;

								// Columns whose right edge is still left of the view are skipped.
								// The loop ends at the first column whose left edge lies past the
								// control.
								if(tmpWidth >= 0)
								{
									if(tmpWidth - width > Width)
									{
										break;
									}
									sb.Color = Color.Transparent;
									// The focused column's colour takes priority over the column's
									// own colour. A column colour equal to BackColor or
									// Transparent is treated as no fill.
									if(col.Focused == true && FocusColumnColor != Color.Transparent)
									{
										sb.Color = FocusColumnColor;
									}
									else
									{
										if(col.color != BackColor && col.color != Color.Transparent)
										{
											sb.Color = col.color;
										}
									}

									if(sb.Color != Color.Transparent)
									{
										g.FillRectangle(sb, tmpWidth - width, captionHeight, width - 1, b - captionHeight);
									}
								}
							}

							p.Color = lineColor;
							ksNode node = tree.topNode;

							// n is the top of the current row. The loop stops at the first row
							// that starts at or below the bottom of the control.
							int n = captionHeight;
							int visibleWidth = _doGetVisibleWidth();
							for(; node != null && n < Height; node = node.nextVisible)
							{
								if(node._getFocused())
								{
									if(focusRowColor != BackColor && focusRowColor != Color.Transparent)
									{
										sb.Color = focusRowColor;
										g.FillRectangle(sb, 0, n, visibleWidth, node.height);
									}

									if(focusedCol != null)
									{
										// Row 1 supplies only the focused column's X and width. Y
										// and Height are replaced with this node's, so the focus
										// fill lands on the focused node wherever it is.
										Rectangle rectFocus = _doCellRect(focusedCol, 1);
										rectFocus.Height = node.height;
										rectFocus.Y = n;
										sb.Color = focusColor;
										g.FillRectangle(sb, rectFocus);
									}
								}
								n += node.height;
								// Each row's separator is drawn on its last pixel, inside the
								// row's own height.
								g.DrawLine(p, 0, n - 1, visibleWidth - 1, n - 1);
							}

							tmpWidth = -hscrollPos;
							for(int i = 0; i < visibleColumns.Count; i++)
							{
								width = visibleColumns[i].width;
								tmpWidth += width;
								if(tmpWidth >= 0)
								{
									if(tmpWidth - width > Width)
									{
										break;
									}
									// Vertical separators run from the caption down to the last
									// row, on each column's last pixel. They are skipped when no
									// rows are visible.
									if(b > this.captionHeight)
									{
										g.DrawLine(p, tmpWidth - 1, captionHeight, tmpWidth - 1, b - 1);
									}
								}
							}

							// Custom cell painting runs only when a handler exists. Rows are
							// numbered from 1 to match RowAtY, and each rectangle spans the full
							// column width including its separator pixel.
							if(cellPaint != null)
							{
								tmpWidth = -hscrollPos;

								for(int i = 0; i < visibleColumns.Count; i++)
								{
									if(tmpWidth > Width)
									{
										break;
									}

									GridColumn col = visibleColumns[i];

									int nextWidth = tmpWidth + col.width;
									if(nextWidth > 0)
									{
										node = tree.topNode;

										n = captionHeight;
										int row = 1;
										for(; node != null && n < Height; node = node.nextVisible)
										{
											cellPaint(this, new CellPaintEventArgs(node, col, row++, new Rectangle(tmpWidth, n, col.width, node.height), g));
											n += node.height;
										}
									}
									tmpWidth = nextWidth;
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region Private Methods
		#region Events Methods
		/// <summary>
		/// While an update is open the paint is dropped entirely. The Refresh issued by the closing
		/// EndUpdate draws the final state.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if(updateCount == 0)
			{
				base.OnPaint(e);
				draw(e.Graphics, e.ClipRectangle);
				if(postPaint != null) postPaint(this, e);
			}
		}
		#endregion

		#region Other Methods
		/// <summary>
		/// Sets the default colours and a 16 px caption band, then creates an empty column
		/// collection bound back to this grid. The scroll bar starts hidden until updateScrollBar
		/// finds the columns wider than the control.
		/// </summary>
		private void init()
		{
			base.BackColor = SystemColors.Window;
			captionTopColor = Color.FromArgb(221, 236, 254);
			captionBottomColor = Color.FromArgb(141, 178, 230);
			captionFontColor = Color.Black;
			lineColor = Color.Gainsboro;
			focusColor = Color.FromKnownColor(KnownColor.MenuHighlight);
			focusRowColor = Color.Transparent;
			focusColColor = Color.Transparent;
			transparentColor = Color.Magenta;
			captionHeight = 16;
			BorderStyle = BorderStyle.None;
			DoubleBuffered = true;
			gridState = GridState.Normal;
			mouseOverCol = null;
			mouseOverRow = -1;
			columns = new GridColumns();
			columns.grid = this;

			hscroll = new HScrollBar();
			hscroll.Parent = this;
			hscroll.Visible = false;
			hscroll.Scroll += new ScrollEventHandler(onHScroll);
		}

		/// <summary>
		/// When the tree finishes an update and the grid is not mid-update, an empty update pair
		/// forces a scroll bar refit, a repaint and this grid's OnEndUpdate. Inside an open update
		/// the grid's own EndUpdate covers it.
		/// </summary>
		private void onTreeEndUpdate(object sender, EventArgs e)
		{
			if(updateCount == 0)
			{
				BeginUpdate();
				EndUpdate();
			}
		}

		/// <summary>
		/// Shows the bar only when the total column width exceeds the inner width, then clamps
		/// hscrollPos. For example, columns totalling 800 in a 500-wide FixedSingle control give
		/// 800 &gt; 499, so the bar shows with Maximum 800 and LargeChange 500, and hscrollPos is
		/// limited to 0..300. With 450 the bar hides and hscrollPos returns to 0.
		/// </summary>
		private void updateScrollBar()
		{
			if(columns != null && hscroll != null)
			{
				int width = columns._getWidth();
				int borderWidth = 0;

				switch(this.BorderStyle)
				{
					case BorderStyle.FixedSingle:
						borderWidth = 2;
						break;
					case BorderStyle.Fixed3D:
						borderWidth = 4;
						break;
					default:
						break;
				}

				if(width > this.Width - borderWidth + 1)
				{
					hscroll.Minimum = 0;
					hscroll.Maximum = width;
					hscroll.SmallChange = 5;
					hscroll.LargeChange = this.Width;

					if(hscrollPos > width - this.Width)
					{
						hscrollPos = width - this.Width;
					}

					if(hscrollPos < 0)
					{
						hscrollPos = 0;
					}

					hscroll.Value = hscrollPos;
					hscroll.Visible = true;
				}
				else
				{
					hscrollPos = 0;
					hscroll.Visible = false;
				}
			}
		}

		/// <summary>
		/// Finds the column whose right border is under the pointer. A hit counts within 3 px left
		/// of a right edge, or within 2 px right of a left edge, which tests the previous column
		/// instead. Y must fall inside that header's caption rectangle. Example: column A spans
		/// 0..100. X 98 gives A (100-98=2), X 101 lands in B but falls back to A, and X 50 gives
		/// null.
		/// </summary>
		private GridColumn colForSizing(int X, int Y)
		{
			GridColumn gridColumn = _doColumnAtX(X);
			if(gridColumn != null)
			{
				Rectangle r = _doCellRect(gridColumn, 0);
				if(X - r.Left < 2)
				{
					gridColumn = _doColumnAtX(r.Left - 1);
					if(gridColumn != null)
					{
						r = _doCellRect(gridColumn, 0);
					}
				}
				if(gridColumn != null)
				{
					if(r.Right - X > 3 || Y < r.Top || Y > r.Bottom)
					{
						gridColumn = null;
					}
				}
			}
			return gridColumn;
		}

		private void onHScroll(object sender, ScrollEventArgs e)
		{
			// Zero-distance scroll events are ignored. Otherwise any open edit is cancelled,
			// because the editor stays at fixed client coordinates while the cells move.
			int n = e.NewValue - e.OldValue;
			if(n != 0)
			{
				BeginUpdate();
				try
				{
					if(editBox != null && editBox.Visible)
					{
						endEdit();
					}
					// Set inside the update so the closing EndUpdate clamps the value against the
					// bar and repaints once.
					hscrollPos = e.NewValue;
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		/// <summary>
		/// Tree scrolling moves rows under the editor, so an active edit is cancelled rather than
		/// committed.
		/// </summary>
		private void onTreeVScroll(object sender, ScrollEventArgs e)
		{
			if((editBox != null && editBox.Visible))
			{
				endEdit();
			}
		}

		/// <summary>
		/// Draws XOR lines in screen coordinates with ControlPaint.DrawReversibleLine. Drawing the
		/// same line again restores the pixels, and callers rely on that to erase. Column states
		/// draw vertically from Y to the inner bottom edge, above the scroll bar when it shows.
		/// RowSizing draws horizontally across the width, and any other state draws nothing.
		/// </summary>
		private void drawSizingLine(int X, int Y)
		{
			int borderWidth = 0;
			switch(this.BorderStyle)
			{
				case System.Windows.Forms.BorderStyle.FixedSingle:
					borderWidth = 2;
					break;
				case System.Windows.Forms.BorderStyle.Fixed3D:
					borderWidth = 4;
					break;
				default:
					break;
			}
			if(this.gridState == GridState.ColSizing || gridState == GridState.ColMoving)
			{
				Point screenPoint = this.PointToScreen(new Point(X, Y));
				Point point = this.PointToScreen(new Point(X, this.Height - borderWidth - 1));

				if(hscroll.Visible == true)
				{
					point.Y -= hscroll.Height;
				}

				if(gridState == GridState.ColSizing)
				{
					ControlPaint.DrawReversibleLine(screenPoint, point, Color.Black);
				}
				else
				{
					// A column move draws five adjacent lines, at offsets -2..+2, to form a 5 px
					// wide insertion marker.
					for(int i = -2; i < 3; i++)
					{
						ControlPaint.DrawReversibleLine(new Point(screenPoint.X + i, screenPoint.Y), new Point(point.X + i, point.Y), Color.Black);
					}
				}
			}
			else if(gridState == GridState.RowSizing)
			{
				Point screenPoint = this.PointToScreen(new Point(0, Y));
				Point point = this.PointToScreen(new Point(this.Width - borderWidth - 1, Y));
				ControlPaint.DrawReversibleLine(screenPoint, point, Color.Black);
			}
		}

		/// <summary>
		/// prevCol is the drop target and draggedCol is the column being dragged. The marker goes on
		/// the target's left edge when the target is at or before the dragged column in its owner,
		/// and on its right edge otherwise.
		/// </summary>
		private void drawLine()
		{
			GridColumn col = (GridColumn)this.prevCol;
			Rectangle rectangle = this._doCellRect(col, 0);
			int x;
			if(col.owner.IndexOf(col) <= this.draggedCol.owner.IndexOf(this.draggedCol))
			{
				x = rectangle.Left - 1;
			}
			else
			{
				x = rectangle.Right;
			}
			// _doOnMouseMove calls this before and after changing prevCol. The first call erases
			// the old marker and the second draws the new one.
			this.drawSizingLine(x, rectangle.Top);
		}

		/// <summary>
		/// Escape discards the edit through endEdit. Return commits it through editLeave, the same
		/// path as losing focus.
		/// </summary>
		private void editKeyDown(object sender, KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Escape:
					this.endEdit();
					break;
				case Keys.Return:
					this.editLeave(null, new EventArgs());
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Hides the editor without raising PostEdit and returns focus to the grid. Nothing happens
		/// when no edit is visible.
		/// </summary>
		internal void endEdit()
		{
			if(editBox != null && editBox.Visible)
			{
				editBox.Visible = false;
				if(cancelEdit != null)
				{
					cancelEdit(this, EventArgs.Empty);
				}
				this.Focus();
			}
		}

		/// <summary>
		/// Commits the visible edit. PostEdit receives the text, and the editor closes only if the
		/// handler leaves OK true. Every caller is either an editBox handler or checks editBox
		/// first, so editBox is non-null here.
		/// </summary>
		private void editLeave(object sender, EventArgs e)
		{
			if(editBox.Visible)
			{
				bool flag = true;
				if(this.postEdit != null)
				{
					EditedEventArgs args = new EditedEventArgs(this.editBox.Text, true);
					// The handler is skipped while the control is being disposed. The editor then
					// closes, since args.OK keeps its initial value.
					if(!Disposing)
					{
						this.postEdit(this, args);
					}
					flag = args.OK;
				}
				if(flag)
				{
					this.editBox.Visible = false;
					this.Focus();
				}
			}
		}

		/// <summary>
		/// Changing expansion is vetoable through PreExpand or PreCollapse. The change runs inside
		/// an update, so visibleColumns, focus and the post event all settle before a single
		/// repaint. Setting the current value again does nothing.
		/// </summary>
		internal void setColumnExpanded(GridColumn col, bool value)
		{
			if(col.expanded != value)
			{
				bool res = true;
				ColumnCancelEventHandler tmp;
				if(value)
				{
					tmp = preExpand;
				}
				else
				{
					tmp = preCollapse;
				}

				if(tmp != null)
				{
					ColumnCancelEventArgs e = new ColumnCancelEventArgs(col);
					tmp(this, e);
					res = !e.Cancel;
				}

				if(res)
				{
					BeginUpdate();
					try
					{
						col.expanded = value;
						updateVisibleList();
						if(value)
						{
							// If the expanded header itself had focus, focus moves to its first
							// visible child, since a header with visible children is not a leaf
							// cell.
							if(col.Focused == true && col.children != null && col.children.getVisibleCount() > 0)
							{
								_setFocusedColumn(col.children.getVisibleCol(0));
							}
							if(this.postExpand != null)
							{
								this.postExpand(this, new ColumnEventArgs(col));
							}
						}
						else
						{
							// On collapse, focus held by any descendant moves up to the collapsed
							// header so it does not remain on a hidden column.
							if(col.children != null && col.children.ownsColumn(focusedCol))
							{
								_setFocusedColumn(col);
							}
							if(postCollapse != null)
							{
								this.postCollapse(this, new ColumnEventArgs(col));
							}
						}
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the flat leaf list from the current collection. It is left empty when there is
		/// no collection.
		/// </summary>
		internal void updateVisibleList()
		{
			visibleColumns.Clear();
			if(columns != null)
			{
				columns.getVisibleCols(visibleColumns);
			}
		}
		#endregion
		#endregion

		#region Internal Methods
		internal GridColumns _getColumns()
		{
			return columns;
		}

		/// <summary>
		/// value must not be null, because _setGrid is called on it directly. owner is cleared to
		/// mark the collection as top-level. Focus is assigned directly, so PreCellFocus is not
		/// raised and no scrolling happens here.
		/// </summary>
		internal void _setColumns(GridColumns value)
		{
			BeginUpdate();
			try
			{
				columns = value;
				columns._setGrid(this);
				columns.owner = null;
				updateVisibleList();
				if(visibleColumns.Count == 0)
				{
					focusedCol = null;
				}
				else
				{
					focusedCol = visibleColumns[0];
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		internal ksTree _getTree()
		{
			return tree;
		}

		/// <summary>
		/// Unhooks the old tree before hooking the new one, so each tree gets exactly one
		/// subscription to each handler. Assigning the same tree is a no-op. The tree's vscroll
		/// must be non-null. The grid does not repaint here.
		/// </summary>
		internal void _setTree(ksTree value)
		{
			if(tree != value)
			{
				if(tree != null)
				{
					tree.OnEndUpdate -= new EventHandler(onTreeEndUpdate);
					tree.vscroll.Scroll -= new ScrollEventHandler(onTreeVScroll);
				}

				if(value == null)
				{
					tree = null;
				}
				else
				{
					tree = value;
					tree.OnEndUpdate += new EventHandler(onTreeEndUpdate);
					tree.vscroll.Scroll += new ScrollEventHandler(onTreeVScroll);
				}
			}
		}

		internal int _getCaptionHeight()
		{
			return captionHeight;
		}

		/// <summary>
		/// Runs an update pair only on a real change, so the new height is painted once.
		/// </summary>
		internal void _setCaptionHeight(int value)
		{
			if(captionHeight != value)
			{
				BeginUpdate();
				captionHeight = value;
				EndUpdate();
			}
		}

		internal int _getHScrollPos()
		{
			return hscrollPos;
		}

		internal void _setHScrollPos(int value)
		{
			if(hscrollPos != value)
			{
				BeginUpdate();
				hscrollPos = value;
				EndUpdate();
			}
		}

		internal GridColumn _getFocusedColumn()
		{
			return focusedCol;
		}

		/// <summary>
		/// Does nothing when the column is unchanged or there is no collection. Null clears focus
		/// without events. An invisible column is ignored. Otherwise PreCellFocus may veto, and the
		/// grid then scrolls so the column's right edge fits, or so that, when its left edge is
		/// off-screen to the left, it moves back into view. For example, Right 620 against a client
		/// Right of 500 adds 120 to hscrollPos.
		/// </summary>
		internal void _setFocusedColumn(GridColumn value)
		{

			if(focusedCol != value && columns != null)
			{
				BeginUpdate();
				try
				{
					if(value == null)
					{
						focusedCol = null;
					}
					else
					{
						if(value._getIsVisible())
						{

							ksNode node;
							int row;

							if(tree != null)
							{
								node = tree.focusedNode;
								// Row for the event args. _doNodeRow gives 0 when the tree has no
								// focused node and -1 when that node lies below the control, and
								// row is -1 when there is no tree.
								row = _doNodeRow(node);
							}
							else
							{
								node = null;
								row = -1;
							}

							bool e = true;
							if(preCellFocus != null)
							{
								CellCancelEventArgs args = new CellCancelEventArgs(node, value, row);
								preCellFocus(this, args);
								e = !args.Cancel;
							}
							if(e)
							{
								focusedCol = value;

								Rectangle r = _doCellRect(focusedCol, 0);
								Rectangle clip = this.ClientRectangle;
								if(r.Right > clip.Right)
								{
									hscrollPos += r.Right - clip.Right;
								}
								else if(r.Left < 0)
								{
									hscrollPos += r.Left + 1;
								}

								if(postCellFocus != null)
								{
									postCellFocus(this, new CellEventArgs(node, focusedCol, row));
								}
							}
						}
					}
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		/// <summary>
		/// Maps property indices to fields: 0 is base.BackColor, 2 is caption font, 3 is focus, 4
		/// is focus row, 5 is focus column, 6 is line, 7 is transparent, 8 is caption top and 9 is
		/// caption bottom. Any other index, including 1, throws.
		/// </summary>
		internal Color _getColor(int i)
		{
			switch(i)
			{
				case 0:
					return base.BackColor;
				case 2:
					return captionFontColor;
				case 3:
					return focusColor;
				case 4:
					return focusRowColor;
				case 5:
					return focusColColor;
				case 6:
					return lineColor;
				case 7:
					return transparentColor;
				case 8:
					return captionTopColor;
				case 9:
					return captionBottomColor;
				default:
					throw new Exception();
			}
		}

		internal void _setColor(int i, Color value)
		{
			// Comparing first means setting the same colour does not repaint. An unknown index
			// throws here, before any update is opened.
			if(_getColor(i) != value)
			{
				BeginUpdate();
				switch(i)
				{
					case 0:
						base.BackColor = value;
						break;
					case 2:
						captionFontColor = value;
						break;
					case 3:
						focusColor = value;
						break;
					case 4:
						focusRowColor = value;
						break;
					case 5:
						focusColColor = value;
						break;
					case 6:
						lineColor = value;
						break;
					case 7:
						transparentColor = value;
						break;
					case 8:
						captionTopColor = value;
						break;
					case 9:
						captionBottomColor = value;
						break;
				}
				EndUpdate();
			}
		}

		/// <summary>
		/// Only the call that returns the count to zero does work, in this order: refit the scroll
		/// bar (which clamps hscrollPos), paint synchronously with Refresh, then raise OnEndUpdate.
		/// An EndUpdate without a matching BeginUpdate drives the count below zero, and OnPaint
		/// paints only at exactly zero.
		/// </summary>
		internal void _doEndUpdate()
		{
			if(--updateCount == 0)
			{
				updateScrollBar();
				this.Refresh();
				if(onEndUpdate != null)
				{
					onEndUpdate(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Converts X to content coordinates and subtracts widths until the result goes negative.
		/// With widths 100 and 80, hscrollPos 30 and X 90: 120 becomes 20 and then -60, which
		/// selects the second column. Any negative content X selects the first column.
		/// </summary>
		internal GridColumn _doColumnAtX(int X)
		{
			X += hscrollPos;
			for(int i = 0; i < visibleColumns.Count; i++)
			{
				X -= visibleColumns[i].width;
				if(X < 0)
				{
					return visibleColumns[i];
				}
			}
			return null;
		}
			
		internal GridColumn _doColumnAtPos(int X, int Y)
		{
			GridColumn res = null;
			if(Y >= 0 && Y < Height)
			{
				res = _doColumnAtX(X);
				// Nested headers sit above their children in the caption band. From the leaf, the
				// search climbs to each parent while Y is above the current header's top.
				if(Y < captionHeight)
				{
					while(res != null)
					{
						Rectangle r = _doCellRect(res, 0);
						if(Y < r.Top)
						{
							res = res._getParent();
						}
						else
						{
							break;
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Returns -1 outside the control, and 0 in the caption band or when there is no tree.
		/// Below the caption it counts rows. With caption 16, node heights 20 and 20, and Y 50: 34,
		/// then 14, then -6 gives row 2. Y 60 ends with 4 still left over and returns -1.
		/// </summary>
		internal int _doRowAtY(int Y)
		{
			int row = -1;
			if(Y >= 0 && Y < Height)
			{
				row = 0;
				if(Y >= captionHeight && tree != null)
				{
					Y -= captionHeight;
					for(ksNode node = tree.topNode; node != null; node = node.nextVisible)
					{
						row++;
						Y -= node.height;
						if(Y < 0)
						{
							break;
						}
					}

					if(Y > 0)
					{
						row = -1;
					}
				}
			}
			return row;
		}

		internal ksNode _doNodeAtY(int Y)
		{
			if(tree == null || Y < captionHeight)
			{
				return null;
			}
			else
			{
				return tree._doGetNodeAt(Y - captionHeight);
			}
		}

		/// <summary>
		/// Walks row-1 steps along nextVisible from the top node. Rows past the last visible node
		/// give null.
		/// </summary>
		internal ksNode _doNodeAtRow(int row)
		{
			ksNode node;
			if(tree == null || row == 0 || row == -1)
			{
				node = null;
			}
			else
			{
				node = tree.topNode;
				while(--row > 0 && node != null)
				{
					node = node.nextVisible;
				}
			}
			return node;
		}

		/// <summary>
		/// Counts from the top node, stopping once the accumulated height reaches the control
		/// height. Nodes scrolled below the visible area therefore return -1. A non-null node
		/// requires a tree.
		/// </summary>
		internal int _doNodeRow(ksNode node)
		{
			if(node == null)
			{
				return 0;
			}

			int row = -1;
			int n = 0;

			ksNode tmp = tree.topNode;
			if(tmp != null)
			{
				row = 0;
			}

			for(; tmp != null && n < Height; tmp = tmp.nextVisible)
			{
				row++;
				if(tmp == node)
				{
					return row;
				}
				n += tmp.height;
			}
			return -1;
		}

		/// <summary>
		/// getRect gives the column's caption rectangle in content coordinates, and the offset
		/// moves it into client coordinates. With a node, only Y and Height switch to that node's
		/// row.
		/// </summary>
		internal Rectangle _doCellRect(GridColumn column, ksNode node)
		{
			Rectangle r = column.getRect();
			r.Offset(-hscrollPos, 0);

			if(node != null)
			{
				r.Y = tree._doGetNodeTop(node) + captionHeight;
				r.Height = node.height;
			}

			return r;
		}

		internal Rectangle _doCellRect(GridColumn column, int row)
		{
			Rectangle r = column.getRect();
			r.Offset(-hscrollPos, 0);

			if(row != 0)
			{
				ksNode node = _doNodeAtRow(row);
				if(node != null)
				{
					r.Y = tree._doGetNodeTop(node) + captionHeight;
					r.Height = node.height;
				}
				else
				{
					// A row with no node places the rectangle one pixel below the control, outside
					// the client area, rather than returning an empty one.
					r.Y = Height + 1;
				}
			}
			return r;
		}

		internal bool _doIsFocused(GridColumn column, ksNode node)
		{
			return node != null && node._getFocused() && column.Focused;
		}

		/// <summary>
		/// Caption height plus the heights of the rows that fit, capped at Height. With caption 16,
		/// three rows of 20 and a 50 px control, the sum 36 is followed by 56, which is capped to
		/// 50.
		/// </summary>
		internal int _doGetVisibleHeight()
		{
			int height = captionHeight;
			if(tree != null)
			{
				for(ksNode node = tree.topNode; node != null; node = node.nextVisible)
				{
					height += node.height;
					if(height > Height)
					{
						height = Height;
						break;
					}
				}
			}
			return height;
		}

		/// <summary>
		/// Sum of the visible leaf widths, capped at the control width. Row fills and separators
		/// use it so they stop where the columns end.
		/// </summary>
		internal int _doGetVisibleWidth()
		{
			int width = 0;
			for(int i = 0; i < visibleColumns.Count; i++)
			{
				width += visibleColumns[i].width;
			}
			
			if(width > Width)
			{
				width = Width;
			}
			
			return width;
		}

		internal void _doDrawText(string text, Rectangle rect, ContentAlignment alignment, bool singleLine, Font font, Color foreColor, Graphics graphics)
		{
			TextFormatFlags flags = ksHelper.GetTextFormatFlags(alignment);
			if(singleLine)
			{
				// Single-line text is truncated with an ellipsis. Otherwise it word-wraps within
				// the rectangle.
				flags |= TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
			}
			else
			{
				flags |= TextFormatFlags.WordBreak;
			}
			TextRenderer.DrawText(graphics, text, font, rect, foreColor, flags);
		}

		internal void _doDrawString(string text, Rectangle rect, ContentAlignment alignment, bool singleLine, Font font, Brush brush, Graphics graphics)
		{
			StringFormat format = new StringFormat();
			if(singleLine)
			{
				format.FormatFlags |= StringFormatFlags.NoWrap;
			}
			format.Trimming = StringTrimming.EllipsisCharacter;
			format.Alignment = ksHelper.GetHorzAlign(alignment);
			format.LineAlignment = ksHelper.GetVertAlign(alignment);
			// Near-aligned text is inset 2 px from the left edge and far-aligned text 2 px from
			// the right. Centred text keeps the full rectangle.
			switch(format.Alignment)
			{
				case StringAlignment.Far:
					rect.Width -= 2;
					break;
				case StringAlignment.Near:
					rect.Width -= 2;
					rect.X += 2;
					break;
				default:
					break;
			}
			graphics.DrawString(text, font, brush, rect, format);
		}

		internal void _doDrawCheck(Rectangle rect, bool check, Pen pen, bool drawRectangle, ContentAlignment ca, Graphics graphics)
		{
			// Narrows the rectangle to a 22 px slot on the aligned side, horizontally and then
			// vertically. A centred axis keeps its full extent. For example, rect (10,0,100,30)
			// with MiddleRight becomes X 88 and Width 22, keeps Y 0 and Height 30, and gives a
			// centre of (99,15), so the box is drawn at (93,8).
			switch(ca)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					rect.Width = 22;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					rect.X = rect.Right - 22;
					rect.Width = 22;
					break;
			}

			switch(ca)
			{
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					rect.Y = rect.Bottom - 22;
					rect.Height = 22;
					break;
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					rect.Height = 22;
					break;
				default:
					break;
			}

			int x = (rect.Right - rect.Left) / 2 + rect.X;
			int y = (rect.Bottom - rect.Top) / 2 + rect.Y;

			if(drawRectangle)
			{
				graphics.DrawRectangle(pen, x - 6, y - 7, 12, 12);
			}

			if(check)
			{
				// The six points trace a closed-looking tick two pixels thick, left stroke up to
				// the right, drawn as one polyline.
				Point[] points = new Point[6];
				points[0] = new Point(x - 3, y);
				points[1] = new Point(x - 1, y + 2);
				points[2] = new Point(x + 3, y - 2);
				points[3] = new Point(x + 3, y - 3);
				points[4] = new Point(x - 1, y + 1);
				points[5] = new Point(x - 3, y - 1);
				graphics.DrawLines(pen, points);
			}
		}

		internal void _doEnterColumn(GridColumn column)
		{
			BeginUpdate();
			try
			{
				// The throw happens inside the try, so the finally still runs EndUpdate and keeps
				// the update count balanced.
				if(column == null || column.children == null)
				{
					throw new ArgumentNullException();
				}
				else
				{
					if(enterList == null)
					{
						enterList = new List<object>();
					}

					// Push order matters: _doExitColumn reads count-1 as columns, count-2 as
					// focusedCol and count-3 as hscrollPos.
					enterList.Add(hscrollPos);
					enterList.Add(focusedCol);
					enterList.Add(columns);

					GridColumns clone = column.children._doClone();
					clone._setGrid(this);
					columns = clone;

					if(columns.getVisibleCount() > 0)
					{
						_setFocusedColumn(columns.getVisibleCol(0));
					}
					updateVisibleList();
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// Requires a prior EnterColumn, because it indexes the last three entries of enterList.
		/// Focus is restored directly without PreCellFocus. The nested _setHScrollPos update does
		/// not repaint until this method's own EndUpdate.
		/// </summary>
		internal void _doExitColumn()
		{
			BeginUpdate();
			try
			{
				int count = enterList.Count;
				columns = (GridColumns)enterList[count - 1];
				updateVisibleList();
				focusedCol = (GridColumn)enterList[count - 2];
				_setHScrollPos((int)enterList[count - 3]);
				enterList.RemoveRange(count - 3, 3);
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// First brings the target rectangle fully into view by shifting it and hscrollPos by the
		/// same amount. For example, Right 540 against a client Right of 500 moves the rect 40 left
		/// and adds 40 to hscrollPos. updateScrollBar then clamps the new position. Any edit still
		/// open is committed before the editor moves.
		/// </summary>
		internal void _doEdit(Rectangle rect, string text, HorizontalAlignment alignment, Font font)
		{
			int n;
			if(rect.Right > ClientRectangle.Right)
			{
				n = rect.Right - ClientRectangle.Right;
				rect.Offset(-n, 0);
				hscrollPos += n;
			}
			int n2;
			if(rect.Left < 0)
			{
				n2 = rect.Left;
				rect.Offset(-n2, 0);
				hscrollPos += n2;
			}
			updateScrollBar();
			if(editBox == null)
			{
				// Created hidden and multiline, with Escape/Return handling and commit-on-leave
				// attached once for its lifetime.
				editBox = new TextBox();
				editBox.Visible = false;
				editBox.Parent = this;
				editBox.Multiline = true;
				editBox.KeyDown += new KeyEventHandler(editKeyDown);
				editBox.Leave += new EventHandler(editLeave);
			}
			if(editBox.Visible)
			{
				editLeave(null, null);
			}
			editBox.Location = rect.Location;
			editBox.Size = rect.Size;
			editBox.TextAlign = alignment;
			editBox.Font = font;
			editBox.Text = text;
			// Selecting all lets the first keystroke replace the existing text.
			editBox.SelectAll();
			editBox.Visible = true;
			editBox.Focus();
		}

		/// <summary>
		/// Enlarges the cell rectangle by one pixel to the left and one pixel up while keeping its
		/// right and bottom edges. The editor then also covers the neighbouring cells' separator
		/// lines.
		/// </summary>
		internal void _doEdit(GridColumn column, ksNode node, string text, HorizontalAlignment alignment, Font font)
		{
			Rectangle rectangle = _doCellRect(column, node);
			rectangle.Width++;
			rectangle.Height++;
			rectangle.X--;
			rectangle.Y--;
			_doEdit(rectangle, text, alignment, font);
		}

		internal void _doOnResize(System.EventArgs e)
		{
			this.BeginUpdate();
			try
			{
				this.hscroll.Left = 0;
				int borderWidth = 0;
				switch(this.BorderStyle)
				{
					case BorderStyle.FixedSingle:
						borderWidth = 2;
						break;
					case BorderStyle.Fixed3D:
						borderWidth = 4;
						break;
					default:
						break;
				}
				// The scroll bar spans the inner width along the bottom, inside a 2 px
				// (FixedSingle) or 4 px (Fixed3D) border allowance.
				this.hscroll.Width = this.Width - borderWidth;
				this.hscroll.Top = this.Height - this.hscroll.Height - borderWidth;
				// base.OnResize runs inside the update, so any repaint it triggers is dropped
				// until EndUpdate refits the scroll bar and refreshes.
				base.OnResize(e);
			}
			finally
			{
				this.EndUpdate();
			}
		}

		internal void _doOnMouseMove(MouseEventArgs e)
		{
			// With the left button held, the move continues whatever drag _doOnMouseDown started.
			// With no button, it does hover tracking and chooses the split cursor that the next
			// mouse down reads back through Cursor.Current.
			if(e.Button == MouseButtons.Left)
			{
				switch(this.gridState)
				{
					case GridState.ColMoving:
						{
							// The drop target changes only when the pointer reaches a different
							// header and PreColumnMove allows it. The args carry the candidate and
							// its index within its own collection.
							GridColumn col = _doColumnAtPos(e.X, e.Y);
							if(col != null && col != this.prevCol)
							{
								bool flag = true;
								if(preColumnMove != null)
								{
									ColumnMovingEventArgs args = new ColumnMovingEventArgs(col, col.owner.IndexOf(col));
									preColumnMove(this, args);
									flag = !args.Cancel;
								}
								if(flag)
								{
									this.drawLine();
									this.prevCol = col;
									this.drawLine();
								}
							}
						}
						break;
					case GridState.ColSizing:
					case GridState.RowSizing:
						// For column sizing prevY is forced to 0 so the erase and the redraw use
						// the same Y; for row sizing it follows the pointer.
						this.drawSizingLine(this.prevX, this.prevY);
						this.prevX = e.X;
						this.prevY = (this.gridState == GridState.RowSizing) ? e.Y : 0;
						this.drawSizingLine(this.prevX, this.prevY);
						break;
					default:
						break;
				}
			}
			else if(e.Button == MouseButtons.None)
			{
				// Reset first so the pointer returns to the arrow unless a sizing zone below
				// applies.
				this.Cursor = Cursors.Default;

				int row = _doRowAtY(e.Y);
				// In the caption band the hovered cell can be a parent header. In the body it is
				// always a leaf column.
				GridColumn gridColumn = (row == 0)
					? _doColumnAtPos(e.X, e.Y)
					: _doColumnAtX(e.X);
				
				if(mouseOverRow != row || mouseOverCol != gridColumn)
				{
					if(mouseOverRow != -1 && mouseOverCol != null && cellExit != null)
					{
						cellExit(this, new CellEventArgs(_doNodeAtRow(mouseOverRow), mouseOverCol, mouseOverRow));
					}
					mouseOverRow = row;
					mouseOverCol = gridColumn;
					if(row != -1 && gridColumn != null && cellEnter != null)
					{
						cellEnter(this, new CellEventArgs(_doNodeAtRow(row), gridColumn, row));
					}
				}

				// Column sizing takes priority: when it applies, the method returns early so
				// row-size detection cannot override the VSplit cursor.
				if(allowColumnSize == true && row == 0)
				{
					gridColumn = colForSizing(e.X, e.Y);
					if(gridColumn != null)
					{
						bool flag = true;
						if(preColumnSize != null)
						{
							ColumnCancelSizingEventArgs args = new ColumnCancelSizingEventArgs(gridColumn, 0, 0);
							preColumnSize(this, args);
							flag = !args.Cancel;
						}
						if(flag)
						{
							this.Cursor = Cursors.VSplit;
							return;
						}
					}
				}
				if(this.allowRowSize == true)
				{
					gridColumn = _doColumnAtPos(e.X, e.Y);
					if(gridColumn != null)
					{
						Rectangle rect = _doCellRect(gridColumn, row);
						// The row-sizing zone is the bottom 4 px of a cell. With row 0 this is the
						// bottom of a header, which resizes the caption band or that header.
						if(rect.Bottom - e.Y < 4 && row >= 0)
						{
							ksNode node = _doNodeAtRow(row);
							bool flag = true;
							if(preRowSize != null)
							{
								RowCancelSizingEventArgs args = new RowCancelSizingEventArgs(gridColumn, row, node, 0, 0);
								preRowSize(this, args);
								flag = !args.Cancel;
							}
							if(flag)
							{
								this.Cursor = Cursors.HSplit;
							}
						}
					}
				}
			}
		}

		internal void _doOnMouseDown(MouseEventArgs e)
		{
			// While the tree's own editor is open, clicks on the grid only return focus to that
			// editor.
			if(tree != null && tree.editBox != null && tree.editBox.Visible)
			{
				tree.editBox.Focus();
				return;
			}

			GridColumn gridColumn = _doColumnAtPos(e.X, e.Y);

			// Minimum column width or row height in pixels. It is enforced by clipping the cursor
			// so it cannot move closer than this to the left or top edge.
			int minSize = 5;
			this.prevX = e.X;
			this.prevY = e.Y;

			if(Cursor.Current == Cursors.VSplit)
			{
				this.gridState = GridState.ColSizing;
				this.draggedCol = colForSizing(e.X, e.Y);
				int left = this.draggedCol.getLeft() - this.hscrollPos;
				// Maximum width is the distance from the column's left edge to the right edge of
				// the primary screen.
				int maxWidth = Screen.PrimaryScreen.Bounds.Width - this.PointToScreen(new Point(left, 0)).X;
				bool flag = true;
				if(preColumnSize != null)
				{
					ColumnCancelSizingEventArgs args = new ColumnCancelSizingEventArgs(this.draggedCol, maxWidth, minSize);
					preColumnSize(this, args);
					flag = !args.Cancel;
				}
				if(flag)
				{
					if(editBox != null && editBox.Visible)
					{
						editLeave(null, null);
					}
					Cursor.Clip = new Rectangle(this.PointToScreen(new Point(left + minSize, 0)), new Size(maxWidth, this.Height));
					// Column sizing always draws its line from y 0. _doOnMouseMove keeps prevY at
					// 0 so each erase matches the earlier draw.
					this.prevY = 0;
					this.drawSizingLine(this.prevX, this.prevY);
				}
			}
			else if(gridColumn != null)
			{
				int row = _doRowAtY(e.Y);
				ksNode node = row > 0 ? _doNodeAtRow(row) : null;
				Rectangle rect = _doCellRect(gridColumn, row);
				if(Cursor.Current == Cursors.HSplit)
				{
					gridState = GridState.RowSizing;

					// Just below the last row RowAtY gives -1, so the row is looked up again 3 px
					// higher.
					if(row == -1)
					{
						row = _doRowAtY(e.Y - 3);
					}

					// A press within 3 px of a cell's top grabs the border of the cell above: the
					// parent header in the caption band, or the previous row in the body.
					if(e.Y - rect.Top < 3)
					{
						if(row == 0)
						{
							gridColumn = gridColumn._getParent();
						}
						else
						{
							row--;
						}
						rect = _doCellRect(gridColumn, row);
					}

					// The node from the initial hit, null in the caption band, tells _doOnMouseUp
					// whether to resize a node or a caption height.
					prevCol = node;
					int maxHeight = Screen.PrimaryScreen.Bounds.Height - this.PointToScreen(new Point(0, rect.Top)).Y;
					bool flag = true;
					if(preRowSize != null)
					{
						RowCancelSizingEventArgs args = new RowCancelSizingEventArgs(gridColumn, row, node, maxHeight, minSize);
						preRowSize(this, args);
						flag = !args.Cancel;
					}
					if(flag)
					{
						if(editBox != null && editBox.Visible)
						{
							editLeave(null, null);
						}
						Cursor.Clip = new Rectangle(this.PointToScreen(new Point(0, rect.Top + minSize)), new Size(this.Width, maxHeight));
						this.drawSizingLine(e.X, e.Y);
						draggedCol = gridColumn;
					}
				}
				else if(gridColumn != null && row != -1)
				{
					if(row == 0 && gridColumn.children != null && gridColumn.children.getVisibleCount() > 0)
					{
						// The 10x10 hit box is offset 4 px into the header. This matches the drawn
						// 8x8 glyph at 3 px, with a pixel of slack on each side.
						rect.Width = 10;
						rect.Height = 10;
						rect.Offset(4, 4);

						if(rect.Contains(e.X, e.Y))
						{
							this.BeginUpdate();
							try
							{
								if(editBox != null && editBox.Visible)
								{
									editLeave(null, null);
								}

								if(gridColumn.expanded)
								{
									int oldHScrollPos = hscrollPos;
									
									gridColumn._doCollapse(true);
									updateScrollBar();
									// Collapsing can shrink the total width, so updateScrollBar
									// may pull hscrollPos back. The mouse is then moved right by
									// that amount so it stays over the same header.
									if((oldHScrollPos = oldHScrollPos - hscrollPos) > 0)
									{
										System.Drawing.Point point = Cursor.Position;
										Cursor.Position = new System.Drawing.Point(point.X + oldHScrollPos,
											System.Windows.Forms.Cursor.Position.Y);
									}
								}
								else
								{
									gridColumn._doExpand(Control.ModifierKeys == Keys.Shift);
									rect = gridColumn.getRect();
									// After expanding, the grid scrolls right until the column's
									// right edge sits 5 px inside the control, but never so far
									// that its left edge leaves the view. For example, Left 300,
									// Right 900, Width 600 and hscrollPos 0 give 305, which is
									// reduced to 300 so the left edge lands at 0.
									int shift = rect.Right - this.hscrollPos - this.Width + 5;
									if(shift > 0)
									{
										if(rect.Left - shift - this.hscrollPos < 0)
										{
											shift = rect.Left - this.hscrollPos;
										}
										this.hscrollPos += shift;
										this.updateScrollBar();
										System.Drawing.Point point = Cursor.Position;
										Cursor.Position = new System.Drawing.Point(point.X - shift, Cursor.Position.Y);
									}
								}
							}
							finally
							{
								EndUpdate();
							}

							return;
						}
					}
					if(row == 0 && this.allowColumnMove && e.Button == MouseButtons.Left)
					{
						if(this.editBox != null && this.editBox.Visible)
						{
							this.editLeave(null, null);
						}
						draggedCol = gridColumn;
						prevCol = gridColumn;
						// The cursor is confined to the caption band for the drag. The first
						// marker goes on the dragged column's own left edge.
						Cursor.Clip = new Rectangle(this.PointToScreen(new Point(0, 0)), new Size(this.Width, captionHeight));
						gridState = GridState.ColMoving;
						rect = _doCellRect((GridColumn)prevCol, 0);
						prevX = rect.Left - 1;
						prevY = rect.Top;
						drawSizingLine(prevX, prevY);
					}
					else
					{
						if(cellClick != null)
						{
							cellClick(this, new CellMouseEventArgs(node, gridColumn, row, e));
						}

						if(row > 0 && node != null)
						{
							// Only a change of focused cell opens an update, so clicking the
							// already focused cell causes no repaint.
							if(!gridColumn.Focused || !node._getFocused())
							{
								this.BeginUpdate();
								try
								{
									if(editBox != null && editBox.Visible)
									{
										editLeave(null, null);
									}
									if(node != null && !node._getFocused())
									{
										node._setFocused(true);
									}
									this._setFocusedColumn(gridColumn);
								}
								finally
								{
									EndUpdate();
								}
							}
						}
					}
					return;
				}
			}
		}

		internal void _doOnMouseUp(MouseEventArgs e)
		{
			switch(this.gridState)
			{
				case GridState.ColSizing:
				case GridState.RowSizing:
				case GridState.ColMoving:
					// Erases the last XOR line before any repaint, then releases the cursor clip
					// to the primary screen bounds.
					this.drawSizingLine(this.prevX, this.prevY);
					Cursor.Clip = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
					this.Cursor = Cursors.Default;
					this.BeginUpdate();
					try
					{
						int width;
						ksNode node;
						int row;
						switch(this.gridState)
						{
							case GridState.ColSizing:
								// Width runs from the column's left edge to the pointer, both in
								// content coordinates, including the pointer's pixel, with a floor
								// of 5. For example, left 200, hscrollPos 50 and e.X 240 give 91.
								width = e.X - this.draggedCol.getLeft() + this.hscrollPos + 1;
								if(width < 5)
								{
									width = 5;
								}
								this.draggedCol.Width = width;
								if(postColumnSize != null)
								{
									postColumnSize(this, new ColumnEventArgs(this.draggedCol));
									break;
								}
								break;
							case GridState.ColMoving:
								{
									GridColumn gridColumn = _doColumnAtPos(e.X, e.Y);
									if(gridColumn == null)
									{
										// Dropping past the last header targets the last visible
										// column.
										gridColumn = columns._getLastVisible();
									}
									if(gridColumn != null && gridColumn != draggedCol)
									{
										GridColumns owner = gridColumn.owner;
										// The target's index is read before the dragged column is
										// removed, and the two may sit in different collections.
										// Re-showing the dragged column keeps it visible in its
										// new place.
										int index = owner.IndexOf(gridColumn);
										draggedCol.owner._doRemoveAt(draggedCol.owner.IndexOf(draggedCol));
										owner._doInsert(index, draggedCol);
										draggedCol._setVisible(true);
										if(postColumnMove != null)
										{
											postColumnMove(this, new ColumnEventArgs(draggedCol));
										}
									}
									break;
								}
							case GridState.RowSizing:
								node = (ksNode)prevCol;
								if(node == null)
								{
									Rectangle r = _doCellRect(draggedCol, 0);
									// A header whose rectangle reaches the bottom of the caption
									// band changes the band height. Otherwise only that header's
									// own height changes.
									if(r.Bottom == captionHeight)
									{
										captionHeight = e.Y + 1;
									}
									else
									{
										draggedCol.height = e.Y - r.Top + 1;
									}
								}
								else
								{
									node.Height = e.Y - tree._doGetNodeTop(node) - captionHeight;
								}
								if(postRowSize != null)
								{
									node = (ksNode)prevCol;
									row = ((node == null) ? 0 : _doNodeRow(node));
									postRowSize(this, new RowEventArgs(draggedCol, row));
								}
								break;
						}
					}
					finally
					{
						// Back to Normal before EndUpdate, so the final repaint and OnEndUpdate
						// handlers see no drag in progress.
						this.gridState = GridState.Normal;
						this.EndUpdate();
					}
					break;
				default:
					break;
			}
			// Cleared after every mouse up, drag or not, so a stale target or line position never
			// carries into the next press.
			this.prevX = -1;
			this.prevY = -1;
			this.prevCol = null;
		}

		internal void _doOnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			// Left/Right move focus to the neighbouring visible column. Without focus they pick
			// the column at the left edge of the view. When no neighbour exists the key is
			// ignored.
			if(this.columns != null && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right))
			{
				GridColumn col;
				if(this.focusedCol == null)
				{
					col = _doColumnAtX(0);
				}
				else if(e.KeyCode == Keys.Left)
				{
					col = this.focusedCol._getPrevVisible();
				}
				else
				{
					col = this.focusedCol._getNextVisible();
				}
				if(col != null)
				{
					_setFocusedColumn(col);
					return;
				}
			}
			// Vertical navigation keys are passed to the tree, which owns row focus and scrolling.
			if(this.tree != null && (e.KeyCode == Keys.Up ||
				e.KeyCode == Keys.Down || e.KeyCode == Keys.Prior ||
				e.KeyCode == Keys.Next || e.KeyCode == Keys.Home ||
				e.KeyCode == Keys.End))
			{
				this.tree.doKeyDown(e);
			}
		}

		internal void _doOnLeave(System.EventArgs e)
		{
			// Losing focus ends hover tracking as if the pointer had left the cell. The next move
			// then raises CellEnter afresh.
			if(cellExit != null && mouseOverRow != -1 && mouseOverCol != null)
			{
				cellExit(this, new CellEventArgs(_doNodeAtRow(mouseOverRow), mouseOverCol, mouseOverRow));
			}
			mouseOverRow = -1;
			mouseOverCol = null;
			this.Cursor = Cursors.Default;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes the designer component container along with the control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer setup: creates the component container and scales by font.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			AutoScaleMode = AutoScaleMode.Font;
		}
		#endregion
	}
}
