/*
 * One dropdown choice as stored in definition JSON: "value" is always written, while "label" is
 * left out when null.
 */
using System.Text.Json.Serialization;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class PossibleValue : IJsonSerializable
    {
        [JsonPropertyName("value")]
        public string Value { get; set; }

        [JsonPropertyName("label")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Label { get; set; }
    }
}
