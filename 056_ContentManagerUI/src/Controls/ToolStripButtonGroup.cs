using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Makes tool strip buttons act as one choice (like radio buttons): clicking one checks it and unchecks the others;
    /// SelectedButtonChanged tells when the choice changes.
    /// </summary>
    public class ToolStripButtonGroup
    {
        readonly List<ToolStripButton> _buttons;
        ToolStripButton _selectedButton;

        public ToolStripButtonGroup(IEnumerable<ToolStripButton> buttons)
        {
            _buttons = new List<ToolStripButton>(buttons ?? throw new ArgumentNullException(nameof(buttons)));
            foreach (var button in _buttons)
            {
                button.CheckOnClick = false;
                button.Click += Button_Click;
            }
        }

        public event EventHandler SelectedButtonChanged;

        /// <summary>The button checked, or null for none.</summary>
        public ToolStripButton SelectedButton
        {
            get => _selectedButton;
            set
            {
                if (value != null && !_buttons.Contains(value))
                    throw new ArgumentException("The button is not in this group.", nameof(value));
                foreach (var button in _buttons)
                    button.Checked = button == value;
                if (_selectedButton == value)
                    return;
                _selectedButton = value;
                SelectedButtonChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void Button_Click(object sender, EventArgs e)
        {
            SelectedButton = (ToolStripButton)sender;
        }
    }
}
