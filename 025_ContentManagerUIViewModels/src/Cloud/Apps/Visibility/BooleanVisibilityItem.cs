/*
 * Holds one boolean visibility rule in its JSON form, {"enum": [...], "targets": [...]}. It
 * contributes its values to a JSON schema and checks that it has targets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility;

public class BooleanVisibilityItem : IVisibilityItem
{
    [JsonPropertyName("enum")]
    public bool[] EnumValues { get; set; }

    [JsonPropertyName("targets")]
    public string[] Targets { get; set; }

    /// <summary>
    /// Boolean rules are always inclusive; this item never negates.
    /// </summary>
    public bool IsNegationItem => false;

    /// <summary>
    /// An "enum" entry is added only when there is at least one value.
    /// </summary>
    public void AddJsonSchemaSourceProperties(IDictionary<string, object> properties)
    {
        if (EnumValues != null && EnumValues.Any())
        {
            properties.Add( "enum", EnumValues );
        }
    }

    /// <summary>
    /// A null or empty targets array adds a message naming "targets".
    /// </summary>
    public void Validate(ParameterValueViewModel value)
    {
        if (Targets == null || !Targets.Any())
        {
            value.AddMessage(ValidationMessages.Get(ValidationMessage.NonEmptyArrayRequired, "targets"));
        }
    }
}
