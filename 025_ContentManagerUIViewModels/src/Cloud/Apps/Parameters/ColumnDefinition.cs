/*
 * Base for the typed columns of a table parameter. It holds the column name and type read from
 * JSON, and its per-cell Validate does nothing, so a column type without an override accepts every
 * cell.
 */
using System.Text.Json.Serialization;
using static System.Text.Json.Serialization.JsonIgnoreCondition;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public abstract class ColumnDefinition : IJsonSerializable
    {
        [JsonPropertyName("name")]public string Name { get; set; }

        [JsonPropertyName("type")]public ColumnType Type { get; set; }

        public virtual void Validate(ParameterValueViewModel viewModel, object valueToValidate, int row)
        { }
    }
}
