/*
 * Visibility rule item that lists enum values and names the target parameters it controls.
 * Validation requires at least one target. An enum list is written into the schema properties only
 * when it is non-empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public class ItemsVisibilityItem : IVisibilityItem
    {
        [JsonPropertyName("enum")]
        public string[] EnumValues { get; set; }

        [JsonPropertyName("targets")]
        public string[] Targets { get; set; }

        public bool IsNegationItem { get; set; }

        public void Validate(ParameterValueViewModel value)
        {
            if (Targets == null || !Targets.Any())
                value.AddMessage(ValidationMessages.Get(ValidationMessage.NonEmptyArrayRequired, "targets"));
        }

        public void AddJsonSchemaSourceProperties(IDictionary<string, object> properties)
        {
            // Uses Add, so a dictionary that already holds "enum" throws ArgumentException.
            if (EnumValues != null && EnumValues.Any())
                properties.Add("enum", EnumValues);
        }
    }
}
