namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a rolling 50 year window,
	///
	/// columns are decades,
	/// column width is the width of a decade.
	///
	/// </summary>
	public class DecadeScale : MultiYearScale
	{
		#region Properties (1)

		///<inheritdoc />
		protected override int YearsPerUnit
		{
			// Ten-year columns; the base sets a window of 5 columns, which is 50 years.
			get { return 10; }
		}

		#endregion Properties

		#region Constructors (1)

		public DecadeScale()
		{
		}

		#endregion Constructors
	}
}
