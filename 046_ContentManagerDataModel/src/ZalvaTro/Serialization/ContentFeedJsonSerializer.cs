using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ZalvaTro.Serialization
{
    /// <summary>
    /// Reads and writes the JSON that content feeds carry in their columns: conditions (the shape
    /// JsonSerializer.BooleanValueAsSimpleObject writes, each object naming its class in "type") and
    /// recurrence lists (RecurrenceModel objects).
    /// </summary>
    public static class ContentFeedJsonSerializer
    {
        public static string BooleanValueToJsonString(BooleanValue booleanValue)
        {
            return System.Text.Json.JsonSerializer.Serialize(JsonSerializer.BooleanValueAsSimpleObject(booleanValue));
        }

        /// <summary>
        /// False, with a null condition, for blank text or text that is not a condition; the
        /// failure is logged.
        /// </summary>
        public static bool TryParseJsonString(string json, out BooleanValue condition)
        {
            condition = null;
            if (string.IsNullOrWhiteSpace(json)) { return false; }

            try
            {
                var root = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(json);
                condition = ParseBooleanValue(root);
            }
            catch (Exception ex) { Logging.Logger.Warn($"Unable to parse string \"{json}\" as a condition.", ex); }

            return condition != null;
        }

        /// <summary>
        /// Accepts a JSON array of recurrences, or a single recurrence object. False, with null
        /// recurrences, for blank text or text that does not parse; the failure is logged.
        /// </summary>
        public static bool TryParseJsonString(string json, out IEnumerable<Recurrence> recurrences)
        {
            recurrences = null;
            if (string.IsNullOrWhiteSpace(json)) { return false; }

            try
            {
                var root = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(json);
                var models = root.ValueKind == JsonValueKind.Array
                    ? System.Text.Json.JsonSerializer.Deserialize<List<RecurrenceModel>>(json)
                    : new List<RecurrenceModel> { System.Text.Json.JsonSerializer.Deserialize<RecurrenceModel>(json) };
                recurrences = models.Where(model => model != null).Select(model => model.Recurrence).ToList();
            }
            catch (Exception ex) { Logging.Logger.Warn($"Unable to parse string \"{json}\" as recurrences.", ex); }

            return recurrences != null;
        }

        static BooleanValue ParseBooleanValue(JsonElement element)
        {
            if (element.ValueKind == JsonValueKind.Null) { return null; }

            var value = CreateInstance<BooleanValue>(element);
            if (value is EventListFilterRule rule)
            {
                if (TryGetObject(element, "property_builtInData", out var builtinData))
                {
                    var data = CreateInstance<FreeFormBuiltinData>(builtinData);
                    if (TryGetObject(builtinData, "property_builtInData", out var builtin))
                    { data.Builtin = ParseBuiltin(builtin); }
                    rule.BuiltinData = data;
                }
                if (TryGetObject(element, "property_markupData", out var markupData))
                {
                    var data = CreateInstance<FreeFormMarkupData>(markupData);
                    data.Text = GetString(markupData, "property_text");
                    rule.MarkupData = data;
                }
                if (element.TryGetProperty("property_expressionOperator", out var op))
                { rule.Operator = (EventListFilterOperator)Enum.Parse(typeof(EventListFilterOperator), op.GetString()); }
                rule.FieldName = GetString(element, "property_fieldName");
                if (TryGetObject(element, "property_filterValue", out var filterValue))
                { rule.Value = ParseFilterRuleValue(filterValue); }
            }
            else if (value is BinaryOperation operation)
            {
                operation.Left = element.TryGetProperty("property_leftValue", out var left) ? ParseBooleanValue(left) : null;
                operation.Right = element.TryGetProperty("property_rightValue", out var right) ? ParseBooleanValue(right) : null;
                if (element.TryGetProperty("property_binaryOperator", out var op))
                { operation.Operator = (BinaryOperator)Enum.Parse(typeof(BinaryOperator), op.GetString()); }
                operation.Not = element.TryGetProperty("property_not", out var not) && not.ValueKind == JsonValueKind.True;
            }
            else
            {
                throw new NotSupportedException($"Unexpected condition type: {value.GetType()}");
            }

            return value;
        }

        static FilterRuleValue ParseFilterRuleValue(JsonElement element)
        {
            var value = CreateInstance<FilterRuleValue>(element);
            switch (value)
            {
                case FilterRuleBuiltinValue builtinValue:
                    if (TryGetObject(element, "property_builtInData", out var builtin)) { builtinValue.Builtin = ParseBuiltin(builtin); }
                    break;
                case FilterRuleDateValue dateValue:
                    if (element.TryGetProperty("property_timeOffset", out var ticks)) { dateValue.OffsetTicks = ticks.GetInt64(); }
                    break;
                case FilterRuleDayValue dayValue:
                    if (element.TryGetProperty("property_dayOffset", out var days)) { dayValue.Offset = days.GetInt32(); }
                    break;
                case FilterRuleFieldValue fieldValue:
                    fieldValue.FieldName = GetString(element, "property_fieldName");
                    break;
                case FilterRuleLiteralValue literalValue:
                    if (element.TryGetProperty("property_literalValue", out var literal)) { literalValue.LiteralValue = ParseLiteral(literal); }
                    break;
                case FilterRuleMachineVariableValue variableValue:
                    variableValue.VariableName = GetString(element, "property_variable");
                    break;
            }

            return value;
        }

        static FieldDataBuiltin ParseBuiltin(JsonElement element)
        {
            var builtin = CreateInstance<FieldDataBuiltin>(element);
            switch (builtin)
            {
                case ChannelResourceBuiltin resource:
                    resource.Key = GetString(element, "property_resourceKey");
                    break;
                case DateBuiltin date:
                    if (element.TryGetProperty("property_timeOffset", out var ticks)) { date.Offset = TimeSpan.FromTicks(ticks.GetInt64()); }
                    break;
                case EnvironmentVariableBuiltin environment:
                    environment.VariableName = GetString(element, "property_variable");
                    break;
                case MachineVariableBuiltin machineVariable:
                    machineVariable.VariableName = GetString(element, "property_variable");
                    break;
                case PageNumberBuiltin page:
                    if (element.TryGetProperty("property_pageOffset", out var pageOffset)) { page.Offset = pageOffset.GetInt32(); }
                    break;
                case RowNumberBuiltin row:
                    if (element.TryGetProperty("property_rowOffset", out var rowOffset)) { row.Offset = rowOffset.GetInt32(); }
                    break;
                case UrlBuiltin url:
                    if (TryGetObject(element, "property_location", out var location)) { url.Location = ParseLocation(location); }
                    break;
            }

            return builtin;
        }

        /// <summary>
        /// Reads the address, method, deployment behavior, caching and headers of a location written
        /// by JsonSerializer.LocationAsSimpleObject; an absent property_cacheData means true.
        /// </summary>
        static DynamicUrl ParseLocation(JsonElement element)
        {
            var location = new DynamicUrl(GetString(element, "property_path") ?? string.Empty);
            if (element.TryGetProperty("property_method", out var method))
            { location.Method = (DynamicUrl.RequestMethod)Enum.Parse(typeof(DynamicUrl.RequestMethod), method.GetString()); }
            if (TryGetObject(element, "property_deploymentBehavior", out var behavior) && behavior.TryGetProperty("value", out var behaviorValue))
            { location.DeploymentBehavior = (DeploymentBehavior)Enum.Parse(typeof(DeploymentBehavior), behaviorValue.GetString()); }
            if (element.TryGetProperty("property_deploymentBehaviorVariable", out var behaviorVariable))
            { location.DeploymentBehaviorVariableName = behaviorVariable.GetString(); }
            location.CacheData = !element.TryGetProperty("property_cacheData", out var cacheData) || cacheData.ValueKind != JsonValueKind.False;
            location.DownloadImmediately = element.TryGetProperty("property_downloadImmediately", out var download) && download.ValueKind == JsonValueKind.True;
            if (TryGetObject(element, "property_requestHeaders", out var headers) && TryGetObject(headers, "value", out var headerValues))
            {
                foreach (var header in headerValues.EnumerateObject())
                { location.Headers[header.Name] = header.Value.GetString(); }
            }

            return location;
        }

        static object ParseLiteral(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.TryGetInt64(out var whole) ? (object)whole : element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                default: return element.GetRawText();
            }
        }

        /// <summary>
        /// Makes the class named by the object's "type" (a full name in this assembly); a missing
        /// name, or one that is not a T, throws.
        /// </summary>
        static T CreateInstance<T>(JsonElement element) where T : class
        {
            var typeName = GetString(element, "type");
            var type = string.IsNullOrEmpty(typeName) ? null : typeof(T).Assembly.GetType(typeName, false);
            if (type == null || type.IsAbstract || !typeof(T).IsAssignableFrom(type))
            {
                throw new NotSupportedException($"\"{typeName}\" is not a {typeof(T).Name} type.");
            }

            return (T)Activator.CreateInstance(type);
        }

        static bool TryGetObject(JsonElement element, string name, out JsonElement value)
        {
            return element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.Object;
        }

        static string GetString(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }
}
