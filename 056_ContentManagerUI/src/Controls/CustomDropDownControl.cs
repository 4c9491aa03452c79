using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI
{
    /// <summary>
    /// A control a <see cref="CustomDropDownControl"/> drops down: it gives the text the closed drop-down shows and asks
    /// to be shown or hidden.
    /// </summary>
    public interface IDropDownControl
    {
        string DropDownText { get; set; }

        event EventHandler DropDownTextChanged;

        event EventHandler ShowRequested;

        event EventHandler HideRequested;
    }

    /// <summary>How a <see cref="CustomDropDownControl"/> shows its text.</summary>
    public enum CustomDropDownStyle
    {
        /// <summary>As a combo box: the text with a drop-down button.</summary>
        DropDown,
        /// <summary>As a link to click.</summary>
        LinkLabel,
    }

    /// <summary>
    /// Shows the text of its drop-down control and, when clicked, drops that control down below itself (closing it
    /// when the control asks or focus leaves it).
    /// </summary>
    public class CustomDropDownControl : UserControl
    {
        readonly ToolStripDropDown _popup = new ToolStripDropDown { Padding = Padding.Empty };
        readonly Button _button = new Button { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, FlatStyle = FlatStyle.System };
        readonly LinkLabel _link = new LinkLabel { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Visible = false };
        Control _dropDownControl;
        CustomDropDownStyle _dropDownStyle;

        public CustomDropDownControl()
        {
            Controls.Add(_button);
            Controls.Add(_link);
            _button.Click += (s, e) => ShowDropDown();
            _link.LinkClicked += (s, e) => ShowDropDown();
        }

        public CustomDropDownStyle DropDownStyle
        {
            get => _dropDownStyle;
            set
            {
                _dropDownStyle = value;
                _link.Visible = value == CustomDropDownStyle.LinkLabel;
                _button.Visible = !_link.Visible;
            }
        }

        /// <summary>The control dropped down; when it is an <see cref="IDropDownControl"/> its text is shown here.</summary>
        public Control DropDownControl
        {
            get => _dropDownControl;
            set
            {
                if (_dropDownControl is IDropDownControl old)
                {
                    old.DropDownTextChanged -= DropDown_TextChanged;
                    old.ShowRequested -= DropDown_ShowRequested;
                    old.HideRequested -= DropDown_HideRequested;
                }
                _dropDownControl = value;
                _popup.Items.Clear();
                if (value != null)
                    _popup.Items.Add(new ToolStripControlHost(value) { Margin = Padding.Empty, Padding = Padding.Empty });
                if (value is IDropDownControl dropDown)
                {
                    dropDown.DropDownTextChanged += DropDown_TextChanged;
                    dropDown.ShowRequested += DropDown_ShowRequested;
                    dropDown.HideRequested += DropDown_HideRequested;
                }
                ShowText();
            }
        }

        public void ShowDropDown()
        {
            if (_dropDownControl != null && Enabled)
                _popup.Show(this, new Point(0, Height));
        }

        public void HideDropDown() => _popup.Close();

        void ShowText()
        {
            var text = (_dropDownControl as IDropDownControl)?.DropDownText ?? string.Empty;
            _button.Text = text;
            _link.Text = text;
        }

        void DropDown_TextChanged(object sender, EventArgs e) => ShowText();

        void DropDown_ShowRequested(object sender, EventArgs e) => ShowDropDown();

        void DropDown_HideRequested(object sender, EventArgs e) => HideDropDown();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _popup.Dispose();
            base.Dispose(disposing);
        }
    }
}
