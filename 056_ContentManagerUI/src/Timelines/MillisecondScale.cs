using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying 1 second as 1000 millisecond boxes
	///
	/// columns are milliseconds,
	/// column width is the width of a millisecond.
	///
	/// </summary>
	public class MillisecondScale : TimelineScale
	{
		/// <summary>
		/// One second shown as 1000 columns.
		/// </summary>
		public MillisecondScale()
		{
			EndDate = StartDate.AddSeconds(1);
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			return TimeSpan.TicksPerMillisecond;
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			return dt.ToString("HH:mm:ss.fff");
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			// Only the three-digit millisecond part fits the narrow column.
			return dt.ToString("fff");
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Drops sub-millisecond ticks; the Kind is lost.
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
		}
	}
}
