using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// A message box whose buttons the caller names: each button closes it with the DialogResult it was added with;
    /// the cancel button (and the window's close box) with DialogResult.Cancel.
    /// </summary>
    public class MessageBoxEx
    {
        readonly List<(string Text, DialogResult Result)> _buttons = new List<(string, DialogResult)>();

        public string Text { get; set; } = string.Empty;

        public string Caption { get; set; } = string.Empty;

        public MessageBoxExIcon Icon { get; set; }

        public void AddButton(string text, DialogResult result)
        {
            _buttons.Add((text, result));
        }

        public void AddCancelButton(string text)
        {
            AddButton(text, DialogResult.Cancel);
        }

        /// <summary>Shows the box modally over the owner and returns the result of the button chosen.</summary>
        public DialogResult Show(IWin32Window owner)
        {
            using (var form = new Form
            {
                Text = Caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12),
            })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                var message = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
                var icon = SystemIconOf(Icon);
                if (icon != null)
                    message.Controls.Add(new PictureBox { Image = icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
                message.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(480, 0) });
                layout.Controls.Add(message);

                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Right };
                for (int i = _buttons.Count - 1; i >= 0; i--)
                {
                    var button = new Button { Text = _buttons[i].Text, DialogResult = _buttons[i].Result, AutoSize = true };
                    buttons.Controls.Add(button);
                    if (_buttons[i].Result == DialogResult.Cancel)
                        form.CancelButton = button;
                    if (i == 0)
                        form.AcceptButton = button;
                }
                layout.Controls.Add(buttons);
                form.Controls.Add(layout);
                return form.ShowDialog(owner);
            }
        }

        static Icon SystemIconOf(MessageBoxExIcon icon)
        {
            switch (icon)
            {
                case MessageBoxExIcon.Asterisk:
                case MessageBoxExIcon.Information:
                    return SystemIcons.Information;
                case MessageBoxExIcon.Error:
                case MessageBoxExIcon.Hand:
                case MessageBoxExIcon.Stop:
                    return SystemIcons.Error;
                case MessageBoxExIcon.Exclamation:
                case MessageBoxExIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxExIcon.Question:
                    return SystemIcons.Question;
                default:
                    return null;
            }
        }
    }
}
