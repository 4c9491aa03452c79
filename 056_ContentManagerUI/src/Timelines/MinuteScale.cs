using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a 1 hour window as minutes.
	///
	/// columns are minutes,
	/// column width is the width of a minute.
	///
	/// </summary>
	public class MinuteScale : TimelineScale
	{
		/// <summary>
		/// Sixty one-minute columns.
		/// </summary>
		public MinuteScale()
		{
			EndDate = StartDate.AddHours(1);
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			return TimeSpan.TicksPerMinute;
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			return dt.ToString("HH:mm:ss");
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			// Minute of the hour only; the long caption shows the full time.
			return dt.ToString("mm");
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Seconds are cut, so each column starts on a whole minute.
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
		}
	}
}
