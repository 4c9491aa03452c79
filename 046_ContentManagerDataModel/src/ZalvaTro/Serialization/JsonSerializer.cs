/*
 * Converts between JSON text and the content model in both directions. On the reading side,
 * TryParseJsonString overloads turn JSON into TextFormat, DynamicUrl, CursorProperties or
 * TransitionData, and a generic form picks the overload from T. Each overload wraps a private
 * parser that logs exceptions and swallows them, so callers get a bool rather than a throw. Tables
 * of string key-value rows are converted to and from a JSON array of objects, with problems
 * reported as an error string where null means success. On the writing side, the AsSimpleObject
 * methods flatten an app manifest into nested dictionaries and lists, keyed "type" (the runtime
 * type's full name) and "property_..." names, recursing through resource sets, joins, data
 * formats, filter expressions, built-ins and locations; the class holds no state.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ZalvaTro.Serialization
{
    public static class JsonSerializer
    {
        public const string ContentIdKey = "ContentId";

        /// <summary>
        /// Fills a TextFormat from a JSON object. "fontFamily" is required: GetProperty throws when
        /// it is absent, which lands in the catch. Every other key is optional, and a missing one
        /// leaves its field at the TextFormat default. Returns null only for null or empty input.
        /// Any exception part-way is logged and the partly filled object is still returned, so
        /// TryParseJsonString reports success.
        /// </summary>
        static TextFormat ParseJsonString(string json)
        {
            if (string.IsNullOrEmpty(json)) { return null; }

            var textFormat = new TextFormat();

            try
            {
                // Uses the shared JsonUtil options, unlike the DynamicUrl and cursor parsers,
                // which use default options. A root that is not an object makes GetProperty throw
                // on the next line.
                var formatKvp = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(json, JsonUtil.SerializerOptions);
                textFormat.FamilyName = formatKvp.GetProperty("fontFamily").GetString();

                // The size is read as a double and narrowed to float, e.g. 12.5 becomes 12.5f.
                if (formatKvp.TryGetProperty("fontSize", out var sizeInPoints))
                { textFormat.SizeInPoints = (float)sizeInPoints.GetDouble(); }

                if (formatKvp.TryGetProperty("fontStretch", out var fontStretch))
                { textFormat.WpfStretch = fontStretch.GetString(); }

                if (formatKvp.TryGetProperty("fontStyle", out var fontStyle))
                { textFormat.WpfStyle = fontStyle.GetString(); }

                // A numeric weight is turned into its digits as text, e.g. 700 becomes "700".
                // WpfWeight therefore always receives a string, whether the JSON held "Bold" or
                // 700. A number outside Int16 range throws.
                if (formatKvp.TryGetProperty("fontWeight", out var fontWeight))
                { textFormat.WpfWeight = (fontWeight.ValueKind != JsonValueKind.Number) ? fontWeight.GetString() : fontWeight.GetInt16().ToString(); }

                if (formatKvp.TryGetProperty("textDecoration", out var decorations))
                { textFormat.WpfDecorations = decorations.GetString(); }

                if (formatKvp.TryGetProperty("fontColor", out var foreColorHtml))
                { textFormat.ForeColorHtml = foreColorHtml.GetString(); }

                // Enum.Parse without ignoreCase is case-sensitive and throws on an unknown name.
                // That throw skips every later key (size behaviour, leading, frame, effect)
                // through the catch.
                if (formatKvp.TryGetProperty("textAlignment", out var textAlignment))
                { textFormat.Alignment = (ZalvaTro.Base.ContentAlignment)Enum.Parse(typeof(ZalvaTro.Base.ContentAlignment), textAlignment.GetString()); }

                // textSizeBehavior wins when both keys are present. textAutoSize is consulted only
                // as a fallback, read through ParseBoolean so that true, "true" and null are all
                // accepted.
                if (formatKvp.TryGetProperty("textSizeBehavior", out var textSizeBehaviorElement))
                {
                    textFormat.SizeBehavior = (TextSizeBehavior)Enum.Parse(typeof(TextSizeBehavior), textSizeBehaviorElement.GetString());
                }
                else if (formatKvp.TryGetProperty("textAutoSize", out var _))
                {
                    textFormat.AutoSize = ParseBoolean(formatKvp.GetProperty("textAutoSize"));
                }

                // HasLeading records whether the key existed at all, so a leading of 0 in JSON
                // stays distinct from no leading.
                if (formatKvp.TryGetProperty("fontLeading", out var leading))
                {
                    textFormat.Leading = leading.GetDouble();
                    textFormat.HasLeading = true;
                }
                else { textFormat.HasLeading = false; }

                // An empty object ({}) counts as no frame; the loop stops after the first property
                // because it only tests whether one exists. A frame value that is not an object
                // makes EnumerateObject throw.
                if (formatKvp.TryGetProperty("frame", out var frameElement))
                {
                    var emptyFrame = true;
                    foreach (var _ in frameElement.EnumerateObject())
                    {
                        emptyFrame = false;
                        break;
                    }

                    if (!emptyFrame)
                    {
                        EventListLabelFrame frame = null;
                        // The type string must match one of the three class names exactly.
                        // "backgroundColor" and "borderColor" are then both required.
                        switch (frameElement.GetProperty("type").GetString())
                        {
                            case nameof(CircleLabelFrame): frame = new CircleLabelFrame(); break;
                            case nameof(RectangleLabelFrame): frame = new RectangleLabelFrame(); break;
                            case nameof(SquareLabelFrame): frame = new SquareLabelFrame(); break;
                            default: throw new ArgumentException($"Invalid frame type \"{frameElement.GetProperty("type").GetString()}\" supplied in JSON text format object.");
                        }
                        frame.BackColorHtml = frameElement.GetProperty("backgroundColor").GetString();
                        frame.BorderColorHtml = frameElement.GetProperty("borderColor").GetString();

                        textFormat.Frame = frame;
                    }
                }

                // Uses the same emptiness test as the frame. "name" is required, and attribute
                // values must be JSON strings, because GetString throws on numbers or booleans.
                if (formatKvp.TryGetProperty("effect", out var effectElement))
                {
                    var emptyEffect = true;
                    foreach (var _ in effectElement.EnumerateObject())
                    {
                        emptyEffect = false;
                        break;
                    }

                    if (!emptyEffect)
                    {
                        var effect = new EffectData();
                        effect.Name = effectElement.GetProperty("name").GetString();

                        if (effectElement.TryGetProperty("attributes", out var atts))
                        {
                            foreach (var attEntry in atts.EnumerateObject())
                            {
                                effect.Attributes[attEntry.Name] = attEntry.Value.GetString();
                            }
                        }

                        textFormat.Effect = effect;
                    }
                }
            }
            catch (Exception ex) { Logging.Logger.Warn($"Unable to parse string \"{json}\" as a text format object.", ex); }

            return textFormat;
        }

        /// <summary>
        /// Picks the format by the first character. Input starting with "{" goes to the JSON
        /// parser; anything else goes to TextFormat.TryParsePropertyString, including null and JSON
        /// with leading whitespace. Exceptions from either path are logged and reported as false.
        /// </summary>
        public static bool TryParseJsonString(string json, out TextFormat textFormat)
        {
            bool success = false;
            textFormat = null;

            try
            {
                if (json != null && json.StartsWith("{"))
                {
                    textFormat = ParseJsonString(json);
                    success = (textFormat != null);
                }
                else { success = TextFormat.TryParsePropertyString(json, out textFormat); }
            }
            catch (Exception ex) { Logging.Logger.WarnFormat("Exception when parsing TextFormat string {0}, exception={1}", json, ex); }

            return success;
        }

        /// <summary>
        /// JSON true and false are read directly, and JSON null gives false. Any other kind is read
        /// as a string and passed to bool.Parse, so "True" or "false" work while "yes" throws. A
        /// number throws from GetString.
        /// </summary>
        static bool ParseBoolean(JsonElement jsonValue)
        {
            if ((jsonValue.ValueKind != JsonValueKind.True) && (jsonValue.ValueKind != JsonValueKind.False))
            { return (jsonValue.ValueKind != JsonValueKind.Null) && bool.Parse(jsonValue.GetString()); }
            else { return jsonValue.GetBoolean(); }
        }

        /// <summary>
        /// Success means the parser returned a non-null DynamicUrl. The parser catches its own
        /// exceptions, so malformed JSON normally ends here as false rather than in this catch.
        /// </summary>
        public static bool TryParseJsonString(string json, out DynamicUrl dynamicUrl)
        {
            bool success = false;
            dynamicUrl = null;

            try
            {
                dynamicUrl = ParseJsonStringAsDynamicUrl(json);
                success = (dynamicUrl != null);
            }
            catch (Exception ex) { Logging.Logger.WarnFormat("Exception when parsing DynamicUrl string {0}, exception={1}", json, ex); }

            return success;
        }

        /// <summary>
        /// Expects an object that wraps the URL in the model's Location member, deserialized with
        /// default options rather than JsonUtil.SerializerOptions. The literal "null" gives a null
        /// model; dereferencing it throws, which is logged and yields null.
        /// </summary>
        static DynamicUrl ParseJsonStringAsDynamicUrl(string json)
        {
            if (string.IsNullOrEmpty(json)) { return null; }

            DynamicUrl dynamicUrl = null;
            try
            {
                var locationModel = System.Text.Json.JsonSerializer.Deserialize<DynamicLocationModel>(json, (JsonSerializerOptions)null);
                dynamicUrl = locationModel.Location;
            }
            catch (Exception ex) { Logging.Logger.Warn($"Unable to parse string \"{json}\" as a dynamic url object.", ex); }

            return dynamicUrl;
        }

        /// <summary>
        /// Follows the same pattern as the DynamicUrl overload: a non-null result is success, and
        /// parser failures arrive as null rather than as exceptions.
        /// </summary>
        public static bool TryParseJsonString(string json, out CursorProperties cursorProperties)
        {
            var success = false;
            cursorProperties = null;

            try
            {
                cursorProperties = ParseJsonStringAsCursorProperties(json);
                success = (cursorProperties != null);
            }
            catch (Exception ex) { Logging.Logger.WarnFormat("Exception when parsing CursorProperties string {0}, exception={1}", json, ex); }

            return success;
        }

        /// <summary>
        /// Mirrors the DynamicUrl parser: default options, with the model unwrapped to its
        /// CursorProperties member. It gives null on empty input or on any failure.
        /// </summary>
        static CursorProperties ParseJsonStringAsCursorProperties(string json)
        {
            if (string.IsNullOrEmpty(json)) { return null; }

            CursorProperties cursorProperties = null;
            try
            {
                var cursorPropertiesModel = System.Text.Json.JsonSerializer.Deserialize<CursorPropertiesModel>(json, (JsonSerializerOptions)null);
                cursorProperties = cursorPropertiesModel.CursorProperties;
            }
            catch (Exception ex) { Logging.Logger.Warn($"Unable to parse string \"{json}\" as a cursor properties object.", ex); }

            return cursorProperties;
        }

        /// <summary>
        /// The transition parser substitutes a fallback on failure, so malformed JSON still returns
        /// true here. False comes only from null or empty json, or from a model whose Transition
        /// member is null.
        /// </summary>
        public static bool TryParseJsonString(string json, out TransitionData transition)
        {
            var success = false;
            transition = null;

            try
            {
                transition = ParseJsonStringAsTransition(json);
                success = (transition != null);
            }
            catch (Exception ex) { Logging.Logger.WarnFormat("Exception when parsing Transition string {0}, exception={1}", json, ex); }

            return success;
        }

        static TransitionData ParseJsonStringAsTransition(string json)
        {
            if (string.IsNullOrEmpty(json)) { return null; }

            try
            {
                // Unlike the other parsers, a failure does not give null. It gives a transition
                // named after TransitionMetadata.None, so callers always get a usable value.
                var transitionModel = System.Text.Json.JsonSerializer.Deserialize<TransitionModel>(json, JsonUtil.SerializerOptions);
                return transitionModel.Transition;
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn($"Unable to parse string \"{json}\" as a transition object.", ex);
                return new TransitionData() { Name = TransitionMetadata.None.Name };
            }
        }

        /// <summary>
        /// The form callers name the type in (TryParseJsonString&lt;DynamicUrl&gt;): forwards to the
        /// overload for T; a T with no reader throws NotSupportedException.
        /// </summary>
        public static bool TryParseJsonString<T>(string json, out T result) where T : class
        {
            // Type checks are exact equality, so a subclass of one of the four types falls through
            // to the NotSupportedException. Each branch stores a value whose static type is T, so
            // the cast below cannot fail.
            bool success;
            object parsed;
            if (typeof(T) == typeof(DynamicUrl)) { success = TryParseJsonString(json, out DynamicUrl value); parsed = value; }
            else if (typeof(T) == typeof(TextFormat)) { success = TryParseJsonString(json, out TextFormat value); parsed = value; }
            else if (typeof(T) == typeof(CursorProperties)) { success = TryParseJsonString(json, out CursorProperties value); parsed = value; }
            else if (typeof(T) == typeof(TransitionData)) { success = TryParseJsonString(json, out TransitionData value); parsed = value; }
            else { throw new NotSupportedException($"No JSON reader for {typeof(T)}."); }

            result = (T)parsed;
            return success;
        }

        /// <summary>
        /// Converts a table (i.e.: a read-only list of read-only sets of key-value pairs) to a JSON string.
        /// </summary>
        /// <param name="table">Tabular data structure.</param>
        /// <param name="result">JSON string result of converting the table to JSON.</param>
        /// <returns>True when the parameter has been converted to JSON, false otherwise.</returns>
        public static bool TryConvertTableToJsonAssociativeArrays(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table, out string result)
        { return string.IsNullOrEmpty(TableToJsonAssociativeArrays(table, out result)); }

        /// <summary>
        /// Converts a string (assumed to be JSON objects arranged in an array) to a table.
        /// </summary>
        /// <param name="text">Candidate JSON.</param>
        /// <param name="result">Tabular data structure result.</param>
        /// <returns>Any error encountered while converting the JSON to a table.</returns>
        public static string JsonAssociativeArraysToTable(string text, out List<IDictionary<string, string>> result)
        {
            // result stays null on every error return, so callers never receive a partly built
            // table.
            result = null;

            JsonElement root = default;
            var table = new List<IDictionary<string, string>>();
            // Null, empty or whitespace-only text is not an error: it produces an empty table and
            // a null error.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // The exception's message itself becomes the returned error string.
                try { root = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(text); }
                catch (Exception ex) { return ex.Message; }

                if (root.ValueKind != JsonValueKind.Array) { return "JSON was not an array."; }

                // Stops at the first row that is not an object, or the first value that is not a
                // string. Rows gathered so far are discarded because result is not assigned.
                foreach (var row in root.EnumerateArray())
                {
                    if (row.ValueKind != JsonValueKind.Object) { return "JSON row was not an associative array."; }

                    IDictionary<string, string> rowValues = new Dictionary<string, string>();
                    foreach (var attribute in row.EnumerateObject())
                    {
                        // JSON null is allowed and stored as a null value; numbers, booleans and
                        // nested values are rejected. Example: [{"a":"1","b":null}] gives one row
                        // {a:"1", b:null}, while [{"a":1}] returns "JSON row value was not a
                        // string.".
                        if ((attribute.Value.ValueKind != JsonValueKind.String) && (attribute.Value.ValueKind != JsonValueKind.Null)) { return "JSON row value was not a string."; }
                        // A key repeated within one row makes Add throw ArgumentException out of
                        // this method instead of returning a message.
                        rowValues.Add(attribute.Name, attribute.Value.GetString());
                    }

                    table.Add(rowValues);
                }
            }

            result = table;

            return null; // No error.
        }

        /// <summary>
        /// Converts a table (i.e.: a read-only list of read-only sets of key-value pairs) to a JSON string.
        /// </summary>
        /// <param name="table">Tabular data structure.</param>
        /// <param name="result">JSON string result of converting the table to JSON.</param>
        /// <returns>Any error encountered while converting the table into JSON.</returns>
        public static string TableToJsonAssociativeArrays(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table, out string result)
        {
            result = null;
            // Null is the only input reported as an error.
            if (table == null) { return "Table was null."; }
            // An empty table returns no error yet leaves result null.
            // TryConvertTableToJsonAssociativeArrays therefore reports true with a null string.
            if (!table.Any()) { return null; }

            // Each row is copied into a Dictionary so it serializes as a JSON object. For example,
            // rows [(a,1)] and [(b,2)] become [{"a":"1"},{"b":"2"}]. A key repeated within a row
            // makes ToDictionary throw.
            result = System.Text.Json.JsonSerializer.Serialize(new List<IDictionary<string, string>>(
                table.Select(row => new Dictionary<string, string>(
                    row.ToDictionary(kv => kv.Key, kv => kv.Value))))
                );

            return null; // No errors
        }

        /// <summary>
        /// True means JsonAssociativeArraysToTable returned no error. result is then non-null, and
        /// it is an empty list for blank text.
        /// </summary>
        public static bool TryParseJsonAssociativeArraysAsTable(string text, out List<IDictionary<string, string>> result)
        { return string.IsNullOrEmpty(JsonAssociativeArraysToTable(text, out result)); }

        /// <summary>
        /// Id and version are always written. Meta-parameters, condition and resources are written
        /// only when present and non-empty, so an absent section has no key at all rather than a
        /// null or empty value.
        /// </summary>
        public static object AppManifestAsSimpleObject(SignAppManifest appManifest)
        {
            IDictionary<string, object> manifest = new Dictionary<string, object>();
            manifest[$"type"] = appManifest.GetType().FullName;
            manifest["property_id"] = appManifest.Id;
            manifest["property_version"] = appManifest.Version;

            if (appManifest.MetaParameters != null && appManifest.MetaParameters.Any())
            {
                IList<object> mpSimples = new List<object>(appManifest.MetaParameters.Length);

                // Each meta-parameter gets a default value only when it is non-null, and a domain
                // only when it is not blank.
                foreach (var metaParameter in appManifest.MetaParameters)
                {
                    IDictionary<string, object> mpSimple = new Dictionary<string, object>();
                    mpSimple[$"type"] = metaParameter.GetType().FullName;
                    mpSimple["property_name"] = metaParameter.Name;

                    if (metaParameter.DefaultValue != null)
                    { mpSimple["property_defaultParameterValue"] = metaParameter.DefaultValue; }

                    if (!string.IsNullOrWhiteSpace(metaParameter.Domain))
                    { mpSimple["property_parameterDomain"] = metaParameter.Domain; }

                    mpSimples.Add(mpSimple);
                }

                manifest["property_metaParameters"] = mpSimples;
            }

            if (appManifest.Condition != null)
            {
                // The condition goes through BooleanValueAsSimpleObject, while resource-set
                // filters go through ExpressionAsSimpleObject. The two differ for a rule that
                // carries both built-in and markup data, and for an unexpected expression type.
                manifest["property_condition"] = BooleanValueAsSimpleObject(appManifest.Condition);
            }

            if (appManifest.Resources != null && appManifest.Resources.Any())
            {
                manifest["property_resources"] = ResourceSetsAsSimpleObject(appManifest.Resources);
            }

            return manifest;
        }

        /// <summary>
        /// Writes one dictionary per resource set, in input order. resourceSets must not be null
        /// because Count is called first. Each set's DistinctFields and Joins must be non-null
        /// because Any is called on them.
        /// </summary>
        public static object ResourceSetsAsSimpleObject(IEnumerable<ResourceDataSource> resourceSets)
        {
            IList<object> rSetSimples = new List<object>(resourceSets.Count());

            foreach (var resourceSet in resourceSets)
            {
                IDictionary<string, object> rSimples = new Dictionary<string, object>(resourceSets.Count());
                rSimples[$"type"] = resourceSet.GetType().FullName;
                // Ticks become whole milliseconds by integer division. For example, 300,000,000
                // ticks / 10,000 = 30,000, and any remainder under one millisecond is dropped.
                rSimples["property_updateInterval"] = resourceSet.UpdateIntervalTicks / TimeSpan.TicksPerMillisecond;
                rSimples["property_location"] = LocationAsSimpleObject(resourceSet.DynamicUrl);

                // The layout entry is always typed as FreeFormEventListLayout, whatever the set
                // holds. It carries distinct fields and the filter only when they exist.
                IDictionary<string, object> layoutSimple = new Dictionary<string, object>();
                layoutSimple[$"type"] = typeof(FreeFormEventListLayout).FullName;
                if (resourceSet.DistinctFields.Any())
                { layoutSimple["property_distinctFields"] = resourceSet.DistinctFields; }

                if (resourceSet.Filter != null)
                { layoutSimple["property_filter"] = ExpressionAsSimpleObject(resourceSet.Filter); }

                rSimples["property_layout"] = layoutSimple;
                rSimples["property_label"] = resourceSet.Label;
                rSimples["property_containsKeyValuePairs"] = resourceSet.ContainsVariableValues;
                // A null data format is written as a default XmlDataFormat by
                // DataFormatAsSimpleObject.
                rSimples["property_dataFormat"] = DataFormatAsSimpleObject(resourceSet.DataFormat);

                if (resourceSet.Joins.Any())
                { rSimples["property_joins"] = JoinedDataSetsAsSimpleObject(resourceSet.Joins); }

                rSetSimples.Add(rSimples);
            }

            return rSetSimples;
        }

        /// <summary>
        /// Each joined set carries its own location and data format, plus a join object listing
        /// master and detail field-name pairs in their original order. map.Join and its
        /// FieldMappings must be non-null.
        /// </summary>
        public static object JoinedDataSetsAsSimpleObject(IEnumerable<JoinedDataSet> joinedDataSets)
        {
            IList<object> joinSimples = new List<object>();

            foreach (var map in joinedDataSets)
            {
                IDictionary<string, object> mapSimple = new Dictionary<string, object>();
                mapSimple[$"type"] = map.GetType().FullName;
                mapSimple["property_location"] = LocationAsSimpleObject(map.DynamicUrl);
                mapSimple["property_dataFormat"] = DataFormatAsSimpleObject(map.DataFormat);

                IDictionary<string, object> joinSimple = new Dictionary<string, object>();
                joinSimple[$"type"] = map.Join.GetType().FullName;

                IList<object> joinMappingSimples = new List<object>(map.Join.FieldMappings.Count());
                foreach (var fm in map.Join.FieldMappings)
                {
                    IDictionary<string, object> joinMappingSimple = new Dictionary<string, object>();
                    joinMappingSimple[$"type"] = fm.GetType().FullName;
                    joinMappingSimple["property_masterFieldName"] = fm.MasterFieldName;
                    joinMappingSimple["property_detailFieldName"] = fm.DetailFieldName;

                    joinMappingSimples.Add(joinMappingSimple);
                }
                joinSimple["property_fieldMappings"] = joinMappingSimples;

                mapSimple["property_join"] = joinSimple;

                joinSimples.Add(mapSimple);
            }

            return joinSimples;
        }

        public static object DataFormatAsSimpleObject(DataFormat dataFormat)
        {
            // A null format is replaced by a new XmlDataFormat, so a format entry always appears
            // with XML settings.
            dataFormat = dataFormat ?? new XmlDataFormat();

            IDictionary<string, object> dataFormatSimple = new Dictionary<string, object>();
            dataFormatSimple[$"type"] = dataFormat.GetType().FullName;

            // The first matching branch wins. A format of any other type is written with only its
            // "type" key.
            if (dataFormat is CsvDataFormat csvDataFormat)
            {
                dataFormatSimple["property_separator"] = csvDataFormat.Separator;
                dataFormatSimple["property_qualifier"] = csvDataFormat.Qualifier;
                dataFormatSimple["property_useQualifier"] = csvDataFormat.UseQualifier;
                dataFormatSimple["property_escape"] = csvDataFormat.Escape;
                dataFormatSimple["property_useEscape"] = csvDataFormat.UseEscape;
                dataFormatSimple["property_hasHeaderRow"] = csvDataFormat.HasHeaderRow;
            }
            else if (dataFormat is XmlDataFormat xmlDataFormat)
            {
                dataFormatSimple["property_xPath"] = xmlDataFormat.XPath;
                dataFormatSimple["property_stylesheet"] = LocationAsSimpleObject(xmlDataFormat.Stylesheet);
                dataFormatSimple["property_useChildNodes"] = xmlDataFormat.UseChildNodes;
                dataFormatSimple["property_useAttributes"] = xmlDataFormat.UseAttributes;
            }
            else if (dataFormat is MapDataFormat mapDataFormat)
            {
                dataFormatSimple["property_map"] = mapDataFormat.ContentId;
            }
            else if (dataFormat is JsonDataFormat jsonDataFormat)
            {
                // The query type is written as its enum name rather than its number.
                dataFormatSimple["property_queryType"] = jsonDataFormat.QueryType.ToString();
                dataFormatSimple["property_query"] = jsonDataFormat.Query;
            }

            return dataFormatSimple;
        }

        #region Expressions
        /// <summary>
        /// Used for resource-set filters. A rule is written with its operator, field name and a
        /// typed value, and its Value must be non-null. Anything else is cast to BinaryOperation,
        /// so another BooleanValue subtype throws InvalidCastException. Both operands are then
        /// written recursively through this same method.
        /// </summary>
        static object ExpressionAsSimpleObject(BooleanValue expression)
        {
            IDictionary<string, object> expressionSimple = new Dictionary<string, object>();
            expressionSimple[$"type"] = expression.GetType().FullName;

            if (expression is EventListFilterRule ruleExpression)
            {
                // Only one of built-in or markup data is written, and built-in data takes
                // precedence when both are set.
                if (ruleExpression.BuiltinData != null)
                {
                    IDictionary<string, object> builtinSimple = new Dictionary<string, object>();
                    builtinSimple[$"type"] = ruleExpression.BuiltinData.GetType().FullName;
                    builtinSimple["property_builtInData"] = BuiltInDataAsSimpleObject(ruleExpression.BuiltinData.Builtin);

                    expressionSimple["property_builtInData"] = builtinSimple;
                }
                else if (ruleExpression.MarkupData != null)
                {
                    IDictionary<string, object> markupSimple = new Dictionary<string, object>();
                    markupSimple[$"type"] = ruleExpression.MarkupData.GetType().FullName;
                    markupSimple["property_text"] = ruleExpression.MarkupData.Text;

                    expressionSimple["property_markupData"] = markupSimple;
                }

                expressionSimple["property_expressionOperator"] = ruleExpression.Operator.ToString();
                expressionSimple["property_fieldName"] = ruleExpression.FieldName;

                IDictionary<string, object> valueSimple = new Dictionary<string, object>();
                var filterRuleValue = ruleExpression.Value;
                // Writes the value's type name plus one property chosen by its subtype. Offsets
                // held as TimeSpan are written as ticks, e.g. one hour becomes 36,000,000,000. A
                // value of an unlisted subtype gets only its type.
                valueSimple[$"type"] = filterRuleValue.GetType().FullName;

                if (filterRuleValue is FilterRuleMachineVariableValue mvValue)
                { valueSimple["property_variable"] = mvValue.VariableName; }
                else if (filterRuleValue is FilterRuleLiteralValue litValue)
                { valueSimple["property_literalValue"] = litValue.LiteralValue; }
                else if (filterRuleValue is FilterRuleBuiltinValue builtinValue)
                { valueSimple["property_builtInData"] = BuiltInDataAsSimpleObject(builtinValue.Builtin); }
                else if (filterRuleValue is FilterRuleDayValue dayValue)
                { valueSimple["property_dayOffset"] = dayValue.Offset; }
                else if (filterRuleValue is FilterRuleDateValue dateValue)
                { valueSimple["property_timeOffset"] = dateValue.Offset.Ticks; }
                else if (filterRuleValue is FilterRuleFieldValue fieldValue)
                { valueSimple["property_fieldName"] = fieldValue.FieldName; }

                expressionSimple["property_filterValue"] = valueSimple;
            }
            else
            {
                var binaryOperation = (BinaryOperation)expression;
                expressionSimple["property_leftValue"] = ExpressionAsSimpleObject(binaryOperation.Left);
                expressionSimple["property_rightValue"] = ExpressionAsSimpleObject(binaryOperation.Right);
                expressionSimple["property_binaryOperator"] = binaryOperation.Operator.ToString();
                expressionSimple["property_not"] = binaryOperation.Not;
            }

            return expressionSimple;
        }

        /// <summary>
        /// Returns null for null, so an optional built-in serializes as null. Date offsets are
        /// written as ticks. Environment and machine variables share the "property_variable" key
        /// and are told apart only by "type". Other subtypes get only their type.
        /// </summary>
        public static object BuiltInDataAsSimpleObject(FieldDataBuiltin builtIn)
        {
            if (builtIn == null) { return null; }

            IDictionary<string, object> builtInDataSimple = new Dictionary<string, object>();
            builtInDataSimple[$"type"] = builtIn.GetType().FullName;

            if (builtIn is ChannelResourceBuiltin chBuiltin) { builtInDataSimple["property_resourceKey"] = chBuiltin.Key; }
            else if (builtIn is DateBuiltin dateBuiltin) { builtInDataSimple["property_timeOffset"] = dateBuiltin.Offset.Ticks; }
            else if (builtIn is EnvironmentVariableBuiltin env) { builtInDataSimple["property_variable"] = env.VariableName; }
            else if (builtIn is MachineVariableBuiltin mvBuiltin) { builtInDataSimple["property_variable"] = mvBuiltin.VariableName; }
            else if (builtIn is PageNumberBuiltin pnBuiltin) { builtInDataSimple["property_pageOffset"] = pnBuiltin.Offset; }
            else if (builtIn is RowNumberBuiltin rnnBuiltin) { builtInDataSimple["property_rowOffset"] = rnnBuiltin.Offset; }
            else if (builtIn is UrlBuiltin urlBuiltin) { builtInDataSimple["property_location"] = LocationAsSimpleObject(urlBuiltin.Location); }

            return builtInDataSimple;
        }

        /// <summary>
        /// Entry point for manifest conditions. Unlike ExpressionAsSimpleObject, null yields null,
        /// and a rule with both built-in and markup data writes both. An unexpected subtype raises
        /// NotSupportedException rather than an invalid cast.
        /// </summary>
        public static object BooleanValueAsSimpleObject(BooleanValue booleanValue)
        {
            if (booleanValue == null) { return null; }

            if (booleanValue is EventListFilterRule ruleExpression)
            {
                IDictionary<string, object> expressionSimple = new Dictionary<string, object>();
                expressionSimple[$"type"] = ruleExpression.GetType().FullName;
                if (ruleExpression.BuiltinData != null)
                {
                    IDictionary<string, object> builtinSimple = new Dictionary<string, object>();
                    builtinSimple[$"type"] = ruleExpression.BuiltinData.GetType().FullName;
                    builtinSimple["property_builtInData"] = BuiltInDataAsSimpleObject(ruleExpression.BuiltinData.Builtin);

                    expressionSimple["property_builtInData"] = builtinSimple;
                }
                if (ruleExpression.MarkupData != null)
                {
                    IDictionary<string, object> markupSimple = new Dictionary<string, object>();
                    markupSimple[$"type"] = ruleExpression.MarkupData.GetType().FullName;
                    markupSimple["property_text"] = ruleExpression.MarkupData.Text;

                    expressionSimple["property_markupData"] = markupSimple;
                }

                expressionSimple["property_expressionOperator"] = ruleExpression.Operator.ToString();
                expressionSimple["property_fieldName"] = ruleExpression.FieldName;

                IDictionary<string, object> valueSimple = new Dictionary<string, object>();
                // Uses the same value mapping as ExpressionAsSimpleObject, with the subtype checks
                // in a different order. A value of an unlisted subtype again gets only its type
                // name.
                valueSimple[$"type"] = ruleExpression.Value.GetType().FullName;

                if (ruleExpression.Value is FilterRuleBuiltinValue builtinValue)
                { valueSimple["property_builtInData"] = BuiltInDataAsSimpleObject(builtinValue.Builtin); }
                else if (ruleExpression.Value is FilterRuleDateValue dateValue)
                { valueSimple["property_timeOffset"] = dateValue.Offset.Ticks; }
                else if (ruleExpression.Value is FilterRuleDayValue dayValue)
                { valueSimple["property_dayOffset"] = dayValue.Offset; }
                else if (ruleExpression.Value is FilterRuleFieldValue fieldValue)
                { valueSimple["property_fieldName"] = fieldValue.FieldName; }
                else if (ruleExpression.Value is FilterRuleLiteralValue litValue)
                { valueSimple["property_literalValue"] = litValue.LiteralValue; }
                else if (ruleExpression.Value is FilterRuleMachineVariableValue mvValue)
                { valueSimple["property_variable"] = mvValue.VariableName; }

                expressionSimple["property_filterValue"] = valueSimple;

                return expressionSimple;
            }
            else if (booleanValue is BinaryOperation binaryOperation)
            { return BinaryOperationAsSimpleObject(binaryOperation); }

            // Reached only for a non-null value that is neither a filter rule nor a binary
            // operation.
            throw new System.NotSupportedException($"Unexpected parameter type for {nameof(booleanValue)}: {booleanValue.GetType()}");
        }

        /// <summary>
        /// Recurses through BooleanValueAsSimpleObject, so a null operand appears as null rather
        /// than throwing, and nested rules and operations of any depth are handled.
        /// </summary>
        static object BinaryOperationAsSimpleObject(BinaryOperation binaryOperation)
        {
            Dictionary<string, object> binaryExpressionSimpleObject = new();

            binaryExpressionSimpleObject[$"type"] = binaryOperation.GetType().FullName;
            binaryExpressionSimpleObject["property_leftValue"] = BooleanValueAsSimpleObject(binaryOperation.Left);
            binaryExpressionSimpleObject["property_rightValue"] = BooleanValueAsSimpleObject(binaryOperation.Right);
            binaryExpressionSimpleObject["property_binaryOperator"] = binaryOperation.Operator.ToString();
            binaryExpressionSimpleObject["property_not"] = binaryOperation.Not;

            return binaryExpressionSimpleObject;
        }
        #endregion

        /// <summary>
        /// A null location gives null. Method, path and deployment behaviour are always written;
        /// every other setting is written only when it differs from its empty or default value.
        /// </summary>
        public static object LocationAsSimpleObject(DynamicUrl location)
        {
            if (location == null) { return null; }

            IDictionary<string, object> locationSimple = new Dictionary<string, object>();
            locationSimple[$"type"] = location.GetType().FullName;
            locationSimple["property_method"] = location.Method.ToString();
            locationSimple["property_path"] = location.Path;
            // Deployment behaviour is nested as an object {value: name} rather than a bare string.
            // Headers and query parameters below use the same "value" wrapper.
            locationSimple["property_deploymentBehavior"] = new { value = location.DeploymentBehavior.ToString() };

            if (!string.IsNullOrWhiteSpace(location.DeploymentBehaviorVariableName))
            { locationSimple["property_deploymentBehaviorVariable"] = location.DeploymentBehaviorVariableName; }

            // Cache data is written only when false, and download-immediately only when true. The
            // absence of either key stands for the other value.
            if (!location.CacheData) { locationSimple["property_cacheData"] = location.CacheData; }

            if (location.DownloadImmediately) { locationSimple["property_downloadImmediately"] = location.DownloadImmediately; }

            if (location.Headers.Any())
            {
                IDictionary<string, object> headers = new Dictionary<string, object>();
                headers["value"] = location.Headers;
                locationSimple["property_requestHeaders"] = headers;
            }

            if (location.Query.Any())
            {
                IDictionary<string, object> query = new Dictionary<string, object>();
                IDictionary<string, object> queryKeys = new Dictionary<string, object>();
                foreach (var kvp in location.Query)
                {
                    var urlValue = kvp.Value;

                    IDictionary<string, object> dvSimple = new Dictionary<string, object>();
                    dvSimple["type"] = urlValue.GetType().FullName;

                    if (urlValue is DynamicUrlLiteral dll)
                    {
                        // The "fwiincludemimetype" key, compared ignoring case, always gets "True"
                        // as its text, whatever literal is stored. Other literals keep their own
                        // text. Literal text sits under "text" without the "property_" prefix.
                        var text = kvp.Key.Equals("fwiincludemimetype", StringComparison.InvariantCultureIgnoreCase) ? bool.TrueString : dll.Text;
                        dvSimple["text"] = text;
                    }
                    else if (urlValue is DynamicUrlDateTime dt)
                    {
                        dvSimple["property_dateFormat"] = dt.Format;
                        dvSimple["property_dateOffset"] = dt.Offset;
                    }
                    else
                    { dvSimple["property_name"] = (urlValue as DynamicUrlMachineAttribute).Name; }

                    queryKeys[kvp.Key] = dvSimple;
                }
                query["value"] = queryKeys;
                locationSimple["property_queryParameters"] = query;
            }

            // Upload data is written only when the flag is set and data exists, so the flag itself
            // is only ever written as true.
            if (location.UseUploadData && location.UploadData != null)
            {
                locationSimple["property_useUploadData"] = location.UseUploadData;
                locationSimple["property_uploadData"] = location.UploadData;
            }

            // Password and domain are written only alongside a non-blank user name. Without one,
            // neither is written even when set.
            if (!string.IsNullOrWhiteSpace(location.Username))
            {
                locationSimple["property_userName"] = location.Username;

                if (!string.IsNullOrWhiteSpace(location.Password))
                { locationSimple["property_password"] = location.Password; }

                if (!string.IsNullOrWhiteSpace(location.Domain))
                { locationSimple["property_domain"] = location.Domain; }
            }

            // Presence is tested on the plain ConnectionString, but the encrypted form is what
            // gets written. Command text follows the same pattern and is written only within this
            // block.
            if (!string.IsNullOrWhiteSpace(location.ConnectionString))
            {
                locationSimple["property_connectionString"] = location.EncryptedConnectionString;

                if (!string.IsNullOrWhiteSpace(location.CommandText))
                { locationSimple["property_commandText"] = location.EncryptedCommandText; }
            }

            return locationSimple;
        }
    }
}
