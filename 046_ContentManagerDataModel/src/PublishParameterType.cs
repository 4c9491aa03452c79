/*
 * Publish parameter kinds, read and written as JSON through Util.LenientStringEnumConverter
 * instead of the standard string converter.
 */
using System.Text.Json.Serialization;
using Util = ContentManager.Util;

namespace ContentManager.DataModel {
	[JsonConverter(typeof(Util.LenientStringEnumConverter<PublishParameterType>))]
	public enum PublishParameterType {
		String,
		Dropdown,
		Bool,
		Number,
		Date,
		TimeSpan,
		MediaUrl,
		Color,
		ExternalFont,
		Font,
		FontUrl,
		Thumbnail,
		Table,
		RadioButton,
		Hidden,
		General,
		Integration,
		Unknown,
	}
}
