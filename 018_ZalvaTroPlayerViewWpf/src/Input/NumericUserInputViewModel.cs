/*
 * View model for the numeric keypad, built once from a NumericUserInput description. The
 * constructor copies sizes, spacing, margins, text-box bounds, maximum length, audio and masking
 * options into change-notifying properties. Several properties are derived: CommandButtonWidth
 * from the digit width, ButtonForeground from DrawNumbers and TextFormat, and TextBoxText from
 * Text and UsePasswordChar. The button background and the template choice depend on whether a
 * background image has arrived. The OnPropertyChanged override keeps these derived values in step
 * by reacting to base-class notifications, which go through the base class's synchronization
 * helper.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.PlayerViewWpf.Bindings;
using Signage;
using ColorUtil = ZalvaTro.UtilWpf.ViewModels.ColorUtil;
using ZalvaTro.Download.Cache;

namespace ZalvaTro.PlayerViewWpf.Input
{
	internal class NumericUserInputViewModel : UserInputViewModel
	{
		#region DigitButtonWidth

		public const string DigitButtonWidthPropertyName = "DigitButtonWidth";

		/// <summary>
		/// Defaults to NaN, the value WPF treats as automatic sizing; the constructor overwrites it
		/// from the input description.
		/// </summary>
		double _digitButtonWidth = double.NaN;
		public double DigitButtonWidth
		{
			get
			{
				return _digitButtonWidth;
			}
			set
			{
				if(_digitButtonWidth != value)
				{
					_digitButtonWidth = value;
					InvokePropertyChanged(DigitButtonWidthPropertyName);
				}
			}
		}

		#endregion

		#region DigitButtonHeight

		public const string DigitButtonHeightPropertyName = "DigitButtonHeight";

		double _digitButtonHeight = double.NaN;
		public double DigitButtonHeight
		{
			get
			{
				return _digitButtonHeight;
			}
			set
			{
				if(_digitButtonHeight != value)
				{
					_digitButtonHeight = value;
					InvokePropertyChanged(DigitButtonHeightPropertyName);
				}
			}
		}

		#endregion

		#region ButtonSpacing

		public const string ButtonSpacingPropertyName = "ButtonSpacing";

		double _buttonSpacing;
		public double ButtonSpacing
		{
			get
			{
				return _buttonSpacing;
			}
			set
			{
				if(_buttonSpacing != value)
				{
					_buttonSpacing = value;
					InvokePropertyChanged(ButtonSpacingPropertyName);
				}
			}
		}

		#endregion

		#region CommandButtonWidth

		public const string CommandButtonWidthPropertyName = "CommandButtonWidth";

		double _commandButtonWidth = double.NaN;
		public double CommandButtonWidth
		{
			get
			{
				return _commandButtonWidth;
			}
			set
			{
				if(_commandButtonWidth != value)
				{
					_commandButtonWidth = value;
					InvokePropertyChanged(CommandButtonWidthPropertyName);
				}
			}
		}

		#endregion

		#region CommandButtonHeight

		public const string CommandButtonHeightPropertyName = "CommandButtonHeight";

		double _commandButtonHeight = double.NaN;
		public double CommandButtonHeight
		{
			get
			{
				return _commandButtonHeight;
			}
			set
			{
				if(_commandButtonHeight != value)
				{
					_commandButtonHeight = value;
					InvokePropertyChanged(CommandButtonHeightPropertyName);
				}
			}
		}

		#endregion

		#region KeypadMargin

		public const string KeypadMarginPropertyName = "KeypadMargin";

		/// <summary>
		/// Default margin used only until the constructor copies the description's margin.
		/// </summary>
		Thickness _keypadMargin = new Thickness(0, 51, 0, 0);
		public Thickness KeypadMargin
		{
			get
			{
				return _keypadMargin;
			}
			set
			{
				if(_keypadMargin != value)
				{
					_keypadMargin = value;
					InvokePropertyChanged(KeypadMarginPropertyName);
				}
			}
		}

		#endregion

		#region TextBoxLeft

		public const string TextBoxLeftPropertyName = "TextBoxLeft";
		double _textBoxLeft;

		public double TextBoxLeft
		{
			get
			{
				return _textBoxLeft;
			}
			set
			{
				if(_textBoxLeft != value)
				{
					_textBoxLeft = value;
					InvokePropertyChanged(TextBoxLeftPropertyName);
				}
			}
		}

		#endregion

		#region TextBoxTop

		public const string TextBoxTopPropertyName = "TextBoxTop";
		double _textBoxTop;

		public double TextBoxTop
		{
			get
			{
				return _textBoxTop;
			}
			set
			{
				if(_textBoxTop != value)
				{
					_textBoxTop = value;
					InvokePropertyChanged(TextBoxTopPropertyName);
				}
			}
		}

		#endregion

		#region TextBoxHeight

		public const string TextBoxHeightPropertyName = "TextBoxHeight";
		double _textBoxHeight = 100;

		public double TextBoxHeight
		{
			get
			{
				return _textBoxHeight;
			}
			set
			{
				if(_textBoxHeight != value)
				{
					_textBoxHeight = value;
					InvokePropertyChanged(TextBoxHeightPropertyName);
				}
			}
		}

		#endregion

		#region TextBoxWidth

		public const string TextBoxWidthPropertyName = "TextBoxWidth";
		double _textBoxWidth = 300;

		public double TextBoxWidth
		{
			get
			{
				return _textBoxWidth;
			}
			set
			{
				if(_textBoxWidth != value)
				{
					_textBoxWidth = value;
					InvokePropertyChanged(TextBoxWidthPropertyName);
				}
			}
		}

		#endregion

		/// <summary>
		/// Calls the base first so listeners see the original property, then raises dependent ones:
		/// a new Background reruns CheckButtonTemplate, and a Text or UsePasswordChar change
		/// announces TextBoxText, whose getter depends on both.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			switch (e.PropertyName)
			{
				case BackgroundPropertyName:
					CheckButtonTemplate();
					break;

				case TextPropertyName:
				case UsePasswordCharPropertyName:
					InvokePropertyChanged(TextBoxTextPropertyName);
					break;
			}
		}

		#region ButtonBackground

		public const string ButtonBackgroundPropertyName = "ButtonBackground";

		/// <summary>
		/// Solid brush from the description's number background colour; fixed for the object's life
		/// and used both as the button background and as the grid background fallback.
		/// </summary>
		readonly Brush _customButtonBackground;
		Brush _buttonBackground;
		public Brush ButtonBackground
		{
			get
			{
				return _buttonBackground;
			}
			set
			{
				if(_buttonBackground != value)
				{
					_buttonBackground = value;
					InvokePropertyChanged(ButtonBackgroundPropertyName);
				}
			}
		}

		#endregion

		#region UseDefaultButtonTemplate

		public const string UseDefaultButtonTemplatePropertyName = "UseDefaultButtonTemplate";

		bool _useDefaultButtonTemplate;
		public bool UseDefaultButtonTemplate
		{
			get
			{
				return _useDefaultButtonTemplate;
			}
			set
			{
				if(_useDefaultButtonTemplate != value)
				{
					_useDefaultButtonTemplate = value;
					InvokePropertyChanged(UseDefaultButtonTemplatePropertyName);
				}
			}
		}

		#endregion

		/// <summary>
		/// Determines the background of the grid layout containing the command and digit buttons.
		/// </summary>
		public override Brush Background
		{
			get
			{
				// With no explicit background and no transparency flag, the grid shows the number
				// background colour. Otherwise the base returns the explicit brush, or Transparent
				// for transparent inputs, so the base's system window brush is never returned
				// through this override.
				if(!HasBackground() && !IsTransparent())
				{
					return _customButtonBackground;
				}
				return base.Background;
			}
			set
			{
				base.Background = value;
			}
		}

		void CheckButtonTemplate()
		{
			// With a background image, buttons get a transparent background and
			// UseDefaultButtonTemplate is false. With none, the default template is used only when
			// numbers are not drawn, and the buttons take the number background colour either way.
			UseDefaultButtonTemplate = !HasBackground() && !DrawNumbers;
			ButtonBackground = HasBackground() ? Brushes.Transparent : _customButtonBackground;
		}

		#region TextFormat

		public const string TextFormatPropertyName = "TextFormat";

		WpfTextFormatViewModel _textFormat;
		public WpfTextFormatViewModel TextFormat
		{
			get
			{
				return _textFormat;
			}
			set
			{
				if(_textFormat != value)
				{
					_textFormat = value;
					InvokePropertyChanged(TextFormatPropertyName);
					// ButtonForeground reads the text format, so it is announced whenever the
					// format or DrawNumbers changes.
					InvokePropertyChanged(ButtonForegroundPropertyName);
				}
			}
		}

		#endregion

		#region DrawNumbers

		public const string DrawNumbersPropertyName = "DrawNumbers";

		bool _drawNumbers;
		public bool DrawNumbers
		{
			get
			{
				return _drawNumbers;
			}
			set
			{
				if(_drawNumbers != value)
				{
					_drawNumbers = value;
					InvokePropertyChanged(DrawNumbersPropertyName);
					InvokePropertyChanged(ButtonForegroundPropertyName);
				}
			}
		}

		#endregion

		#region ButtonForeground

		public const string ButtonForegroundPropertyName = "ButtonForeground";

		public Brush ButtonForeground
		{
			get
			{
				// Digits use the text format's foreground only when DrawNumbers is on, otherwise
				// the brush is transparent; reading this with DrawNumbers on requires TextFormat
				// to be set.
				return DrawNumbers ? _textFormat.Foreground : Brushes.Transparent;
			}
		}

		#endregion

		#region TextBoxVisibility

		public const string TextBoxVisibilityPropertyName = "TextBoxVisibility";

		Visibility _textBoxVisibility;
		public Visibility TextBoxVisibility
		{
			get
			{
				return _textBoxVisibility;
			}
			set
			{
				if(_textBoxVisibility != value)
				{
					_textBoxVisibility = value;
					InvokePropertyChanged(TextBoxVisibilityPropertyName);
				}
			}
		}

		#endregion

		#region UseAudio

		public const string UseAudioPropertyName = "UseAudio";

		bool _useAudio = true;
		public bool UseAudio
		{
			get
			{
				return _useAudio;
			}
			set
			{
				if(_useAudio != value)
				{
					_useAudio = value;
					InvokePropertyChanged(UseAudioPropertyName);
				}
			}
		}

		#endregion

		#region UsePasswordChar

		public const string UsePasswordCharPropertyName = "UsePasswordChar";

		bool _usePasswordChar = true;
		public bool UsePasswordChar
		{
			get
			{
				return _usePasswordChar;
			}
			set
			{
				if (_usePasswordChar != value)
				{
					_usePasswordChar = value;
					InvokePropertyChanged(UsePasswordCharPropertyName);
				}
			}
		}

		#endregion

		#region TextBoxText

		public const string TextBoxTextPropertyName = "TextBoxText";

		public string TextBoxText
		{
			get
			{
				// Masking replaces each character with one bullet, so "4821" shows as four
				// bullets; the length always matches Text.
				return UsePasswordChar ? String.Empty.PadRight(this.Text.Length, '●') : this.Text;
			}
		}

		#endregion


		public NumericUserInputViewModel(ContentManager.DataModel.NumericUserInput userInput, Download.Context.IPlayerContext context)
			: base(userInput, context)
		{
			DigitButtonWidth = userInput.NumberSize.Width;
			DigitButtonHeight = userInput.NumberSize.Height;
			ButtonSpacing = userInput.NumberSpacing;

			// Command buttons are one and a half digit widths wide, so an 80-unit digit gives 120;
			// this reads the field just set above, so the order matters.
			CommandButtonWidth = (_digitButtonWidth * 3) / 2;
			CommandButtonHeight = userInput.NumberSize.Height;

			KeypadMargin = new Thickness(userInput.Margin.Left, userInput.Margin.Top, userInput.Margin.Right, userInput.Margin.Bottom);

			TextBoxLeft = userInput.TextBoxBounds.Left;
			TextBoxTop = userInput.TextBoxBounds.Top;
			TextBoxHeight = userInput.TextBoxBounds.Height;
			TextBoxWidth = userInput.TextBoxBounds.Width;

			// Set before any text is entered so the base Text setter can truncate to it; zero or
			// less means no limit.
			MaxTextLength = userInput.MaxLength;

			// DrawNumbers and the custom brush must exist before CheckButtonTemplate runs; when a
			// background image later arrives, the Background notification reruns it through
			// OnPropertyChanged.
			DrawNumbers = userInput.DrawNumbers;
			_customButtonBackground = new SolidColorBrush(ColorUtil.Convert(userInput.NumberBackColor));
			CheckButtonTemplate();

			TextFormat = new WpfTextFormatViewModel(userInput.NumberFormat, context);
			// Collapsed removes the text box from layout entirely rather than just hiding it.
			TextBoxVisibility = userInput.UseTextBox ? Visibility.Visible : Visibility.Collapsed;
			UseAudio = userInput.UseAudio;
			UsePasswordChar = userInput.UsePasswordChar;
		}
	}
}
