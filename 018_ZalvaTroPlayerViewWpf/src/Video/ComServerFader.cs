using System;
using System.Windows;
using System.Windows.Media;
using static Logging;


namespace ZalvaTro.PlayerViewWpf.Video
{

    /// <summary>
    /// The ComServerFader class handles fading a layer being rendered.
    /// This class is intended to be used with the ComServerRenderer class.
    /// </summary>
    internal class ComServerFader
    {

        /// <summary>
        /// New faders start in Loading, so UpdateState keeps a configured fade-in brush fully
        /// opaque until TransitionToPlaying is called.
        /// </summary>
        public ComServerFader(ComServerRenderer renderer)
        {
            _renderer = renderer;

            CurrentState = ComServerFadeState.Loading;
        }

        public ComServerFadeState CurrentState { get; private set; }
        public DateTime WhenFadeStateChangedUtc { get; private set; }
        public bool HasFadeIn { get; private set; }
        public TimeSpan FadeInDuration { get; private set; }
        public bool HasFadeOut { get; private set; }
        public TimeSpan FadeOutDuration { get; private set; }
        public bool IsUsingBrush { get; private set; }
        public Color FadeColor { get { return _fadeColor; } }

        private SolidColorBrush _fadeBrush;
        private Color _fadeColor = Colors.White;
        /// <summary>
        /// A negative value means the duration has not been fetched yet. MediaDuration keeps
        /// querying the renderer until it gets a positive value and caches it from then on.
        /// </summary>
        private TimeSpan _mediaDuration = TimeSpan.FromSeconds(-1);

        /// <summary>
        /// These flags make each event fire at most once per fader. They are never reset, so a loop
        /// back to position 0 does not raise FadeInComplete or FadeOutStarted again.
        /// </summary>
        private bool _hasRaisedFadeInComplete;
        private bool _hasRaisedFadeOutStarted;

        private readonly ComServerRenderer _renderer;

        /// <summary>
        /// Specify what kind of fading to do when loading and ending media.
        /// </summary>
        public void SetFadeIn(TimeSpan duration)
        {
            HasFadeIn = true;
            FadeInDuration = duration;
        }

        public void SetFadeOut(TimeSpan duration)
        {
            HasFadeOut = true;
            FadeOutDuration = duration;
        }

        /// <summary>
        /// Update the internal state of the ComServerFader instance to reflect the current MediaPlayback state.
        /// </summary>
        /// <remarks>
        /// ComServerFader instances keep a cached version of the _mediaDuration value we get from the MovieComServer.GetDuration method.
        /// For remote video (e.g. streams), we are not guaranteed to get a valid value from MovieComserver.GetDuration()
        /// immediately at the time you call it - it might take a while for the plugin to retrieve that value (and for ComServerRenderer to get it).
        /// When that happens, we might incorrectly set the media duration to 0.  
        /// Setting media duration to 0 can cause problems when doing a fade function (e.g. during streams, videos, etc.).
        /// </remarks>
        public void UpdateState(out bool didFadeInComplete, out bool didFadeOutStart)
        {
            // Out parameters must be assigned on every path, including the Loading and Ended
            // states, which report no transitions.
            didFadeInComplete = didFadeOutStart = false;

            var currentState = CurrentState;

            switch (currentState)
            {
                case ComServerFadeState.Loading:
                    // Fade into the first frame
                    if (HasFadeIn && IsUsingBrush)
                    {
                        // Full opacity hides the video behind the fade color until the first frame
                        // has loaded.
                        SetFadeBrushOpacity(1);
                    }
                    break;
                case ComServerFadeState.Ended:
                    // Fade out the last frame
                    if (HasFadeOut && IsUsingBrush)
                    {
                        // After the movie ends, the fade color stays fully opaque over the last
                        // frame.
                        SetFadeBrushOpacity(1);
                    }
                    break;
                default:
                    UpdateStateDuringPlayback(out didFadeInComplete, out didFadeOutStart);
                    break;
            }
        }

        private void UpdateStateDuringPlayback(out bool didFadeInComplete, out bool didFadeOutStart)
        {
            didFadeInComplete = didFadeOutStart = false;
            // Nothing to do when no fading is configured
            if (!HasFadeIn && !HasFadeOut)
                return;

            TimeSpan mediaPosition = MediaPosition;
            // A negative position is the sentinel MediaPosition returns when the query fails. That
            // tick is then skipped without touching the brush.
            Func<bool> mediaPositionInvalid = () => mediaPosition < TimeSpan.Zero;
            if (mediaPositionInvalid())
                return;

            // A progress of 0 leaves the brush transparent, so the video shows normally between
            // the fade-in and the fade-out.
            double fadeProgress = 0;

            // Determine if media is fading in
            if (HasFadeIn)
            {
                // Determine if media is fading in
                if (mediaPosition < FadeInDuration)
                {
                    // Opacity falls linearly from 1 to 0. For example, with FadeInDuration of 2000
                    // ms and a position of 500 ms, progress is 1 - 500/2000 = 0.75.
                    fadeProgress = 1.0 - mediaPosition.TotalMilliseconds / FadeInDuration.TotalMilliseconds;
                }
                // Otherwise fade in has completed
                else if (!_hasRaisedFadeInComplete)
                {
                    _hasRaisedFadeInComplete = true;
                    didFadeInComplete = true;
                }
            }

            // Determine if media is fading out
            if (HasFadeOut)
            {
                // Check for an invalid media duration

                TimeSpan mediaDuration = MediaDuration;
                // While the duration is still unknown this returns early, so the brush is not
                // updated on this tick even if a fade-in is in progress.
                if (mediaDuration < TimeSpan.Zero)
                    return;

                // For example, a 60000 ms movie with a 3000 ms fade-out starts fading at 57000 ms.
                // At 58500 ms the progress is 1500/3000 = 0.5.
                TimeSpan fadeOutStartTime = mediaDuration - FadeOutDuration;

                TimeSpan timeIntoFadeOut = mediaPosition - fadeOutStartTime;
                if (timeIntoFadeOut >= TimeSpan.Zero)
                {
                    // When the fade-in and fade-out windows overlap, the fade-out value replaces
                    // the fade-in value. Values above 1 are clamped in SetFadeBrushOpacity.
                    fadeProgress = timeIntoFadeOut.TotalMilliseconds / FadeOutDuration.TotalMilliseconds;

                    if (!_hasRaisedFadeOutStarted)
                    {
                        _hasRaisedFadeOutStarted = true;
                        didFadeOutStart = true;
                    }
                }
            }

            if (IsUsingBrush)
                SetFadeBrushOpacity(fadeProgress);
        }

        private void SetFadeBrushOpacity(double value)
        {
            // Progress can go past 1 after the computed end or below 0, so it is clamped to the
            // 0..1 opacity range.
            if (value < 0)
                value = 0;
            else if (value > 1)
                value = 1;

            // The brush is created lazily on first use. Render draws nothing until then, so the
            // owner must be invalidated once for the brush to appear.
            if (_fadeBrush == null)
            {

                _fadeBrush = new SolidColorBrush(_fadeColor) { Opacity = value };
                
                _renderer.InvalidateVisual();
            }
            else
            {
                _fadeBrush.Opacity = value;
            }
        }

        public void TransitionToPlaying()
        {
            CurrentState = ComServerFadeState.Playing;
        }

        public void TransitionToEnded()
        {
            CurrentState = ComServerFadeState.Ended;
        }

        private TimeSpan MediaDuration
        {
            get
            {
                // Failed lookups are retried on every call while the value is negative, and each
                // failure is logged.
                if (_mediaDuration < TimeSpan.Zero)
                {
                    uint durationMillis;
                    if (_renderer.TryGetMediaDuration(out durationMillis))
                    {
                        if (durationMillis > 0)
                            _mediaDuration = TimeSpan.FromMilliseconds(durationMillis);
                    }
                    else
                    {
                        Logging.Logger.Error("ComServerFader: failed to get MediaDuration.");
                    }
                }

                return _mediaDuration;
            }
        }

        private TimeSpan MediaPosition
        {
            get
            {
                uint positionMillis;
                if (_renderer.TryGetPosition(out positionMillis))
                {
                    return TimeSpan.FromMilliseconds(positionMillis);
                }

                Logging.Logger.Error("ComServerFader: failed to get MediaPosition.");
                // A negative value signals failure to UpdateStateDuringPlayback.
                return TimeSpan.FromSeconds(-1);
            }
        }

        public void Render(DrawingContext dc)
        {
            if (_fadeBrush != null)
            {
                dc.DrawRectangle(
                _fadeBrush,
                null,
                new Rect(_renderer.Owner.RenderSize)
                );
            }
        }

        internal void UseBrush(Color fadeColor)
        {
            IsUsingBrush = true;

            _fadeColor = fadeColor;
            // An existing brush gets the new color, so changing the color mid-playback takes
            // effect.
            if (_fadeBrush != null) 
                _fadeBrush.Color = _fadeColor;
        }


    }
}
