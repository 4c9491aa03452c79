using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.Services;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// What an operation run under a <see cref="ProgressFormAsync{T}"/> gave: its result, or the exception it threw.
    /// </summary>
    public class ProgressOperationCompletedEventArgs<T> : EventArgs
    {
        public T OperationResult { get; set; }

        public Exception OperationException { get; set; }
    }

    /// <summary>
    /// Waits for a long operation (open, save) and, once it has run longer than the delay, shows its description and
    /// progress until it ends. The form closes itself when the operation completes.
    /// </summary>
    public class ProgressFormAsync<T> : Form
    {
        readonly int _delayMilliseconds;
        readonly Label _descriptionLabel = new Label { Dock = DockStyle.Top, Height = 48 };
        readonly Label _phaseLabel = new Label { Dock = DockStyle.Top, Height = 24 };
        readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee };

        /// <summary>
        /// A form shown after delayMilliseconds, reporting the progress handed to <paramref name="progress"/> when
        /// one is given.
        /// </summary>
        public ProgressFormAsync(int delayMilliseconds, IProgress<DataProviderProgressEventArgs> progress = null)
        {
            _delayMilliseconds = delayMilliseconds;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 110);
            Padding = new Padding(10);
            Controls.Add(_progressBar);
            Controls.Add(_phaseLabel);
            Controls.Add(_descriptionLabel);
        }

        /// <summary>A form shown after formDelay milliseconds.</summary>
        public ProgressFormAsync(int formDelay)
            : this(formDelay, null)
        {
        }

        /// <summary>The text telling what the operation does.</summary>
        public string OperationDescription
        {
            get => _descriptionLabel.Text;
            set => _descriptionLabel.Text = value;
        }

        /// <summary>Shows a phase of the operation: its name and how far through the phases it is.</summary>
        public void ReportProgress(DataProviderProgressEventArgs e)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<DataProviderProgressEventArgs>(ReportProgress), e);
                return;
            }
            _phaseLabel.Text = e.PhaseName;
            if (e.TotalPhases > 0)
            {
                _progressBar.Style = ProgressBarStyle.Continuous;
                _progressBar.Maximum = e.TotalPhases;
                _progressBar.Value = Math.Max(0, Math.Min(e.PhaseNumber, e.TotalPhases));
            }
        }

        /// <summary>
        /// Waits for the operation on the data provider, showing this form over the owner once the delay has passed
        /// and the operation still runs; never throws: a failure comes back as the OperationException.
        /// </summary>
        public async Task<ProgressOperationCompletedEventArgs<T>> RunOperationAsync(
            IDataProviderHelper dataHelper, Task<T> operation, IWin32Window owner = null)
        {
            var result = new ProgressOperationCompletedEventArgs<T>();
            if (await Task.WhenAny(operation, Task.Delay(Math.Max(0, _delayMilliseconds))) != operation)
            {
                Show(owner);
                UseWaitCursor = true;
            }
            try
            {
                result.OperationResult = await operation;
            }
            catch (Exception ex)
            {
                result.OperationException = ex;
            }
            finally
            {
                if (Visible)
                    Close();
            }
            return result;
        }
    }
}
