/*
 * One pattern visibility rule: a regular expression and the target parameters it controls.
 * Validation checks that a non-blank pattern compiles and that targets are present. Only a
 * non-blank pattern is written into the schema properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public class StringVisibilityItem : IVisibilityItem
    {
        [JsonPropertyName("pattern")]
        public string Pattern { get; set; }

        [JsonPropertyName("targets")]
        public string[] Targets { get; set; }

        public bool IsNegationItem { get; set; }

        public void Validate(ParameterValueViewModel value)
        {
            if (!string.IsNullOrWhiteSpace(Pattern))
            {
                try
                {
                    // Builds a Regex only to test the syntax. An invalid pattern such as "[a"
                    // throws, and that is reported as an invalid "pattern" value.
                    var unused = new Regex(Pattern);
                }
                catch
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, "pattern", Pattern));
                }
            }

            // Checked whether or not the pattern passed, so one item can get both messages.
            if (Targets == null || !Targets.Any())
                value.AddMessage(ValidationMessages.Get(ValidationMessage.NonEmptyArrayRequired, "targets"));
        }

        public void AddJsonSchemaSourceProperties(IDictionary<string, object> properties)
        {
            // A blank pattern is left out instead of being written as empty; Add throws if
            // "pattern" is already present.
            if (!string.IsNullOrWhiteSpace(Pattern))
                properties.Add("pattern", Pattern);
        }
    }
}
