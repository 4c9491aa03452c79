using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Runs a background worker with the given argument while showing a message and the worker's
    /// progress. The dialog closes itself when the worker ends: OK when it succeeded, Cancel when
    /// it was cancelled or reported failure, Abort when it threw (the exception is in Error).
    /// </summary>
    public class SimpleProgressDialog : Form
    {
        private readonly BackgroundWorker _worker;
        private readonly object _argument;
        private readonly Label _messageLabel = new Label { Location = new Point(12, 9), AutoSize = true };
        private readonly ProgressBar _progressBar = new ProgressBar { Location = new Point(15, 38), Size = new Size(368, 23) };
        private readonly Button _cancelButton = new Button { Location = new Point(308, 71), Size = new Size(75, 23), Text = "Cancel" };

        public SimpleProgressDialog(BackgroundWorker worker, object argument)
        {
            _worker = worker;
            _argument = argument;

            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(395, 106);
            Controls.Add(_messageLabel);
            Controls.Add(_progressBar);
            Controls.Add(_cancelButton);

            _cancelButton.Click += CancelButton_Click;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        public string Message
        {
            get => _messageLabel.Text;
            set => _messageLabel.Text = value;
        }

        /// <summary>
        /// The exception the worker threw; set when the dialog ends with Abort.
        /// </summary>
        public Exception Error { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _worker.RunWorkerAsync(_argument);
        }

        /// <summary>
        /// Cancelling only asks the worker to stop; the dialog closes once the worker has ended.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (_worker.WorkerSupportsCancellation)
            {
                _worker.CancelAsync();
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _progressBar.Value = Math.Max(_progressBar.Minimum, Math.Min(_progressBar.Maximum, e.ProgressPercentage));
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _worker.ProgressChanged -= Worker_ProgressChanged;
            _worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            if (e.Error != null)
            {
                Error = e.Error;
                DialogResult = DialogResult.Abort;
            }
            else if (e.Cancelled || Equals(e.Result, false))
            {
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
