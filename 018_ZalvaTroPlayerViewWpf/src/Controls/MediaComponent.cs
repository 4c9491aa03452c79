/*
 * Base class for displayed media elements. It maps an ImageScaleMode to WPF alignment and to the
 * Stretch and StretchDirection values that subclasses use to size their content, keeps play-count
 * and frame-rate settings for subclasses to read, and picks the concrete component that plays a
 * path. Initialize must be called after Owner is set and runs OnInitialize once; OnRender wraps
 * the subclass's HandleRender between opacity begin and end calls when Owner is set. Started,
 * Ended and Failed are raised through protected helpers, and RaiseFailed moves to the dispatcher
 * thread when needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalvaTro.Download.Cache;
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.Image;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    /// <summary>
    /// Abstract base class for components that implements common behavior and serves to clarify
    /// the expected behavior, and general intent of components that display "media", where "media"
    /// is defined to include images, videos, web pages, html, etc.
    /// </summary>
    internal abstract class MediaComponent : ElementComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaComponent" /> class.
        /// </summary>
        public MediaComponent()
        {
            // The field initializer does not run the ScaleMode setter, so the default Shrink
            // alignment (centred on both axes) is applied here.
            ApplyScaleModeToAlignment();
        }

        #region ScaleMode

        private ImageScaleMode _scaleMode = ImageScaleMode.Shrink;

        /// <summary>
        /// Gets or sets the <see cref="ImageScaleMode" />.
        /// </summary>
        public ImageScaleMode ScaleMode
        {
            get { return _scaleMode; }
            // There is no equality check: setting the same mode again reapplies alignment and
            // invalidates measure.
            set
            {
                _scaleMode = value;
                HandleScaleModeChanged();
            }
        }

        protected virtual void HandleScaleModeChanged()
        {
            ApplyScaleModeToAlignment();
            InvalidateMeasure();
        }

        private void ApplyScaleModeToAlignment()
        {
            // Example: NativeRight gives Right horizontally and Center vertically; Shrink, Fill,
            // Crop and any other unlisted mode fall through to Center on both axes.
            if (ScaleMode == ImageScaleMode.Native)
            {
                HorizontalAlignment = HorizontalAlignment.Left;
                VerticalAlignment = VerticalAlignment.Top;
            }
            else if (ScaleMode == ImageScaleMode.NativeHCenter)
            {
                HorizontalAlignment = HorizontalAlignment.Left;
                VerticalAlignment = VerticalAlignment.Center;
            }
            else if (ScaleMode == ImageScaleMode.NativeRight)
            {
                HorizontalAlignment = HorizontalAlignment.Right;
                VerticalAlignment = VerticalAlignment.Center;
            }
            else if (ScaleMode == ImageScaleMode.NativeVCenter)
            {
                HorizontalAlignment = HorizontalAlignment.Center;
                VerticalAlignment = VerticalAlignment.Top;
            }
            else if (ScaleMode == ImageScaleMode.NativeBottom)
            {
                HorizontalAlignment = HorizontalAlignment.Center;
                VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                HorizontalAlignment = HorizontalAlignment.Center;
                VerticalAlignment = VerticalAlignment.Center;
            }
        }

        #endregion ScaleMode

        #region MaxPlayCount

        /// <summary>
        /// Zero by default; ImageSequenceFrameHandler treats zero or less as no limit.
        /// </summary>
        private int _maxPlayCount;

        public virtual int MaxPlayCount
        {
            get { return _maxPlayCount; }
            set
            {
                _maxPlayCount = value;
            }
        }

        #endregion MaxPlayCount

        #region Image Sequence

        #region FrameRate

        /// <summary>
        /// ImageSequenceComponent reads this on every render tick, so a change takes effect on the
        /// next tick without a restart.
        /// </summary>
        private ImageSequenceFrameRate _frameRate = ImageSequenceFrameRate.Fps30;

        /// <summary>
        /// Gets or sets the <see cref="ImageSequenceFrameRate" />.
        /// <para>
        /// This property only applies to Image Sequences.
        /// </para>
        /// </summary>
        public ImageSequenceFrameRate FrameRate
        {
            get { return _frameRate; }
            set
            {
                _frameRate = value;
            }
        }

        #endregion FrameRate

        #region StretchDirection and Stretch

        protected StretchDirection StretchDirection => StretchDirectionFromScaleMode(ScaleMode);

        /// <summary>
        /// Only Shrink limits scaling to DownOnly, so content smaller than its slot keeps its size;
        /// every other mode may scale up or down.
        /// </summary>
        internal static StretchDirection StretchDirectionFromScaleMode(ImageScaleMode scaleMode)
        {
            switch (scaleMode)
            {
                case ImageScaleMode.Shrink:
                    return StretchDirection.DownOnly;
                default:
                    return StretchDirection.Both;
            }
        }

        protected Stretch Stretch => StretchFromScaleMode(ScaleMode);

        /// <summary>
        /// Native gives None, Fill gives Fill (aspect ratio may change), Crop gives UniformToFill,
        /// and Shrink or any other mode gives Uniform; combined with DownOnly above, Shrink means
        /// uniform scaling that never enlarges.
        /// </summary>
        internal static Stretch StretchFromScaleMode(ImageScaleMode scaleMode)
        {
            switch (scaleMode)
            {
                case ImageScaleMode.Native:
                    return Stretch.None;
                case ImageScaleMode.Fill:
                    return Stretch.Fill;
                case ImageScaleMode.Crop:
                    return Stretch.UniformToFill;
                default:
                    return Stretch.Uniform;
            }
        }

        #endregion StretchDirection and Stretch

        /// <summary>
        /// Creates a <see cref="MediaComponent" /> for either a video or image sequence, depending on the <see cref="ImageSequenceStrategy" />.
        /// </summary>
        public static MediaComponent CreateVideoOrImageSequence(
            FrameworkElement owner,
            string path,
            VideoPlayerType preferredPlayerType)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            // The image sequence and APNG checks come before the video choice, so a path matching
            // either never becomes a video. These two components do not receive owner here, so
            // Owner must be set on them before Initialize. Any other path is played as video,
            // through a shared-texture player only when that type is requested, and new Uri throws
            // for a path it cannot parse.
            if (ImageSequenceStrategy.IsFileImageSequence(path))
            {
                return new ImageSequenceComponent(path);
            }

            if (ImageSequenceStrategy.IsFileApng(path))
            {
                return new ApngSequenceComponent(path);
            }

            if (preferredPlayerType == VideoPlayerType.SharedTexture)
            {
                return new SharedTextureVideoComponent(owner, path);
            }

            return new AVElementVideoComponent(owner, new Uri(path));
        }

        #endregion Image Sequence
        #region Abstract Members

        public abstract bool IsLoading { get; }
        public abstract MediaComponentState CurrentState { get; }

        public abstract void Play();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void TogglePlay();
        public abstract void SeekTo(TimeSpan position);
        public abstract void SeekBy(TimeSpan position);

        #endregion Abstract Members
        #region Initialize

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            // IsInitialized is set before OnInitialize runs, so a second call returns at once even
            // if OnInitialize threw; a null Owner throws before anything is marked.
            if (IsInitialized) return;

            if (Owner == null)
                throw new InvalidOperationException("MediaComponent: Owner must be set before initializing.");

            IsInitialized = true;

            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        #endregion Initialize

        /// <summary>
        /// Opacity is handled within OnRender, so a change only needs a redraw, not a new layout.
        /// </summary>
        protected override void HandleOpacityChanged()
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Nothing is drawn while Owner is null. HandleRender's result is ignored here, and
            // EndApplyOpacity runs only if HandleRender returns without throwing.
            if (Owner != null)
            {

                BeginApplyOpacity(dc);

                HandleRender(dc);

                EndApplyOpacity(dc);
            }
        }

        /// <summary>
        /// Returns whether anything was drawn; only subclasses use the value.
        /// </summary>
        protected abstract bool HandleRender(DrawingContext dc);

        #region Event Raising

        #region Started

        /// <summary>
        /// Occurs when this <see cref="MediaComponent" /> starts playing.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Raises the <see cref="Started" /> event.
        /// </summary>
        protected virtual void OnStarted(EventArgs e)
        {
            Started?.Invoke(this, e);
        }

        #endregion Started

        #region Ended

        /// <summary>
        /// Occurs when this <see cref="MediaComponent" /> finishes playing.
        /// </summary>
        public event EventHandler Ended;

        /// <summary>
        /// Raises the <see cref="Ended" /> event.
        /// </summary>
        protected virtual void OnEnded(EventArgs e)
        {
            // Invoked on the calling thread; ImageSequenceComponent queues this through the
            // dispatcher via RaiseEnded.
            Ended?.Invoke(this, e);
        }

        #endregion Ended

        #region Failed

        protected void RaiseFailed(Exception ex)
        {
            // Can be called from background threads: away from the dispatcher thread the event is
            // queued, and on it the event fires at once. A disposed component, or one without a
            // Dispatcher, raises nothing.
            if (IsDisposed) return;

            var d = Dispatcher;
            if (d == null) return;

            if (!d.CheckAccess())
            {
                d.BeginInvoke(new Action<Exception>(RaiseFailedInvoked), ex);
                return;

            }

            RaiseFailedInvoked(ex);
        }
        private void RaiseFailedInvoked(Exception ex)
        {
            OnFailed(new FieldEventArgs<Exception>(ex));
        }

        /// <summary>
        /// Occurs when this <see cref="MediaComponent" /> fails to play for some reason.
        /// </summary>
        public event EventHandler<FieldEventArgs<Exception>> Failed;

        /// <summary>
        /// Raises the <see cref="Failed" /> event.
        /// </summary>
        protected virtual void OnFailed(FieldEventArgs<Exception> e)
        {
            Failed?.Invoke(this, e);
        }

        #endregion Failed

        #endregion Event Raising
    }
}
