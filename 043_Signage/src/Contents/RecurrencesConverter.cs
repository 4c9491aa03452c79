using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalvaTro.Serialization;

namespace Signage.Contents
{
    /// <summary>
    /// Reads the "Recurrences" property of a Content Feed item's properties: a JSON array of
    /// recurrences or a single recurrence object, as the Recurrences column allows.
    /// </summary>
    internal class RecurrencesConverter : JsonConverter<IEnumerable<RecurrenceModel>>
    {
        public override IEnumerable<RecurrenceModel> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.StartArray:
                    return System.Text.Json.JsonSerializer.Deserialize<List<RecurrenceModel>>(ref reader, options);
                default:
                    return new List<RecurrenceModel> { System.Text.Json.JsonSerializer.Deserialize<RecurrenceModel>(ref reader, options) };
            }
        }

        public override void Write(Utf8JsonWriter writer, IEnumerable<RecurrenceModel> value, JsonSerializerOptions options)
        {
            System.Text.Json.JsonSerializer.Serialize(writer, value, options);
        }
    }
}
