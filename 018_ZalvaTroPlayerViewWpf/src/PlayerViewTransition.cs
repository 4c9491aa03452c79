/*
 * Animates a value from 0 to 1 or from 1 to 0 over a wall-clock duration, driven by WPF's
 * per-frame rendering event. Start validates its input, records the start time and endpoints,
 * raises an immediate Progress with the starting value, and subscribes to
 * CompositionTarget.Rendering. Each frame interpolates by elapsed time and raises Progress. When
 * the duration has passed, the handler unsubscribes, reports the ending value, and then raises
 * Complete. An instance runs one transition at a time and can be started again once complete.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf
{
	internal class PlayerViewTransition
	{
        public PlayerViewTransition()
        {
        }

        public bool IsRunning { get; private set; }
        public TimeSpan Duration { get; private set; }
        /// <summary>
        /// Holds caller data; nothing in this class reads it.
        /// </summary>
        public object? State { get; set; }

        public event EventHandler<ContentManager.Util.FieldEventArgs<double>>? Progress;
        protected virtual void OnProgress(ContentManager.Util.FieldEventArgs<double> e)
        {
            Progress?.Invoke(this, e);
        }

        public event EventHandler? Complete;

        protected virtual void OnComplete(EventArgs e)
        {
            Complete?.Invoke(this, e);
        }

        /// <summary>
        /// Compared against DateTime.UtcNow, so callers must pass a UTC time.
        /// </summary>
        private DateTime _startTimeUtc;
        private double _startingValue;
        private double _endingValue;

        public void StartIn(DateTime startTimeUtc, TimeSpan duration)
        {
            Start(startTimeUtc, duration, 0.0, 1.0);
        }

        public void StartOut(DateTime startTimeUtc, TimeSpan duration)
        {
            Start(startTimeUtc, duration, 1.0, 0.0);
        }

        private void Start(DateTime startTimeUtc, TimeSpan duration, double startingValue, double endingValue)
        {
            if (IsRunning)
            {
                // IsRunning is cleared only when a run finishes, so an instance can start again
                // after Complete.
                throw new InvalidOperationException("PlayerViewTransition is already running.");
            }
            if (duration < TimeSpan.Zero)
            {
                throw new ArgumentException("Duration must be non-negative.", nameof(duration));
            }

            _startTimeUtc = startTimeUtc;
            Duration = duration;
            _startingValue = Clamp(startingValue);
            _endingValue = Clamp(endingValue);

            IsRunning = true;
            // Raised synchronously, before the first frame, so listeners see the starting value at
            // once.
            OnProgress(ContentManager.Util.FieldEventArgs.Create(_startingValue));

            // The static Rendering event fires once per frame on the UI thread. The subscription
            // keeps this instance alive until the final frame removes it.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private static double Clamp(double value)
        {
            return Math.Min(1.0, Math.Max(value, 0.0));
        }

        private void CompositionTarget_Rendering(object? sender, EventArgs e)
        {
            double progress;
            TimeSpan elapsed = DateTime.UtcNow - _startTimeUtc;

            // The zero-duration check prevents a division by zero and finishes the transition on
            // the first frame.
            if (elapsed >= Duration || Base.DoubleUtil.IsZero(Duration.TotalMilliseconds))
            {
                progress = 1.0;
                IsRunning = false;
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
            else
            {
                // Example: 100 ms elapsed of a 400 ms duration gives 0.25.
                progress = elapsed.TotalMilliseconds / Duration.TotalMilliseconds;
            }

            // For StartOut, 0.25 progress gives 1 + 0.25 × (0 − 1) = 0.75.
            var progressValue = _startingValue + (progress * (_endingValue - _startingValue));
            OnProgress(ContentManager.Util.FieldEventArgs.Create(progressValue));

            // Complete follows the final Progress and the unsubscription, so a Complete handler
            // may start a new transition.
            if (!IsRunning)
            {
                OnComplete(EventArgs.Empty);
            }
        }
    }
}
