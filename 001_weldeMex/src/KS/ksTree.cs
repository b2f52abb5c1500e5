using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace weldeMex.KS
{
	/// <summary>
	/// Дерево узлов ksNode. Строки дерева служат строками для ksGrid и ksTimeStrip, стоящих рядом;
	/// они перерисовываются по событию OnEndUpdate.
	/// </summary>
	[DefaultEvent("PostChange")]
	public class ksTree : Control
	{
		#region Fields
		private EventHandler onEndUpdate;
		private NodeCancelEventHandler preChange;
		private NodeEventHandler postChange;
		private NodeCancelEventHandler preSelect;
		private NodeEventHandler postSelect;
		private NodePreExpandEventHandler preExpand;
		private NodeCancelEventHandler preCollapse;
		private NodeMouseEventHandler nodeDblClick;
		private NodeMouseEventHandler stateIconClick;
		private NodeDrawEventHandler nodeDraw;
		private NodePlusMunusDrawEventHandler plusMinusDraw;
		private NodeEditedEventHandler postEdit;
		private EventHandler onCancelEdit;
		private NodeSetHeightEventHandler preSetHeightHandler;
		private PaintEventHandler postPaint;

		/// <summary>Horizontal step between tree levels.</summary>
		internal const int levelStep = 20;
		internal static NodeStyle emptyStyle = new NodeStyle();

		internal ksNodes nodes;
		internal ksNode focusedNode;
		internal ksNode topNode;
		internal ksNode editedNode;
		internal ksNode anchorNode;
		internal NodeStyle defaultStyle;
		internal NodeStyles styles;
		internal DataMenSets dataMenSets;
		internal int topSpace;
		internal int bottomSpace;
		internal int minTextWidth;
		internal int indent;
		internal int topIndex;
		internal int hscrollPos;
		internal int contentWidth;
		internal int updateCount;
		internal int visibleCount;
		internal int countAll;
		internal int styleVersion;
		internal bool drawLines;
		internal bool drawHorzLines;
		internal bool allowSelection;
		internal bool unselectOnCollapse;
		internal bool rowClickFocus;
		internal bool useTextRenderer;
		internal bool hscrollOn;
		internal bool remeasure;
		internal Color linesColor;
		internal TextBox editBox;
		internal VScrollBar vscroll;
		internal HScrollBar hscroll;
		internal MouseEventHandler mouseWheelHandler;
		internal List<ksNode> selected = new List<ksNode>();
		internal List<ksNode> visibleNodes = new List<ksNode>();
		internal List<EnterNode> enterList = new List<EnterNode>();
		#endregion

		#region Properties
		/// <summary>Корневой список узлов (после EnterNode - дочерние узлы вошедшего узла)</summary>
		[Browsable(false)]
		public ksNodes Nodes
		{
			get { return nodes; }
		}

		[Browsable(false)]
		public ksNode FocusedNode
		{
			get { return focusedNode; }
			set { _setFocusedNode(value); }
		}

		/// <summary>Первая отображаемая строка, то есть вертикальная прокрутка</summary>
		[Browsable(false)]
		public ksNode TopNode
		{
			get { return topNode; }
			set { _setTopNode(value); }
		}

		/// <summary>Выделенные узлы в порядке выделения</summary>
		[Browsable(false)]
		public List<ksNode> Selected
		{
			get { return selected; }
		}

		public bool AllowSelection
		{
			get { return allowSelection; }
			set { allowSelection = value; }
		}

		/// <summary>Снимать выделение с узлов свернутой ветви</summary>
		public bool UnselectOnCollapse
		{
			get { return unselectOnCollapse; }
			set { unselectOnCollapse = value; }
		}

		/// <summary>Щелчок в любом месте строки ставит фокус на узел</summary>
		public bool RowClickFocus
		{
			get { return rowClickFocus; }
			set { rowClickFocus = value; }
		}

		public bool DrawLines
		{
			get { return drawLines; }
			set { _setFlag(ref drawLines, value); }
		}

		public bool DrawHorzLines
		{
			get { return drawHorzLines; }
			set { _setFlag(ref drawHorzLines, value); }
		}

		public bool UseTextRenderer
		{
			get { return useTextRenderer; }
			set { _setFlag(ref useTextRenderer, value); }
		}

		public Color LinesColor
		{
			get { return linesColor; }
			set { BeginUpdate(); linesColor = value; EndUpdate(); }
		}

		/// <summary>Сдвиг всего содержимого по горизонтали (отрицательный убирает место линий корня)</summary>
		public int Indent
		{
			get { return indent; }
			set { _setIndent(value); }
		}

		/// <summary>Пустое место над первой строкой</summary>
		public int TopSpace
		{
			get { return topSpace; }
			set { BeginUpdate(); topSpace = value; EndUpdate(); }
		}

		/// <summary>The style for nodes whose StyleIndex is -1 or out of range</summary>
		[Browsable(false)]
		public NodeStyle DefaultStyle
		{
			get { return defaultStyle; }
		}

		[Browsable(false)]
		public NodeStyles Styles
		{
			get
			{
				if (styles == null) styles = new NodeStyles(this);
				return styles;
			}
		}

		/// <summary>Наборы источников данных DataMan; ksNode.DataMen выбирает набор</summary>
		[Browsable(false)]
		public DataMenSets DataMen
		{
			get { return dataMenSets; }
		}

		[Browsable(false)]
		public bool IsEditing
		{
			get { return editBox != null && editBox.Visible; }
		}

		/// <summary>Разрешить собственную горизонтальную полосу прокрутки</summary>
		public bool HScroll
		{
			get { return hscrollOn; }
			set
			{
				BeginUpdate();
				hscrollOn = value;
				if (!value) hscrollPos = 0;
				EndUpdate();
			}
		}
		#endregion

		public ksTree() : base()
		{
			init();
		}

		#region Public Methods
		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			_doEndUpdate();
		}

		/// <summary>
		/// Adds a visible node with RowSelect to parent's children, or to Nodes for a null parent.
		/// </summary>
		public ksNode Add(ksNode parent, int id, string text, int imageIndex)
		{
			BeginUpdate();
			try
			{
				ksNodes list = parent == null ? nodes : parent._getChildren();
				ksNode node = list._doInsert(list.nodes.Count);
				node.id = id;
				node.text = text ?? "";
				node.imageIndex = imageIndex;
				node.visible = true;
				node.rowSelect = true;
				return node;
			}
			finally
			{
				EndUpdate();
			}
		}

		public ksNode Add(ksNode parent, NodeStateFlags flags, string text, int imageIndex)
		{
			BeginUpdate();
			ksNode node = Add(parent, 0, text, imageIndex);
			node.hasChildren = (flags & NodeStateFlags.HasChildren) != 0;
			node.expanded = (flags & NodeStateFlags.Expanded) != 0;
			EndUpdate();
			return node;
		}

		/// <summary>y is counted from the top of the first row (TopSpace not included).</summary>
		public ksNode GetNodeAt(int y)
		{
			return _doGetNodeAt(y);
		}

		public string[] GetNodePath(ksNode node)
		{
			return node.GetPath();
		}

		/// <summary>Прокручивает на rows строк (отрицательное - вверх)</summary>
		public void ScrollView(int rows)
		{
			_setTopIndex(topIndex + rows);
		}

		/// <summary>Показывает вместо дерева дочерние узлы node, как корневые</summary>
		public void EnterNode(ksNode node)
		{
			_doEnterNode(node);
		}

		/// <summary>Возвращает дерево, бывшее до последнего EnterNode</summary>
		public void ExitNode()
		{
			_doExitNode();
		}
		#endregion

		#region Events
		private static void addHandler<T>(ref T field, T value) where T : class
		{
			// The handler list is swapped with compare-and-exchange, retrying until no other thread
			// has replaced it in between, as in ksGrid.
			T prev;
			T cur = field;
			do
			{
				prev = cur;
				cur = Interlocked.CompareExchange(ref field,
					(T)(object)Delegate.Combine((Delegate)(object)prev, (Delegate)(object)value), prev);
			} while (cur != prev);
		}

		private static void removeHandler<T>(ref T field, T value) where T : class
		{
			T prev;
			T cur = field;
			do
			{
				prev = cur;
				cur = Interlocked.CompareExchange(ref field,
					(T)(object)Delegate.Remove((Delegate)(object)prev, (Delegate)(object)value), prev);
			} while (cur != prev);
		}

		/// <summary>After every outermost EndUpdate, the tree's own changes included.</summary>
		public event EventHandler OnEndUpdate
		{
			add { addHandler(ref onEndUpdate, value); }
			remove { removeHandler(ref onEndUpdate, value); }
		}

		/// <summary>Before the focus moves; FocusedNode still holds the old node.</summary>
		public event NodeCancelEventHandler PreChange
		{
			add { addHandler(ref preChange, value); }
			remove { removeHandler(ref preChange, value); }
		}

		public event NodeEventHandler PostChange
		{
			add { addHandler(ref postChange, value); }
			remove { removeHandler(ref postChange, value); }
		}

		/// <summary>Before a node enters Selected.</summary>
		public event NodeCancelEventHandler PreSelect
		{
			add { addHandler(ref preSelect, value); }
			remove { removeHandler(ref preSelect, value); }
		}

		/// <summary>After a node entered or left Selected.</summary>
		public event NodeEventHandler PostSelect
		{
			add { addHandler(ref postSelect, value); }
			remove { removeHandler(ref postSelect, value); }
		}

		/// <summary>Before expanding, also when HasChildren is set and no children exist yet.</summary>
		public event NodePreExpandEventHandler PreExpand
		{
			add { addHandler(ref preExpand, value); }
			remove { removeHandler(ref preExpand, value); }
		}

		public event NodeCancelEventHandler PreCollapse
		{
			add { addHandler(ref preCollapse, value); }
			remove { removeHandler(ref preCollapse, value); }
		}

		public event NodeMouseEventHandler NodeDblClick
		{
			add { addHandler(ref nodeDblClick, value); }
			remove { removeHandler(ref nodeDblClick, value); }
		}

		public event NodeMouseEventHandler StateIconClick
		{
			add { addHandler(ref stateIconClick, value); }
			remove { removeHandler(ref stateIconClick, value); }
		}

		/// <summary>For every painted node, after its default drawing.</summary>
		public event NodeDrawEventHandler NodeDraw
		{
			add { addHandler(ref nodeDraw, value); }
			remove { removeHandler(ref nodeDraw, value); }
		}

		public event NodePlusMunusDrawEventHandler PlusMinusDraw
		{
			add { addHandler(ref plusMinusDraw, value); }
			remove { removeHandler(ref plusMinusDraw, value); }
		}

		/// <summary>
		/// On committing an in-place edit, before Node.Text changes. A handler that throws rejects
		/// the text.
		/// </summary>
		public event NodeEditedEventHandler PostEdit
		{
			add { addHandler(ref postEdit, value); }
			remove { removeHandler(ref postEdit, value); }
		}

		public event EventHandler OnCancelEdit
		{
			add { addHandler(ref onCancelEdit, value); }
			remove { removeHandler(ref onCancelEdit, value); }
		}

		public event NodeSetHeightEventHandler PreSetHeight
		{
			add { addHandler(ref preSetHeightHandler, value); }
			remove { removeHandler(ref preSetHeightHandler, value); }
		}

		/// <summary>After all rows are painted.</summary>
		public event PaintEventHandler PostPaint
		{
			add { addHandler(ref postPaint, value); }
			remove { removeHandler(ref postPaint, value); }
		}
		#endregion

		#region Override Methods
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			BeginUpdate();
			foreach (ksNode n in visibleNodes)
				if (n.wordWrap) n.measured = false;
			EndUpdate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			BeginUpdate();
			remeasure = true;
			EndUpdate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			_doOnMouseDown(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled)
				doKeyDown(e);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Prior: case Keys.Next:
				case Keys.End: case Keys.Home:
				case Keys.Left: case Keys.Up:
				case Keys.Right: case Keys.Down:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}

		/// <summary>
		/// Only the rows are drawn here, from TopSpace down, never the background: ksTimeTree and
		/// ksTreeTime call it with the strip's Graphics after the strip has painted.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (updateCount == 0)
			{
				base.OnPaint(e);
				draw(e.Graphics);
				if (postPaint != null) postPaint(this, e);
			}
		}
		#endregion

		#region Draw Method
		internal void draw(Graphics g)
		{
			int right = clientRight();
			int y = topSpace;
			using (Pen hp = new Pen(linesColor))
			using (Pen dp = new Pen(linesColor))
			using (SolidBrush sb = new SolidBrush(SystemColors.MenuHighlight))
			{
				dp.DashStyle = DashStyle.Dot;
				for (ksNode n = topNode; n != null && y < Height; n = n.nextVisible)
				{
					int level = n._getLevel();
					NodeStyle style = n._getStyle();
					NodeGeometry geo = layout(n, y, level, style);
					bool focused = n == focusedNode;
					bool sel = selected.Contains(n);

					if (focused || sel)
					{
						sb.Color = focused ? SystemColors.MenuHighlight : Color.LightSteelBlue;
						Rectangle r = geo.text;
						r.X -= 1;
						r.Width += 2;
						if (n.rowSelect)
							r = new Rectangle(geo.icon.X - 1, geo.row.Y, right - geo.icon.X + 1, geo.row.Height);
						g.FillRectangle(sb, r);
					}
					if (drawHorzLines)
						g.DrawLine(hp, 0, geo.row.Bottom - 1, right, geo.row.Bottom - 1);
					if (drawLines)
						drawTreeLines(g, dp, n, level, geo.row);

					if (n._getHasChildren())
						drawPlusMinus(g, n, geo.plusMinus);
					if (style.stateImages != null && n.state < style.stateImages.Images.Count)
						g.DrawImage(style.stateImages.Images[n.state], geo.state);
					if (style.images != null && n.imageIndex >= 0 && n.imageIndex < style.images.Images.Count)
						g.DrawImage(style.images.Images[n.imageIndex], geo.icon);

					Color color = focused ? SystemColors.HighlightText : (n.enabled ? style.fontColor : SystemColors.GrayText);
					Rectangle tr = geo.text;
					tr.Width += 4;
					if (useTextRenderer)
					{
						TextFormatFlags flags = TextFormatFlags.NoPrefix | (n.wordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine);
						TextRenderer.DrawText(g, n.text, Font, tr, color, flags);
					}
					else
					{
						using (SolidBrush tb = new SolidBrush(color))
						using (StringFormat format = new StringFormat())
						{
							if (!n.wordWrap) format.FormatFlags |= StringFormatFlags.NoWrap;
							g.DrawString(n.text, Font, tb, tr, format);
						}
					}
					if (nodeDraw != null) nodeDraw(this, new NodeDrawEventArgs(n, g, geo));
					y += n.height;
				}
			}
		}

		/// <summary>
		/// PlusMinusDraw handlers may draw the expander themselves; otherwise KS.Images.plus/minus
		/// are drawn at the rectangle's corner, as ksGrid does for columns.
		/// </summary>
		private void drawPlusMinus(Graphics g, ksNode n, Rectangle rect)
		{
			bool def = true;
			if (plusMinusDraw != null)
			{
				NodePlusMinusDrawEventArgs args = new NodePlusMinusDrawEventArgs(n, rect, g);
				plusMinusDraw(this, args);
				def = args.DoDefaultDraw;
			}
			if (def)
				g.DrawImage(n.expanded ? Images.minus : Images.plus, rect.Location);
		}

		/// <summary>
		/// Dotted lines: through the level columns of every ancestor that has a later visible
		/// sibling, and from this node's column to its content, down to the next visible sibling.
		/// </summary>
		private void drawTreeLines(Graphics g, Pen p, ksNode n, int level, Rectangle row)
		{
			int mid = row.Y + row.Height / 2;
			int x = columnLeft(level) + levelStep / 2;
			g.DrawLine(p, x, mid, x + levelStep / 2 + 2, mid);
			int top = (level == 0 && n.index == 0) ? mid : row.Y;
			int bottom = nextVisibleSibling(n) != null ? row.Bottom : mid;
			g.DrawLine(p, x, top, x, bottom);
			int k = level - 1;
			for (ksNode a = n._getParent(); a != null; a = a._getParent(), k--)
			{
				if (nextVisibleSibling(a) != null)
				{
					int ax = columnLeft(k) + levelStep / 2;
					g.DrawLine(p, ax, row.Y, ax, row.Bottom);
				}
			}
		}

		private static ksNode nextVisibleSibling(ksNode n)
		{
			for (int i = n.index + 1; i < n.owner.nodes.Count; i++)
				if (n.owner.nodes[i].visible) return n.owner.nodes[i];
			return null;
		}
		#endregion

		#region Private Methods
		private void init()
		{
			base.BackColor = SystemColors.Window;
			DoubleBuffered = true;
			nodes = new ksNodes();
			nodes.tree = this;
			defaultStyle = new NodeStyle();
			dataMenSets = new DataMenSets();
			drawLines = true;
			drawHorzLines = true;
			hscrollOn = true;
			minTextWidth = 20;
			linesColor = Color.DarkGray;

			vscroll = new VScrollBar();
			vscroll.Parent = this;
			vscroll.Visible = false;
			vscroll.Scroll += new ScrollEventHandler(onVScroll);

			hscroll = new HScrollBar();
			hscroll.Parent = this;
			hscroll.Visible = false;
			hscroll.Scroll += new ScrollEventHandler(onHScroll);

			mouseWheelHandler = new MouseEventHandler(onMouseWheel);
			MouseWheel += mouseWheelHandler;
		}

		private void onVScroll(object sender, ScrollEventArgs e)
		{
			_setTopIndex(e.NewValue);
		}

		private void onHScroll(object sender, ScrollEventArgs e)
		{
			BeginUpdate();
			hscrollPos = e.NewValue;
			EndUpdate();
		}

		private void onMouseWheel(object sender, MouseEventArgs e)
		{
			ScrollView(-e.Delta / 120 * 3);
		}

		private void _setFlag(ref bool field, bool value)
		{
			BeginUpdate();
			field = value;
			EndUpdate();
		}

		internal int clientRight()
		{
			return Width - ((vscroll.Visible && vscroll.Parent == this) ? vscroll.Width : 0);
		}

		internal int availHeight()
		{
			return Height - topSpace - ((hscroll.Visible && hscroll.Parent == this) ? hscroll.Height : 0);
		}

		/// <summary>Left edge of the lines/plus-minus column of a level.</summary>
		internal int columnLeft(int level)
		{
			return indent - hscrollPos + level * levelStep;
		}

		/// <summary>
		/// Row parts left to right: level column with the plus/minus, state image, icon, text. With
		/// Indent 0 a top-level node's content starts at 24; Indent -24 moves it to 0.
		/// </summary>
		internal NodeGeometry layout(ksNode n, int y, int level, NodeStyle style)
		{
			if (!n.measured) measure(n, level, style);
			NodeGeometry geo = new NodeGeometry();
			int h = n.height;
			int mid = y + h / 2;
			geo.row = new Rectangle(0, y, clientRight(), h);
			int pm = style.plusMinusSize;
			geo.plusMinus = new Rectangle(columnLeft(level) + (levelStep - pm) / 2, mid - pm / 2, pm, pm);
			int x = columnLeft(level + 1) + 4;
			if (style.stateImages != null)
			{
				Size s = style.stateImages.ImageSize;
				geo.state = new Rectangle(x, mid - s.Height / 2, s.Width, s.Height);
				x += s.Width + 2;
			}
			else
				geo.state = new Rectangle(x, mid, 0, 0);
			if (style.images != null && n.imageIndex >= 0)
			{
				Size s = style.getIconSize();
				geo.icon = new Rectangle(x, mid - s.Height / 2, s.Width, s.Height);
				x += s.Width + 2;
			}
			else
				geo.icon = new Rectangle(x, mid, 0, 0);
			int w = Math.Max(n.textWidth, minTextWidth);
			if (n.centering)
				geo.text = new Rectangle(x, mid - n.textHeight / 2, w, n.textHeight);
			else
				geo.text = new Rectangle(x, y + style.verticalIndent, w, n.textHeight);
			return geo;
		}

		/// <summary>
		/// With AutoHeight the row is as high as the text (several lines for \n or word wrap) or
		/// the images, whichever is higher, plus VerticalIndent above and below; PreSetHeight may
		/// change the result.
		/// </summary>
		internal void measure(ksNode n, int level, NodeStyle style)
		{
			int x = columnLeft(level + 1) + 4;
			int imgH = 0;
			if (style.stateImages != null)
			{
				x += style.stateImages.ImageSize.Width + 2;
				imgH = style.stateImages.ImageSize.Height;
			}
			if (style.images != null && n.imageIndex >= 0)
			{
				Size s = style.getIconSize();
				x += s.Width + 2;
				imgH = Math.Max(imgH, s.Height);
			}
			string text = n.text.Length == 0 ? " " : n.text;
			TextFormatFlags flags = TextFormatFlags.NoPrefix;
			Size sz;
			if (n.wordWrap)
				sz = TextRenderer.MeasureText(text, Font, new Size(Math.Max(clientRight() - x - 4, minTextWidth), int.MaxValue), flags | TextFormatFlags.WordBreak);
			else
				sz = TextRenderer.MeasureText(text, Font, Size.Empty, flags);
			n.textWidth = n.text.Length == 0 ? 0 : sz.Width;
			n.textHeight = sz.Height;
			n.measured = true;
			if (n.autoHeight || n.height <= 0)
				n.height = preSetHeight(n, Math.Max(sz.Height, imgH) + 2 * style.verticalIndent);
		}

		internal int preSetHeight(ksNode n, int height)
		{
			if (preSetHeightHandler != null)
			{
				NodeSetHeightEventArgs args = new NodeSetHeightEventArgs(n, height);
				preSetHeightHandler(this, args);
				height = args.NewHeight;
			}
			return height;
		}

		/// <summary>
		/// Rebuilds the display list (visible nodes under expanded, visible ancestors), measures
		/// the rows that need it, keeps the scroll position in range and lays out the scrollbars.
		/// </summary>
		internal void rebuild()
		{
			foreach (ksNode n in visibleNodes)
			{
				n.visIndex = -1;
				n.nextVisible = null;
			}
			visibleNodes.Clear();
			countAll = 0;
			contentWidth = 0;
			bool all = remeasure || styleVersion != NodeStyle.version;
			remeasure = false;
			styleVersion = NodeStyle.version;
			addVisible(nodes, 0, all);
			visibleCount = visibleNodes.Count;
			for (int i = 0; i + 1 < visibleNodes.Count; i++)
				visibleNodes[i].nextVisible = visibleNodes[i + 1];
			if (topNode != null && topNode.visIndex >= 0)
				topIndex = topNode.visIndex;
			updateScrollBars();
		}

		private void addVisible(ksNodes list, int level, bool all)
		{
			foreach (ksNode n in list.nodes)
			{
				countAll++;
				if (!n.visible) continue;
				n.visIndex = visibleNodes.Count;
				visibleNodes.Add(n);
				if (all) n.measured = false;
				NodeStyle style = n._getStyle();
				if (!n.measured) measure(n, level, style);
				int w = layout(n, 0, level, style).text.Right + hscrollPos + 4;
				if (w > contentWidth) contentWidth = w;
				if (n.expanded && n.children != null)
					addVisible(n.children, level + 1, all);
			}
		}

		/// <summary>
		/// The vertical bar counts rows: with 100 rows of which the last 20 fit, the top index runs
		/// 0..80. The bars are moved only while they are the tree's own children, since ksTimeTree and
		/// ksTreeTime re-parent vscroll.
		/// </summary>
		private void updateScrollBars()
		{
			bool hNeed = hscrollOn && contentWidth > Width;
			hscroll.Visible = hNeed;
			if (!hNeed) hscrollPos = 0;

			int count = visibleNodes.Count;
			int avail = availHeight();
			int maxTop = count;
			int sum = bottomSpace;
			for (int i = count - 1; i >= 0; i--)
			{
				sum += visibleNodes[i].height;
				if (sum > avail) break;
				maxTop = i;
			}
			if (maxTop > count - 1) maxTop = Math.Max(count - 1, 0);
			if (topIndex > maxTop) topIndex = maxTop;
			if (topIndex < 0) topIndex = 0;
			topNode = count > 0 ? visibleNodes[topIndex] : null;

			vscroll.Minimum = 0;
			vscroll.Maximum = Math.Max(count - 1, 0);
			vscroll.SmallChange = 1;
			vscroll.LargeChange = Math.Max(count - maxTop, 1);
			vscroll.Value = topIndex;
			vscroll.Visible = maxTop > 0;
			if (vscroll.Parent == this)
				vscroll.SetBounds(Width - vscroll.Width, 0, vscroll.Width, Height - (hNeed ? hscroll.Height : 0));

			if (hNeed)
			{
				int w = clientRight();
				hscroll.Minimum = 0;
				hscroll.Maximum = contentWidth;
				hscroll.LargeChange = Math.Max(w, 1);
				hscroll.SmallChange = 10;
				if (hscrollPos > contentWidth - w) hscrollPos = Math.Max(contentWidth - w, 0);
				hscroll.Value = hscrollPos;
				if (hscroll.Parent == this)
					hscroll.SetBounds(0, Height - hscroll.Height, w, hscroll.Height);
			}
		}

		/// <summary>Number of whole rows that fit below topNode.</summary>
		private int rowsInView()
		{
			int rows = 0;
			int h = availHeight();
			for (ksNode n = topNode; n != null; n = n.nextVisible)
			{
				h -= n.height;
				if (h < 0) break;
				rows++;
			}
			return Math.Max(rows, 1);
		}

		/// <summary>
		/// A hidden or removed node must not keep the focus: it moves to the next sibling, else the
		/// previous one, else the parent, without PreChange/PostChange. Selection and an open edit
		/// inside a removed subtree end too.
		/// </summary>
		internal void leaveHidden(ksNode node)
		{
			if (focusedNode != null && (focusedNode == node || node.IsAncestorTo(focusedNode)))
			{
				ksNode next = node.NextSibling;
				if (next == null) next = node._getPrevSibling();
				if (next == null) next = node._getParent();
				focusedNode = next;
			}
		}

		internal void leaveRemoved(ksNode node)
		{
			leaveHidden(node);
			for (int i = selected.Count - 1; i >= 0; i--)
				if (selected[i] == node || node.IsAncestorTo(selected[i]))
					selected.RemoveAt(i);
			if (anchorNode == node || (anchorNode != null && node.IsAncestorTo(anchorNode)))
				anchorNode = null;
			if (editedNode != null && (editedNode == node || node.IsAncestorTo(editedNode)))
				endEdit(false, false);
		}

		/// <summary>
		/// Children of a node with a DataMen set come from the enabled DataMan objects of that set:
		/// GetNodeChildren gives the count, then InitChild runs once per new child, until one
		/// returns false. The children inherit the set and HasChildren, so they load the same way.
		/// </summary>
		internal void fillChildren(ksNode node)
		{
			if (node.dataMen == 255 || node.dataMen >= dataMenSets.Count)
				return;
			if (node.children != null && node.children.nodes.Count > 0)
				return;
			foreach (DataMan dm in dataMenSets[node.dataMen])
			{
				if (!dm.Enabled) continue;
				int count = dm.GetNodeChildren(node);
				for (int i = 0; i < count; i++)
				{
					ksNode child = node._getChildren()._doInsert(node.children.nodes.Count);
					child.visible = true;
					child.rowSelect = true;
					child.dataMen = node.dataMen;
					child.hasChildren = true;
					if (!dm.InitChild(child, null)) break;
				}
			}
		}

		/// <summary>
		/// Ends an in-place edit. A commit raises PostEdit before Node.Text changes; if a handler
		/// throws, the old text stays and the box stays open after Enter (closes after leaving it).
		/// </summary>
		internal void endEdit(bool ok, bool byKey)
		{
			ksNode node = editedNode;
			if (node == null || editBox == null) return;
			if (ok)
			{
				NodeEditedEventArgs args = new NodeEditedEventArgs(node, editBox.Text.Replace("\r\n", "\n"));
				// A rejecting handler may throw between its own BeginUpdate and EndUpdate, so the
				// update count is put back as it was.
				int count = updateCount;
				try
				{
					if (postEdit != null) postEdit(this, args);
				}
				catch (Exception)
				{
					updateCount = count;
					if (byKey)
					{
						editBox.SelectAll();
						return;
					}
					ok = false;
				}
				if (ok)
				{
					hideEdit();
					node._setText(args.Text);
					return;
				}
			}
			hideEdit();
			if (onCancelEdit != null) onCancelEdit(this, EventArgs.Empty);
		}

		private void hideEdit()
		{
			editedNode = null;
			bool had = editBox.Focused;
			editBox.Visible = false;
			if (had && CanFocus) Focus();
		}
		#endregion

		#region Internal Methods
		internal void onEditLeave(object sender, EventArgs e)
		{
			endEdit(true, false);
		}

		internal void onEditKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = e.SuppressKeyPress = true;
				endEdit(true, true);
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = e.SuppressKeyPress = true;
				endEdit(false, true);
			}
		}

		/// <summary>
		/// Starts the in-place edit. The box is created only if a subclass has not made one (ksTree2
		/// and ksTree3 put it on their host); its place is converted to the box's parent.
		/// </summary>
		internal virtual void editNode(ksNode node)
		{
			if (node == null) return;
			if (editBox == null)
			{
				editBox = new TextBox();
				editBox.Visible = false;
				editBox.Multiline = true;
				editBox.Leave += new EventHandler(onEditLeave);
				editBox.KeyDown += new KeyEventHandler(onEditKeyDown);
				editBox.Parent = this;
			}
			if (editedNode != null) endEdit(true, false);
			BeginUpdate();
			node.ExpandParents();
			_doScrollInView(node);
			EndUpdate();
			editedNode = node;
			NodeGeometry geo = _doGetGeometry(node);
			Rectangle r = new Rectangle(geo.text.X - 2, geo.row.Y, Math.Max(geo.text.Width + 20, minTextWidth), Math.Max(geo.row.Height, Font.Height + 6));
			if (r.Right > clientRight()) r.Width = Math.Max(clientRight() - r.X, minTextWidth);
			if (editBox.Parent != this && editBox.Parent != null)
				r.Location = editBox.Parent.PointToClient(PointToScreen(r.Location));
			editBox.Bounds = r;
			editBox.Font = Font;
			editBox.Text = node.text.Replace("\n", "\r\n");
			editBox.Visible = true;
			editBox.BringToFront();
			editBox.Focus();
			editBox.SelectAll();
		}

		/// <summary>
		/// Up/Down/PgUp/PgDn/Home/End move the focus along the displayed rows, Left collapses or
		/// goes to the parent, Right expands or goes to the first child. ksGrid forwards its keys
		/// here.
		/// </summary>
		internal void doKeyDown(KeyEventArgs e)
		{
			int count = visibleNodes.Count;
			if (count == 0) return;
			ksNode f = focusedNode;
			int i = (f == null) ? -1 : f.visIndex;
			ksNode target = null;
			switch (e.KeyCode)
			{
				case Keys.Up:
					target = visibleNodes[Math.Max(i - 1, 0)];
					break;
				case Keys.Down:
					target = visibleNodes[Math.Min(i + 1, count - 1)];
					break;
				case Keys.Prior:
					target = visibleNodes[Math.Max(i - rowsInView(), 0)];
					break;
				case Keys.Next:
					target = visibleNodes[Math.Min(Math.Max(i, 0) + rowsInView(), count - 1)];
					break;
				case Keys.Home:
					target = visibleNodes[0];
					break;
				case Keys.End:
					target = visibleNodes[count - 1];
					break;
				case Keys.Left:
					if (f == null) return;
					if (f.expanded && f._getHasChildren()) _doSetExpanded(f, false);
					else target = f._getParent();
					break;
				case Keys.Right:
					if (f == null || !f._getHasChildren()) return;
					if (!f.expanded) _doSetExpanded(f, true);
					else if (f.nextVisible != null && f.nextVisible._getParent() == f) target = f.nextVisible;
					break;
				default:
					return;
			}
			e.Handled = true;
			if (target != null)
			{
				_setFocusedNode(target);
				anchorNode = focusedNode;
			}
		}

		/// <summary>
		/// A press on the plus/minus toggles the node, on the state image raises StateIconClick,
		/// on the icon or text (anywhere on the row with RowClickFocus) focuses it, and a second
		/// click raises NodeDblClick. y is in client coordinates, so TopSpace is taken off here.
		/// </summary>
		internal void _doOnMouseDown(MouseEventArgs e)
		{
			if (CanFocus && !Focused && !IsEditing) Focus();
			ksNode node = _doGetNodeAt(e.Y - topSpace);
			if (node == null) return;
			int level = node._getLevel();
			NodeGeometry geo = layout(node, topSpace + _doGetNodeTop(node), level, node._getStyle());
			if (e.Button == MouseButtons.Left && node._getHasChildren()
				&& e.X >= columnLeft(level) && e.X < columnLeft(level + 1))
			{
				_doSetExpanded(node, !node.expanded);
				return;
			}
			if (geo.state.Width > 0 && geo.state.Contains(e.X, geo.state.Y))
			{
				if (stateIconClick != null) stateIconClick(this, new NodeMouseEventArgs(node, e));
				return;
			}
			if (!rowClickFocus && (e.X < geo.icon.Left || e.X >= geo.text.Right))
				return;
			_doNodeClick(node, ModifierKeys);
			if (e.Clicks == 2 && focusedNode == node && nodeDblClick != null)
				nodeDblClick(this, new NodeMouseEventArgs(node, e));
		}

		/// <summary>
		/// With AllowSelection, Ctrl toggles the node in Selected and Shift selects the displayed
		/// rows from the last plainly clicked node to this one, in that order. A plain click on an
		/// unselected node drops the selection.
		/// </summary>
		internal void _doNodeClick(ksNode node, Keys modifiers)
		{
			if (allowSelection && (modifiers & Keys.Control) != 0)
			{
				_setFocusedNode(node);
				if (focusedNode != node) return;
				_doSelect(node, !selected.Contains(node));
				anchorNode = node;
			}
			else if (allowSelection && (modifiers & Keys.Shift) != 0 && anchorNode != null && anchorNode.visIndex >= 0)
			{
				_setFocusedNode(node);
				if (focusedNode != node) return;
				BeginUpdate();
				try
				{
					_doClearSelection();
					int from = anchorNode.visIndex;
					int step = node.visIndex >= from ? 1 : -1;
					for (int i = from; ; i += step)
					{
						_doSelect(visibleNodes[i], true);
						if (i == node.visIndex) break;
					}
				}
				finally
				{
					EndUpdate();
				}
			}
			else
			{
				_setFocusedNode(node);
				if (focusedNode != node) return;
				anchorNode = node;
				if (allowSelection && !selected.Contains(node))
					_doClearSelection();
			}
		}

		internal void _doClearSelection()
		{
			BeginUpdate();
			for (int i = selected.Count - 1; i >= 0; i--)
				_doSelect(selected[i], false);
			EndUpdate();
		}

		/// <summary>PreSelect may veto a node entering Selected; PostSelect follows either change.</summary>
		internal void _doSelect(ksNode node, bool value)
		{
			if (selected.Contains(node) == value) return;
			if (value && preSelect != null)
			{
				NodeCancelEventArgs args = new NodeCancelEventArgs(node);
				preSelect(this, args);
				if (args.Cancel) return;
			}
			BeginUpdate();
			if (value) selected.Add(node);
			else selected.Remove(node);
			EndUpdate();
			if (postSelect != null) postSelect(this, new NodeEventArgs(node));
		}

		internal void _setFocusedNode(ksNode value)
		{
			if (value == focusedNode) return;
			if (preChange != null)
			{
				NodeCancelEventArgs args = new NodeCancelEventArgs(value);
				preChange(this, args);
				if (args.Cancel) return;
			}
			BeginUpdate();
			try
			{
				focusedNode = value;
				if (value != null) _doScrollInView(value);
			}
			finally
			{
				EndUpdate();
			}
			if (postChange != null) postChange(this, new NodeEventArgs(value));
		}

		/// <summary>
		/// Expanding raises PreExpand (also for HasChildren without children), then lets the node's
		/// DataMan set fill it. Collapsing raises PreCollapse and takes the focus out of the branch.
		/// </summary>
		internal void _doSetExpanded(ksNode node, bool value)
		{
			if (node.expanded == value) return;
			BeginUpdate();
			try
			{
				if (value)
				{
					if (node._getHasChildren())
					{
						if (preExpand != null)
						{
							NodePreExpandEventArgs args = new NodePreExpandEventArgs(node);
							preExpand(this, args);
							if (args.Cancel) return;
						}
						fillChildren(node);
					}
				}
				else
				{
					if (preCollapse != null)
					{
						NodeCancelEventArgs args = new NodeCancelEventArgs(node);
						preCollapse(this, args);
						if (args.Cancel) return;
					}
					if (focusedNode != null && node.IsAncestorTo(focusedNode))
						_setFocusedNode(node);
					if (unselectOnCollapse)
						for (int i = selected.Count - 1; i >= 0; i--)
							if (node.IsAncestorTo(selected[i])) _doSelect(selected[i], false);
				}
				node.expanded = value;
			}
			finally
			{
				EndUpdate();
			}
		}

		internal void _setTopNode(ksNode value)
		{
			BeginUpdate();
			topNode = value;
			EndUpdate();
		}

		internal void _setTopIndex(int value)
		{
			BeginUpdate();
			topIndex = value;
			topNode = null;
			EndUpdate();
		}

		public void _setIndent(int value)
		{
			BeginUpdate();
			indent = value;
			remeasure = true;
			EndUpdate();
		}

		internal void _setStyles(NodeStyles value)
		{
			BeginUpdate();
			styles = value;
			if (value != null) value.tree = this;
			remeasure = true;
			EndUpdate();
		}

		internal void _setDefaultStyle(NodeStyle value)
		{
			BeginUpdate();
			defaultStyle = value ?? new NodeStyle();
			remeasure = true;
			EndUpdate();
		}

		/// <summary>
		/// Only the EndUpdate that brings the count back to 0 rebuilds the rows, refreshes and raises
		/// OnEndUpdate, as in ksGrid.
		/// </summary>
		internal void _doEndUpdate()
		{
			if (--updateCount == 0)
			{
				updateCount++;
				try
				{
					rebuild();
				}
				finally
				{
					updateCount--;
				}
				Refresh();
				if (onEndUpdate != null) onEndUpdate(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// y is measured from the top of the first row: the rows from topNode are summed until y
		/// falls inside one. Null above the rows or past the last one.
		/// </summary>
		public ksNode _doGetNodeAt(int y)
		{
			if (y < 0) return null;
			for (ksNode n = topNode; n != null; n = n.nextVisible)
			{
				y -= n.height;
				if (y < 0) return n;
			}
			return null;
		}

		/// <summary>
		/// The node's top relative to topNode's top: negative for rows above it. A node that is not
		/// displayed gets a place above the view.
		/// </summary>
		public int _doGetNodeTop(ksNode node)
		{
			if (node.visIndex < 0 || topNode == null) return -node.height - 1;
			int top = 0;
			int t = topNode.visIndex;
			for (int i = t; i < node.visIndex; i++) top += visibleNodes[i].height;
			for (int i = node.visIndex; i < t; i++) top -= visibleNodes[i].height;
			return top;
		}

		internal NodeGeometry _doGetGeometry(ksNode node)
		{
			return layout(node, topSpace + _doGetNodeTop(node), node._getLevel(), node._getStyle());
		}

		/// <summary>Scrolls so that a displayed node lies wholly inside the view.</summary>
		internal void _doScrollInView(ksNode node)
		{
			BeginUpdate();
			try
			{
				rebuild();
				if (node.visIndex < 0) return;
				if (node.visIndex < topIndex)
				{
					topIndex = node.visIndex;
					topNode = node;
					return;
				}
				int avail = availHeight();
				int bottom = 0;
				for (int i = topIndex; i <= node.visIndex; i++) bottom += visibleNodes[i].height;
				while (bottom > avail && topIndex < node.visIndex)
				{
					bottom -= visibleNodes[topIndex].height;
					topIndex++;
				}
				topNode = visibleNodes[topIndex];
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// The current view is pushed, and the node's children become the root collection: their
		/// Parent is null and Level 0 until ExitNode.
		/// </summary>
		internal void _doEnterNode(ksNode node)
		{
			BeginUpdate();
			try
			{
				EnterNode en = new EnterNode();
				en.nodes = nodes;
				en.node = node;
				en.top = topNode;
				en.focused = focusedNode;
				en.expanded = node.expanded;
				en.visibleCount = visibleCount;
				en.countAll = countAll;
				enterList.Add(en);
				nodes = node._getChildren();
				node.expanded = true;
				focusedNode = null;
				topNode = null;
				topIndex = 0;
				remeasure = true;
			}
			finally
			{
				EndUpdate();
			}
		}

		internal void _doExitNode()
		{
			if (enterList.Count == 0) return;
			BeginUpdate();
			try
			{
				EnterNode en = enterList[enterList.Count - 1];
				enterList.RemoveAt(enterList.Count - 1);
				nodes = en.nodes;
				en.node.expanded = en.expanded;
				focusedNode = (en.focused != null && en.focused.owner != null) ? en.focused : null;
				topNode = (en.top != null && en.top.owner != null) ? en.top : null;
				remeasure = true;
			}
			finally
			{
				EndUpdate();
			}
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				MouseWheel -= mouseWheelHandler;
			base.Dispose(disposing);
		}
	}
}
