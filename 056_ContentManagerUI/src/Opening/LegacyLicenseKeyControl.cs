/*
 * Splits legacy license key entry across six text boxes that are bound to a view model. The
 * constructor fixes the box order in an array, and every handler searches that array by index.
 * OnLoad binds each box's Text and MaxLength to per-index view model properties. The keyboard
 * handlers move focus between boxes so the set behaves like one field, and Ctrl+V hands the whole
 * clipboard text to the view model with the box index and caret position.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI.Opening
{
    public partial class LegacyLicenseKeyControl : UserControl
    {
        readonly TextBox[] _keyTextBoxes;

        readonly LegacyLicenseKeyControlViewModel _viewModel =
            new LegacyLicenseKeyControlViewModel();

        public LegacyLicenseKeyControl()
        {
            InitializeComponent();
            // The array order defines the key part order. Array.IndexOf on this array drives all
            // navigation and the binding indices.
            _keyTextBoxes = new[]
            {
                _textBox1, _textBox2, _textBox3, _textBox4, _textBox5,
                _textBox6
            };

            foreach (TextBox textBox in _keyTextBoxes)
            {
                textBox.TextChanged += KeyTextBox_TextChanged;
                textBox.KeyDown += KeyTextBox_KeyDown;
                textBox.KeyPress += KeyTextBox_KeyPress;
            }
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public LegacyLicenseKeyControlViewModel ViewModel => _viewModel;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // TabIndex is reset to array order so Tab walks the parts in sequence. Box i binds to
            // the view model properties named for i.
            for (int i = 0; i < _keyTextBoxes.Length; i++)
            {
                TextBox textBox = _keyTextBoxes[i];
                textBox.TabIndex = i;
                textBox.DataBindings.Add(
                    "Text", _viewModel, _viewModel.KeyPartPropertyName(i));                
                textBox.DataBindings.Add(
                    "MaxLength", _viewModel, _viewModel.KeyPartMaxLengthPropertyName(i));
            }
        }

        void KeyTextBox_TextChanged(object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;

            // A box filled to its bound MaxLength sends focus on to the next box, while the last
            // box keeps focus. Text set through the binding raises this event too.
            if (textBox.Text.Length == textBox.MaxLength)
            {
                int i = Array.IndexOf(_keyTextBoxes, textBox);

                if (i < _keyTextBoxes.Length - 1)
                {
                    _keyTextBoxes[i + 1].Focus();
                }
            }
        }

        void KeyTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            int i = Array.IndexOf(_keyTextBoxes, textBox);

            switch (e.KeyValue)
            {
                // End and Home jump to the last or first box and put the caret at its end or
                // start. When the caret is already in that box, the key acts normally.
                case (int)Keys.End: //End
                    if (i < _keyTextBoxes.Length - 1)
                    {
                        TextBox last = _keyTextBoxes.Last();
                        last.Focus();
                        last.SelectionStart = last.Text.Length;
                    }
                    break;
                case (int)Keys.Home: //Home
                    if (i > 0)
                    {
                        TextBox first = _keyTextBoxes.First();
                        first.Focus();
                        first.SelectionStart = 0;
                    }
                    break;
                case (int)Keys.Back: //Backspace
                case (int)Keys.Left: //Left
                    // Backspace or Left at the start of a box moves to the end of the previous
                    // box. Right at the end of a box moves to the start of the next one.
                    if (textBox.SelectionStart == 0 && i > 0)
                    {
                        TextBox previous = _keyTextBoxes[i - 1];
                        previous.Focus();
                        previous.SelectionStart = previous.Text.Length;
                    }
                    break;
                case (int)Keys.Right: //Right
                    if (textBox.SelectionStart == textBox.Text.Length &&
                        i < _keyTextBoxes.Length - 1)
                    {
                        TextBox next = _keyTextBoxes[i + 1];
                        next.Focus();
                        next.SelectionStart = 0;
                    }
                    break;
                case (int)Keys.V: //V
                    if (e.Control)
                    {
                        _viewModel.SetKey(Clipboard.GetText(), i, textBox.SelectionStart);
                    }

                    break;
            }
        }

        void KeyTextBox_KeyPress(
            object sender, KeyPressEventArgs e)
        {
            const char back = (char)0x08;
            // Rejects everything except backspace, char.IsDigit digits and ASCII letters. The
            // boxes' CharacterCasing setting uppercases lowercase letters.
            if (e.KeyChar != back && !char.IsDigit(e.KeyChar) &&
                (e.KeyChar < 'a' || e.KeyChar > 'z') && (e.KeyChar < 'A' || e.KeyChar > 'Z'))
            {
                e.Handled = true;
            }
        }
    }
}
