/*
 * One allowed value of a label definition; the JSON key "name" maps to DefinitionValue.
 */
using System;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Labels;

public class LabelDefinitionValue
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
    [JsonPropertyName("name")]
    public string? DefinitionValue { get; set; }
}
