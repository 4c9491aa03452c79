using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ContentManager.Util;

/// <summary>
/// Reads and writes an enum as text: a member's [EnumMember] value when it has one, else its name
/// as spelled. Reading ignores case, and text that names no member gives the member called
/// "Unknown" (any case) when the enum has one, else the enum's default value, instead of failing.
/// </summary>
public class LenientStringEnumConverter<T> : JsonConverter<T> where T : struct, Enum
{
    private static readonly Dictionary<T, string> TextByValue = new Dictionary<T, string>();
    private static readonly Dictionary<string, T> ValueByText = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
    private static readonly T FallbackValue;

    static LenientStringEnumConverter()
    {
        foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            var value = (T)field.GetValue(null);
            var text = field.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? field.Name;
            if (!TextByValue.ContainsKey(value))
                TextByValue[value] = text;
            if (!ValueByText.ContainsKey(text))
                ValueByText[text] = value;
            if (!ValueByText.ContainsKey(field.Name))
                ValueByText[field.Name] = value;
            if (string.Equals(field.Name, "Unknown", StringComparison.OrdinalIgnoreCase))
                FallbackValue = value;
        }
    }

    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                var text = reader.GetString();
                return text != null && ValueByText.TryGetValue(text.Trim(), out var value) ? value : FallbackValue;

            case JsonTokenType.Number:
                // A number is taken as the member's underlying value only when a member has it.
                if (reader.TryGetInt64(out var number))
                {
                    var candidate = (T)Enum.ToObject(typeof(T), number);
                    if (Enum.IsDefined(typeof(T), candidate))
                        return candidate;
                }
                return FallbackValue;

            default:
                reader.Skip();
                return FallbackValue;
        }
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(TextByValue.TryGetValue(value, out var text) ? text : value.ToString());
    }
}
