/*
 * Gives a read-only JSON view of a TextFormat that also accepts a null format. Every getter uses
 * ?., so a null format writes null strings, font size 0 and auto-size true. The effect and frame
 * sub-models are built once in the constructor, so they reflect the Effect and Frame objects held
 * at that moment.
 */
using System;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class TextFormatModel
	{
		ContentManager.DataModel.TextFormat _textFormat;
		EffectModel _effectModel;
		FrameModel _frameModel;

		public TextFormatModel(ContentManager.DataModel.TextFormat textFormat)
		{
			_textFormat = textFormat;
			// A null format, or a format with no effect or frame, leaves that sub-model null, and
			// the member is written as null.
			_effectModel = textFormat == null || textFormat.Effect == null ?
				null :
				new EffectModel(textFormat.Effect);

			_frameModel = textFormat == null || textFormat.Frame == null ?
				null :
				new FrameModel(textFormat.Frame);
		}

		[JsonPropertyName("fontFamily")]
		public string FontFamily
		{
			get { return _textFormat?.FamilyName; }
		}

		[JsonPropertyName("fontSize")]
		public double FontSize
		{
			// The size falls back to 0 when there is no format.
			get { return _textFormat?.SizeInPoints ?? 0; }
		}

		[JsonPropertyName("fontStretch")]
		public string Stretch
		{
			get { return _textFormat?.WpfStretch; }
		}

		[JsonPropertyName("fontStyle")]
		public string Style
		{
			get { return _textFormat?.WpfStyle; }
		}

		[JsonPropertyName("fontWeight")]
		public string Weight
		{
			get { return _textFormat?.WpfWeight; }
		}

		[JsonPropertyName("textDecoration")]
		public string Decoration
		{
			get { return _textFormat?.WpfDecorations; }
		}

		[JsonPropertyName("fontColor")]
		public string FontColor
		{
			get { return _textFormat?.ForeColorHtml; }
		}

		[JsonPropertyName("textAlignment")]
		[JsonConverter(typeof(JsonStringEnumConverter))]
		public ZalvaTro.Base.ContentAlignment? TextAlignment
		{
			// Enum values are written by name; with no format the alignment is null.
			get { return _textFormat?.Alignment; }
		}

		[JsonPropertyName("textAutoSize")]
		public bool AutoSize
		{
			// A missing format reports auto-size as true, not false.
			get { return _textFormat?.AutoSize ?? true; }
		}

		[JsonPropertyName("textSizeBehavior")]
		[JsonConverter(typeof(JsonStringEnumConverter))]
		public ContentManager.DataModel.TextSizeBehavior? SizeBehavior
		{
			get { return _textFormat?.SizeBehavior; }
		}

		[JsonPropertyName("fontLeading")]
		public double? Leading
		{
			get
			{
				// Leading is written only when HasLeading is true; otherwise it is null rather
				// than 0.
				return _textFormat?.HasLeading == true ?
					_textFormat.Leading : default(double?);
			}
		}

		[JsonPropertyName("variable")]
		public string VariableName
		{
			get { return _textFormat?.VariableName; }
		}

		[JsonPropertyName("effect")]
		public EffectModel Effect
		{
			get { return _effectModel; }
		}

		[JsonPropertyName("frame")]
		public FrameModel Frame
		{
			get { return _frameModel; }
		}
	}
}
