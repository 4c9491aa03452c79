/*
 * A borderless, topmost dialog gathers digits from the on-screen keypad or the physical keyboard
 * into a read-only, masked text box. It cancels itself when its timer fires. Keyboard digits are
 * routed through the keypad's SendNumber, so both input paths end in the same NumberPressed
 * handler that appends to the box. The caller reads TextFromKeypad once the dialog has returned
 * OK.
 */
using System;
using System.Windows.Forms;

namespace ZalvaTro.ContentPlayerShared
{
    public partial class NumericKeypadDialog : System.Windows.Forms.Form
    {
        public NumericKeypadDialog()
        {
            InitializeComponent();
        }

        public string Caption
        {
            get { return captionLabel.Text; }
            set { captionLabel.Text = value; }
        }

        public TimeSpan Timeout
        {
            get { return TimeSpan.FromMilliseconds(timer1.Interval); }
            // The cast truncates fractional milliseconds, so a TimeSpan under one millisecond
            // becomes 0; the designer default is 10000 ms.
            set { timer1.Interval = (int) value.TotalMilliseconds; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The countdown starts at display rather than construction, and no input restarts it,
            // so it limits total time on screen rather than idle time.
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again while the form closes.
            timer1.Stop();

            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Gets the text from the text box.
        /// <p/>
        /// Only the containing program should inspect this value, once it determines a selection was made
        /// via the dialog.
        /// </summary>
        public string TextFromKeypad
        {
            get { return keypadTextBox.Text; }
        }

        private void onScreenNumericKeypad1_NumberPressed(object sender, NumericKeypressEventArgs e)
        {
            // The text box is read-only, so this handler is the only shown way digits enter it.
            keypadTextBox.AppendText(e.Number.ToString());
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // The form has KeyPreview set, so it sees key presses before the focused child control
            // does.
            if (Char.IsDigit(e.KeyChar))
            {
                int number;
                // IsDigit also accepts non-ASCII decimal digits, which TryParse does not read, so
                // those keys are left unhandled.
                if (Int32.TryParse(e.KeyChar.ToString(), out number))
                {
                    onScreenNumericKeypad1.SendNumber(number);
                    e.Handled = true;
                }
            }
        }
    }
}
