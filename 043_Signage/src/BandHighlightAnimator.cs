using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts.PlayerViews;

namespace Signage 
{
    /// <summary>
    /// Highlights the <see cref="EventRowPanel"/>, one row at a time, at some specified interval.
    /// <para>The <see cref="Timer_Elapsed"/> method is the one that performs the highlighting 
    /// when the specified interval passes.</para>
    /// </summary>
    internal class BandHighlightAnimator : IDisposable 
    {
        /// <summary>
        /// Posts messages to the player for it to perform tasks on this player's thread.
        /// </summary>
        private readonly IPlayerSynchronizer _synchronizer;

        /// <summary>
        /// Provides default bands-highlight animation data. This data may be overriden per-highlight.
        /// </summary>
        private readonly EventListAnimation _animation;

        /// <summary>
        /// The total number of event <c>Bands</c> that can be highlighted.
        /// </summary>
        private readonly int _bandCount;

        /// <summary>
        /// Executes the <see cref="Timer_Elapsed"/> method after a specified interval has passed.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Set to indicate that the timer is inside the highlight timeout.
        /// </summary>
        private bool _isInTimeout;

        /// <summary>
        /// Executes the <see cref="TimerElapsedInvoked"/> method.
        /// </summary>
        private readonly Action _timerElapsedCallback;

        /// <summary>
        /// Identifies the highlighted <c>Band</c>'s index.
        /// </summary>
        private int _bandHighlightIndex = -1;

        private bool _isDisposed;

        /// <summary>
        /// bandCount is not validated; a value of 0 or less makes the first step finish
        /// immediately.
        /// </summary>
        public BandHighlightAnimator(IPlayerSynchronizer synchronizer, EventListAnimation animation, int bandCount) 
        {
            if (synchronizer == null) 
            {
                throw new ArgumentNullException("synchronizer");
            }

            if (animation == null) 
            {
                throw new ArgumentNullException("animation");
            }

            _synchronizer = synchronizer;
            _animation = animation;
            _bandCount = bandCount;

            _timerElapsedCallback = TimerElapsedInvoked;
        }

        public void Execute() 
        {
            // Starting at -1 makes the first highlighted band index 0, because each step
            // increments the index before using it.
            Execute(-1);
        }

        public void Execute(int initialBandIndex) 
        {
            _bandHighlightIndex = initialBandIndex;
            StartBandHighlightAnimation();
        }

        /// <summary>
        /// Resets highlighting to begin again at <paramref name="initialBandIndex"/> including timeout.
        /// </summary>
        /// <param name="initialBandIndex">Use -1 to highlight all bands. Use all other index ranges to highlight a specific band.</param>
        public void ResetAutoHighlight(int initialBandIndex) 
        {
            _bandHighlightIndex = initialBandIndex;

            // A positive timeout first waits that long, then starts stepping at the normal
            // interval. Zero or a negative timeout starts at once.
            if (_animation.HighlightBandsTimeout > 0) 
            {
                _isInTimeout = true;
                CreateBandHighlightTimer(_animation.HighlightBandsTimeout);
                _timer.Enabled = true;
            }
            else 
            {
                Execute(initialBandIndex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the work is marshalled to the player thread when
        /// InvokeRequired. The _timer check drops ticks that were already queued when the timer was
        /// disposed.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) 
        {
            if (_isDisposed || _timer == null) 
            { 
                return; 
            }

            if (_synchronizer.InvokeRequired) 
            {
                _synchronizer.BeginInvoke(_timerElapsedCallback);
            }
            else 
            {
                TimerElapsedInvoked();
            }
        }

        private void TimerElapsedInvoked() 
        {
            // Repeated here because BeginInvoke may run after the timer was disposed or the
            // animator was disposed.
            if (_isDisposed || _timer == null) 
            { 
                return; 
            }

            if (_isInTimeout) 
            {
                StartBandHighlightAnimation();
            }
            else 
            {
                HighlightEventRowPanelInvoked();
            }
        }

        private void StartBandHighlightAnimation() 
        {
            _isInTimeout = false;
            // The interval is switched before the first highlight. That highlight may dispose the
            // timer when bandCount is 0 or less, so the null check below is needed.
            CreateBandHighlightTimer(_animation.HighlightBandsInterval);
            HighlightEventRowPanelInvoked();

            if (_timer != null) 
            {
                _timer.Enabled = true;
            }
        }

        private void CreateBandHighlightTimer(int interval) 
        {
            // One timer is reused; later calls only change its Interval, which keeps it from
            // stacking handlers.
            if (_timer == null) 
            {
                _timer = new System.Timers.Timer();
                _timer.Elapsed += Timer_Elapsed;
            }

            _timer.Interval = interval;
        }

        private void HighlightEventRowPanelInvoked() 
        {
            if (_isDisposed) { return; }
            _bandHighlightIndex++;

            // Example: with bandCount 3 and a start of -1, bands 0, 1 and 2 are raised, then the
            // fourth tick resets the index to -1 and raises Finished.
            if (_bandHighlightIndex < _bandCount) 
            {
                FieldEventArgs<int> e = new FieldEventArgs<int>(_bandHighlightIndex);
                OnBandHighlighted(e);
            }
            else 
            {
                _bandHighlightIndex = -1;
                DisposeBandHighlightTimer(true);
                OnFinished(EventArgs.Empty);
            }
        }

        private void DisposeBandHighlightTimer(bool disposing) 
        {
            if (_timer != null) 
            {
                // The finalizer does not touch the event, since other managed objects may already
                // be finalized.
                if (disposing) 
                {
                    _timer.Elapsed -= Timer_Elapsed;
                }

                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Occurs when a new <c>Band</c> is highlighted.
        /// </summary>
        public event EventHandler<FieldEventArgs<int>> BandHighlighted;

        protected virtual void OnBandHighlighted(FieldEventArgs<int> e) 
        {
            BandHighlighted?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when this <see cref="BandHighlightAnimator"/> is finished highlighting the rows.
        /// </summary>
        public event EventHandler Finished;

        protected virtual void OnFinished(EventArgs e) 
        {
            Finished?.Invoke(this, e);
        }

        /// <summary>
        /// This finalizer releases the timer if Dispose was never called.
        /// </summary>
        ~BandHighlightAnimator() 
        {
            Dispose(false);
        }

        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) 
        {
            if (_isDisposed) 
            { 
                return; 
            }

            DisposeBandHighlightTimer(disposing);

            _isDisposed = true;
        }
    }
}
