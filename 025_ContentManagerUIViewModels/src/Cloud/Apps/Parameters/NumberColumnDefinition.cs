/*
 * Number table column with an optional decimal-places setting that is left out of JSON when null.
 * A cell is valid when its text parses as a decimal; DecimalPlaces plays no part in the check.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using ContentManager.Util;
using static System.Text.Json.Serialization.JsonIgnoreCondition;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class NumberColumnDefinition : ColumnDefinition
    {
        [JsonPropertyName("decimalPlaces"), JsonIgnore(Condition = WhenWritingNull)]
        public int? DecimalPlaces { get; set; }

        public override void Validate(ParameterValueViewModel viewModel, object valueToValidate, int row)
        {
            if (! TryParseDecimal(valueToValidate.ToString(), out _))
            {
                viewModel.AddMessage(ValidationMessages.Get(
                    ValidationMessage.TableInvalidValueWithTarget, row, Name, ColumnType.number, valueToValidate));
            }
        }

        private static bool TryParseDecimal(string s, out decimal decimalValue)
        {
            // NumberStyles.Number with the invariant culture lets "1,234.5" and "-3" through but
            // rejects exponent forms such as "1e3" and currency symbols.
            return decimal.TryParse(s, NumberStyles.Number, I18n.InvariantCulture, out decimalValue);
        }
    }
}
