/*
 * Time span parameter that checks values with TimeSpan.TryParse and writes them out as zero-padded
 * days, hours, minutes and seconds.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;

using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
	public class TimespanParameter : ParameterBase
	{
		public TimespanParameter(UndoManager undoManager)
			: base(undoManager)
		{
		}

		public override string Format => "timespan";

		public override void ValidateValue(ParameterValueViewModel value)
		{
			var timespan = value.Value;
			// Blank values pass. Parsed values with any days or a milliseconds part are rejected;
			// for example, 1.02:00:00 fails, while 02:30:00 passes.
			if (!string.IsNullOrWhiteSpace(timespan))
			{
				if (!System.TimeSpan.TryParse(timespan, out var ts))
				{
					value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, timespan));
				}
				else if (ts.Days > 0 || ts.Milliseconds > 0)
				{
					value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidTimeSpanFormat));
				}
			}
		}

		public override object? ValueFromValueViewModel(ParameterValueViewModel value)
		{
			if (value.Value == null)
			{
				// Only null throws; other unparseable text falls through.
				throw new ArgumentException(nameof(value));
			}
			// On a failed parse ts stays TimeSpan.Zero, giving 00.00:00:00; for example, 02:30:00
			// becomes 00.02:30:00.
			System.TimeSpan.TryParse(value.Value, out var ts);
			return ts.ToString(@"dd\.hh\:mm\:ss");
		}

		protected override VisibilityExpression CreateVisibilityExpression() => new StringVisibilityExpression(UndoManager);
	}
}
