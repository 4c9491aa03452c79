// Stand-in for Infragistics' UltraMaskedEdit (no registry serves the Infragistics WinForms controls): a MaskedTextBox
// that takes a '#'-digit input mask, reads its text with or without prompts and literals, raises ValueChanged when
// the text changes and MaskValidationError when focus leaves a partly filled entry.
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinMaskedEdit
{
    /// <summary>Which parts of the masked text <see cref="UltraMaskedEdit.GetText"/> returns.</summary>
    public enum MaskMode
    {
        /// <summary>Only the characters typed, without prompts or literals.</summary>
        Raw,
        /// <summary>The text as shown: typed characters, prompt characters and literals.</summary>
        IncludeBoth,
    }

    /// <summary>How the editor treats its value.</summary>
    public enum EditAsType
    {
        String,
    }

    /// <summary>Data for <see cref="UltraMaskedEdit.MaskValidationError"/>.</summary>
    public class MaskValidationErrorEventArgs : EventArgs
    {
        public MaskValidationErrorEventArgs(string invalidText)
        {
            InvalidText = invalidText;
        }

        /// <summary>The text that failed the mask.</summary>
        public string InvalidText { get; }

        /// <summary>Whether to beep; true unless a handler clears it.</summary>
        public bool Beep { get; set; } = true;

        /// <summary>Whether to restore the text the editor had when it got focus.</summary>
        public bool Revert { get; set; }

        /// <summary>Whether to keep focus in the editor.</summary>
        public bool RetainFocus { get; set; } = true;
    }

    public class UltraMaskedEdit : MaskedTextBox
    {
        public delegate void MaskValidationErrorEventHandler(object sender, MaskValidationErrorEventArgs e);

        private string _inputMask = string.Empty;
        private string _textOnEnter = string.Empty;

        /// <summary>Raised when the text changes.</summary>
        public event EventHandler ValueChanged;

        /// <summary>Raised when focus leaves a partly filled entry.</summary>
        public event MaskValidationErrorEventHandler MaskValidationError;

        public UltraMaskedEdit()
        {
            // Prompt characters in text that is set mark blank positions.
            ResetOnPrompt = true;
        }

        /// <summary>
        /// The mask: '#' is a digit, any other character is a literal (e.g. "##:##:##").
        /// </summary>
        [DefaultValue("")]
        public string InputMask
        {
            get => _inputMask;
            set
            {
                _inputMask = value ?? string.Empty;
                var mask = new StringBuilder();
                foreach (var c in _inputMask)
                {
                    if (c == '#')
                        mask.Append('0');
                    else
                        mask.Append('\\').Append(c);
                }
                Mask = mask.ToString();
            }
        }

        [DefaultValue(EditAsType.String)]
        public EditAsType EditAs { get; set; } = EditAsType.String;

        /// <summary>The smallest value allowed; kept for callers, a string value has no order to check.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object MinValue { get; set; }

        /// <summary>The value as text with its literals; setting it fills the mask from the given text.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Value
        {
            get => GetText(MaskMode.IncludeBoth);
            set => Text = value?.ToString() ?? string.Empty;
        }

        public override string Text
        {
            get => base.Text;
            set => base.Text = FitToMask(value ?? string.Empty);
        }

        /// <summary>
        /// Lays text out on the mask: a digit fills the next '#' position, a prompt character or space leaves it
        /// blank, and any other character (a literal) leaves the positions before its own literal blank. So
        /// "020000", "02:00:00" and "::" all fit "##:##:##".
        /// </summary>
        private string FitToMask(string value)
        {
            if (_inputMask.Length == 0)
                return value;

            var result = new StringBuilder(_inputMask.Length);
            int i = 0;
            foreach (var m in _inputMask)
            {
                if (m != '#')
                {
                    result.Append(m);
                    if (i < value.Length && value[i] == m)
                        i++;
                }
                else if (i < value.Length && char.IsDigit(value[i]))
                {
                    result.Append(value[i++]);
                }
                else
                {
                    result.Append(PromptChar);
                    if (i < value.Length && (value[i] == PromptChar || value[i] == ' '))
                        i++;
                }
            }
            return result.ToString();
        }

        /// <summary>Returns the text with or without prompt characters and literals.</summary>
        public string GetText(MaskMode mode)
        {
            switch (mode)
            {
                case MaskMode.Raw:
                    return MaskedTextProvider.ToString(false, false);
                default:
                    return MaskedTextProvider.ToString(true, true);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnEnter(EventArgs e)
        {
            _textOnEnter = GetText(MaskMode.IncludeBoth);
            base.OnEnter(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
            if (!MaskCompleted && !string.IsNullOrEmpty(GetText(MaskMode.Raw)))
            {
                var args = new MaskValidationErrorEventArgs(GetText(MaskMode.IncludeBoth));
                MaskValidationError?.Invoke(this, args);
                if (args.Beep)
                    System.Media.SystemSounds.Beep.Play();
                if (args.Revert)
                    Text = _textOnEnter;
                if (args.RetainFocus)
                    e.Cancel = true;
            }
        }
    }
}
