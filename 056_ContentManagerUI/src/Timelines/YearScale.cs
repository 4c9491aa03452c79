/*
 * A year timeline scale whose units run from January 1, with four-digit long labels and two-digit
 * short labels.
 */
using System;

namespace ContentManager.UI.Timelines;

/// <summary>
/// Represents a year.
/// </summary>
public class YearScale : TimelineScale
{
    public YearScale()
	{
        EndDate = StartDate.AddYears(5);
    }

    public override long TicksPerUnit(DateTime dt)
    {
        // Measured from the date itself, so a unit starting January 1 of a leap year is 366 days
        // long.
        return (dt.AddYears(1) - dt).Ticks;
    }

    protected override string LongCaption(DateTime dt)
    {
        return dt.ToString("yyyy");
    }

    protected override string ShortCaption(DateTime dt)
    {
        return dt.ToString("yy");
    }

    protected override DateTime Truncate(DateTime dt)
    {
        return new DateTime(dt.Year, 1, 1);
    }
}
