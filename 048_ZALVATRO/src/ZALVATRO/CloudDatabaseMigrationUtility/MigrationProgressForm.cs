using System.Threading;
using System.Windows.Forms;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    /// <summary>
    /// The progress of a migration: one step a selected user, and a Cancel button that cancels the migration's token.
    /// </summary>
    public class MigrationProgressForm : Form
    {
        private readonly CancellationTokenSource _cancellation;
        private readonly ProgressBar _progressBar;

        public MigrationProgressForm(CancellationTokenSource cancellation, int steps)
        {
            _cancellation = cancellation;
            Text = "Migrating";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 90);
            _progressBar = new ProgressBar { Left = 12, Top = 14, Width = 336, Height = 23, Minimum = 0, Maximum = steps };
            var cancelButton = new Button { Text = "Cancel", Left = 273, Top = 52, Width = 75 };
            cancelButton.Click += (sender, e) =>
            {
                cancelButton.Enabled = false;
                _cancellation.Cancel();
            };
            Controls.Add(_progressBar);
            Controls.Add(cancelButton);
        }

        public void IncrementProgress()
        {
            if (_progressBar.Value < _progressBar.Maximum)
                _progressBar.Value++;
        }
    }
}
