/*
 * Draws one schedule row of a timeline. The row keeps its own recurrence and interruption lists,
 * and answers the other IScheduled members with fixed defaults. Draw chooses brushes, then paints
 * recurrences as bars and interruptions as thin markers, mapping between dates and pixels through
 * the owner's current scale. For each kind, one combined work estimate decides whether to walk the
 * actual occurrence dates or to sample dates pixel by pixel. Both paths collect rectangles or
 * regions that are painted in one pass at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ContentManager.UI.Utilities;
using ContentManager.DataModel;
using Graphics = System.Drawing.Graphics;

namespace ContentManager.UI.Timelines;

public class TimelineRow : IScheduled
{
    /// <summary>
    /// Work threshold: above this estimated number of occurrence calculations, drawing samples
    /// pixels instead of walking dates; while dragging, it also divides the row width to size the
    /// pixel buckets.
    /// </summary>
    private const int MaxCalculationsPerRow = 100;

    public Color BackColor { get; set; } = Color.FromArgb(112, Color.YellowGreen);
    public Color BorderColor { get; set; } = Color.YellowGreen;
    /// <summary>
    /// Fixed colour for interruption markers; unlike the row colours, it cannot be set from
    /// outside.
    /// </summary>
    private Color InterruptionColor { get; } = Color.FromArgb(0, 167, 248);

    /// <summary>
    /// Supplies TimelineScaleControl: its CurrentScale converts between dates and pixels, and its
    /// Dragging flag switches drawing to cheaper, hatched output.
    /// </summary>
    private Timeline Owner { get; }

    public TimelineRow(Timeline owner)
    {
        Owner = owner;
    }

    private readonly List<Recurrence> _recurrences = new();
    private readonly List<Interruption> _interruptions = new();

    /// <summary>
    /// Empties both lists, which leaves Count at zero, so the row draws nothing until new schedules
    /// are assigned.
    /// </summary>
    public void ClearLists()
    {
        _recurrences.Clear();
        _interruptions.Clear();
    }

    /// <summary>
    /// From here on, the IScheduled members return fixed values (no variables, no absolute
    /// schedule, no condition, no parent template, an empty id), so the row exposes nothing besides
    /// its two lists; reading Variables throws NotSupportedException.
    /// </summary>
    public IDictionary<string, string> Variables => throw new NotSupportedException();

    public ScheduledInterval AbsoluteSchedule => null;

    public bool HasAbsoluteSchedule => false;

    public IEnumerable<Recurrence> Recurrences
    {
        get => _recurrences;
        // Replaces the contents, not the list object; a null value leaves the row with no
        // recurrences.
        set
        {
            _recurrences.Clear();

            if (value == null)
            {
                return;
            }

            _recurrences.AddRange(value);
        }
    }

    public BooleanValue EffectiveCondition => null;

    public bool TryGetVariableValue(string name, bool includeContext, out string value)
    {
        value = null;
        return false;
    }

    public ScheduledFormatTemplate FindParentTemplate()
    {
        return null;
    }

    public Guid UniqueId => Guid.Empty;

    public bool InheritRecurrences => false;

    public IEnumerable<Interruption> Interruptions
    {
        get => _interruptions;
        // Same replace-in-place rule as Recurrences; null just clears the list.
        set
        {
            _interruptions.Clear();
            if(value == null)
            {
                return;
            }

            _interruptions.AddRange(value);
        }
    }

    public int Count => _recurrences.Count + _interruptions.Count;

    /// <summary>
    /// When set and the timeline is not being dragged, Draw uses this pattern for all three brushes
    /// instead of solid fills.
    /// </summary>
    public HatchStyle? HatchStyle { get; set; }

    public bool HasContent => true;

    /// <summary>
    /// Estimates a pattern's occurrences in the window as half its whole days, capped at that same
    /// figure. Example: a 30-day window gives 15. An OccurrenceCountRange of 5 gives 5, an
    /// EndDateRange ending 10 days after startDate gives 5, an EternalRange gives 15, and any other
    /// range type counts as 1.
    /// </summary>
    private static int EstimatedCalculationCount(DateTime startDate, DateTime endDate, RangePattern r)
    {
        var estimatedCalculationCount = ( endDate - startDate ).Days / 2;
        var recurrenceCount = r.Range switch
        {
            EternalRange => estimatedCalculationCount,
            OccurrenceCountRange => ( (OccurrenceCountRange)r.Range ).Count,
            EndDateRange => ( ( (EndDateRange)r.Range ).EndDate - startDate ).Days / 2,
            _ => 1
        };
        return recurrenceCount > estimatedCalculationCount ? estimatedCalculationCount : recurrenceCount;
    }

    /// <summary>
    /// Same estimate as the RangePattern overload, applied to an interruption's range.
    /// </summary>
    private static int EstimatedCalculationCount(DateTime startDate, DateTime endDate, Interruption i)
    {
        var estimatedCalculationCount = ( endDate - startDate ).Days / 2;
        var recurrenceCount = i.Range switch
        {
            EternalRange => estimatedCalculationCount,
            OccurrenceCountRange => ( (OccurrenceCountRange)i.Range ).Count,
            EndDateRange => ( ( (EndDateRange)i.Range ).EndDate - startDate ).Days / 2,
            _ => 1
        };

        return recurrenceCount > estimatedCalculationCount ? estimatedCalculationCount : recurrenceCount;
    }

    /// <summary>
    /// Sums the estimates over both lists, so DrawRecurrences and DrawInterruptions compare the
    /// same total with MaxCalculationsPerRow and pick the same strategy. Example: over 60 days, an
    /// eternal recurrence adds 30 and an interruption limited to 3 occurrences adds 3, giving 33.
    /// </summary>
    private int EstimatedCalculationCount(DateTime startDate, DateTime endDate)
    {
        var count = 0;

        foreach (var r in Recurrences)
        {
            count += EstimatedCalculationCount(startDate, endDate, r);
        }

        foreach (var i in Interruptions)
        {
            count += EstimatedCalculationCount(startDate, endDate, i);
        }

        return count;
    }

    /// <summary>
    /// Merges rectangles that touch end to end and paints each run. Runs wider than 10 px get a
    /// background fill and an outline, every run gets a left stripe up to 10 px wide in the border
    /// brush, and runs at least 8 px wide use corners of radius 4. Example: a 9 px run becomes a
    /// rounded 9 px stripe with no fill or outline; a 5 px run becomes a plain stripe.
    /// </summary>
    private static void DrawGroupedRectangles(Graphics g, Brush backBrush, Brush borderBrush, Pen borderPen, List<Rectangle> rectangles)
    {
        if (rectangles.Count == 0)
        {
            return;
        }

        // Sorting in place reorders the caller's list; the merge below depends on left-to-right
        // order.
        rectangles.Sort((x, y) => x.Left.CompareTo(y.Left));

        var combined = new List<Rectangle>();
        var current = rectangles.First();

        foreach (var rectangle in rectangles.Skip(1))
        {
            // Only an exact touch merges; overlapping or gapped rectangles start a new run.
            // Neighbouring pixel buckets always touch, so a streak of hits becomes one bar.
            if (rectangle.X == current.Right)
            {
                current = Rectangle.Union(current, rectangle);
            }
            else
            {
                combined.Add(current);
                current = rectangle;
            }
        }

        // Adds the last run, which the loop itself never adds.
        combined.Add(current);

        foreach (var r in combined)
        {
            var hasBack = r.Width > 10;
            if (r.Width >= 8)
            {
                if (hasBack)
                {
                    g.FillRoundedRectangle(backBrush, r, 4);
                }

                g.FillRoundedRectangle(borderBrush, new Rectangle(r.X, r.Y, Math.Min(10, r.Width), r.Height), 4);
                if (hasBack)
                {
                    g.DrawRoundedRectangle(borderPen, r, 4);
                }
            }
            else
            {
                if (hasBack)
                {
                    g.FillRectangle(backBrush, r);
                }

                g.FillRectangle(borderBrush, new Rectangle(r.X, r.Y, Math.Min(10, r.Width), r.Height));
                if(hasBack)
                {
                    g.DrawRectangle(borderPen, r);
                }
            }
        }
    }

    /// <summary>
    /// Walks each recurrence's occurrence intervals inside the window and turns each interval into
    /// a bar from its mapped start pixel to its mapped end pixel.
    /// </summary>
    private void DrawRecurrencesByIteratingDates(Graphics g, Brush backBrush, Brush borderBrush, Rectangle bounds, DateTime iterationStart, DateTime iterationEnd)
    {
        var rectangles = new List<Rectangle>();

        var rect = new Rectangle
        {
            Y = bounds.Y,
            Height = bounds.Height
        };

        foreach (var r in Recurrences)
        {
            r.IterateDates(iterationStart, iterationEnd, (DateTime startDate, DateTime endDate) =>
            {
                var x1 = Owner.TimelineScaleControl.CurrentScale.LeftAt(startDate, bounds.Width);
                // A start that maps outside the row is pinned to 0, and an end outside it is
                // pinned to bounds.Right, so intervals crossing the window edges are drawn up to
                // the edge.
                if (x1 < 0 || x1 > bounds.Right)
                {
                    x1 = 0;
                }
                var x2 = Owner.TimelineScaleControl.CurrentScale.LeftAt(endDate, bounds.Width);
                if (x2 < 0 || x2 > bounds.Right)
                {
                    x2 = bounds.Right;
                }
                var len = x2 - x1;
                rect.X = x1;
                rect.Width = len;
                // Rectangle is a struct, so each Add stores a copy and reusing rect does no harm.
                rectangles.Add(rect);
            });
        }

        // The pen is built from the border brush so outlines match the stripe; the using
        // declaration disposes it when the method returns.
        using var borderPen = new Pen(borderBrush);
        DrawGroupedRectangles(g, backBrush, borderBrush, borderPen, rectangles);
    }

    /// <summary>
    /// Samples one date per bucket, at the bucket's left pixel, and marks the whole bucket if the
    /// schedule occurs at that date.
    /// </summary>
    private void DrawRecurrencesByIteratingPixels(Graphics g, Brush backBrush, Brush borderBrush, Rectangle bounds)
    {
        // There are many many redundant calculations here.
        // Improving would be super hard...
        // So instead, we break the bitmap into buckets and use the same calculation result for everything in the bucket.
        var bucketSize = 1;

        if (Owner.TimelineScaleControl.Dragging)
        {
            // While dragging, we choose lazy calculations to speed up the UI.
            var pixelsPerBucket = bounds.Width / MaxCalculationsPerRow;
            // Widths under 200 px keep one-pixel buckets; 750 px becomes 7 px buckets, about 108
            // samples instead of 750.
            if (pixelsPerBucket > 1)
            {
                bucketSize = pixelsPerBucket;
            }
        }

        var rectangles = new List<Rectangle>();

        var rect = new Rectangle
        {
            Y = bounds.Y,
            Height = bounds.Height,
            Width = bucketSize
        };

        for (var x = bounds.Left; x < bounds.Right; x += bucketSize)
        {
            var dt = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(x, bounds.Width);
            // Each hit adds a bucket-wide rectangle directly after the previous one, which
            // DrawGroupedRectangles then joins into a bar.
            if (Recurrence.ScheduleOccursOn(this, dt))
            {
                rect.X = x;
                rectangles.Add(rect);
            }
        }

        using var borderPen = new Pen(borderBrush);
        DrawGroupedRectangles(g, backBrush, borderBrush, borderPen, rectangles);
    }

    /// <summary>
    /// Marks each interruption date inside the window with a 2 px line, collecting the lines in one
    /// region so the brush fills only once.
    /// </summary>
    private void DrawInterruptionsByIteratingDates(Graphics g, Brush b, Rectangle bounds, DateTime iterationStart, DateTime iterationEnd)
    {
        var rgn = new Region();
        try
        {
            // A parameterless Region covers an infinite area, so it must be emptied before the
            // unions.
            rgn.MakeEmpty();

            var rect = new Rectangle
            {
                Y = bounds.Y,
                Height = bounds.Height
            };

            foreach (var i in Interruptions)
            {
                i.IterateDates(iterationStart, iterationEnd, CheckDateIteration);
            }

            g.FillRegion(b, rgn);

            return;

            // Callback for IterateDates: dates that map outside the row are skipped, and keepGoing
            // is always true, so this callback never ends the iteration early.
            void CheckDateIteration(DateTime date, out bool keepGoing)
            {
                var x1 = Owner.TimelineScaleControl.CurrentScale.LeftAt(date, bounds.Width);

                if (0 <= x1 && x1 < bounds.Right)
                {
                    rect.X = x1;
                    rect.Width = 2;
                    rgn.Union(rect);
                }

                keepGoing = true;
            }
        }
        finally
        {
            rgn?.Dispose();

        }
    }

    /// <summary>
    /// Treats each pixel bucket as the date span from its left edge to the next bucket's left edge,
    /// and adds the whole bucket to the region when an interruption falls in that span.
    /// </summary>
    private void DrawInterruptionsByIteratingPixels(Graphics g, Brush b, Rectangle bounds)
    {
        int bucketSize;
        if (Owner.TimelineScaleControl.Dragging)
        {
            // See comment in DrawRecurrencesByIteratingPixels

            var pixelsPerBucket = bounds.Width / MaxCalculationsPerRow;
            // Unlike the recurrence version, the quotient is floored at 1 here; the resulting
            // bucket sizes are the same.
            if (pixelsPerBucket < 1)
            {
                pixelsPerBucket = 1;
            }

            bucketSize = pixelsPerBucket;
        }
        else
        {
            bucketSize = 1;
        }

        using var rgn = new Region();
        rgn.MakeEmpty();

        var rect = new Rectangle();
        rect.Y = bounds.Y;
        rect.Height = bounds.Height;
        rect.Width = bucketSize;

        for (var x = bounds.Left; x < bounds.Right; x += bucketSize)
        {
            var dt1 = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(x, bounds.Width);
            var dt2 = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(x + bucketSize, bounds.Width);

            if (Interruption.InterruptionHappens(this, dt1, dt2))
            {
                rect.X = x;
                rgn.Union(rect);
            }
        }

        g.FillRegion(b, rgn);
    }


    /// <summary>
    /// Maps the row's edges to dates. It walks occurrence dates directly when the combined estimate
    /// is at most MaxCalculationsPerRow, and samples pixels otherwise.
    /// </summary>
    private void DrawRecurrences(Graphics g, Brush backBrush, Brush borderBrush, Rectangle bounds)
    {
        var dt1 = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(bounds.Left, bounds.Width);
        var dt2 = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(bounds.Right, bounds.Width);
        var count = EstimatedCalculationCount(dt1, dt2);
        if (count <= MaxCalculationsPerRow)
        {
            DrawRecurrencesByIteratingDates(g, backBrush, borderBrush, bounds, dt1, dt2);
        }
        else
        {
            DrawRecurrencesByIteratingPixels(g, backBrush, borderBrush, bounds);
        }
    }

    /// <summary>
    /// Same choice as DrawRecurrences, made on the same combined estimate.
    /// </summary>
    private void DrawInterruptions(Graphics g, Brush backBrush, Rectangle bounds)
    {
        var dt1 = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(bounds.Left, bounds.Width);
        var dt2 = Owner.TimelineScaleControl.CurrentScale.DateTimeAt(bounds.Right, bounds.Width);
        var count = EstimatedCalculationCount(dt1, dt2);
        if (count <= MaxCalculationsPerRow)
        {
            DrawInterruptionsByIteratingDates(g, backBrush, bounds, dt1, dt2);
        }
        else
        {
            DrawInterruptionsByIteratingPixels(g, backBrush, bounds);
        }
    }

    /// <summary>
    /// While dragging, every brush is a 70 percent hatch of its colour over transparent; otherwise
    /// HatchStyle is used if set, else solid colours.
    /// </summary>
    internal void Draw(Graphics g, Rectangle bounds)
    {
        Brush backBrush;
        Brush borderBrush;
        Brush interruptionBrush;

        if (Owner.TimelineScaleControl.Dragging)
        {
            backBrush = new HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent70, BackColor, Color.Transparent);
            borderBrush = new HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent70, BorderColor, Color.Transparent);
            interruptionBrush = new HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent70, InterruptionColor, Color.Transparent);
        }
        else if (HatchStyle != null)
        {
            backBrush = new HatchBrush(HatchStyle.Value, BackColor, Color.Transparent);
            borderBrush = new HatchBrush(HatchStyle.Value, BorderColor, Color.Transparent);
            interruptionBrush = new HatchBrush(HatchStyle.Value, InterruptionColor, Color.Transparent);
        }
        else
        {
            backBrush = new SolidBrush(BackColor);
            borderBrush = new SolidBrush(BorderColor);
            interruptionBrush = new SolidBrush(InterruptionColor);
        }

        DrawRecurrences(g, backBrush, borderBrush, bounds);
        // The back and border brushes are released here, since only interruptionBrush is used
        // after this point.
        backBrush.Dispose();
        borderBrush.Dispose();
        // Drawn after the recurrences, so the interruption markers lie on top of the bars.
        DrawInterruptions(g, interruptionBrush, bounds);
        interruptionBrush.Dispose();
    }
}
