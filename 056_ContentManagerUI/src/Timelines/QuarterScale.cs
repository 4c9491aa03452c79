using System;
using ContentManager.Util;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a rolling 4 quarter window.
	///
	/// columns are quarters,
	/// column width is the width of a quarter.
	///
	/// </summary>
	public class QuarterScale : TimelineScale
	{
		public QuarterScale()
		{
			// One year, which is four quarter columns.
			EndDate = StartDate.AddYears(1);
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			// Quarter width follows the real month lengths starting from dt.
			var end = dt.AddMonths(MonthsPerQuarter(dt));

			return (end - dt).Ticks;
		}

		private static int MonthsPerQuarter(DateTime dt)
		{
			// The US culture calendar is used so the quarter length does not depend on the user's
			// locale: 12 / 4 = 3 months.
			return I18n.UsCulture.Calendar.GetMonthsInYear(dt.Year)/4;
		}

		private static int Quarter(DateTime dt)
		{
			// Months 1 to 3 give Q1, and months 10 to 12 give Q4.
			return 1 + (dt.Month - 1) / MonthsPerQuarter(dt);
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			string quarter = ShortCaption(dt);
			string year = dt.ToString("yyyy");

			return quarter + " " + year;
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			int quarter = Quarter(dt);
			return "Q" + quarter.ToString();
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Q3 starts in month 1 + 2 × 3 = 7.
			int monthInYear = 1 + (Quarter(dt) - 1) * MonthsPerQuarter(dt);
			return new DateTime(dt.Year, monthInYear, 1);
		}
	}
}
