/*
 * One number-range visibility rule: an optional minimum and maximum plus the target parameters it
 * controls. Validation can report a reversed range and a missing target list together. Only the
 * bounds that are set go into the schema properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public class NumberVisibilityItem : IVisibilityItem
    {
        [JsonPropertyName("minimum")]
        public decimal? Minimum { get; set; }

        [JsonPropertyName("maximum")]
        public decimal? Maximum { get; set; }

        [JsonPropertyName("targets")]
        public string[] Targets { get; set; }

        public bool IsNegationItem { get; set; }

        public void Validate(ParameterValueViewModel value)
        {
            // Both bounds must be set for this check. Minimum 5 with maximum 3 is reported, equal
            // bounds pass, and a lone minimum is never compared.
            if (Minimum != null && Maximum != null && Minimum > Maximum)
                value.AddMessage(ValidationMessages.Get(ValidationMessage.IncorrectMinMax));

            if (Targets == null || !Targets.Any())
                value.AddMessage(ValidationMessages.Get(ValidationMessage.NonEmptyArrayRequired, "targets"));
        }

        public void AddJsonSchemaSourceProperties(IDictionary<string, object> properties)
        {
            // Uses Add, so keys already present in the dictionary throw ArgumentException.
            if (Minimum.HasValue)
                properties.Add("minimum", Minimum.Value);
            if (Maximum.HasValue)
                properties.Add("maximum", Maximum.Value);
        }
    }
}
