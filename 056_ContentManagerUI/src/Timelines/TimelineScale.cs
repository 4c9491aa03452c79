/*
 * Maps dates linearly onto a pixel width between StartDate and EndDate and draws a ruler of units
 * across it. Subclasses supply the unit length at a date, truncation to a unit start and the
 * captions. LeftAt and DateTimeAt convert in each direction, and IterateUnits yields unit starts
 * that DrawUnits turns into grid lines, captions and a highlight on the current unit.
 */
using System;
using System.Drawing;
using ContentManager.Util;

namespace ContentManager.UI.Timelines;

public abstract class TimelineScale
{
    protected TimelineScale()
    {
        // The field initializer has already created _format; captions are centred both ways and
        // kept on one line.
        _format.Alignment = StringAlignment.Center;
        _format.FormatFlags |= StringFormatFlags.NoWrap;
        _format.LineAlignment = StringAlignment.Center;
    }

    private int _minPixelsPerUnit = 20;
    private int _maxPixelsPerUnit = 100;
    private readonly StringFormat _format = new();

    public abstract long TicksPerUnit(DateTime dt);
    protected abstract string LongCaption(DateTime dt);
    protected abstract string ShortCaption(DateTime dt);
    protected abstract DateTime Truncate(DateTime dt);

    public long TicksPerUnit()
    {
        return TicksPerUnit(StartDate);
    }

    /// <summary>
    /// Example: a width of 700 over 7 days with one-day units gives 100; the long arithmetic
    /// truncates fractions.
    /// </summary>
    public int PixelsPerUnit(int width, DateTime startDate, DateTime endDate)
    {
        var timeSpan = endDate - startDate;
        return (int)(width * TicksPerUnit(startDate) / timeSpan.Ticks);
    }

    public int PixelsPerUnit(int width)
    {
        return PixelsPerUnit(width, StartDate, EndDate);
    }

    public bool UseLongCaption { get; set; }

    public DateTime StartDate { get; set; } = DateTime.Now;
    public DateTime EndDate { get; set; }

    public int MinPixelsPerUnit
    {
        get => _minPixelsPerUnit;
        set
        {
            if (value <= 0) 
            {
                return;
            }

            _minPixelsPerUnit = value;
        }
    }

    public int MaxPixelsPerUnit
    {
        get => _maxPixelsPerUnit;
        set
        {
            // Also rejected when below the current minimum, so when lowering both limits, the
            // minimum must be set first.
            if (value <= 0 || value < MinPixelsPerUnit) 
            {
                return;
            }

            _maxPixelsPerUnit = value;
        }
    }

    private void DrawCaption(Graphics g, DateTime dt, Font font, Brush brush, RectangleF rect)
    {
        string caption;
        if (UseLongCaption)
        {
            caption = LongCaption(dt);
            // Falls back to the short caption when the long one is wider than the unit's box.
            if (g.MeasureString(caption, font).Width > rect.Width)
            {
                caption = ShortCaption(dt);
            }
        }
        else
        {
            caption = ShortCaption(dt);
        }
        g.DrawString(caption, font, brush, rect, _format);
    }

    public int LeftAt(DateTime dt, int width)
    {
        // Example: a 10-day span with dt 2.5 days after StartDate and a width of 400 gives 0.25 ×
        // 400 = 100; dates before StartDate give negative offsets.
        var position = (double) (dt - StartDate).Ticks / (EndDate - StartDate).Ticks;
        return (int)Math.Truncate(width * position);
    }

    public DateTime DateTimeAt(int left, int width)
    {
        // Inverse of LeftAt: a 10-day span over 400 px maps left 100 back to 2.5 days after
        // StartDate.
        var position = (double) (EndDate - StartDate).Ticks / width;
        var delta = (long)Math.Truncate(left * position);
        return StartDate.AddTicks(delta);
    }

    public delegate void UnitIteration(DateTime dt, int x);

    public void IterateUnits(int left, int right, UnitIteration onUnit)
    {
        var width = right - left;
        var end = DateTimeAt(width, width);
        // Starts at the truncated StartDate, so the first unit can begin left of the row at a
        // negative x; each step adds the current unit's own length.
        for (var dt = Truncate(StartDate); dt <= end; dt = dt.AddTicks(TicksPerUnit(dt)))
        {
            var x = LeftAt(dt, width);
            onUnit?.Invoke(dt, x);
        }
    }

    public void DrawUnits(Graphics g, Font font, Pen pen, Brush foreBrush, Rectangle rect, Brush highlightNowBrush, Brush highlightNowForeBrush)
    {
        var now = TimeSource.Current.Now;
        IterateUnits(rect.Left, rect.Right, (dt, offset) =>
        {
            var x = rect.Left + offset;
            // The caption box spans one PixelsPerUnit width from the unit start, clipped to rect;
            // that width uses the unit length at StartDate.
            var captionRect = RectangleF.FromLTRB(Math.Max(x, rect.Left), rect.Top, Math.Min(x + PixelsPerUnit(rect.Width), rect.Right), rect.Bottom);
            // The unit is current when now lies within its span, with both ends inclusive.
            var highlight = dt <= now && now <= dt.AddTicks(TicksPerUnit(dt));
            if (highlight && highlightNowBrush != null)
            {
                g.FillRectangle(highlightNowBrush, captionRect);
            }
            g.DrawLine(pen, x, rect.Top, x, rect.Bottom);
            g.DrawLine(pen, x, rect.Top, captionRect.Right, rect.Top);
            DrawCaption(g, dt, font, highlight && highlightNowForeBrush != null ? highlightNowForeBrush : foreBrush, captionRect);
        });
    }
}
