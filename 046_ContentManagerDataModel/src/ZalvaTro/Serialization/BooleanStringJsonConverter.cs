/*
 * Lets bool properties accept either a JSON boolean or a quoted string such as "true", while
 * always writing a plain JSON boolean.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	public class BooleanStringJsonConverter : JsonConverter<bool>
	{
		public override bool Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
		{
			// bool.Parse ignores case and surrounding whitespace; any other text, such as "yes",
			// throws FormatException.
			return reader.TokenType == JsonTokenType.String ?
				bool.Parse(reader.GetString()) :
				reader.GetBoolean();
		}

		public override void Write(Utf8JsonWriter writer, bool boolValue, JsonSerializerOptions options)
		{
			writer.WriteBooleanValue(boolValue);
		}
	}
}
