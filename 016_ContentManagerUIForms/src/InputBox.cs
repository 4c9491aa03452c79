using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Forms
{
    /// <summary>
    /// A small modal dialog that asks for one line of text.
    /// </summary>
    public class InputBox : Form
    {
        private readonly Label _promptLabel;
        private readonly TextBox _textBox;
        private readonly Button _okButton;
        private readonly Button _cancelButton;
        private readonly bool _allowEmpty;

        private InputBox(string title, string prompt, string defaultValue, bool allowEmpty, TextBox textBox)
        {
            _allowEmpty = allowEmpty;

            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 100);

            _promptLabel = new Label { AutoSize = true, Location = new Point(10, 10), Text = prompt };
            _textBox = textBox ?? new TextBox();
            _textBox.Location = new Point(10, 32);
            _textBox.Width = 340;
            _textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _textBox.Text = defaultValue ?? string.Empty;
            _textBox.TextChanged += (sender, e) => CheckOkButton();
            _okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, 66), Size = new Size(75, 23) };
            _cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 66), Size = new Size(75, 23) };

            Controls.Add(_promptLabel);
            Controls.Add(_textBox);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            CheckOkButton();
        }

        /// <summary>
        /// OK is available for any text when empty entries are allowed, else only for text that is
        /// not blank.
        /// </summary>
        private void CheckOkButton()
        {
            _okButton.Enabled = _allowEmpty || !string.IsNullOrWhiteSpace(_textBox.Text);
        }

        /// <summary>
        /// Asks for a line of text. Returns the text entered, or null when the dialog is cancelled.
        /// </summary>
        /// <param name="title">The dialog's caption.</param>
        /// <param name="prompt">The text shown above the entry box.</param>
        /// <param name="defaultValue">The text the entry box starts with.</param>
        /// <param name="allowEmpty">Whether a blank entry may be confirmed.</param>
        /// <param name="textBox">An entry box to use (e.g. one with a MaxLength set); null for a plain one.</param>
        public static string Query(string title, string prompt, string defaultValue = "", bool allowEmpty = false, TextBox textBox = null)
        {
            using var dialog = new InputBox(title, prompt, defaultValue, allowEmpty, textBox);
            return dialog.ShowDialog() == DialogResult.OK ? dialog._textBox.Text : null;
        }
    }
}
