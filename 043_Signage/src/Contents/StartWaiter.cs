using System;
using System.Timers;
using Timer = System.Timers.Timer;

using ZalvaTro.Contracts.PlayerViews;

namespace Signage.Contents
{
	/// <summary>
	/// Signals when wait has ended or a timeout has occurred.
	/// </summary>
	public class StartWaiter : ZalvaTro.Base.Operation.Timing.OperationToken, IDisposable
	{
		private readonly IPlayerSynchronizer _synchronizer;
		private Timer _timer;

		/// <summary>
		/// Gets the time to wait before the <see cref="Expired"/> event is raised.
		/// </summary>
		public TimeSpan Timeout
		{
			get;
			private set;
		}

		/// <summary>
		/// A zero or negative timeout means no timer is created and the waiter never expires on its
		/// own.
		/// </summary>
		public bool WaitIndefinitely => Timeout <= TimeSpan.Zero;

		public StartWaiter(TimeSpan timeout, IPlayerSynchronizer synchronizer)
		{
			if (synchronizer == null)
			{
				throw new ArgumentNullException("synchronizer");
			}

			Timeout = timeout;
			_synchronizer = synchronizer;
		}

		public void Start()
		{
			if (WaitIndefinitely == false)
			{
				if (_timer == null)
				{
					_timer = new Timer(Timeout.TotalMilliseconds) {AutoReset = false};
					_timer.Elapsed += TimeoutTimer_Elapsed;
				}
				// Toggling Enabled restarts the countdown from zero when Start is called again on
				// the same waiter.
				_timer.Enabled = false;
				_timer.Enabled = true;
			}
		}

		private void TimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread and can still fire just after disposal; the
			// null check drops such a late call.
			if (_timer != null)  // If posted before the timer is disposed.
			{
				DisposeTimer();
				RaiseExpired();
			}
		}

		private void RaiseExpired()
		{
			// Re-posts itself through the synchronizer so Expired is always raised on its thread;
			// disposal in the meantime suppresses the event.
			if (_synchronizer.InvokeRequired)
			{
				_synchronizer.BeginInvoke(new Action(RaiseExpired));
			}
			else if (IsDisposed == false)
			{
				OnExpired(EventArgs.Empty);
			}
		}

		public event EventHandler Expired;

		/// <summary>
		/// Raises and handles notification of the <see cref="Expired"/> event.
		/// </summary>
		/// <param name="e">
		/// Data about the event.
		/// </param>
		protected virtual void OnExpired(EventArgs e)
		{
			EventHandler expired = Expired;
			if (expired != null) expired(this, e);
		}

		/// <summary>
		/// Value is true after <see cref="Dispose()"/> or <see cref="Dispose(bool)"/> is called.
		/// </summary>
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// <em>Finalizer</em>.
		/// </summary>
		~StartWaiter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources used by this instance.
		/// </summary>
		/// <param name="disposing">
		/// <para>
		/// true to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </para>
		/// </param>
		/// <remarks>
		/// If a derived classes overrides this method it must call the base class's method from within the new <c>Dispose(bool)</c> method.
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeTimer();
			}
			// Set on both paths so a pending marshaled RaiseExpired after disposal does nothing.
			IsDisposed = true;
		}

		private void DisposeTimer()
		{
			Timer timer = _timer;
			_timer = null;

			if (timer != null)
			{
				timer.Elapsed -= TimeoutTimer_Elapsed;
				timer.Dispose();
			}
		}
	}
}
