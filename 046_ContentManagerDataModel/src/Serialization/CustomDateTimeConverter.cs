/*
 * Writes DateTime values as strings in a format supplied by the caller and reads them back with
 * DateTime.Parse.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ContentManager.DataModel.Serialization
{
    class CustomDateTimeConverter : JsonConverter<DateTime>
    {
        string DateTimeFormat;

        public CustomDateTimeConverter(string format)
        {
            DateTimeFormat = format ?? throw new ArgumentNullException("format");
        }

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Reading ignores DateTimeFormat: any string that DateTime.Parse accepts under the
            // current culture is taken.
            return DateTime.Parse(reader.GetString());
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString(DateTimeFormat));
        }
    }
}
