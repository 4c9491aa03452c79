/*
 * Parses table sample rows from a JSON array of objects and checks each cell against the column
 * definitions, adding any problems as messages on the value view model. ValidateAndCreate is the
 * only way to build an instance because the constructor is private. Parse errors propagate to the
 * caller as exceptions. CreateJson produces the pretty-printed form of such rows.
 */
using System.Collections.Generic;
using System.Text.Json;

using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    /// <summary>
    /// Class used to process table sample data.
    /// </summary>
    internal sealed class TableSampleData
    {
        #region [Constructors]

        private TableSampleData(IEnumerable<Dictionary<string, object>> itemData)
        {
            ItemData = new List<Dictionary<string, object>>(itemData);
        }

        #endregion [Constructors]

        #region [Properties]

        public List<Dictionary<string, object>> ItemData { get; }

        #endregion [Properties]

        #region [Methods]

        public static TableSampleData ValidateAndCreate(IList<ColumnDefinition> definitions, ParameterValueViewModel sampleDataValue)
        {
            // Each row becomes a name-to-value dictionary; with no column definitions the rows are
            // kept without any check.
            var sampleData = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(sampleDataValue.Value);

            if (definitions.Count > 0)
            {
                ValidateAgainstDefinitions(definitions, sampleData, sampleDataValue);
            }

            return new TableSampleData(sampleData);
        }

        /// <summary>
        /// checks if the table column data matches the domain
        /// </summary>
        /// <param name="definitions">table definitions to use in validation</param>
        /// <param name="sampleData">table data to validate</param>
        private static void ValidateAgainstDefinitions(IEnumerable<ColumnDefinition> definitions, IEnumerable<Dictionary<string, object>> sampleData, ParameterValueViewModel viewModel)
        {
            // Uses the default ordinal comparer, so cell keys must match column names exactly,
            // including case. Columns with blank names are left out, and a later column with the
            // same exact name replaces an earlier one.
            IDictionary<string, ColumnDefinition> columnDictionary = new Dictionary<string, ColumnDefinition>();
            foreach (var definition in definitions)
            {
                if (!string.IsNullOrWhiteSpace(definition.Name))
                {
                    columnDictionary[definition.Name] = definition;
                }
            }

            // Row numbers in messages are 1-based, so the first row reports as row 1.
            var rowNumber = 0;
            foreach (var row in sampleData)
            {
                rowNumber++;

                foreach (var cell in row)
                {
                    if (columnDictionary.TryGetValue(cell.Key, out var definition))
                    {
                        definition.Validate(viewModel, cell.Value, rowNumber);
                    }
                    else
                    {
                        // A cell whose key matches no column adds a message, and checking
                        // continues with the next cell.
                        viewModel.AddMessage(ValidationMessages.Get(ValidationMessage.TableNameNotInDefinition, rowNumber, cell.Key));
                    }
                }
            }
        }
        #endregion [Methods]

        #region [Support Methods]

        internal static string CreateJson(List<Dictionary<string, object>> sampleData)
        {
            // Null or empty rows give an empty string rather than an empty JSON array.
            if (sampleData == null || sampleData.Count == 0)
            {
                return string.Empty;
            }

            return JsonUtil.PrettyPrint(sampleData);
        }

        #endregion [Support Methods]
    }
}
