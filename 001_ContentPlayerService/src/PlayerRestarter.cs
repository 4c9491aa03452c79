using System;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using static Logging;
using ContentManager.Util;

namespace ContentPlayerService
{
    /// <summary>
    /// This class restarts the player application
    /// at either a recurring interval,
    /// or at a recurring time of day
    /// as configured by the user.
    /// </summary>
    internal class PlayerRestarter : IDisposable
    {
        /// <summary>
        /// Create a new instance of a PlayerRestarter.
        /// </summary>
        public PlayerRestarter()
        {
            // Checks run on a one-second timer, which stays idle until Start is called.
            _timer = new CoarseTimer(TimeSpan.FromSeconds(1));
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// The amount of time between restarts.
        /// The player will only be restarted at the specified interval
        /// if the <see cref="RestartRecurrenceType"/> is
        /// <see cref="RecurringTimeType.ForDurationThenStop"/>.
        /// 
        /// Attempting to set this to an inappropriate value
        /// will throw an ArgumentException.
        /// </summary>
        public TimeSpan RestartInterval
        {
            get
            {
                lock (_lock)
                {
                    return _restartInterval;
                }
            }

            set
            {
                // The interval must be greater than zero and less than 24 hours. An out-of-range
                // value throws before the lock is taken, so the current settings stay unchanged.
                if (value <= TimeSpan.Zero || value >= TimeSpan.FromHours(24))
                    throw new ArgumentException("Invalid RestartInterval value: " + value);

                lock (_lock)
                {
                    _restartInterval = value;
                    // Setting the interval also switches the mode to interval-based restarts.
                    // Whichever of RestartInterval or RestartTimeOfDay was set last decides the
                    // mode.
                    _restartRecurrenceType = RecurringTimeType.ForDurationThenStop;
                }
            }
        }

        /// <summary>
        /// The time of day to restart the player.
        /// The player will only be restarted at a particular time each day
        /// if the <see cref="RestartRecurrenceType"/> is
        /// <see cref="RecurringTimeType.ForDaySchedule"/>.
        /// 
        /// Attempting to set this to an inappropriate value
        /// will throw an ArgumentException.
        /// </summary>
        public TimeSpan RestartTimeOfDay
        {
            get
            {
                lock (_lock)
                {
                    return _restartTimeOfDay;
                }
            }

            set
            {
                // Midnight (00:00) is accepted, but 24:00 is not. For example, 02:00 means a
                // restart at 2 a.m.
                if (value < TimeSpan.Zero || value >= TimeSpan.FromHours(24))
                    throw new ArgumentException("Invalid RestartTimeOfDay value: " + value);

                lock (_lock)
                {
                    _restartTimeOfDay = value;
                    // Setting the time of day also switches the mode to daily restarts, replacing
                    // any interval mode set earlier.
                    _restartRecurrenceType = RecurringTimeType.ForDaySchedule;
                }
            }
        }

        /// <summary>
        /// Type of recurrence for restarts.
        /// </summary>
        public RecurringTimeType RestartRecurrenceType
        {
            get
            {
                lock (_lock)
                {
                    // Until either setter runs, this returns the enum's default value.
                    return _restartRecurrenceType;
                }
            }
        }

        /// <summary>
        /// The last recorded time where
        /// the player application was started.
        /// 
        /// This is used to calculate when the
        /// player application should be restarted.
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

        /// <summary>
        /// Start the restarter object.
        /// This makes it begin monitoring.
        /// </summary>
        public void Start()
        {
            // After Dispose, Start returns without doing anything instead of throwing.
            if (IsDisposed || _timer.IsDisposed)
                return;

            _timer.Start();
        }

        /// <summary>
        /// Event handler for when the timer elapses.
        /// </summary>
        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            // A tick raised while Dispose is running can still arrive here. This check drops it so
            // no restart is signalled after disposal.
            if (IsDisposed)
                return;

            if (ShouldRestart(e))
            {
                // The start time is recorded before the event is raised, so interval mode measures
                // the next restart from this tick. For example, with a 12 h interval and a tick at
                // 08:00:00, the next restart is due at or after 20:00:00. Without this update,
                // every later tick would fire again.
                LastPlayerStartTime = e.SignalTime;
                OnRestart(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when it's time to restart the player.
        /// </summary>
        public event EventHandler Restart;

        /// <summary>
        /// Raise restart event.
        /// </summary>
        protected virtual void OnRestart(EventArgs e)
        {
            // With no subscribers, nothing restarts, but LastPlayerStartTime has already moved
            // forward.
            Restart?.Invoke(this, e);
        }

        /// <summary>
        /// Checks if the player should be restarted.
        /// This is checked periodically based on the timer.
        /// </summary>
        private bool ShouldRestart(CoarseTimerElapsedEventArgs e)
        {
            // The mode and its value are read under one lock, so a setter running at the same time
            // cannot pair the old mode with the new value.
            lock (_lock)
            {
                // Is the recurrence based on an interval
                // or on the time of day?
                if (_restartRecurrenceType == RecurringTimeType.ForDurationThenStop)
                    return e.SignalTime >= _lastPlayerStartTime + _restartInterval;
                else
                    return e.Happened(_restartTimeOfDay);
            }
        }

        #region IDisposable implementation

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~PlayerRestarter()
        {
            // The finalizer only marks the instance disposed. The timer may already have been
            // finalized, so it is not touched here.
            Dispose(false);
        }

        /// <summary>
        /// From IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the instance.
        /// </summary>
        /// <param name="disposing">
        /// True if the method is being called from <see cref="Dispose()"/>.
        /// False if the method is being called from the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The check-and-set under the lock makes a second Dispose call return early
                // instead of unsubscribing and disposing the timer twice.
                lock (_lock)
                {
                    if (IsDisposed)
                        return;
                    IsDisposed = true;
                }

                // The handler is unsubscribed before the timer is disposed, so no further ticks
                // reach this instance.
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }
            else
            {
                // No lock is taken on the finalizer path, and no managed objects are used.
                IsDisposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Synchronizes access to the fields
        /// that are used or can be changed by multiple threads.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The type of restart recurrence.
        /// Lock <see cref="_lock"/> before accessing this,
        /// because it is used or can be changed by multiple threads.
        /// </summary>
        private RecurringTimeType _restartRecurrenceType;

        /// <summary>
        /// The amount of time between restarts.
        /// The player will only be restarted at the specified interval
        /// if the <see cref="RestartRecurrenceType"/> is
        /// <see cref="RecurringTimeType.ForDurationThenStop"/>.
        /// Lock <see cref="_lock"/> before accessing this,
        /// because it is used or can be changed by multiple threads.
        /// </summary>
        private TimeSpan _restartInterval = TimeSpan.FromHours(12);

        /// <summary>
        /// The time of day to restart the player.
        /// The player will only be restarted at a particular time each day
        /// if the <see cref="RestartRecurrenceType"/> is
        /// <see cref="RecurringTimeType.ForDaySchedule"/>.
        /// Lock <see cref="_lock"/> before accessing this,
        /// because it is used or can be changed by multiple threads.
        /// </summary>
        private TimeSpan _restartTimeOfDay = TimeSpan.FromHours(2);

        /// <summary>
        /// The last time the player application was started.
        /// This is used to calculate when the
        /// player application should be restarted.
        /// Lock <see cref="_lock"/> before accessing this,
        /// because it is used or can be changed by multiple threads.
        /// </summary>
        private DateTime _lastPlayerStartTime = DateTime.Now;

        /// <summary>
        /// Timer for testing when to restart the player.
        /// </summary>
        private readonly CoarseTimer _timer;
    }
}
