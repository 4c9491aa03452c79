using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// The frame the code-built dialogs share: a fixed, centred dialog with OK and Cancel at the
    /// bottom right, and optionally its pages on tabs.
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>
        /// Sets the dialog's frame and adds OK and Cancel. OK closes with DialogResult.OK unless
        /// okClosesDialog is false (the dialog then checks its input on the button's Click first).
        /// </summary>
        public static Button Initialize(Form form, string text, Size clientSize, bool okClosesDialog = true)
        {
            form.Text = text;
            form.StartPosition = FormStartPosition.CenterParent;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.ClientSize = clientSize;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var okButton = new Button { Text = "OK", DialogResult = okClosesDialog ? DialogResult.OK : DialogResult.None };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            form.AcceptButton = okButton;
            form.CancelButton = cancelButton;
            form.Controls.Add(buttons);
            return okButton;
        }

        /// <summary>Fills the dialog above its buttons with one tab a page, each page filled by its control.</summary>
        public static void AddTabs(Form form, params (string Text, Control Control)[] pages)
        {
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var (text, control) in pages)
            {
                var page = new TabPage(text);
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                tabs.TabPages.Add(page);
            }
            form.Controls.Add(tabs);
            tabs.BringToFront();
        }
    }
}
