/*
 * Reads a bool from JSON true/false, from strings accepted by bool.TryParse, or from numbers where
 * any nonzero value is true. Any other token throws JsonException. Writing always emits a plain
 * true/false literal.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ContentManager.Util;

public class LenientBoolConverter : JsonConverter<bool>
{
    public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options) => writer.WriteBooleanValue(value);

    public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.True: return true;
            case JsonTokenType.False: return false;

            case JsonTokenType.String:
                // "True" and " false " are accepted, but "yes" or "1" as a string throws.
                if (!bool.TryParse(reader.GetString(), out bool result))
                    throw new JsonException();
                return result;

            case JsonTokenType.Number:
                if (reader.TryGetInt64(out long integer))
                    return Convert.ToBoolean(integer);
                else
                    return reader.TryGetDouble(out double floatPoint) && Convert.ToBoolean(floatPoint);

            default: throw new JsonException();
        }
    }
}
