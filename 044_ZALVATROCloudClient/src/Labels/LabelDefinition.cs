/*
 * The JSON shape of one label definition: id, name, input type, a default flag, and the allowed
 * values. The label client filters on IsDefault and flattens Values into name strings.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Labels
{
    public class LabelDefinition
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("inputType")]
        public string? InputType { get; set; }
        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }
        [JsonPropertyName("values")]
        public List<LabelDefinitionValue>? Values { get; set; }
    }
}
