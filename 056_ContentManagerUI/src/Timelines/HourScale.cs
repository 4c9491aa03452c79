using System;

namespace ContentManager.UI.Timelines
{
    /// <summary>
    ///
    /// a scale displaying a rolling 24-hour window.
    ///
    /// columns are hours,
    /// column width is the width of an hour.
    ///
    /// </summary>
    public class HourScale : TimelineScale
    {
        /// <summary>
        /// The window is 24 hourly columns.
        /// </summary>
        public HourScale()
        {
            EndDate = StartDate.AddHours(24);
        }

        ///<inheritdoc />
        public override long TicksPerUnit(DateTime dt)
        {
            return TimeSpan.TicksPerHour;
        }

        ///<inheritdoc />
        protected override string LongCaption(DateTime dt)
        {
            return dt.ToString("HH:mm:ss");
        }

        ///<inheritdoc />
        protected override string ShortCaption(DateTime dt)
        {
            // Two-digit hour, so the columns read 00 to 23.
            return dt.ToString("HH");
        }

        ///<inheritdoc />
        protected override DateTime Truncate(DateTime dt)
        {
            // Drops minutes and seconds; the Kind is not carried over.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
        }
    }
}
