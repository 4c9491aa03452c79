/*
 * Turns one app parameter's control type and JSON domain text into a fixed, validated description.
 * That description covers the data type, allowed values, table columns, number range, URL kinds,
 * content types and activation settings. The constructor does all the work once: it parses the
 * domain, picks a data type from the control type and an optional "type" field, runs the matching
 * validator, and then sets properties that never change afterwards. Problems in the domain do not
 * throw; they set IsValid to false and fill ValidationMessage. An unknown control type is the
 * exception and throws. The static TryParse and table helpers check or convert single values
 * against a data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;

namespace ZALVATRO.Import.Apps
{
    public class ParameterControlInfo
    {
        /// <summary>
        /// Left at its default (Undefined kind) when the domain is null, empty or not parseable.
        /// The domain readers check for JsonValueKind.Object before reading fields, so a non-object
        /// domain behaves as if it had no fields.
        /// </summary>
        private readonly JsonElement _jsonDomain;
        private readonly string[] _possibleValues;
        private readonly string[] _columnNames;

        public ParameterControlInfo(SignAppMetaParameter param) : this(param.Control, param.Domain, param.DefaultValue, param.VisibilityExpression) {}

        public enum ParameterDataType
        {
            String,
            Integer,
            Real,
            Boolean,
            DateTime,
            Url,
            UrlDialog,
            TextFormat,
            TimeSpan,
            Table,
            DeploymentMethod,
            Color,
            ContentFeed
        };

        [Flags]
        public enum UrlControlKind
        {
            File = 0x1,
            Directory = 0x2,
            Content = 0x4,
            DynamicUrl = 0x8,
            Cloud = 0x10
        }

        /// <summary>
        /// Stays File unless the data type is Url or UrlDialog.
        /// </summary>
        public UrlControlKind Kind { get; } = UrlControlKind.File;
        /// <summary>
        /// Filled only by LoadContentTypes, which runs for UrlDialog and ContentFeed.
        /// </summary>
        readonly List<Type> _contentTypes = new List<Type>();

        public ParameterControlInfo(SignAppMetaParameter.ControlType controlType, string domain, string defaultValue, string visibilityExpression)
        {
            ControlType = controlType;
            Domain = domain;
            DefaultValue = defaultValue;
            VisibilityExpression = visibilityExpression;
            bool valid = true;

            string validationMessage = null;
            if (!string.IsNullOrEmpty(domain))
            {
                try
                {
                    _jsonDomain = JsonSerializer.Deserialize<JsonElement>(domain, JsonUtil.SerializerOptions);
                }
                catch (Exception ex)
                {
                    // On a parse error the whole setup block below is skipped. DataType stays
                    // String, Minimum, Maximum and Delta stay 0, and PossibleValues and
                    // ColumnNames are null rather than empty.
                    valid = false;
                    validationMessage = "Syntax error in JSON.";
                    Logging.Logger.Warn("Error parsing parameter definition for parameter as JSON. Definition: " + domain + ".", ex);
                }
            }

            if (valid)
            {
                // Read before the switch because the Dropdown branch may replace the array through
                // its ref parameter.
                string[] possibleValues = _jsonDomain.ValueKind == JsonValueKind.Object ? PossibleValuesFromDomain() : null;
                string[] columnNames = _jsonDomain.ValueKind == JsonValueKind.Object ? ColumnNamesFromDomain() : null;
                string outputFileName = null;
                ParameterDataType type;
                double min = 0;
                double max = 0;
                double delta = 0;
                // An explicit "type" in the domain overrides the default type only for Best,
                // TextBox, Dropdown, Checkbox and NumberSpinner. The other controls fix their
                // type.
                var explicitType = TypeFromDomainOrNull();
                switch (ControlType)
                {
                    case SignAppMetaParameter.ControlType.Best:
                        // Best performs no validation, so any parsable "type" name is accepted as
                        // is.
                        type = explicitType ?? ParameterDataType.String;
                        break;

                    case SignAppMetaParameter.ControlType.Hidden:
                        type = ParameterDataType.String;
                        break;

                    case SignAppMetaParameter.ControlType.TextBox:
                        type = explicitType ?? ParameterDataType.String;
                        valid = ValidateTextBox(type, out validationMessage);
                        break;

                    case SignAppMetaParameter.ControlType.TextFormat:
                        type = ParameterDataType.TextFormat;
                        break;

                    case SignAppMetaParameter.ControlType.Dropdown:
                        type = explicitType ?? ParameterDataType.String;
                        // For an empty list, the dropdown check may supply built-in values, and
                        // those then become PossibleValues.
                        valid = ValidateDropdown(type, out validationMessage, ref possibleValues);
                        break;

                    case SignAppMetaParameter.ControlType.Table:
                        type = ParameterDataType.Table;
                        break;

                    case SignAppMetaParameter.ControlType.Checkbox:
                        type = explicitType ?? ParameterDataType.Boolean;
                        valid = ValidateCheckBox(type, out validationMessage);
                        break;

                    case SignAppMetaParameter.ControlType.NumberSpinner:
                        type = explicitType ?? ParameterDataType.Integer;
                        // min, max and delta come back as 0, 1000 and 1 even when validation
                        // fails.
                        valid = ValidateNumberSpinner(type, out min, out max, out delta, out validationMessage);
                        break;

                    case SignAppMetaParameter.ControlType.Time:
                        type = ParameterDataType.DateTime;
                        break;

                    case SignAppMetaParameter.ControlType.Date:
                        type = ParameterDataType.DateTime;
                        break;

                    case SignAppMetaParameter.ControlType.TimeSpan:
                        type = ParameterDataType.TimeSpan;
                        break;

                    case SignAppMetaParameter.ControlType.Url:
                        type = ParameterDataType.Url;
                        break;

                    case SignAppMetaParameter.ControlType.UrlDialog:
                        type = ParameterDataType.UrlDialog;
                        break;

                    case SignAppMetaParameter.ControlType.Color:
                        type = ParameterDataType.Color;
                        break;

                    case SignAppMetaParameter.ControlType.ContentFeed:
                        type = ParameterDataType.ContentFeed;
                        break;

                    default:
                        throw new ArgumentException("Unknown control type: " + ControlType, "controlType");
                }

                DataType = type;

                // Runs for any branch that ends with type Table, for example the Table control or
                // Best with "type": "table". It is skipped if an earlier check already failed.
                if (valid && type == ParameterDataType.Table)
                {
                    valid = ValidateTable(out validationMessage, columnNames, out outputFileName);
                }

                Minimum = min;
                Maximum = max;
                Delta = delta;

                // Activation fields are read only when no visibility expression is given.
                // Otherwise they stay null.
                if (string.IsNullOrEmpty(VisibilityExpression))
                {
                    ActivationParameterName = StringValueFromDomainOrNull("activationParameter");
                    ActivationParameterValue = StringValueFromDomainOrNull("activationValue");
                }

                // Empty arrays replace null, so a valid instance never exposes null for these
                // lists.
                _possibleValues = possibleValues ?? new string[0];
                _columnNames = columnNames ?? new string[0];
                OutputFileName = outputFileName;
                switch (type)
                {
                    case ParameterDataType.Url:
                        Kind = UrlKindFromDomain() ?? UrlControlKind.File;
                        break;
                    case ParameterDataType.UrlDialog:
                        // The UrlDialog default is Cloud | Content (0x10 | 0x4 = 0x14), while a
                        // plain Url defaults to File.
                        Kind = UrlKindFromDomain() ?? UrlControlKind.Cloud | UrlControlKind.Content;
                        OutputDynamicUrlAsJson = OutputDynamicUrlAsJsonFromDomain();
                        LoadContentTypes();
                        break;
                    case ParameterDataType.ContentFeed:
                        LoadContentTypes();
                        break;
                }

            }

            IsValid = valid;
            ValidationMessage = validationMessage;
        }

        /// <summary>
        /// Names with no mapping are skipped without any error. A repeated name adds its type
        /// again.
        /// </summary>
        void LoadContentTypes()
        {
            var additionalContentAsString = _jsonDomain.ValueKind == JsonValueKind.Object ? ContentTypeKeysFromDomain() : null;
            if (additionalContentAsString != null)
            {
                foreach (var name in additionalContentAsString)
                {
                    Type contentType;
                    if (ContentTypeMapping.TryGetTypeForKey(name, out contentType))
                    {
                        _contentTypes.Add(contentType);
                    }
                }
            }
        }

        /// <summary>
        /// Parsing ignores case, so "real" gives Real. Enum.TryParse also accepts a numeric string,
        /// so "2" gives Real by enum position.
        /// </summary>
        ParameterDataType? TypeFromDomainOrNull()
        {
            ParameterDataType? result = null;
            var typeName = StringValueFromDomainOrNull("type");
            if (typeName != null)
            {
                ParameterDataType type;
                if (Enum.TryParse(typeName, true, out type))
                {
                    result = type;
                }
            }

            return result;
        }

        /// <summary>
        /// The lookup reuses fieldName as its out target. Null comes back when the domain is not an
        /// object, the lookup fails, or the value is blank.
        /// </summary>
        string StringValueFromDomainOrNull(string fieldName)
        {
            if (_jsonDomain.ValueKind == JsonValueKind.Object &&
                JsonUtil.TryGetString(_jsonDomain, fieldName, out fieldName) &&
                !string.IsNullOrWhiteSpace(fieldName))
            {
                return fieldName;
            }

            return null;
        }

        /// <summary>
        /// A text box accepts only String, Integer and Real. Any other explicit type makes the
        /// parameter invalid.
        /// </summary>
        bool ValidateTextBox(ParameterDataType type, out string validationMessage)
        {
            bool valid;
            switch (type)
            {
                case ParameterDataType.String:
                case ParameterDataType.Integer:
                case ParameterDataType.Real:
                {
                    valid = true;
                    validationMessage = null;
                    break;
                }
                default:
                {
                    valid = false;
                    validationMessage = "Invalid type for text box: " + type + ". Allowed types are " + ParameterDataType.Integer + ", " + ParameterDataType.Real + ", and " + ParameterDataType.String + ".";
                    break;
                }
            }

            return valid;
        }

        /// <summary>
        /// An empty list is filled only for Boolean ("False", "True") and DeploymentMethod (the
        /// DeploymentBehavior names). Every value must then parse as the data type, and the first
        /// failure stops the loop. For type Integer with ["1", "x"], the check fails at "x".
        /// </summary>
        bool ValidateDropdown(ParameterDataType type, out string validationMessage, ref string[] possibleValues)
        {
            validationMessage = null;

            if (possibleValues == null || !possibleValues.Any())
            {
                if (type == ParameterDataType.Boolean)
                {
                    possibleValues = new[] {bool.FalseString, bool.TrueString};
                }
                else if (type == ParameterDataType.DeploymentMethod)
                {
                    possibleValues = Enum.GetNames(typeof(DeploymentBehavior));
                }
            }

            bool valid;
            // Other types with no listed values, including String, are invalid for a dropdown.
            if (possibleValues != null && possibleValues.Any())
            {
                valid = true;
                foreach (var possibleValue in possibleValues)
                {
                    if (!IsValueValid(possibleValue, type))
                    {
                        valid = false;
                        validationMessage = "Possible value \"" + possibleValue + "\" is not valid according to the data type.";
                        break;
                    }
                }
            }
            else
            {
                valid = false;
                validationMessage = "No possible values given for dropdown.";
            }

            return valid;
        }

        string[] PossibleValuesFromDomain()
        {
            return StringArrayFromDomain("possibleValues");
        }

        string[] ContentTypeKeysFromDomain()
        {
            return StringArrayFromDomain("contentTypes");
        }

        /// <summary>
        /// "kind" may be an array of strings or one comma-separated string. For example, "file,
        /// directory" gives File | Directory = 0x3. Unknown words are ignored. When nothing is
        /// recognised the result is null, so the caller's default applies.
        /// </summary>
        UrlControlKind? UrlKindFromDomain()
        {
            if (_jsonDomain.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            // When the property is missing, kindNode keeps its default Undefined kind and the
            // method returns null below.
            _jsonDomain.TryGetProperty("kind", out var kindNode);
            var kindStrings = new List<string>();
            if (kindNode.ValueKind == JsonValueKind.Array)
            {
                foreach (var element in kindNode.EnumerateArray())
                {
                    if (element.ValueKind == JsonValueKind.String)
                    {
                        // Non-string array elements are skipped.
                        kindStrings.Add(element.GetString().Trim().ToLowerInvariant());
                    }
                }
            }
            else if (kindNode.ValueKind == JsonValueKind.String)
            {
                foreach (var s in kindNode.GetString().Split(','))
                {
                    kindStrings.Add(s.Trim().ToLowerInvariant());
                }
            }
            else
            {
                return null;
            }

            var result = (UrlControlKind)0;
            foreach (var k in kindStrings)
            {
                if (Enum.TryParse(k, true, out UrlControlKind ck))
                {
                    result |= ck;
                }
            }

            if (result != 0)
            {
                return result;
            }

            return null;
        }

        bool OutputDynamicUrlAsJsonFromDomain()
        {
            // Only the JSON literal true enables this. The string "true" does not.
            return _jsonDomain.ValueKind == JsonValueKind.Object && _jsonDomain.TryGetProperty("outputAsJson", out var output) && output.ValueKind == JsonValueKind.True;
        }

        string[] ColumnNamesFromDomain()
        {
            return StringArrayFromDomain("columnNames");
        }

        string[] StringArrayFromDomain(string domainName)
        {
            if (_jsonDomain.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            if (!_jsonDomain.TryGetProperty(domainName, out var node) || node.ValueKind != JsonValueKind.Array)
            {
                return null;
            }

            var result = new List<string>();
            foreach (var element in node.EnumerateArray())
            {
                // Non-string elements are kept as their JSON text, so the number 5 becomes "5".
                result.Add(element.ValueKind == JsonValueKind.String ? element.GetString() : element.ToString());
            }

            return result.ToArray();
        }

        /// <summary>
        /// outputFileName is optional and its lookup result is not checked, so validity depends
        /// only on there being at least one column name.
        /// </summary>
        bool ValidateTable(out string validationMessage, string[] columnNames, out string outputFileName)
        {
            if (columnNames == null || !columnNames.Any())
            {
                validationMessage = "No column names specified.";
                outputFileName = null;
                return false;
            }

            validationMessage = null;
            JsonUtil.TryGetString(_jsonDomain, "outputFileName", out outputFileName);
            return true;
        }

        /// <summary>
        /// A check box accepts only Boolean or Integer.
        /// </summary>
        bool ValidateCheckBox(ParameterDataType type, out string validationMessage)
        {
            bool valid;
            if (type == ParameterDataType.Integer || type == ParameterDataType.Boolean)
            {
                valid = true;
                validationMessage = null;
            }
            else
            {
                valid = false;
                validationMessage = "Invalid type for check box: " + type + ". Allowed types are " + ParameterDataType.Boolean + " and " + ParameterDataType.Integer + ".";
            }

            return valid;
        }

        /// <summary>
        /// Requires an object domain even though every field is optional. The domain "{}" is valid
        /// and gives a range of 0 to 1000 with step 1. A field that is not a JSON number falls back
        /// to its default, so "max": "50" gives 1000.
        /// </summary>
        bool ValidateNumberSpinner(ParameterDataType type, out double min, out double max, out double delta, out string validationMessage)
        {
            min = 0;
            max = 1000;
            delta = 1;

            bool valid;
            if (_jsonDomain.ValueKind != JsonValueKind.Object)
            {
                validationMessage = "Domain must not be empty and contain valid JSON.";
                valid = false;
            }
            else if (type == ParameterDataType.Integer || type == ParameterDataType.Real)
            {
                valid = true;
                validationMessage = null;
                min = _jsonDomain.TryGetProperty("min", out var minNode) && minNode.ValueKind == JsonValueKind.Number ? minNode.GetDouble() : 0;
                max = _jsonDomain.TryGetProperty("max", out var maxNode) && maxNode.ValueKind == JsonValueKind.Number ? maxNode.GetDouble() : 1000;
                delta = _jsonDomain.TryGetProperty("delta", out var deltaNode) && deltaNode.ValueKind == JsonValueKind.Number ? deltaNode.GetDouble() : 1;
            }
            else
            {
                valid = false;
                validationMessage = "Invalid type for number spinner: " + type + ". Allowed types are " + ParameterDataType.Integer + " and " + ParameterDataType.Real + ".";
            }

            return valid;
        }

        public SignAppMetaParameter.ControlType ControlType { get; }

        public string Domain { get; }

        public ParameterDataType DataType { get; }

        public string DefaultValue { get; }

        public string VisibilityExpression { get; }

        public string ActivationParameterName { get; }

        public string ActivationParameterValue { get; }

        public IEnumerable<string> PossibleValues => _possibleValues;

        public IEnumerable<string> ColumnNames => _columnNames;

        public IEnumerable<Type> ContentTypes => _contentTypes;

        public string OutputFileName { get; }

        public bool OutputDynamicUrlAsJson { get; }

        public double Minimum { get; }

        public double Maximum { get; }

        public double Delta { get; }

        public bool IsValid { get; }

        public string ValidationMessage { get; }

        /// <summary>
        /// An explicit control type always wins. For Best, the choice falls through in order:
        /// listed values give Dropdown, column names give Table, and otherwise the data type
        /// decides. Best never runs the dropdown check, so DeploymentMethod reaches the data-type
        /// switch and maps to Dropdown. DateTime maps to Time, not Date.
        /// </summary>
        public SignAppMetaParameter.ControlType RecommendedControlType
        {
            get
            {

                SignAppMetaParameter.ControlType result;
                if (ControlType != SignAppMetaParameter.ControlType.Best)
                {
                    result = ControlType;
                }
                else if (PossibleValues != null && PossibleValues.Any())
                {
                    result = SignAppMetaParameter.ControlType.Dropdown;
                }
                else if (ColumnNames != null && ColumnNames.Any())
                {
                    result = SignAppMetaParameter.ControlType.Table;
                }
                else
                {
                    switch (DataType)
                    {
                        case ParameterDataType.String:
                            result = SignAppMetaParameter.ControlType.TextBox;
                            break;

                        case ParameterDataType.Integer:
                        case ParameterDataType.Real:
                            result = SignAppMetaParameter.ControlType.NumberSpinner;
                            break;

                        case ParameterDataType.Boolean:
                            result = SignAppMetaParameter.ControlType.Checkbox;
                            break;

                        case ParameterDataType.DateTime:
                            result = SignAppMetaParameter.ControlType.Time;
                            break;

                        case ParameterDataType.Url:
                            result = SignAppMetaParameter.ControlType.Url;
                            break;

                        case ParameterDataType.UrlDialog:
                            result = SignAppMetaParameter.ControlType.UrlDialog;
                            break;

                        case ParameterDataType.TextFormat:
                            result = SignAppMetaParameter.ControlType.TextFormat;
                            break;

                        case ParameterDataType.TimeSpan:
                            result = SignAppMetaParameter.ControlType.TimeSpan;
                            break;

                        case ParameterDataType.Table:
                            result = SignAppMetaParameter.ControlType.Table;
                            break;

                        case ParameterDataType.DeploymentMethod:
                            result = SignAppMetaParameter.ControlType.Dropdown;
                            break;

                        case ParameterDataType.Color:
                            result = SignAppMetaParameter.ControlType.Color;
                            break;

                        case ParameterDataType.ContentFeed:
                            result = SignAppMetaParameter.ControlType.ContentFeed;
                            break;

                        default:
                            throw new ArgumentException("Unknown data type: " + DataType);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The value must first parse as DataType and then exactly match a listed value, with case
        /// significant. An empty list accepts any parsable value. For a Boolean dropdown, "true"
        /// parses but does not equal the stored "True", so it is rejected.
        /// </summary>
        public bool IsValueValidAndInPossibleValues(string value)
        {
            bool valid = TryParse(value, DataType, out object ignored);
            if (valid && PossibleValues != null && PossibleValues.Any())
            {
                valid = PossibleValues.Any(x => x == value);
            }

            return valid;
        }

        public static bool IsValueValid(string value, ParameterDataType type)
        {
            return TryParse(value, type, out var ignored);
        }

        /// <summary>
        /// Numbers, dates and time spans are parsed with the current culture. String accepts every
        /// input. Table and ContentFeed share the same JSON table parsing, and Url accepts relative
        /// as well as absolute forms.
        /// </summary>
        public static bool TryParse(string value, ParameterDataType type, out object result)
        {
            bool valid;
            switch (type)
            {
                case ParameterDataType.String:
                    valid = true;
                    result = value;
                    break;

                case ParameterDataType.Integer:
                {
                    int intResult;
                    valid = int.TryParse(value, out intResult);
                    result = intResult;
                    break;
                }
                case ParameterDataType.Real:
                {
                    double doubleResult;
                    valid = double.TryParse(value, out doubleResult);
                    result = doubleResult;
                    break;
                }
                case ParameterDataType.Boolean:
                {
                    bool boolResult;
                    valid = bool.TryParse(value, out boolResult);
                    result = boolResult;
                    break;
                }
                case ParameterDataType.DateTime:
                {
                    DateTime dateTimeResult;
                    valid = DateTime.TryParse(value, out dateTimeResult);
                    result = dateTimeResult;
                    break;
                }
                case ParameterDataType.Table:
                {
                    List<IDictionary<string, string>> table;
                    valid = TryParseJsonAssociativeArraysAsTable(value, out table);
                    result = table;
                    break;
                }
                case ParameterDataType.Url:
                case ParameterDataType.UrlDialog:
                {
                    Uri uriResult;
                    valid = Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out uriResult);
                    result = uriResult;
                    break;
                }
                case ParameterDataType.TimeSpan:
                {
                    TimeSpan timeSpanResult;
                    valid = TimeSpan.TryParse(value, out timeSpanResult);
                    result = timeSpanResult;
                    break;
                }
                case ParameterDataType.DeploymentMethod:
                {
                    DeploymentBehavior deploymentMethodResult;
                    valid = Enum.TryParse(value, true, out deploymentMethodResult);
                    result = deploymentMethodResult;
                    break;
                }
                case ParameterDataType.TextFormat:
                {
                    ContentManager.DataModel.TextFormat textFormatResult;
                    valid = ZalvaTro.Serialization.JsonSerializer.TryParseJsonString(value, out textFormatResult);
                    result = textFormatResult;
                    break;
                }
                case ParameterDataType.Color:
                {
                    valid = IsValidColorString(value);
                    result = value;
                    break;
                }
                case ParameterDataType.ContentFeed:
                {
                    List<IDictionary<string, string>> contentFeedResult;
                    valid = TryParseJsonAssociativeArraysAsTable(value, out contentFeedResult);
                    result = contentFeedResult;
                    break;
                }
                default:
                    throw new ArgumentException("Unknown type: " + type, "type");
            }

            // A failed parse yields null, never a partly filled or default value such as 0.
            if (!valid)
            {
                result = null;
            }

            return valid;
        }

        public static List<IDictionary<string, string>> JsonAssociativeArraysToTable(string text)
        {
            // The serializer reports failure through a non-empty message, which is raised here as
            // an ArgumentException.
            string errorMessage = ZalvaTro.Serialization.JsonSerializer.JsonAssociativeArraysToTable(text, out List<IDictionary<string, string>> table);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new ArgumentException(errorMessage);
            }
            return table;
        }

        public static bool TryParseJsonAssociativeArraysAsTable(string text, out List<IDictionary<string, string>> result)
        {
            return ZalvaTro.Serialization.JsonSerializer.TryParseJsonAssociativeArraysAsTable(text, out result);
        }

        /// <summary>
        /// Do the opposite of tha conversion done by JsonAssociativeArraysToTable. For this to be successful, all dictionaries
        /// must have the same keys in the same order, and the all the dictionaries must have the same number of keys. This probably
        /// can only be the result of conversion from doing json to table in the first place.
        /// </summary>
        /// <param name="table"></param>
        /// <returns>A json text containing json associative arrays where each array is one row in the table.</returns>
        public static string TableToJsonAssociativeArrays(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table)
        {
            // A non-empty message from the serializer is raised as an ArgumentException instead of
            // being returned.
            string errorMessage = ZalvaTro.Serialization.JsonSerializer.TableToJsonAssociativeArrays(table, out string result);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new ArgumentException(errorMessage);
            }
            return result;
        }

        public static bool TryConvertTableToJsonAssociativeArrays(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table, out string result)
        {
            return ZalvaTro.Serialization.JsonSerializer.TryConvertTableToJsonAssociativeArrays(table, out result);
        }

        /// <summary>
        /// Accepts exactly '#' followed by eight hexadecimal digits of either case. "#FF00aa33"
        /// passes, while "#FF00AA" fails the length check of 9.
        /// </summary>
        private static bool IsValidColorString(string colorString)
        {
            var result = colorString.Length == 9;
            if (result)
            {
                result = colorString[0] == '#';
            }

            if (result)
            {
                for (int i = 1; i < colorString.Length; i++)
                {
                    var c = colorString[i];
                    result = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }
}
