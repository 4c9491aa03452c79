/*
 * Checks each cell of a boolean table column by parsing the cell's text form as a boolean. The
 * column's default value is read from and written to JSON under "default".
 */
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class BooleanColumnDefinition : ColumnDefinition
    {
        [JsonPropertyName("default")]
        public bool DefaultValue { get; set; }

        public override void Validate(ParameterValueViewModel viewModel, object valueToValidate, int row)
        {
            // bool.TryParse ignores letter case and surrounding whitespace, so " TRUE " passes.
            // Text such as "1" or "yes" gets an invalid-value message naming the row and column.
            if (! bool.TryParse(valueToValidate.ToString(), out _))
            {
                viewModel.AddMessage(ValidationMessages.Get(ValidationMessage.TableInvalidValueWithTarget,
                    row, Name, ColumnType.boolean, valueToValidate));
            }
        }
    }
}
