using System;
using System.Windows.Forms;
using ContentManager.Util;

namespace ContentManager.UI.Preview
{
    /// <summary>
    /// Asks for the local time the preview plays at (starting from the current one), or for a reset to the real time.
    /// </summary>
    public class EffectiveLocalTimeDialog : Form
    {
        readonly DateTimePicker _datePicker = new DateTimePicker { Format = DateTimePickerFormat.Long, Width = 220 };
        readonly DateTimePicker _timePicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 220 };
        readonly CheckBox _resetCheckBox = new CheckBox { Text = "&Reset to the real local time", AutoSize = true };

        public EffectiveLocalTimeDialog()
        {
            Text = "Effective Local Time";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            var now = TimeSource.Current.Now;
            _datePicker.Value = now.Date;
            _timePicker.Value = now;
            _resetCheckBox.CheckedChanged += (s, e) => _datePicker.Enabled = _timePicker.Enabled = !_resetCheckBox.Checked;

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(9) };
            table.Controls.Add(new Label { Text = "&Date:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(_datePicker, 1, 0);
            table.Controls.Add(new Label { Text = "&Time:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(_timePicker, 1, 1);
            table.Controls.Add(_resetCheckBox, 1, 2);
            table.Controls.Add(buttons, 1, 3);
            Controls.Add(table);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>Whether the preview goes back to the real local time.</summary>
        public bool WantsReset => _resetCheckBox.Checked;

        /// <summary>The local time chosen.</summary>
        public DateTime EffectiveLocalTime => _datePicker.Value.Date + _timePicker.Value.TimeOfDay;
    }
}
