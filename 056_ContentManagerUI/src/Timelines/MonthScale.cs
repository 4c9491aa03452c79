using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a rolling 3 month window.
	///
	/// columns are months,
	/// column width is the width of a month.
	///
	/// </summary>
	public class MonthScale : TimelineScale
	{
		/// <summary>
		/// Three monthly columns.
		/// </summary>
		public MonthScale()
		{
			EndDate = StartDate.AddMonths(3);
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			// Months vary in length, so the width is measured from dt; for 1 Feb in a leap year
			// that is 29 days.
			var monthEnd = dt.AddMonths(1);

			return (monthEnd - dt).Ticks;
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			return dt.ToString("MMMM yyyy");
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			return dt.ToString("MMM");
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Columns start on the first of the month.
			return new DateTime(dt.Year, dt.Month, 1);
		}

	}
}
