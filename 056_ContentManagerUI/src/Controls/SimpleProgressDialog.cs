using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Runs a background worker with the given argument once shown, showing its progress. It closes with OK when
    /// the work is done, Cancel when it was cancelled (or gave false), and Abort when it threw (see <see cref="Error"/>).
    /// </summary>
    public class SimpleProgressDialog : Form
    {
        readonly BackgroundWorker _worker;
        readonly object _argument;
        readonly Label _messageLabel = new Label { Dock = DockStyle.Top, Height = 30 };
        readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Top };
        readonly Button _cancelButton = new Button { Text = "Cancel", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

        public SimpleProgressDialog(BackgroundWorker worker, object argument)
        {
            _worker = worker ?? throw new ArgumentNullException(nameof(worker));
            _argument = argument;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(360, 100);
            Padding = new Padding(12);
            _cancelButton.SetBounds(273, 65, 75, 23);
            _cancelButton.Click += (s, e) => CancelWork();
            Controls.Add(_cancelButton);
            Controls.Add(_progressBar);
            Controls.Add(_messageLabel);
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        public string Message
        {
            get => _messageLabel.Text;
            set => _messageLabel.Text = value;
        }

        /// <summary>The exception the work threw (the dialog then closes with Abort).</summary>
        public Exception Error { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _worker.RunWorkerAsync(_argument);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing while the work runs asks it to stop; the dialog closes when it has.
            if (_worker.IsBusy)
            {
                e.Cancel = true;
                CancelWork();
            }
            base.OnFormClosing(e);
        }

        void CancelWork()
        {
            if (_worker.WorkerSupportsCancellation)
            {
                _worker.CancelAsync();
                _cancelButton.Enabled = false;
            }
        }

        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _progressBar.Value = Math.Max(_progressBar.Minimum, Math.Min(_progressBar.Maximum, e.ProgressPercentage));
        }

        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Error = e.Error;
            DialogResult = e.Error != null ? DialogResult.Abort
                : e.Cancelled || Equals(e.Result, false) ? DialogResult.Cancel
                : DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _worker.ProgressChanged -= Worker_ProgressChanged;
                _worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            }
            base.Dispose(disposing);
        }
    }
}
