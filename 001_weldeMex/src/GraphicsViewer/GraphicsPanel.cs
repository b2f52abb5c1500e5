/*
 * Plots archived channel values as vertically stacked strips under one time scale drawn by a
 * ksTimeStrip. Channels are Graf objects (FloatGraf for numeric types), and each is drawn into its
 * own bitmap. DrawChannels composes these into a cached _bitmap, and PostPaint blits that cache
 * and then overlays the focus frame, cursor line and drag selection, so resetBitmaps must follow
 * any change of data, layout or view. Zoom, pan and interval changes go through fitRange and are
 * stored as ViewParams in a Remember history walked by the back and forward buttons. That history
 * is kept in step with the FloatGraf min/max stacks, and checkAndLoad fetches data for the new
 * range.
 */
namespace weldeMex.GraphicsViewer
{
    /// <summary>
    /// Needs the TabPage it fills and the MainForm that owns the archive units; init docks it to
    /// fill that page.
    /// </summary>
    public class GraphicsPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Smallest strip height in pixels. vertFit never assigns less, a divider drag cannot
        /// shrink a strip below it, and new Grafs are created with it.
        /// </summary>
        private const int CHANNEL_MIN_HEIGHT = 80;
        /// <summary>
        /// Pixels between strips; the layout sums, hit tests and drawing code add it below each
        /// strip's height.
        /// </summary>
        private const int DIVIDER_HEIGHT = 6;

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton intervalButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton backButton;
        private System.Windows.Forms.ToolStripButton forwardButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripButton pointsButton;
        private System.Windows.Forms.ToolStripButton commonScaleButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton legengButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton clearButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        /// <summary>
        /// Starts hidden; being internal, it can be shown from elsewhere in the assembly.
        /// </summary>
        internal System.Windows.Forms.ToolStripButton deleteTabButton;
        private System.Windows.Forms.ToolStripButton allValuesButton;
        private System.Windows.Forms.ToolStripButton visibleRangeScaleButton;
        private System.Windows.Forms.ContextMenuStrip propertiesMenu;
        private System.Windows.Forms.ToolStripMenuItem channelPropertiesItem;
        private System.Windows.Forms.ToolStripMenuItem listMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem;

        /// <summary>
        /// Disposes the designer components only; the Grafs, pens and brush are released by the
        /// Disposed handler set up in the constructor.
        /// </summary>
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
        /// Designer layout. Four toggle buttons (points, common scale, visible-range scale, values
        /// beside the cursor) share pointsButton_Click because drawing reads their Checked state.
        /// Back and forward start disabled until a history step exists, and the close-tab button
        /// starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphicsPanel));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.intervalButton = new System.Windows.Forms.ToolStripButton();
            this.backButton = new System.Windows.Forms.ToolStripButton();
            this.forwardButton = new System.Windows.Forms.ToolStripButton();
            this.pointsButton = new System.Windows.Forms.ToolStripButton();
            this.commonScaleButton = new System.Windows.Forms.ToolStripButton();
            this.visibleRangeScaleButton = new System.Windows.Forms.ToolStripButton();
            this.allValuesButton = new System.Windows.Forms.ToolStripButton();
            this.legengButton = new System.Windows.Forms.ToolStripButton();
            this.clearButton = new System.Windows.Forms.ToolStripButton();
            this.deleteTabButton = new System.Windows.Forms.ToolStripButton();
            this.channelPropertiesItem = new System.Windows.Forms.ToolStripMenuItem();
            this.listMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip.SuspendLayout();
            this.propertiesMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.AutoSize = false;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.intervalButton,
            this.toolStripSeparator4,
            this.toolStripLabel1,
            this.backButton,
            this.forwardButton,
            this.toolStripSeparator1,
            this.toolStripLabel3,
            this.pointsButton,
            this.commonScaleButton,
            this.visibleRangeScaleButton,
            this.allValuesButton,
            this.toolStripSeparator3,
            this.legengButton,
            this.toolStripSeparator5,
            this.clearButton,
            this.toolStripSeparator6,
            this.deleteTabButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(716, 28);
            this.toolStrip.TabIndex = 1;
            this.toolStrip.Text = "toolStrip1";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(56, 25);
            this.toolStripLabel1.Text = "Переход:";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(27, 25);
            this.toolStripLabel3.Text = "Вид";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 28);
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 28);
            // 
            // propertiesMenu
            // 
            this.propertiesMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.channelPropertiesItem,
            this.listMenuItem,
            this.toolStripMenuItem1,
            this.отменаToolStripMenuItem});
            this.propertiesMenu.Name = "channelsMenu";
            this.propertiesMenu.Size = new System.Drawing.Size(355, 76);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(351, 6);
            // 
            // отменаToolStripMenuItem
            // 
            this.отменаToolStripMenuItem.Name = "отменаToolStripMenuItem";
            this.отменаToolStripMenuItem.Size = new System.Drawing.Size(354, 22);
            this.отменаToolStripMenuItem.Text = "Отмена";
            // 
            // intervalButton
            // 
            this.intervalButton.Image = ((System.Drawing.Image)(resources.GetObject("intervalButton.Image")));
            this.intervalButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.intervalButton.Name = "intervalButton";
            this.intervalButton.Size = new System.Drawing.Size(80, 25);
            this.intervalButton.Text = "Интервал";
            this.intervalButton.ToolTipText = "Выбрать интервал";
            this.intervalButton.Click += new System.EventHandler(this.intervalButton_Click);
            // 
            // backButton
            // 
            this.backButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.backButton.Enabled = false;
            this.backButton.Image = ((System.Drawing.Image)(resources.GetObject("backButton.Image")));
            this.backButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(23, 25);
            this.backButton.Text = "toolStripButton1";
            this.backButton.ToolTipText = "Переход назад";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // forwardButton
            // 
            this.forwardButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.forwardButton.Enabled = false;
            this.forwardButton.Image = ((System.Drawing.Image)(resources.GetObject("forwardButton.Image")));
            this.forwardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.forwardButton.Name = "forwardButton";
            this.forwardButton.Size = new System.Drawing.Size(23, 25);
            this.forwardButton.Text = "toolStripButton2";
            this.forwardButton.ToolTipText = "Переход вперед";
            this.forwardButton.Click += new System.EventHandler(this.forwardButton_Click);
            // 
            // pointsButton
            // 
            this.pointsButton.CheckOnClick = true;
            this.pointsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointsButton.Image = ((System.Drawing.Image)(resources.GetObject("pointsButton.Image")));
            this.pointsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointsButton.Name = "pointsButton";
            this.pointsButton.Size = new System.Drawing.Size(23, 25);
            this.pointsButton.ToolTipText = "График точками";
            this.pointsButton.Click += new System.EventHandler(this.pointsButton_Click);
            // 
            // commonScaleButton
            // 
            this.commonScaleButton.CheckOnClick = true;
            this.commonScaleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.commonScaleButton.Image = ((System.Drawing.Image)(resources.GetObject("commonScaleButton.Image")));
            this.commonScaleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.commonScaleButton.Name = "commonScaleButton";
            this.commonScaleButton.Size = new System.Drawing.Size(23, 25);
            this.commonScaleButton.ToolTipText = "Единый масштаб для всех графиков";
            this.commonScaleButton.Click += new System.EventHandler(this.pointsButton_Click);
            // 
            // visibleRangeScaleButton
            // 
            this.visibleRangeScaleButton.CheckOnClick = true;
            this.visibleRangeScaleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.visibleRangeScaleButton.Image = global::weldeMex.Properties.Resources.maxYScale;
            this.visibleRangeScaleButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.visibleRangeScaleButton.Name = "visibleRangeScaleButton";
            this.visibleRangeScaleButton.Size = new System.Drawing.Size(23, 25);
            this.visibleRangeScaleButton.ToolTipText = "Максимизировать по оси Y видимые участки графиков";
            this.visibleRangeScaleButton.Click += new System.EventHandler(this.pointsButton_Click);
            // 
            // allValuesButton
            // 
            this.allValuesButton.Checked = true;
            this.allValuesButton.CheckOnClick = true;
            this.allValuesButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allValuesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.allValuesButton.Image = global::weldeMex.Properties.Resources.vizir;
            this.allValuesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.allValuesButton.Name = "allValuesButton";
            this.allValuesButton.Size = new System.Drawing.Size(23, 25);
            this.allValuesButton.ToolTipText = "Показывать значения возле визира";
            this.allValuesButton.Click += new System.EventHandler(this.pointsButton_Click);
            // 
            // legengButton
            // 
            this.legengButton.Image = global::weldeMex.Properties.Resources.legend;
            this.legengButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.legengButton.Name = "legengButton";
            this.legengButton.Size = new System.Drawing.Size(71, 25);
            this.legengButton.Text = "Легенда";
            this.legengButton.ToolTipText = "Обозначения флагов";
            this.legengButton.Click += new System.EventHandler(this.legengButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Image = ((System.Drawing.Image)(resources.GetObject("clearButton.Image")));
            this.clearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(79, 25);
            this.clearButton.Text = "Очистить";
            this.clearButton.ToolTipText = "Удалить все графики";
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // deleteTabButton
            // 
            this.deleteTabButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteTabButton.Image")));
            this.deleteTabButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteTabButton.Name = "deleteTabButton";
            this.deleteTabButton.Size = new System.Drawing.Size(73, 25);
            this.deleteTabButton.Text = "Закрыть";
            this.deleteTabButton.ToolTipText = "Закрыть текущую вкладку";
            this.deleteTabButton.Visible = false;
            this.deleteTabButton.Click += new System.EventHandler(this.deleteTabButton_Click);
            // 
            // channelPropertiesItem
            // 
            this.channelPropertiesItem.Image = global::weldeMex.Properties.Resources.information;
            this.channelPropertiesItem.Name = "channelPropertiesItem";
            this.channelPropertiesItem.Size = new System.Drawing.Size(354, 22);
            this.channelPropertiesItem.Text = "Свойства канала";
            this.channelPropertiesItem.Click += new System.EventHandler(this.channelPropertiesItem_Click);
            // 
            // listMenuItem
            // 
            this.listMenuItem.Image = global::weldeMex.Properties.Resources.table;
            this.listMenuItem.Name = "listMenuItem";
            this.listMenuItem.Size = new System.Drawing.Size(354, 22);
            this.listMenuItem.Text = "Показать видимый график в виде списка значений";
            this.listMenuItem.Click += new System.EventHandler(this.listItem_Click);
            // 
            // GraphicsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip);
            this.Name = "GraphicsPanel";
            this.Size = new System.Drawing.Size(716, 430);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.propertiesMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Initializing

        /// <summary>
        /// Owner form: supplies the archive units, the active unit used for new Grafs and sessions,
        /// the tree check boxes and tab removal.
        /// </summary>
        private MainForm _mainForm;

        /// <summary>
        /// Hosts the time scale and the drawing surface. The band above ScaleHeight is the scale;
        /// everything below it is the channel area.
        /// </summary>
        private weldeMex.KS.ksTimeStrip _timeStrip;
        /// <summary>
        /// Child of _timeStrip on its right edge below the scale. Its Value is the pixel offset by
        /// which the strip stack is scrolled up.
        /// </summary>
        private System.Windows.Forms.VScrollBar _scrollBar;

        /// <summary>
        /// Strips in top-to-bottom display order; _focused and overDivider are indices into this
        /// list.
        /// </summary>
        internal System.Collections.Generic.List<Graf> _grafs = new System.Collections.Generic.List<Graf>();
        /// <summary>
        /// The FloatGraf subset of _grafs, used to build the common scale.
        /// </summary>
        private System.Collections.Generic.List<FloatGraf> _floatGrafs = new System.Collections.Generic.List<FloatGraf>();
        /// <summary>
        /// Index in _grafs of the strip framed in red and used by the context menu, or -1 when
        /// none.
        /// </summary>
        private int _focused = -1;

        /// <summary>
        /// View history; its pos is also the depth to which a new FloatGraf's min/max stack is
        /// padded.
        /// </summary>
        private Remember remember;
        /// <summary>
        /// While set, PostPaint draws nothing, not even the cached composite.
        /// </summary>
        internal bool _isLoading;
        /// <summary>
        /// Fixed number format for value text: '.' as decimal separator and no group separator,
        /// whatever the culture.
        /// </summary>
        private System.Globalization.NumberFormatInfo _nfi;

        /// <summary>
        /// Builds the designer controls, then the time strip and view state in init. Release of the
        /// Grafs and GDI objects is tied to the Disposed event.
        /// </summary>
        public GraphicsPanel(System.Windows.Forms.TabPage page, MainForm mainForm)
        {
            _mainForm = mainForm;
            this.Parent = page;
            InitializeComponent();
            init();
            // Releases what the designer container does not own: each Graf still listed, and the
            // pens and brush created in the Drawing region. flagBrushes holds stock brushes and is
            // not disposed here.
            this.Disposed += delegate(object sender, System.EventArgs e)
            {
                foreach (Graf graf in _grafs)
                {
                    graf.Dispose();
                }
                inkPen.Dispose();
                inkPenLighter.Dispose();
                redPen.Dispose();
                yellowPen.Dispose();
                horzPen.Dispose();
                vizirPen.Dispose();
                splitterPen.Dispose();
                flagChangedPen.Dispose();
                controlBrush.Dispose();
            };
        }

        /// <summary>
        /// Order matters here. Graphics are set up before anything is drawn; the first view is
        /// fitted before Remember copies it; and the resize pass needs Remember to exist.
        /// </summary>
        private void init()
        {
            Dock = System.Windows.Forms.DockStyle.Fill;

            _timeStrip = new weldeMex.KS.ksTimeStrip();
            _timeStrip.Parent = this;
            _timeStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            _timeStrip.BringToFront();
            // The strip's own horizontal scrollbar is hidden; panning is done by dragging the
            // scale band.
            _timeStrip.hScroll.Visible = false;
            _timeStrip.ScaleTopColor = System.Drawing.Color.White;
            _timeStrip.ScaleBottomColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
            // Channel drawing and overlays happen in panel_PostPaint. The mouse, resize and key
            // handlers are attached to the strip, not to this control.
            _timeStrip.PostPaint += new System.Windows.Forms.PaintEventHandler(panel_PostPaint);
            _timeStrip.MouseMove += new System.Windows.Forms.MouseEventHandler(panel_MouseMove);
            _timeStrip.MouseDown += new System.Windows.Forms.MouseEventHandler(panel_MouseDown);
            _timeStrip.MouseUp += new System.Windows.Forms.MouseEventHandler(panel_MouseUp);
            _timeStrip.MouseLeave += new System.EventHandler(panel_MouseLeave);
            _timeStrip.Resize += new System.EventHandler(panel_Resize);
            _timeStrip.KeyDown += new System.Windows.Forms.KeyEventHandler(_timeStrip_KeyDown);
            _timeStrip.ScrollTime += new weldeMex.KS.ScrollTimeEventHandler(_timeStrip_ScrollTime);

            _scrollBar = new System.Windows.Forms.VScrollBar();
            _scrollBar.Parent = _timeStrip;
            // Placed 16 px from the right edge, starting under the scale and as tall as the
            // channel area; the anchors keep it there on resize.
            _scrollBar.Location = new System.Drawing.Point(Width - 16, _timeStrip.ScaleHeight);
            _scrollBar.Height = _timeStrip.Height - _timeStrip.ScaleHeight;
            _scrollBar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _scrollBar.Visible = false;
            // Scrolling shifts every strip, so both caches are dropped before repainting.
            _scrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(delegate { resetBitmaps(); _timeStrip.Invalidate(); });

            initGraphics();

            // Initial view is the last 36 hours. It must be fitted before Remember is built,
            // because the history's first entry copies the strip's current view.
            fitRange(System.DateTime.Now.AddHours(-36), System.DateTime.Now);
            remember = new Remember(_timeStrip);
            // Called by hand once remember exists, since horzFit reads remember.current(). It lays
            // out the strips, refits the remembered range to the current width and sizes the
            // scrollbar page.
            panel_Resize(null, null);

            _nfi = new System.Globalization.NumberFormatInfo();
            _nfi.NumberDecimalSeparator = ".";
            _nfi.NumberGroupSeparator = "";
        }

        /// <summary>
        /// Arrow keys nudge the mouse pointer by one pixel, so the cursor line and value readout
        /// can be stepped precisely. Other keys set the pointer back to where it already is.
        /// </summary>
        private void _timeStrip_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int dx = 0, dy = 0;
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up: dy--; break;
                case System.Windows.Forms.Keys.Down: dy++; break;
                case System.Windows.Forms.Keys.Left: dx--; break;
                case System.Windows.Forms.Keys.Right: dx++; break;
            }
            System.Drawing.Point p = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(p.X + dx, p.Y + dy);
        }

        /// <summary>
        /// Stops scrolling from pushing the right edge more than 60 pixels' worth of time past now,
        /// by rewriting the proposed left time. Example: a 1-hour view 600 px wide gives 6 s per
        /// pixel, so 60 px is 6 minutes. A proposal putting the right edge at now + 10 min is
        /// pulled back to left = now − 54 min, so the right edge sits at now + 6 min.
        /// </summary>
        private void _timeStrip_ScrollTime(object sender, weldeMex.KS.ScrollTimeEventArgs e)
        {
            System.TimeSpan timeSpan = _timeStrip.RightSideTime - _timeStrip.LeftSideTime;
            long ticksInPixel = timeSpan.Ticks / _timeStrip.Width;
            if (e.newLeftSideTime + timeSpan - System.TimeSpan.FromTicks(ticksInPixel * 60) > System.DateTime.Now)
            {
                e.newLeftSideTime = System.DateTime.Now - timeSpan + System.TimeSpan.FromTicks(ticksInPixel * 60);
            }
        }
        #endregion

        #region Handling
        /// <summary>
        /// Hides Control.Invalidate with a version that repaints the time strip, where the channel
        /// drawing is done.
        /// </summary>
        public void Invalidate()
        {
            _timeStrip.Invalidate();
        }

        /// <summary>
        /// Boolean, String and DateTime channels get a plain Graf with no numeric scale. Every
        /// other type name gets a FloatGraf, which alone takes part in scaling and min/max history.
        /// </summary>
        private Graf createGraf(weldeMex.KS.ksNode node)
        {
            switch (ItemData.getType(((ItemData)node.Data).id))
            {
                case "Boolean":
                case "String":
                case "DateTime":
                    return new Graf(node, CHANNEL_MIN_HEIGHT, _mainForm.ActiveUnit);
                default:
                    return new FloatGraf(node, CHANNEL_MIN_HEIGHT, _mainForm.ActiveUnit);
            }
        }

        /// <summary>
        /// Finds the archive unit whose tree is the node's tree, compared by reference; returns
        /// null when no unit matches.
        /// </summary>
        private ArchiveUnit getUnit(weldeMex.KS.ksNode node)
        {
            foreach (ArchiveUnit unit in _mainForm._units)
            {
                if (unit.tree == node.Tree)
                {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// Activates the owning unit if needed, adds a strip, then loads data for the visible range
        /// under a WaitForm. If activation fails, the node is deselected and nothing is added. The
        /// Graf is listed and laid out before loading, so it stays even if the load fails. Only a
        /// successful load registers a FloatGraf for common scaling and focuses the first strip
        /// when nothing was focused.
        /// </summary>
        public void addChannel(weldeMex.KS.ksNode node)
        {
            ArchiveUnit unit = getUnit(node);
            if (!unit.IsActivated)
            {
                if (!WaitForm.Run(delegate { unit.Activate(); }))
                {
                    System.Windows.Forms.MessageBox.Show("Проблема при подключении к архиву", "Ошибка", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    node.Selected = false;
                    return;
                }
            }
            Graf graf = createGraf(node);
            _grafs.Add(graf);
            vertFit();

            // Layout changed, so the cached bitmaps are stale before the load starts.
            resetBitmaps();
            if (WaitForm.Run(delegate { unit.checkAndLoad(node, _timeStrip.LeftSideTime, _timeStrip.RightSideTime); }))
            {
                FloatGraf floatGraf = graf as FloatGraf;
                if (floatGraf != null)
                {
                    _floatGrafs.Add(floatGraf);
                    // Pads the new channel's min/max stack to the current history depth, so later
                    // popMinMax calls on back navigation stay aligned with the other channels.
                    // Each pass inserts a min, max pair at the front. Example: with remember.pos
                    // at 2, four entries are added ahead of the existing ones.
                    for (int n = 0; n < remember.pos; n++)
                    {
                        floatGraf._minMaxes.Insert(0, floatGraf._max);
                        floatGraf._minMaxes.Insert(0, floatGraf._min);
                    }
                    // Min and max over the visible range, used by the visible-range scale and the
                    // value labels beside the cursor.
                    floatGraf.getMinMax(_timeStrip.LeftSideTime, _timeStrip.RightSideTime, ref floatGraf._min, ref floatGraf._max);
                }
                if (_focused == -1)
                {
                    _focused = 0;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Adds only nodes whose State is 0. It iterates over a copy, so the list may change while
        /// channels are added.
        /// </summary>
        public void addChannels(System.Collections.Generic.List<weldeMex.KS.ksNode> list)
        {
            foreach (weldeMex.KS.ksNode node in list.ToArray())
                if (node.State == 0) addChannel(node);
        }

        /// <summary>
        /// Removes the first strip bound to the node, then keeps _focused on the same strip where
        /// possible. Removing a strip above the focus shifts the index down: focus 2, remove 0,
        /// gives 1. Removing the focused strip moves focus to the strip above it. If that was the
        /// top strip and others remain, focus goes to the new first strip: focus 0 of 3, remove 0,
        /// gives 0. Removing a strip below the focus leaves it unchanged.
        /// </summary>
        public void removeChannel(weldeMex.KS.ksNode node)
        {
            bool focusChanged = false;
            for (int n = 0; n < _grafs.Count; n++)
            {
                Graf graf = _grafs[n];
                // Becomes true once the loop reaches the focused index. This tells strips above
                // the focus apart from the focused strip and from strips below it.
                if (n == _focused) focusChanged = true;

                if (graf._node == node)
                {
                    if (!focusChanged || n == _focused)
                    {
                        if (!focusChanged)
                        {
                            _focused--;
                        }
                        else
                        {
                            _focused--;
                            if (_focused == -1 && _grafs.Count > 1)
                            {
                                _focused = 0;
                            }
                        }
                    }
                    _grafs.RemoveAt(n);
                    FloatGraf floatGraf = graf as FloatGraf;
                    if (floatGraf != null)
                    {
                        _floatGrafs.Remove(floatGraf);
                    }
                    // The Graf is disposed only after it has left both lists.
                    graf.Dispose();
                    vertFit();

                    resetBitmaps();
                    _timeStrip.Invalidate();
                    return;
                }
            }
        }

        /// <summary>
        /// Empties both channel lists and cuts the history back to its first entry, disabling back
        /// and forward. It then unchecks the tree check boxes through the main form and clears the
        /// focus.
        /// </summary>
        public void clear()
        {
            _grafs.Clear();
            _floatGrafs.Clear();
            remember.clear();
            backButton.Enabled = forwardButton.Enabled = false;
            _mainForm.clearCheckBoxes();
            _focused = -1;

            resetBitmaps();
            _timeStrip.Invalidate();
        }

        /// <summary>
        /// Handles the strip's Resize and is called once from init. Strip heights are refitted, the
        /// remembered time range is refitted to the new width, and the scrollbar page becomes the
        /// channel area height.
        /// </summary>
        private void panel_Resize(object sender, System.EventArgs e)
        {
            vertFit();
            horzFit();

            resetBitmaps();

            _scrollBar.LargeChange = _timeStrip.Height - _timeStrip.ScaleHeight;
            _timeStrip.Invalidate();
        }

        /// <summary>
        /// Shares the channel area equally among the strips, less one divider each, with
        /// CHANNEL_MIN_HEIGHT as the floor; at the floor the scrollbar appears. Example: 400 px for
        /// 3 strips gives (400 − 18) / 3 = 127 each. For 6 strips, (400 − 36) / 6 = 60 is raised to
        /// 80, totalling 516 px. Heights set by divider drags are overwritten. With no strips
        /// nothing changes.
        /// </summary>
        private void vertFit()
        {
            if (_grafs.Count > 0)
            {
                int i = (_timeStrip.Height - _timeStrip.ScaleHeight - DIVIDER_HEIGHT * _grafs.Count) / _grafs.Count;
                if (i < CHANNEL_MIN_HEIGHT)
                {
                    i = CHANNEL_MIN_HEIGHT;
                }
                foreach (Graf graf in _grafs)
                {
                    graf._height = i;
                }

                setVScroll();
            }
        }

        /// <summary>
        /// Full stack height in pixels: each strip plus its divider.
        /// </summary>
        private int calcTotalHeight()
        {
            int total = 0;
            foreach (Graf graf in _grafs)
            {
                total += graf._height + DIVIDER_HEIGHT;
            }
            return total;
        }

        /// <summary>
        /// When the stack is taller than the channel area, shows the scrollbar reset to the top;
        /// otherwise hides it and zeroes Value. Caches are dropped on hiding and on first showing,
        /// because the drawing offset depends on Value. Maximum adds 6 pixels past the stack.
        /// </summary>
        private void setVScroll()
        {
            int totalHeight = calcTotalHeight();

            if (_timeStrip.Height - _timeStrip.ScaleHeight >= totalHeight)
            {
                resetBitmaps();
                _scrollBar.Visible = false;
                _scrollBar.Value = 0;
            }
            else
            {
                _scrollBar.Maximum = totalHeight + 6;
                if (!_scrollBar.Visible)
                {
                    resetBitmaps();
                    _scrollBar.Value = 0;
                    _scrollBar.Visible = true;
                }
            }
        }

        /// <summary>
        /// Refits the history's current range, so a resize keeps the same times and recomputes step
        /// and scale factor for the new width.
        /// </summary>
        private void horzFit()
        {
            ViewParams viewParams = remember.current();
            fitRange(viewParams.leftTime, viewParams.rightTime);
        }

        /// <summary>
        /// Fits the strip to [t1, t2], swapped if reversed. It starts at Step 10 and ScaleFactor
        /// MSec200 and decrements ScaleFactor until the right edge reaches t2. It then raises Step
        /// until the right edge falls back to t2 or earlier, and undoes the last increment so t2
        /// stays inside. The right edge is capped at one hour past now, and the left edge is
        /// rounded for the chosen factor. BeginUpdate and EndUpdate group the property changes.
        /// </summary>
        private void fitRange(System.DateTime t1, System.DateTime t2)
        {
            _timeStrip.BeginUpdate();

            _timeStrip.Step = 10;
            _timeStrip.LeftSideTime = t1 < t2 ? t1 : t2;
            _timeStrip.ScaleX = 0;
            if (t2 < t1) t2 = t1;

            _timeStrip.ScaleFactor = weldeMex.KS.ScaleFactor.MSec200;
            while (_timeStrip.RightSideTime < t2)
            {
                _timeStrip.ScaleFactor--;
            }
            while (_timeStrip.RightSideTime > t2)
            {
                _timeStrip.Step += 1;
            }
            _timeStrip.Step -= 1;

            System.DateTime dt = System.DateTime.Now.AddHours(1);
            if (_timeStrip.RightSideTime > dt)
            {
                _timeStrip.RightSideTime = dt;
            }
            _timeStrip.LeftSideTime = _timeStrip.RoundDateTime(_timeStrip.LeftSideTime, _timeStrip.ScaleFactor);

            _timeStrip.EndUpdate();
        }

        /// <summary>
        /// Asks each strip's owning unit to load data for the visible range if needed. This runs
        /// directly on the UI thread, without the WaitForm used in addChannel.
        /// </summary>
        private void checkIfLoadNeed()
        {
            foreach (Graf graf in _grafs)
            {
                getUnit(graf._node).checkAndLoad(graf._node, _timeStrip.LeftSideTime, _timeStrip.RightSideTime);
            }
        }
        #endregion

        #region Mouse and key events handling
        /// <summary>
        /// Current drag mode: set in MouseDown, used in MouseMove and PostPaint, completed and
        /// reset in MouseUp.
        /// </summary>
        private MouseAction action;
        /// <summary>
        /// Time under the pointer when a scale drag started; ScrollTimeToX keeps this time under
        /// the pointer while dragging.
        /// </summary>
        private System.DateTime downTime;
        /// <summary>
        /// Right-edge time when a scale drag started; the limit on dragging into the future is
        /// measured from it.
        /// </summary>
        private System.DateTime _downRightTime;
        /// <summary>
        /// Pointer position for the cursor line; -1 means no line is drawn.
        /// </summary>
        private int vizirX = -1;
        private int vizirY = -1;
        /// <summary>
        /// Last accepted pointer Y during a divider drag, the reference for the next height change.
        /// </summary>
        private int downY = -1;
        /// <summary>
        /// Current pointer X during a scale or selection drag; dragStartX holds where the drag
        /// began.
        /// </summary>
        private int downX = -1;
        private int dragStartX = -1;
        /// <summary>
        /// Index of the strip whose bottom divider is being dragged.
        /// </summary>
        private int overDivider = -1;

        /// <summary>
        /// Updates the cursor line or advances the active drag. Refresh repaints at once, which
        /// stays cheap because PostPaint reuses the cached composite unless a cache was reset.
        /// </summary>
        private void panel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            vizirX = vizirY = -1;
            switch (action)
            {
                case MouseAction.None:
                    {
                        // Over a divider the pointer becomes a split cursor and no cursor line is
                        // drawn; MouseDown reads this cursor to start a divider drag.
                        if (isOverDivider(e.Y) != -1)
                        {
                            _timeStrip.Cursor = System.Windows.Forms.Cursors.HSplit;
                            _timeStrip.Refresh();
                            return;
                        }
                        vizirX = e.X;
                        vizirY = e.Y;
                        _timeStrip.Cursor = System.Windows.Forms.Cursors.Default;
                        _timeStrip.Refresh();
                    }
                    break;
                case MouseAction.horDividing:
                    {
                        // Resizes the strip above the divider by the pointer movement since the
                        // last accepted position. Below the minimum height the pointer is warped
                        // back to downY instead, so the divider cannot be pushed up past
                        // CHANNEL_MIN_HEIGHT.
                        int delta = e.Y - downY;
                        Graf graf = _grafs[overDivider];
                        int newHeight = graf._height + delta;
                        if (newHeight >= CHANNEL_MIN_HEIGHT)
                        {
                            graf._height = newHeight;
                            graf.resetBitmap();
                            resetBitmap();
                            setVScroll();
                            downY = e.Y;
                            _timeStrip.Refresh();
                        }
                        else
                        {
                            System.Windows.Forms.Cursor.Position = _timeStrip.PointToScreen(new System.Drawing.Point(e.X, downY));
                        }
                    }
                    break;
                case MouseAction.ScaleMoving:
                    {
                        int prevDownX = downX;
                        downX = e.X;
                        // shift is the total movement since the drag began. A negative value means
                        // dragging left, which brings later times into view.
                        int shift = downX - dragStartX;
                        if (shift < 0)
                        {
                            // zeroSpan is the time covered by 60 pixels, and passedSpan the time
                            // covered by |shift| pixels at the right edge. The move is refused,
                            // keeping the previous X, once the right edge would pass now plus 60
                            // pixels of time. Example: at 10 s per pixel, a drag of −120 px adds
                            // 20 minutes to the starting right edge. That is refused if it lands
                            // beyond now + 10 min.
                            System.TimeSpan zeroSpan = _timeStrip.XtoTime(60) - _timeStrip.LeftSideTime;
                            System.TimeSpan passedSpan = _timeStrip.XtoTime(_timeStrip.Width) - _timeStrip.XtoTime(_timeStrip.Width + shift);

                            if (_downRightTime + passedSpan > System.DateTime.Now + zeroSpan)
                            {
                                downX = prevDownX;
                                break;
                            }
                        }
                        if (shift != 0)
                        {
                            resetBitmaps();
                            System.DateTime startTime = _timeStrip.LeftSideTime;
                            System.DateTime endTime = _timeStrip.RightSideTime;

                            FloatGraf floatGraf;
                            foreach (Graf graf in _grafs)
                            {
                                floatGraf = graf as FloatGraf;
                                if (floatGraf != null)
                                {
                                    // Refreshes the min/max of each FloatGraf for the
                                    // visible-range scale before the strip is scrolled.
                                    floatGraf.getMinMax(startTime, endTime, ref floatGraf._min, ref floatGraf._max);
                                }
                            }

                            // Scrolls so that downTime sits under the pointer again.
                            _timeStrip.ScrollTimeToX(downTime, downX);
                        }
                    }
                    break;
                // Extends the selection rectangle; downX is -1 when the drag did not start in this
                // mode.
                case MouseAction.Inverting:
                    if (downX != -1)
                    {
                        downX = e.X;
                        _timeStrip.Refresh();
                    }
                    break;
            }
        }

        /// <summary>
        /// Focuses the strip so arrow keys reach _timeStrip_KeyDown. It then makes the strip under
        /// the pointer the focused one, also focusing its tree node, clears leftover drag state and
        /// picks the action for the button.
        /// </summary>
        private void panel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _timeStrip.Focus();
            Graf graf = getChannelAt(e.Y);
            if (graf != null)
            {
                _focused = _grafs.IndexOf(graf);
                _grafs[_focused]._node.Focused = true;
            }
            clearMouseVars();
            switch (e.Button)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    // A left press in the scale band starts a pan drag.
                    if (e.Y < _timeStrip.ScaleHeight)
                    {
                        downX = dragStartX = e.X;
                        action = MouseAction.ScaleMoving;
                        _timeStrip.Cursor = System.Windows.Forms.Cursors.Hand;
                        downTime = _timeStrip.XtoTime(e.X);
                        _downRightTime = _timeStrip.RightSideTime;
                    }
                    else if (e.Clicks == 1)
                    {
                        // Relies on the split cursor that MouseMove sets over a divider. Pointer
                        // capture keeps moves arriving even outside the strip.
                        if (_timeStrip.Cursor == System.Windows.Forms.Cursors.HSplit)
                        {
                            action = MouseAction.horDividing;
                            overDivider = isOverDivider(e.Y);
                            downY = e.Y;
                            _timeStrip.Capture = true;
                        }
                        else if (e.X > 10 && _timeStrip.ScaleFactor < weldeMex.KS.ScaleFactor.Sec)
                        {
                            // Starts a zoom selection, but only more than 10 px from the left edge
                            // and while ScaleFactor is below Sec. The pointer is clipped to the
                            // channel area until MouseUp releases it.
                            action = MouseAction.Inverting;
                            downX = dragStartX = e.X;
                            _timeStrip.Capture = true;
                            System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(_timeStrip.PointToScreen(new System.Drawing.Point(0, _timeStrip.ScaleHeight)), new System.Drawing.Size(_timeStrip.Width, _timeStrip.Height - _timeStrip.ScaleHeight));
                        }
                    }
                    break;
                case System.Windows.Forms.MouseButtons.Right:
                    // The context menu opens only over a strip, below the scale and not over a
                    // divider, so its items can rely on the _focused set just above.
                    if (graf != null && e.Y > _timeStrip.ScaleHeight && _timeStrip.Cursor == System.Windows.Forms.Cursors.Default)
                    {
                        // Converted with the parent's PointToScreen and shifted down by the tool
                        // strip height to place the menu at the pointer.
                        System.Drawing.Point point = Parent.PointToScreen(e.Location);
                        point.Y += toolStrip.Height;
                        propertiesMenu.Show(point);
                    }
                    break;
            }
        }

        /// <summary>
        /// Releases capture and the pointer clip (reset to the primary screen bounds), completes
        /// the drag in progress, and returns to MouseAction.None.
        /// </summary>
        private void panel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _timeStrip.Capture = false;
            System.Drawing.Rectangle wndRect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(0, 0, wndRect.Width, wndRect.Height);
            switch (action)
            {
                case MouseAction.horDividing:
                    downY = overDivider = -1;
                    break;
                case MouseAction.ScaleMoving:
                    // A pan does not add a history step; it overwrites the current entry, then
                    // loads data for the new range and redraws.
                    remember[remember.pos] = new ViewParams(_timeStrip);
                    checkIfLoadNeed();
                    resetBitmaps();
                    dragStartX = downX = -1;
                    _timeStrip.Invalidate();
                    break;
                case MouseAction.Inverting:
                    // Selections of 5 px or less are ignored and the view is unchanged. A wider
                    // one becomes a new history step: the old view is saved and forward history
                    // dropped. The strip is fitted to the selected times, and the fitted view is
                    // stored at the new position.
                    if (System.Math.Abs(downX - dragStartX) > 5)
                    {
                        System.DateTime t1 = _timeStrip.XtoTime(dragStartX);
                        System.DateTime t2 = _timeStrip.XtoTime(e.X);
                        if (t1 != t2)
                        {
                            remember.remember(_timeStrip);
                            backButton.Enabled = true;
                            forwardButton.Enabled = false;

                            fitRange(t1, t2);

                            remember[remember.pos] = new ViewParams(_timeStrip);
                            // This push is what the back button's popMinMax undoes.
                            pushMinMax();
                            resetBitmaps();
                        }
                        dragStartX = downX = -1;
                        _timeStrip.Invalidate();
                    }
                    break;
            }
            action = MouseAction.None;
        }

        /// <summary>
        /// Leaving the strip hides the cursor line and drops any drag state.
        /// </summary>
        private void panel_MouseLeave(object sender, System.EventArgs e)
        {
            clearMouseVars();
            _timeStrip.Invalidate();
        }
        #endregion

        #region Graphs
        /// <summary>
        /// Walks down from getTopY() and returns the first strip whose area, including its divider,
        /// extends below y. Any y above the first strip's bottom, including the scale band, yields
        /// the first strip. Returns null below the last strip, or once the walk passes the strip's
        /// height.
        /// </summary>
        private Graf getChannelAt(int y)
        {
            int totalHeight = getTopY();
            foreach (Graf graf in _grafs)
            {
                totalHeight += graf._height + DIVIDER_HEIGHT;
                if (totalHeight > y) return graf;
                if (totalHeight > _timeStrip.Height) break;
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the strip whose divider contains y, or -1. Only the 5 pixels
        /// strictly below the strip's bottom edge count. Example: with the top at 20 and a first
        /// strip 80 high, y from 101 to 105 hits index 0.
        /// </summary>
        private int isOverDivider(int y)
        {
            int totalHeight = getTopY();
            for (int i = 0; i < _grafs.Count; i++)
            {
                totalHeight += _grafs[i]._height;
                if (totalHeight > Height) break;
                if (y - totalHeight > 0 && y - totalHeight < DIVIDER_HEIGHT)
                {
                    return i;
                }
                totalHeight += DIVIDER_HEIGHT;
                // Stops once y lies above the next strip, since no later divider can contain it.
                if (totalHeight > y) break;
            }
            return -1;
        }

        /// <summary>
        /// Caps the right edge at 60 pixels past the current time and rounds the left edge for the
        /// scale factor, like the end of fitRange.
        /// </summary>
        private void checkRightTime()
        {
            int x = _timeStrip.TimeToX(System.DateTime.Now);
            System.DateTime dt = _timeStrip.XtoTime(x + 60);
            if (_timeStrip.RightSideTime > dt)
            {
                _timeStrip.RightSideTime = dt;
            }
            _timeStrip.LeftSideTime = _timeStrip.RoundDateTime(_timeStrip.LeftSideTime, _timeStrip.ScaleFactor);
        }

        /// <summary>
        /// Resets the pointer and drag position fields to -1 and the action to None.
        /// </summary>
        private void clearMouseVars()
        {
            downY = downX = dragStartX = overDivider = vizirX = vizirY = -1;
            action = MouseAction.None;
        }

        /// <summary>
        /// Y of the first strip's top in strip coordinates: the scale band height less the scroll
        /// offset.
        /// </summary>
        private int getTopY()
        {
            return _timeStrip.ScaleHeight - _scrollBar.Value;
        }
        #endregion

        #region Drawing
        /// <summary>
        /// inkPen draws curves and markers; inkPenLighter is a translucent variant used for lines
        /// under the markers in points mode.
        /// </summary>
        private System.Drawing.Pen inkPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0, 128, 192));
        private System.Drawing.Pen inkPenLighter = new System.Drawing.Pen(System.Drawing.Color.FromArgb(150, 165, 225, 255));
        private System.Drawing.Pen redPen = new System.Drawing.Pen(System.Drawing.Color.Red);
        private System.Drawing.Pen yellowPen = new System.Drawing.Pen(System.Drawing.Color.Yellow);
        private System.Drawing.Pen horzPen = new System.Drawing.Pen(System.Drawing.Color.Gainsboro);
        private System.Drawing.Pen vizirPen = new System.Drawing.Pen(System.Drawing.Color.Gray);
        private System.Drawing.Pen splitterPen = new System.Drawing.Pen(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control));
        /// <summary>
        /// Translucent thin line marking flag changes and the edges of flag rectangles.
        /// </summary>
        private System.Drawing.Pen flagChangedPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(80, 0, 0, 0));
        private System.Drawing.Brush controlBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(200, 214, 251));
        /// <summary>
        /// Flag colours by index. 0 to 2 match FaultRepair, Repair and Fault in getBrush and
        /// getFlagIndex; 3 is non-Good quality; 4 and 5 are Avar and Pred limit breaches; 6 is
        /// normal.
        /// </summary>
        private System.Drawing.Brush[] flagBrushes = new System.Drawing.Brush[] { System.Drawing.Brushes.Black, System.Drawing.Brushes.Blue, System.Drawing.Brushes.Silver, System.Drawing.Brushes.Magenta, System.Drawing.Brushes.Red, System.Drawing.Brushes.Yellow, System.Drawing.Brushes.Lime };

        /// <summary>
        /// Dash patterns for the grid and limit lines. The width of 2 also selects the short marker
        /// arms in drawPoint.
        /// </summary>
        private void initGraphics()
        {
            horzPen.DashPattern = new float[] { 6, 2 };
            redPen.DashPattern = new float[] { 10, 4, 2, 4 };
            yellowPen.DashPattern = new float[] { 8, 2, 2, 2 };

            inkPen.Width = redPen.Width = yellowPen.Width = 2;
        }

        /// <summary>
        /// Rectangle of a strip in strip coordinates, inset 1 px on both sides, placed at getTopY()
        /// plus the heights and dividers of the strips above. A Graf not in the list gets the
        /// position below the last strip.
        /// </summary>
        private System.Drawing.Rectangle getRect(Graf graf)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle();
            rect.X = 1;
            rect.Width = Width - 2;
            rect.Height = graf._height;
            rect.Y = getTopY();
            foreach (Graf graf1 in _grafs)
            {
                if (graf == graf1) return rect;
                rect.Y += graf1._height + DIVIDER_HEIGHT;
            }
            return rect;
        }

        /// <summary>
        /// Gives every FloatGraf the same scale. With the visible-range button on, it uses the
        /// union of their visible min/max; with it off, the union of their whole loaded measures.
        /// The result is set on the last graf, run through calcVScale and copied to the others.
        /// With no FloatGrafs, min stays above max and nothing changes.
        /// </summary>
        private void selectCommonScale()
        {
            // Starts from the float extremes so the first graf's values replace them.
            double min = float.MaxValue, max = float.MinValue;
            FloatGraf grafSample = null;
            foreach (FloatGraf graf in _floatGrafs)
            {
                grafSample = graf;
                if (visibleRangeScaleButton.Checked)
                {
                    if (min > graf._min) min = graf._min;
                    if (max < graf._max) max = graf._max;
                }
                else
                {
                    if (min > graf._measures.min) min = graf._measures.min;
                    if (max < graf._measures.max) max = graf._measures.max;
                }
            }
            // Holds once a graf contributed values, and grafSample is then set.
            if (min <= max)
            {
                grafSample._scale.min = min;
                grafSample._scale.max = max;
                grafSample.calcVScale();
                foreach (FloatGraf graf in _floatGrafs)
                {
                    graf.copyScale(grafSample);
                }
            }
        }

        /// <summary>
        /// Sets one graf's scale from its visible min/max, or from its whole loaded range when the
        /// visible-range button is off. calcVScale runs only when min is strictly below max, so a
        /// flat range leaves the rest of the scale as it was.
        /// </summary>
        private void selectGrafScale(FloatGraf graf)
        {
            if (visibleRangeScaleButton.Checked)
            {
                graf._scale.min = graf._min;
                graf._scale.max = graf._max;
            }
            else
            {
                graf._scale.min = graf._measures.min;
                graf._scale.max = graf._measures.max;
            }
            if (graf._scale.min < graf._scale.max)
            {
                graf.calcVScale();
            }
        }

        /// <summary>
        /// Composite of all strips for the channel area, rebuilt lazily by PostPaint after
        /// resetBitmap.
        /// </summary>
        private System.Drawing.Bitmap _bitmap;

        /// <summary>
        /// Paints the channel area. It rebuilds the composite if it was reset and draws it below
        /// the scale. It then overlays the focus frame and, depending on action, either the cursor
        /// line with value and time labels or the selection shade.
        /// </summary>
        private void panel_PostPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (_isLoading) return;
            if (_bitmap == null)
            {
                _bitmap = new System.Drawing.Bitmap(_timeStrip.Width, _timeStrip.Height - _timeStrip.ScaleHeight);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(_bitmap))
                {
                    DrawChannels(g);
                }
            }
            e.Graphics.DrawImage(_bitmap, 0, _timeStrip.ScaleHeight);
            if (_focused != -1)
            {
                // The red frame is clipped to the channel area so a partly scrolled strip cannot
                // draw over the scale; the clip is widened again afterwards.
                e.Graphics.SetClip(new System.Drawing.Rectangle(0, _timeStrip.ScaleHeight, _timeStrip.Width, _timeStrip.Height - _timeStrip.ScaleHeight));
                using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Red))
                {
                    pen.Width = 2;
                    e.Graphics.DrawRectangle(pen, getRect(_grafs[_focused]));
                }
                e.Graphics.SetClip(new System.Drawing.Rectangle(0, 0, _timeStrip.Width, Height));
            }
            switch (action)
            {
                case MouseAction.None:
                    // The cursor line is drawn only when the pointer is below the scale band.
                    if (vizirX != -1 && vizirY > _timeStrip.ScaleHeight)
                    {
                        e.Graphics.DrawLine(vizirPen, vizirX, _timeStrip.ScaleHeight, vizirX, Height);
                        System.DateTime time = _timeStrip.XtoTime(vizirX);
                        if (allValuesButton.Checked)
                        {
                            drawAllValues(e.Graphics, time, vizirX);
                        }
                        else
                        {
                            // Single-value mode: a horizontal hairline plus the value under the
                            // pointer for a FloatGraf, formatted one digit finer than its axis
                            // labels via betterFormat.
                            e.Graphics.DrawLine(vizirPen, 0, vizirY, _timeStrip.Width, vizirY);
                            FloatGraf graf = getChannelAt(vizirY) as FloatGraf;
                            if (graf != null)
                            {
                                System.Drawing.Rectangle rect = getRect(graf);
                                // getValue inverts the mapping drawGraf uses, given the strip's
                                // full rectangle from getRect.
                                double value = getValue(graf._scale.min, graf._scale.max, vizirY, rect.Height, rect.Bottom);

                                if (value != double.MinValue)
                                {
                                    string valueStr = format(value, betterFormat(graf._scale.format));

                                    drawString(e.Graphics, valueStr, 5, vizirY - 14, System.Drawing.Brushes.Black, System.Drawing.Brushes.Beige);
                                }
                            }
                        }
                        // The date and time box is drawn last, at the top over the scale band.
                        drawTime(e.Graphics, time, vizirX);
                    }
                    break;
                // Shades the selected span across the whole channel area with half-transparent
                // black.
                case MouseAction.Inverting:
                    {
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle();
                        rect.X = System.Math.Min(downX, dragStartX);
                        rect.Width = System.Math.Abs(downX - dragStartX);
                        rect.Y = _timeStrip.ScaleHeight;
                        rect.Height = _timeStrip.Height - _timeStrip.ScaleHeight;

                        using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, System.Drawing.Color.Black)))
                        {
                            e.Graphics.FillRectangle(brush, rect);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Renders the strips into the composite. y starts at minus the scroll offset because the
        /// composite's origin is the top of the channel area. Scales are set first, common or per
        /// FloatGraf. Each strip's bitmap is then re-rendered and drawn at y, followed by its
        /// divider. The loop stops once a strip's bottom passes the control height, without that
        /// strip's divider.
        /// </summary>
        private void DrawChannels(System.Drawing.Graphics graphics)
        {
            graphics.Clear(System.Drawing.Color.Transparent);
            int y = -_scrollBar.Value;
            if (_grafs.Count > 0)
            {
                if (commonScaleButton.Checked)
                {
                    selectCommonScale();
                }
                foreach (Graf graf in _grafs)
                {
                    if (!commonScaleButton.Checked)
                    {
                        FloatGraf floatGraf = graf as FloatGraf;
                        if (floatGraf != null)
                        {
                            selectGrafScale(floatGraf);
                        }
                    }
                    drawChannel(graf, pointsButton.Checked);
                    if (graf._bitmap != null)
                    {
                        graphics.DrawImage(graf._bitmap, 0, y);
                    }
                    y += graf._height;
                    if (y > Height) break;
                    drawHorzDivider(graphics, y);
                    y += DIVIDER_HEIGHT;
                }
            }
        }

        /// <summary>
        /// Replaces the strip's bitmap with a fresh one, as wide as the time strip and as tall as
        /// the strip, and draws the channel into it.
        /// </summary>
        private void drawChannel(Graf graf, bool pointsMode)
        {
            graf.resetBitmap();
            graf._bitmap = new System.Drawing.Bitmap(_timeStrip.Width, graf._height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(graf._bitmap))
            {
                drawGraf(g, graf, pointsMode);
            }
        }

        /// <summary>
        /// Draws one channel in strip-local coordinates. The plot rectangle leaves 8 px at the top
        /// and 16 px at the bottom for the flag strip. Data is drawn per loaded range, with each
        /// range's neighbouring measures. Fault/repair periods, session gaps and finally the name
        /// follow, so the name sits on top. Any exception ends drawing silently, keeping what was
        /// drawn so far.
        /// </summary>
        private void drawGraf(System.Drawing.Graphics graphics, Graf graf, bool pointsMode)
        {
            try
            {
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 8, _timeStrip.Width, graf._height - 24);
                System.DateTime startTime = _timeStrip.LeftSideTime;
                System.DateTime endTime = _timeStrip.RightSideTime;
                ushort tagType = Device.OpcDevice.GetTypeIndex(graf._item.id);
                // state selects the renderer: 0 numeric not yet gridded, 3 numeric gridded, 1
                // string or DateTime, 2 boolean. Grid and limit lines come with the first range
                // that has data; state 3 then skips them for later ranges.
                int state = 0;
                if (graf.isString() || graf.isDateTime())
                {
                    state = 1;
                }
                else if (graf.isBool())
                {
                    state = 2;
                }
                foreach (Measures ms in graf._measures.getRanges(startTime, endTime))
                {
                    Device.Measure[] list = getMeasures(ms, startTime, endTime);
                    if (list.Length > 0)
                    {
                        switch (state)
                        {
                            case 0:
                            case 3:
                                FloatGraf flgraf = graf as FloatGraf;
                                // A loaded min still at float.MaxValue is treated as no numeric
                                // values, and nothing numeric is drawn.
                                if (graf._measures.min != float.MaxValue)
                                {
                                    if (state == 0)
                                    {
                                        drawHorzLinesElement(graphics, rect, flgraf._scale, true);
                                        drawUstavka(graphics, flgraf, rect);
                                        state = 3;
                                    }
                                    drawFloatChannelCurve(graphics, flgraf, tagType, list, rect, pointsMode);
                                    // Axis labels are drawn after the curve so they stay readable
                                    // on top of it.
                                    drawHorzLinesElement(graphics, rect, flgraf._scale, false);
                                }
                                break;
                            case 1:
                                drawStringChannel(graphics, tagType, list, rect);
                                break;
                            case 2:
                                drawBoolChannel(graphics, list, rect, pointsMode);
                                break;
                        }
                        // The flag strip is built from this range's measures alone.
                        drawFlags(graphics, graf, 0, graf._height, tagType, list);
                    }
                }
                drawFaultRepair(graphics, graf, 0, graf._height);
                drawSessions(graphics, 0, graf._height);
                drawChannelName(graphics, graf, 5, 5);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws grid, limit lines, curve and labels in one pass, but only when the scale has real
        /// bounds. drawGraf runs the same steps split across ranges.
        /// </summary>
        private void drawFloatChannel(System.Drawing.Graphics graphics, FloatGraf graf, ushort tagType, Device.Measure[] list, System.Drawing.Rectangle rect, bool pointsMode)
        {
            if (graf._scale.min != float.MaxValue && graf._scale.max != float.MinValue)
            {
                drawHorzLinesElement(graphics, rect, graf._scale, true);
                drawUstavka(graphics, graf, rect);
                drawFloatChannelCurve(graphics, graf, tagType, list, rect, pointsMode);
                drawHorzLinesElement(graphics, rect, graf._scale, false);
            }
        }

        /// <summary>
        /// Returns a range's measures for [begin, end] plus one neighbour on each side, so lines
        /// run to the edges: the last measure at or before begin and the first one after end. When
        /// an edge falls outside the collected days, the neighbour is borrowed from the previous or
        /// next day.
        /// </summary>
        private Device.Measure[] getMeasures(Measures measures, System.DateTime begin, System.DateTime end)
        {
            DayMeasures[] days = measures.getDays(begin, end);
            System.Collections.Generic.List<Device.Measure> lst = new System.Collections.Generic.List<Device.Measure>();
            foreach (DayMeasures day in days)
            {
                lst.AddRange(day);
            }
            // Example: times 1 to 10, begin 4.5, end 7.5. The first time past begin is at index 4,
            // so three entries go, leaving 4 to 10. The last time within end is then at index 3
            // (time 7), and the two entries after index 4 go, leaving 4, 5, 6, 7 and 8. If no time
            // lies past begin, the start is not trimmed.
            for (int i = 0; i < lst.Count; i++)
            {
                if (begin < lst[i].time)
                {
                    // When even the first measure is after begin, the previous day's last measure,
                    // if any, is put in front.
                    if (i == 0)
                    {
                        DayMeasures prevDay = days[0].PrevDay;
                        if (prevDay != null)
                        {
                            Device.Measure m = prevDay.Last;
                            if (m != null)
                            {
                                lst.Insert(0, m);
                            }
                        }
                    }
                    else if (i > 1)
                    {
                        // Keeps index i − 1, the last measure at or before begin.
                        lst.RemoveRange(0, i - 1);
                    }
                    break;
                }
            }
            int last = lst.Count - 1;
            for (int i = last; i >= 0; i--)
            {
                if (end >= lst[i].time)
                {
                    // When the last measure is still within end, the next day's first measure, if
                    // any, is appended.
                    if (i == last)
                    {
                        DayMeasures nextDay = days[days.Length - 1].NextDay;
                        if (nextDay != null)
                        {
                            Device.Measure m = nextDay.First;
                            if (m != null)
                            {
                                lst.Add(m);
                            }
                        }
                    }
                    else if (i < last - 1)
                    {
                        // Keeps index i + 1, the first measure after end, and drops the rest.
                        lst.RemoveRange(i + 2, last - i - 1);
                    }
                    break;
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// One measure becomes a marker; several become a line, drawn lighter and topped with
        /// markers in points mode.
        /// </summary>
        private void drawFloatChannelCurve(System.Drawing.Graphics graphics, FloatGraf graf, ushort tagType, Device.Measure[] list, System.Drawing.Rectangle rect, bool pointsMode)
        {
            double min = graf._scale.min;
            double max = graf._scale.max;

            if (list.Length == 1)
            {
                drawPoints(graphics, tagType, list, inkPen, min, max, rect);
            }
            else if (list.Length > 1)
            {
                System.Drawing.Pen pen = pointsMode ? inkPenLighter : inkPen;

                drawLines(graphics, tagType, list, pen, min, max, rect);

                if (pointsMode)
                {
                    drawPoints(graphics, tagType, list, inkPen, min, max, rect);
                }
            }
        }

        /// <summary>
        /// Draws the Pred limits as yellow lines and the Avar limits as red ones. Integer limits
        /// equal to int.MinValue count as unset and become the double.MinValue that drawUstavkaLine
        /// skips. Float limits are passed through as they are.
        /// </summary>
        private void drawUstavka(System.Drawing.Graphics graphics, FloatGraf graf, System.Drawing.Rectangle rect)
        {
            double min = graf._scale.min;
            double max = graf._scale.max;
            double bottomAvar = double.MinValue, bottomPred = double.MinValue, topPred = double.MinValue, topAvar = double.MinValue;

            FloatItemData floatItemData = graf._item as FloatItemData;
            if (floatItemData != null)
            {
                bottomAvar = floatItemData.bottomAvar;
                bottomPred = floatItemData.bottomPred;
                topPred = floatItemData.topPred;
                topAvar = floatItemData.topAvar;
            }
            else
            {
                IntItemData intItemData = graf._item as IntItemData;
                if (intItemData != null)
                {
                    if (intItemData.bottomAvar != int.MinValue)
                        bottomAvar = intItemData.bottomAvar;
                    if (intItemData.bottomPred != int.MinValue)
                        bottomPred = intItemData.bottomPred;
                    if (intItemData.topPred != int.MinValue)
                        topPred = intItemData.topPred;
                    if (intItemData.topAvar != int.MinValue)
                        topAvar = intItemData.topAvar;
                }
            }
            drawUstavkaLine(graphics, yellowPen, topPred, min, max, rect);
            drawUstavkaLine(graphics, yellowPen, bottomPred, min, max, rect);
            drawUstavkaLine(graphics, redPen, topAvar, min, max, rect);
            drawUstavkaLine(graphics, redPen, bottomAvar, min, max, rect);
        }

        /// <summary>
        /// Draws a full-width line at the limit's height, skipping the double.MinValue marker and
        /// values off the plot rectangle.
        /// </summary>
        private void drawUstavkaLine(System.Drawing.Graphics graphics, System.Drawing.Pen pen, double value, double min, double max, System.Drawing.Rectangle rect)
        {
            if (value != double.MinValue)
            {
                int y = getY(min, max, value, rect.Height, rect.Bottom);
                if (y >= rect.Top && y <= rect.Bottom)
                    graphics.DrawLine(pen, 0, y, _timeStrip.Width, y);
            }
        }

        /// <summary>
        /// Draws grid lines (lines true) or right-aligned labels (lines false) from the scale
        /// minimum upward in steps of scale.delta, each value rounded to the scale's format. The
        /// loop ends above the top of the bitmap, or when a step no longer moves y. A zero delta,
        /// or one finer than the format, therefore stops after one line.
        /// </summary>
        private void drawHorzLinesElement(System.Drawing.Graphics graphics, System.Drawing.Rectangle rect, GrafScale scale, bool lines)
        {
            double h, i;
            h = round(scale.min, scale.format);
            for (i = getY(scale.min, scale.max, h, rect.Height, rect.Bottom); i > 0; )
            {
                if (lines)
                {
                    graphics.DrawLine(horzPen, 0, (int)i, _timeStrip.Width, (int)i);
                }
                else
                {
                    string str = format(h, scale.format);
                    // Labels end 5 px from the right edge, or 20 px when the scrollbar covers that
                    // edge.
                    int xx = _timeStrip.Width - (_scrollBar.Visible ? 20 : 5);
                    drawStringAlignedRight(graphics, str, xx, (int)i - 6, true);
                }
                h += scale.delta;
                h = round(h, scale.format);
                int y = getY(scale.min, scale.max, h, rect.Height, rect.Bottom);
                if (y == i) break;
                i = y;
            }
        }

        /// <summary>
        /// Rounds by formatting and parsing back, both with the current culture, so the result is
        /// the value format displays.
        /// </summary>
        private double round(double value, string formatString)
        {
            string str = format(value, formatString);
            return System.Double.Parse(str);
        }

        /// <summary>
        /// Marks each measure with a small red cross near the bottom and writes its text vertically
        /// above it; null or empty text gets only the cross.
        /// </summary>
        private void drawStringChannel(System.Drawing.Graphics graphics, ushort tagType, Device.Measure[] list, System.Drawing.Rectangle rect)
        {
            foreach (Device.Measure m in list)
            {
                int x = _timeStrip.TimeToX(m.time);
                drawPoint(graphics, x, rect.Bottom - 5, System.Drawing.Pens.Red);
                string str = m.asString(tagType, _nfi);
                if (str != null && str.Length > 0)
                {
                    drawVertText(graphics, str, x, rect.Bottom - 12);
                }
            }
        }

        /// <summary>
        /// Draws a step trace: true sits 20 px below the top, false 15 px above the bottom. First
        /// the x positions where the value flips are collected. Then, from the first measure's
        /// level, a horizontal run goes to each flip, followed by a vertical edge to the new level.
        /// Example: T, T, F, F, T at x 10 to 50 gives flips [10, 30, 50]: high from 10 to 30, down,
        /// low to 50, up. Values are cast to bool, so measures must hold booleans.
        /// </summary>
        private void drawBoolChannel(System.Drawing.Graphics graphics, Device.Measure[] list, System.Drawing.Rectangle rect, bool pointsMode)
        {
            if (list.Length == 1)
            {
                drawPoint(graphics, _timeStrip.TimeToX(list[0].time), (bool)list[0].value ? rect.Top + 20 : rect.Bottom - 15, inkPen);
            }
            else
            {
                System.Collections.Generic.List<int> changes = new System.Collections.Generic.List<int>();
                bool startState;
                bool state = startState = (bool)list[0].value;
                changes.Add(_timeStrip.TimeToX(list[0].time));
                for (int i = 1; i < list.Length; i++)
                {
                    bool nextState = (bool)list[i].value;
                    if (nextState != state)
                    {
                        changes.Add(_timeStrip.TimeToX(list[i].time));
                        state = !state;
                    }
                    if (pointsMode)
                    {
                        drawPoint(graphics, _timeStrip.TimeToX(list[i].time), nextState ? rect.Top + 20 : rect.Bottom - 15, inkPen);
                    }
                }
                int prevX = changes[0];
                state = startState;
                int prevY = state ? rect.Top + 20 : rect.Bottom - 15;
                System.Drawing.Pen pen = pointsMode ? inkPenLighter : inkPen;

                for (int i = 1; i < changes.Count; i++)
                {
                    int x = changes[i];
                    state = !state;
                    int y = state ? rect.Top + 20 : rect.Bottom - 15;
                    graphics.DrawLine(pen, prevX, prevY, x, prevY);
                    graphics.DrawLine(pen, x, prevY, x, y);
                    prevX = x;
                    prevY = y;
                }
            }
        }

        /// <summary>
        /// Writes the node text, plus ", " and the unit when uom is not empty, on a beige box at
        /// the strip's top left.
        /// </summary>
        private void drawChannelName(System.Drawing.Graphics graphics, Graf graf, int x, int y)
        {
            string channelName = graf._node.Text;
            if (graf._item.uom != "")
            {
                channelName += ", " + graf._item.uom;
            }
            drawString(graphics, channelName, x, y, System.Drawing.Brushes.Black, System.Drawing.Brushes.Beige);
        }

        /// <summary>
        /// Draws a polyline with one column per pixel of time. Measures within one pixel's span
        /// after m1 are folded into a vertical min–max bar at m1's x, and the line continues from
        /// the last folded value. Example at 1 s per pixel, with 5 at 0.0 s, 9 at 0.3 s, 2 at 0.6 s
        /// and 4 at 1.5 s: a line to 9, a bar from 2 to 9, then a line from 2 to 4. Drawing stops
        /// once x passes the width.
        /// </summary>
        private void drawLines(System.Drawing.Graphics graphics, ushort tagType, Device.Measure[] list, System.Drawing.Pen pen, double min, double max, System.Drawing.Rectangle rect)
        {
            Device.Measure m0 = list[0];
            System.Drawing.Point p0 = new System.Drawing.Point(-1, -1);
            if (m0 != null)
            {
                p0.X = _timeStrip.TimeToX(m0.time);
                p0.Y = getY(min, max, m0.asFloat(tagType), rect.Height, rect.Bottom);
            }
            // span is the number of ticks covered by one pixel.
            System.DateTime t = _timeStrip.XtoTime(1);
            long span = t.Ticks - _timeStrip.XtoTime(0).Ticks;
            for (int i = 1; i < list.Length; )
            {
                Device.Measure m1 = list[i];
                float f1 = m1.asFloat(tagType);
                Device.Measure ml = null;
                float fl = float.NaN;
                double min2, max2;
                min2 = max2 = f1;
                System.DateTime dt = m1.time.AddTicks(span);
                i++;
                for (; i < list.Length; i++)
                {
                    Device.Measure m = list[i];
                    if (m.time > dt) break;
                    float f = m.asFloat(tagType);
                    if (min2 > f) min2 = f;
                    if (max2 < f) max2 = f;
                    ml = m;
                    fl = f;
                }
                int x = _timeStrip.TimeToX(m1.time);
                int y = getY(min, max, f1, rect.Height, rect.Bottom);

                if (m0 != null)
                {
                    graphics.DrawLine(pen, p0.X, p0.Y, x, y);
                }
                if (ml == null)
                {
                    p0.X = x;
                    p0.Y = y;
                    m0 = m1;
                }
                else
                {
                    int y2 = getY(min, max, min2, rect.Height, rect.Bottom);
                    int y3 = getY(min, max, max2, rect.Height, rect.Bottom);
                    graphics.DrawLine(pen, x, y2, x, y3);
                    m0 = ml;
                    p0.X = x;
                    p0.Y = getY(min, max, fl, rect.Height, rect.Bottom);
                }
                if (x > _timeStrip.Width) break;
            }

        }

        /// <summary>
        /// Draws a cross for every measure whose float value is not NaN.
        /// </summary>
        private void drawPoints(System.Drawing.Graphics graphics, ushort tagType, Device.Measure[] list, System.Drawing.Pen pen, double min, double max, System.Drawing.Rectangle rect)
        {
            for (int i = 0; i < list.Length; i++)
            {
                Device.Measure m = list[i];
                float f = m.asFloat(tagType);
                if (!float.IsNaN(f))
                {
                    int x = _timeStrip.TimeToX(m.time);
                    int y = getY(min, max, f, rect.Height, rect.Bottom);
                    drawPoint(graphics, x, y, pen);
                }
            }
        }

        /// <summary>
        /// One entry of a flag strip: start x, index into flagBrushes, and the measure's time.
        /// </summary>
        private class FlagInfo
        {
            public int x;
            public int color;
            public System.DateTime time;
        }

        /// <summary>
        /// Picks a measure's flag colour index. A fault/repair state on the item wins for every
        /// measure (0 to 2). Otherwise non-Good quality gives 3, a value outside the Avar limits 4,
        /// outside the Pred limits 5, and 6 means normal. Integer limits at int.MinValue are
        /// ignored. Float and DateTime limits are compared as they are, with Avar checked before
        /// Pred.
        /// </summary>
        private int getFlagIndex(Device.Measure m, Graf graf, ushort tagType)
        {
            switch (graf._item.faultRepair)
            {
                case FaultRepairState.FaultRepair: return 0;
                case FaultRepairState.Repair: return 1;
                case FaultRepairState.Fault: return 2;
                default:
                    {
                        if (m.quality != weldeMex.KS.TWAODataQuality.Good) return 3;

                        IntItemData intData = graf._item as IntItemData;
                        if (intData != null)
                        {
                            long value = m.asInt(tagType);
                            if ((intData.bottomAvar != int.MinValue && value < intData.bottomAvar) || (intData.topAvar != int.MinValue && value > intData.topAvar)) return 4;
                            if ((intData.bottomPred != int.MinValue && value < intData.bottomPred) || (intData.topPred != int.MinValue && value > intData.topPred)) return 5;
                        }

                        FloatItemData floatData = graf._item as FloatItemData;
                        if (floatData != null)
                        {
                            float value = m.asFloat(tagType);
                            if (value < floatData.bottomAvar || value > floatData.topAvar) return 4;
                            if (value < floatData.bottomPred || value > floatData.topPred) return 5;
                        }

                        DateTimeItemData dtData = graf._item as DateTimeItemData;
                        if (dtData != null)
                        {
                            // Requires the measure's value to be a DateTime.
                            System.DateTime value = (System.DateTime)m.value;
                            if (value < dtData.bottomAvar || value > dtData.topAvar) return 4;
                            if (value < dtData.bottomPred || value > dtData.topPred) return 5;
                        }
                        return 6;
                    }
            }
        }

        private void rememberFlag(System.Collections.Generic.List<FlagInfo> list, Device.Measure m, ushort tagType, Graf graf)
        {
            list.Add(new FlagInfo()
            {
                x = _timeStrip.TimeToX(m.time),
                color = getFlagIndex(m, graf, tagType),
                time = m.time
            });
        }

        /// <summary>
        /// Draws the 5 px flag strip 7 px above the strip's bottom. Entries are recorded for the
        /// first measure, for each measure whose colour differs from the last recorded one, and for
        /// the last measure. A one-measure list draws nothing.
        /// </summary>
        private void drawFlags(System.Drawing.Graphics graphics, Graf graf, int top, int bottom, ushort tagType, Device.Measure[] list)
        {
            if (list.Length == 1) return;
            System.Collections.Generic.List<FlagInfo> fl = new System.Collections.Generic.List<FlagInfo>();
            Device.Measure item = list[0];
            rememberFlag(fl, item, tagType, graf);
            int s = fl[0].color;
            for (int i = 1; i < list.Length; i++)
            {
                item = list[i];
                if (i == list.Length - 1)
                {
                    rememberFlag(fl, item, tagType, graf);
                    break;
                }
                int next = getFlagIndex(item, graf, tagType);
                if (s != next)
                {
                    rememberFlag(fl, item, tagType, graf);
                    s = next;
                }
            }
            // Each point before the last fills the strip up to the next point's x.
            int last = fl.Count - 1;
            // Change points inside the view also get a thin vertical line across the strip, unless
            // they fall in a fault/repair period.
            for (int a = 0; a < last; a++)
            {
                FlagInfo f = fl[a];
                System.Drawing.Brush brush = flagBrushes[f.color];
                graphics.FillRectangle(brush, f.x, bottom - 7, fl[a + 1].x - f.x, 5);
                if (f.x > 0 && f.x < _timeStrip.Width && !graf.isAtFaultRepairPeriod(f.time))
                {
                    graphics.DrawLine(flagChangedPen, f.x, bottom - 3, f.x, top + 2);
                }
            }
            // The last recorded point gets a change line under the same conditions, but no fill of
            // its own.
            int x = fl[last].x;
            if (x > 0 && x < _timeStrip.Width && !graf.isAtFaultRepairPeriod(fl[last].time))
            {
                graphics.DrawLine(flagChangedPen, x, bottom - 3, x, top + 2);
            }
        }

        /// <summary>
        /// Draws the divider rows downward from y. Rows 0, 2, 3 and 5 are in the control colour,
        /// row 1 is white and row 4 is left clear. Row 6, the next strip's first row, is silver.
        /// </summary>
        private void drawHorzDivider(System.Drawing.Graphics graphics, float y)
        {
            graphics.DrawLine(splitterPen, 0, y, Width, y++);
            graphics.DrawLine(System.Drawing.Pens.White, 0, y, Width, y++);
            graphics.DrawLine(splitterPen, 0, y, Width, y++);
            graphics.DrawLine(splitterPen, 0, y, Width, y++);
            y++;
            graphics.DrawLine(splitterPen, 0, y, Width, y++);
            graphics.DrawLine(System.Drawing.Pens.Silver, 0, y, Width, y);
        }

        /// <summary>
        /// Draws a 60 × 24 box centred on x near the top, with the date above the time. Ten
        /// milliseconds are added first, so 12:00:59.995 shows as 12:01:00.
        /// </summary>
        private void drawTime(System.Drawing.Graphics graphics, System.DateTime time, int x)
        {
            int top = 4;
            graphics.FillRectangle(System.Drawing.Brushes.Beige, x - 31, 1 + top, 60, 24);
            graphics.DrawRectangle(System.Drawing.Pens.Black, x - 31, top, 60, 24);
            string str;
            str = time.AddMilliseconds(10).ToShortDateString();
            graphics.DrawString(str, Font, System.Drawing.Brushes.Black, x - graphics.MeasureString(str, Font).Width / 2, top);
            str = time.AddMilliseconds(10).ToLongTimeString();
            graphics.DrawString(str, Font, System.Drawing.Brushes.Black, x - graphics.MeasureString(str, Font).Width / 2, 12 + top);
        }

        /// <summary>
        /// Draws value labels beside the cursor line into a 100 px wide overlay placed 4 px right
        /// of x, for FloatGrafs with visible data down to the overlay's bottom. For each strip, the
        /// min and max over one pixel of time from the cursor are read. A narrow spread (under 5%
        /// of the visible range, or equal text) shows the midpoint in a 12 px box; otherwise max
        /// sits above min in a 24 px box.
        /// </summary>
        private void drawAllValues(System.Drawing.Graphics graphics, System.DateTime time, int x)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(100, _timeStrip.Height - _timeStrip.ScaleHeight))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.FillRectangle(System.Drawing.Brushes.Transparent, 0, 0, bitmap.Width, bitmap.Height);
                // top follows the strips in overlay coordinates, starting at minus the scroll
                // offset as in DrawChannels.
                int top = -_scrollBar.Value;
                System.DateTime end = _timeStrip.XtoTime(x + 1);
                foreach (Graf graf in _grafs)
                {
                    if (top > bitmap.Height) break;
                    FloatGraf floatGraf = graf as FloatGraf;
                    if (floatGraf != null && floatGraf._min != float.MaxValue)
                    {
                        float mn = 0, mx = 0;
                        floatGraf.getMinMax(time, end, ref mn, ref mx);
                        // A float.MaxValue in mn is taken as no measures in that pixel, and no
                        // label is drawn.
                        if (mn != float.MaxValue)
                        {
                            string formatString = betterFormat(floatGraf._scale.format);
                            floatGraf.getMinMax(time, end, ref mn, ref mx);
                            string valMin = format(mn, formatString);
                            string valMax = format(mx, formatString);
                            float val = (mx + mn) / 2;
                            string valPoint = format(val, formatString);
                            double div = floatGraf._max - floatGraf._min;
                            bool small = (mx - mn) / div < 0.05;
                            if (!small)
                                small = valMin == valMax;
                            int height = small ? 12 : 24;
                            // Centres the box on the value's y, using a plot area of height − 16
                            // that ends 8 px above the strip's bottom. The box is then clamped
                            // between the strip's top and bottom edges.
                            int y = getY(floatGraf._scale.min, floatGraf._scale.max, val, floatGraf._height - 16, top + floatGraf._height - 8) - height / 2;
                            if (y < top - 1)
                                y = top - 1;
                            if (y + height > top + floatGraf._height - 1)
                                y = top + floatGraf._height - height - 1;
                            float w = 0;
                            if (small)
                            {
                                System.Drawing.SizeF size = g.MeasureString(valPoint, Font);
                                w = size.Width;
                            }
                            else
                            {
                                System.Drawing.SizeF size = g.MeasureString(valMin, Font);
                                w = size.Width;
                                float w1 = g.MeasureString(valMax, Font).Width;
                                if (w < w1) w = w1;
                            }

                            // Box width fits the longest text, which is right-aligned against the
                            // box's right edge.
                            System.Drawing.Rectangle rect1 = new System.Drawing.Rectangle(0, y, (int)w, height);
                            g.FillRectangle(System.Drawing.Brushes.Beige, rect1);
                            g.DrawRectangle(System.Drawing.Pens.Gray, rect1);
                            if (small)
                            {
                                drawStringAlignedRight(g, valPoint, rect1.Right + 1, y, false);
                            }
                            else
                            {
                                drawStringAlignedRight(g, valMax, rect1.Right + 1, y, false);
                                drawStringAlignedRight(g, valMin, rect1.Right + 1, y + 11, false);
                            }
                        }
                    }
                    top += graf._height + DIVIDER_HEIGHT;
                }
                graphics.DrawImage(bitmap, x + 4, _timeStrip.ScaleHeight);
            }
        }

        /// <summary>
        /// Cross marker: arms of 3 px for 2-px pens and 6 px otherwise, so inkPen gives small
        /// crosses and the 1-px red pen large ones.
        /// </summary>
        private void drawPoint(System.Drawing.Graphics graphics, int x, int y, System.Drawing.Pen pen)
        {
            int arm = pen.Width == 2 ? 3 : 6;
            graphics.DrawLine(pen, x - arm, y, x + arm, y);
            graphics.DrawLine(pen, x, y - arm, x, y + arm);
        }

        /// <summary>
        /// Text on a background rectangle sized to the measured string.
        /// </summary>
        private void drawString(System.Drawing.Graphics graphics, string str, int x, int y, System.Drawing.Brush frgBrush, System.Drawing.Brush bkgBrush)
        {
            System.Drawing.SizeF size = graphics.MeasureString(str, Font);
            graphics.FillRectangle(bkgBrush, x, y, size.Width, size.Height);
            graphics.DrawString(str, Font, frgBrush, x, y);
        }

        /// <summary>
        /// Right-aligns text so it ends at x, optionally on a 13 px tall white background.
        /// </summary>
        private void drawStringAlignedRight(System.Drawing.Graphics graphics, string s, float x, int y, bool fill)
        {
            float w = graphics.MeasureString(s, Font).Width;
            x -= w;
            if (fill)
            {
                graphics.FillRectangle(System.Drawing.Brushes.White, x, y, w, 13);
            }
            graphics.DrawString(s, Font, System.Drawing.Brushes.Black, x, y);
        }

        /// <summary>
        /// Renders the text into its own bitmap and rotates it 270° so it reads bottom to top. It
        /// is drawn centred on x, with its lower end at y.
        /// </summary>
        private void drawVertText(System.Drawing.Graphics graphics, string s, int x, int y)
        {
            System.Drawing.SizeF size = graphics.MeasureString(s, Font);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap((int)size.Width, (int)size.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                drawString(g, s, 0, 0, System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
            }
            bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
            graphics.DrawImage(bitmap, x - size.Height / 2, y - size.Width, bitmap.Width, bitmap.Height);
            bitmap.Dispose();
        }

        /// <summary>
        /// Marks gaps between the active unit's sessions in brown, treating the list as ordered by
        /// time. Sessions starting before the view only record their end. For each later session,
        /// the gap from the previous end to its start is filled. The walk stops after the first
        /// session ending past the view. A first gap starts at DateTime.MinValue, which
        /// drawFlagRect clamps to the left edge.
        /// </summary>
        private void drawSessions(System.Drawing.Graphics graphics, int top, int bottom)
        {
            System.DateTime start = _timeStrip.LeftSideTime, end = _timeStrip.RightSideTime;
            System.DateTime lastTime = System.DateTime.MinValue;
            for (int i = 0; i < _mainForm.ActiveUnit._sessions.Count; i++)
            {
                Range session = _mainForm.ActiveUnit._sessions[i];
                if (session.min < start)
                {
                    lastTime = session.max;
                    continue;
                }
                if (session.min != lastTime)
                {
                    drawFlagRect(graphics, lastTime, session.min, top, bottom, System.Drawing.Brushes.Brown);
                }
                if (session.max > end) break;
                lastTime = session.max;
            }
        }

        /// <summary>
        /// Shades fault and repair periods from the item's history. Entry i lasts until entry i +
        /// 1's time, and the last entry is open-ended. Entries ending before the view are skipped,
        /// and the walk stops at the first one starting after it. States that getBrush maps to
        /// white are not drawn.
        /// </summary>
        private void drawFaultRepair(System.Drawing.Graphics graphics, Graf graf, int top, int bottom)
        {
            ItemHistory history = graf._item.faultRepairHistory;
            if (history != null)
            {
                System.DateTime start = _timeStrip.LeftSideTime, end = _timeStrip.RightSideTime;
                for (int i = 0; i < history.Count; i++)
                {
                    System.DateTime max = i + 1 < history.Count ? history[i + 1].time : System.DateTime.MaxValue;
                    if (max < start) continue;
                    if (history[i].time > end) break;
                    System.Drawing.Brush brush = getBrush(history[i].state);
                    if (brush != System.Drawing.Brushes.White)
                    {
                        Range range = new Range(history[i].time, max);
                        System.Drawing.RectangleF rf = getRangeRect(range);
                        rf.Y = top;
                        rf.Height = bottom - top;

                        drawFlagRect(graphics, range.min, range.max, top, bottom, brush);
                    }
                }
            }
        }

        /// <summary>
        /// Colour for a fault/repair state, matching getFlagIndex indices 0 to 2; White stands for
        /// no period to draw.
        /// </summary>
        private System.Drawing.Brush getBrush(FaultRepairState state)
        {
            switch (state)
            {
                case FaultRepairState.FaultRepair:
                    return flagBrushes[0];
                case FaultRepairState.Repair:
                    return flagBrushes[1];
                case FaultRepairState.Fault:
                    return flagBrushes[2];
            }
            return System.Drawing.Brushes.White;
        }

        /// <summary>
        /// Fills the flag strip between two times and draws boundary lines at both ends. A begin
        /// before the view starts at x 0. An end of DateTime.MaxValue, or one past the view, stops
        /// at the right edge.
        /// </summary>
        private void drawFlagRect(System.Drawing.Graphics graphics, System.DateTime begin, System.DateTime end, int top, int bottom, System.Drawing.Brush brush)
        {
            int beginX = begin < _timeStrip.LeftSideTime ? 0 : _timeStrip.TimeToX(begin);
            int endX = _timeStrip.Width;
            if (end != System.DateTime.MaxValue)
            {
                endX = _timeStrip.TimeToX(end);
                if (endX > _timeStrip.Width)
                    endX = _timeStrip.Width;
            }
            graphics.FillRectangle(brush, beginX + 1, bottom - 7, endX - beginX - 1, 5);
            graphics.DrawLine(flagChangedPen, beginX, bottom - 3, beginX, top + 2);
            graphics.DrawLine(flagChangedPen, endX, bottom - 3, endX, top + 2);
        }

        /// <summary>
        /// Same x clamping as drawFlagRect, returned as a zero-height rectangle starting 1 px in.
        /// </summary>
        private System.Drawing.RectangleF getRangeRect(Range range)
        {
            int beginX = range.min < _timeStrip.LeftSideTime ? 0 : _timeStrip.TimeToX(range.min);
            int endX = _timeStrip.Width;
            if (range.max != System.DateTime.MaxValue)
            {
                endX = _timeStrip.TimeToX(range.max);
                if (endX > _timeStrip.Width) endX = _timeStrip.Width;
            }
            return new System.Drawing.RectangleF(beginX + 1, 0, endX - beginX - 1, 0);
        }

        /// <summary>
        /// Maps a value to a pixel y in a plot area ending at bottom, with 5 px margins above and
        /// below; larger values sit higher. A scale narrower than 1e-10 puts every value in the
        /// middle. Example: min 0, max 100, value 50, height 76, bottom 92 gives 92 − 5 − 66 × 0.5
        /// = 54.
        /// </summary>
        private int getY(double min, double max, double value, int height, int bottom)
        {
            if (System.Math.Abs(max - min) < 0.0000000001)
            {
                return bottom - 5 - height / 2;
            }
            return (int)(bottom - 5 - ((height - 10) * (value - min) / (max - min)));
        }

        /// <summary>
        /// Inverse of getY for drawGraf's plot rectangle, given the strip's full height h and
        /// bottom. That rectangle ends 16 px above the strip's bottom and getY adds 5, hence 21; h
        /// − 24 − 10 leaves the usable h − 34. Example: h 100, min 0, max 66, y 54 px above the
        /// bottom gives (54 − 21) × 66 / 66 = 33.
        /// </summary>
        private double getValue(double min, double max, int y, int height, int bottom)
        {
            return min + (bottom - y - 21) * (max - min) / (height - 34);
        }

        /// <summary>
        /// Formats a value by scale format. "" gives a whole number, and ".0" to ".00000" give one
        /// to five decimals. "0" to "000000" round to a multiple of 10 up to 1,000,000. Example:
        /// 1234 with "00" gives 12.34, then "12", then 1200. Other strings fall back to ToString(),
        /// and the current culture is used throughout.
        /// </summary>
        private string format(double value, string formatString)
        {
            switch (formatString)
            {
                case "": return value.ToString("F0");
                case ".00000": return value.ToString("F5");
                case ".0000": return value.ToString("F4");
                case ".000": return value.ToString("F3");
                case ".00": return value.ToString("F2");
                case ".0": return value.ToString("F1");
                case "0":
                    {
                        double val = value / 10;
                        double val1 = System.Double.Parse(val.ToString("F0"));
                        double val2 = val1 * 10;
                        return val2.ToString();
                    }
                case "00":
                    {
                        double val = value / 100;
                        double val1 = System.Double.Parse(val.ToString("F0"));
                        double val2 = val1 * 100;
                        return val2.ToString();
                    }
                case "000":
                    {
                        double val = value / 1000;
                        double val1 = System.Double.Parse(val.ToString("F0"));
                        double val2 = val1 * 1000;
                        return val2.ToString();
                    }
                case "0000":
                    {
                        double val = value / 10000;
                        double val1 = System.Double.Parse(val.ToString("F0"));
                        double val2 = val1 * 10000;
                        return val2.ToString();
                    }
                case "00000":
                    {
                        double val = value / 100000;
                        double val1 = System.Double.Parse(val.ToString("F0"));
                        double val2 = val1 * 100000;
                        return val2.ToString();
                    }
                case "000000":
                    {
                        double val = value / 1000000;
                        double val1 = System.Double.Parse(val.ToString("F0"));
                        double val2 = val1 * 1000000;
                        return val2.ToString();
                    }
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Returns the format one step finer: ".00" becomes ".000", "00" becomes "0", "0" becomes
        /// "", and "" becomes ".0". Unknown formats are returned unchanged.
        /// </summary>
        private string betterFormat(string formatString)
        {
            switch (formatString)
            {
                case "": return ".0";
                case ".00000": return ".000000";
                case ".0000": return ".00000";
                case ".000": return ".0000";
                case ".00": return ".000";
                case ".0": return ".00";
                case "0": return "";
                case "00": return "0";
                case "000": return "00";
                case "0000": return "000";
                case "00000": return "0000";
                case "000000": return "00000";
                default: return formatString;
            }
        }
        #endregion

        #region Bitmaps
        /// <summary>
        /// Drops every per-strip bitmap and the composite, so the next paint redraws from the data.
        /// Call it after a change of data, scale options, layout, scroll or time range.
        /// </summary>
        internal void resetBitmaps()
        {
            foreach (Graf graf in _grafs)
            {
                graf.resetBitmap();
            }
            resetBitmap();
        }
        /// <summary>
        /// Drops only the composite, which is enough because DrawChannels re-renders each strip
        /// while rebuilding it.
        /// </summary>
        private void resetBitmap()
        {
            if (_bitmap != null)
            {
                _bitmap.Dispose();
            }
            _bitmap = null;
        }
        #endregion

        #region Min/max history
        /// <summary>
        /// Pushes the visible range's min/max onto each FloatGraf's stack; called when a zoom, an
        /// interval change or a forward step makes a new view current.
        /// </summary>
        private void pushMinMax()
        {
            foreach (Graf graf in _grafs)
            {
                if (graf is FloatGraf)
                {
                    ((FloatGraf)graf).pushMinMax(_timeStrip.LeftSideTime, _timeStrip.RightSideTime);
                }
            }
        }

        /// <summary>
        /// Pops each FloatGraf's stack, undoing the matching pushMinMax when stepping back.
        /// </summary>
        private void popMinMax()
        {
            foreach (Graf graf in _grafs)
            {
                if (graf is FloatGraf)
                {
                    ((FloatGraf)graf).popMinMax();
                }
            }
        }
        #endregion

        #region Local ToolStrip events handling
        /// <summary>
        /// Restores the previous view. The current view is saved at the old position, then left
        /// time, step and scale factor are applied. A full refit runs if the right edge does not
        /// come out the same, as after a resize. Back is disabled at the first entry, the min/max
        /// stacks are popped, data for the range is loaded if needed, and the strip is redrawn
        /// after EndUpdate.
        /// </summary>
        private void backButton_Click(object sender, System.EventArgs e)
        {
            _timeStrip.BeginUpdate();
            ViewParams viewParams = remember.backward(_timeStrip);
            _timeStrip.LeftSideTime = viewParams.leftTime;
            _timeStrip.Step = viewParams.step;
            _timeStrip.ScaleFactor = viewParams.scaleFactor;
            if (_timeStrip.RightSideTime != viewParams.rightTime)
            {
                fitRange(viewParams.leftTime, viewParams.rightTime);
            }
            backButton.Enabled = remember.pos > 0;
            forwardButton.Enabled = true;
            popMinMax();
            checkIfLoadNeed();
            resetBitmaps();
            _timeStrip.EndUpdate();
            _timeStrip.Invalidate();
        }

        /// <summary>
        /// Mirror of backButton_Click one entry forward. Forward is disabled at the last entry, and
        /// min/max is pushed rather than popped.
        /// </summary>
        private void forwardButton_Click(object sender, System.EventArgs e)
        {
            _timeStrip.BeginUpdate();
            ViewParams viewParams = remember.forward(_timeStrip);
            _timeStrip.LeftSideTime = viewParams.leftTime;
            _timeStrip.Step = viewParams.step;
            _timeStrip.ScaleFactor = viewParams.scaleFactor;
            if (_timeStrip.RightSideTime != viewParams.rightTime)
            {
                fitRange(viewParams.leftTime, viewParams.rightTime);
            }
            backButton.Enabled = true;
            forwardButton.Enabled = remember.pos < remember.Count - 1;
            pushMinMax();
            resetBitmaps();
            _timeStrip.EndUpdate();
            _timeStrip.Invalidate();
        }

        /// <summary>
        /// Opens the range dialog near the toolbar with both picker pairs preset to the current
        /// view. On OK the view is fitted to the third and fourth pickers. With channels present
        /// this makes a new history step, loads data and pushes min/max; with none, it only
        /// replaces the current history entry.
        /// </summary>
        private void intervalButton_Click(object sender, System.EventArgs e)
        {
            RangeDialog dlg = new RangeDialog();
            dlg.Location = PointToScreen(new System.Drawing.Point(40, 32));
            dlg.dateTimePicker1.Value = dlg.dateTimePicker3.Value = _timeStrip.LeftSideTime;
            dlg.dateTimePicker2.Value = dlg.dateTimePicker4.Value = _timeStrip.RightSideTime;
            System.DateTime min = System.DateTime.Now.AddMonths(-3), max = System.DateTime.Now.AddHours(1);
            if (min > _timeStrip.LeftSideTime) min = _timeStrip.LeftSideTime;
            if (max < _timeStrip.RightSideTime) max = _timeStrip.RightSideTime;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (_grafs.Count > 0)
                {
                    remember.remember(_timeStrip);
                    backButton.Enabled = true;
                    forwardButton.Enabled = false;
                }
                fitRange(dlg.dateTimePicker3.Value, dlg.dateTimePicker4.Value);
                // Stores the fitted view, which can differ from the requested times, as the
                // current history entry.
                remember[remember.pos] = new ViewParams(_timeStrip);
                if (_grafs.Count > 0)
                {
                    checkIfLoadNeed();
                    pushMinMax();
                    resetBitmaps();
                }
                _timeStrip.Invalidate();
            }
        }

        /// <summary>
        /// Shared by the four view toggles whose Checked state the drawing code reads. Dropping the
        /// caches makes the next paint use the new setting.
        /// </summary>
        private void pointsButton_Click(object sender, System.EventArgs e)
        {
            resetBitmaps();
            _timeStrip.Invalidate();
        }

        private void clearButton_Click(object sender, System.EventArgs e)
        {
            clear();
        }

        private void deleteTabButton_Click(object sender, System.EventArgs e)
        {
            _mainForm.removeTab(this);
        }

        private void legengButton_Click(object sender, System.EventArgs e)
        {
            using (LegendForm dlg = new LegendForm())
            {
                dlg.Location = PointToScreen(new System.Drawing.Point(400, 32));
                dlg.ShowDialog();
            }
        }
        #endregion

        #region popup menus handling
        /// <summary>
        /// Uses _focused, which MouseDown set to the strip under the pointer before opening the
        /// menu.
        /// </summary>
        private void channelPropertiesItem_Click(object sender, System.EventArgs e)
        {
            new PropertiesForm(_grafs[_focused]._node).ShowDialog();
        }

        private void listItem_Click(object sender, System.EventArgs e)
        {
            showValuesList(_grafs[_focused]);
        }

        /// <summary>
        /// Opens a non-modal window listing the given strip's measures inside the visible range,
        /// one line each: time with milliseconds, quality, and value text in the fixed number
        /// format. The title shows the node text and the count. Nothing happens while _focused is
        /// -1.
        /// </summary>
        internal void showValuesList(Graf item)
        {
            if (_focused != -1)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                System.DateTime start = _timeStrip.LeftSideTime, end = _timeStrip.RightSideTime;
                ushort tagType = Device.OpcDevice.GetTypeIndex(item._item.id);
                foreach (Measures range in item._measures.getRanges(start, end))
                {
                    foreach (DayMeasures day in range.getDays(start, end))
                    {
                        foreach (Device.Measure m in day)
                        {
                            if (m.time >= start && m.time <= end)
                            {
                                list.Add(m.time.ToString() + '.' + m.time.Millisecond.ToString("D3") + '\t' + m.quality.ToString() + '\t' + m.asString(tagType, _nfi));
                            }
                        }
                    }
                }
                ValuesForm form = new ValuesForm();
                form.label1.Text = string.Format("{0} ({1})", item._node.Text, list.Count);
                form.textBox1.Lines = list.ToArray();
                form.Show();
            }
        }
        #endregion

        #region View history
        /// <summary>
        /// View history: a list of ViewParams with pos as the current entry. The constructor stores
        /// the starting view, and clear keeps that entry. Callers save the live view into the
        /// current slot before moving.
        /// </summary>
        internal class Remember : System.Collections.Generic.List<ViewParams>
        {
            public int pos;

            public Remember(weldeMex.KS.ksTimeStrip ts)
            {
                Add(new ViewParams(ts));
            }

            /// <summary>
            /// Starts a new step. It saves the live view at pos, advances, drops the forward
            /// entries and appends a copy of the live view as a placeholder, which the caller
            /// overwrites after changing the view. Example: [A, B, C] with pos 1 becomes [A, live,
            /// live] with pos 2.
            /// </summary>
            public void remember(weldeMex.KS.ksTimeStrip ts)
            {
                this[pos++] = new ViewParams(ts);
                int count = Count - pos;
                if (count > 0)
                {
                    RemoveRange(pos, count);
                }
                Add(new ViewParams(ts));
            }

            /// <summary>
            /// Saves the live view at pos, steps back and returns the earlier entry. The back
            /// button is disabled at pos 0, which keeps pos from going negative.
            /// </summary>
            public ViewParams backward(weldeMex.KS.ksTimeStrip ts)
            {
                this[pos--] = new ViewParams(ts);
                return this[pos];
            }

            /// <summary>
            /// Saves the live view at pos, steps forward and returns the next entry; forwardButton
            /// is disabled once pos reaches the last entry.
            /// </summary>
            public ViewParams forward(weldeMex.KS.ksTimeStrip ts)
            {
                this[pos++] = new ViewParams(ts);
                return this[pos];
            }

            public ViewParams current()
            {
                return this[pos];
            }

            /// <summary>
            /// Keeps the first entry and returns to it.
            /// </summary>
            public void clear()
            {
                RemoveRange(1, Count - 1);
                pos = 0;
            }
        }

        /// <summary>
        /// Snapshot of the strip's view. leftTime, step and scaleFactor restore it; rightTime is
        /// compared afterwards to detect that a refit is needed.
        /// </summary>
        internal class ViewParams
        {
            public System.DateTime leftTime;
            public System.DateTime rightTime;
            public int step;
            public weldeMex.KS.ScaleFactor scaleFactor;

            internal ViewParams(weldeMex.KS.ksTimeStrip ts)
            {
                leftTime = ts.LeftSideTime;
                rightTime = ts.RightSideTime;
                step = ts.Step;
                scaleFactor = ts.ScaleFactor;
            }
        }

        /// <summary>
        /// Drag modes: none, divider resize, scale pan, and selection for zoom.
        /// </summary>
        private enum MouseAction
        {
            None = 0,
            horDividing = 1,
            ScaleMoving = 2,
            Inverting = 3,
        }
        #endregion
    }
}
