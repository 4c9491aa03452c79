/*
 * Wraps a CursorProperties object for JSON. Each property reads and writes straight through to the
 * wrapped instance, so deserialising fills that object in place. The parameterless constructor
 * gives the serializer a fresh instance to fill, while the other constructor rejects null.
 */
using System;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class CursorPropertiesModel
	{
		public CursorPropertiesModel()
		{
			CursorProperties = new ContentManager.DataModel.CursorProperties();
		}

		public CursorPropertiesModel(ContentManager.DataModel.CursorProperties cursorProperties)
		{
			CursorProperties = cursorProperties ?? throw new ArgumentNullException(nameof(cursorProperties));
		}

		[JsonPropertyName("fetch")]
		public int Fetch
		{
			get { return CursorProperties.FetchCount; }
			set { CursorProperties.FetchCount = value; }
		}

		/// <summary>
		/// Accepts wrap as true, false, "true" or "false" through BooleanStringJsonConverter.
		/// </summary>
		[JsonPropertyName("wrap")]
		[JsonConverter(typeof(BooleanStringJsonConverter))]
		public bool CanWrap
		{
			get { return CursorProperties.CanWrap; }
			set { CursorProperties.CanWrap = value; }
		}

		[JsonIgnore]
		public ContentManager.DataModel.CursorProperties CursorProperties { get; private set; }
	}
}
