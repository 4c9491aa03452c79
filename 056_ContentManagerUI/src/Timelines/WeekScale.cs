/*
 * A week timeline scale whose units start at Sunday midnight, all have the same length, and are
 * labelled by date or by week-of-year number.
 */
using System;
using System.Globalization;

namespace ContentManager.UI.Timelines;

/// <summary>
/// Represents a week on a calendar, starting on Sunday.
/// </summary>
public class WeekScale : TimelineScale
{
    public WeekScale()
    {
        EndDate = StartDate.AddDays(7 * 4);
    }

    public override long TicksPerUnit(DateTime dt)
    {
        // Seven days of 10,000,000 ticks per second, which is 6,048,000,000,000 ticks.
        return 7 * 24 * 60 * 60L * 10000000L;
    }

    protected override string LongCaption(DateTime dt)
    {
        return "Week of " + dt.ToString("MMM d, yyyy");
    }

    protected override string ShortCaption(DateTime dt)
    {
        CultureInfo ci = CultureInfo.CurrentCulture;
        System.Globalization.Calendar calendar = ci.Calendar;
        DateTimeFormatInfo dtfi = ci.DateTimeFormat;
        // The week number under the current culture's rule with Sunday as the first day,
        // zero-padded, for example W05.
        var weekOfYear = calendar.GetWeekOfYear(dt, dtfi.CalendarWeekRule, DayOfWeek.Sunday);

        return "W" + weekOfYear.ToString("00");
    }

    protected override DateTime Truncate(DateTime dt)
    {
        // Steps back DayOfWeek days and then drops the time; a Wednesday (3) goes back 3 days.
        return dt.AddDays(-(int)dt.DayOfWeek).Date;
    }
}
