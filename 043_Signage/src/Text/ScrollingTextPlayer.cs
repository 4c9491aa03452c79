/*
 * Adds ticker settings to a text player: a scroll speed that is clamped and kept in step with the
 * global ticker speed in ControlMetrics, and a performance value. The player subscribes to
 * ControlMetrics.Instance.TickerSpeedChanged when it starts and unsubscribes when it stops or is
 * disposed, so a stopped player no longer follows global speed changes. When the duration elapses
 * inexactly, it keeps running and records a stop request that can be read through StopRequested.
 */
#nullable enable
namespace Signage.Text
{

    using ZalvaTro.Download;
    using ContentManager.DataModel;
    using Signage.Contents;
    using System;

    /// <summary>
    /// A text content player wrapper, supporting tickers.
    /// </summary>
    public class ScrollingTextPlayer : TextPlayer, ITextTicker
    {

        public const string PerformancePropertyName = "Performance";

        public const string SpeedPropertyName = "Speed";

        /// <summary>
        /// Stored as given by the Performance setter, with no range check and no property change
        /// notification.
        /// </summary>
        protected int _performance = 90;

        /// <summary>
        /// Seeded from the global ticker speed at construction, without the 50 to 1000 clamp that
        /// the Speed setter applies.
        /// </summary>
        protected int _speed = ControlMetrics.Instance.TickerSpeed;

        public ScrollingTextPlayer(TextContent content, InitialState state) :
            base(content, state)
        {
        }

        protected override void OnStarting(StartingEventArgs e)
        {
            ControlMetrics.Instance.TickerSpeedChanged += ControlMetrics_TickerSpeedChanged;

            base.OnStarting(e);
        }

        protected override void OnStopped(StopEventArgs e)
        {
            UnhookEvents();

            base.OnStopped(e);
        }

        private void UnhookEvents()
        {
            ControlMetrics.Instance.TickerSpeedChanged -= ControlMetrics_TickerSpeedChanged;
        }

        /// <summary>
        /// An exact elapse stops playback now. Otherwise the stop is deferred: the flag exposed as
        /// StopRequested is set and the player keeps running.
        /// </summary>
        protected override void HandleDurationElapsed(bool isExact, out bool wantStop)
        {
            if (isExact)
            {
                wantStop = true;
            }
            else
            {
                _stopRequested = true;
                wantStop = false;
            }
        }

        public bool StopRequested
        {
            get { return _stopRequested; }
        }

        #region ITextTicker Members

        public int Performance
        {
            get { return _performance; }
            set
            {
                _performance = value;
            }
        }

        public int Speed
        {
            get { return _speed; }
            set
            {
                // Clamps to the range 50 to 1000: 30 becomes 50, 1500 becomes 1000 and 400 is
                // kept. A change notification is raised on every set, even when the value is
                // unchanged.
                if (value < 50)
                {
                    value = 50;
                }
                else if (1000 < value)
                {
                    value = 1000;
                }
                _speed = value;
                InvokePropertyChanged(SpeedPropertyName);
            }
        }

        private void ControlMetrics_TickerSpeedChanged(object sender, EventArgs e)
        {
            // Goes through the setter, so global changes are clamped and notified like any other
            // assignment.
            Speed = ControlMetrics.Instance.TickerSpeed;
        }

        #endregion ITextTicker Members

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            // Only on explicit disposal, because the handler on the ControlMetrics singleton would
            // otherwise keep a reference to this player.
            if (disposing)
            {
                UnhookEvents();
            }

            base.Dispose(disposing);
        }
    }
}
