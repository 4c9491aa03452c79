/*
 * Dropdown table column. It carries the allowed values and the default option index, and accepts a
 * cell only when the cell's text equals one of those values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class DropdownColumnDefinition : ColumnDefinition
    {
        [JsonPropertyName("values")]public List<string> Items { get; set; }

        [JsonPropertyName("dropdownDefaultOptionIndex")]public int DefaultOptionIndex { get; set; }

        public override void Validate(ParameterValueViewModel viewModel, object valueToValidate, int row)
        {
            var stringToValidate = valueToValidate.ToString();
            
            // Matching is exact and case-sensitive, so "Red" does not match "red". When Items is
            // null, the ?? true makes every cell invalid.
            if (Items?.All(x => !object.Equals(x, stringToValidate)) ?? true)
            {
                viewModel.AddMessage(ValidationMessages.Get(ValidationMessage.TableInvalidValue,
                    row, Name, valueToValidate));
            }
        }
    }
}
