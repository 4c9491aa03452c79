/*
 * Wraps a System.Timers.Timer in a Task that completes when the delay elapses; TryReset restarts
 * the countdown and TryCancel cancels the task. The timer starts in the constructor, and whichever
 * of elapse or cancel comes first disposes it.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Signage {
	class ResettableDelay
	{
		private readonly TaskCompletionSource<object> _tcs;
		private Timer _timer;
		private readonly object _lock = new object();

		public ResettableDelay(TimeSpan delay) {
			_tcs = new TaskCompletionSource<object>();

			_timer = new Timer(delay.TotalMilliseconds);
			_timer.Elapsed += Timer_Elapsed;
			_timer.Start();
		}

		public Task Task {
			get { return _tcs.Task; }
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
			_tcs.TrySetResult(null);
			DisposeTimer();
		}

		private void DisposeTimer() {
			Timer timer;
			// Swapping the field to null under the lock means only one caller, elapse or cancel,
			// gets the timer to dispose.
			lock(_lock) {
				timer = _timer;
				_timer = null;
			}

			if(timer != null) {
				timer.Elapsed -= Timer_Elapsed;
				timer.Dispose();
			}
		}

		public bool TryCancel() {
			bool result = _tcs.TrySetCanceled();
			DisposeTimer();
			return result;
		}

		public bool TryReset() {
			lock(_lock) {
				// Turning Enabled off and on restarts the full interval. Once the timer has
				// elapsed or been cancelled the field is null, so this returns false.
				if(_timer != null && _timer.Enabled) {
					_timer.Enabled = false;
					_timer.Enabled = true;
					return true;
				}
				else {
					return false;
				}
			}
		}
	}
}
