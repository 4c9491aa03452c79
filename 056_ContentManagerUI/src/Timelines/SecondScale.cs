using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a rolling 1 minute window.
	///
	/// columns are seconds,
	/// column width is the width of a second.
	///
	/// </summary>
	public class SecondScale : TimelineScale
	{
		/// <summary>
		/// Sixty one-second columns.
		/// </summary>
		public SecondScale()
		{
			EndDate = StartDate.AddMinutes(1);
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			return TimeSpan.TicksPerSecond;
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			return dt.ToString("HH:mm:ss");
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			// The short caption is seconds only.
			return dt.ToString("ss");
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Drops milliseconds; the Kind is lost.
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
		}
	}
}
