/*
 * Edits a TimeSpan as a whole count of one unit: days, hours, minutes or seconds. The up-down
 * control holds the count and the combo box holds the unit. Setting Value picks the largest unit
 * that divides the span evenly; reading multiplies the count by that unit's ticks.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.Controls
{
	public partial class SimpleTimeSpanControl : UserControl
	{
		/// <summary>
		/// Container for time units.
		/// </summary>
		protected struct OffsetUnit
		{
			/// <summary>
			/// The combo box lists these from largest to smallest, and BestFittingUnit depends on
			/// that order.
			/// </summary>
			public static readonly OffsetUnit Day    = new OffsetUnit("days",    TimeSpan.TicksPerDay);
			public static readonly OffsetUnit Hour   = new OffsetUnit("hours",   TimeSpan.TicksPerHour);
			public static readonly OffsetUnit Minute = new OffsetUnit("minutes", TimeSpan.TicksPerMinute);
			public static readonly OffsetUnit Second = new OffsetUnit("seconds", TimeSpan.TicksPerSecond);

			public readonly String Text;
			public readonly Int64 Ticks;

			public OffsetUnit(String text, Int64 ticks)
			{
				Text = text;
				Ticks = ticks;
			}

			public override String ToString()
			{
				return Text;
			}
		}

		public SimpleTimeSpanControl()
		{
			InitializeComponent();

			PopulateOffsetUnitsComboBox();
			offsetUnitsComboBox.SelectedIndex = 0;

			// Widens the up-down control's range to the full decimal range, so it can hold any
			// count.
			offsetAmountUpDown.Minimum = Decimal.MinValue;
			offsetAmountUpDown.Maximum = Decimal.MaxValue;
		}

		// Populates the offset units combobox.
		private void PopulateOffsetUnitsComboBox()
		{
			offsetUnitsComboBox.SuspendLayout();

			offsetUnitsComboBox.Items.Clear();
			offsetUnitsComboBox.Items.Add(OffsetUnit.Day);
			offsetUnitsComboBox.Items.Add(OffsetUnit.Hour);
			offsetUnitsComboBox.Items.Add(OffsetUnit.Minute);
			offsetUnitsComboBox.Items.Add(OffsetUnit.Second);

			offsetUnitsComboBox.ResumeLayout();
		}

		/// <summary>
		/// Returns the first unit, largest first, that divides the absolute span evenly into at
		/// least one unit. For example, 90 minutes gives 0 days, then 1 hour with a 30-minute
		/// remainder, so Minute is chosen.
		/// </summary>
		protected OffsetUnit BestFittingUnit(TimeSpan ts)
		{
			// Seconds is the fallback for a zero span, and for a span that is not a whole number
			// of seconds.
			OffsetUnit res = (OffsetUnit) offsetUnitsComboBox.Items[offsetUnitsComboBox.Items.Count - 1];
			Int64 t = ts.Duration().Ticks;

			for (int i = 0; i < offsetUnitsComboBox.Items.Count; ++i)
			{
				OffsetUnit u = (OffsetUnit) offsetUnitsComboBox.Items[i];

				if ((t / u.Ticks) > 0 &&
				    (t % u.Ticks) == 0)
				{
					res = u;
					break;
				}
			}

			return res;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TimeSpan Value
		{
			get
			{
				// Casting decimal to Int32 drops any fraction and throws OverflowException outside
				// the Int32 range.
				Int32   amount = (Int32) offsetAmountUpDown.Value;
				OffsetUnit unit   = (OffsetUnit) offsetUnitsComboBox.SelectedItem;

				return TimeSpan.FromTicks(amount * unit.Ticks);
			}
			set
			{
				OffsetUnit unit = BestFittingUnit(value);

				// Selecting the unit matches the combo box entry by struct field equality, since
				// the chosen unit is a copy.
				offsetUnitsComboBox.SelectedItem = unit;
				// The sign is kept, so -2 hours shows as -2 hours. Integer division drops any part
				// smaller than a second, so 1.5 seconds shows as 1 second.
				offsetAmountUpDown.Value = value.Ticks / unit.Ticks;
			}
		}
	}
}
