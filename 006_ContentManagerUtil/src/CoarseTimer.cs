using System;
using System.Timers;

namespace ContentManager.Util
{
    /// <summary>
    /// Adapter around the <see cref="System.Timers.Timer"/> class. It wraps the
    /// <see cref="System.Timers.Timer.Elapsed"/> events with the timer object and
    /// the signal times of the current and the previous tick.
    /// </summary>
    /// <example>
    /// using(var ct = new CoarseTimer(TimeSpan.FromSeconds(5)))
    /// {
    ///   ct.Elapsed += (sender, args) => { Console.WriteLine("Tick happened {0}.", args.SignalTime); };
    ///   ct.Start();
    /// }
    /// </example>
    public class CoarseTimer : IDisposable
    {
        #region Member Fields

        private readonly System.Timers.Timer _timer;
        private bool _hasPreviousSignalTime;
        private DateTime _previousSignalTime = DateTime.MinValue;
        private readonly object _lock = new object();

        #endregion


        #region Constructors

        /// <summary>
        /// Prepares a timer that will raise an <see cref="Elapsed"/> event
        /// at the nominated interval.
        /// </summary>
        /// <param name="interval">duration between ticks.</param>
        /// <remarks>get in the habit of placing <see cref="CoarseTimer"/>'s inside
        /// using statements so that after the timer is disposed normal garbage
        /// collection will occur.</remarks>
        public CoarseTimer(TimeSpan interval)
        {
            // System.Timers.Timer rejects intervals above int.MaxValue milliseconds, so longer
            // spans are clamped. For example, 30 days (2,592,000,000 ms) becomes about 24.8 days.
            // A zero or negative interval still makes the constructor throw. AutoReset keeps the
            // timer ticking until it is disposed. Nothing ticks until Start is called.
            _timer = new System.Timers.Timer(Math.Min(interval.TotalMilliseconds, int.MaxValue))
            {
                AutoReset = true
            };
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// destructor.
        /// </summary>
        ~CoarseTimer()
        {
            // The finalizer must not touch _timer, which may already have been finalized.
            Dispose(false);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Starts or continues the timer.
        /// </summary>
        public void Start()
        {
            // Calling Start again on a running timer has no further effect. After Dispose it
            // throws ObjectDisposedException.
            _timer.Start();
        }

        #endregion


        #region Events

        /// <summary>
        /// Raised at every tick of the underlying <see cref="System.Timers.Timer"/>,
        /// on the thread that timer uses for its callbacks. The event args carry the
        /// signal time of this tick and, after the first tick, the signal time of
        /// the previous one.
        /// </summary>
        public event EventHandler<CoarseTimerElapsedEventArgs> Elapsed;

        #endregion


        #region Protected Methods

        /// <summary>
        /// Raises the <see cref="Elapsed"/> event.
        /// </summary>
        /// <param name="e">Information as to when this event occurred.</param>
        protected virtual void OnElapsed(CoarseTimerElapsedEventArgs e)
        {
            Elapsed?.Invoke(this, e);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Handler for timer's Elapsed event.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick already queued on the thread pool can still arrive after Dispose. It is
            // dropped here.
            if (IsDisposed)
            {
                return;
            }
            CoarseTimerElapsedEventArgs coarseArgs;
            lock (_lock)
            {
                // Create the CoarseTimerElapsedEventArgs using parameterful ctor, if we can:
                coarseArgs = _hasPreviousSignalTime
                    ? new CoarseTimerElapsedEventArgs(e.SignalTime, _previousSignalTime)
                    : new CoarseTimerElapsedEventArgs(e.SignalTime);

                // Recorded under the lock before the handlers run, so args built for each tick
                // carry the tick before it. The first tick gets args with no previous time.
                _previousSignalTime = e.SignalTime;
                _hasPreviousSignalTime = true;
            }

            OnElapsed(coarseArgs);
        }

        #endregion


        #region Public Members - Dispose methods

        /// <summary>
        /// Diagnostic: if true, this instance has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Stops and disposes the timer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once disposed explicitly, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops and disposes the timer.
        /// </summary>
        /// <param name="disposing">true when called from <see cref="Dispose()"/>,
        /// false when called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The lock lets only the first of several concurrent Dispose calls release the
                // timer. Later calls return here.
                lock (_lock)
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    IsDisposed = true;
                }

                // Disabling and unhooking before Dispose keeps further ticks from reaching
                // Timer_Elapsed.
                _timer.Enabled = false;
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }
            else
            {
                // disposing == false equates to the finalizer running.
                // so we own no timer resources, as they should already be dispose/collected
                IsDisposed = true;
            }
        }

        #endregion
    }
}
