/*
 * Flat JSON shape for a table column that can hold the options of every column kind in one class.
 * Every option except the type is nullable and left out of the output when null, so only the
 * options that are set get written.
 */
using System.Text.Json.Serialization;
using static System.Text.Json.Serialization.JsonIgnoreCondition;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class ColumnDefinitionInfo
    {
        [JsonPropertyName("type")]public ColumnType Type { get; set; }
        [JsonPropertyName("name"), JsonIgnore(Condition = WhenWritingNull)]public string Name { get; set; }
        /// <summary>
        /// Nullable here, unlike BooleanColumnDefinition.DefaultValue, so columns of other types
        /// can leave it out.
        /// </summary>
        [JsonPropertyName("default"), JsonIgnore(Condition = WhenWritingNull)]public bool? DefaultValue { get; set; }
        [JsonPropertyName("maxCharacterLimit"), JsonIgnore(Condition = WhenWritingNull)]public int? MaxCharacterLimit { get; set; }
        [JsonPropertyName("decimalPlaces"), JsonIgnore(Condition = WhenWritingNull)]public int? DecimalPlaces { get; set; }
        /// <summary>
        /// Uses the same "values" name as DropdownColumnDefinition.Items, so both shapes read the
        /// same JSON list.
        /// </summary>
        [JsonPropertyName("values"), JsonIgnore(Condition = WhenWritingNull)]public string[] DropdownList { get; set; }
        [JsonPropertyName("dropdownDefaultOptionIndex"), JsonIgnore(Condition = WhenWritingNull)]public int? DropdownDefaultOptionIndex { get; set; }
        [JsonPropertyName("mediaSupportedTypes"), JsonIgnore(Condition = WhenWritingNull)]public MediaType[] MediaSupportedTypes { get; set; }
    }
}
