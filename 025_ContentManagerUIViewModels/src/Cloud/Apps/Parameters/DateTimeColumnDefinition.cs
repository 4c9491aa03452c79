/*
 * Checks cells of date, dateTime and time table columns. For date and dateTime the cell must parse
 * as a DateTime. Any other Type set on this class is treated as time: the cell must parse as a
 * TimeSpan and may hold only hours and minutes.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class DateTimeColumnDefinition : ColumnDefinition
    {
        public override void Validate(ParameterValueViewModel viewModel, object valueToValidate, int row)
        {
            var valueAsString = valueToValidate.ToString();

            if (Type == ColumnType.dateTime || Type == ColumnType.date)
            {
                if (! DateTime.TryParse(valueAsString, out _))
                {
                    viewModel.AddMessage(ValidationMessages.Get(ValidationMessage.TableInvalidValueWithTarget,
                        row, Name, Type, valueToValidate));
                }
            }
            else
            {
                // Examples: "10:30" passes, "10:30:15" fails on seconds, and "1.02:00" (one day,
                // two hours) fails on days. A parse failure and an out-of-range part produce
                // different messages.
                if (! TimeSpan.TryParse(valueAsString, out var timeSpan))
                    viewModel.AddMessage(ValidationMessages.Get(ValidationMessage.TableInvalidValueWithTarget,
                        row, Name, ColumnType.time, valueToValidate));
                else if (timeSpan.Days > 0 || timeSpan.Milliseconds > 0 || timeSpan.Seconds > 0)
                {
                    viewModel.AddMessage(ValidationMessages.Get(ValidationMessage.TableInvalidTime,
                        row, Name, valueToValidate));
                }
            }
        }
    }
}
