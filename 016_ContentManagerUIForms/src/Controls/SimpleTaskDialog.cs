/*
 * A fixed dialog bound to one Task and its CancellationTokenSource. It shows a message and an
 * optional progress bar. Its Cancel button raises the Cancel event, signals the token source and
 * closes the dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.Controls
{
	public partial class SimpleTaskDialog : Form
	{
		/// <summary>
		/// Chaining to the parameterless constructor runs InitializeComponent before the task is
		/// stored.
		/// </summary>
		public SimpleTaskDialog(Task task, CancellationTokenSource cancellationTokenSource) : this()
		{
			SetTask(task, cancellationTokenSource);
		}

		public SimpleTaskDialog()
		{
			InitializeComponent();
		}

		#region Events

		public event EventHandler Cancel;

		protected virtual void OnCancel(EventArgs e)
		{
			Cancel?.Invoke(this, e);
		}

		#endregion

		#region Properties

		public string Message
		{
			get { return _textLabel.Text; }
			set { _textLabel.Text = value; }
		}

		public bool ReportsProgress
		{
			get { return _progressBar.Visible; }
			set { _progressBar.Visible = value; }
		}

		public int Progress
		{
			get
			{
				return _progressBar.Value;
			}
			set
			{
				// Ensure the assignment happens on the UI thread.
				Action action = () =>
				{
					_progressBar.Value = value;
				};

				// BeginInvoke queues the update asynchronously, so a read of Progress made right
				// after a set from a worker thread may still return the old value.
				if (_progressBar.InvokeRequired)
				{
					_progressBar.BeginInvoke(action);
				}
				else
				{
					action();
				}
			}
		}

		public void SetTask(Task task, CancellationTokenSource cancellationTokenSource)
		{
			// Only one task may be assigned. A second call throws, even with the same task, unless
			// the first call passed null.
			if (Task != null)
				throw new InvalidOperationException("Task was set previously.");

			Task = task;
			CancellationTokenSource = cancellationTokenSource;
		}

		public Task Task { get; private set; }

		private CancellationTokenSource CancellationTokenSource { get; set; }

		#endregion

		#region UI Handlers

		private void _cancelButton_Click(object sender, EventArgs e)
		{
			// Subscribers to Cancel run before the token source is cancelled and before the form
			// closes.
			OnCancel(EventArgs.Empty);

			if (CancellationTokenSource != null)
			{
				CancellationTokenSource.Cancel();
			}

			Close();
		}
		#endregion

	}
}
