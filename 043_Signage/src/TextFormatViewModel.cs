/*
 * Bindable text-format settings in a base class whose properties raise PropertyChanged only when a
 * value actually changes. It can start empty or be filled from a
 * ContentManager.DataModel.TextFormat, which supplies point size, font descriptors as text,
 * optional leading, and frame shape and colors. Equals and GetHashCode cover the same sixteen
 * properties. Clone pairs the subclass's CreateInstance with the virtual Assign to copy them,
 * cloning EffectData instead of sharing it.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Base;
using System.ComponentModel;
using System.Drawing;
using ContentManager.Util;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace Signage {
	public abstract class TextFormatViewModel : ICloneable, INotifyPropertyChanged {
		/// <summary>
		/// Subclasses return a fresh instance of their own type here; Clone relies on it so the
		/// copy keeps the concrete type.
		/// </summary>
		protected abstract TextFormatViewModel CreateInstance();

		/// <summary>
		/// Construct an empty text format view model.
		/// </summary>
		public TextFormatViewModel() {
		}

		/// <summary>
		/// Construct a text format view model from the given text format.
		/// </summary>
		public TextFormatViewModel(ContentManager.DataModel.TextFormat tf) {
			// Each assignment goes through the property setter, but no handler can be attached yet
			// inside the constructor. StrokeColor and StrokeThickness are not read from the text
			// format and keep their defaults of black and zero.
			SizeBehavior = tf.SizeBehavior;
			FontFamilyName = tf.FamilyName;
			ForegroundColor = tf.ForeColor;
			Alignment = tf.Alignment;
			// The text format holds a point size, which is passed through Forms.PointsToPixels
			// before it becomes FontSize.
			FontSize = Forms.PointsToPixels(tf.SizeInPoints);
			FontStretchText = TextFormatUtil.FontStretchTextFromTextFormat(tf);
			FontStyleText = TextFormatUtil.FontStyleTextFromTextFormat(tf);
			FontWeightText = TextFormatUtil.FontWeightTextFromTextFormat(tf);
			TextDecorationsText = TextFormatUtil.TextDecorationsTextFromTextFormat(tf);
			EffectData = tf.Effect;
			// Without a frame, FrameType keeps its default enum value and both frame colors stay
			// transparent.
			if(tf.Frame != null) {
				SetFrame(tf.Frame);
			}
			// Null rather than zero when the text format has no leading; Equals compares it as a
			// nullable, so null and 0 differ.
			Leading = tf.HasLeading ? tf.Leading : (double?)null;
		}

		/// <summary>
		/// Any frame that is neither a circle nor a square is treated as a rectangle.
		/// </summary>
		private void SetFrame(EventListLabelFrame frame) {
			if(frame is CircleLabelFrame) {
				FrameType = TextFormatFrameType.Circle;
			}
			else if(frame is SquareLabelFrame) {
				FrameType = TextFormatFrameType.Square;
			}
			else {
				FrameType = TextFormatFrameType.Rectangle;
			}

			// Frame Opacity is a 0–255 value turned into a 0–1 factor that scales each color's own
			// alpha. For example, Opacity 128 on an opaque back color gives 255 × 128/255 = 128,
			// so the frame background ends up about half transparent. The byte cast truncates any
			// fraction.
			double opacity = (double)frame.Opacity/255;

			Color backColor = frame.BackColor;
			FrameBackgroundColor = Color.FromArgb((byte)(backColor.A * opacity), backColor);
			Color borderColor = frame.BorderColor;
			FrameBorderColor = Color.FromArgb((byte)(borderColor.A * opacity), borderColor);
		}

		/// <summary>
		/// Every property follows one pattern: a name constant, a backing field, and a setter that
		/// stores the value and raises PropertyChanged with that constant. Assigning an equal value
		/// raises nothing.
		/// </summary>
		public const string SizeBehaviorPropertyName = "SizeBehavior";
		private TextSizeBehavior _sizeBehavior;

		public TextSizeBehavior SizeBehavior {
			get {
				return _sizeBehavior;
			}
			set {
				if(_sizeBehavior != value) {
					_sizeBehavior = value;
					RaisePropertyChanged(SizeBehaviorPropertyName);
				}
			}
		}

		public const string LeadingPropertyName = "Leading";
		private double? _leading;

		public double? Leading {
			get {
				return _leading;
			}
			set {
				if(_leading != value) {
					_leading = value;
					RaisePropertyChanged(LeadingPropertyName);
				}
			}
		}

		public const string ForegroundColorPropertyName = "ForegroundColor";
		private Color _foregroundColor;

		public Color ForegroundColor {
			get {
				return _foregroundColor;
			}
			set {
				if(_foregroundColor != value) {
					_foregroundColor = value;
					RaisePropertyChanged(ForegroundColorPropertyName);
				}
			}
		}

		public const string AlignmentPropertyName = "Alignment";
		private ContentAlignment _alignment;

		public ContentAlignment Alignment {
			get {
				return _alignment;
			}
			set {
				if(_alignment != value) {
					_alignment = value;
					RaisePropertyChanged(AlignmentPropertyName);
				}
			}
		}

		public const string FontFamilyNamePropertyName = "FontFamilyName";
		private string _fontFamilyName;

		public string FontFamilyName {
			get {
				return _fontFamilyName;
			}
			set {
				if(_fontFamilyName != value) {
					_fontFamilyName = value;
					RaisePropertyChanged(FontFamilyNamePropertyName);
				}
			}
		}

		public const string FontStretchTextPropertyName = "FontStretchText";
		private string _fontStretchText;

		public string FontStretchText {
			get {
				return _fontStretchText;
			}
			set {
				if(_fontStretchText != value) {
					_fontStretchText = value;
					RaisePropertyChanged(FontStretchTextPropertyName);
				}
			}
		}

		public const string FontStyleTextPropertyName = "FontStyleText";
		private string _fontStyleText;

		public string FontStyleText {
			get {
				return _fontStyleText;
			}
			set {
				if(_fontStyleText != value) {
					_fontStyleText = value;
					RaisePropertyChanged(FontStyleTextPropertyName);
				}
			}
		}

		public const string FontWeightTextPropertyName = "FontWeightText";
		private string _fontWeightText;

		public string FontWeightText {
			get {
				return _fontWeightText;
			}
			set {
				if(_fontWeightText != value) {
					_fontWeightText = value;
					RaisePropertyChanged(FontWeightTextPropertyName);
				}
			}
		}

		public const string TextDecorationsTextPropertyName = "TextDecorationsText";
		private string _textDecorationsText;

		public string TextDecorationsText {
			get {
				return _textDecorationsText;
			}
			set {
				if(_textDecorationsText != value) {
					_textDecorationsText = value;
					RaisePropertyChanged(TextDecorationsTextPropertyName);
				}
			}
		}

		public const string StrokeColorPropertyName = "StrokeColor";
		/// <summary>
		/// Black until a caller assigns a stroke color; thickness starts at zero.
		/// </summary>
		private Color _strokeColor = Color.Black;

		public Color StrokeColor {
			get {
				return _strokeColor;
			}
			set {
				if(_strokeColor != value) {
					_strokeColor = value;
					RaisePropertyChanged(StrokeColorPropertyName);
				}
			}
		}

		public const string StrokeThicknessPropertyName = "StrokeThickness";
		private double _strokeThickness;

		public double StrokeThickness {
			get {
				return _strokeThickness;
			}
			set {
				if(_strokeThickness != value) {
					_strokeThickness = value;
					RaisePropertyChanged(StrokeThicknessPropertyName);
				}
			}
		}

		public const string FontSizePropertyName = "FontSize";
		/// <summary>
		/// Starts as NaN rather than zero in an empty model; the text-format constructor overwrites
		/// it.
		/// </summary>
		private double _fontSize = Double.NaN;

		public double FontSize {
			get {
				return _fontSize;
			}
			set {
				if(_fontSize != value) {
					_fontSize = value;
					RaisePropertyChanged(FontSizePropertyName);
				}
			}
		}

		public const string EffectDataPropertyName = "EffectData";
		private EffectData _effectData;

		public EffectData EffectData {
			get {
				return _effectData;
			}
			set {
				if(_effectData != value) {
					_effectData = value;
					RaisePropertyChanged(EffectDataPropertyName);
				}
			}
		}

		public const string FrameBackgroundColorPropertyName = "FrameBackgroundColor";
		/// <summary>
		/// Both frame colors default to transparent, so a model built without a frame has fully
		/// transparent frame colors.
		/// </summary>
		private Color _frameBackgroundColor = Color.Transparent;

		public Color FrameBackgroundColor {
			get {
				return _frameBackgroundColor;
			}
			set {
				if(_frameBackgroundColor != value) {
					_frameBackgroundColor = value;
					RaisePropertyChanged(FrameBackgroundColorPropertyName);
				}
			}
		}

		public const string FrameBorderColorPropertyName = "FrameBorderColor";
		private Color _frameBorderColor = Color.Transparent;

		public Color FrameBorderColor {
			get {
				return _frameBorderColor;
			}
			set {
				if(_frameBorderColor != value) {
					_frameBorderColor = value;
					RaisePropertyChanged(FrameBorderColorPropertyName);
				}
			}
		}

		public const string FrameTypePropertyName = "FrameType";
		private TextFormatFrameType _frameType;

		public TextFormatFrameType FrameType {
			get {
				return _frameType;
			}
			set {
				if(_frameType != value) {
					_frameType = value;
					RaisePropertyChanged(FrameTypePropertyName);
				}
			}
		}

		/// <summary>
		/// Reference-equal objects match at once. Any other object that is not a
		/// TextFormatViewModel, including null, is unequal. Otherwise all sixteen properties must
		/// match: object.Equals for EffectData so two nulls match, ordinal string.Equals for the
		/// text properties, and nullable comparison for Leading.
		/// </summary>
		public override bool Equals(object obj) {
			if(this == obj) {
				return true;
			}

			var other = obj as TextFormatViewModel;
			if(other == null ||
				this.Alignment != other.Alignment ||
				this.SizeBehavior != other.SizeBehavior ||
				!object.Equals(this.EffectData, other.EffectData) ||
				this.FontSize != other.FontSize ||
				this.ForegroundColor != other.ForegroundColor ||
				this.FrameBackgroundColor != other.FrameBackgroundColor ||
				this.FrameBorderColor != other.FrameBorderColor ||
				this.FrameType != other.FrameType ||
				this.StrokeColor != other.StrokeColor ||
				this.StrokeThickness != other.StrokeThickness ||
				!string.Equals(this.FontFamilyName, other.FontFamilyName) ||
				!string.Equals(this.FontStretchText, other.FontStretchText) ||
				!string.Equals(this.FontStyleText, other.FontStyleText) ||
				!string.Equals(this.FontWeightText, other.FontWeightText) ||
				!string.Equals(this.TextDecorationsText, other.TextDecorationsText) ||
				this.Leading != other.Leading) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Combines through HashHelper the same sixteen values that Equals compares.
		/// </summary>
		public override int GetHashCode() {
			return HashHelper.GetHashCode<object>(new object[] {
				this.Alignment,
				this.SizeBehavior,
				this.EffectData,
				this.FontSize,
				this.ForegroundColor,
				this.FrameBackgroundColor,
				this.FrameBorderColor,
				this.FrameType,
				this.StrokeColor,
				this.StrokeThickness,
				this.FontFamilyName,
				this.FontStretchText,
				this.FontStyleText,
				this.FontWeightText,
				this.TextDecorationsText,
				this.Leading
			});
		}

		/// <summary>
		/// The copy's concrete type comes from the subclass's CreateInstance, and its values come
		/// from Assign.
		/// </summary>
		public object Clone() {
			TextFormatViewModel result = this.CreateInstance();
			result.Assign(this);
			return result;
		}

		/// <summary>
		/// Copies all sixteen properties through their setters, so on an instance that already has
		/// subscribers each changed value raises PropertyChanged. EffectData is cloned so the copy
		/// does not share it; colors, numbers and immutable strings are copied as they are.
		/// Overrides can copy extra subclass state.
		/// </summary>
		protected virtual void Assign(TextFormatViewModel source) {
			this.Alignment = source.Alignment;
			this.SizeBehavior = source.SizeBehavior;
			this.EffectData = source.EffectData == null ? null : (EffectData)source.EffectData.Clone();
			this.FontFamilyName = source.FontFamilyName;
			this.FontSize = source.FontSize;
			this.FontStretchText = source.FontStretchText;
			this.FontStyleText = source.FontStyleText;
			this.FontWeightText = source.FontWeightText;
			this.ForegroundColor = source.ForegroundColor;
			this.FrameBackgroundColor = source.FrameBackgroundColor;
			this.FrameBorderColor = source.FrameBorderColor;
			this.FrameType = source.FrameType;
			this.StrokeColor = source.StrokeColor;
			this.StrokeThickness = source.StrokeThickness;
			this.TextDecorationsText = source.TextDecorationsText;
			this.Leading = source.Leading;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler is copied to a local first, so an unsubscribe on another thread between the
		/// check and the call cannot lead to a null call.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			var propChanged = this.PropertyChanged;
			if(propChanged != null) {
				propChanged(this, e);
			}
		}

		protected void RaisePropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
