using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a rolling 1 minute window
	/// displaying seconds in 10s intervals.
	///
	/// columns are ten seconds,
	/// column width is the width of ten seconds.
	///
	/// </summary>
	public class TenSecondScale : TimelineScale
	{
		/// <summary>
		/// A one-minute window in 10-second columns gives 6 of them.
		/// </summary>
		public TenSecondScale()
		{
			EndDate = StartDate.AddMinutes(1);
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			return TimeSpan.TicksPerSecond*10;
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			return dt.ToString("HH:mm:ss");
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			return dt.ToString("ss");
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Rounds down to a 10-second boundary, e.g. 37 seconds becomes 30.
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, (dt.Second/10)*10);
		}
	}
}
