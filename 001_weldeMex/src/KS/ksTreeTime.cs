/*
 * Lays out a horizontal row of time strips beside a node tree and lets the user resize, add and
 * remove strips by dragging the gaps between them. A filling panel receives every mouse, key,
 * paint and resize event. A left press on a splitter or on the bottom-right grip starts a drag: a
 * screen snapshot is saved and repainted with highlight lines until release, and only then are
 * widths changed, a strip added or one removed. Any other mouse event goes to the strip under the
 * cursor, and then to the tree unless that strip reports its slider moving. After every width
 * change, arrangeCoordinates re-lays out the strips and their scrollbars.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace weldeMex.KS
{
    public class ksTreeTime : UserControl
    {
        private IContainer components;
        private ksTree3 tree;
        internal Panel2 panel;
        /// <summary>
        /// Current x of an ongoing drag, updated on each left-button move and drawn as the moving
        /// highlight.
        /// </summary>
        private int _X;
        /// <summary>
        /// X where the drag started; the signed distance to the release x decides the size change.
        /// Both are reset to -1 on release.
        /// </summary>
        private int downX;
        /// <summary>
        /// minBorder and maxBorder bound a splitter drag so the left strip keeps at least 20 px and
        /// the right edge can reach the right strip's end.
        /// </summary>
        private int minBorder;
        private int maxBorder;
        /// <summary>
        /// Cursor clip in force before a drag, restored on release.
        /// </summary>
        private Rectangle clipRect;
        /// <summary>
        /// newWindow means a drag from the grip that creates a strip; windowSizing means a drag on
        /// a splitter between two strips. At most one is set.
        /// </summary>
        private bool newWindow;
        private bool windowSizing;
        /// <summary>
        /// Strips ordered left to right, each followed by a 3 px splitter gap except the last; the
        /// code assumes the list is never empty.
        /// </summary>
        private List<ksTimeStrip3> list = new List<ksTimeStrip3>();
        /// <summary>
        /// 0 means no limit on the number of strips (see isNewWindowSplitterVisible).
        /// </summary>
        private int maxCount = 1;

        #region Constructor, destructor, initialization

        public ksTreeTime()
        {
            InitializeComponent();
            init();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion

        #region Простые make-up функции

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < list.Count; i++)
                yield return list[i];
        }

        public ksTimeStrip this[int index]
        {
            get { return list[index]; }
        }

        public ksTimeStrip TimeStrip
        {
            get { return first; }
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// The getter reads the first strip; the setter updates every strip and the tree's top
        /// space so tree rows start just below the time scale.
        /// </summary>
        public int ScaleHeight
        {
            get { return list[0].ScaleHeight; }
            set
            {
                for (int i = 0; i < list.Count; i++)
                    list[i].ScaleHeight = value;

                tree.TopSpace = value;
            }
        }

        public ksTree Tree
        {
            get { return tree; }
        }

        public UserControl Panel
        {
            get { return panel; }
        }

        /// <summary>
        /// Setting re-runs layout so the grip and the last scrollbar reflect the new limit at once.
        /// </summary>
        public int MaxCount
        {
            get { return maxCount; }
            set
            {
                maxCount = value;
                arrangeCoordinates();
            }
        }

        public event PaintEventHandler PostPaint;
        public event EventHandler PostAdd;
        public event EventHandler PostRemove;
        #endregion

        #region Операции над элементами шкалы времени

        /// <summary>
        /// Carves a new strip of the given width out of the right side of the last strip.
        /// </summary>
        public ksTimeStrip Add(int width)
        {
            ksTimeStrip3 ts = last;
            // The last strip gives up the new width plus a 3 px splitter, so the total stays the
            // same: a 400 px last strip and Add(100) give 297 + 3 + 100 = 400.
            ts.Width -= width + 3;
            // The time at the shrunk strip's right edge becomes the start of the new strip, so the
            // new strip continues the timeline from there.
            DateTime time = ts.XtoTime(ts.Width);

            ts = new ksTimeStrip3();
            ts.Width = width;
            initTS(ts);
            arrangeCoordinates();

            // Rounded only after initTS and layout, when the new strip is in the list and sized.
            ts.LeftSideTime = ts.RoundDateTime(time, ts.ScaleFactor);

            if (PostAdd != null)
                PostAdd(this, EventArgs.Empty);

            return ts;
        }

        /// <summary>
        /// Returns the removed strip's width plus its splitter to the strip on its left; when the
        /// first strip is removed, layout hands the space to the new first strip.
        /// </summary>
        public void Remove(ksTimeStrip ts)
        {
            ts.hScroll.Dispose();
            ksTimeStrip3 prev = this.prev((ksTimeStrip3)ts);

            if (prev != null)
                prev.Width += ts.Width + 3;

            list.Remove((ksTimeStrip3)ts);
            arrangeCoordinates();

            if (PostRemove != null)
                PostRemove(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when x lies beyond the control's width.
        /// </summary>
        public ksTimeStrip GetTimeStripAt(int x)
        {
            int index = getTimeStripIndex(x);

            if (index != -1)
                return list[index];

            return null;
        }
        #endregion

        #region Очень полезные функции

        private void panel_MouseDown(object sender, MouseEventArgs e)
        {
            int sx;

            if (e.Button == MouseButtons.Left)
            {
                // The grip is tested first, so a press in the bottom-right corner starts a new
                // strip rather than a splitter drag.
                if ((this.newWindow = isNewWindowSplitterHit(e.X, e.Y)) == false)
                    this.windowSizing = IsSplitterHit(e.X);

                if (this.windowSizing || this.newWindow)
                {
                    clipRect = Cursor.Clip;

                    if (this.newWindow)
                    {
                        // Confines the cursor to the bottom 16 px band from 20 px inside the last
                        // strip to the right edge, so the strip being split keeps at least about
                        // 20 px.
                        sx = this.Width - last.Width + 20;
                        Cursor.Clip = new Rectangle(this.PointToScreen(new Point(sx, this.Height - 16)),
                                                    new Size(this.Width - sx, 16));
                    }
                    else
                    {
                        int index = getSplitterIndex(e.X);
                        this.minBorder = e.X - list[index].Width + 20;
                        // The extra 3 px let the drag reach past the right strip's width, which
                        // makes the release remove that strip.
                        this.maxBorder = e.X + list[index + 1].Width + 3;
                        Cursor.Clip = new Rectangle(this.PointToScreen(new Point(this.minBorder, 0)),
                                                    new Size(this.maxBorder - this.minBorder, this.Height));
                    }

                    this._X = this.downX = e.X;
                    // The saved picture is what paint shows during the drag, with only the
                    // highlight lines drawn over it.
                    this.SaveSnapshot();
                    this.Refresh();

                    return;
                }
            }

            ksTimeStrip3 ts = (ksTimeStrip3)GetTimeStripAt(e.X);
            ts.doOnMouseDown(e);

            // The tree gets the press only if the strip did not start moving its slider.
            if (!ts.IsSliderMoving())
                tree.doOnMouseDown(e);
        }

        private void panel_MouseUp(object sender, MouseEventArgs e)
        {
            int hx, index;

            if (newWindow || windowSizing)
            {
                this.Cursor = Cursors.Default;
                Cursor.Clip = this.clipRect;
                FreeSnapshot();

                // Positive when the mouse moved left. From the grip this is the width of the new
                // strip.
                hx = this.downX - e.X;

                if (this.newWindow)
                {
                    // Drags of 20 px or less from the grip are ignored.
                    if (hx > 20)
                        Add(hx);

                    this.newWindow = false;
                    this.Refresh();
                }
                else
                {
                    index = getSplitterIndex(this.downX);

                    // Leftward drag: the left strip shrinks and the right strip grows by the same
                    // amount.
                    if (this.downX > e.X)
                    {
                        list[index].Width -= hx;
                        list[index + 1].Width += hx;
                    }
                    else
                    {
                        hx = -hx;

                        // Rightward drag at least as wide as the right strip removes it. With
                        // widths [200, 150] and a 160 px drag, the right strip goes and the left
                        // becomes 200 + 150 + 3 = 353.
                        if (list[index + 1].Width <= hx)
                            Remove(list[index + 1]);
                        else
                        {
                            list[index].Width += hx;
                            list[index + 1].Width -= hx;
                        }
                    }

                    arrangeCoordinates();

                    this.windowSizing = false;
                    this.Refresh();
                }

                this.downX = this._X = -1;

                return;
            }

            ksTimeStrip3 ts = (ksTimeStrip3)GetTimeStripAt(e.X);
            // Read before forwarding, so the strip's own handling of the release cannot change
            // whether the tree gets it.
            bool ignoreMouseUp = ts == null || ts.IsSliderMoving();

            if (ts != null)
                ts.doOnMouseUp(e);

            if (!ignoreMouseUp)
                tree.doOnMouseUp(e);
        }

        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.None:
                    // With no button pressed, hovering a splitter or the grip only changes the
                    // cursor, and the event goes no further.
                    if (IsSplitterHit(e.X) || isNewWindowSplitterHit(e.X, e.Y))
                    {
                        this.Cursor = Cursors.VSplit;
                        return;
                    }
                    else
                        this.Cursor = Cursors.Default;
                    break;

                case MouseButtons.Left:
                    this._X = e.X;

                    // During a drag, moves only repaint the snapshot with the moved highlight and
                    // are not forwarded.
                    if (this.newWindow || this.windowSizing)
                    {
                        this.Refresh();
                        return;
                    }
                    break;
            }

            ksTimeStrip3 ts = (ksTimeStrip3)GetTimeStripAt(e.X);

            if (ts != null)
                ts.doOnMouseMove(e);

            if (ts == null || !ts.IsSliderMoving())
                tree.doOnMouseMove(e);
        }

        private void panel_Leave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void panel_KeyDown(object sender, KeyEventArgs e)
        {
            tree.doOnKeyDown(e);
        }

        /// <summary>
        /// Keeps the strips filling the panel exactly after a resize.
        /// </summary>
        private void panel_SizeChanged(object sender, EventArgs e)
        {
            int width = getWidth();

            // Shrink: find the strip that crosses the new right edge, trim it to fit and drop
            // every strip after it. With Width 300 and widths [200, 150], the second strip loses
            // 53 and becomes 97.
            if (width > Width)
            {
                int w = 0;

                for (int i = 0; i < list.Count; i++)
                {
                    w += list[i].Width;

                    if (w > Width)
                    {
                        list[i].Width -= w - Width;

                        // delete from end
                        for (int j = list.Count - 1; j > i; j--)
                        {
                            list[j].hScroll.Dispose();
                            list.RemoveAt(j);

                            if (PostRemove != null)
                                PostRemove(this, EventArgs.Empty);
                        }

                        // A trimmed strip left with no width is removed unless it is the only
                        // strip.
                        if (list[i].Width <= 0 && i > 0)
                            Remove(list[i]);

                        break;
                    }

                    // Counts the splitter gap after each strip.
                    w += 3;
                }
            }
            else
                last.Width += Width - width;

            // On growth the last strip takes the extra space; layout then settles any remaining
            // difference.
            arrangeCoordinates();
        }

        private void tree_OnEndUpdate(object sender, EventArgs e)
        {
            panel.Invalidate();
        }
        #endregion

        #region Локальные функции

        private void init()
        {
            panel = new Panel2();
            panel.Parent = this;
            panel.Dock = DockStyle.Fill;
            panel.BackColor = Color.White;
            panel.MouseMove += new MouseEventHandler(panel_MouseMove);
            panel.MouseDown += new MouseEventHandler(panel_MouseDown);
            panel.MouseUp += new MouseEventHandler(panel_MouseUp);
            panel.Leave += new EventHandler(panel_Leave);
            panel.Paint += new PaintEventHandler(panel_Paint);
            panel.SizeChanged += new EventHandler(panel_SizeChanged);
            panel.KeyDown += new KeyEventHandler(panel_KeyDown);

            // The first strip spans the full width; the tree must exist before initTS because
            // initTS assigns it.
            ksTimeStrip3 ts = new ksTimeStrip3();
            ts.Left = 0;
            ts.Width = this.Width;

            tree = new ksTree3();
            tree.host = this;
            tree.Parent = this;
            tree.Dock = DockStyle.Fill;
            tree.TopSpace = ts.ScaleHeight;
            tree.HScroll = false;
            // Widens the indent by the scrollbar width so node content clears the vertical
            // scrollbar that is placed at the panel's left edge.
            tree.Indent += tree.vscroll.Width;
            // Detaches the tree's own wheel handler.
            tree.MouseWheel -= tree.mouseWheelHandler;
            tree.OnEndUpdate += new EventHandler(tree_OnEndUpdate);
            tree.Enter += new EventHandler(tree_Enter);

            // vscroll opener
            tree.vscroll.Parent = panel;
            tree.vscroll.Left = 0;
            // The vertical scrollbar sits between the time scale above and the horizontal
            // scrollbars below.
            tree.vscroll.Top = ts.ScaleHeight;
            tree.vscroll.Height = tree.Height - ts.ScaleHeight - ts.hScroll.Height;
            tree.vscroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // Entering a scrollbar resets the cursor, as leaving the panel does.
            tree.vscroll.MouseEnter += new EventHandler(panel_Leave);

            initTS(ts);

            splitterPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
        }
        #endregion
        #region Скроллирование дерева

        private void tree_Enter(object sender, EventArgs e)
        {
            panel.Focus();
        }

        /// <summary>
        /// Scrolls the tree by 5 rows per wheel notch, only when the pointer is at or left of the
        /// hovered node's text.
        /// </summary>
        private void tree_MouseWheel(object sender, MouseEventArgs e)
        {
            ksNode node = tree.GetNodeAt(e.Y);

            if (node != null)
            {
                NodeGeometry ng = node.GetGeometry();

                if (e.X <= ng.Text.Right)
                {
                    if (e.Delta > 0)
                        tree.ScrollView(-5);
                    else if (e.Delta < 0)
                        tree.ScrollView(5);
                }
            }
        }
        #endregion

        #region Добавление элементов шкалы времени

        /// <summary>
        /// Appends the strip to the right end of the list, shares the tree with it and moves its
        /// horizontal scrollbar into the panel; callers must run arrangeCoordinates afterwards.
        /// </summary>
        private void initTS(ksTimeStrip3 ts)
        {
            list.Add(ts);

            ts.Tree = tree;

            ts.Parent = this;
            ts.Top = 0;
            ts.Height = this.Height;

            ts.hScroll.Parent = panel;
            ts.hScroll.Dock = DockStyle.None;
            ts.hScroll.Anchor = AnchorStyles.None;
            ts.hScroll.Left = ts.Left;
            ts.hScroll.Width = ts.Width;
            ts.hScroll.Top = this.Height - ts.hScroll.Height;
            ts.hScroll.MouseEnter += new EventHandler(panel_Leave);

            ts.OnEndUpdate += new EventHandler(tree_OnEndUpdate);
            ts.Enter += new EventHandler(tree_Enter);
        }

        /// <summary>
        /// First pass: if the strips before index i already exceed the control width, strips from i
        /// on are disposed and removed.
        /// </summary>
        private void arrangeCoordinates()
        {
            int w = list[0].Width;

            for (int i = 1; i < list.Count; i++)
            {
                if (w > this.Width)
                {
                    for (int j = i; j < list.Count; j++)
                        list[j].hScroll.Dispose();

                    list.RemoveRange(i, list.Count - i);
                    break;
                }

                w += list[i].Width + 3;
            }

            for (int i = 0; i < list.Count; i++)
            {
                ksTimeStrip ts = list[i];

                if (i == 0)
                {
                    // The first strip absorbs the difference so the total equals the width. With
                    // Width 500 and widths [200, 150], w = 353, the first becomes 347 and the
                    // second starts at 350.
                    ts.Width += this.Width - w;
                    w = 0;
                }
                else
                    ts.Left = w;

                w += ts.Width + 3;
                // Each strip's height leaves room for its scrollbar at the bottom.
                ts.Height = this.Height - ts.hScroll.Height;

                HScrollBar sb = ts.hScroll;

                sb.Left = ts.Left;
                sb.Width = ts.Width;
                sb.Top = this.Height - sb.Height;
            }

            // Narrows the last scrollbar so it does not cover the grip image drawn 6 px from the
            // right edge.
            if (isNewWindowSplitterVisible() == true)
                last.hScroll.Width -= 6;
        }

        private bool isNewWindowSplitterHit(int x, int y)
        {
            // The grip hit area is the rightmost 8 px of the bottom 16 px.
            return isNewWindowSplitterVisible() &&
                    y > this.Height - 16 &&
                    x > this.Width - 8;
        }

        public bool IsSplitterHit(int x)
        {
            return getSplitterIndex(x) != -1;
        }

        private bool isNewWindowSplitterVisible()
        {
            // The grip is shown only while the last strip is wider than 20 px and the strip limit
            // is not reached.
            return last.Width > 20 &&
                   (maxCount == 0 || list.Count < maxCount);
        }

        /// <summary>
        /// Returns the index of the strip whose right-hand splitter contains x, or -1. Strips are
        /// tested in order, each time stepping past a strip and its 3 px gap.
        /// </summary>
        private int getSplitterIndex(int x)
        {
            for (int i = 0; i < list.Count - 1; i++)
            {
                x -= list[i].Width;

                // The hit zone runs from 2 px inside the strip to the end of its gap, matching the
                // 5 columns drawSplitter paints. With widths [100, 200], x = 98..102 gives 0 and x
                // = 301..305 gives 1.
                if (x >= -2 && x < 3)
                    return i;

                x -= 3;
            }

            return -1;
        }

        private int getTimeStripIndex(int x)
        {
            int width = 0;

            for (int i = 0; i < list.Count; i++)
            {
                // The 2 px trimmed from each strip belong to the splitter zone, so a point there
                // counts as the next strip. With widths [100, 200], x below 98 gives 0 and below
                // 299 gives 1.
                width += list[i].Width - 2;

                if (x < width)
                    return i;

                width += 3;
            }

            // Points past the last computed edge but inside the control go to the last strip.
            if (x < this.Width)
                return list.Count - 1;

            return -1;
        }

        /// <summary>
        /// X of the gap right after strip index: widths [100, 200] and index 0 give 100.
        /// </summary>
        private int getSplitterLocation(int index)
        {
            int x = 0;

            for (int i = 0; i <= index; i++)
                x += list[i].Width + 3;

            return x - 3;
        }

        /// <summary>
        /// Total of all strip widths plus one 3 px gap per splitter.
        /// </summary>
        private int getWidth()
        {
            int w = 0;

            for (int i = 0; i < list.Count; i++)
                w += list[i].Width + (i == 0 ? 0 : 3);

            return w;
        }

        private ksTimeStrip3 next(ksTimeStrip3 ts)
        {
            int index = list.IndexOf(ts);

            if (index == list.Count - 1)
                return null;

            return list[index + 1];
        }

        private ksTimeStrip3 prev(ksTimeStrip3 ts)
        {
            int index = list.IndexOf(ts);

            if (index == 0)
                return null;

            return list[index - 1];
        }

        private ksTimeStrip3 first
        {
            get { return list[0]; }
        }

        private ksTimeStrip3 last
        {
            get { return list[list.Count - 1]; }
        }
        #endregion

        #region Рисование
        /// <summary>
        /// Grip image drawn in the bottom-right corner while a new strip can be added.
        /// </summary>
        private Image splitter = new Bitmap(Properties.Resources.splitter);

        private Color[] colors =
        {
            Color.White,
            Color.FromArgb(236, 233, 216), // тень #2
            Color.FromArgb(172, 168, 153), // тень #1
            Color.FromArgb(113, 111, 100)
        };

        /// <summary>
        /// Without a snapshot, each strip is drawn off-screen into its own bitmap and copied at its
        /// x offset, and splitters and the grip are drawn on top.
        /// </summary>
        private void panel_Paint(object sender, PaintEventArgs e)
        {
            if (snapshot == null)
            {
                base.OnPaint(e);

                int x = 0;

                for (int i = 0; i < list.Count; i++)
                {
                    using (Bitmap bitmap = new Bitmap(list[i].Width, list[i].Height))
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                            list[i].Draw(g);

                        e.Graphics.DrawImageUnscaled(bitmap, x, 0);
                    }

                    // The tree paints over its whole area right after the first strip is drawn.
                    if (i == 0)
                        tree.doOnPaint(new PaintEventArgs(e.Graphics, new Rectangle(0, 0, tree.Width, tree.Height)));

                    x += list[i].Width + 3;

                    if (x > this.Width)
                        break;
                }

                // Subscribers draw after the strips and tree but before the splitters.
                if (PostPaint != null)
                    PostPaint(this, e);

                x = 0;

                for (int i = 0; i < list.Count - 1; i++)
                {
                    x += list[i].Width + 3;
                    // Starts 2 px inside the strip's right edge so the splitter covers the same 5
                    // columns that getSplitterIndex accepts.
                    drawSplitter(x - 5, e.Graphics);

                    if (x > this.Width)
                        break;
                }

                if (isNewWindowSplitterVisible())
                    e.Graphics.DrawImage(splitter, Width - 6, this.Height - 17);
            }
            else
            {
                // During a drag the frozen snapshot is repainted instead of the strips.
                DrawSnapshot(e.Graphics);

                if (newWindow || windowSizing)
                {
                    DrawSnapshot(e.Graphics);

                    Pen pen = Pens.Gray;

                    if (newWindow && downX - _X < 20)
                        pen = Pens.Gainsboro;
                    else
                    {
                        int i = getSplitterIndex(downX);
                        i = getSplitterLocation(i);
                        highlightSplitter(i, e.Graphics);
                    }

                    // The moving highlight follows the current drag x.
                    highlightSplitter(_X, e.Graphics);
                }
            }
        }

        /// <summary>
        /// Paints five 1 px vertical lines starting at x.
        /// </summary>
        private void drawSplitter(int x, Graphics g)
        {
            using (Pen pen = new Pen(colors[1]))
            {
                // Each pass draws with the colour set by the pass before, so the columns are shade
                // #2, white, white, shade #2, shade #1; the last colour in the table is set but
                // never drawn.
                for (int i = 0; i < 4; i++)
                {
                    g.DrawLine(pen, x, 0, x++, this.Height);

                    if (i == 1)
                        g.DrawLine(pen, x, 0, x++, this.Height);

                    pen.Color = colors[i];
                }
            }
        }

        /// <summary>
        /// Made dotted in init.
        /// </summary>
        private Pen splitterPen = new Pen(Color.Gray);

        private void highlightSplitter(int x, Graphics g)
        {
            // Start heights alternate between 1 and 0 so the dots of neighbouring lines are
            // offset.
            g.DrawLine(splitterPen, x - 1, 1, x - 1, this.Height);
            g.DrawLine(splitterPen, x, 0, x, this.Height);
            g.DrawLine(splitterPen, x + 1, 1, x + 1, this.Height);
            g.DrawLine(splitterPen, x + 2, 0, x + 2, this.Height);
        }
        #endregion

        #region Скриншот

        protected Bitmap snapshot = null;

        /// <summary>
        /// Copies the control's current on-screen pixels into a new bitmap, disposing any earlier
        /// one.
        /// </summary>
        public void SaveSnapshot()
        {
            if (snapshot != null)
                snapshot.Dispose();

            snapshot = new Bitmap(this.Width, this.Height);

            using (Graphics g = Graphics.FromImage(snapshot))
                g.CopyFromScreen(PointToScreen(Point.Empty), new Point(0, 0),
                                 new Size(Width, Height));
        }

        public void FreeSnapshot()
        {
            if (snapshot != null)
            {
                snapshot.Dispose();
                snapshot = null;
            }
        }

        /// <summary>
        /// Needs a snapshot saved first; paint calls it only while one exists.
        /// </summary>
        public void DrawSnapshot(Graphics graphics)
        {
            graphics.DrawImage(snapshot, 0, 0);
        }
        #endregion
    }
}
