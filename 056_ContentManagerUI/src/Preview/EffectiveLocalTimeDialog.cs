using ContentManager.Util;
using System;
using System.Windows.Forms;

namespace ContentManager.UI.Preview
{
    /// <summary>
    /// Asks for the local time the preview runs as, starting at the current effective time; Reset
    /// asks to go back to the system time.
    /// </summary>
    public class EffectiveLocalTimeDialog : Form
    {
        private readonly DateTimePicker _datePicker;
        private readonly DateTimePicker _timePicker;

        public EffectiveLocalTimeDialog()
        {
            Text = "Effective Local Time";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(340, 90);

            DateTime now = TimeSource.Current.Now;
            _datePicker = new DateTimePicker { Left = 12, Top = 12, Width = 180, Format = DateTimePickerFormat.Long, Value = now };
            _timePicker = new DateTimePicker { Left = 200, Top = 12, Width = 128, Format = DateTimePickerFormat.Time, ShowUpDown = true, Value = now };
            var resetButton = new Button { Text = "Reset", Left = 12, Top = 54, Width = 75 };
            resetButton.Click += (s, e) =>
            {
                WantsReset = true;
                DialogResult = DialogResult.OK;
            };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 172, Top = 54, Width = 75 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 253, Top = 54, Width = 75 };
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { _datePicker, _timePicker, resetButton, okButton, cancelButton });
        }

        /// <summary>
        /// True when the user chose to go back to the system time.
        /// </summary>
        public bool WantsReset { get; private set; }

        /// <summary>
        /// The date and time of day chosen.
        /// </summary>
        public DateTime EffectiveLocalTime => _datePicker.Value.Date + _timePicker.Value.TimeOfDay;
    }
}
