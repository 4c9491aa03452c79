/*
 * The JSON shape of one label assignment on a device. It pairs the label's id and name with the
 * chosen value's id and name. The property names differ from the JSON keys, for example
 * labelValueName maps to Value, so renaming a property needs its attribute kept.
 */
using System;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Devices
{
    public class CloudLabel
    {
        [JsonPropertyName("labelId")]
        public Guid Id { get; set; }

        [JsonPropertyName("labelValueId")]
        public Guid ValueId { get; set; }

        [JsonPropertyName("labelName")]
        public string? Name { get; set; }

        [JsonPropertyName("labelValueName")]
        public string? Value { get; set; }

        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }

        [JsonPropertyName("assignmentParentId")]
        public string? AssignmentParentId { get; set; }

        [JsonPropertyName("assignmentType")]
        public string? AssignmentType { get; set; }
    }
}
