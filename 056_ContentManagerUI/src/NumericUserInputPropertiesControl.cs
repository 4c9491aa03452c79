/*
 * A WinForms property panel for a numeric keypad input element: Read copies a NumericUserInput's
 * settings into check boxes, text boxes and an up-down, and Write parses them back. The UserInput
 * property joins the two, so setting it loads the controls and getting it builds a new
 * NumericUserInput from what the controls now hold. The number text format and the back color live
 * in fields as well as in controls, and reading NumberTextFormat copies the variable-name text box
 * into the stored format. A guard flag stops the back-color text box's TextChanged parser from
 * reparsing text that the NumberBackColor setter writes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ContentManager.UI.Utilities;
using ContentManager.UI.Settings;

namespace ContentManager.UI
{
	public class NumericUserInputPropertiesControl : UserInputPropertiesControl
	{
		/// <summary>
		/// Default format, kept until Read or the format dialog replaces it.
		/// </summary>
		private TextFormat _numberTextFormat = new TextFormat("Arial", 12f, ZalvaTro.Base.FontStyle.Bold, Color.White, ZalvaTro.Base.ContentAlignment.MiddleCenter);
		private IContainer components;
		private CheckBox drawNumbersCheckBox;
		private TextBox passwordBoundsTextBox;
		private CheckBox useTextBoxCheckBox;
		private CheckBox maskTextCheckBox;
		private Button textFormatButton;
		private TextBox textFormatTextBox;
		private Label textFormatLabel;
		private CheckBox useAudioCheckBox;
		private Label labelMargin;
		private TextBox textMarginTextBox;
		private Label labelNumberSize;
		private TextBox textNumberSizeTextBox;
		private Label labelNumberBackColor;
		private Button btnNumberBackColor;
		private TextBox textNumberBackColorTextBox;
		private Label labelNumberSpacing;
		private TextBox textNumberSpacingTextBox;
		private Label passwordBoundsLabel;
		private CheckBox maxLengthCheckBox;
		private NumericUpDown maxLengthUpDown;
		private TextBox textVariableTextBox;
		private Label textVariableLabel;
		private Button clearBackgroundColorButton;

		public NumericUserInputPropertiesControl()
		{
			// InitializeComponent must run first because the Check methods read the check boxes it
			// creates. The last assignment goes through Read, so the controls start from a default
			// NumericUserInput's values.
			InitializeComponent();
			CheckTextBoxControls();
			CheckMaxLengthControls();
			SetToolTips();
			UserInput = new NumericUserInput();
        }

        /// <summary>
        /// Hidden from the property grid and from designer serialization, so the value comes only
        /// from Read or the format dialog.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextFormat NumberTextFormat
        {
			// Writes the variable-name text into the stored instance itself, not into a copy, so
			// anyone holding that TextFormat sees the new name.
			get
			{
				TextFormat tf = _numberTextFormat;
				if(tf != null)
				{
					tf.VariableName = textVariableTextBox.Text;
				}
				return _numberTextFormat;
			}
			set
			{
				_numberTextFormat = value;
				CheckTextFormat();
			}
		}

		private void CheckTextFormat()
		{
			textFormatTextBox.Text = _numberTextFormat == null ? "<none>" : _numberTextFormat.ToString();
			// A blank variable name clears the text box.
			if (_numberTextFormat != null)
			{
				textVariableTextBox.Text = _numberTextFormat.VariableName ?? string.Empty;
			}
		}

		public Color NumberBackColor
		{
			get { return _numberBackColor; }
			// The guard flag is set around the text write so
			// textNumberBackColorTextBox_TextChanged returns early and does not replace the chosen
			// Color with a reparse of its own text.
			set
			{
				_numberBackColor = value;
				_colorBoxUpdatingProgrammatically = true;
				textNumberBackColorTextBox.Text = ContentManager.Util.Forms.ColorToText(_numberBackColor);
				_colorBoxUpdatingProgrammatically = false;
				// Always force the background color of the textbox into being so we see it
				UpdateColorBoxBackColor();
			}
		}

		/// <summary>
		/// Transparent or fully clear colors (alpha 0) preview as the panel's own background with
		/// normal text. Any other color is shown opaque with an inverse text color so the text
		/// stays readable. For example, a color with alpha 128 is previewed at alpha 255.
		/// </summary>
		private void UpdateColorBoxBackColor()
		{
			Color backColor;
			if (_numberBackColor == Color.Transparent || _numberBackColor.A < 1)
			{
				backColor = BackColor;
				textNumberBackColorTextBox.ForeColor = SystemColors.ControlText;
			}
			else
			{
				backColor = _numberBackColor;
				textNumberBackColorTextBox.ForeColor = Utilities.UiUtil.InverseColor(_numberBackColor);
			}
			textNumberBackColorTextBox.BackColor = Color.FromArgb(255, backColor);
		}



        /// <summary>
        /// base.Read fills the shared fields; the numeric fields load only when ui really is a
        /// NumericUserInput.
        /// </summary>
        protected override void Read(UserInput ui)
        {
            base.Read(ui);
            NumericUserInput nui = ui as NumericUserInput;
            if (nui != null)
            {
                drawNumbersCheckBox.Checked = nui.DrawNumbers;
                useTextBoxCheckBox.Checked = nui.UseTextBox;
                passwordBoundsTextBox.Text = ContentManager.Util.Forms.RectangleToText(nui.TextBoxBounds);
                maskTextCheckBox.Checked = nui.UsePasswordChar;
                NumberTextFormat = (TextFormat)nui.NumberFormat.Clone();
                useAudioCheckBox.Checked = nui.UseAudio;
                textMarginTextBox.Text = ContentManager.Util.Forms.PaddingToText(nui.Margin, ";");
				textNumberSizeTextBox.Text = ContentManager.Util.Forms.SizeToText(nui.NumberSize);
				NumberBackColor = nui.NumberBackColor;
				textNumberSpacingTextBox.Text = nui.NumberSpacing.ToString();
				// Any MaxLength of zero or less unchecks the box and shows 0. Write turns an
				// unchecked box back into 0, so every non-positive value comes back as 0.
				if(nui.MaxLength > 0)
				{
					maxLengthCheckBox.Checked = true;
					maxLengthUpDown.Value = (decimal)nui.MaxLength;
				}
				else
				{
					maxLengthCheckBox.Checked = false;
					maxLengthUpDown.Value = 0;
				}
            }
		}

		protected override void Write(UserInput ui)
		{
			base.Write(ui);
			NumericUserInput nui = ui as NumericUserInput;
			if (nui != null)
			{
				nui.DrawNumbers = drawNumbersCheckBox.Checked;
				nui.UseTextBox = useTextBoxCheckBox.Checked;
				nui.TextBoxBounds = ContentManager.Util.Forms.RectangleFromText(passwordBoundsTextBox.Text);
				nui.UsePasswordChar = maskTextCheckBox.Checked;
				// Goes through NumberTextFormat's getter, so the typed variable name is put into
				// the format before it is stored.
				nui.NumberFormat = NumberTextFormat;
				nui.UseAudio = useAudioCheckBox.Checked;
				// A blank margin box keeps the element's existing Margin instead of parsing empty
				// text.
				if (textMarginTextBox != null && !string.IsNullOrEmpty(textMarginTextBox.Text))
				{
					nui.Margin = ContentManager.Util.Forms.PaddingFromText(textMarginTextBox.Text, ";");
				}
				nui.NumberSize = ContentManager.Util.Forms.SizeFromText(textNumberSizeTextBox.Text);
				// Empty color text is stored as Transparent. Otherwise the field is used as last
				// set by the property setter, the color dialog or the TextChanged parser.
				if (string.IsNullOrEmpty(textNumberBackColorTextBox.Text))
				{
					nui.NumberBackColor = Color.Transparent;
				}
				else
				{
					nui.NumberBackColor = NumberBackColor;
				}
				// Empty or non-numeric spacing text leaves the element's existing NumberSpacing
				// untouched.
				int spacing;
				if (Int32.TryParse(textNumberSpacingTextBox.Text, out spacing))
				{
					nui.NumberSpacing = spacing;
				}
				if(maxLengthCheckBox.Checked)
				{
					nui.MaxLength = (int) maxLengthUpDown.Value;
				}
				else
				{
					nui.MaxLength = 0;
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override UserInput UserInput
        {
            // Each get returns a new NumericUserInput filled by Write. It is a snapshot, so later
            // edits in the panel do not reach it.
            get 
            {
                NumericUserInput ui = new NumericUserInput();
                Write(ui);
                return ui;
            }
            set { Read(value); }
        }

        private void drawNumbersCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckDrawNumbersControls();
        }

        private void CheckDrawNumbersControls()
        {
		}

        private void useTextBoxCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckTextBoxControls(); 
        }

        /// <summary>
        /// Bounds, masking and their label are enabled only while useTextBoxCheckBox is checked.
        /// The constructor calls this once so the starting state matches the box.
        /// </summary>
        private void CheckTextBoxControls()
        {
            bool flag = useTextBoxCheckBox.Checked;
            passwordBoundsTextBox.Enabled = maskTextCheckBox.Enabled = passwordBoundsLabel.Enabled = flag;
        }

        /// <summary>
        /// True only while the NumberBackColor setter writes the text box; the TextChanged handler
        /// checks it.
        /// </summary>
        private bool _colorBoxUpdatingProgrammatically;
        /// <summary>
        /// Starts as Color.Empty, whose alpha is 0, so the preview shows the panel background until
        /// a color is set.
        /// </summary>
        private Color _numberBackColor;

        private void textFormatButton_Click(object sender, EventArgs e)
        {
            // The dialog starts from the current format, with the variable name already synced by
            // the getter. Only an OK result stores the dialog's format back through the setter,
            // which refreshes the summary and variable text boxes.
            using (Forms.TextFormatDialog dlg = new Forms.TextFormatDialog(new ViewModels.UISettings(Context, new Settings.UserSettings(), MainFormControllerHost.HostedController, new LiveData.ListBehaviorControlFactory()), new Wpf.DialogFactory()))
			{
                dlg.TextFormat = NumberTextFormat;
                dlg.ShowDialog();
                if (dlg.DialogResult == DialogResult.OK) { NumberTextFormat = dlg.TextFormat; }
            }
        }

        private void btnNumberBackColor_Click(object sender, EventArgs e)
		{
			Color? colorVal = UiUtil.ShowColorDialog(this,_numberBackColor, new UserSettings(), "Background Color");
			// A null result counts as cancel and leaves the color unchanged.
			if (colorVal != null)
			{
				NumberBackColor = (Color) colorVal;
			}
		}

        private void SetToolTips()
        {
            System.Windows.Forms.ToolTip tt = new ToolTip();
            // Delays are in milliseconds: a tip stays 5 s and first appears after 0.7 s.
            tt.AutoPopDelay = 5000;
            tt.InitialDelay = 700;
            tt.ReshowDelay = 500;

            tt.SetToolTip(textFormatTextBox, "Defines the text of drawn numbers, when the Draw numbers box is checked.");
            tt.SetToolTip(passwordBoundsTextBox, "Define where the user input will appear "
                + "\non the input pad if show password is checked.");
            tt.SetToolTip(useTextBoxCheckBox, "Check this to show user input at location defined in box to the right.");
            tt.SetToolTip(maskTextCheckBox, "Check this to mask the user input with asterisks.");
            tt.SetToolTip(textMarginTextBox, "Margin defines the space around the outside of the numbers. "
                + "\nMake the margin accommodate the password field to see the input.");
            tt.SetToolTip(textNumberSizeTextBox, "This defines the size of each number 'button'.");
            tt.SetToolTip(textNumberSpacingTextBox, 
                "This integer defines the space between the number buttons.");
            tt.SetToolTip(textNumberBackColorTextBox,
                "This is the color of the background, if there isn't a background image." 
                + "\nA blank field or 'Transparent' removes the color.");
            tt.SetToolTip(btnNumberBackColor,
                "Click to pick a color for the background, "
                + "\nif there isn't a background image.");
            tt.SetToolTip(drawNumbersCheckBox, "Check this to draw numbers as defined by the text format field (vs a more generic looking " 
                + "\nnumber pad, or if a background image doesn't have numbers).");
            tt.SetToolTip(useAudioCheckBox, "Check to make a sound when the user clicks the number button. "
                +"This may require some \nmachine settings to be set a certain way.");
        }

		private void maxLengthCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckMaxLengthControls(); 
		}

		private void CheckMaxLengthControls()
		{
			bool flag = maxLengthCheckBox.Checked;
			maxLengthUpDown.Enabled = flag;
		}

		/// <summary>
		/// Parses typed text into _numberBackColor without rewriting the box. Blank or whitespace
		/// text means Transparent. All-hex text, with or without '#', goes to ColorFromText with a
		/// '#' ensured, so "FF0000" becomes "#FF0000". If that throws, or the text is not all hex,
		/// Color.FromName is used. An unknown name gives a color whose components are all zero, so
		/// the preview falls back to the panel background.
		/// </summary>
		private void textNumberBackColorTextBox_TextChanged(object sender, EventArgs e)
		{
			TextBox tb = (TextBox)sender;
			if (_colorBoxUpdatingProgrammatically) { return; }
			string txt = tb.Text;
			//Check: If the field is not empty a background color is defined, if it is, it
			//will set it to transparent.
			if (string.IsNullOrWhiteSpace(txt))
			{
				Color c = Color.Transparent;
				_numberBackColor = c;
				UpdateColorBoxBackColor();
			}
			//If the field is not empty, figure out what the string really is, name or color code.
			else
			{
				bool textIsColorCode = false;
				string stringNoHash = txt;
				//If we have a hash with the color code, strip the hash.
				if (stringNoHash.StartsWith("#"))
				{
					stringNoHash = stringNoHash.Substring(1);
				}
				//Then see if the stripped string is a string of only numbers and letters.
				bool colorCode = System.Text.RegularExpressions.Regex.IsMatch(stringNoHash, @"\A\b[0-9a-fA-F]+\b\Z");
                if (colorCode)
				{
					try
					{
						//If the color code doesn't have a hash, add one in 
						if (txt.StartsWith("#") == false)
						{
							txt = "#" + txt;
						}
						Color c = ContentManager.Util.Forms.ColorFromText(txt);
						_numberBackColor = c;
						UpdateColorBoxBackColor();
						textIsColorCode = true;
					}
					catch { /*we'll try setting the string as a named color*/ }
				}
				//This also catches anything where a named color has been entered.
				if (textIsColorCode == false)
				{
					Color c = Color.FromName(txt);
					_numberBackColor = c;
					UpdateColorBoxBackColor();
				}
			}
		}

		private void clearBackgroundColorButton_Click(object sender, EventArgs e)
		{
			// Goes through the property setter so the text box and the preview update together
			// under the guard flag.
			NumberBackColor = Color.Transparent;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. BeginInit/EndInit bracket the up-down's setup. Each SetChildIndex call
		/// moves one control to index 0 in turn, so clearBackgroundColorButton ends frontmost and
		/// all of these sit in front of any controls already in the collection.
		/// </summary>
		private void InitializeComponent()
		{
			this.drawNumbersCheckBox = new System.Windows.Forms.CheckBox();
			this.passwordBoundsTextBox = new System.Windows.Forms.TextBox();
			this.useTextBoxCheckBox = new System.Windows.Forms.CheckBox();
			this.maskTextCheckBox = new System.Windows.Forms.CheckBox();
			this.textFormatButton = new System.Windows.Forms.Button();
			this.textFormatTextBox = new System.Windows.Forms.TextBox();
			this.textFormatLabel = new System.Windows.Forms.Label();
			this.useAudioCheckBox = new System.Windows.Forms.CheckBox();
			this.textMarginTextBox = new System.Windows.Forms.TextBox();
			this.labelMargin = new System.Windows.Forms.Label();
			this.labelNumberSize = new System.Windows.Forms.Label();
			this.textNumberSizeTextBox = new System.Windows.Forms.TextBox();
			this.labelNumberBackColor = new System.Windows.Forms.Label();
			this.btnNumberBackColor = new System.Windows.Forms.Button();
			this.textNumberBackColorTextBox = new System.Windows.Forms.TextBox();
			this.labelNumberSpacing = new System.Windows.Forms.Label();
			this.textNumberSpacingTextBox = new System.Windows.Forms.TextBox();
			this.passwordBoundsLabel = new System.Windows.Forms.Label();
			this.maxLengthCheckBox = new System.Windows.Forms.CheckBox();
			this.maxLengthUpDown = new System.Windows.Forms.NumericUpDown();
			this.textVariableTextBox = new System.Windows.Forms.TextBox();
			this.textVariableLabel = new System.Windows.Forms.Label();
			this.clearBackgroundColorButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.maxLengthUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// drawNumbersCheckBox
			// 
			this.drawNumbersCheckBox.AutoSize = true;
			this.drawNumbersCheckBox.Location = new System.Drawing.Point(8, 217);
			this.drawNumbersCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.drawNumbersCheckBox.Name = "drawNumbersCheckBox";
			this.drawNumbersCheckBox.Size = new System.Drawing.Size(127, 24);
			this.drawNumbersCheckBox.TabIndex = 11;
			this.drawNumbersCheckBox.Text = "&Draw numbers";
			this.drawNumbersCheckBox.UseVisualStyleBackColor = true;
			this.drawNumbersCheckBox.CheckedChanged += new System.EventHandler(this.drawNumbersCheckBox_CheckedChanged);
			// 
			// passwordBoundsTextBox
			// 
			this.passwordBoundsTextBox.Location = new System.Drawing.Point(323, 249);
			this.passwordBoundsTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.passwordBoundsTextBox.Name = "passwordBoundsTextBox";
			this.passwordBoundsTextBox.Size = new System.Drawing.Size(192, 27);
			this.passwordBoundsTextBox.TabIndex = 14;
			// 
			// useTextBoxCheckBox
			// 
			this.useTextBoxCheckBox.AutoSize = true;
			this.useTextBoxCheckBox.Location = new System.Drawing.Point(8, 252);
			this.useTextBoxCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.useTextBoxCheckBox.Name = "useTextBoxCheckBox";
			this.useTextBoxCheckBox.Size = new System.Drawing.Size(134, 24);
			this.useTextBoxCheckBox.TabIndex = 12;
			this.useTextBoxCheckBox.Text = "&Show password";
			this.useTextBoxCheckBox.UseVisualStyleBackColor = true;
			this.useTextBoxCheckBox.CheckedChanged += new System.EventHandler(this.useTextBoxCheckBox_CheckedChanged);
			// 
			// maskTextCheckBox
			// 
			this.maskTextCheckBox.AutoSize = true;
			this.maskTextCheckBox.Location = new System.Drawing.Point(8, 288);
			this.maskTextCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.maskTextCheckBox.Name = "maskTextCheckBox";
			this.maskTextCheckBox.Size = new System.Drawing.Size(94, 24);
			this.maskTextCheckBox.TabIndex = 15;
			this.maskTextCheckBox.Text = "&Mask text";
			this.maskTextCheckBox.UseVisualStyleBackColor = true;
			// 
			// textFormatButton
			// 
			this.textFormatButton.Location = new System.Drawing.Point(535, 128);
			this.textFormatButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textFormatButton.Name = "textFormatButton";
			this.textFormatButton.Size = new System.Drawing.Size(36, 31);
			this.textFormatButton.TabIndex = 8;
			this.textFormatButton.Text = "...";
			this.textFormatButton.UseVisualStyleBackColor = true;
			this.textFormatButton.Click += new System.EventHandler(this.textFormatButton_Click);
			// 
			// textFormatTextBox
			// 
			this.textFormatTextBox.Location = new System.Drawing.Point(135, 128);
			this.textFormatTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textFormatTextBox.Name = "textFormatTextBox";
			this.textFormatTextBox.ReadOnly = true;
			this.textFormatTextBox.Size = new System.Drawing.Size(396, 27);
			this.textFormatTextBox.TabIndex = 7;
			// 
			// textFormatLabel
			// 
			this.textFormatLabel.AutoSize = true;
			this.textFormatLabel.Location = new System.Drawing.Point(4, 134);
			this.textFormatLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.textFormatLabel.Name = "textFormatLabel";
			this.textFormatLabel.Size = new System.Drawing.Size(88, 20);
			this.textFormatLabel.TabIndex = 6;
			this.textFormatLabel.Text = "Te&xt format:";
			// 
			// useAudioCheckBox
			// 
			this.useAudioCheckBox.AutoSize = true;
			this.useAudioCheckBox.Location = new System.Drawing.Point(8, 323);
			this.useAudioCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.useAudioCheckBox.Name = "useAudioCheckBox";
			this.useAudioCheckBox.Size = new System.Drawing.Size(188, 24);
			this.useAudioCheckBox.TabIndex = 16;
			this.useAudioCheckBox.Text = "&Provide audio feedback";
			this.useAudioCheckBox.UseVisualStyleBackColor = true;
			// 
			// textMarginTextBox
			// 
			this.textMarginTextBox.Location = new System.Drawing.Point(377, 355);
			this.textMarginTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textMarginTextBox.Name = "textMarginTextBox";
			this.textMarginTextBox.Size = new System.Drawing.Size(192, 27);
			this.textMarginTextBox.TabIndex = 18;
			// 
			// labelMargin
			// 
			this.labelMargin.AutoSize = true;
			this.labelMargin.Location = new System.Drawing.Point(4, 360);
			this.labelMargin.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labelMargin.Name = "labelMargin";
			this.labelMargin.Size = new System.Drawing.Size(268, 20);
			this.labelMargin.TabIndex = 17;
			this.labelMargin.Text = "Margin padding (left;top;right;bottom):";
			// 
			// labelNumberSize
			// 
			this.labelNumberSize.AutoSize = true;
			this.labelNumberSize.Location = new System.Drawing.Point(4, 400);
			this.labelNumberSize.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labelNumberSize.Name = "labelNumberSize";
			this.labelNumberSize.Size = new System.Drawing.Size(203, 20);
			this.labelNumberSize.TabIndex = 19;
			this.labelNumberSize.Text = "Number size (width x height):";
			// 
			// textNumberSizeTextBox
			// 
			this.textNumberSizeTextBox.Location = new System.Drawing.Point(377, 395);
			this.textNumberSizeTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textNumberSizeTextBox.Name = "textNumberSizeTextBox";
			this.textNumberSizeTextBox.Size = new System.Drawing.Size(192, 27);
			this.textNumberSizeTextBox.TabIndex = 20;
			// 
			// labelNumberBackColor
			// 
			this.labelNumberBackColor.AutoSize = true;
			this.labelNumberBackColor.Location = new System.Drawing.Point(4, 440);
			this.labelNumberBackColor.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labelNumberBackColor.Name = "labelNumberBackColor";
			this.labelNumberBackColor.Size = new System.Drawing.Size(139, 20);
			this.labelNumberBackColor.TabIndex = 21;
			this.labelNumberBackColor.Text = "Number back color:";
			// 
			// btnNumberBackColor
			// 
			this.btnNumberBackColor.Location = new System.Drawing.Point(496, 435);
			this.btnNumberBackColor.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.btnNumberBackColor.Name = "btnNumberBackColor";
			this.btnNumberBackColor.Size = new System.Drawing.Size(36, 31);
			this.btnNumberBackColor.TabIndex = 23;
			this.btnNumberBackColor.Text = "...";
			this.btnNumberBackColor.UseVisualStyleBackColor = true;
			this.btnNumberBackColor.Click += new System.EventHandler(this.btnNumberBackColor_Click);
			// 
			// textNumberBackColorTextBox
			// 
			this.textNumberBackColorTextBox.Location = new System.Drawing.Point(300, 435);
			this.textNumberBackColorTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textNumberBackColorTextBox.Name = "textNumberBackColorTextBox";
			this.textNumberBackColorTextBox.Size = new System.Drawing.Size(192, 27);
			this.textNumberBackColorTextBox.TabIndex = 22;
			this.textNumberBackColorTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.textNumberBackColorTextBox.TextChanged += new System.EventHandler(this.textNumberBackColorTextBox_TextChanged);
			// 
			// labelNumberSpacing
			// 
			this.labelNumberSpacing.AutoSize = true;
			this.labelNumberSpacing.Location = new System.Drawing.Point(4, 480);
			this.labelNumberSpacing.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labelNumberSpacing.Name = "labelNumberSpacing";
			this.labelNumberSpacing.Size = new System.Drawing.Size(121, 20);
			this.labelNumberSpacing.TabIndex = 24;
			this.labelNumberSpacing.Text = "Number spacing:";
			// 
			// textNumberSpacingTextBox
			// 
			this.textNumberSpacingTextBox.Location = new System.Drawing.Point(377, 475);
			this.textNumberSpacingTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textNumberSpacingTextBox.Name = "textNumberSpacingTextBox";
			this.textNumberSpacingTextBox.Size = new System.Drawing.Size(192, 27);
			this.textNumberSpacingTextBox.TabIndex = 25;
			// 
			// passwordBoundsLabel
			// 
			this.passwordBoundsLabel.AutoSize = true;
			this.passwordBoundsLabel.Location = new System.Drawing.Point(180, 254);
			this.passwordBoundsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.passwordBoundsLabel.Name = "passwordBoundsLabel";
			this.passwordBoundsLabel.Size = new System.Drawing.Size(129, 20);
			this.passwordBoundsLabel.TabIndex = 13;
			this.passwordBoundsLabel.Text = "&Bounds (L, T, R, B):";
			// 
			// maxLengthCheckBox
			// 
			this.maxLengthCheckBox.AutoSize = true;
			this.maxLengthCheckBox.Location = new System.Drawing.Point(8, 517);
			this.maxLengthCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.maxLengthCheckBox.Name = "maxLengthCheckBox";
			this.maxLengthCheckBox.Size = new System.Drawing.Size(108, 24);
			this.maxLengthCheckBox.TabIndex = 26;
			this.maxLengthCheckBox.Text = "Ma&x length:";
			this.maxLengthCheckBox.UseVisualStyleBackColor = true;
			this.maxLengthCheckBox.CheckedChanged += new System.EventHandler(this.maxLengthCheckBox_CheckedChanged);
			// 
			// maxLengthUpDown
			// 
			this.maxLengthUpDown.Location = new System.Drawing.Point(255, 515);
			this.maxLengthUpDown.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.maxLengthUpDown.Name = "maxLengthUpDown";
			this.maxLengthUpDown.Size = new System.Drawing.Size(60, 27);
			this.maxLengthUpDown.TabIndex = 27;
			// 
			// textVariableTextBox
			// 
			this.textVariableTextBox.Location = new System.Drawing.Point(135, 168);
			this.textVariableTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textVariableTextBox.MaxLength = 50;
			this.textVariableTextBox.Name = "textVariableTextBox";
			this.textVariableTextBox.Size = new System.Drawing.Size(396, 27);
			this.textVariableTextBox.TabIndex = 10;
			// 
			// textVariableLabel
			// 
			this.textVariableLabel.AutoSize = true;
			this.textVariableLabel.Location = new System.Drawing.Point(4, 174);
			this.textVariableLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.textVariableLabel.Name = "textVariableLabel";
			this.textVariableLabel.Size = new System.Drawing.Size(96, 20);
			this.textVariableLabel.TabIndex = 9;
			this.textVariableLabel.Text = "Text &variable:";
			// 
			// clearBackgroundColorButton
			// 
			this.clearBackgroundColorButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.clearBackgroundColorButton.Image = Properties.Resources.DeleteHS;
			this.clearBackgroundColorButton.Location = new System.Drawing.Point(533, 435);
			this.clearBackgroundColorButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.clearBackgroundColorButton.Name = "clearBackgroundColorButton";
			this.clearBackgroundColorButton.Size = new System.Drawing.Size(35, 31);
			this.clearBackgroundColorButton.TabIndex = 28;
			this.clearBackgroundColorButton.UseVisualStyleBackColor = true;
			this.clearBackgroundColorButton.Click += new System.EventHandler(this.clearBackgroundColorButton_Click);
			// 
			// NumericUserInputPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.clearBackgroundColorButton);
			this.Controls.Add(this.textVariableLabel);
			this.Controls.Add(this.textVariableTextBox);
			this.Controls.Add(this.maxLengthUpDown);
			this.Controls.Add(this.maxLengthCheckBox);
			this.Controls.Add(this.passwordBoundsLabel);
			this.Controls.Add(this.textNumberSpacingTextBox);
			this.Controls.Add(this.labelNumberSpacing);
			this.Controls.Add(this.textNumberBackColorTextBox);
			this.Controls.Add(this.btnNumberBackColor);
			this.Controls.Add(this.labelNumberBackColor);
			this.Controls.Add(this.labelNumberSize);
			this.Controls.Add(this.textNumberSizeTextBox);
			this.Controls.Add(this.labelMargin);
			this.Controls.Add(this.textMarginTextBox);
			this.Controls.Add(this.useAudioCheckBox);
			this.Controls.Add(this.textFormatButton);
			this.Controls.Add(this.textFormatTextBox);
			this.Controls.Add(this.textFormatLabel);
			this.Controls.Add(this.maskTextCheckBox);
			this.Controls.Add(this.useTextBoxCheckBox);
			this.Controls.Add(this.passwordBoundsTextBox);
			this.Controls.Add(this.drawNumbersCheckBox);
			this.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.Name = "NumericUserInputPropertiesControl";
			this.Size = new System.Drawing.Size(581, 558);
			this.Controls.SetChildIndex(this.drawNumbersCheckBox, 0);
			this.Controls.SetChildIndex(this.passwordBoundsTextBox, 0);
			this.Controls.SetChildIndex(this.useTextBoxCheckBox, 0);
			this.Controls.SetChildIndex(this.maskTextCheckBox, 0);
			this.Controls.SetChildIndex(this.textFormatLabel, 0);
			this.Controls.SetChildIndex(this.textFormatTextBox, 0);
			this.Controls.SetChildIndex(this.textFormatButton, 0);
			this.Controls.SetChildIndex(this.useAudioCheckBox, 0);
			this.Controls.SetChildIndex(this.textMarginTextBox, 0);
			this.Controls.SetChildIndex(this.labelMargin, 0);
			this.Controls.SetChildIndex(this.textNumberSizeTextBox, 0);
			this.Controls.SetChildIndex(this.labelNumberSize, 0);
			this.Controls.SetChildIndex(this.labelNumberBackColor, 0);
			this.Controls.SetChildIndex(this.btnNumberBackColor, 0);
			this.Controls.SetChildIndex(this.textNumberBackColorTextBox, 0);
			this.Controls.SetChildIndex(this.labelNumberSpacing, 0);
			this.Controls.SetChildIndex(this.textNumberSpacingTextBox, 0);
			this.Controls.SetChildIndex(this.passwordBoundsLabel, 0);
			this.Controls.SetChildIndex(this.maxLengthCheckBox, 0);
			this.Controls.SetChildIndex(this.maxLengthUpDown, 0);
			this.Controls.SetChildIndex(this.textVariableTextBox, 0);
			this.Controls.SetChildIndex(this.textVariableLabel, 0);
			this.Controls.SetChildIndex(this.clearBackgroundColorButton, 0);
			((System.ComponentModel.ISupportInitialize)(this.maxLengthUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
