using System;
using System.Globalization;

namespace ContentManager.UI.Timelines
{
    /// <summary>
    ///
    /// a scale displaying a rolling 7-day window.
    ///
    /// columns are days,
    /// column width is the width of a day.
    ///
    /// </summary>
    public class DayScale : TimelineScale
    {
        /// <summary>
        /// StartDate comes from the base class; the window is 7 days from it.
        /// </summary>
        public DayScale()
        {
            EndDate = StartDate.AddDays(7);
        }

        ///<inheritdoc />
        public override long TicksPerUnit(DateTime dt)
        {
            return TimeSpan.TicksPerDay;
        }

        ///<inheritdoc />
        protected override string LongCaption(DateTime dt)
        {
            return dt.ToString("ddd MMM d");
        }

        ///<inheritdoc />
        protected override string ShortCaption(DateTime dt)
        {
            // Indexed by DayOfWeek, which starts at Sunday as 0 to match the culture array.
            string[] abbrs = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            return abbrs[(int)dt.DayOfWeek];
        }

        ///<inheritdoc />
        protected override DateTime Truncate(DateTime dt)
        {
            // Columns start at midnight.
            return dt.Date;
        }
    }
}
