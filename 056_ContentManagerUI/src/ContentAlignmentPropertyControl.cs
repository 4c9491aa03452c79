using System;
using System.Drawing;
using System.Windows.Forms;
using ZalvaTro.Base;

namespace ContentManager.UI
{
    /// <summary>
    /// Picks a content alignment from a 3x3 grid of buttons (top left to bottom right); dropped down by a
    /// CustomDropDownControl, which shows the alignment chosen and closes once one is picked.
    /// </summary>
    public class ContentAlignmentPropertyControl : UserControl, IDropDownControl
    {
        static readonly ZalvaTro.Base.ContentAlignment[] Alignments =
        {
            ZalvaTro.Base.ContentAlignment.TopLeft, ZalvaTro.Base.ContentAlignment.TopCenter, ZalvaTro.Base.ContentAlignment.TopRight,
            ZalvaTro.Base.ContentAlignment.MiddleLeft, ZalvaTro.Base.ContentAlignment.MiddleCenter, ZalvaTro.Base.ContentAlignment.MiddleRight,
            ZalvaTro.Base.ContentAlignment.BottomLeft, ZalvaTro.Base.ContentAlignment.BottomCenter, ZalvaTro.Base.ContentAlignment.BottomRight,
        };

        const int ButtonSize = 24;
        readonly CheckBox[] _buttons = new CheckBox[Alignments.Length];
        ZalvaTro.Base.ContentAlignment _selectedValue = ZalvaTro.Base.ContentAlignment.MiddleCenter;
        string _dropDownText;

        public ContentAlignmentPropertyControl()
        {
            Size = new Size(ButtonSize * 3 + 4, ButtonSize * 3 + 4);
            for (int i = 0; i < Alignments.Length; i++)
            {
                var button = new CheckBox
                {
                    Appearance = Appearance.Button,
                    Bounds = new Rectangle(2 + (i % 3) * ButtonSize, 2 + (i / 3) * ButtonSize, ButtonSize, ButtonSize),
                    Tag = Alignments[i],
                };
                button.Click += Button_Click;
                _buttons[i] = button;
                Controls.Add(button);
            }
            ShowSelection();
        }

        /// <summary>The alignment chosen.</summary>
        public ZalvaTro.Base.ContentAlignment SelectedValue
        {
            get => _selectedValue;
            set
            {
                _selectedValue = value;
                ShowSelection();
            }
        }

        public string DropDownText
        {
            get => _dropDownText;
            set
            {
                if (_dropDownText != value)
                {
                    _dropDownText = value;
                    DropDownTextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler DropDownTextChanged;

        public event EventHandler ShowRequested;

        public event EventHandler HideRequested;

        void Button_Click(object sender, EventArgs e)
        {
            SelectedValue = (ZalvaTro.Base.ContentAlignment)((Control)sender).Tag;
            HideRequested?.Invoke(this, EventArgs.Empty);
        }

        void ShowSelection()
        {
            foreach (var button in _buttons)
                button.Checked = (ZalvaTro.Base.ContentAlignment)button.Tag == _selectedValue;
            DropDownText = _selectedValue.ToString();
        }
    }
}
