/*
 * Holds the settings of a numeric keypad input: digit formatting, sizes, back color, text box
 * bounds, password masking and audio. Public setters route through ProcessChange, while the
 * Serializable* string properties parse semicolon-separated text, fall back to the static defaults
 * on null or empty input, and write the fields directly without calling ProcessChange. Equals,
 * GetHashCode and Assign each cover the same eleven properties, so a new property must be added to
 * all three. DependentPersistentItems adds the number format to the base list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;
using FontStyle = ZalvaTro.Base.FontStyle;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class NumericUserInput : UserInput
	{
		#region Fields
		/// <summary>
		/// This instance initializer can use static readonly defaults declared further down,
		/// because static fields are initialized before any instance is built.
		/// </summary>
		private TextFormat _numberFormat = new TextFormat(defaultFontName, defaultFontSize, defaultFontStyle, defaultFontColor, ContentAlignment.BottomCenter);
		private PaddingI _margin = _defaultMargin;
		private bool _drawNumbers = true;
		private Size _numberSize = _defaultNumberSize;
		/// <summary>
		/// The back color is stored as text, and NumberBackColor parses this text on every read.
		/// </summary>
		private string _numberBackColorHtml = Forms.ColorToText(defaultActiveCaptionColor);
		private int _numberSpacing;
		private int _maxLength;
		private bool _useTextBox = true;
		private Rectangle _textBoxBounds = _defaultTextBoxBounds;
		private bool _usePasswordChar = true;
		private bool _useAudio;
		#endregion

		[XmlIgnore]
		public override bool NameSpecified
		{
			get
			{
				// Under the XmlSerializer Specified convention, always returning false keeps Name
				// out of the serialized output.
				return false;
			}
		}

		#region Margin
		public virtual PaddingI Margin
		{
			get
			{
				return _margin;
			}
			set
			{
				ProcessChange(ref _margin, value, "Margin");
			}
		}
		[XmlIgnore]
		public virtual string SerializableMargin
		{
			get
			{
				return Forms.PaddingToText(Margin, ";");
			}
			set
			{
				// With null or empty text the margin returns to the default (0, 151, 0, 0); this
				// path raises no change through ProcessChange.
				_margin = !string.IsNullOrEmpty(value)
								? Forms.PaddingFromText(value, new[] { ";" })
								: _defaultMargin;
			}
		}
		#endregion

		#region DrawNumbers
		public virtual bool DrawNumbers
		{
			get
			{
				return _drawNumbers;
			}
			set
			{
				ProcessChange(ref _drawNumbers, value, "Draw numbers");
			}
		}
		#endregion

		#region NumberFormat
		[ExternalProperty("property_numberTextFormat")]
		public virtual TextFormat NumberFormat
		{
			get
			{
				return _numberFormat;
			}
			set
			{
				// Rejecting null here means a format can't be cleared through the property, though
				// the field may still be replaced through Assign's clone path.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				ProcessChange(ref _numberFormat, value, "Number format");
			}
		}
		#endregion

		#region Number Size
		public virtual Size NumberSize
		{
			get
			{
				return _numberSize;
			}
			set
			{
				ProcessChange(ref _numberSize, value, "Number size");
			}
		}
		[XmlIgnore]
		public virtual string SerializableNumberSize
		{
			get
			{
				Size size = this.NumberSize;
				// Writes width;height, so the default 100 by 66 becomes "100;66".
				return size.Width.ToString() + ";" + size.Height.ToString();
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					_numberSize = _defaultNumberSize;
				}
				else
				{
					// The split is at the first ';': for "100;66", ix is 3, giving width 100 and
					// height 66. Text without a ';' makes Substring throw, and non-numeric parts
					// make int.Parse throw.
					int ix = value.IndexOf(';');
					int width = int.Parse(value.Substring(0, ix));
					int height = int.Parse(value.Substring(ix + 1));
					_numberSize = new Size(width, height);
				}
			}
		}
		#endregion

		#region NumberBackColor
		[XmlIgnore]
		public virtual Color NumberBackColor
		{
			get
			{
				return Forms.ColorFromText(NumberBackColorHtml);
			}
			set
			{
				// Writing the color goes through NumberBackColorHtml, so the change is recorded
				// once, against the text form.
				NumberBackColorHtml = Forms.ColorToText(value);
			}
		}

		public virtual string NumberBackColorHtml
		{
			get
			{
				return _numberBackColorHtml;
			}
			set
			{
				ProcessChange(ref _numberBackColorHtml, value, "Number background color");
			}
		}
		#endregion

		#region NumberSpacing
		public virtual int NumberSpacing
		{
			get
			{
				return _numberSpacing;
			}
			set
			{
				ProcessChange(ref _numberSpacing, value, "Number spacing");
			}
		}
		#endregion

		#region MaxLength
		public virtual int MaxLength
		{
			get
			{
				return _maxLength;
			}
			set
			{
				ProcessChange(ref _maxLength, value, "Maximum digits");
			}
		}
		#endregion

		#region UseTextBox
		/// <summary>
		/// Gets or sets a flag indicating whether this uses a text box (a big box listing the users' keyed input).
		/// </summary>
		/// <value><see langword="true"/> if this uses a text box; otherwise, <see langword="false"/> to only show an inline number string/count.</value>
		public virtual bool UseTextBox
		{
			get
			{
				return _useTextBox;
			}
			set
			{
				ProcessChange(ref _useTextBox, value, "Use text box");
			}
		}
		#endregion

		#region TextBoxBounds
		public virtual Rectangle TextBoxBounds
		{
			get
			{
				return _textBoxBounds;
			}
			set
			{
				ProcessChange(ref _textBoxBounds, value, "Text box bounds");
			}
		}
		[XmlIgnore]
		public virtual string SerializableTextBoxBounds
		{
			get
			{
				// The invariant culture and ';' separator keep the text the same on any machine
				// locale.
				return Forms.RectangleToText(this.TextBoxBounds, I18n.InvariantCulture, ";");
			}
			set
			{
				// Empty or null text leaves the default bounds of (22, 25, 439, 100) in place.
				Rectangle bounds = _defaultTextBoxBounds;
				if (!string.IsNullOrEmpty(value))
				{
					bounds = Forms.RectangleFromText(value, I18n.InvariantCulture, ";");
				}
				_textBoxBounds = bounds;
			}
		}
		#endregion

		#region UsePasswordChar
		public virtual bool UsePasswordChar
		{
			get
			{
				return _usePasswordChar;
			}
			set
			{
				ProcessChange(ref _usePasswordChar, value, "Use password character");
			}
		}
		#endregion

		#region UseAudio
		public virtual bool UseAudio
		{
			get
			{
				return _useAudio;
			}
			set
			{
				ProcessChange(ref _useAudio, value, "Use audio");
			}
		}
		#endregion

		public override bool Equals(object obj)
		{
			NumericUserInput y = obj as NumericUserInput;
			if (y == null) return false;
			if (this == obj) return true;

			if (!base.Equals(obj)) return false;

			#region Base Ones
			if (this.Margin != y.Margin) return false;
			if (this.NumberSize != y.NumberSize) return false;
			if (this.DrawNumbers != y.DrawNumbers) return false;
			// Two null formats count as equal; otherwise the format's own Equals decides.
			if (this.NumberFormat == null && y.NumberFormat != null
					|| this.NumberFormat != null && !this.NumberFormat.Equals(y.NumberFormat)) return false;
			// The parsed colors are compared, not their stored text.
			if (this.NumberBackColor != y.NumberBackColor) return false;
			if (this.NumberSpacing != y.NumberSpacing) return false;
			if (this.MaxLength != y.MaxLength) return false;
			if (this.UseTextBox != y.UseTextBox) return false;
			if (this.TextBoxBounds != y.TextBoxBounds) return false;
			if (this.UsePasswordChar != y.UsePasswordChar) return false;
			if (this.UseAudio != y.UseAudio) return false;
			#endregion

			return true;
		}

		public override int GetHashCode()
		{
			var hashCode = base.GetHashCode()
					^ Margin.GetHashCode()
					^ NumberSize.GetHashCode()
					^ DrawNumbers.GetHashCode()
					^ NumberBackColor.GetHashCode()
					^ NumberSpacing.GetHashCode()
					^ MaxLength.GetHashCode()
					^ UseTextBox.GetHashCode()
					^ TextBoxBounds.GetHashCode()
					^ UsePasswordChar.GetHashCode()
					^ UseAudio.GetHashCode();
			// NumberFormat is folded in only when it is not null, which matches Equals treating
			// two nulls as equal.
			if (NumberFormat != null)
				hashCode = hashCode ^ NumberFormat.GetHashCode();
			return hashCode;
		}

		public override void Assign(object source)
		{
			// Assigning an object to itself does nothing. Otherwise base.Assign runs first, and
			// the cast then throws if the source is not a NumericUserInput.
			if (this != source)
			{
				base.Assign(source);
				NumericUserInput src = (NumericUserInput)source;
				this.Margin = src.Margin;
				this.NumberSize = src.NumberSize;
				this.DrawNumbers = src.DrawNumbers;
				// When Cloning is set, the format goes through Clone. Otherwise both objects
				// reference the same TextFormat instance.
				this.NumberFormat = Cloning ? Clone(src.NumberFormat) : src.NumberFormat;
				// The color passes from text to Color and back to text on its way across.
				this.NumberBackColor = src.NumberBackColor;
				this.NumberSpacing = src.NumberSpacing;
				this.MaxLength = src.MaxLength;
				this.UseTextBox = src.UseTextBox;
				this.TextBoxBounds = src.TextBoxBounds;
				this.UsePasswordChar = src.UsePasswordChar;
				this.UseAudio = src.UseAudio;
			}
		}

		public override string ToString()
		{
			return "Numeric keypad";
		}

		#region Constants
		private static readonly PaddingI _defaultMargin = new PaddingI(0, 151, 0, 0);
		private static readonly Size _defaultNumberSize = new Size(100, 66);
		private static readonly Rectangle _defaultTextBoxBounds = new Rectangle(22, 25, 439, 100);
		#endregion

		#region Defaults
		private static readonly String defaultFontName = "Arial";
		private static readonly float defaultFontSize = 12f;
		private static readonly Color defaultFontColor = Color.Black;
		private static readonly FontStyle defaultFontStyle = FontStyle.Regular;
		private static readonly Color defaultActiveCaptionColor = Color.Gray;
		#endregion
		#region DependentPersistentItems
		/// <summary>
		/// A new list is built from the base items, so the base list is left as it was.
		/// NumberFormat is added only when it is not null.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				IList<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
				if (NumberFormat != null) items.Add(NumberFormat);
				return items;
			}
		}
		#endregion
	}
}
