/*
 * Provides a Windows Forms control that paints a stack of fixed-height rows under a top-docked
 * scale control, colours each row's background by time unit, and draws a vertical line at the time
 * source's current time. Changes and zooms on the scale mark the rows dirty and post a window
 * message to the control's own handle; when that message arrives, WndProc runs UpdateRows, which
 * raises NeedItems once for each row that fits on screen. Each paint first asks handlers for the
 * visible row count, then draws grid lines, row backgrounds with their contents, and the now line,
 * in that order. Pressing the left button on the now line starts a drag that shows a dashed
 * preview line and a tooltip; releasing the button sets the time source's now to that position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ContentManager.UI.Utilities;
using ContentManager.Util;

namespace ContentManager.UI.Timelines;

public class Timeline : Control
{
    /// <summary>
    /// Grows lazily in IterateRows to as many rows as fit the display and is never shrunk there, so
    /// handlers can index rows by position.
    /// </summary>
    private readonly List<TimelineRow> _rows = new();
    /// <summary>
    /// Set when row contents must be fetched again; UpdateRows clears it only after raising
    /// NeedItems for every visible row.
    /// </summary>
    private bool _rowsDirty;
    private IContainer components;

    private bool _showGridLines = true;
    public bool ShowGridLines
    {
        get => _showGridLines;
        set
        {
            _showGridLines = value;
            Invalidate();
        }
    }

    #region Rows visual attributes

    private int _rowHeight = 16;

    public int RowHeight
    {
        get => _rowHeight;
        set
        {
            _rowHeight = value;
            Invalidate();
        }
    }

    private int _rowSpacing = 1;

    public int RowSpacing
    {
        get => _rowSpacing;
        set
        {
            _rowSpacing = value;
            Invalidate();
        }
    }

    /// <summary>
    /// Used for even time units in populated even rows; DrawRowBackground picks brushes by row
    /// parity and population, then by unit parity.
    /// </summary>
    private Color _backColorEvenEven = Color.FromArgb(245, 246, 246);
    public Color BackColorEvenEven
    {
        get => _backColorEvenEven;
        set
        {
            _backColorEvenEven = value;
            RecreateItemBrushes();
        }
    }

    private Color _backColorEvenOdd = Color.FromArgb(245, 246, 246);
    public Color BackColorEvenOdd
    {
        get => _backColorEvenOdd;
        set
        {
            _backColorEvenOdd = value;
            RecreateItemBrushes();
        }
    }

    private Color _backColorOddEven = Color.FromArgb(234, 236, 237);
    public Color BackColorOddEven
    {
        get => _backColorOddEven;
        set
        {
            _backColorOddEven = value;
            RecreateItemBrushes();
        }
    }

    private Color _backColorOddOdd = Color.FromArgb(234, 236, 237);
    public Color BackColorOddOdd
    {
        get => _backColorOddOdd;
        set
        {
            _backColorOddOdd = value;
            RecreateItemBrushes();
        }
    }
    #endregion Rows visual attributes

    #region Highlighting the time now

    public Color HighlightNowColor
    {
        get => TimelineScaleControl.HighlightNowColor;
        set => TimelineScaleControl.HighlightNowColor = value;
    }

    public Color HighlightNowForeColor
    {
        get => TimelineScaleControl.HighlightNowForeColor;
        set => TimelineScaleControl.HighlightNowForeColor = value;
    }
    #endregion Highlighting the time now

    #region Construction

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<TimelineRow> Rows
    {
        get => _rows;
        // A null value just empties the list without marking it dirty; a non-null value needs a
        // NeedItems pass to fill the new rows.
        set {
            _rows.Clear();
            if (value is not null) {
                _rows.AddRange(value);
                _rowsDirty = true;
            }
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TimelineScaleControl TimelineScaleControl { get; } = new();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The four background brushes are GDI objects owned by this control, so they are
            // released here.
            DisposeItemBrushes();
            components?.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeScaleControl()
    {
        TimelineScaleControl.SuspendLayout();
        TimelineScaleControl.Anchor
            = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
        TimelineScaleControl.BorderColor = Color.Gainsboro;
        TimelineScaleControl.Dock = DockStyle.Top;
        TimelineScaleControl.ForeColor = Color.Black;
        TimelineScaleControl.Location = new Point(0, 0);
        // Both scale events funnel into RefreshRows.
        TimelineScaleControl.Change += ScaleControl_Change;
        TimelineScaleControl.Zoom += ScaleControl_Zoom;
        TimelineScaleControl.ResumeLayout();
    }

    private void RefreshRows()
    {
        Invalidate(false);
        // While the scale is being dragged only a repaint happens; row contents are refetched only
        // on changes that arrive while no drag is in progress.
        if (!TimelineScaleControl.Dragging)
        {
            InvalidateRows();
            UpdateRows();
        }
    }

    private void ScaleControl_Zoom(object sender, EventArgs e) => RefreshRows();

    private void ScaleControl_Change(object sender, EventArgs e) => RefreshRows();

    public Timeline()
    {
        // InitializeComponent must run first because it creates the container and hooks
        // VisibleChanged; the brushes are then created before any paint can use them.
        InitializeComponent();
        CustomInitializeComponent();
        InitializeScaleControl();
        Controls.Add(TimelineScaleControl);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // A zero-width control is skipped so that the first real layout sets the initial range,
        // which is seven days from the wall-clock now.
        if (ClientSize.Width > 0)
        {
            if (!_loaded)
            {
                _loaded = true;
                var now = DateTime.Now;
                TimelineScaleControl.SetStartAndEndDate(now, now.AddDays(7));
            }

            // Picks up any dirty state left when no handle existed to receive the posted update
            // message.
            UpdateRows();
        }
    }

    private void CustomInitializeComponent()
    {
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.ResizeRedraw, true);
        CreateItemBrushes();
        DoubleBuffered = true;
    }

    public event EventHandler<NeedItemsEventArgs> NeedItems;

    /// <SUMMARY>
    /// Called when the timeline needs items for the specified row
    /// </SUMMARY>
    protected virtual void OnNeedItems(int rowIndex)
    {
        // Only the row index is passed; handlers are expected to fill the row in Rows at that
        // index.
        NeedItems?.Invoke(this, new NeedItemsEventArgs(rowIndex));
    }

    public event EventHandler<NeedRowCountEventArgs> NeedVisibleRowCount;

    protected virtual void OnNeedVisibleRowCount(NeedRowCountEventArgs e)
    {
        NeedVisibleRowCount?.Invoke(this, e);
    }
    #endregion Construction

    #region Painting
    private Rectangle TimelineItemBounds
    {
        get
        {
            // Spans the area below the scale control, where the grid and rows are painted.
            return Rectangle.FromLTRB(DisplayRectangle.Left, TimelineScaleControl.Bottom, DisplayRectangle.Right, DisplayRectangle.Bottom);
        }
    }

    private Rectangle RowBounds(int index)
    {
        // Example: scale bottom 30, RowHeight 16, RowSpacing 1, index 2 gives top 30 + 17 * 2 = 64
        // and bottom 81, so each rectangle is one pixel taller than RowHeight.
        int rowTop = TimelineScaleControl.Bottom + (RowHeight + RowSpacing) * index;
        return Rectangle.FromLTRB(DisplayRectangle.Left, rowTop, DisplayRectangle.Right, rowTop + RowHeight + 1);
    }

    private int MaxPopulatedRowIndex()
    {
        // Walks back from the last row to the last one with items; returns -1 when all rows are
        // empty or there are none.
        int index = _rows.Count - 1;
        while (index >= 0 && Rows[index].Count == 0)
        {
            index--;
        }
        return index;
    }

    /// <summary>
    /// -1 means no handler has set a count, so population is judged by row contents instead.
    /// </summary>
    private int _userVisibleRowCount = -1;

    private void GetUserVisibleRowCount()
    {
        // The previous count is passed in, so a handler that does nothing keeps the last value.
        var e = new NeedRowCountEventArgs { RowCount = _userVisibleRowCount };
        OnNeedVisibleRowCount(e);
        _userVisibleRowCount = e.RowCount;
    }

    private void DrawRowBackground(Graphics g, int rowIndex, Rectangle rowBounds)
    {
        Rectangle timelineBounds = TimelineItemBounds;
        bool populatedRow;
        // Example: with no count set and row 4 as the last row with items, rows 0 to 4 count as
        // populated; with a count of 3, only rows 0 to 2 do.
        if (_userVisibleRowCount < 0) {
            populatedRow = rowIndex <= MaxPopulatedRowIndex();
        } else {
            populatedRow = rowIndex < _userVisibleRowCount;
        }

        // Only populated even rows get the EvenEven/OddEven pair; odd rows and unpopulated rows
        // share the EvenOdd/OddOdd pair, so the two pairs alternate down the populated block.
        Brush[] rowBrushes = populatedRow && rowIndex % 2 == 0
                                 ? new[] { _evenEvenBrush, _oddEvenBrush }
                                 : new[] { _evenOddBrush, _oddOddBrush };

        int unitIndex = 0;
        int pixelsPerUnit = TimelineScaleControl.CurrentScale.PixelsPerUnit(timelineBounds.Width);
        TimelineScaleControl.CurrentScale.IterateUnits(timelineBounds.Left, timelineBounds.Right, (DateTime _, int x) =>
        {
            // Each time unit becomes a cell clipped to the item area; the unit index parity picks
            // the first or second brush of the pair.
            Rectangle unitRectangle = Rectangle.FromLTRB(Math.Max(x, 0), rowBounds.Top,
                                      Math.Min(x + pixelsPerUnit, timelineBounds.Right), rowBounds.Bottom);
            Brush brush = unitIndex % 2 == 0 ? rowBrushes[0] : rowBrushes[1];
            g.FillRectangle(brush, unitRectangle);
            unitIndex++;
        });
    }

    private void DrawRow(Graphics g, int rowIndex, Rectangle bounds)
    {
        DrawRowBackground(g, rowIndex, bounds);
        // The background is drawn first so the row's own drawing lands on top of it.
        _rows[rowIndex].Draw(g, bounds);
    }

    private void IterateRows(RowIteration onRow)
    {
        int rowIndex = 0;
        while (true)
        {
            Rectangle rowBounds = RowBounds(rowIndex);
            // Stops at the first row whose top is at or below the display's bottom edge, so a
            // partly visible last row is still included.
            if (rowBounds.Top >= DisplayRectangle.Bottom)
            {
                break;
            }

            if (rowIndex > _rows.Count - 1)
            {
                // Creates any missing row before the callback runs, so callbacks can always index
                // _rows with rowIndex.
                _rows.Add(new TimelineRow(this));
            }

            onRow?.Invoke(rowIndex, rowBounds);

            rowIndex++;
        }
    }
    #endregion Painting

    private void CreateItemBrushes() {
        // ??= only fills missing brushes, which is why RecreateItemBrushes disposes them first;
        // otherwise a colour change would keep the old brush.
        _evenEvenBrush ??= new SolidBrush(BackColorEvenEven);
        _evenOddBrush ??= new SolidBrush(BackColorEvenOdd);
        _oddEvenBrush ??= new SolidBrush(BackColorOddEven);
        _oddOddBrush ??= new SolidBrush(BackColorOddOdd);
    }

    private void RecreateItemBrushes() {
        DisposeItemBrushes();
        CreateItemBrushes();
        Invalidate();
    }

    private void DisposeItemBrushes() {
        if (_evenEvenBrush is not null)
        {
            _evenEvenBrush.Dispose();
            _evenEvenBrush = null;
        }

        if (_evenOddBrush is not null)
        {
            _evenOddBrush.Dispose();
            _evenOddBrush = null;
        }

        if (_oddEvenBrush is not null)
        {
            _oddEvenBrush.Dispose();
            _oddEvenBrush = null;
        }

        if (_oddOddBrush is not null)
        {
            _oddOddBrush.Dispose();
            _oddOddBrush = null;
        }
    }

    private void DrawRows(Graphics g)
    {
        IterateRows((rowIndex, rowBounds) => DrawRow(g, rowIndex, rowBounds));
    }

    private delegate void RowIteration(int rowIndex, Rectangle rowBounds);

    private bool _loaded;
    private Brush _evenEvenBrush;
    private Brush _evenOddBrush;
    private Brush _oddOddBrush;
    private Brush _oddEvenBrush;

    #region Rows content

    public void InvalidateRows()
    {
        // Does nothing while hidden; the VisibleChanged handler calls this again once the control
        // becomes visible.
        if (Visible) {
            _rowsDirty = true;
            // Row contents are fetched later, when the posted message is processed, rather than
            // during this call.
            PostUpdateItemsMessage();
            Invalidate(true);
        }
    }

    #region Update row content

    private void UpdateRows()
    {
        if (_rowsDirty)
        {
            IterateRows((rowIndex, _) => OnNeedItems(rowIndex));
            _rowsDirty = false;
        }
    }

    #endregion Update row content

    private const int WmTimeline = 0x8064;
    #endregion Rows content

    #region Highlighting time now
    private void DrawNowHighlighted(Graphics g)
    {
        DateTime timeNow = TimeSource.Current.Now;
        using (var redPen = new Pen(HighlightNowColor))
        {
            // Maps the time source's current time to an x offset; the line is drawn only when that
            // offset lies within the display width.
            int verticalLeft = TimelineScaleControl.CurrentScale.LeftAt(timeNow, DisplayRectangle.Width);
            if (verticalLeft >= 0 && verticalLeft < DisplayRectangle.Width)
            {
                var top = new Point(verticalLeft, DisplayRectangle.Top);
                var bottom = new Point(verticalLeft, DisplayRectangle.Bottom);
                g.DrawLine(redPen, top, bottom);
            }
        }
    }
    #endregion Highlighting time now

    #region Display grid (lines separating the rows)
    private void DrawGridLines(Graphics g)
    {
        Rectangle rect = TimelineItemBounds;
        using (var pen = new Pen(ForeColor))
        {
            // A vertical line is drawn at each unit boundary across the item area below the scale.
            TimelineScaleControl.CurrentScale.IterateUnits(rect.Left, rect.Right, (_, x) =>
            {
                g.DrawLine(pen, x, rect.Top, x, rect.Bottom);
            });
        }
    }
    #endregion Display grid

    protected override void OnPaint(PaintEventArgs pe)
    {
        pe.Graphics.SetHighQualityRendering();
        // Fetched on every paint so DrawRowBackground sees the current count.
        GetUserVisibleRowCount();
        if (ShowGridLines) {
            DrawGridLines(pe.Graphics);
        }

        DrawRows(pe.Graphics);
        DrawNowHighlighted(pe.Graphics);
        base.OnPaint(pe);

        // The drag preview is drawn after everything else so it stays on top.
        if (_draggingEffectiveLocalTime)
        {
            DrawDraggingEffectiveLocalTime(pe.Graphics);
        }
    }

    #region Effective local time

    private bool _draggingEffectiveLocalTime;

    private bool IsOnEffectiveLocalTimeLine(int x)
    {
        // Within four pixels either side counts as a hit: with the now line at x = 100, x from 96
        // to 104 qualifies.
        return Math.Abs(TimelineScaleControl.CurrentScale.LeftAt(TimeSource.Current.Now, DisplayRectangle.Width) - x) < 5;
    }

    private ToolTip _localTimeToolTip;

    private void StartDraggingLocalTime()
    {
        // Resets both positions so the first mouse move during the drag always counts as a change.
        _lastMouseLocation = _currentMouseLocation = NoLocation;
        if (_localTimeToolTip is null)
        {
            _localTimeToolTip = new ToolTip();
            _localTimeToolTip.Active = true;
            _localTimeToolTip.ToolTipTitle = "Effective Local Time";
        }

        _draggingEffectiveLocalTime = true;
    }

    private void StopDraggingLocalTime()
    {
        _draggingEffectiveLocalTime = false;
        if (_localTimeToolTip is not null)
        {
            _localTimeToolTip.Dispose();
            _localTimeToolTip = null;
        }

        Invalidate();
        // The scale is a separate child control, so it is invalidated separately.
        TimelineScaleControl.Invalidate();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape ends the drag without calling SetNow, so the effective time stays as it was.
        if (e.KeyCode == Keys.Escape && _draggingEffectiveLocalTime)
        {
            StopDraggingLocalTime();
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    protected override void OnDoubleClick(EventArgs e)
    {
        Point mouseLocation = MousePosition;
        Point point = PointToClient(mouseLocation);
        if (IsOnEffectiveLocalTimeLine(point.X))
        {
            // Calls Clear on the time source when the double-click lands on the now line, and ends
            // any drag in progress.
            TimeSource.Current.Clear();
            StopDraggingLocalTime();
        }
        base.OnDoubleClick(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left && IsOnEffectiveLocalTimeLine(e.X))
        {
            StartDraggingLocalTime();
        }
        base.OnMouseDown(e);
    }

    private static readonly Point NoLocation = new(-1, -1);
    private Point _lastMouseLocation = NoLocation;
    private Point _currentMouseLocation = NoLocation;

    private void InvalidateLine(int x)
    {
        // A 3-pixel strip centred on x below the scale, wide enough to cover the 1-pixel dashed
        // line; the whole control and its children are invalidated right after.
        var rectangle = new Rectangle(x - 1, TimelineScaleControl.Bottom, 3, DisplayRectangle.Height);
        Invalidate(rectangle);
        Invalidate(true);
    }

    private void DrawDraggingEffectiveLocalTime(Graphics g)
    {
        // If we are currently dragging the "Effective Local Time", draw the vertical line that represents where the time will
        // be set at when the user releases the mouse button.  The stuff with _current/_last mouse locations makes it so that
        // the line doesn't have a trail of old lines when the user moves the mouse.  We are updating the position of the
        // vertical line based on the current mouse position.  First invalidate the old place that the line was and then
        // update the current position.

        if (_currentMouseLocation != NoLocation)
        {
            var top = new System.Drawing.Point(_currentMouseLocation.X, TimelineScaleControl.Bottom);
            var bottom = new System.Drawing.Point(_currentMouseLocation.X, DisplayRectangle.Bottom);
            using (var pen = new System.Drawing.Pen(HighlightNowColor))
            {
                pen.DashStyle = DashStyle.DashDot;
                g.DrawLine(pen, top, bottom);
            }
            // Remembers where the line was drawn, so the next move can invalidate that strip.
            _lastMouseLocation = _currentMouseLocation;
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (_draggingEffectiveLocalTime)
        {
            // The release position is converted to a time with the same scale mapping as the
            // preview line and tooltip.
            DateTime time = TimelineScaleControl.CurrentScale.DateTimeAt(e.X, DisplayRectangle.Width);
            TimeSource.Current.SetNow(time);
            StopDraggingLocalTime();
        }
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_draggingEffectiveLocalTime)
        {
            // The position is updated only when the X coordinate differs from both the current and
            // the previously drawn position; vertical-only moves cause no repaint.
            if (e.Location.X != _currentMouseLocation.X)
            {
                if (e.Location.X != _lastMouseLocation.X)
                {
                    if (_currentMouseLocation.X != e.X)
                    {
                        _currentMouseLocation = e.Location;
                        // The old strip is invalidated to erase the previous dashed line, and the
                        // new strip so it is drawn.
                        InvalidateLine(_lastMouseLocation.X);
                        InvalidateLine(_currentMouseLocation.X);

                        if (_localTimeToolTip is not null)
                        {
                            DateTime dt = TimelineScaleControl.CurrentScale.DateTimeAt(e.X, DisplayRectangle.Width);
                            // The tooltip sits 4 pixels right and below the cursor and shows the
                            // time under the pointer in the current culture's format.
                            _localTimeToolTip.Show(dt.ToString(CultureInfo.CurrentCulture), this, e.X + 4, e.Y + 4);
                        }
                    }
                }
            }
        }
        else
        {
            if (IsOnEffectiveLocalTimeLine(e.X))
            {
                // Outside a drag, the split cursor shows that pressing here starts dragging the
                // now line.
                Cursor = Cursors.VSplit;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }
        base.OnMouseMove(e);
    }

    private void PostUpdateItemsMessage()
    {
        if (IsHandleCreated)
        {
            // Posting the message instead of calling UpdateRows directly defers it to the message
            // loop; with no handle, the dirty flag stays set for the next UpdateRows.
            PInvoke.PostMessage(Handle, WmUpdateItems, IntPtr.Zero, IntPtr.Zero);
        }
    }
    #endregion Effective local time

    private void Timeline_VisibleChanged(object sender, EventArgs e) => InvalidateRows();

    /// <summary>
    /// Private message id the control posts to its own handle to request a deferred row update.
    /// </summary>
    private const int WmUpdateItems = 0x8065;

    protected override void WndProc(ref Message m)
    {
        // This message is handled here and not passed to the base procedure.
        if (m.Msg == WmUpdateItems)
        {
            UpdateRows();
        }
        else
        {
            base.WndProc(ref m);
        }
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        VisibleChanged += Timeline_VisibleChanged;
    }
}
