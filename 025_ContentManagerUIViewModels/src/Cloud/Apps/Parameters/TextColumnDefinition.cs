/*
 * Text table column whose only check is an optional maximum character count. The limit is left out
 * of JSON when null.
 */
using System.Text.Json.Serialization;
using static System.Text.Json.Serialization.JsonIgnoreCondition;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class TextColumnDefinition : ColumnDefinition
    {
        [JsonPropertyName("maxCharacterLimit"), JsonIgnore(Condition = WhenWritingNull)]
        public int? MaxCharacterLimit { get; set; }

        public override void Validate(ParameterValueViewModel viewModel, object valueToValidate, int row)
        {
            var valueAsString = valueToValidate.ToString();

            // With no limit, any text passes. With a limit of 5, "abcde" passes and "abcdef" (6
            // characters) gets the max-length message.
            if (MaxCharacterLimit.HasValue)
            {
                if (valueAsString.Length > MaxCharacterLimit.Value)
                {
                    viewModel.AddMessage(ValidationMessages.Get(
                        ValidationMessage.LongerThanMaxLength, MaxCharacterLimit.Value));
                }
            }
        }
    }
}
