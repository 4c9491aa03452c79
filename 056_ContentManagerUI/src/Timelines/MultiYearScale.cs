using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	/// a Scale with units of some number of calendar years
	/// </summary>
	public abstract class MultiYearScale : TimelineScale
    {
		#region Properties (1)

		/// <summary>
		/// Gets the number of years between beginning mark and ending mark.
		/// </summary>
		protected abstract int YearsPerUnit { get; }
		#endregion Properties

		#region Constructors (1)

		protected MultiYearScale()
        {
            // The window is always five units, e.g. 50 years for decades; YearsPerUnit is virtual
            // and is read here during construction.
            EndDate = StartDate.AddYears(YearsPerUnit*5);
        }

		#endregion Constructors

		#region Methods (6)

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
        {
			// Width is measured by calendar years so that leap days are counted.
			DateTime end = dt.AddYears(YearsPerUnit);

			return (end-dt).Ticks;
        }

        ///<inheritdoc />
        protected override string LongCaption(DateTime dt)
        {
	        var start = dt;
	        // The last year of the unit, making a span inclusive, e.g. 2020 - 2029.
	        var end = dt.AddTicks(TicksPerUnit(dt)).AddYears(-1);

            return start.ToString("yyyy") + " - " + end.ToString("yyyy");
        }

        ///<inheritdoc />
        protected override string ShortCaption(DateTime dt)
        {
	        var start = dt;
	        var end = dt.AddTicks(TicksPerUnit(dt)).AddYears(-1);

			return start.ToString("yy") +" - " + end.ToString("yy");
        }

        ///<inheritdoc />
        protected override DateTime Truncate(DateTime dt)
        {
            // Rounds down to a multiple of YearsPerUnit, e.g. 2027 becomes 2020 for decades.
            return new DateTime(dt.Year/YearsPerUnit*YearsPerUnit, 1, 1);
        }

        #endregion Methods
    }
}
