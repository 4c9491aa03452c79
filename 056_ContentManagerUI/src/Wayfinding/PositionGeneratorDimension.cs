/*
 * Steps one axis value by Interval from Minimum and resets it to Minimum once it passes Maximum,
 * with DidWrap reporting the reset.
 */
namespace ContentManager.UI.Wayfinding
{
	class PositionGeneratorDimension
	{
		public PositionGeneratorDimension()
		{
			Minimum = 0;
			Maximum = 500;
			Interval = 10;
		}

		public double Current { get; private set; }

		public double Minimum { get; set; }

		public double Maximum { get; set; }

		public double Interval { get; set; }

		public bool DidWrap { get; private set; }

		public void Next()
		{
			Current += Interval;
			// With the defaults, 490 steps to 500 (equal to Maximum, so no wrap), then 510 wraps
			// to 0 and DidWrap is set.
			DidWrap = Current > Maximum;
			if (DidWrap)
				Current = Minimum;
		}

		public void Reset()
		{
			Current = Minimum;
		}
	}
}
