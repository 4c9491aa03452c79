/*
 * Keeps a table-shaped parameter. ValidateDefinition reads the definition JSON's columns array
 * into typed column definitions, along with an optional custom name. ValidateValue then parses
 * sample rows and checks them against those columns. AddJsonSchemaProperties writes the columns,
 * sample rows and name back out as schema properties. Parse failures are caught and recorded as
 * messages on the value view model rather than thrown. ColumnDefinitions is the shared state, so
 * ValidateDefinition must run before ValidateValue for sample cells to be checked. CreateJson
 * builds definition JSON in the same shape that ValidateDefinition reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.Util;

using ZalvaTro.Base;

using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    /// <summary>
    /// Parameter used with table data.
    /// </summary>
    public class TableParameter : ParameterBase
    {
        #region [Constants]

        /// <summary>
        /// Property names read from the definition JSON; TableObject writes the same names in
        /// CreateJson.
        /// </summary>
        private const string DomainColumns = "columns";
        private const string DomainCustomName = "customName";

        #endregion [Constants]

        #region [Fields]

        /// <summary>
        /// Set by ValidateValue from the last parsed sample rows; null when the sample value is
        /// blank or failed to parse.
        /// </summary>
        private TableSampleData _sampleData;
        private string _customName;

        #endregion [Fields]

        #region [Constructors]

        /// <summary>
        /// Creates a new instance of <see cref="TableParameter"/>.
        /// </summary>
        /// <param name="undoManager">UndoManager that is responsible for this parameter.</param>
        public TableParameter(UndoManager undoManager)
            : base(undoManager)
        {
            // The collection is built with this parameter's undo manager.
            ColumnDefinitions = new ObservableCollectionExtendedWithUndo<ColumnDefinition>(undoManager);
        }

        #endregion [Constructors]

        #region [Properties]

        /// <summary>
        /// Gets whether this parameter supports definitions.
        /// </summary>
        public override bool SupportsDefinition => true;

        /// <summary>
        /// Rebuilt from scratch on each ValidateDefinition call, in the order of the columns array.
        /// Entries are kept even when their own checks added messages.
        /// </summary>
        internal IList<ColumnDefinition> ColumnDefinitions { get; }

        /// <summary>
        /// Gets the format for this parameter.
        /// </summary>
        /// <remarks>
        /// Typically values include various multi-line text input formats.
        /// </remarks>
        public override string Format => "cloud-data-table";

        /// <summary>
        /// Gets whether any changes to the definition are considered major.
        /// </summary>
        /// <remarks>
        /// Setting this to true will force a new parameter instance to be created
        /// whenever the definition changes, which can be rather expensive.
        /// Therefore true should only be returned whenever definitions change
        /// in a way that parameter values won't be compatible with the new
        /// definition.
        /// </remarks>
        public override bool DefinitionChangeIsAlwaysMajor => true;

        internal TableSampleData SampleData
        {
            get => _sampleData;
            private set => Set(ref _sampleData, value);
        }

        internal string CustomName
        {
            get => _customName;
            // Whitespace-only names are stored as null, so AddJsonSchemaProperties and CreateJson
            // treat them as absent.
            private set => Set(ref _customName, value.AsNullIfWhiteSpace());
        }

        #endregion [Properties]

        #region [Methods]

        /// <summary>
        /// Creates an editor view model for the specified view model.
        /// </summary>
        /// <param name="viewModel">Parameter view model to create editor for.</param>
        /// <returns>Parameter editor view model.</returns>
        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel)
        {
            return new TableParameterEditorViewModel(viewModel);
        }

        /// <summary>
        /// Validates the definition, adding validation messages if validation fails.
        /// </summary>
        /// <param name="value">Definition value to validate.</param>
        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Cleared before parsing, so a failed or empty definition leaves no columns behind. It
            // also means the duplicate-name check only sees columns added in this pass.
            ColumnDefinitions.Clear();

            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                try
                {
                    // Extracts the raw JSON text of the columns property, which is deserialized
                    // separately below; malformed JSON throws and lands in the catch.
                    var columnsJson = JsonUtil.GetPropertyValue(value.Value, DomainColumns);

                    if (!string.IsNullOrWhiteSpace(columnsJson))
                    {
                        var rawColumnDefinitions = JsonSerializer.Deserialize<List<ColumnDefinitionInfo>>(columnsJson);

                        // The null-conditional comparison is false both for a null result and for
                        // zero items, so both cases report EmptyArray.
                        if (rawColumnDefinitions?.Count > 0)
                        {
                            ProcessAndValidateDefinitions(value, rawColumnDefinitions);
                        }
                        else
                        {
                            value.AddMessage(ValidationMessages.Get(ValidationMessage.EmptyArray, DomainColumns));
                        }
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, DomainColumns));
                    }

                    // Read even when columns were missing or empty. CustomName is not reset first,
                    // so if parsing throws before this line, or the definition is blank, the
                    // previous name stays.
                    CustomName = JsonUtil.GetPropertyValue(value.Value, DomainCustomName);
                }
                catch
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
                }
            }
            else
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefinitionRequired));
            }
        }

        /// <summary>
        /// Adds JSON Schema properties.
        /// </summary>
        /// <param name="properties">Dictionary to add properties to.</param>
        public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            base.AddJsonSchemaProperties(properties);

            // Serializing as List<object> makes System.Text.Json write each column with its
            // runtime type, so subtype properties are included. The result is stored as a JSON
            // string, not a nested object.
            var definitionJson = JsonSerializer.Serialize(new List<object>(ColumnDefinitions));
            properties.Add("domain", definitionJson);

            // Sample data is added only when the last ValidateValue produced at least one row.
            if (SampleData?.ItemData?.Any() == true)
            {
                var sampleDataJson = JsonSerializer.Serialize(SampleData.ItemData);
                properties.Add("sampleData", sampleDataJson);
            }

            if (!string.IsNullOrWhiteSpace(CustomName))
            {
                properties.Add("customTableName", CustomName);
            }
        }

        /// <summary>
        /// Validates the specified parameter value, adding a message if it does not contain a valid value.
        /// </summary>
        /// <param name="value">Parameter value to validate.</param>
        public override void ValidateValue(ParameterValueViewModel value)
        {
            // Reset first so a blank or unparsable sample value leaves no stale rows for
            // AddJsonSchemaProperties.
            SampleData = null;

            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                try
                {
                    // Deserialization errors surface here as exceptions. Per-cell mismatches
                    // against ColumnDefinitions are added as messages inside ValidateAndCreate and
                    // do not stop SampleData from being set.
                    SampleData = TableSampleData.ValidateAndCreate(ColumnDefinitions, value);
                }
                catch
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
                }
            }
        }

        /// <summary>
        /// Obtains the value from the specified parameter value view model.
        /// </summary>
        /// <param name="value">Parameter value from which to obtain value.</param>
        /// <returns>Object.</returns>
        public override object ValueFromValueViewModel(ParameterValueViewModel value)
        {
            // Returns null for every input, so the table's value view model yields no value here.
            return null;
        }

        /// <summary>
        /// Builds one ColumnDefinition per raw entry, in order. A missing name, or a
        /// case-insensitive duplicate such as 'Price' after 'price', adds a message, but the column
        /// is still created and added.
        /// </summary>
        private void ProcessAndValidateDefinitions(ParameterValueViewModel value, IEnumerable<ColumnDefinitionInfo> rawColumnDefinitions)
        {
            foreach (var columnInfo in rawColumnDefinitions)
            {
                var typeToCheck = columnInfo.Type;

                if (string.IsNullOrWhiteSpace(columnInfo.Name))
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, "name"));
                }
                else if (ColumnDefinitions.Any(c => columnInfo.Name.Equals(c.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.DuplicateColumnName, columnInfo.Name));
                }

                ColumnDefinition columnDefinition;

                // The column type selects which factory builds the definition and which
                // type-specific checks run.
                switch (typeToCheck)
                {
                    case ColumnType.date:
                    case ColumnType.dateTime:
                    case ColumnType.time:
                        columnDefinition = new DateTimeColumnDefinition
                        { Type = typeToCheck };
                        break;

                    case ColumnType.text:
                        columnDefinition = CreateTextColumnDefinition(value, columnInfo, typeToCheck);
                        break;

                    case ColumnType.number:
                        columnDefinition = CreateNumberColumnDefinition(value, columnInfo, typeToCheck);
                        break;

                    case ColumnType.dropdown:
                        columnDefinition = CreateDropdownColumnDefinition(value, columnInfo, typeToCheck);
                        break;

                    case ColumnType.boolean:
                        columnDefinition = CreateBooleanColumnDefinition(value, columnInfo, typeToCheck);
                        break;

                    case ColumnType.media:
                        columnDefinition = CreateMediaColumnDefinition(value, columnInfo, typeToCheck);
                        break;

                    // An unknown type is reported and then treated as text. This also runs the
                    // text checks, so a maxCharacterLimit of zero or less adds a second message.
                    case ColumnType.unknown:
                    default:
                        // add message, default to text so we can at least show the table in the UI
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, "type", typeToCheck));
                        columnDefinition = CreateTextColumnDefinition(value, columnInfo, typeToCheck);
                        break;
                }

                // The name is copied after the switch for every column type, so it can be null or
                // blank here when the name message was added above.
                columnDefinition.Name = columnInfo.Name;
                ColumnDefinitions.Add(columnDefinition);
            }
        }

        /// <summary>
        /// The limit is copied as given; a value of 0 or any negative value only adds a message.
        /// </summary>
        private static ColumnDefinition CreateTextColumnDefinition(ParameterValueViewModel value, ColumnDefinitionInfo columnInfo, ColumnType columnTypeToCheck)
        {
            var columnDefinition = new TextColumnDefinition
            {
                Type = columnTypeToCheck,
                MaxCharacterLimit = columnInfo.MaxCharacterLimit
            };

            if (columnInfo.MaxCharacterLimit <= 0)
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.ValueGreaterThanZeroRequired, "maxCharacterLimit"));
            }

            return columnDefinition;
        }

        private static ColumnDefinition CreateNumberColumnDefinition(ParameterValueViewModel value, ColumnDefinitionInfo columnInfo, ColumnType columnTypeToCheck)
        {
            var columnDefinition = new NumberColumnDefinition
            {
                Type = columnTypeToCheck,
                DecimalPlaces = columnInfo.DecimalPlaces
            };

            // Zero decimal places is allowed; only negative values are reported.
            if (columnInfo.DecimalPlaces < 0)
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.ValueZeroOrGreaterRequired, "decimalPlaces"));
            }

            return columnDefinition;
        }

        private static ColumnDefinition CreateDropdownColumnDefinition(ParameterValueViewModel value, ColumnDefinitionInfo columnInfo, ColumnType columnTypeToCheck)
        {
            // When the index is absent, the definition still gets index 0 from GetValueOrDefault
            // below, after this message.
            if (!columnInfo.DropdownDefaultOptionIndex.HasValue)
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, "dropdownDefaultOptionIndex"));
            }

            if (columnInfo.DropdownList == null || !columnInfo.DropdownList.Any())
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.NonEmptyArrayRequired, "values"));
            }
            else
            {
                foreach (var option in columnInfo.DropdownList)
                {
                    if (string.IsNullOrWhiteSpace(option))
                    {
                        // Each blank option adds its own message, and the option stays in Items.
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, ColumnType.dropdown, option));
                    }
                }
            }

            if (columnInfo.DropdownList != null && columnInfo.DropdownDefaultOptionIndex.HasValue)
            {
                int optionIndex = columnInfo.DropdownDefaultOptionIndex.Value;

                // The index must lie in [0, Length): with values ["A","B"], index 2 fails. With an
                // empty array any index fails, adding a second message beside
                // NonEmptyArrayRequired. A null list skips this check.
                if (optionIndex < 0 || optionIndex >= columnInfo.DropdownList.Length)
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidDropdownIndex, "dropdownDefaultOptionIndex", "values"));
                }
            }

            var columnDefinition = new DropdownColumnDefinition
            {
                Type = columnTypeToCheck,
                Items = columnInfo.DropdownList?.ToList(),
                DefaultOptionIndex = columnInfo.DropdownDefaultOptionIndex.GetValueOrDefault()
            };

            return columnDefinition;
        }

        private static ColumnDefinition CreateBooleanColumnDefinition(ParameterValueViewModel value, ColumnDefinitionInfo columnInfo, ColumnType columnTypeToCheck)
        {
            // A missing default adds a message and falls back to false.
            if (!columnInfo.DefaultValue.HasValue)
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, "default"));
            }

            var columnDefinition = new BooleanColumnDefinition
            {
                Type = columnTypeToCheck,
                DefaultValue = columnInfo.DefaultValue.GetValueOrDefault()
            };

            return columnDefinition;
        }

        private static ColumnDefinition CreateMediaColumnDefinition(ParameterValueViewModel value, ColumnDefinitionInfo columnInfo, ColumnType columnTypeToCheck)
        {
            if (columnInfo.MediaSupportedTypes is null || !columnInfo.MediaSupportedTypes.Any())
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.NonEmptyArrayRequired, "mediaSupportedTypes"));
            }
            else
            {
                // Tracks accepted types, so a valid type listed twice adds one DuplicateValue
                // message per repeat. Invalid types are never added, so each repeat of one gets
                // the invalid message again.
                var mediaTypes = new HashSet<MediaType>();
                foreach (var mediaType in columnInfo.MediaSupportedTypes)
                {
                    if (!MediaColumnDefinition.ValidMediaTypes.Contains(mediaType))
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, "media type", mediaType));
                    }
                    else if (mediaTypes.Contains(mediaType))
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.DuplicateValue, "media type", mediaType));
                    }
                    else
                    {
                        mediaTypes.Add(mediaType);
                    }
                }
            }

            // SupportedTypes takes the raw list, including any invalid or repeated entries
            // reported above.
            var columnDefinition = new MediaColumnDefinition
            {
                Type = columnTypeToCheck,
                SupportedTypes = columnInfo.MediaSupportedTypes?.ToList()
            };

            return columnDefinition;
        }

        #endregion [Methods]

        #region [Support Methods]

        /// <summary>
        /// Returns an empty string for null, or for no columns together with a blank name. An empty
        /// list with a name such as 'Sales' still yields JSON with an empty columns array and
        /// customName set.
        /// </summary>
        internal static string CreateJson(List<ColumnDefinitionInfo> definitions, string customName)
        {
            if (definitions == null || (definitions.Count == 0 && string.IsNullOrWhiteSpace(customName)))
            {
                return string.Empty;
            }

            return JsonUtil.PrettyPrint(new TableObject
            {
                Columns = definitions,
                CustomName = customName.AsNullIfWhiteSpace()
            });
        }

        #endregion [Support Methods]

        #region [TableObject Class]

        private class TableObject
        {
            [JsonPropertyName("columns")]
            public List<ColumnDefinitionInfo> Columns
            {
                get;
                set;
            }

            /// <summary>
            /// Omitted from the output when null, which CreateJson ensures for blank names.
            /// </summary>
            [JsonPropertyName("customName")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string CustomName
            {
                get;
                set;
            }
        }

        #endregion [TableObject Class]
    }
}
