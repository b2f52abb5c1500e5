/*
 * Draws a horizontal time ruler control: a gradient scale of tick marks and date/time labels,
 * optional rows from a ksTree beneath it, dashed grid lines, and draggable slider markers tied to
 * times. Pixel x maps linearly to time as leftTime plus x times resolution() ticks, where one
 * scale unit of the current ScaleFactor spans step pixels; _xtoTime and _timeToX are the two
 * directions of that mapping, and nearly every other method goes through them. Setters, scrolling,
 * zooming and slider moves wrap their changes in BeginUpdate/EndUpdate, and the control repaints
 * only when that nesting count returns to zero. The scroll bar moves leftTime one scale unit per
 * position, zoomIn/zoomOut walk step and ScaleFactor through paired tables, and the mouse handlers
 * hit-test sliders, drag them with a reversible line and reinsert them in time order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;

namespace weldeMex.KS {
  /// <summary>
  /// The control's state is leftTime (time at pixel 0), scaleFactor and step (pixels per scale
  /// unit). Everything drawn or hit-tested is derived from these three values, so any change to
  /// them must go through a setter or a BeginUpdate/EndUpdate pair to be repainted.
  /// </summary>
  public class ksTimeStrip : UserControl {
    private System.ComponentModel.IContainer components;
    public HScrollBar hScroll;

    #region Properties
    
    #region Settings

    #region Configuration of the visualization 

    /// <summary>
    /// Time shown at pixel 0. Setting it through LeftSideTime checks that the right edge still fits
    /// in the DateTime range.
    /// </summary>
    private DateTime leftTime = DateTime.Now;
    public DateTime LeftSideTime {
      get { return leftTime; }
      set { setLeftTime(value); }
    }

    /// <summary>
    /// The time at the last visible pixel is computed, not stored. Setting it moves leftTime so
    /// that the given time falls at x = Width - 1.
    /// </summary>
    public DateTime RightSideTime {
      get { return _xtoTime(Width - 1); }
      set {
        // If the subtraction in scrollTimeToX leaves the DateTime range, leftTime is forced to its
        // minimum instead. That assignment bypasses BeginUpdate/EndUpdate, so no repaint is
        // triggered from this branch.
        try { scrollTimeToX(value, Width - 1); }
        catch { leftTime = DateTime.MinValue; }
      }
    }

    /// <summary>
    /// Current calendar or clock unit of one scale tick. It also selects the rounding, the
    /// increment, the tick heights and the label rules used throughout.
    /// </summary>
    private ScaleFactor scaleFactor = KS.ScaleFactor.Min15;
    public ScaleFactor ScaleFactor {
      get { return scaleFactor; }
      set { setScaleFactor(value); }
    }

    private bool showSliders = true;
    public bool ShowSliders {
      get { return showSliders; }
      set {
        if (showSliders != value) {
          BeginUpdate();
          showSliders = value;
          EndUpdate();
        }
      }
    }

    private bool showGrid = true;
    public bool ShowGrid {
      get { return showGrid; }
      set {
        if (showGrid != value) {
          BeginUpdate();
          showGrid = value;
          EndUpdate();
        }
      }
    }

    /// <summary>
    /// Width in pixels of one scale unit. resolution() divides the unit's span by it, so a larger
    /// step means finer time per pixel; zoomIn and zoomOut change it.
    /// </summary>
    private int step = 4;
    public int Step {
      get { return step; }
      set { setStep(value); }
    }

    /// <summary>
    ///  Set/Get HScrollBar visible
    /// </summary>
    public bool ShowScrollBar {
      get {
        return hScroll.Visible;
      }
      set {
        if (hScroll.Visible != value) { 
          BeginUpdate();
          hScroll.Visible = value;
          EndUpdate();
        }
      }
    }

    /// <summary>
    /// Height in pixels of the ruler band at the top. Node rows, slider markers and mouse hit zones
    /// are all positioned relative to it, and a value of 0 or less skips drawing the scale.
    /// </summary>
    private int scaleHeight = 36;
    public int ScaleHeight {
      get { return scaleHeight; }
      set {
        if (scaleHeight != value) {
          BeginUpdate();
          scaleHeight = value;
          EndUpdate();
        }
      }
    }

    /// <summary>
    /// Pixel that stays anchored when the scale factor or step changes: setScaleFactor and setStep
    /// read the time under this x before the change and scroll back to it afterwards.
    /// </summary>
    private int scaleX = 0; // from left
    public int ScaleX {
      get { return scaleX; }
      set {
        BeginUpdate();
        scaleX = value;
        EndUpdate();
      }
    }

    #endregion
    #region Visualization strip body colors

    private Color gridColor = Color.FromArgb(230, 230, 230);
    public Color GridColor {
      get { return gridColor; }
      set {
        if (gridColor != value) {
          BeginUpdate();
          gridColor = value;
          EndUpdate();
        }
      }
    }

    private Color scaleTopColor;
    public Color ScaleTopColor {
      get { return scaleTopColor; }
      set {
        if (scaleTopColor != value) {
          BeginUpdate();
          scaleTopColor = value;
          EndUpdate();
        }
      }
    }

    private Color scaleBottomColor;
    public Color ScaleBottomColor {
      get { return scaleBottomColor; }
      set {
        if (scaleBottomColor != value) {
          BeginUpdate();
          scaleBottomColor = value;
          EndUpdate();
        }
      }
    }

    private Color horzLinesColor = Color.Gainsboro;
    public Color HorzLinesColor {
      get { return horzLinesColor; }
      set {
        BeginUpdate();
        horzLinesColor = value;
        EndUpdate();
      }
    }
    #endregion

    #endregion

    #region Related objects

    /// <summary>
    /// Optional tree whose visible nodes supply the row heights drawn below the scale. When it
    /// finishes an update, this control repaints through onTreeEndUpdate.
    /// </summary>
    internal ksTree tree;
    public ksTree Tree {
      get { return tree; }
      set {
        BeginUpdate();
        // The handler is detached from the previous tree before attaching to the new one, so
        // replacing the tree never leaves two subscriptions or keeps the old tree driving
        // repaints.
        if (tree != null)
          tree.OnEndUpdate -= onTreeEndUpdate;
        if (value == null)
          tree = null;
        else {
          tree = value;
          tree.OnEndUpdate += onTreeEndUpdate;
        }
        EndUpdate();
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<Slider> Sliders {
      get { return sliders; }
      set {
        BeginUpdate();
        sliders = value;
        EndUpdate();
      }
    }
    
    #endregion

    #endregion

    #region Public


    /// <summary>
    /// Nests update batches. Every call must be matched by EndUpdate, or the count never returns to
    /// zero and the control stops painting.
    /// </summary>
    public void BeginUpdate() { updateCount++; }

    /// <summary>
    /// Only the outermost EndUpdate (count back to 0) repaints and raises OnEndUpdate. Inner pairs
    /// just decrement, so a setter called inside a larger change costs no extra refresh.
    /// </summary>
    public void EndUpdate() { if ((--updateCount) == 0) { Refresh(); if (OnEndUpdate != null) OnEndUpdate(this, EventArgs.Empty); } }

    /// <summary>
    /// The timebased pannel is painted in specified graphic scope.
    /// </summary>
    /// <param name="graphics">graphics scope to be painted</param>
    public void Draw(Graphics graphics) { draw(graphics); }

    public virtual void DrawScale(Graphics graphics) { _drawScale(graphics); }

    public virtual void DrawSlider(Graphics graphics, int X, int Y, Color color) { _drawSlider(graphics, X, Y, color); }

    public virtual void DrawSlider(Graphics graphics, DateTime time, Color color) { _drawSlider(graphics, time, color); }

    /// <summary>
    /// Inserts the slider in time order rather than appending, so indexes of later sliders shift by
    /// one.
    /// </summary>
    public void AddSlider(DateTime t, Color color, int tag) { _addSlider(t, color, tag); }

    public DateTime RoundDateTime(DateTime d, ScaleFactor scaleFactor) { return roundTime(d, scaleFactor); }

    public DateTime XtoTime(int x) { return _xtoTime(x); }

    public int TimeToX(DateTime time) { return _timeToX(time); }

    /// <summary>
    /// Returns the index into Sliders of the marker under the point, or -1. Indexes are only valid
    /// until the list is next changed.
    /// </summary>
    public virtual int IsSliderHit(int x, int y) { return _isSliderHit(x, y); }

    /// <summary>
    /// Raises SliderMove, which can cancel; otherwise the slider is re-sorted, so its index may
    /// change.
    /// </summary>
    public void MoveSlider(int sliderIndex, DateTime newPos) { _moveSlider(sliderIndex, newPos); }

    public void ScrollTimeToX(DateTime t, int x) { scrollTimeToX(t, x); }

    public void ZoomIn() { zoomIn(); }

    public void ZoomOut() { zoomOut(); }

    /// <summary>
    /// True only between a mouse-down that grabbed a slider and the matching mouse-up.
    /// </summary>
    public bool IsSliderMoving() { return sliderMoving != -1; }

    #endregion

    #region Events

    /// <summary>
    /// Raised before a slider is given a new time; setting Cancel on the args keeps the old time.
    /// </summary>
    public event MoveSliderEventHandler SliderMove;

    /// <summary>
    /// Raised while scrolling with the proposed new left-side time; a handler may cancel the scroll
    /// or substitute another time in newLeftSideTime.
    /// </summary>
    public event ScrollTimeEventHandler ScrollTime;

    /// <summary>
    /// Raised once per visible tree node during draw, with the row rectangle so the handler can
    /// paint its content.
    /// </summary>
    public event NodeRowPaint NodeRowPaint;

    /// <summary>
    /// Raised after the rows and before the sliders, so anything drawn here appears under the
    /// slider markers.
    /// </summary>
    public event PaintEventHandler PostPaint;

    /// <summary>
    /// Raised when a mouse-down hits a slider, before any drag begins; Cancel prevents the drag.
    /// </summary>
    public event PreMoveSliderEventHandler PreSliderMove;

    /// <summary>
    /// Raised after each outermost EndUpdate refresh.
    /// </summary>
    public event EventHandler OnEndUpdate;

    #endregion

    #region System overrides

    protected override void OnPaint(PaintEventArgs e) { _onPaint(e); }

    protected override void OnMouseDown(MouseEventArgs e) { _onMouseDown(e); }

    protected override void OnMouseUp(MouseEventArgs e) { _onMouseUp(e); }

    protected override void OnMouseMove(MouseEventArgs e) { _onMouseMove(e); }

    /// <summary>
    /// Every key except Tab counts as an input key, so arrows and other navigation keys reach this
    /// control's key events while Tab still moves focus to the next control.
    /// </summary>
    protected override bool IsInputKey(Keys keyData) {
      if (keyData==Keys.Tab)
        return false;
      return true;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }
    #endregion

    #region Constructors

    public ksTimeStrip() { init(); }

    /// <summary>
    /// The control is added to the container before init, so the container owns it even though
    /// initialisation runs afterwards.
    /// </summary>
    public ksTimeStrip(System.ComponentModel.IContainer container) {
      container.Add(this);
      init();
    }

    #endregion

    #region Protected & Private

    #region Initialization

    /// <summary>
    /// Builds the docked horizontal scroll bar. Its range is 0..30000 with the thumb starting at
    /// 15000, leaving room to scroll in both directions; hScroll_Scroll converts each position
    /// change into one scale unit of time.
    /// </summary>
    private void InitializeComponent() {
      this.hScroll = new System.Windows.Forms.HScrollBar();
      this.SuspendLayout();
      // 
      // hScroll
      // 
      this.hScroll.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.hScroll.Location = new System.Drawing.Point(0, 145);
      this.hScroll.Maximum = 30000;
      this.hScroll.Name = "hScroll";
      this.hScroll.Size = new System.Drawing.Size(172, 17);
      this.hScroll.TabIndex = 0;
      this.hScroll.Value = 15000;
      this.hScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScroll_Scroll);
      // 
      // ksTimeLine
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.hScroll);
      this.Name = "ksTimeLine";
      this.Size = new System.Drawing.Size(172, 162);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// updateCount starts at 1, so nothing paints while the fields are being set up; the final
    /// EndUpdate drops it to 0 and performs the first refresh.
    /// </summary>
    private void init() {
      BackColor = System.Drawing.SystemColors.Window;
      InitializeComponent();
      // The bold font is derived from the control's Font as it is at this point; a later change of
      // Font does not update it.
      boldFont = new Font(Font, FontStyle.Bold);
      sliders = new List<Slider>();
      DoubleBuffered = true;
      months = getMonths();
      Resize += resize;
      scaleTopColor = Color.FromArgb(221, 236, 254);
      scaleBottomColor = Color.FromArgb(141, 178, 230);
      hScroll.Visible = true;
      EndUpdate();
    }

    /// <summary>
    /// Collects localised month names by formatting the first day of each month with the culture's
    /// year-month pattern "Y" and keeping the text before the first space or comma. The result
    /// depends on the current culture placing the month first in that pattern.
    /// </summary>
    private string[] getMonths() {
      string[] months = new string[12];
      for (int i = 0; i < 12; i++) {
        DateTime d = new System.DateTime(2000, i + 1, 1);
        string s = d.ToString("Y");
        string[] ss = s.Split(new char[] { ' ', ',' });
        months[i] = ss[0];
      }
      return months;
    }

    #endregion

    #region Misc

    /// <summary>
    /// Centres the text horizontally on x by subtracting half of its measured width; y is the top
    /// of the text.
    /// </summary>
    private void drawText(Graphics g, string s, Font f, int x, int y, Color c) { TextRenderer.DrawText(g, s, f, new Point(x - TextRenderer.MeasureText(s, f).Width / 2, y), c); }

    /// <summary>
    /// Year labels are blue, except in Year, Quarter and Month scales where a year divisible by 100
    /// is drawn red.
    /// </summary>
    private void drawYear(Graphics g, int year, int x) {
      Color c = Color.Blue;
      switch (scaleFactor) {
        case ScaleFactor.Quarter:
        case ScaleFactor.Year:
          if (year % 100 == 0)
            c = Color.Red;
          break;
        case ScaleFactor.Month:
          if (year % 100 == 0)
            c = Color.Red;
          break;
      }
      drawText(g, year.ToString(), boldFont, x, y1, c);
    }

    private void drawShortDate(Graphics g, DateTime d, int x, Color c) { drawText(g, d.ToShortDateString(), boldFont, x, y1, c); }

    private void drawTime(Graphics g, DateTime d, int x, bool shortTime, bool bold) { drawText(g, d.ToString(shortTime ? "t" : "T"), bold ? boldFont : Font, x, y2, Color.Black); }

    /// <summary>
    /// Draws an inverting line in screen coordinates over the full height of the control. Drawing
    /// it again at the same x erases it, which is how the drag feedback in the mouse handlers is
    /// moved.
    /// </summary>
    private void XorLine(int x) {
      ControlPaint.DrawReversibleLine(PointToScreen(new Point(x, 0)), PointToScreen(new Point(x, Height)), Color.Black);
    }

    #endregion

    #endregion

    #region Fields

    /// <summary>
    /// Nesting depth of BeginUpdate; starts at 1 so the constructor's setup is one batch. Painting
    /// and OnEndUpdate happen only at 0.
    /// </summary>
    private int updateCount = 1;
    /// <summary>
    /// Month names from getMonths, indexed month - 1.
    /// </summary>
    public string[] months;
    /// <summary>
    /// Vertical positions of the upper and lower label rows inside the scale. setY1_Y2 recomputes
    /// both before any label is drawn.
    /// </summary>
    private int y1, y2 = 12;
    /// <summary>
    /// sliderMoving is the index of the slider being dragged, or -1. _x is the x where the
    /// reversible drag line is currently shown, so it can be erased.
    /// </summary>
    private int sliderMoving = -1, _x;
    private List<Slider> sliders;
    private Font boldFont;

    #endregion

    #region EventHandlers

    /// <summary>
    /// Each scroll position is one scale unit: the loop applies incTime once per position between
    /// the old and new value. For example, at Min15 moving from 15000 to 15004 advances the left
    /// time by one hour.
    /// </summary>
    private void hScroll_Scroll(object sender, ScrollEventArgs e) {
      BeginUpdate();
      try {
        int oldval = e.OldValue;
        bool forward = e.NewValue > e.OldValue;
        // current keeps the left time from before the scroll, so it can be restored if the new
        // range cannot be represented.
        DateTime current = leftTime,
        lts = leftTime;
        while (oldval != e.NewValue) {
          try {
            lts = incTime(lts, scaleFactor, forward);
            oldval += forward ? 1 : -1;
          }
          catch { break; }
        }

        if (ScrollTime != null) {
          ScrollTimeEventArgs ea = new ScrollTimeEventArgs(lts);
          ScrollTime(this, ea);
          // Returning here still runs the finally block, so the update count stays balanced on
          // cancel.
          if (ea.Cancel)
            return;
          lts = ea.newLeftSideTime;
        }
        try {
          LeftSideTime = lts;
          // Both calls act only as range probes: they throw if pixel 0 or the right edge would
          // fall outside DateTime, and the catch then puts back the previous left time.
          _xtoTime(0);
          _xtoTime(Width);
        }
        catch { LeftSideTime = current; }
      }
      finally { EndUpdate(); }
    }
    /// <summary>
    /// When the tree finishes an update while this control is not inside its own batch, an empty
    /// Begin/End pair forces one refresh so the rows follow the tree. Inside a batch, the batch's
    /// own EndUpdate will repaint.
    /// </summary>
    private void onTreeEndUpdate(object sender, EventArgs e) {
      if (updateCount == 0) {
        BeginUpdate();
        EndUpdate();
      }
    }

    #endregion

    #region Time manipulations

    /// <summary>
    /// Increment of time at specified unit scale.
    /// </summary>
    /// <param name="t">DateTime</param>
    /// <param name="scaleFactor">ScaleFactor</param>
    /// <param name="forward">+/- value</param>
    /// <returns>post-calculated DateTime</returns>
    private DateTime incTime(DateTime t, ScaleFactor scaleFactor, bool forward) {
      // Each case steps exactly one scale unit, so hScroll_Scroll, roundTime and the scale drawing
      // loop all advance by the same amount. Calendar units use AddYears/AddMonths, so a month
      // step follows real month lengths, while stepSpan uses a fixed 30 days for the pixel
      // mapping.
      int i = forward ? 1 : -1; // forward flag turns +/-
      switch (scaleFactor) {
        case ScaleFactor.Year:
          return t.AddYears(i);
        case ScaleFactor.Quarter:
          return t.AddMonths(i * 3);
        case ScaleFactor.Month:
          return t.AddMonths(i);
        case ScaleFactor.Week:
          return t.AddDays(i * 7);
        case ScaleFactor.Day:
          return t.AddDays(i);
        case ScaleFactor.Hour6:
          return t.AddHours(i * 6);
        case ScaleFactor.Hour4:
          return t.AddHours(i * 4);
        case ScaleFactor.Hour3:
          return t.AddHours(i * 3);
        case ScaleFactor.Hour1_3:
          return t.AddHours(i);
        case ScaleFactor.Hour1_4:
          return t.AddHours(i);
        case ScaleFactor.Min15:
          return t.AddMinutes(i * 15);
        case ScaleFactor.Min5:
          return t.AddMinutes(i * 5);
        case ScaleFactor.Min:
          return t.AddMinutes(i);
        case ScaleFactor.Sec15:
          return t.AddSeconds(i * 15);
        case ScaleFactor.Sec5:
          return t.AddSeconds(i * 5);
        case ScaleFactor.Sec:
          return t.AddSeconds(i);
        case ScaleFactor.MSec200:
          return t.AddMilliseconds(i * 200);
        case ScaleFactor.MSec100:
          return t.AddMilliseconds(i * 100);
        case ScaleFactor.MSec20:
          return t.AddMilliseconds(i * 20);
        case ScaleFactor.MSec10:
          return t.AddMilliseconds(i * 10);
        case ScaleFactor.MSec:
          return t.AddMilliseconds(i);
      }
      // A factor with no case returns t unchanged. The scale loop relies on each step moving
      // forward, so an unchanged time would stop the dates from advancing.
      return t;
    }


    /// <summary>
    /// Calculate rounded DateTime value on our scale factor and time space parameters.
    /// </summary>
    /// <param name="t">DateTime to calculate</param>
    /// <param name="scaleFactor">ScaleFactor</param>
    /// <returns>Rounded DateTime</returns>
    private DateTime roundTime(DateTime t, ScaleFactor scaleFactor) {
      // Rounds to the nearest unit boundary in two passes: the first switch truncates t down to
      // the unit boundary, then the second decides from the discarded part whether to add one unit
      // through incTime.
      int year = t.Year,
      month = t.Month,
      day = t.Day,
      hour = t.Hour,
      minute = t.Minute,
      second = t.Second,
      millisecond = t.Millisecond;
      bool inc;
      switch (scaleFactor) {
        case ScaleFactor.Year:
          // Example: any time in month 6 or later becomes the 1st of January of the next year;
          // months 1 to 5 go to the 1st of January of the same year.
          if (month >= 6)
            year++;
          return new DateTime(year, 1, 1);
        case ScaleFactor.Quarter:
          // Third months of a quarter, and second months from day 15 on, move forward one month
          // before the quarter start is taken. For example, month 3 becomes 4, giving quarter
          // start ((4-1)/3)*3+1 = 4; month 12 becomes month 1 of the next year.
          if ((month % 3 == 0) || ((day >= 15) && ((month + 1) % 3 == 0))) {
            month++;
            if (month > 12) {
              month = 1;
              year++;
            }
          }
          return new DateTime(year, ((month - 1) / 3) * 3 + 1, 1);
        case ScaleFactor.Month:
          // Day 15 or later rounds to the 1st of the next month, rolling December into January of
          // the next year. The calendar cases return directly and skip the second pass.
          if (day >= 15) {
            month++;
            if (month > 12) {
              month = 1;
              year++;
            }
          }
          return new DateTime(year, month, 1);
        case ScaleFactor.Day:
          t = new DateTime(year, month, day);
          break;
        case ScaleFactor.Hour6:
          t = new DateTime(year, month, day, (hour / 6) * 6, 0, 0, 0);
          break;
        case ScaleFactor.Hour4:
          t = new DateTime(year, month, day, (hour / 4) * 4, 0, 0, 0);
          break;
        case ScaleFactor.Hour3:
          t = new DateTime(year, month, day, (hour / 3) * 3, 0, 0, 0);
          break;
        case ScaleFactor.Hour1_3:
          t = new DateTime(year, month, day, hour, 0, 0, 0);
          break;
        case ScaleFactor.Hour1_4:
          t = new DateTime(year, month, day, hour, 0, 0, 0);
          break;
        case ScaleFactor.Min15:
          t = new DateTime(year, month, day, hour, (minute / 15) * 15, 0, 0);
          break;
        case ScaleFactor.Min5:
          t = new DateTime(year, month, day, hour, (minute / 5) * 5, 0, 0);
          break;
        case ScaleFactor.Min:
          t = new DateTime(year, month, day, hour, minute, 0, 0);
          break;
        case ScaleFactor.Sec15:
          t = new DateTime(year, month, day, hour, minute, (second / 15) * 15, 0);
          break;
        case ScaleFactor.Sec5:
          t = new DateTime(year, month, day, hour, minute, (second / 5) * 5, 0);
          break;
        case ScaleFactor.Sec:
          t = new DateTime(year, month, day, hour, minute, second, 0);
          break;
        case ScaleFactor.MSec200:
          t = new DateTime(year, month, day, hour, minute, second, (millisecond / 200) * 200);
          break;
        case ScaleFactor.MSec100:
          t = new DateTime(year, month, day, hour, minute, second, (millisecond / 100) * 100);
          break;
        case ScaleFactor.MSec20:
          t = new DateTime(year, month, day, hour, minute, second, (millisecond / 20) * 20);
          break;
        case ScaleFactor.MSec10:
          t = new DateTime(year, month, day, hour, minute, second, (millisecond / 10) * 10);
          break;
      }
      // Second pass: inc says whether the truncated value was more than half a unit below t.
      inc = false;
      switch (scaleFactor) {
        case ScaleFactor.Day:
          inc = hour >= 12;
          break;
        case ScaleFactor.Hour6:
          // For 6-hour units, hours 3 to 5 past each boundary round up. Example: 04:10 truncates
          // to 00:00, hour 4 is listed, so the result is 06:00.
          inc = ((hour == 3) || (hour == 4) || (hour == 5) ||
            (hour == 9) || (hour == 10) || (hour == 11) ||
            (hour == 15) || (hour == 16) || (hour == 17) ||
            (hour == 21) || (hour == 22) || (hour == 23));
          break;
        // For 4-hour units, hours 2 and 3 past each boundary round up. Example: 07:00 truncates to
        // 04:00 and becomes 08:00.
        case ScaleFactor.Hour4:
          inc = ((hour == 2) || (hour == 3) ||
            (hour == 6) || (hour == 7) ||
            (hour == 10) || (hour == 11) ||
            (hour == 14) || (hour == 15) ||
            (hour == 18) || (hour == 19) ||
            (hour == 22) || (hour == 23));
          break;
        case ScaleFactor.Hour3:
          inc = (((hour - 2) % 3 == 0) || ((hour - 1) % 3 == 0) && (minute >= 30));
          break;
        case ScaleFactor.Hour1_3:
        case ScaleFactor.Hour1_4:
          inc = minute >= 30;
          break;
        case ScaleFactor.Min15:
          // Minutes 8 to 14 past each quarter hour round up, and so does minute 7 with 30 seconds
          // or more. Example: 10:23 truncates to 10:15; since 23 is over 22 the result is 10:30.
          inc = ((minute > 7) && (minute < 15)) || ((minute > 22) && (minute < 30)) ||
            ((minute > 37) && (minute < 45)) || ((minute > 52) || (second >= 30) && (
            (minute == 7) || (minute == 22) || (minute == 37) || (minute == 52)));
          break;
        case ScaleFactor.Min5:
          inc = ((minute - 1) % 5 == 0) || ((minute - 2) % 5 == 0) || ((minute - 3) % 5 == 0) && (second >= 30);
          break;
        case ScaleFactor.Min:
          inc = second >= 30;
          break;
        case ScaleFactor.Sec15:
          // Same rule as Min15 applied to seconds within 15-second units, with 500 ms as the
          // half-second tie-break at seconds 7, 22, 37 and 52.
          inc = ((second > 7) && (second < 15)) || ((second > 22) && (second < 30)) ||
            ((second > 37) && (second < 45)) || ((second > 52) || (millisecond >= 500) && (
            (second == 7) || (second == 22) || (second == 37) || (second == 52)));
          break;
        case ScaleFactor.Sec5:
          inc = ((second - 1) % 5 == 0) || ((second - 2) % 5 == 0) || ((second - 3) % 5 == 0) && (millisecond >= 500);
          break;
        case ScaleFactor.Sec:
          inc = millisecond >= 500;
          break;
        case ScaleFactor.MSec200:
          // The sub-second cases compare with the truncated millisecond now held in t. Example:
          // 350 ms truncates to 200, 350 - 200 = 150 is at least 100, so the result is 400 ms.
          inc = millisecond - t.Millisecond >= 100;
          break;
        case ScaleFactor.MSec100:
          inc = millisecond - t.Millisecond >= 50;
          break;
        case ScaleFactor.MSec20:
          inc = millisecond - t.Millisecond >= 10;
          break;
        case ScaleFactor.MSec10:
          inc = millisecond - t.Millisecond >= 5;
          break;
      }
      if (inc)
        t = incTime(t, scaleFactor, true);
      return t;
    }





    /// <summary>
    /// The right-edge probe throws when leftTime plus the visible width passes DateTime.MaxValue;
    /// the catch then scrolls back so MaxValue sits at the last pixel.
    /// </summary>
    private void setLeftTime(DateTime t) {
      if (leftTime != t) {
        BeginUpdate();
        leftTime = t;
        try { _xtoTime(Width); }
        catch { scrollTimeToX(DateTime.MaxValue, Width - 1); }
        EndUpdate();
      }
    }

    /// <summary>
    /// The time under scaleX is captured with the old resolution and put back at scaleX with the
    /// new one, so changing the scale zooms around that pixel rather than around pixel 0.
    /// </summary>
    private void setScaleFactor(ScaleFactor sf) {
      if (scaleFactor != sf) {
        BeginUpdate();
        DateTime t = _xtoTime(scaleX);
        scaleFactor = sf;
        scrollTimeToX(t, scaleX);
        try { _xtoTime(Width); }
        catch { scrollTimeToX(DateTime.MaxValue, Width - 1); }
        EndUpdate();
      }
    }

    /// <summary>
    /// Same anchoring as setScaleFactor: the time under scaleX stays at scaleX while pixels per
    /// unit change, then the right edge is clamped into range.
    /// </summary>
    private void setStep(int value) {
      if (step != value) {
        BeginUpdate();
        DateTime t = _xtoTime(scaleX);
        step = value;
        scrollTimeToX(t, scaleX);
        try { _xtoTime(Width); }
        catch { scrollTimeToX(DateTime.MaxValue, Width - 1); }
        EndUpdate();
      }
    }

    /// <summary>
    /// A wider control may push the right edge past DateTime.MaxValue; in that case the view is
    /// shifted left so MaxValue lands on the last pixel.
    /// </summary>
    private void resize(object sender, EventArgs e) {
      BeginUpdate();
      try { _xtoTime(Width - 1); }
      catch { scrollTimeToX(DateTime.MaxValue, Width - 1); }
      EndUpdate();
    }
    /// <summary>
    /// Nominal length of one unit, used only for the pixel mapping. Years, quarters and months use
    /// fixed lengths, 365, 91.25 and 30 days, even though incTime steps by calendar months and
    /// years.
    /// </summary>
    private TimeSpan stepSpan(ScaleFactor sf) {
      switch (sf) {
        case ScaleFactor.Year:
          return TimeSpan.FromDays(365);
        case ScaleFactor.Quarter:
          return TimeSpan.FromDays(91.25);
        case ScaleFactor.Month:
          return TimeSpan.FromDays(30);
        case ScaleFactor.Week:
          return TimeSpan.FromDays(7);
        case ScaleFactor.Day:
          return TimeSpan.FromDays(1);
        case ScaleFactor.Hour6:
          return TimeSpan.FromHours(6);
        case ScaleFactor.Hour4:
          return TimeSpan.FromHours(4);
        case ScaleFactor.Hour3:
          return TimeSpan.FromHours(3);
        case ScaleFactor.Hour1_3:
          return TimeSpan.FromHours(1);
        case ScaleFactor.Hour1_4:
          return TimeSpan.FromHours(1);
        case ScaleFactor.Min15:
          return TimeSpan.FromMinutes(15);
        case ScaleFactor.Min5:
          return TimeSpan.FromMinutes(5);
        case ScaleFactor.Min:
          return TimeSpan.FromMinutes(1);
        case ScaleFactor.Sec15:
          return TimeSpan.FromSeconds(15);
        case ScaleFactor.Sec5:
          return TimeSpan.FromSeconds(5);
        case ScaleFactor.Sec:
          return TimeSpan.FromSeconds(1);
        case ScaleFactor.MSec200:
          return TimeSpan.FromMilliseconds(200);
        case ScaleFactor.MSec100:
          return TimeSpan.FromMilliseconds(100);
        case ScaleFactor.MSec20:
          return TimeSpan.FromMilliseconds(20);
        case ScaleFactor.MSec10:
          return TimeSpan.FromMilliseconds(10);
        case ScaleFactor.MSec:
          return TimeSpan.FromMilliseconds(1);
      }
      return TimeSpan.MinValue;
    }
    /// <summary>
    /// Ticks per pixel. Example: Min15 with step 4 gives 15 minutes / 4 = 3 minutes 45 seconds per
    /// pixel, so pixel 100 lies 6 hours 15 minutes after leftTime.
    /// </summary>
    private long resolution() { return stepSpan(scaleFactor).Ticks / step; }

    private DateTime _xtoTime(int x) {
      // x * resolution() is computed in long, because resolution returns long, so wide controls at
      // coarse scales do not overflow int. The DateTime addition throws if the result leaves the
      // DateTime range, which the probe calls elsewhere rely on.
      TimeSpan t = TimeSpan.FromTicks(x * resolution());
      return leftTime + t;
    }
    /// <summary>
    /// Integer division truncates toward zero, so times before leftTime map to negative x and
    /// partial pixels are dropped.
    /// </summary>
    private int _timeToX(DateTime time) { return (int)((time - leftTime).Ticks / resolution()); }
    /// <summary>
    /// Scrolls so that time t lands on pixel x. Its own Begin/End pair means calling it alone also
    /// triggers a repaint.
    /// </summary>
    private void scrollTimeToX(DateTime t, int x) { BeginUpdate(); leftTime = t - TimeSpan.FromTicks(x * resolution()); EndUpdate(); }

    /// <summary>
    /// Zooming in first widens step. Once step reaches the factor's upper limit in the first
    /// switch, it moves to a finer ScaleFactor by adding 1 to the enum value, or 2 from Month and
    /// Hour3, which steps over one member, and restarts at a small step. Both changes keep the time
    /// under scaleX fixed.
    /// </summary>
    private void zoomIn() {
      BeginUpdate();
      bool b = false;
      switch (scaleFactor) {
        case ScaleFactor.Year:
          b = step == 6;
          break;
        case ScaleFactor.Quarter:
          b = step == 5;
          break;
        case ScaleFactor.Month:
          b = step == 50;
          break;
        case ScaleFactor.Day:
          b = step == 4;
          break;
        case ScaleFactor.Hour6:
          b = step == 3;
          break;
        case ScaleFactor.Hour4:
          b = step == 4;
          break;
        case ScaleFactor.Hour3:
          b = step == 5;
          break;
        case ScaleFactor.Hour1_4:
          b = step == 7;
          break;
        case ScaleFactor.Min15:
          b = step == 5;
          break;
        case ScaleFactor.Min:
          b = step == 7;
          break;
        case ScaleFactor.Min5:
          b = step == 8;
          break;
        case ScaleFactor.Sec15:
          b = step == 6;
          break;
        case ScaleFactor.Sec5:
          b = step == 6;
          break;
        case ScaleFactor.Sec:
          b = step == 8;
          break;
        case ScaleFactor.MSec200:
          b = step == 4;
          break;
        case ScaleFactor.MSec100:
          b = step == 6;
          break;
        case ScaleFactor.MSec20:
          b = step == 6;
          break;
        case ScaleFactor.MSec10:
          b = step == 16;
          break;
      }
      // The new step chosen after switching factor (2, 3 or 4) equals the lower limit that zoomOut
      // tests for that factor, so zoomOut at that point switches straight back.
      if (b) {
        int i = 1;
        if ((scaleFactor == ScaleFactor.Month) || (scaleFactor == ScaleFactor.Hour3))
          i = 2;
        setScaleFactor((ScaleFactor)((int)scaleFactor + i));
        i = 0;
        switch (scaleFactor) {
          case ScaleFactor.Quarter:
          case ScaleFactor.Month:
          case ScaleFactor.Day:
          case ScaleFactor.Hour6:
          case ScaleFactor.Hour1_4:
          case ScaleFactor.Min15:
          case ScaleFactor.Min5:
          case ScaleFactor.Min:
          case ScaleFactor.Sec15:
          case ScaleFactor.Sec:
          case ScaleFactor.MSec200:
          case ScaleFactor.MSec20:
          case ScaleFactor.MSec:
            i = 2;
            break;
          case ScaleFactor.Hour4:
          case ScaleFactor.Sec5:
          case ScaleFactor.MSec100:
            i = 3;
            break;
          case ScaleFactor.Hour3:
          case ScaleFactor.MSec10:
            i = 4;
            break;
        }
        setStep(i);
      } else {
        int i = 0;
        // For some factors step grows along a fixed sequence instead of by one. Each if tests
        // step, not i, so exactly one entry matches. Example: Month at step 12 goes to 17, and at
        // 50 the first switch has already moved to a finer factor.
        switch (scaleFactor) {
          case ScaleFactor.Month:
            if (step == 4)
              i = 6;
            if (step == 6)
              i = 9;
            if (step == 9)
              i = 12;
            if (step == 12)
              i = 17;
            if (step == 17)
              i = 25;
            if (step == 25)
              i = 32;
            if (step == 32)
              i = 40;
            if (step == 40)
              i = 50;
            break;
          case ScaleFactor.Sec15:
          case ScaleFactor.Sec5:
          case ScaleFactor.MSec100:
            if (step == 4)
              i = 6;
            break;
          case ScaleFactor.Sec:
            if (step == 6)
              i = 8;
            break;
          case ScaleFactor.MSec10:
            if (step == 5)
              i = 7;
            if (step == 7)
              i = 9;
            if (step == 9)
              i = 12;
            if (step == 12)
              i = 16;
            break;
          case ScaleFactor.MSec200:
            break;
          case ScaleFactor.MSec20:
            break;
        }
        // Any factor or step not in a sequence just grows by one pixel per unit.
        if (i == 0)
          i = step + 1;
        setStep(i);
      }
      EndUpdate();
    }

    /// <summary>
    /// Year at step 2 is the coarsest stop, so nothing changes there. Otherwise step shrinks until
    /// it reaches the factor's lower limit, and then the factor moves one enum member coarser, or
    /// two from Hour1_4 and Day.
    /// </summary>
    private void zoomOut() {
      if ((step == 2) && (scaleFactor == ScaleFactor.Year))
        return;
      BeginUpdate();
      bool b = false;
      switch (scaleFactor) {
        case ScaleFactor.Year:
          b = false;
          break;
        case ScaleFactor.Quarter:
        case ScaleFactor.Month:
        case ScaleFactor.Day:
        case ScaleFactor.Hour6:
        case ScaleFactor.Hour1_4:
        case ScaleFactor.Min15:
        case ScaleFactor.Min5:
        case ScaleFactor.Min:
        case ScaleFactor.Sec15:
        case ScaleFactor.Sec:
        case ScaleFactor.MSec200:
        case ScaleFactor.MSec20:
        case ScaleFactor.MSec:
          b = step == 2;
          break;
        case ScaleFactor.Hour4:
        case ScaleFactor.Sec5:
        case ScaleFactor.MSec100:
          b = step == 3;
          break;
        case ScaleFactor.Hour3:
        case ScaleFactor.MSec10:
          b = step == 4;
          break;
      }
      // After moving to a coarser factor, step is set to that factor's upper limit from zoomIn's
      // first table, so a following zoomIn switches back. For example, arriving at Month sets step
      // 50, the value at which zoomIn leaves Month.
      if (b) {
        int i = 1;
        if ((scaleFactor == ScaleFactor.Hour1_4) || (scaleFactor == ScaleFactor.Day))
          i = 2;
        setScaleFactor((ScaleFactor)((int)scaleFactor - i));
        i = 0;
        switch (scaleFactor) {
          case ScaleFactor.Year:
            i = 6;
            break;
          case ScaleFactor.Quarter:
            i = 5;
            break;
          case ScaleFactor.Month:
            i = 50;
            break;
          case ScaleFactor.Day:
            i = 4;
            break;
          case ScaleFactor.Hour6:
            i = 3;
            break;
          case ScaleFactor.Hour4:
            i = 4;
            break;
          case ScaleFactor.Hour3:
            i = 5;
            break;
          case ScaleFactor.Hour1_4:
            i = 7;
            break;
          case ScaleFactor.Min15:
            i = 5;
            break;
          case ScaleFactor.Min:
            i = 7;
            break;
          case ScaleFactor.Min5:
            i = 8;
            break;
          case ScaleFactor.Sec15:
            i = 6;
            break;
          case ScaleFactor.Sec5:
            i = 6;
            break;
          case ScaleFactor.Sec:
            i = 8;
            break;
          case ScaleFactor.MSec200:
            i = 4;
            break;
          case ScaleFactor.MSec100:
            i = 6;
            break;
          case ScaleFactor.MSec20:
            i = 6;
            break;
          case ScaleFactor.MSec10:
            i = 16;
            break;
        }
        if (i != 0)
          setStep(i);
      } else {
        int i = 0;
        // Reverse of zoomIn's sequences, so zooming out then in returns to the same step. Example:
        // Month at step 25 goes back to 17.
        switch (scaleFactor) {
          case ScaleFactor.Month:
            if (step == 6)
              i = 4;
            if (step == 9)
              i = 6;
            if (step == 12)
              i = 9;
            if (step == 17)
              i = 12;
            if (step == 25)
              i = 17;
            if (step == 32)
              i = 25;
            if (step == 40)
              i = 32;
            if (step == 50)
              i = 40;
            break;
          case ScaleFactor.Sec15:
          case ScaleFactor.Sec5:
          case ScaleFactor.MSec100:
            if (step == 6)
              i = 4;
            break;
          case ScaleFactor.Sec:
            if (step == 8)
              i = 6;
            break;
          case ScaleFactor.MSec10:
            if (step == 7)
              i = 5;
            if (step == 9)
              i = 7;
            if (step == 12)
              i = 9;
            if (step == 16)
              i = 12;
            break;
          case ScaleFactor.MSec200:
            break;
          case ScaleFactor.MSec20:
            break;
        }
        if (i == 0)
          i = step - 1;
        setStep(i);
      }
      EndUpdate();
    }
    #endregion

    #region Visualization strip

    /// <summary>
    /// Paint order is background, Paint handlers, scale, node rows with separators, PostPaint, then
    /// sliders, so sliders are always on top. Also usable with any Graphics, such as for printing,
    /// through Draw.
    /// </summary>
    internal void draw(Graphics g) {
      g.Clear(BackColor);

      // The empty clip rectangle is passed both to the base Paint handlers and to PostPaint.
      PaintEventArgs peargs = new PaintEventArgs(g, new Rectangle());
      base.OnPaint(peargs);

      _drawScale(g);

      if (tree != null) {
        Pen dashedpen = new Pen(horzLinesColor);
        ksNode node = tree.TopNode;
        // Rows start one pixel above the scale's bottom edge, overlapping its border line.
        int y = scaleHeight - 1;

        while (node != null) {
          if (NodeRowPaint != null)
            NodeRowPaint(this, new NodeRowPaintEventArgs(node, new Rectangle(0, y, Width, node.Height), g));

          y += node.Height;
          // Stops after the first row that crosses the bottom of the control, so at most one
          // partly visible row gets a separator skipped.
          if (y > Height)
            break;

          g.DrawLine(dashedpen, 0, y, Width, y);

          node = node.NextVisible;
        }
      }

      if (PostPaint != null)
        PostPaint(this, peargs);

      // Sliders are drawn in list order, which is time order, so a later slider overlaps an
      // earlier one drawn at the same place.
      for (int i = 0; i < sliders.Count; i++)
        _drawSlider(g, sliders[i].time, sliders[i].color);
    }

    /// <summary>
    /// Decides whether a value gets a text label at the current zoom. Day and the hour factors use
    /// fixed day patterns; every other factor labels multiples of labelInterval.
    /// </summary>
    private bool isLabelled(int i) {
      switch (scaleFactor) {
        case ScaleFactor.Day: {
            // With Day scale and step 1 no day numbers are drawn. Steps 2 and 3 label only days 1,
            // 10 and 20, and larger steps label day 1 and multiples of 5 below 30, or every day
            // from step 18 on.
            if (step == 1)
              return false;
            else if (step < 4)
              return i == 1 || i == 10 || i == 20;
            else
              return step >= 18 || (i == 1 || i < 30 && (i % 5 == 0));
          }
        case ScaleFactor.Hour1_3:
        case ScaleFactor.Hour1_4: {
            switch (step) {
              case 1:
                // At one pixel per hour only every fourth day from day 1 (1, 5, 9, ...) gets a
                // date; at 2 or 3 pixels, odd days except the 31st.
                return (i - 1) % 4 == 0;
              case 2:
              case 3:
                return (i != 31) && ((i - 1) % 2 == 0);
              default:
                return true;
            }
          }
        default:
          return i % labelInterval() == 0;
      }
    }

    /// <summary>
    /// The first tick is placed at leftTime rounded to the nearest unit, which may lie a little
    /// left or right of pixel 0. Each later tick is placed step pixels after the previous one while
    /// the date advances one unit, so positions follow step rather than being mapped date by date.
    /// </summary>
    private void _drawScale(Graphics graphics) {
      if (scaleHeight > 0) {
        using (
            LinearGradientBrush scalebrush = new LinearGradientBrush(new Point(0, 0), new Point(0, scaleHeight),
                                                                     scaleTopColor, scaleBottomColor)) {
          using (Pen scalepen = new Pen(Color.Black, 0)) {
            graphics.FillRectangle(scalebrush, 0, 0, Width, scaleHeight); // draw a background at first....
            // Dark line along the bottom of the scale; tick marks hang up from it.
            graphics.DrawLine(scalepen, 0, scaleHeight - 1, Width, scaleHeight - 1);

            int x = 0;
            DateTime d = leftTime;
            d = roundTime(d, scaleFactor);
            x = _timeToX(d);

            while (x < Width) {
              // Tick length in pixels, measured up from the scale's bottom edge. Each case
              // lengthens it for more significant boundaries, such as 10 for a decade, 7 for a
              // half decade and 4 for an ordinary year.
              int h = 4; // height display call-out

              int year = d.Year,
              month = d.Month,
              day = d.Day,
              hour = d.Hour,
              minute = d.Minute,
              second = d.Second,
              millisecond = d.Millisecond;
              bool showDate = false;
              switch (scaleFactor) {
                case ScaleFactor.Year:
                  if (year % 10 == 0)
                    h = 10;
                  else if (year % 5 == 0)
                    h = 7;
                  break;
                case ScaleFactor.Quarter:
                  if (month == 1) {
                    if (year % 5 == 0)
                      h = 10;
                    else
                      h = 7;
                  }
                  break;
                case ScaleFactor.Month:
                  if (month == 1)
                    h = 12;
                  else if ((month - 1) % 3 == 0)
                    h = 9;
                  else if (step > 10)
                    h = 7;
                  break;
                case ScaleFactor.Day:
                  if (day == 1) {
                    h = 10;
                    showDate = true;
                  } else if ((day % 5 == 0) || (step > 11))
                    h = 7;
                  break;
                case ScaleFactor.Hour6:
                case ScaleFactor.Hour4:
                case ScaleFactor.Hour3:
                  if (hour == 0) {
                    if (day == 1)
                      h = 10;
                    else if (day % 5 == 0)
                      h = 10;
                    else
                      h = 7;
                  } else if (hour == 12)
                    h = 6;
                  // On the 6/4/3-hour scales a dotted marker is drawn at midnight on the 1st of
                  // each month except January.
                  showDate = (day == 1) && (month != 1) && (hour == 0);
                  break;
                case ScaleFactor.Hour1_3:
                  if (hour == 0)
                    h = step < 3 ? 15 : 7;
                  else if (hour % 3 == 0)
                    h = 7;
                  break;
                case ScaleFactor.Hour1_4:
                  if (hour == 0)
                    h = step < 3 ? 15 : 7;
                  else if (hour % 4 == 0)
                    h = 7;
                  break;
                case ScaleFactor.Min15:
                  if (minute == 0)
                    h = 10;
                  else if (minute == 30)
                    h = 6;
                  break;
                case ScaleFactor.Min5:
                  if (minute == 0)
                    h = 10;
                  else if (minute % 15 == 0)
                    h = 7;
                  break;
                case ScaleFactor.Min:
                  if (minute == 0)
                    h = 10;
                  else if (minute % 5 == 0)
                    h = 7;
                  break;
                case ScaleFactor.Sec15:
                  if (second == 0)
                    h = 7;
                  break;
                case ScaleFactor.Sec5:
                  if (second % 15 == 0)
                    h = 7;
                  break;
                case ScaleFactor.Sec:
                  if (second == 0)
                    h = 10;
                  else if (second % 5 == 0)
                    h = 7;
                  break;
                case ScaleFactor.MSec200:
                  if (millisecond == 0)
                    h = 7;
                  break;
                case ScaleFactor.MSec100:
                  if (millisecond == 0)
                    h = 7;
                  else if ((step > 3) && (millisecond == 500))
                    h = 7;
                  break;
                case ScaleFactor.MSec20:
                case ScaleFactor.MSec10:
                  if (millisecond % 100 == 0)
                    h = 10;
                  else if (millisecond % 50 == 0)
                    h = 7;
                  break;
                case ScaleFactor.MSec:
                  if (millisecond % 100 == 0)
                    h = 10;
                  else if (millisecond % 50 == 0)
                    h = 10;
                  else if (millisecond % 10 == 0)
                    h = 7;
                  break;
              }
              graphics.DrawLine(scalepen, x, scaleHeight - 2, x, scaleHeight - h); // draw a call-out of scalar
              // The dotted month marker at the top of the scale is skipped for January and at step
              // 1.
              if (showDate)
                if ((month != 1) && (step > 1)) {
                  scalepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                  graphics.DrawLine(scalepen, x, 0, x, 10);
                  scalepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                }

              // Label rows are recomputed for each tick from the current factor, step and
              // scaleHeight.
              setY1_Y2();
              switch (scaleFactor) {
                case ScaleFactor.Year:
                  if (isLabelled(year))
                    drawYear(graphics, year, x);
                  break;
                case ScaleFactor.Quarter:
                  if ((month == 1) && isLabelled(year))
                    drawYear(graphics, year, x);
                  break;
                case ScaleFactor.Month:
                  if ((month == 1) && isLabelled(year))
                    drawYear(graphics, year, x);

                  // Above 33 pixels per month the localised month name is drawn, shortened to
                  // three characters below 60 pixels; from 19 to 33 pixels a Roman numeral is
                  // used. Both are centred half a step right of the tick, between two ticks.
                  if (step > 33) {
                    string s = months[month - 1];
                    // The Length check already keeps Remove(3) in range; the catch only prevents a
                    // failure from stopping the paint.
                    if (step < 60 && s.Length > 3) try { s = s.Remove(3); } catch { };
                    drawText(graphics, s, boldFont, x + step / 2, y2, Color.Black);
                  } else if (step > 18) {
                    string[] romanMonths = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X", "XI", "XII" };
                    string s = romanMonths[month - 1];
                    drawText(graphics, s, boldFont, x + step / 2, y2, Color.Black);
                  }

                  break;
                case ScaleFactor.Day:
                  if (day == 1 && month == 1)
                    drawText(graphics, year.ToString(), boldFont, x, y1, Color.Red);

                  // The month name is placed mid-month: day 15, or day 17 in January. At step 1 it
                  // goes on the lower row, otherwise on the upper row.
                  if (((month == 1) && (day == 17)) || ((month != 1) && (day == 15))) {
                    string s = months[month - 1];
                    if (s.Length > 3 && step < 3)
                      s = s.Remove(3);
                    drawText(graphics, s, boldFont, x, step == 1 ? y2 : y1, Color.Blue);
                  }

                  if (isLabelled(day))
                    drawText(graphics, day.ToString(), (step > 17) && ((day == 1) || ((day % 5) == 0)) ? boldFont : Font, x, y2, Color.Black);
                  break;
                case ScaleFactor.Hour6:
                case ScaleFactor.Hour4:
                case ScaleFactor.Hour3:
                  if (hour == 0) {
                    if (day == 1) {
                      if (month == 1)
                        drawText(graphics, year.ToString(), boldFont, x, y1, Color.Red);
                    } else if (day == 15)
                      drawText(graphics, months[month - 1], boldFont, x, y1, Color.Blue);

                    if (isLabelled(day))
                      drawText(graphics, day.ToString(), (day == 10) || (day == 20) ? boldFont : Font, x, y2, Color.Black);
                  }
                  break;
                case ScaleFactor.Hour1_3:
                case ScaleFactor.Hour1_4:
                  if (hour == 0) {
                    if (day == 1)
                      drawShortDate(graphics, d, x, month == 1 ? Color.Red : Color.Blue);
                    else if (isLabelled(day))
                      drawShortDate(graphics, d, x, Color.Black);
                  }
                  // Hour labels appear only above 2 pixels per hour, every labelInterval() hours.
                  if ((step > 2) && (hour % labelInterval() == 0))
                    drawTime(graphics, d, x, true, false);
                  break;
                case ScaleFactor.Min15:
                case ScaleFactor.Min5:
                  if (minute == 0) {
                    // i sets how often, in hours, the date is shown at full hours; 100 means only
                    // at midnight. Min5 shows it every 12 hours from step 4 and every 6 hours from
                    // step 7.
                    int i = 100;
                    if (scaleFactor == ScaleFactor.Min5) {
                      if (step >= 7)
                        i = 6;
                      else if (step >= 4)
                        i = 12;
                    }
                    if ((hour == 0) || ((hour % i) == 0)) {
                      Color c = Color.Black;
                      if (day == 1)
                        c = month == 1 ? Color.Red : Color.Blue;
                      drawShortDate(graphics, d, x, c);
                    }
                    if (isLabelled(hour))
                      drawTime(graphics, d, x, true, false);
                  }
                  break;
                case ScaleFactor.Min:
                  if (minute == 0) {
                    // At minute scale the full hour always gets a bold time. The date is added
                    // every 5, 3 or 2 hours depending on step, so a wider spacing shows it more
                    // often.
                    int i = 5;
                    if (step > 5)
                      i = 2;
                    else if (step > 3)
                      i = 3;
                    if ((hour % i) == 0) {
                      Color c = hour == 0 ? (day == 1 && month == 1 ? Color.Red : Color.Blue) : Color.Black;
                      drawShortDate(graphics, d, x, c);
                    }
                    drawTime(graphics, d, x, true, true);
                  } else if (isLabelled(minute)) {
                    drawText(graphics, minute.ToString(), Font, x, y2, Color.Black);
                  }
                  break;
                case ScaleFactor.Sec15:
                case ScaleFactor.Sec5:
                  if (second == 0) {
                    // For 15- and 5-second units the date and full time are drawn at minutes that
                    // are multiples of i; other minute starts get the bare minute number when
                    // labelled.
                    int i = 100;
                    if (scaleFactor == ScaleFactor.Sec15) {
                      if (step > 3)
                        i = 30;
                    } else {
                      if (step > 4)
                        i = 10;
                      else if (step > 3)
                        i = 15;
                      else
                        i = 20;
                    }
                    if ((minute % i) == 0) {
                      Color c = Color.Black;
                      if ((hour == 0) && (minute == 0)) {
                        c = day == 1 ? Color.Red : Color.Blue;
                      }
                      drawShortDate(graphics, d, x, c);
                      drawText(graphics, d.ToString("T"), boldFont, x, y2, Color.Black);
                    } else if (isLabelled(minute)) {
                      drawText(graphics, minute.ToString(), Font, x, y2, Color.Black);
                    }
                  }
                  break;
                case ScaleFactor.Sec:
                  if (second == 0) {
                    // At second scale each minute start gets a bold full time; the date is added
                    // every 5, 4, 3 or 2 minutes depending on step.
                    int i = 5;
                    if (step > 5)
                      i = 2;
                    else if (step == 5)
                      i = 3;
                    else if (step == 4)
                      i = 4;
                    if ((minute % i) == 0) {
                      Color c = Color.Black;
                      if ((minute == 0) && (hour == 0)) {
                        c = (day == 1) ? Color.Red : Color.Blue;
                      }
                      drawShortDate(graphics, d, x, c);
                    }
                    drawText(graphics, d.ToString("T"), boldFont, x, y2, Color.Black);

                  } else if (isLabelled(second)) {
                    drawText(graphics, second.ToString(), Font, x, y2, Color.Black);
                  }
                  break;
                case ScaleFactor.MSec200:
                case ScaleFactor.MSec100: {
                    if (millisecond == 0) {
                      // For 200 and 100 ms units, whole seconds that are multiples of i get the
                      // date and long time; other whole seconds get the bare second number when
                      // labelled. Red marks minute 0 and blue other minutes divisible by 10.
                      int i = 100;
                      if (scaleFactor == ScaleFactor.MSec200) {
                        if (step > 3)
                          i = 30;
                      } else {
                        if (step > 4)
                          i = 15;
                        else if (step > 3)
                          i = 20;
                        else if (step > 2)
                          i = 30;
                      }
                      if ((second % i) == 0) {
                        Color c = Color.Black;
                        if ((second == 0) && (minute % 10 == 0)) {
                          c = minute == 0 ? Color.Red : Color.Blue;
                        }
                        drawShortDate(graphics, d, x, c);
                        drawTime(graphics, d, x, false, true);
                      } else if (isLabelled(second)) {
                        drawText(graphics, second.ToString(), Font, x, y2, Color.Black);
                      }
                    }
                  }
                  break;
                case ScaleFactor.MSec20:
                case ScaleFactor.MSec10: {
                    if (millisecond == 0) {
                      int i = 10;
                      if (scaleFactor == ScaleFactor.MSec20) {
                        if (step > 4)
                          i = 3;
                        else if (step > 2)
                          i = 5;
                      } else {
                        if (step > 6)
                          i = 1;
                        else
                          i = 2;
                      }
                      if ((second % i) == 0) {
                        Color c = Color.Black;
                        if (second == 0) {
                          c = minute == 0 ? Color.Red : Color.Blue;
                        }
                        drawShortDate(graphics, d, x, c);
                        drawTime(graphics, d, x, false, true);
                      } else {
                        drawText(graphics, second.ToString(), Font, x, y2, Color.Black);
                      }
                    } else if (isLabelled(millisecond)) {
                      // Sub-second ticks are labelled as fractional seconds, such as 12.34 for
                      // second 12 and 340 ms, formatted in the current culture.
                      drawText(graphics, (second + (double)millisecond / 1000).ToString(), Font, x, y2, Color.Black);
                    }
                  }
                  break;
                case ScaleFactor.MSec: {
                    if (millisecond == 0) {
                      Color c = Color.Black;
                      if (second == 0) {
                        c = minute == 0 ? Color.Red : Color.Blue;
                      }
                      drawShortDate(graphics, d, x, c);
                      drawTime(graphics, d, x, false, true);
                    } else if (isLabelled(millisecond)) {
                      drawText(graphics, (second + (double)millisecond / 1000).ToString(), Font, x, y2, Color.Black);
                    }
                  }
                  break;
              }
              // Grid lines are drawn only for the longer ticks (h over 6), or at every tick from
              // step 20 on. h is then reused as the line's bottom y.
              if (showGrid) {
                if ((step >= 20) || (h > 6)) {
                  scalepen.Color = gridColor;
                  scalepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                  scalepen.DashPattern = new float[] { 6, 2 };
                  h = Height;
                  // With a tree, the grid line stops at the bottom of the last visible row;
                  // without one it runs to the bottom of the control.
                  if (tree != null) {
                    ksNode node = tree.TopNode;
                    h = scaleHeight;
                    while (node != null) {
                      h += node.Height;
                      if (h > Height)
                        break;
                      node = node.NextVisible;
                    }
                  }
                  graphics.DrawLine(scalepen, x, scaleHeight, x, h);
                  // The pen is put back to solid black because the same pen draws the next tick.
                  scalepen.Color = Color.Black;
                  scalepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                }
              }
              x += step;
              // Stepping past DateTime.MaxValue throws; setting x to Width ends the loop instead
              // of failing the paint.
              try { d = incTime(d, scaleFactor, true); }
              catch { x = Width; }
            }
          }
        }
      }
    }

    /// <summary>
    /// Base positions fit the default 36-pixel scale: y1 is the upper label row, y2 the lower. Year
    /// and Quarter labels, narrow Month and narrow hour scales move the upper row down to 3.
    /// </summary>
    private void setY1_Y2() {
      y1 = 1;
      y2 = 13;
      switch (scaleFactor) {
        case ScaleFactor.Year:
        case ScaleFactor.Quarter:
          y1 = 3;
          break;
        case ScaleFactor.Month:
          if (step < 19)
            y1 = 3;
          else
            y2 = 15;
          break;
        case ScaleFactor.Hour1_3:
        case ScaleFactor.Hour1_4:
          if (step < 3)
            y1 = 3;
          break;
      }
      // Taller scales stretch both rows proportionally, with y2 stretched a further 1.2 times.
      // Example: scaleHeight 72 gives factor 2, y1 = 1 * 2 = 2 and y2 = (int)(13 * 2 * 1.2) = 31.
      if (scaleHeight > 36) {
        double factor = (double)scaleHeight / 36;
        y1 = (int)(y1 * factor);
        y2 = (int)(y2 * factor * (scaleHeight > 36 ? 1.2 : 1));
      }

    }

    /// <summary>
    /// Returns the label interval in scale units for the current step: the narrower the step, the
    /// sparser the labels. Example: Min with step 4 labels every 10th minute. A return of 0 would
    /// make the modulo in isLabelled throw.
    /// </summary>
    private int labelInterval() {
      switch (scaleFactor) {
        case ScaleFactor.Year:
          if (step > 35) 
            return 1;
          else if (step > 7)
            return 5;
          else if (step > 3)
            return 10;
          else if (step == 1)
            return 50;
          else
            return 20;
        case ScaleFactor.Quarter:
          if (step > 14)
            return 1;
          else if (step > 7)
            return 2;
          else if (step > 3)
            return 5;
          else if (step == 1)
            return 20;
          else
            return 10;
        case ScaleFactor.Month:
          if (step == 1)
            return 5;
          else if (step < 4)
            return 2;
          else
            return 1;
        case ScaleFactor.Day:
          if (step == 1)
            return 50;
          else if (step < 7)
            return 10;
          else if (step < 13)
            return 5;
          else if (step > 19)
            return 1;
          else
            return 2;
        case ScaleFactor.Hour6:
        case ScaleFactor.Hour4:
        case ScaleFactor.Hour3:
          if (step > 4)
            return 1;
          else if (step == 4)
            return 2;
          else
            return 5;
        case ScaleFactor.Hour1_3:
          if (step < 6)
            return 12;
          else if (step > 31)
            return 1;
          else if (step > 11)
            return 3;
          else
            return 6;
        case ScaleFactor.Hour1_4:
          if (step < 6)
            return 12;
          else if (step > 39)
            return 1;
          else if (step > 19)
            return 2;
          else if (step > 9)
            return 4;
          else
            return 8;
        case ScaleFactor.Min15:
          if (step < 5)
            return 12 / step;
          else if (step > 9)
            return 1;
          else
            return 2;
        case ScaleFactor.Min5:
          if (step == 1)
            return 4;
          else if (step == 2)
            return 3;
          else if (step == 3)
            return 2;
          else
            return 1;
        case ScaleFactor.Min:
          if (step == 1)
            return 30;
          else if (step > 5)
            return 5;
          else if (step > 3)
            return 10;
          else
            return 15;
        case ScaleFactor.Sec15:
          if (step == 1)
            return 10;
          else if (step < 4)
            return 5;
          else if (step > 8)
            return 1;
          else if (step > 5)
            return 2;
          else
            return 3;
        case ScaleFactor.Sec5:
          if (step == 1)
            return 3;
          else if (step == 2)
            return 2;
          else
            return 1;
        case ScaleFactor.Sec:
          if (step == 1)
            return 70;
          else if (step == 2)
            return 20;
          else if (step == 3)
            return 15;
          else if (step < 8)
            return 10;
          else
            return 5;
        case ScaleFactor.MSec200:
          if (step < 2)
            return 10;
          else if (step > 8)
            return 1;
          else if (step > 4)
            return 2;
          else
            return 5;
        case ScaleFactor.MSec100:
          if (step == 1)
            return 5;
          else if (step == 2)
            return 3;
          else if (step == 3)
            return 2;
          else
            return 1;
        case ScaleFactor.MSec20:
          if (step == 1)
            return 1200;
          else if (step > 8)
            return 100;
          else if (step > 5)
            return 200;
          else
            return 500;
        case ScaleFactor.MSec10:
          if (step < 2)
            return 500;
          else if (step > 9)
            return 50;
          else if (step > 4)
            return 100;
          else
            return 200;
        case ScaleFactor.MSec:
          if (step == 1)
            return 50;
          else if (step > 15)
            return 5;
          else if (step > 4)
            return 10;
          else
            return 20;
      }
      return 0;
    }

    #region Sliders

    private void _drawSlider(Graphics graphics, DateTime time, Color color) {

      int x = _timeToX(time);

      // Markers up to 4 pixels off either edge are still drawn, since the marker is 8 pixels wide
      // and would otherwise vanish while half visible.
      if ((x >= -4) && (x <= Width + 4)) {
        _drawSlider(graphics, x, scaleHeight, color);

        using (Pen linepen = new Pen(Color.Gray)) {
          linepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
          // The dashed line starts just below the marker tip and runs to the bottom of the
          // control.
          graphics.DrawLine(linepen, x, scaleHeight + 9, x, Height);
        }
      }
    }
    /// <summary>
    /// Draws an 8-pixel-wide pointer whose tip is 7 pixels below y and whose body reaches 9 pixels
    /// above. It is filled with the slider's colour, then given white left and top edges and a gray
    /// right edge for a raised look.
    /// </summary>
    private void _drawSlider(Graphics graphics, int x, int y, Color color) {
      using (Pen p = new Pen(Color.Black)) {
        Point p1 = new Point(x, y + 7),
        p2 = new Point(x - 4, y + 3),
        p3 = new Point(x - 4, y - 9),
        p4 = new Point(x + 4, y - 9),
        p5 = new Point(x + 4, y + 3);
        Point[] pt = { p1, p2, p3, p4, p5 };

        graphics.DrawPolygon(p, pt);

        using (SolidBrush b = new SolidBrush(color))
          graphics.FillPolygon(b, pt);

        p.Color = Color.White;

        p1 = new Point(x - 1, y + 6);
        p2 = new Point(x - 4, y + 3);
        p3 = new Point(x - 4, y - 9);
        p4 = new Point(x + 4, y - 9);
        p5 = new Point(x + 4, y + 3);
        Point[] pp = { p2, p2, p3, p4, p5 };

        graphics.DrawLines(p, pp);

        p.Color = Color.Gray;

        p1 = new Point(x + 3, y - 8);
        p2 = new Point(x + 3, y + 3);
        p3 = new Point(x, y + 6);
        Point[] lp = { p1, p2, p3 };

        graphics.DrawLines(p, lp);
      }
    }
    /// <summary>
    /// Add a slider in order of its time.
    /// </summary>
    /// <param name="t">Time of slider</param>
    /// <param name="color">Color of slider</param>
    /// <param name="tag">Tag number of slider</param>
    private void _addSlider(DateTime t, Color color, int tag) {
      // A slider with the same time as an existing one is placed after it, because insertSlider
      // inserts only before a strictly later time.
      Slider s = new Slider();
      s.time = t;
      s.color = color;
      s.tag = tag;
      insertSlider(s);
    }

    /// <summary>
    /// Insert a slider to list by its time property.
    /// </summary>
    /// <param name="s">Slider</param>
    private void insertSlider(Slider s) {
      // Linear search for the first slider with a later time keeps the list ascending.
      for (int i = 0; i < sliders.Count; i++)
        if (sliders[i].time > s.time) {
          sliders.Insert(i, s);
          return;
        }
      sliders.Add(s);
    }

    /// <summary>
    /// Check if it is a slider hit by a mouse cursor
    /// </summary>
    /// <param name="x">X-coordintate of mouse cursor</param>
    /// <param name="y">Y-coordintate of mouse cursor</param>
    /// <returns>Return index of slider, if a slider is hit, otherwise -1</returns>
    private int _isSliderHit(int x, int y) {
      // Only a band from 10 pixels above to 8 pixels below the scale's bottom edge counts, and
      // only while sliders are shown. Horizontally the pointer must be within 3 pixels of the
      // marker.
      if ((showSliders) && (y > scaleHeight - 10) && (y < scaleHeight + 8))
        for (int i = sliders.Count - 1; i >= 0; i--)
          if (Math.Abs(x - _timeToX(sliders[i].time)) < 4)
            return i;
      return -1;
    }

    private void _moveSlider(int sliderIndex, DateTime newPos) {
      if (SliderMove != null) {
        MoveSliderEventArgs a = new MoveSliderEventArgs(sliders[sliderIndex], newPos);
        SliderMove(this, a);
        if (a.Cancel)
          return;
      }
      // Removing and reinserting keeps the list ordered by time after the change, so the slider's
      // index can differ afterwards.
      Slider s = sliders[sliderIndex];
      sliders.RemoveAt(sliderIndex);
      s.time = newPos;
      insertSlider(s);
    }
    #endregion
    #endregion

    #region System overrides

    /// <summary>
    /// Nothing is painted while a batch is open; the batch's final EndUpdate calls Refresh, which
    /// paints once.
    /// </summary>
    private void _onPaint(PaintEventArgs e) { if (updateCount == 0) draw(e.Graphics); }
    private void _onMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      // Taking focus on click lets the key handling enabled by IsInputKey reach this control.
      Focus();
      // A double click never starts a drag and never focuses a node.
      if (e.Clicks == 2) {
        if (showSliders && (e.Y < scaleHeight))
          if (sliders.Count > 0) {
            DateTime t = _xtoTime(e.X);
            t = roundTime(t, scaleFactor);
            return;
          }
      } else {
        // A single click first checks for a slider; if none is hit, a click below the scale
        // focuses the tree node in that row.
        sliderMoving = _isSliderHit(e.X, e.Y);
        if (sliderMoving != -1) {
          bool b = true;
          if (PreSliderMove != null) {
            PreMoveSliderEventArgs ea = new PreMoveSliderEventArgs(sliders[sliderMoving], e.Button);
            PreSliderMove(this, ea);
            b = !ea.Cancel;
          }

          if (b) {
            // The cursor is confined to a 16-pixel band around the scale's bottom edge for the
            // drag, so the slider cannot be dragged off the strip vertically; mouse-up releases
            // the clip.
            Cursor.Clip = new Rectangle(PointToScreen(new Point(0, scaleHeight - 8)), new Size(Width - 2, 16));
            _x = e.X;
            // The drag is shown only as a reversible line; the slider itself does not move until
            // mouse-up.
            XorLine(e.X);
          } else
            sliderMoving = -1;
        } else {
          if ((e.Y > scaleHeight) && (tree != null)) {
            // The row lookup uses y relative to the top of the rows, which begin at scaleHeight.
            ksNode n = tree.GetNodeAt(e.Y - scaleHeight);
            if (n != null)
              n.Focused = true;
          }
        }
      }
    }
    private void _onMouseUp(MouseEventArgs e) {
      if (sliderMoving != -1) {
        BeginUpdate();
        // Releases the drag clip by clipping to the whole primary screen.
        Cursor.Clip = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
        // The slider takes the exact time under the pointer, not a rounded one. The surrounding
        // batch repaints once after the move, which also removes the reversible line.
        DateTime t = _xtoTime(e.X);
        _moveSlider(sliderMoving, t);
        sliderMoving = -1;
        EndUpdate();
      }
      base.OnMouseUp(e);
    }
    private void _onMouseMove(MouseEventArgs e) {
      base.OnMouseMove(e);
      if (sliderMoving != -1) {
        // Erases the line at the previous x by drawing it again, then draws it at the new
        // position.
        XorLine(_x);
        _x = e.X;
        XorLine(_x);
      }
    }

    #endregion



  }
}
