using System;
using System.Runtime.InteropServices;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Async timer based on the MultimediaTimer Windows API.
	/// Provides significantly less overhead than the Forms Timer class.
    /// </summary>
    public sealed class MultimediaTimer : IDisposable
    {
		private int _interval = 100;
		/// <summary>
		/// The resolution is passed straight to timeSetEvent in milliseconds. Like the interval, it
		/// starts at 100 ms.
		/// </summary>
		private int _resolution = 100;

		/// <summary>
		/// Guards _enabled and _timerId. Start and Stop can be called from the user thread and from
		/// Tick handlers on the timer callback thread.
		/// </summary>
		private readonly object _lock = new();

		private int _timerId;

        /// <summary>
        /// Hardware capabilities of the machine related to the timers.
        /// </summary>
        [DllImport("winmm.dll")]
        static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

        /// <summary>
        /// Starts a multimedia timer event.
        /// </summary>
        [DllImport("winmm.dll")]
        static extern int timeSetEvent(int delay, int resolution, TimeProc proc,
             int user, int mode);

        /// <summary>
        /// Stops the timer which is represented by an integer value.
        /// </summary>
        [DllImport("winmm.dll")]
        static extern int timeKillEvent(int id);

		private bool _enabled;

        private static bool _gotCaps;

        private static TimerCaps _capabilities;

		/// <summary>
		/// The purpose of creating the delegate is to
		/// keep a reference to the timer procedure so that
		/// it won't get reclaimed by the garbage collector.
		/// </summary>
		private TimeProc _timeProc;

		/// <summary>
		/// Used when Tick event is raised.
		/// </summary>
        public event EventHandler Tick;

        private delegate void TimeProc(int id, int msg, int user, int param1, int param2);

        /// <summary>
        /// Creates a new multimedia timer
        /// </summary>
		public MultimediaTimer()
		{
			// Creates event for this timer. It is important important that
			// this object should live as long as the timer is alive.
			_timeProc = new TimeProc(OnTimerPeriodicEvent);
		}

		/// <summary>
		/// The finalizer only stops a timer that was never disposed, so the system stops calling a
		/// delegate owned by a dead object.
		/// </summary>
		~MultimediaTimer()
		{
			Dispose(false);
		}

        /// <summary>
        /// Start the timer if it is not already started
        /// </summary>
		public void Start()
        {
            lock (_lock)
            {
                if (!_enabled)
                {
                    // In periodic mode the callback repeats every Interval ms until timeKillEvent.
                    // A return of 0 means no timer was created.
                    _timerId = timeSetEvent(Interval, Resolution, _timeProc, 0, (int)TimerModes.PeriodicCallback);
                    if (_timerId == 0)
                        throw new TimerStartException("Unable to start timer. It is possible that the maximum "
                            + "number of timers has been reached, normally 16 per process.");

                    // This is set only after a successful start, so a failed Start leaves the
                    // timer stopped and it can be retried.
                    _enabled = true;
                }
            }
        }

        /// <summary>
        /// Stop the timer if it is running
        /// </summary>
        public void Stop()
        {
            // Could that method be called asynchronously from either
            // timer event or user process?
            // Sometimes it is called from both threads.

            lock (_lock)
            {
                if (_enabled)
                {
                    // The return value of timeKillEvent is ignored. The timer counts as stopped
                    // either way.
                    timeKillEvent(_timerId);
                    _enabled = false;
                }
            }
        }

        /// <summary>
        /// Is the timer running?
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (_enabled);
            }
            set
            {
                if (value) Start();
                else Stop();
            }
        }

        private void OnTick()
        {
            // The local copy keeps a handler that unsubscribes on another thread between the check
            // and the call from causing a null call.
            EventHandler tick = Tick;
            if (tick != null)
                tick(this, EventArgs.Empty);
        }

        /// <summary>
        /// This is the callback, which is a rubberstamp for TimeProc.
        /// </summary>
        private void OnTimerPeriodicEvent(int id, int msg, int user, int param1, int param2)
        {
            // This runs on a system timer thread, not the UI thread. Tick handlers that touch
            // controls must marshal to the UI thread.
            OnTick();
        }

        /// <summary>
        /// Sets the desired interval, the time between the timer events.
		/// </summary>
		/// <param name="interval">The interval between calling the event handler.</param>
		/// <param name="resolution">The resolution of the interval.</param>
		public void SetIntervalAndResolution(int interval, int resolution)
        {
			// The interval must lie within the device range. When it is out of range, a running
			// timer is stopped before the throw.
			if (TimerCapabilities.intervalMin <= interval && interval <= TimerCapabilities.intervalMax)
			{
				_interval = interval;
			}
			else
			{
				Stop();
				throw new ArgumentOutOfRangeException("Interval", interval, "Timer interval not within capabilities.");
			}
			// _interval is already updated by now. A negative resolution therefore stops the timer
			// but keeps the new interval.
			if (resolution >= 0)
				_resolution = resolution;
			else
			{
				Stop();
				throw new ArgumentOutOfRangeException("Resolution", resolution, "Resolution out of range.");
			}

			// Restarting applies the new values to a running timer. The lock is reentrant, so Stop
			// and Start can take it again.
			if (Enabled)
			{
				lock (_lock)
				{
					Stop();
					Start();
				}
			}
        }

        /// <summary>
        /// Gets or sets the desired interval.
        /// </summary>
        public int Interval
        {
            get { return _interval; }
			// Both values are revalidated. For example, Interval = 5 with Resolution 100 checks 5
			// against the device range and 100 against 0.
			set { SetIntervalAndResolution(value, Resolution); }
        }

        /// <summary>
        /// Gets or sets the desired resolution.
        /// </summary>
        public int Resolution
        {
            get { return _resolution; }
			set { SetIntervalAndResolution(Interval, value); }
        }

        /// <summary>
        /// Gets timer capabilities.
        /// </summary>
		public static TimerCaps TimerCapabilities
		{
			get
			{
				// The capabilities are queried once per process and cached. The return code of
				// timeGetDevCaps is not checked.
				if (!_gotCaps)
				{
					// Gets system timer capabilities.
					timeGetDevCaps(ref _capabilities, Marshal.SizeOf(_capabilities));
					_gotCaps = true;
				}

				return _capabilities;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Both dispose paths only stop the timer. No other resources are held.
			Stop();
		}

		#endregion
	}

	/// <summary>
	/// Thrown by Start when timeSetEvent returns 0.
	/// </summary>
	public class TimerStartException : ApplicationException
	{
		public TimerStartException()
			: base()
		{
		}

		public TimerStartException(string message)
			: base(message)
		{
		}
	}
}
