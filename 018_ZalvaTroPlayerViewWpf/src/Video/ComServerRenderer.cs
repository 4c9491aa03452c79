/*
 * Wraps a movie-playback COM server behind a renderer that derived classes specialise and that
 * draws inside a WPF owner element. Initialize creates the server, its watchdog and the DirectX
 * helper, then hands the server two wait-handle events. StartAsync renders the file on a worker
 * thread and then runs HandleFileRendered, Play and HandleStarted in that order. Play hooks
 * CompositionTarget.Rendering, where each tick polls those events, kicks the watchdog and queues
 * end-of-movie handling. Layout follows WPF Measure/Arrange by subtracting margins and scaling the
 * natural video size. Fading is delegated to ComServerFader, which reads position and duration
 * back through TryGetPosition and TryGetMediaDuration.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Sync;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.TV;
using ZalvaTro.UtilWpf;
using ZalvatroMoviePlayerLib;
using static Logging;
using SyncType = ZalvaTro.Download.Sync.SyncType;
using PInvoke = ContentManager.Util.PInvoke;
using Size = System.Windows.Size;

namespace ZalvaTro.PlayerViewWpf.Video
{

    /// <summary>
    /// The ComServerRenderer class is an abstract base class for rendering class that involve COM servers.
    /// </summary>
    internal abstract class ComServerRenderer : IDisposable
    {
        /// <summary>
        /// Initial value of ColorKeyColor.
        /// </summary>
        public static readonly Color DefaultColorKeyValue = Colors.Magenta;

        /// <summary>
        /// Created around the COM server in Initialize, kicked once every 30 render callbacks, and
        /// disposed in Dispose(true).
        /// </summary>
        protected Watchdog _watchdog;
        protected TvWatchdog _tVWatchdog;
        /// <summary>
        /// Prevents StartListeningForFrames from subscribing the Rendering handler twice. A double
        /// subscription would run the polling logic twice per frame.
        /// </summary>
        private bool _isRenderLoopHooked;
        /// <summary>
        /// These stay 0 until a derived class assigns them. While either is 0, MeasureArrangeHelper
        /// reports an empty size.
        /// </summary>
        protected uint NaturalVideoWidth;
        protected uint NaturalVideoHeight;


        /// <summary>
        /// Counts render callbacks modulo 30 so the watchdog is kicked at a fixed frame interval
        /// rather than on every frame.
        /// </summary>
        private int _renderCount;

        /// <summary>
        /// Owner is required because the dispatcher, every invalidation call and RenderLocation all
        /// go through it. The fader is built here, but it only reads playback data once Initialize
        /// has created the COM server.
        /// </summary>
        public ComServerRenderer(FrameworkElement owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            Owner = owner;
            Fader = new ComServerFader(this);

            IsFirstFrameLoaded = false;
        }

        /// <summary>
        /// Move our window to get the hung fullscreen video unstuck from a frozen state
        /// </summary>
        protected void BumpWindow(IntPtr hwnd, IntPtr specialWindowHandle)
        {
            // With SWP_NOSIZE and SWP_NOMOVE, the zero coordinates and size are ignored. The call
            // changes only the Z-order, placing hwnd after specialWindowHandle, and SWP_NOACTIVATE
            // keeps focus unchanged.
            PInvoke.SetWindowPos(hwnd, specialWindowHandle, 0, 0, 0, 0, PInvoke.SWP_NOSIZE | PInvoke.SWP_NOMOVE | PInvoke.SWP_NOACTIVATE);
        }

        #region Public Properties

        public FrameworkElement Owner { get; }

        /// <summary>
        /// Used to queue movie-end and fade events with BeginInvoke instead of raising them inside
        /// the Rendering callback.
        /// </summary>
        protected Dispatcher Dispatcher { get { return Owner.Dispatcher; } }


        /// <summary>
        /// Assigned at the start of StartAsync, before the file is rendered.
        /// </summary>
        protected string Path { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance conserve video memory.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance conserve video memory; otherwise, <c>false</c>.
        /// </value>
        public bool ConserveVideoMemory
        { get; set; }


        public bool ColorKeyEnable { get; set; }

        public Color ColorKeyColor { get; set; } = DefaultColorKeyValue;

        public uint ColorKeyTolerance { get; set; } = 5;

        public uint PremulAlphaTolerance { get; set; } = 5;
        
        public ImageScaleMode ScaleMode
        {
            get { return _scaleMode; }
            set
            {
                // ApplyScaleModeToAlignment overwrites both alignments, so any alignment set
                // before ScaleMode is lost. To keep a custom alignment, set it after ScaleMode.
                // This setter has no equality check, so it invalidates layout on every assignment.
                _scaleMode = ScrubbedScaleMode(value);
                ApplyScaleModeToAlignment();
                InvalidateMeasure();
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Derived classes can override this to map disallowed modes to supported ones before the
        /// mode is stored.
        /// </summary>
        protected virtual ImageScaleMode ScrubbedScaleMode(ImageScaleMode scaleMode)
        {
            // This method is virtual to allow derived classes to override default behavior.
            // For example, derived classes can disallow the ImageScaleMode.Center value. 
            return scaleMode;
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set
            {
                // Layout is invalidated only when the value actually changes. This lets
                // ApplyScaleModeToAlignment reassign alignments without forcing extra passes.
                if (_horizontalAlignment != value)
                {
                    _horizontalAlignment = value;
                    InvalidateMeasure();
                    InvalidateArrange();
                }
            }
        }


        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set
            {
                if (_verticalAlignment != value)
                {
                    _verticalAlignment = value;
                    InvalidateMeasure();
                    InvalidateArrange();
                }
            }
        }

        protected StretchDirection StretchDirection
        {
            get
            {
                // Stretch and StretchDirection are computed from ScaleMode on each read and feed
                // the scale-factor computation in MeasureArrangeHelper.
                return MediaComponent.StretchDirectionFromScaleMode(ScaleMode);
            }
        }

        protected Stretch Stretch
        {
            get
            {
                return MediaComponent.StretchFromScaleMode(ScaleMode);
            }
        }

        protected void InvalidateMeasure()
        {
            Owner.InvalidateMeasure();
        }

        protected internal void InvalidateArrange()
        {
            Owner.InvalidateArrange();
        }

        /// <summary>
        /// protected internal so that ComServerFader can request a redraw after it first creates
        /// its fade brush.
        /// </summary>
        protected internal void InvalidateVisual()
        {
            Owner.InvalidateVisual();
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true only when a server exists and GetVideoInfo returned without throwing.
        /// Failures are logged or swallowed and never propagate to the caller.
        /// </summary>
        private bool GetVideoInfo(ref uint width, ref uint height, ref uint fourCC)
        {
            var success = false;
            try
            {
                if (MovieComServer != null)
                {
                    try
                    {
                        MovieComServer.GetVideoInfo(ref width, ref height, ref fourCC);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("ComServerRenderer: Error calling GetVideoInfo on movie COM server.", e);
                    }
                }
            }
            catch (Exception)
            {
            }

            return success;
        }

        /// <summary>
        /// Call this before any playback or configuration method, because they all dereference
        /// MovieComServer. The server must exist before the watchdog and event registration, which
        /// both use it. HandleInitialize runs last, so derived code sees a fully wired server.
        /// </summary>
        public virtual void Initialize()
        {
            MovieComServer = new PlaybackClass();
            _watchdog = new Watchdog(MovieComServer);
            _watchdog.Start();

            DirectX9Helper = new DirectX9Helper();
            DirectX9Helper.Initialize();

            RegisterMovieCompleteEvent();
            RegisterFrameCompleteEvent();

            HandleInitialize();
        }

        private void RegisterMovieCompleteEvent()
        {
            var refAdded = false;
            try
            {
                // DangerousAddRef keeps the handle from being closed while its raw value is handed
                // to the server. The finally block releases the reference only if it was actually
                // added.
                _movieCompleteEvent.SafeWaitHandle.DangerousAddRef(ref refAdded);
                // The server receives this process's id and the raw handle value as plain
                // integers.
                MovieComServer.SetMovieCompleteEvent((uint)(System.Diagnostics.Process.GetCurrentProcess().Id), (ulong)_movieCompleteEvent.SafeWaitHandle.DangerousGetHandle());
            }
            finally
            {
                if (refAdded)
                {
                    _movieCompleteEvent.SafeWaitHandle.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Virtual so that derived classes can replace how the frame-complete event is handed to
        /// the server.
        /// </summary>
        protected virtual void RegisterFrameCompleteEvent()
        {
            var refAdded = false;
            try
            {
                _frameCompleteEvent.SafeWaitHandle.DangerousAddRef(ref refAdded);
                MovieComServer.SetFrameCompleteEvent((uint)(System.Diagnostics.Process.GetCurrentProcess().Id), (ulong)_frameCompleteEvent.SafeWaitHandle.DangerousGetHandle());
            }
            finally
            {
                if (refAdded)
                {
                    _frameCompleteEvent.SafeWaitHandle.DangerousRelease();
                }
            }
        }


        /// <summary>
        /// These are auto-reset events, so a successful WaitOne(0) consumes the signal. Dispose
        /// sets both fields to null, which is why the render loop copies them into locals before
        /// testing them.
        /// </summary>
        protected AutoResetEvent _movieCompleteEvent = new AutoResetEvent(false);
        protected AutoResetEvent _frameCompleteEvent = new AutoResetEvent(false);

        protected ComServerFader Fader { get; }

        public void SetFadeIn(TimeSpan fadeDuration)
        {
            Fader.SetFadeIn(fadeDuration);
        }

        public void SetFadeOut(TimeSpan fadeDuration)
        {
            Fader.SetFadeOut(fadeDuration);
        }

        protected virtual void HandleInitialize()
        {
            // This method is intended for derived classes.
        }

        public void ConfigureSync
        (
            SyncType syncType,
            IPAddress multicastAddress,
            ushort port,
            IPAddress bindingAddress,
            byte ttl
        )
        {
            // Both addresses are passed as text, and port and ttl are widened to the server's
            // integer types.
            MovieComServer.SetSyncingInfo(multicastAddress.ToString(), (int)port, bindingAddress.ToString(), (uint)ttl);
            var syncTypeIsNetSync = syncType != SyncType.None; // 002's SyncType (the node's role) has no NetSync member: every role but None takes part in net sync
            MovieComServer.SetNetSyncMode(syncTypeIsNetSync);
        }

        public void SetLatency(int value)
        {
            MovieComServer.SetLatencyAdjust(value);
        }

        public void SetGroupId(uint value)
        {
            MovieComServer.SetVideoGroupID(value);
        }

        public void SetStreamAnalysisDuration(uint value)
        {
            MovieComServer.SetAnalysisDurationMS(value);
        }

        public void SetDeinterlaceMode(uint value)
        {
            MovieComServer.SetDeinterlaceMode(value);
        }

        /// <summary>
        /// The method is async void, so an exception it throws would otherwise reach no caller.
        /// Failures are raised as the Error event instead. RenderFile is synchronous, so it runs on
        /// the thread pool. IsDisposed is checked after the await because the renderer may have
        /// been disposed meanwhile, leaving MovieComServer null.
        /// </summary>
        public async void StartAsync(string path)
        {
            Path = path;
            try
            {
                await Task.Run(() => RenderFile(path));
                if (IsDisposed)
                    return;
                HandleFileRendered();
                Play();
                HandleStarted();
            }
            catch (Exception e)
            {
                OnError(FieldEventArgs.Create(e));
            }
        }

        protected virtual void RenderFile(string path)
        {
            Logging.Logger.InfoFormat("ComServerRenderer: About to render file {0}.", path);
            {
                // Call IPlayback::RenderFile to synchronously render the media file.
                var hr = MovieComServer.RenderFile(path);
                // Any nonzero result throws, not only negative failure codes. StartAsync turns
                // that exception into an Error event.
                if (hr != 0)
                    throw new InvalidOperationException(@"ComServerRenderer.Start: RenderFile returned " + hr);
            }
        }

        protected virtual void HandleFileRendered()
        {
            // This method is intended for derived classes.
        }

        protected virtual void HandleStarted()
        {
            // This method is intended for derived classes.
        }

        /// <summary>
        /// Lets callers hook the render loop separately from Play; the _isRenderLoopHooked guard
        /// makes a repeated hook harmless.
        /// </summary>
        public virtual void LateStartListenForFrames()
        {
            StartListeningForFrames();
        }

        /// <summary>
        /// Setup CompositionTarget.Rendering event to do polling of movi events
        /// </summary>
        protected virtual void StartListeningForFrames()
        {
            if (!_isRenderLoopHooked)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
                _isRenderLoopHooked = true;
            }
        }

        protected virtual void StopListeningForFrames()
        {
            // Removing a handler that is not subscribed does nothing, so this is harmless when the
            // loop was never hooked.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            _isRenderLoopHooked = false;
        }

        /// <summary>
        /// Exceptions are logged instead of escaping the WPF Rendering event. The watchdog is still
        /// kicked after an exception.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            try
            {
                HandleCompositionTargetRendering();
            }
            catch (Exception exception)
            {
                Logging.Logger.Error("ComServerRenderer: Error in HandleCompositionTargetRendering.", exception);
            }

            _renderCount++;
            // The counter runs 1 through 29 and wraps to 0 on the 30th callback, which triggers
            // one Kick. At 60 callbacks a second, that is about two kicks a second.
            _renderCount %= 30; // every 30 rendered frames
            if (_renderCount == 0)
            {
                _watchdog.Kick();
            }
        }

        protected virtual void HandleCompositionTargetRendering()
        {
            var movieCompleteEvent = _movieCompleteEvent;
            // Movie completion takes priority. On that tick the frame event is not tested, so any
            // pending frame signal stays set until the next tick. HandleMovieEnded is queued
            // rather than run inside the Rendering callback.
            if (movieCompleteEvent != null && movieCompleteEvent.WaitOne(0))
            {
                InvalidateVisual();

                Dispatcher.BeginInvoke(new Action(HandleMovieEnded));
            }
            else
            {
                var frameCompleteEvent = _frameCompleteEvent;
                if (frameCompleteEvent != null)
                    HandleCompositionTargetRendering(frameCompleteEvent.WaitOne(0));
            }
        }

        protected virtual void HandleCompositionTargetRendering(bool wasFrameLoaded)
        {
            // This method is intended for derived classes.
        }

        #region Frame rendering delegates

        /// <summary>
        /// Derived classes call this on each tick. The fader reports each edge only once per
        /// instance, so each event fires at most once per renderer. Events are raised later through
        /// the dispatcher, not during this call.
        /// </summary>
        protected void UpdateFaderState()
        {
            bool didFadeInComplete, didFadeOutStart;
            Fader.UpdateState(out didFadeInComplete, out didFadeOutStart);

            if (didFadeInComplete || didFadeOutStart)
            {
                Dispatcher.BeginInvoke
                (new Action<bool, bool>(HandleFadeStateChanged), didFadeInComplete, didFadeOutStart);
            }
        }

        /// <summary>
        /// When both edges occur in the same tick, FadeInComplete is raised before FadeOutStarted.
        /// </summary>
        private void HandleFadeStateChanged(bool didFadeInComplete, bool didFadeOutStart)
        {
            if (didFadeInComplete)
            {
                OnFadeInComplete(EventArgs.Empty);
            }
            
            if (didFadeOutStart)
            {
                OnFadeOutStarted(EventArgs.Empty);
            }
        }

        protected void RaiseFirstFrameLoaded()
        {
            // The fader is switched out of Loading before handlers run. From then on it computes
            // opacity from position instead of holding the brush fully opaque.
            Fader.TransitionToPlaying();
            OnFirstFrameLoaded(EventArgs.Empty);
        }

        #endregion

        #region Events

        public event EventHandler FirstFrameLoaded;

        protected virtual void OnFirstFrameLoaded(EventArgs e)
        {
            FirstFrameLoaded?.Invoke(this, e);
        }

        public event EventHandler FadeInComplete;

        protected virtual void OnFadeInComplete(EventArgs e)
        {
            FadeInComplete?.Invoke(this, e);
        }

        public event EventHandler FadeOutStarted;

        protected virtual void OnFadeOutStarted(EventArgs e)
        {
            FadeOutStarted?.Invoke(this, e);
        }

        #endregion

        #endregion

        #region Layout
        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                // Margins rejected by IsMarginValid are dropped silently, and the previous margin
                // stays in place.
                if (_margin != value && IsMarginValid(value))
                {
                    _margin = value;
                    InvalidateMeasure();
                    InvalidateArrange();
                }
            }
        }

        private static bool IsMarginValid(Thickness margin)
        {
            return Presentation.IsThicknessValid(margin, left: true, top: false, right: true, bottom: false);
        }

        public Size DesiredSize { get; private set; }

        public void Measure(Size constraint)
        {
            // Calculate margin constraints.
            var margin = Margin;
            // All four sides are subtracted from the constraint. For example, a 1920x1080
            // constraint with 10 on every side leaves 1900x1060. The result is clamped at 0 so a
            // large margin cannot produce a negative size.
            var totalMarginWidth  = margin.Left + margin.Right;
            var totalMarginHeight = margin.Top  + margin.Bottom;

            var renderSizeConstraint = new Size(Math.Max(constraint.Width  - totalMarginWidth , 0), 
                                                Math.Max(constraint.Height - totalMarginHeight, 0));

            var desiredRenderSize = MeasureOverride(renderSizeConstraint);

            // The desired size is clamped to the constraint, so a scale mode that overflows the
            // area still reports at most the available size.
            DesiredSize = new Size(Math.Min(renderSizeConstraint.Width, desiredRenderSize.Width),
                                   Math.Min(renderSizeConstraint.Height, desiredRenderSize.Height));
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return MeasureArrangeHelper(availableSize);
        }

        private Size MeasureArrangeHelper(Size inputSize)
        {
            var naturalVideoWidth = NaturalVideoWidth;
            var naturalVideoHeight = NaturalVideoHeight;
            if ((naturalVideoWidth == 0) || (naturalVideoHeight == 0))
                return new Size(0d, 0d);

            var naturalVideoSize = new Size(naturalVideoWidth, naturalVideoHeight);
            // For example, if ComputeScaleFactor returns 1.5 on both axes for a 1280x720 video,
            // the result is 1920x1080. Unequal factors distort the aspect ratio.
            var scale = Presentation.ComputeScaleFactor(inputSize, naturalVideoSize, Stretch, StretchDirection);

            return new Size(naturalVideoSize.Width*scale.Width, naturalVideoSize.Height*scale.Height);
        }

        public Size RenderSize
        {
            get
            {
                return _renderSize;
            }
            protected set
            {
                // HandleRenderSizeChanged runs on every assignment, including when the new size
                // equals the old one.
                _renderSize = value;
                HandleRenderSizeChanged();
            }
        }

        protected virtual void HandleRenderSizeChanged()
        {
            // The default implementation of this method does nothing. Derived classes can
            // use this method to respond to changes to RenderSize.
        }

        public virtual void Arrange(Size finalSize)
        {
            // Calculate margin constraints.
            var margin = Margin;
            var totalMarginWidth = margin.Left + margin.Right;
            var totalMarginHeight = margin.Top + margin.Bottom;

            var finalRenderSize = new Size(Math.Max(finalSize.Width - totalMarginWidth, 0),
                                           Math.Max(finalSize.Height - totalMarginHeight, 0));

            // Arrange subtracts margins exactly as Measure does, then stores the result through
            // the RenderSize setter so the hook runs on every arrange.
            RenderSize = ArrangeOverride(finalRenderSize);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return MeasureArrangeHelper(finalSize);
        }

        protected Point RenderLocation
        {
            get
            {
                // Position is computed against the owner's full render size; Margin is not applied
                // here.
                var panelSize = Owner.RenderSize;

                double x;
                switch (HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        x = 0;
                        break;
                    case HorizontalAlignment.Right:
                        x = panelSize.Width - RenderSize.Width;
                        break;
                    default:
                        // Stretch and Center both fall through to centring. For example, a panel
                        // 1920 wide with a render width of 1440 gives x = 240, while Right gives
                        // 480. When the video is larger than the panel, as in the crop modes, the
                        // values go negative.
                        x = (panelSize.Width - RenderSize.Width) / 2;
                        break;
                }

                double y;
                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        y = 0;
                        break;
                    case VerticalAlignment.Bottom:
                        y = panelSize.Height - RenderSize.Height;
                        break;
                    default:
                        y = (panelSize.Height - RenderSize.Height) / 2;
                        break;
                }

                return new Point(x, y);
            }
        }

        /// <summary>
        /// The base class draws nothing and reports true; derived renderers override this to draw
        /// frames.
        /// </summary>
        public virtual bool Render(DrawingContext dc)
        {
            return true;
        }

        internal void LogMetricsData()
        {
            PlaybackMetrics metrics = default;
            // The COM server is queried only when info logging is on. Otherwise the metrics stay
            // zeroed and nothing is logged.
            if (Logger.IsInfoEnabled)
            {
                MovieComServer.GetPlaybackQualityInfo(ref metrics.FramesDropped, ref metrics.FramesDrawn, ref metrics.FrameRate, ref metrics.FrameJitter, ref metrics.AvgSyncOffset, ref metrics.DevSyncOffset);
                Logging.Logger.InfoFormat("Movie playback metrics: {0}.", metrics);
            }
        }

        public struct PlaybackMetrics
        {
            // Number of frames dropped by the renderer
            public int FramesDropped;

            // Number of frames released by the decoder
            public int FramesDrawn;

            // Frames per second (hundredths-of-Hz); -1 for live sources
            public int FrameRate;

            // Substitute for variance; lets us know how well the real FPS matches the claimed FPS (-1 if not available)
            public int FrameJitter;

            // The mean value of lagDelta for the last 15 frames; lagDelta is the expected latency - actual latency for a
            // given frame; expected latency is a function of where we are in the TS duration and the presentation clock values
            public int AvgSyncOffset; // -1 if not available

            // Std. dev. (equivalent: root-mean-square) of lagDelta for the last 15 frames; helps us know how jumpy/jerky/uneven
            // our syncronization is; makes sense to use std. dev. when value is expected to hover around zero
            public int DevSyncOffset; // -1 if not available


            public override string ToString()
            {
                // FrameRate is in hundredths of a hertz, so 2997 prints as 29.97 fps.
                return
                    $"Frames drawn: {FramesDrawn}, Frames dropped: {FramesDropped}, Frame rate: {FrameRate/100.0:F2} fps, Frame jitter: {FrameJitter} ms, Avg. sync offset: {AvgSyncOffset} ms, Dev. sync offset: {DevSyncOffset} ms";
            }
        }

        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
        private ImageScaleMode _scaleMode = ImageScaleMode.Uniform;
        private Thickness _margin;
        private Size _renderSize;

        private void ApplyScaleModeToAlignment()
        {
            // The setters used here invalidate layout only when a value changes. Modes not listed,
            // including Uniform, centre on both axes.
            switch (ScaleMode)
            {
                case ImageScaleMode.ScaleToFill:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    break;
                case ImageScaleMode.FillHeightCropWidth:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Center;
                    break;
                case ImageScaleMode.FillHeightCropWidthCenter:
                    HorizontalAlignment = HorizontalAlignment.Center;
                    VerticalAlignment = VerticalAlignment.Center;
                    break;
                case ImageScaleMode.FillWidthCropHeight:
                    HorizontalAlignment = HorizontalAlignment.Center;
                    VerticalAlignment = VerticalAlignment.Top;
                    break;
                case ImageScaleMode.FillWidthCropHeightCenter:
                    HorizontalAlignment = HorizontalAlignment.Center;
                    VerticalAlignment = VerticalAlignment.Center;
                    break;
                default:
                {
                    HorizontalAlignment = HorizontalAlignment.Center;
                    VerticalAlignment = VerticalAlignment.Center;
                    break;
                }
            }
        }

        protected virtual void HandleMovieEnded()
        {
            // A queued call can arrive after disposal, so the guard is checked before touching the
            // fader or the server.
            if (IsDisposed || MovieComServer == null)
                return;

            // Moves the fader to Ended, where a configured fade-out holds the brush fully opaque
            // over the last frame.
            Fader.TransitionToEnded();

            var movieEndedArgs = FieldEventArgs.Create(false);
            OnMovieEnded(movieEndedArgs);

            // The check repeats because a MovieEnded handler may have disposed the renderer.
            if (IsDisposed || MovieComServer == null)
                return;

            // A handler may request looping by setting the value to true.
            if (movieEndedArgs.Value)
            {
                try
                {
                    // Seeking to 0 restarts playback for looping. A seek exception is both logged
                    // and raised as Error.
                    MovieComServer.SetPosition(0);
                }
                catch (Exception exception)
                {
                    Logging.Logger.Error("ComServerRenderer: Error looping media.", exception);
                    RaiseError(exception);
                }
            }
        }

        public event EventHandler<FieldEventArgs<bool>> MovieEnded;

        protected virtual void OnMovieEnded(FieldEventArgs<bool> e)
        {
            MovieEnded?.Invoke(this, e);
        }

        /// <summary>
        /// Lets derived classes report failures through the same Error event that StartAsync uses.
        /// </summary>
        protected void RaiseError(Exception ex)
        {
            OnError(FieldEventArgs.Create(ex));
        }

        public event EventHandler<FieldEventArgs<Exception>> Error;

        protected virtual void OnError(FieldEventArgs<Exception> e)
        {
            Error?.Invoke(this, e);
        }

        #region Playback Control Methods

        /// <remarks>
        /// These wrapper methods around MovieComServer's IPlayback interface methods allow us to
        /// tie in calls that we need to make in addition.
        /// </remarks>

        public virtual void Play()
        {
            // The render loop is hooked before playback starts. Stop does the reverse, unhooking
            // before stopping the server.
            StartListeningForFrames();
            MovieComServer.Play();
        }

        public virtual void Pause()
        {
            MovieComServer.Pause();
        }

        public virtual void Stop()
        {
            StopListeningForFrames();
            MovieComServer.Stop();
        }

        public virtual void TriggerFormatChange()
        {
            // This method is intended for derived implementations.
        }

        /// <summary>
        /// A nonnegative HRESULT counts as success, so success codes other than 0 are also
        /// accepted. Unlike MediaDuration, this never throws, which is why the fader uses it on
        /// every tick.
        /// </summary>
        public bool TryGetMediaDuration(out uint durationMillis)
        {
            // Return true if success, false otherwise.
            return (MovieComServer.GetDuration(out durationMillis) >= 0);
        }
        public TimeSpan MediaDuration
        {
            get
            {
                uint durationMillis;
                // A failing HRESULT is turned into an exception.
                Marshal.ThrowExceptionForHR(MovieComServer.GetDuration(out durationMillis));
                return TimeSpan.FromMilliseconds(durationMillis);
            }
        }

        public Signage.Video.FilterState PlaybackState
        {
            get
            {
                int state;
                Marshal.ThrowExceptionForHR(MovieComServer.GetPlaybackState(out state));
                // The server's integer state is cast directly to FilterState.
                return (Signage.Video.FilterState)state;
            }
        }

        public void TogglePlay()
        {
            // States other than Running, Paused and Stopped are ignored.
            switch (PlaybackState)
            {
                case Signage.Video.FilterState.Running:
                    Pause();
                    break;
                case Signage.Video.FilterState.Paused:
                case Signage.Video.FilterState.Stopped:
                    Play();
                    break;
            }
        }

        public bool TryGetPosition(out uint positionMillis)
        {
            // Return true if success, false otherwise.
            return (MovieComServer.GetPosition(out positionMillis) >= 0);
        }

        public TimeSpan Position
        {
            get
            {
                uint positionMillis;
                Marshal.ThrowExceptionForHR(MovieComServer.GetPosition(out positionMillis));
                return TimeSpan.FromMilliseconds(positionMillis);
            }
        }

        public void SeekTo(TimeSpan position)
        {
            // The fractional part of the millisecond value is dropped by the cast to uint.
            Marshal.ThrowExceptionForHR(MovieComServer.SetPosition((uint)position.TotalMilliseconds));
        }

        public void SeekBy(TimeSpan delta)
        {
            // Reads the current position and adds delta; nothing here clamps the result to the
            // media duration.
            SeekTo(Position + delta);
        }

        /// <param name="volume">volume, with range of 0 (silent) and 10000 (max volume)</param>
        public virtual void SetVolume(uint volume)
        {
            MovieComServer.SetVolume(volume);
        }
        public virtual uint Volume()
        {
            // Throws once disposed. If the server is missing but the renderer is not disposed, 0
            // is returned.
            if (IsDisposed)
                throw new ObjectDisposedException("ComServerRenderer");

            uint volume = 0;
            if (MovieComServer != null)
                Marshal.ThrowExceptionForHR(
                    MovieComServer.GetVolume(ref volume));

            return volume;
        }

        #endregion
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="ComServerRenderer"/> is reclaimed by garbage
        /// collection.
        /// </summary>
        ~ComServerRenderer()
        {
            // The finalizer passes false, which releases nothing here and only marks the instance
            // disposed.
            Dispose(false);
        }

        public void Dispose()
        {
            // Pass along the fact that an explicit Dispose call was made.
            Dispose(true);

            // Suppress finalization in the explicit Dispose case.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose is idempotent, and a second call returns immediately.
            if (IsDisposed)
                return;

            if (disposing == true)
            {
                // The render loop is unhooked first so that no Rendering callback polls the server
                // or events while they are released.
                StopListeningForFrames();
                _watchdog.Dispose();

                // Release COM objects.
                try
                {
                    IPlayback comServer = MovieComServer;
                    // The field is cleared before release so that queued calls such as
                    // HandleMovieEnded and Volume find null. FinalReleaseComObject drops the
                    // wrapper's reference count to zero.
                    MovieComServer = null;
                    if (comServer != null)
                    {
                        Marshal.FinalReleaseComObject(comServer);
                    }
                }
                catch (Exception exception)
                {
                    Logging.Logger.Error("ComServerRenderer: Error disposing of movie COM server.", exception);
                }

                // Release events.
                try
                {
                    AutoResetEvent movieCompleteEvent = _movieCompleteEvent;
                    // Nulling each field before disposing it lets the render loop, which copies
                    // these fields into locals, skip the released event.
                    _movieCompleteEvent = null;
                    if (movieCompleteEvent != null)
                        movieCompleteEvent.Dispose();

                    AutoResetEvent frameCompleteEvent = _frameCompleteEvent;
                    _frameCompleteEvent = null;
                    if (frameCompleteEvent != null)
                        frameCompleteEvent.Dispose();
                }
                catch (Exception exception)
                {
                    Logging.Logger.Error("ComServerRenderer: Error disposing of events.", exception);
                }

                // Release DirectX stuff
                try
                {
                    if (DirectX9Helper != null)
                    {
                        DirectX9Helper.ReleaseImageBackBuffers();
                        DirectX9Helper.Dispose();
                        DirectX9Helper = null;
                    }

                }
                catch (Exception e)
                {
                    Logger.Error("ComServerRenderer: Error disposing of DirectX9Helper", e);
                }
            }

            // Set on both the disposing and finalizing paths.
            IsDisposed = true;
        }
        #endregion


        protected DirectX9Helper DirectX9Helper { get; set; }

        /// <summary>
        /// Assigned only in Initialize and cleared in Dispose.
        /// </summary>
        protected IPlayback MovieComServer { get; private set; }

        public ZalvaTroTvCapLib.ICapture TvComServer { get; protected set; }

        /// <summary>
        /// Starts false in the constructor; only derived classes read or set it.
        /// </summary>
        protected bool IsFirstFrameLoaded { get; set; }

    }
}
