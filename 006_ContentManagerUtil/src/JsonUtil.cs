/*
 * Static helpers for reading, patching, comparing and reformatting JSON text with
 * System.Text.Json. GetPropertyValue and UpdateProperties both walk dot-separated property paths.
 * UpdateProperties loads the object into a dictionary, swaps each nested object on a path for a
 * mutable dictionary, sets the leaf, then reserializes with the shared SerializerOptions.
 * DeepEquals parses both inputs and hands the roots to the nested JsonElementComparer.
 * DeserializeJson and DeserializeMessage flatten every value into a string through
 * StringConverter. Parse failures mostly log a warning or return a fallback value, while the
 * key-reading extensions throw ArgumentException instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalvaTro.Base;
using static Logging;

namespace ContentManager.Util;

public static class JsonUtil
{
    /// <summary>
    /// Shared settings: null-valued members are skipped on write, member names are written in
    /// camelCase and read case-insensitively, and nesting is limited to 128 levels. The naming
    /// policy does not rename dictionary keys, so the keys UpdateProperties writes keep their given
    /// casing.
    /// </summary>
    public static readonly JsonSerializerOptions SerializerOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        MaxDepth = 128
    };

    /// <summary>
    /// Get a property value from a JSON string
    /// </summary>
    /// <param name="value">JSON object as a string</param>
    /// <param name="propertyPath">Case-sensitive property path. For instance, "MyProperty.InternalProperty".</param>
    /// <returns></returns>
    public static string GetPropertyValue(string value, string propertyPath)
    {
        JsonElement jsonElement;
        try
        {
            // A null string throws here, and the catch turns that into a logged warning and a null
            // result.
            jsonElement = JsonSerializer.Deserialize<JsonElement>(value);
            // Arrays and scalars are rejected so the path walk below always starts on an object.
            if (jsonElement.ValueKind != JsonValueKind.Object) throw new InvalidOperationException("JSON cannot be parsed. Unexpected JSON: " + value);
        }
        catch (Exception e)
        {
            Logger.Warn($"{nameof(GetPropertyValue)}: Ignoring. Cannot parse JSON: {value}.", e);
            return null;
        }

        try
        {
            // Drill through the properties
            foreach (string property in propertyPath.Split('.'))
            {
                // Lookup is case-sensitive and overwrites jsonElement with the child. If an
                // intermediate value is not an object, TryGetProperty throws
                // InvalidOperationException, which the catch also handles.
                if (!jsonElement.TryGetProperty(property, out jsonElement))
                    throw new InvalidOperationException($"JSON property path \"{propertyPath}\" not found.");
            }
            // A string yields its unquoted text, while numbers, objects and arrays yield their raw
            // JSON. For example, {"a":{"b":"x"}} with path "a.b" returns x.
            return jsonElement.ToString();
        }
        catch (Exception e)
        {
            Logger.Warn($"{nameof(GetPropertyValue)}: Ignoring. Cannot get property \"{propertyPath}\" on JSON \"{value}\".", e);
            return null;
        }
    }

    /// <summary>
    /// Tries to set JSON properties. If errors occur (i. e. some properties cannot be set), those specific properties are not set but the others do.
    /// Properties not found in the JSON value are added.
    /// </summary>
    /// <param name="value">Object with properties.</param>
    /// <param name="keyValues">Dictionary with property paths as the keys (i. e. "MyProperty.InternalProperty") and their respective values.</param>
    /// <returns></returns>
    public static string UpdateProperties(string value, IDictionary<string,string> keyValues)
    {
        // This is the only input error that propagates; parse and per-key failures are logged
        // instead.
        if (keyValues == null) throw new ArgumentNullException(nameof(keyValues));
        IDictionary<string,object> jsonObject;
        try
        {
            // Top-level values arrive as boxed JsonElement instances. The JSON literal null gives
            // a null dictionary, so every key then fails at the null check below, and the method
            // returns "null".
            jsonObject = JsonSerializer.Deserialize<IDictionary<string,object>>(value);
        }
        catch (Exception e)
        {
            Logger.Warn($"{nameof(UpdateProperties)}: Ignoring object. Cannot parse JSON: \"{value}\".", e);
            return value;
        }

        foreach (KeyValuePair<string,string> kvp in keyValues)
        {
            // Each key restarts its walk from the root, so keys sharing a prefix reuse
            // dictionaries created by earlier keys.
            IDictionary<string,object> jsonProperties = jsonObject;
            try
            {
                string[] properties = kvp.Key.Split('.');
                for (int i = 0; i < properties.Length; i++)
                {
                    string property = properties[i];
                    if (jsonProperties == null) throw new InvalidOperationException($"JSON property path \"{kvp}\" not found.");

                    if (i == properties.Length - 1)
                    {
                        // Last property in the path: set the value.
                        try
                        {
                            // The value is tried as JSON first, so "42" becomes a number, "true" a
                            // boolean and "{\"x\":1}" an object. Plain text such as abc fails to
                            // parse and is stored as a raw string by the catch.
                            JsonElement jsonElement = JsonSerializer.Deserialize<JsonElement>(kvp.Value, SerializerOptions);
                         
                            // For fontWeight, a non-string value is reparsed wrapped in quotes.
                            // For example, "700" parses as the number 700 and is stored as the
                            // string "700". If the quoted text cannot be parsed, the catch stores
                            // the raw value instead.
                            if (jsonElement.ValueKind != JsonValueKind.String && RequiresStringType(property)) 
                                jsonElement = JsonSerializer.Deserialize<JsonElement>($@"""{kvp.Value}""", SerializerOptions);
                         
                            // Overwrites an existing property or adds a new one.
                            jsonProperties[property] = jsonElement;
                        }
                        catch (Exception)
                        {
                            // must be a string
                            jsonProperties[property] = kvp.Value;
                        }
                    }
                    else
                    {
                        // Check if we have the property in the object already
                        jsonProperties.TryGetValue(property, out object jsonProperty);
                        // A JsonElement object is read-only, so it is copied into a Dictionary
                        // that later segments can write into. The copy is shallow: its child
                        // values stay JsonElements until a later segment reaches them.
                        if (jsonProperty is JsonElement jsonElement)
                        {
                            if (jsonElement.ValueKind == JsonValueKind.Object)
                            {
                                // We must roll up our sleeves and replace the element with a dictionary so we can set a value (or start a new chain)
                                IDictionary<string,object> newJsonProperties = new Dictionary<string, object>();
                                foreach (JsonProperty jp in jsonElement.EnumerateObject())
                                {
                                    newJsonProperties[jp.Name] = jp.Value;
                                }

                                // The copy replaces the original in the parent, so the change is
                                // carried into the serialized output.
                                jsonProperties[property] = newJsonProperties;
                                jsonProperties = newJsonProperties;
                                // Skips the dictionary checks below, because jsonProperties
                                // already points at the new copy.
                                continue;
                            }
                        }
                        
                        // This matches an object already converted by an earlier key in the same
                        // call.
                        if (jsonProperty is IDictionary<string,object> dict)
                        {
                            jsonProperties = dict;
                        }
                        else
                        {
                            // start a new chain
                            IDictionary<string,object> newJsonProperties = new Dictionary<string,object>();
                            // Missing properties and non-object values are both replaced by an
                            // empty object. For example, {"a":5} with "a.b"="1" becomes
                            // {"a":{"b":1}}.
                            jsonProperties[property] = newJsonProperties;
                            jsonProperties = newJsonProperties;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only this key is skipped; values set by the other keys are kept.
                Logger.Warn($"{nameof(UpdateProperties)}: Ignoring property. Cannot set path \"{kvp.Key}\" to \"{kvp.Value}\" on JSON \"{value}\".", e);
            }
        }

        // JsonElement values are written back as their JSON, and dictionaries as objects.
        return JsonSerializer.Serialize(jsonObject, SerializerOptions);
    }
    
    private static bool RequiresStringType(string propertyName)
    {
        // Only fontWeight is matched, ignoring case.
        return propertyName.Equals("fontWeight", StringComparison.OrdinalIgnoreCase);
    }
    
    public static byte[] SerializeObject(object obj)
    {
        // Uses default serializer options rather than SerializerOptions.
        return obj == null ? null : Encoding.UTF8.GetBytes(JsonSerializer.Serialize(obj));
    }

    public static Dictionary<string, string> DeserializeMessage(byte[] messageBytes)
    {
        return DeserializeJson(Encoding.UTF8.GetString(messageBytes));
    }
    
    public static Dictionary<string, string> DeserializeJson(string json)
    {
        // A separate options object keeps StringConverter out of the shared SerializerOptions.
        // MaxDepth is not copied, so the serializer's default depth applies here.
        var options = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonUtil.SerializerOptions.DefaultIgnoreCondition,
            PropertyNameCaseInsensitive = JsonUtil.SerializerOptions.PropertyNameCaseInsensitive,
            PropertyNamingPolicy = JsonUtil.SerializerOptions.PropertyNamingPolicy
        };
        options.Converters.Add(new StringConverter());
        // Every value becomes a string. For example, {"n":1.50,"b":true,"o":{"x":1}} yields "1.5",
        // "true" and "{\"x\":1}".
        return JsonSerializer.Deserialize<Dictionary<string, string>>(json, options);
    }

    public static JsonElement JsonElementFromStream(Stream stream)
    {
        // Disposing the StreamReader also closes the caller's stream.
        using var sr = new StreamReader(stream);
        string jsonText = sr.ReadToEnd();
        return JsonSerializer.Deserialize<JsonElement>(jsonText);
    }

    public static string GetNonEmptyString(this JsonElement element, string key)
    {
        // The key must exist and hold a JSON string; a whitespace-only string still passes the
        // emptiness check below.
        string value = element.GetRequiredString(key);
        if (string.IsNullOrEmpty(value))
            throw new ArgumentException("JSON value empty for key " + key);
        return value;
    }

    private static string GetRequiredString(this JsonElement element, string key)
    {
        // This throws InvalidOperationException if element is not an object.
        if (!element.TryGetProperty(key, out var value))
            throw new ArgumentException("JSON key not found: " + key);
        // A JSON null has kind Null, so it is reported as the wrong type rather than returned.
        if (value.ValueKind != JsonValueKind.String)
            throw new ArgumentException($"JSON key {key}: expected a string but instead was a {value.ValueKind}");
        return value.GetString();
    }

    /// <summary>
    /// Performs a deep comparison of the structure and content for two JSON.
    /// </summary>
    /// <param name="jsonString1">A JSON string</param>
    /// <param name="jsonString2">A JSON string</param>
    /// <returns>True if the JSON are equal; otherwise, false</returns>
    public static bool DeepEquals(string jsonString1, string jsonString2)
    {
        jsonString1 = jsonString1.AsNullIfWhiteSpace();
        jsonString2 = jsonString2.AsNullIfWhiteSpace();

        // Equal text short-circuits before any parsing, so two identical invalid strings, or two
        // blank ones, compare as equal.
        if (string.Equals(jsonString1, jsonString2))
            return true;

        // A blank value on only one side is never equal to a non-blank one.
        if (jsonString1 == null || jsonString2 == null)
            return false;
        
        try
        {
            var comparer = new JsonElementComparer();
            using var element1 = JsonDocument.Parse(jsonString1);
            using var element2 = JsonDocument.Parse(jsonString2);

            // Property order is ignored, so {"a":1,"b":2} equals {"b":2,"a":1}. Numbers compare by
            // text, so 1 and 1.0 differ.
            return comparer.Equals(element1.RootElement, element2.RootElement);
        }
        catch
        {
            // Invalid JSON on either side, or a JsonException from the comparer, gives false.
            return false;
        }
    }

    public static string PrettyPrint<T>(T value)
    {
        // Only indentation is set; SerializerOptions is not applied.
        return System.Text.Json.JsonSerializer.Serialize(value, new JsonSerializerOptions(){
            WriteIndented = true,
        });
    }

    /// <summary>
    /// Takes some JSON and pretty prints it.
    /// </summary>
    /// <param name="json">Validated JSON, otherwise the JSON is returned as is without being beautified.</param>
    /// <returns></returns>
    public static string PrettyPrint(string json)
    {
        // Null, empty and whitespace-only input is returned unchanged.
        if (string.IsNullOrWhiteSpace(json))
            return json;

        try
        {
            // Serializing the document writes its root element.
            JsonDocument document = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(document, new JsonSerializerOptions(){
                WriteIndented = true
            });
        }
        catch
        {
            // Input that cannot be parsed is returned unchanged.
            return json;
        }
    }
    
    /// <summary>
    /// Takes some JSON and minifies it
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public static string FlatPrint(string json)
    {
        // Only null and empty are short-circuited; whitespace-only text fails to parse and falls
        // into the catch.
        if (string.IsNullOrEmpty(json))
            return json;
            
        try
        {
            // Reparsing drops all insignificant whitespace.
            JsonElement element = JsonSerializer.Deserialize<JsonElement>(json);
            return JsonSerializer.Serialize(element, new JsonSerializerOptions{ WriteIndented = false });
        }
        catch
        {
            return json.EnsureSingleLine();
        }
    }
    
    /// <summary>
    /// Extension method to safely get string properties from JSON elements
    /// </summary>
    /// <param name="element">The JSON element</param>
    /// <param name="propertyName">The property name to retrieve</param>
    /// <param name="result">The string value of the property, or null if not found</param>
    /// <returns>True if the property exists and is a string, false otherwise</returns>
    public static bool TryGetString(this JsonElement element, string propertyName, out string result)
    {
        // A missing property and a non-string value both return false. A non-object element makes
        // TryGetProperty throw.
        if (element.TryGetProperty(propertyName, out JsonElement property) && 
            property.ValueKind == JsonValueKind.String)
        {
            result = property.GetString();
            return true;
        }
        
        result = null;
        return false;
    }
    
    /// <summary>
    /// Compares JSON objects with deep comparison of structure and content.
    /// </summary>
    public class JsonElementComparer : IEqualityComparer<JsonElement>
    {
        /// <summary>
        /// The default of -1 is never reached by a depth counter that starts at 0, so hashing
        /// recurses through the whole tree.
        /// </summary>
        private int MaxHashDepth { get; } = -1;
        
        public JsonElementComparer()
        {
        }
        
        /// <summary>
        /// With depth d, arrays at depth d contribute only their length and objects at depth d
        /// contribute nothing, which keeps hashing of deep trees cheap.
        /// </summary>
        public JsonElementComparer(int maxHashDepth)
        {
            this.MaxHashDepth = maxHashDepth;
        }
        
        public bool Equals(JsonElement x, JsonElement y)
        {
            if (x.ValueKind != y.ValueKind)
                return false;

            switch (x.ValueKind)
            {
                case JsonValueKind.Undefined:
                case JsonValueKind.True:
                case JsonValueKind.False:
                case JsonValueKind.Null:
                    // For these kinds, matching kinds alone means equal.
                    return true;
                    
                case JsonValueKind.Number:
                    // Raw text comparison means 100 and 1e2 differ, which matches the hash below.
                    return x.GetRawText() == y.GetRawText();
                    
                case JsonValueKind.String:
                    return x.GetString() == y.GetString();
                    
                case JsonValueKind.Array:
                    // Array order matters, and elements are compared recursively with this
                    // comparer.
                    return x.EnumerateArray().SequenceEqual(y.EnumerateArray(), this);
                    
                case JsonValueKind.Object:
                    var xProperties = x.EnumerateObject().ToList();
                    var yProperties = y.EnumerateObject().ToList();

                    if (xProperties.Count != yProperties.Count)
                        return false;

                    // Ordinal sorting lines up properties by name regardless of document order.
                    // OrderBy is stable, so duplicate names keep their document order.
                    var xSorted = xProperties.OrderBy(p => p.Name, StringComparer.Ordinal);
                    var ySorted = yProperties.OrderBy(p => p.Name, StringComparer.Ordinal);

                    for (int i = 0; i < xProperties.Count; i++)
                    {
                        var xProp = xSorted.ElementAt(i);
                        var yProp = ySorted.ElementAt(i);

                        // Both the name and the recursively compared value must match at each
                        // sorted position.
                        if (xProp.Name != yProp.Name || !this.Equals(xProp.Value, yProp.Value))
                            return false;
                    }
                    return true;
                    
                default:
                    throw new JsonException($"Unknown JsonValueKind {x.ValueKind}");
            }
        }

        public int GetHashCode(JsonElement obj)
        {
            // Hashing starts at depth 0, which MaxHashDepth is measured against.
            return GetHashCode(obj, 0);
        }
        
        private int GetHashCode(JsonElement obj, int depth)
        {
            var additionalSourcesOfHash = new List<object>();

            switch (obj.ValueKind)
            {
                case JsonValueKind.Undefined:
                case JsonValueKind.True:
                case JsonValueKind.False:
                case JsonValueKind.Null:
                    // These kinds add no items, so true, false and null all hash to 0. That is
                    // allowed, because Equals never matches different kinds.
                    break;
                case JsonValueKind.Number:
                    // Raw text is used, consistent with Equals.
                    additionalSourcesOfHash.Add(obj.GetRawText());
                    break;
                case JsonValueKind.String:
                    additionalSourcesOfHash.Add(obj.GetString());
                    break;
                case JsonValueKind.Array:
                    // Below the depth limit, each element's hash is added in order.
                    if (depth != this.MaxHashDepth)
                    {
                        foreach (var arrayElement in obj.EnumerateArray())
                        {
                            additionalSourcesOfHash.Add(GetHashCode(arrayElement, depth + 1));
                        }
                    }
                    else
                        additionalSourcesOfHash.Add(obj.GetArrayLength());
                    break;
                case JsonValueKind.Object:
                    var properties = obj.EnumerateObject();
                    // Only the values are hashed, in ordinal name order to match Equals. {"a":1}
                    // and {"b":1} therefore share a hash, which is allowed.
                    foreach (var property in properties.OrderBy(p => p.Name, StringComparer.Ordinal))
                    {
                        if (depth != this.MaxHashDepth)
                            additionalSourcesOfHash.Add(GetHashCode(property.Value, depth + 1));
                    }
                    break;
                default:
                    throw new JsonException($"Unknown {nameof(System.Text.Json.JsonValueKind)} {obj.ValueKind}.");
            }

            // Folds the items into one int. For items h0 and h1, a becomes h0, then b becomes
            // 63689*378551 and a becomes h0*b+h1. An empty list gives 0, and overflow wraps.
            int a = 0;
            int b = 63689;

            for (int i = 0; i < additionalSourcesOfHash.Count; i++)
            {
                if (i > 0) b *= 378551;
                // String hashes are randomized per process in .NET, so these values are not stable
                // across runs.
                a = a * b + additionalSourcesOfHash[i].GetHashCode();
            }
            return a;
        }
    }
    
    public class StringConverter : JsonConverter<string>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            // Applies only to string targets.
            return typeof(string) == typeToConvert;
        }

        public override string Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Number:
                    // Integers that fit a long keep their exact digits. Anything else goes through
                    // double, formatted with the invariant culture so 1.5 stays "1.5".
                    if (reader.TryGetInt64(out long l))
                        return l.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    else
                        return reader.GetDouble().ToString(System.Globalization.CultureInfo.InvariantCulture);
                case JsonTokenType.True:
                case JsonTokenType.False:
                    // bool.ToString gives True or False, which is lowered to match the JSON
                    // literals.
                    return reader.GetBoolean().ToString().ToLowerInvariant();
                case JsonTokenType.String:
                    // String tokens are returned as their decoded text.
                    return reader.GetString();
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // Objects and arrays are returned as their raw JSON text.
            return document.RootElement.Clone().ToString();
        }

        /// <summary>
        /// Every value is written back as a JSON string.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value);
    }
}
