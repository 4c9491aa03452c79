using System;

namespace ContentManager.UI.Timelines
{
    /// <summary>
    ///
    /// a scale displaying a rolling 2 hour window.
    ///
    /// columns are ten minutes,
    /// column width is the width of ten minutes.
    ///
    /// </summary>
    public class TenMinuteScale : TimelineScale
    {
        /// <summary>
        /// Two hours in 10-minute columns gives 12 of them.
        /// </summary>
        public TenMinuteScale()
        {
            EndDate = StartDate.AddHours(2);
        }

        ///<inheritdoc />
        public override long TicksPerUnit(DateTime dt)
        {
	        return TimeSpan.TicksPerMinute*10;
        }

        ///<inheritdoc />
        protected override string LongCaption(DateTime dt)
        {
            return dt.ToString("HH:mm:ss");
        }

        ///<inheritdoc />
        protected override string ShortCaption(DateTime dt)
        {
            return dt.ToString("mm");
        }

        ///<inheritdoc />
        protected override DateTime Truncate(DateTime dt)
        {
			// Rounds down to a 10-minute boundary, e.g. 14:47 becomes 14:40.
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, (dt.Minute/10)*10, 0);
        }
    }
}
