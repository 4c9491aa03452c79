/*
 * A Windows Forms control that draws a stack of timeline scale rows and lets the user pan and zoom
 * the date range they show. Every scale in Scales shares one start and end date. ScaleIndex picks
 * the finest row, drawn at the bottom, and VisibleScaleCount rows are drawn from there upward.
 * Range changes go through SetStartAndEndDate, which accepts a range only if some scale can show
 * it within its pixel-per-unit limits, then re-picks the scale and raises Change, and also Zoom
 * when the scale switches. During a mouse or slider drag these events are remembered and raised
 * once more when the drag ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Properties;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Timelines;

public class TimelineScaleControl : Control
{
    /// <summary>
    /// Set when a zoom or a range change happens during a drag, so that DoneDragging can raise Zoom
    /// or Change once more after the button is released.
    /// </summary>
    bool _zoomedWhileDragging = false;
    bool _changedWhileDragging = false;

    /// <summary>
    /// Pixel-per-unit ceiling for the finest scale; CheckMaxPixelsPerUnit derives every coarser
    /// scale's ceiling from it.
    /// </summary>
    const int MaxPixelsPerUnit = 150;

    ContextMenuStrip _contextMenuStrip;
    ToolStripTrackBar _toolStripTrackBar;
    TimelineScaleZoomControl _zoomControl;

    /// <summary>
    /// Client width at the previous resize, null until the first one; OnResize stretches the range
    /// in proportion to the change from this width.
    /// </summary>
    int? _lastWidth;
    /// <summary>
    /// Mouse position at the previous drag move, or null when the next move should only record a
    /// starting point.
    /// </summary>
    Point? _lastDragLocation;

    System.ComponentModel.IContainer components = null;
    Button zoomButton;

    public bool Dragging { get; private set; } = false;

    #region Scale Stuff

    int _visibleScaleCount = 2;
    /// <summary>
    /// Can be no larger than the number of scales.
    /// </summary>
    public int VisibleScaleCount
    {
        get
        {
            return _visibleScaleCount;
        }
        set
        {
            // Zero, negatives and counts above Scales.Count are ignored. If the current index
            // would leave too few rows above it, the control zooms to the highest index that still
            // fits: with 14 scales, a count of 3 and index 12, it moves to index 11.
            if (0 < value && value <= Scales.Count)
            {
                _visibleScaleCount = value;
                if (ScaleIndex > Scales.Count - value)
                {
                    DoZoom(Scales.Count - value);
                }
                Invalidate();
            }
        }
    }

    /// <summary>
    /// Ignores an unchanged index and any index that would push the top visible row past the end of
    /// Scales. Zoom is raised at once; during a drag the flag makes DoneDragging raise it a second
    /// time.
    /// </summary>
    protected virtual void DoZoom(int newScaleIndex)
    {
        if (ScaleIndex != newScaleIndex && 0 <= newScaleIndex && newScaleIndex <= Scales.Count - _visibleScaleCount)
        {
            ScaleIndex = newScaleIndex;
            InitializeCurrentScale();
            Invalidate(false);

            if (Dragging)
            {
                _zoomedWhileDragging = true;
            }
            OnZoom();
        }
    }

    /// <summary>
    /// Walks from the coarsest scale down and returns the first index whose pixels per unit, for
    /// this range at the current width, fall inside that scale's limits. It returns -1 when no
    /// scale fits or the control has no width yet.
    /// </summary>
    protected virtual int ApplicableScaleIndex(DateTime newStartDate, DateTime newEndDate)
    {
        if (DisplayRectangle.Width == 0)
        {
            return -1;
        }
        int index = Scales.Count - 1;
        while (index >= 0)
        {
            TimelineScale scale = Scales[index];
            int ppu = scale.PixelsPerUnit(DisplayRectangle.Width, newStartDate, newEndDate);
            if (scale.MinPixelsPerUnit <= ppu && ppu <= scale.MaxPixelsPerUnit)
            {
                break;
            }

            index--;
        }

        return index;
    }

    protected virtual void CheckZoom()
    {
        int newIndex = ApplicableScaleIndex(CurrentScale.StartDate, CurrentScale.EndDate);
        // An index too high to leave VisibleScaleCount rows is clamped down. A -1 result is passed
        // on to DoZoom, which ignores it.
        if (newIndex > Scales.Count - _visibleScaleCount)
        {
            newIndex = Scales.Count - _visibleScaleCount;
        }
        if (newIndex != ScaleIndex)
        {
            DoZoom(newIndex);
        }
    }

    protected virtual bool CanSetStartAndEndDate(DateTime newStartDate, DateTime newEndDate)
    {
        int scaleIndex = ApplicableScaleIndex(newStartDate, newEndDate);
        // A range is allowed only if a fitting scale exists and that scale still leaves room for
        // VisibleScaleCount rows.
        return 0 <= scaleIndex && scaleIndex <= Scales.Count - _visibleScaleCount;
    }

    protected virtual void DoChange()
    {
        if (Dragging)
        {
            _changedWhileDragging = true;
        }
        OnChange();
    }

    protected virtual void ForceStartAndEndDate(DateTime newStartDate, DateTime newEndDate)
    {
        // Writes the range into every scale so that all rows stay aligned. The scale is re-picked
        // before Change is raised, so Change handlers already see the new ScaleIndex.
        foreach (TimelineScale s in Scales)
        {
            s.StartDate = newStartDate;
            s.EndDate = newEndDate;
        }
        Invalidate(false);

        CheckZoom();
        DoChange();
    }

    public virtual void SetStartAndEndDate(DateTime newStartDate, DateTime newEndDate)
    {
        // A range that no scale can show is dropped silently; the caller gets no error and the
        // dates stay as they were.
        if (CanSetStartAndEndDate(newStartDate, newEndDate))
        {
            ForceStartAndEndDate(newStartDate, newEndDate);
        }
    }

    public virtual DateTime StartDate
    {
        get
        {
            return CurrentScale.StartDate;
        }
        protected set
        {
            // Moves the whole window by the start's shift and keeps its length: 10:00 to 10:30
            // with a new start of 10:05 becomes 10:05 to 10:35.
            DateTime newEndDate = EndDate + (value - StartDate);
            SetStartAndEndDate(value, newEndDate);
        }
    }

    public virtual DateTime EndDate
    {
        get
        {
            return CurrentScale.EndDate;
        }
        set
        {
            // Shifts the start by the same amount the end moves, so setting EndDate pans the range
            // instead of resizing it.
            DateTime newStartDate = StartDate + (value - EndDate);
            SetStartAndEndDate(newStartDate, value);
        }
    }

    double TicksPerPixel
    {
        get
        {
            // Ticks in one unit of the current scale divided by the pixels that unit takes at the
            // current width; the 1.0 factor keeps the division in floating point.
            return 1.0 * CurrentScale.TicksPerUnit() / CurrentScale.PixelsPerUnit(ClientSize.Width);
        }
    }

    public void CenterOn(DateTime value)
    {
        // Half the client width, in ticks. Setting StartDate this far before the value keeps the
        // span and puts the value in the middle of the control.
        long offset = Convert.ToInt64(TicksPerPixel * ClientSize.Width / 2);
        DateTime newStartDate = value - TimeSpan.FromTicks(offset);
        StartDate = newStartDate;
    }

    public List<TimelineScale> Scales { get; } = new List<TimelineScale>();

    public int ScaleIndex { get; private set; }

    public TimelineScale CurrentScale
    {
        get
        {
            return Scales[ScaleIndex];
        }
    }

    #endregion

    #region Colors

    public Color BorderColor { get; set; } = Color.Gainsboro;
    public Color HighlightNowColor { get; set; } = Color.FromArgb(52, 60, 77);
    public Color HighlightNowForeColor { get; set; } = Color.White;

    #endregion

    public TimelineScaleControl()
    {
        // Scales are built first so that CurrentScale is valid before any resize. zoomButton
        // exists only after InitializeComponent, so it is added to Controls afterwards.
        InitializeScales();
        InitializeComponent();

        Controls.Add(zoomButton);
        InitializeContextMenu();

        // UserPaint and ResizeRedraw make the control repaint fully on every size change, and
        // double buffering draws each frame off screen first.
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.ResizeRedraw, true);
        DoubleBuffered = true;


        CustomInitializeComponent();
    }

    void InitializeContextMenu()
    {
        _contextMenuStrip = new ContextMenuStrip();
        _contextMenuStrip.Opening += ContextMenuStrip1_Opening;
        _contextMenuStrip.Opened += ContextMenuStrip1_Opened;
        ContextMenuStrip = _contextMenuStrip;

        _zoomControl = new TimelineScaleZoomControl();
        _zoomControl.MouseDown += ZoomControl_MouseDown;
        _zoomControl.MouseUp += ZoomControl_MouseUp;
        _toolStripTrackBar = new ToolStripTrackBar(_zoomControl);
        _contextMenuStrip.Items.Add(_toolStripTrackBar);
    }
    private void ZoomControl_MouseUp(object sender, MouseEventArgs e)
    {
        DoneDragging();
    }
    /// <summary>
    /// Pressing the slider counts as a drag, so range changes it causes are raised once more when
    /// it is released.
    /// </summary>
    private void ZoomControl_MouseDown(object sender, MouseEventArgs e)
    {
        Dragging = true;
    }

    protected virtual void InitializeScales()
    {
        Scales.Add(new MillisecondScale());
        Scales.Add(new FrameScale());
        Scales.Add(new SecondScale());
        Scales.Add(new TenSecondScale());
        Scales.Add(new MinuteScale());
        Scales.Add(new TenMinuteScale());
        Scales.Add(new HourScale());
        Scales.Add(new DayScale());
        Scales.Add(new WeekScale());
        Scales.Add(new MonthScale());
        Scales.Add(new QuarterScale());
        Scales.Add(new YearScale());
        Scales.Add(new DecadeScale());
        Scales.Add(new TwentyYearScale());

        // Limits are set before the first scale is chosen, because scale selection compares
        // against them.
        CheckMaxPixelsPerUnit();

        // Starts on the finest scale and copies its end date to every scale.
        ScaleIndex = 0;
        InitializeCurrentScale();
        foreach (var s in Scales)
        {
            s.EndDate = CurrentScale.EndDate;
        }

    }

    void CheckMaxPixelsPerUnit()
    {
        // Each coarser scale's ceiling is the width one of its units has when the previous scale
        // sits at its minimum, so the ranges of neighbouring scales meet. For example, a previous
        // minimum of 10 pixels per unit and a unit ten times longer give a ceiling of 100.
        TimelineScale s = Scales[0];
        s.MaxPixelsPerUnit = MaxPixelsPerUnit;
        for (int i = 1; i < Scales.Count; i++)
        {
            TimelineScale scale = Scales[i];
            scale.MaxPixelsPerUnit = (int)(s.MinPixelsPerUnit * scale.TicksPerUnit() / s.TicksPerUnit());
            s = scale;
        }
    }

    protected virtual void InitializeCurrentScale()
    {
        // Every other row shows long captions.
        foreach (var scale in Scales)
        {
            scale.UseLongCaption = true;
        }
        // This is what we want for the current scale.
        CurrentScale.UseLongCaption = false;
    }

    private void ContextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // The slider is set to a third of the control's width, but never less than 300 pixels,
        // each time the menu opens.
        _zoomControl.Width = Math.Max(Width / 3, 300);
    }
    private void ContextMenuStrip1_Opened(object sender, EventArgs e)
    {
        // Attaching on every open makes the slider subscribe to Change and read the current zoom.
        // The setter unsubscribes first, so handlers don't pile up.
        _zoomControl.TimelineScaleControl = this;
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);

        // Zero sizes are skipped, so _lastWidth is never zero when it is divided by below.
        if (ClientSize.Width > 0 && ClientSize.Height > 0)
        {
            long offset;
            DateTime newEndDate;
            if (!_lastWidth.HasValue)
            {
                newEndDate = EndDate;
            }
            else
            {
                // Stretches the end in proportion to the width change so each pixel keeps its
                // share of time: a 40-minute span going from 400 to 600 pixels gains 40 × 200 /
                // 400 = 20 minutes.
                offset = ((EndDate - StartDate).Ticks * (ClientSize.Width - _lastWidth.Value)) / _lastWidth.Value;
                newEndDate = EndDate.AddTicks(offset);
            }

            // If no scale accepts the new range, the dates are kept, but _lastWidth is still
            // updated.
            SetStartAndEndDate(StartDate, newEndDate);

            _lastWidth = ClientSize.Width;
        }

        zoomButton.Location = new Point(0, 1);
        // The zoom button is a square as tall as the control, minus one pixel above and one below.
        zoomButton.Size = new Size(ClientSize.Height - 2, ClientSize.Height - 2);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            Dragging = true;
        }
        base.OnMouseDown(e);
    }

    void DoneDragging()
    {
        Dragging = false;
        _lastDragLocation = null;

        if (_zoomedWhileDragging)
        {
            _zoomedWhileDragging = false;
            OnZoom();
        }
        if (_changedWhileDragging)
        {
            _changedWhileDragging = false;
            OnChange();
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            DoneDragging();
        }
        base.OnMouseUp(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        _lastDragLocation = null;
        base.OnMouseLeave(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        CheckCursor(e.Modifiers);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        CheckCursor(e.Modifiers);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (e.Button == MouseButtons.Left)
        {
            if (_lastDragLocation != null)
            {
                // Dragging right moves the range earlier: a dx of +10 at 1000 ticks per pixel
                // gives a delta of -10000 ticks. With Ctrl held, start and end move in opposite
                // directions, so the same drag widens the range by 20000 ticks instead of panning
                // it.
                int dx = e.Location.X - _lastDragLocation.Value.X;
                TimeSpan visibleTimeRange = CurrentScale.EndDate - CurrentScale.StartDate;
                double ticksPerPixel = (double)visibleTimeRange.Ticks / DisplayRectangle.Width;
                long delta = (long)Math.Truncate(-dx * ticksPerPixel);
                SetStartAndEndDate(StartDate.AddTicks(delta), (ModifierKeys & Keys.Control) == Keys.Control ? EndDate.AddTicks(-delta) : EndDate.AddTicks(delta));
                // Repaints at once, so the scale follows the mouse instead of waiting for queued
                // paint messages.
                this.Update();
            }

            // Recorded on every move, including the first one, which only sets the starting point.
            _lastDragLocation = e.Location;
        }
    }

    protected virtual void CustomInitializeComponent()
    {
        CheckCursor(ModifierKeys);
    }

    protected virtual void CheckCursor(Keys k)
    {
        // The cursor shows the drag mode: SizeWE for panning, and VSplit while Ctrl is held for
        // zooming.
        Cursor = (k & Keys.Control) == 0 ? Cursors.SizeWE : Cursors.VSplit;
    }

    public event EventHandler Change;
    protected virtual void OnChange()
    {
        Change?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler Zoom;
    protected virtual void OnZoom()
    {
        Zoom?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        UiUtil.SetHighQualityRendering(e.Graphics);
        using (Pen pen = new Pen(BorderColor))
        using (Brush brush = new SolidBrush(ForeColor))
        using (Brush nowBrush = new SolidBrush(HighlightNowColor))
        using (Brush nowForeBrush = new SolidBrush(HighlightNowForeColor))
        {
            // Rows are stacked from the bottom, and each takes a 1/VisibleScaleCount share of the
            // height. The current scale gets the lowest band and the highlight brushes, and
            // coarser scales go above it.
            int rectHeight = DisplayRectangle.Height / _visibleScaleCount;
            Rectangle rect = Rectangle.FromLTRB(DisplayRectangle.Left, DisplayRectangle.Bottom - rectHeight, DisplayRectangle.Right, DisplayRectangle.Bottom);
            for (int i = ScaleIndex; i < ScaleIndex + _visibleScaleCount; i++)
            {
                TimelineScale s = Scales[i];
                bool currentScale = i == ScaleIndex;
                s.DrawUnits(e.Graphics, Font, pen, brush, rect, currentScale ? nowBrush : null, currentScale ? nowForeBrush : null);
                rect.Offset(0, -rectHeight);
            }
            e.Graphics.DrawRectangle(pen, DisplayRectangle);
        }
        base.OnPaint(e);
    }

    void ZoomButton_Click(object sender, EventArgs e)
    {
        _contextMenuStrip.Show(zoomButton, new Point(zoomButton.Left, zoomButton.Bottom));
    }

    private void ZoomButton_MouseEnter(object sender, EventArgs e)
    {
        // Shows the default cursor over the button; leaving it restores the pan or zoom cursor for
        // the current Ctrl state.
        Cursor = Cursors.Default;
    }

    private void ZoomButton_MouseLeave(object sender, EventArgs e)
    {
        CheckCursor(ModifierKeys);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    void InitializeComponent()
    {
        zoomButton = new Button();
        SuspendLayout();
        zoomButton.Cursor = Cursors.Arrow;
        zoomButton.FlatAppearance.BorderSize = 0;
        zoomButton.FlatStyle = FlatStyle.Flat;
        zoomButton.Image = Resources.ZoomHS;
        zoomButton.ImageAlign = ContentAlignment.MiddleCenter;
        zoomButton.Location = new Point(0, 0);
        zoomButton.Margin = new Padding(0);
        zoomButton.Name = "zoomButton";
        zoomButton.Size = new Size(23, 23);
        zoomButton.TabIndex = 0;
        zoomButton.UseVisualStyleBackColor = true;
        zoomButton.Click += ZoomButton_Click;
        zoomButton.MouseEnter += ZoomButton_MouseEnter;
        zoomButton.MouseLeave += ZoomButton_MouseLeave;
        ResumeLayout(false);
    }
}
