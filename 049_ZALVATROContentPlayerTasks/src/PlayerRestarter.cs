using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using System;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Handles restarting the player periodically.
    /// </summary>
    internal class PlayerRestarter : IDisposable
    {
        /// <summary>
        /// For timing the restart.
        /// </summary>
        private readonly CoarseTimer _timer;

        /// <summary>
        /// Restart recurring time type. Controlled by the RestartInterval and RestartTimeOfDay setters.
        /// </summary>
        private RecurringTimeType _restartRecurrenceType;

        /// <summary>
        /// Simple lock object for concurrency.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Periodic restart interval. Only valid if _restartRecurrenceType is Interval.
        /// </summary>
        private TimeSpan _restartInterval = TimeSpan.FromHours(12.0); // should be set later

        /// <summary>
        /// Periodic restart time of day. Only valid if _restartRecurrenceType is TimeOfDay.
        /// </summary>
        private TimeSpan _restartTimeOfDay = TimeSpan.FromHours(2.0);   // default 2am - should be set later

        /// <summary>
        /// Tracks last player start time. Initialized to this time at construction.
        /// </summary>
        private DateTime _lastPlayerStartTime = DateTime.Now;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PlayerRestarter()
        {
            // The timer ticks every second, which bounds how late a restart can fire after its due
            // time.
            _timer = new CoarseTimer(TimeSpan.FromSeconds(1.0));
            _timer.Elapsed += Timer_Elapsed;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The periodic restart interval (an alternative to daily restart). Set this if the timer should be based on interval.
        /// </summary>
        public TimeSpan RestartInterval
        {
            get
            {
                // I don't think the synchronization is necessary, but whatever:
                lock (_lock)
                {
                    return _restartInterval;
                }
            }
            set
            {
                // A zero interval is rejected, since the player would then restart on every
                // tick. Intervals of 24 hours or more are rejected.
                if (value <= TimeSpan.Zero || value >= TimeSpan.FromHours(24.0))
                {
                    throw new ArgumentException("Invalid RestartInterval value: " + value);
                }
                lock (_lock)
                {
                    _restartInterval = value;
                    // Whichever setter ran last picks the mode. Setting the interval switches away
                    // from time-of-day, and the reverse is also true.
                    _restartRecurrenceType = RecurringTimeType.Interval;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The daily periodic restart time. Set this if the timer should be based on restart timer, otherwise it will be based on interval.
        /// </summary>
        public TimeSpan RestartTimeOfDay
        {
            get
            {
                // I don't think the synchronization is necessary, but whatever:
                lock (_lock)
                {
                    return _restartTimeOfDay;
                }
            }
            set
            {
                if (value < TimeSpan.Zero || value >= TimeSpan.FromHours(24.0))
                {
                    throw new ArgumentException("Invalid RestartTimeOfDay value: " + value);
                }
                lock (_lock)
                {
                    _restartTimeOfDay = value;
                    // The default mode before any setter runs is the enum's default value, which
                    // sends ShouldRestart down the time-of-day branch using the 2:00 default.
                    _restartRecurrenceType = RecurringTimeType.TimeOfDay;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the restart recurrence type.
        /// </summary>
        public RecurringTimeType RestartRecurrenceType
        {
            get
            {
                lock (_lock)
                {
                    return _restartRecurrenceType;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the last time where this player program started.
        /// </summary>
        public DateTime LastPlayerStartTime
        {
            get
            {
                lock (_lock)
                {
                    return _lastPlayerStartTime;
                }
            }
            set
            {
                lock (_lock)
                {
                    _lastPlayerStartTime = value;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Starts the timer. Call after subscribing to the <see cref="Restart"/> event.
        /// </summary>
        public void Start()
        {
            // Calling Start after Dispose does nothing rather than throwing.
            if (!IsDisposed && !_timer.IsDisposed)
            {
                _timer.Start();
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Called by coarse timer when it elapses. This triggers the "restart" event if necessary.
        /// </summary>
        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            if (IsDisposed)
                return;

            // check if it's time to restart:
            if (ShouldRestart(e))
            {
                // The start time is reset before the event is raised, so an interval restart will
                // not fire again on the next tick while handlers run.
                LastPlayerStartTime = e.SignalTime;
                OnRestart(EventArgs.Empty);
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Whether it's time to do a periodic restart.
        /// </summary>
        private bool ShouldRestart(CoarseTimerElapsedEventArgs e)
        {
            lock (_lock)
            {
                if (_restartRecurrenceType == RecurringTimeType.Interval)
                {
                    // This is measured from the last start. For example, a start at 08:00 with a
                    // 6h interval fires on the first tick at or after 14:00.
                    return e.SignalTime >= _lastPlayerStartTime + _restartInterval;
                }
                else
                {
                    return e.Happened(_restartTimeOfDay);
                }
            }
        }
        
        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Fires when the player should be restarted.
        /// </summary>
        public event EventHandler Restart;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Raises the <see cref="Restart"/> event.
        /// </summary>
        protected virtual void OnRestart(EventArgs e)
        {
            Restart?.Invoke(this, e);
        }

        //--------------------------------------------------------------------------------------------------------
        // IDisposable impl ...
        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Whether <see cref="Dispose()"/> was called.
        /// </summary>
        public bool IsDisposed { get; private set; }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Finalizer, called when the heap manager is done with this object.
        /// </summary>
        ~PlayerRestarter()
        {
            Dispose(false);
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Disposes of resources owned by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true /* = explicit dispose */);
            GC.SuppressFinalize(this); // suppress finalization since user called Dispose
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        /// <param name="disposing">true if the call was due to an explicit call from user code (and thus managed 
        /// resources can be disposed), or false due to the CLR calling the finalizer (in which case managed
        /// resources cannot be disposed).</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag is checked and set under the lock, so concurrent Dispose calls
                // unsubscribe and dispose the timer only once.
                lock (_lock)
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    IsDisposed = true;
                }
                // Unsubscribing before disposing stops a tick that arrives late from raising
                // Restart after disposal.
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }
            else
            {
                // in finalizer. Can't dispose of other objects.
                IsDisposed = true;
            }
        }

        //--------------------------------------------------------------------------------------------------------
    }
}
