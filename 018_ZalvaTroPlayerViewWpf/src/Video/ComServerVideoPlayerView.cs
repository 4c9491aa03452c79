/*
 * Plays a video content item through an out-of-process movie player that is driven by a renderer
 * object, and hosts that renderer inside a WPF element. When the player starts, the view builds
 * either a windowed renderer (outside preview, for regions that play as a separate process) or a
 * shared-texture renderer. It configures the renderer from context variables, starts playback, and
 * holds the start operation open until the first frame loads or 30 seconds pass. After that,
 * renderer events drive the player: errors report it unable to play, fade-out begins the
 * transition, and each movie end decides between looping and stopping. A static extension class
 * reaches D3DImage non-public members through reflection and a native export, to lock, unlock and
 * mark dirty regions by hand.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;


using Signage.Contents;
using Signage.Templates;
using Signage.Video;

using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Sync;
using SyncType = ZalvaTro.Download.Sync.SyncType;

namespace ZalvaTro.PlayerViewWpf.Video
{
    /// <summary>
    /// A view class for displaying video via the legacy (Direct Show and MIP) movie player COM server. 
    /// Image data is rendered to a <see cref="System.Windows.Interop.D3DImage"/> that is rendered via a <see cref="DrawingContext"/>.
    /// </summary>
    public class ComServerVideoPlayerView : TypedContentPlayerView<VideoPlayer>
    {
        /// <summary>
        /// Created on each player start by CreateComServerRenderer and set to null in Dispose, so
        /// the null checks elsewhere cover both calls made before start and calls made after
        /// disposal.
        /// </summary>
        private ComServerRenderer _comServerRenderer;
        /// <summary>
        /// Passes through the movie completed since the last start; reset to 0 in
        /// HandlePlayerStarting and compared with LoopTimes in ComServerRenderer_MovieEnded.
        /// </summary>
        private int _playCount;
        /// <summary>
        /// Token from WaitForListener that keeps the starting operation waiting; it is handed back
        /// through ListenerReady on the first loaded frame and cleared, so it is released only
        /// once.
        /// </summary>
        private object _waitToken;
        /// <summary>
        /// Limits render-exception logging to the first failure, so a renderer that throws on every
        /// frame writes one warning per view.
        /// </summary>
        private bool _renderErrorLogged;
        /// <summary>
        /// Fixed at construction; it is true only outside preview when the scheduled region is set
        /// to play as a separate process.
        /// </summary>
        private readonly bool _useWindowedRenderer;

        public ComServerVideoPlayerView(VideoPlayer vp, RegionPlayerView regionView, bool isPreviewing)
            : base(vp, regionView)
        {
            Background = Brushes.Transparent;
            _useWindowedRenderer = !isPreviewing && regionView.Player.ScheduledRegion.Region.PlayAsSeparateProcess;
        }

        /// <summary>
        /// Reads ConserveVideoMemory as a bool; a missing, empty or unparsable value leaves the
        /// setting false.
        /// </summary>
        private void ConfigureConserveVideoMemory()
        {
            var comServerRendererUsesSharedInstance = false;
            if (TypedPlayer.Context.TryGetVariableValue("ConserveVideoMemory", out string variableValue) && !string.IsNullOrEmpty(variableValue))
            {
                if (!bool.TryParse(variableValue, out comServerRendererUsesSharedInstance))
                {
                    comServerRendererUsesSharedInstance = false;
                }
            }
            _comServerRenderer.ConserveVideoMemory = comServerRendererUsesSharedInstance;
        }

        /// <summary>
        /// Applies four optional context variables. ColorKeyColor is assigned only when it is
        /// given, both tolerances keep the renderer's current value when they are missing or bad,
        /// and ColorKeyEnable defaults to false.
        /// </summary>
        private void ConfigureColorKey()
        {
            var colorKey = ComServerRenderer.DefaultColorKeyValue;
            if (TypedPlayer.Context.TryGetVariableValue("ColorKeyColor", out string variableValue) && !string.IsNullOrEmpty(variableValue))
            {
                // A value such as "00FF00" is passed to the text-to-color conversion as "#00FF00".
                if (!variableValue.StartsWith("#"))
                {
                    variableValue = "#" + variableValue;
                }
                colorKey = ZalvaTro.UtilWpf.ViewModels.ColorUtil.Convert(ContentManager.Util.Forms.ColorFromText(variableValue));
                _comServerRenderer.ColorKeyColor = colorKey;
            }

            var toleranceValue = _comServerRenderer.ColorKeyTolerance;
            if (TypedPlayer.Context.TryGetVariableValue("ColorKeyTolerance", out variableValue) && !string.IsNullOrEmpty(variableValue))
            {
                // uint.TryParse writes 0 to its out variable on failure, so the current tolerance
                // must be reloaded; for example "-5" or "abc" leave the tolerance unchanged rather
                // than zeroing it.
                if (!uint.TryParse(variableValue, out toleranceValue))
                {
                    toleranceValue = _comServerRenderer.ColorKeyTolerance;
                }
            }
            _comServerRenderer.ColorKeyTolerance = toleranceValue;

            var premulValue = _comServerRenderer.PremulAlphaTolerance;
            if (TypedPlayer.Context.TryGetVariableValue("PremulAlphaTolerance", out variableValue) && !string.IsNullOrEmpty(variableValue))
            {
                // Same reload as for the color-key tolerance: an unparsable value keeps the
                // current premultiplied-alpha tolerance instead of the 0 left by TryParse.
                if (!uint.TryParse(variableValue, out premulValue))
                {
                    premulValue = _comServerRenderer.PremulAlphaTolerance;
                }
            }
            _comServerRenderer.PremulAlphaTolerance = premulValue;

            var colorKeyEnabled = false;
            if (TypedPlayer.Context.TryGetVariableValue("ColorKeyEnable", out variableValue) && !string.IsNullOrEmpty(variableValue))
            {
                // Only a value that bool.TryParse accepts as true, such as "True" in any letter
                // case, turns keying on.
                if (!bool.TryParse(variableValue, out colorKeyEnabled))
                {
                    colorKeyEnabled = false;
                }
            }
            _comServerRenderer.ColorKeyEnable = colorKeyEnabled;
        }

        /// <summary>
        /// Handles transport requests (e.g., pause, play, skip, seek).
        /// </summary>
        private void VideoPlayer_TransportRequested(object sender, MediaTransportEventArgs e)
        {
            // This handler is attached only in ComServerRenderer_FirstFrameLoaded, so requests
            // reach the renderer only after a first frame; this check drops requests that arrive
            // once Dispose has nulled the renderer.
            if (IsDisposed || _comServerRenderer == null)
            {
                return;
            }

            try
            {
                // Operations not listed here fall through and are ignored; e.Data is passed
                // unchanged to SeekTo and SeekBy.
                switch (e.Operation)
                {
                    case MediaTransportOperation.Play:
                        _comServerRenderer.Play();
                        break;
                    case MediaTransportOperation.Pause:
                        _comServerRenderer.Pause();
                        break;
                    case MediaTransportOperation.Stop:
                        _comServerRenderer.Stop();
                        break;
                    case MediaTransportOperation.TogglePlay:
                        _comServerRenderer.TogglePlay();
                        break;
                    case MediaTransportOperation.SeekTo:
                        _comServerRenderer.SeekTo(e.Data);
                        break;
                    case MediaTransportOperation.SeekBy:
                        _comServerRenderer.SeekBy(e.Data);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the code that raised the transport
                // event never sees the failure.
                Logging.Logger.Error($"ExternalVideoPlayerView: Error handling transport request {e.Operation}.", ex);
            }
        }

        /// <summary>
        /// Creates and configures the renderer, resets the loop count, applies stream analysis
        /// duration and volume, starts playback, then watches for view transfers. Any exception in
        /// that sequence cancels the start operation with that exception and skips the listener
        /// wait. On success the operation waits for ListenerReady, which
        /// ComServerRenderer_FirstFrameLoaded supplies.
        /// </summary>
        protected override System.Threading.Tasks.Task HandlePlayerStarting(StartingEventArgs e)
        {
            try
            {
                CreateComServerRenderer();
                Logging.Logger.InfoFormat("About to play video at \"{0}\".", TypedPlayer.Path);

                _playCount = 0;
                ConfigureStreamAnalysisDuration();
                UpdateRendererVolume();

                _comServerRenderer.StartAsync(TypedPlayer.Path);

                // Only the transfer event is subscribed here; its handler later attaches
                // SizeChanged, so window repositioning starts only after a transfer.
                RegionView.ContentPlayerViewTransferred += RegionView_ContentPlayerViewTransferred;
            }
            catch (Exception ex)
            {
                e.Operation.Cancel(ex);

                return System.Threading.Tasks.Task.CompletedTask;
            }

            // The token is stored for ComServerRenderer_FirstFrameLoaded; the 30-second limit
            // bounds how long the start waits for that first frame.
            _waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Only a value that parses as uint reaches the renderer; a missing or malformed variable
        /// leaves the renderer's own setting.
        /// </summary>
        private void ConfigureStreamAnalysisDuration()
        {
            if (TypedPlayer.Context.TryGetVariableValue("STREAMANALYSISDURATIONMS", out string value) && !string.IsNullOrEmpty(value))
            {
                if (uint.TryParse(value, out uint streamAnalysisDurationMs))
                {
                    _comServerRenderer.SetStreamAnalysisDuration(streamAnalysisDurationMs);
                }
            }
        }

        /// <summary>
        /// Properties are set before Initialize is called, and events are attached after it. A sync
        /// setup failure is only logged, so the video still plays, without sync.
        /// </summary>
        private void CreateComServerRenderer()
        {
            // Instantiate the ComServerRenderer that will be used to render the video.
            if (_useWindowedRenderer)
            {
                CreateWindowedComServerRenderer();
            }
            else
            {
                CreateSharedTextureComServerRenderer();
            }

            _comServerRenderer.ScaleMode = TypedPlayer.TypedContent.ScaleMode;

            // A fade-in is set only when the base view has fade-in data; a fade-out uses the
            // player's out-transition duration and is skipped when that duration is zero or
            // negative.
            if (FadeInData != null)
            {
                _comServerRenderer.SetFadeIn(FadeInData.Duration);
            }

            var duration = Player.OutTransitionDuration;
            if (duration > TimeSpan.Zero)
            {
                _comServerRenderer.SetFadeOut(duration);
            }

            ConfigureConserveVideoMemory();
            ConfigureColorKey();
            _comServerRenderer.Initialize();

            _comServerRenderer.Error += ComServerRenderer_Error;
            _comServerRenderer.FadeInComplete += ComServerRenderer_FadeInComplete;
            _comServerRenderer.FadeOutStarted += ComServerRenderer_FadeOutStarted;
            _comServerRenderer.FirstFrameLoaded += ComServerRenderer_FirstFrameLoaded;
            _comServerRenderer.MovieEnded += ComServerRenderer_MovieEnded;

            try
            {
                InitializeSync();
            }
            catch(Exception ex)
            {
                Logging.Logger.Warn("ExternalVideoPlayerView: Error initializing sync.", ex);
            }
        }

        private void InitializeSync()
        {
            // NetSyncRole gives this region's role in network sync; with SyncType.None nothing is
            // configured, otherwise settings built with this view are applied to the renderer.
            var syncType = HostRegionPlayer.PlaylistPlayer.NetSyncRole(HostRegionPlayer);
            if (syncType != SyncType.None)
            {
                var syncSettings = new VideoPlayerSyncSettings(syncType, this);
                syncSettings.Configure(_comServerRenderer);
            }
        }

        private void CreateWindowedComServerRenderer()
        {
            // The main window handle is used both as the window and as the parent handle.
            var hParent = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            var hWindow = hParent;

            _comServerRenderer = new WindowedComServerRenderer(this, hWindow, hParent);
        }

        /// <summary>
        /// Falls back level by level, treating alpha 0 as unset: region color, then scheduled
        /// template color, then the template's PlayerBackColor, then black. For example, a region
        /// color with alpha 0 and a template color with alpha 255 yields the template color.
        /// </summary>
        private System.Windows.Media.Color EffectiveBackgroundColor
        {
            get
            {
                var backgroundColor = Bindings.ColorConverter.ArgbToColor(RegionView.Player.BackgroundColorArgb);
                if (backgroundColor.A == 0)
                {
                    // Background color not defined at scheduled region level.
                    // Defer to scheduled template background color.
                    var template = RegionView.Player.TemplatePlayer;
                    backgroundColor = Bindings.ColorConverter.ArgbToColor(template.BackgroundColorArgb);

                    if (backgroundColor.A == 0)
                    {
                        backgroundColor = ZalvaTro.UtilWpf.ViewModels.ColorUtil.Convert(template.ScheduledTemplate.Template.PlayerBackColor);
                        if (backgroundColor.A == 0)
                        {
                            backgroundColor = System.Windows.Media.Colors.Black;
                        }
                    }

                }
                return backgroundColor;
            }
        }

        private void CreateSharedTextureComServerRenderer()
        {
            _comServerRenderer = new SharedTextureComServerRenderer(this);
        }

        /// <summary>
        /// Empty because the fade-in duration was already handed to the renderer through SetFadeIn;
        /// the base view's fade-in progress is not applied to this element.
        /// </summary>
        internal override void HandleFadeInProgress(double value)
        {
        }

        internal override void HandleFadeInComplete()
        {
        }

        /// <summary>
        /// Tells the player not to time the transition itself; the renderer was given the same
        /// duration through SetFadeOut and reports its start through FadeOutStarted.
        /// </summary>
        protected override void HandlePlayerTransitioningOut(TransitionOutEventArgs e)
        {
            e.PlayerShouldTime = false;
        }

        /// <summary>
        /// Only mute and volume changes are handled here, and other properties go to the base view.
        /// Changes that arrive before a renderer exists are ignored, and HandlePlayerStarting sets
        /// the initial volume.
        /// </summary>
        protected async override System.Threading.Tasks.Task HandlePlayerPropertyChanged(string propertyName)
        {
            if (IsDisposed || _comServerRenderer == null)
            {
                return;
            }

            switch(propertyName)
            {
                case "IsMuted":
                case "Volume":
                    UpdateRendererVolume();
                    break;
                default:
                    await base.HandlePlayerPropertyChanged(propertyName);
                    break;
            }
        }

        private void UpdateRendererVolume()
        {
            // Maps to the renderer's 0 to 100 scale: muted gives 0 and Volume 0.75 gives 75. The
            // uint cast truncates, so 0.755 gives 75.
            var volume = TypedPlayer.IsMuted
                       ? 0d
                       : TypedPlayer.Volume * 100d;

            try
            {
                _comServerRenderer.SetVolume((uint)volume);
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("ExternalVideoPlayerView: Error calling SetVolume on movie COM server.", ex);
            }
        }

        protected override System.Threading.Tasks.Task HandlePlayerStopping(StopEventArgs e)
        {
            // Stops the renderer and logs its metrics first; a failure is only logged, so the base
            // stop handling still runs.
            try
            {
                if (_comServerRenderer != null)
                {
                    _comServerRenderer.Stop();
                    _comServerRenderer.LogMetricsData();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("ExternalVideoPlayerView: Error calling Stop on movie COM server.", ex);
            }

            return base.HandlePlayerStopping(e);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Layout sizes are forwarded to the renderer before base measuring and arranging; with
            // no renderer, only the base result applies.
            _comServerRenderer?.Measure(constraint);

            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _comServerRenderer?.Arrange(finalSize);

            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext dc)
        {
            try
            {
                // The base painting is used only while no renderer exists; once one exists, the
                // renderer draws every frame into the drawing context.
                if (_comServerRenderer == null)
                {
                    base.OnRender(dc);
                    return;
                }

                _comServerRenderer.Render(dc);
            }
            catch (Exception ex)
            {
                // Render exceptions are swallowed so layout and composition continue; only the
                // first one per view instance is logged.
                if (!_renderErrorLogged)
                {
                    _renderErrorLogged = true;
                    Logging.Logger.Warn("Unexpected exception while rendering video frame.", ex);
                }
            }
        }

        private void ComServerRenderer_Error(object sender, FieldEventArgs<Exception> e)
        {
            if (IsDisposed)
            {
                return;
            }

            // Renderer failures become UnableToPlay on the player unless this view is already
            // disposed.
            Player.InvokeUnableToPlay(e.Value);
        }

        private void ComServerRenderer_FadeInComplete(object sender, EventArgs e)
        {
        }

        private void ComServerRenderer_FadeOutStarted(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // The renderer's fade-out start is what begins the player's transition out, or stops
            // the player.
            Player.BeginTransitionOutOrStop();
        }

        private void ComServerRenderer_FirstFrameLoaded(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // Deinterlace mode is applied here, after the first frame, and transport requests are
            // accepted only from this point.
            ConfigureDeinterlaceMode();

            TypedPlayer.TransportRequested += VideoPlayer_TransportRequested;

            if (_waitToken != null)
            {
                // The field is cleared before ListenerReady, so a repeated FirstFrameLoaded finds
                // null and the start operation is released only once.
                var token = _waitToken;
                _waitToken = null;
                Player.ListenerReady(token);
            }

        }

        private void ConfigureDeinterlaceMode()
        {
            // A missing, empty or non-uint DEINTERLACEMODE leaves the renderer's mode unchanged.
            if (TypedPlayer.Context.TryGetVariableValue("DEINTERLACEMODE", out string value)
                    && !string.IsNullOrEmpty(value)
                        && uint.TryParse(value, out var deinterlaceMode))
            {
                _comServerRenderer.SetDeinterlaceMode(deinterlaceMode);
            }
        }

        private void ComServerRenderer_MovieEnded(object sender, FieldEventArgs<bool> e)
        {
            if (IsDisposed)
            {
                return;
            }

            _playCount++;
            var loopTimes = TypedPlayer.TypedContent.LoopTimes;
            // e.Value set to true lets the movie run again; false stops the player with Elapsed.
            // LoopTimes 0 loops forever and LoopTimes 1 stops after one pass. With LoopTimes 3,
            // passes 1 and 2 give true, and pass 3 makes _playCount 3, which gives false.
            e.Value = loopTimes == 0 || (loopTimes > 1 && _playCount < loopTimes);

            if (!e.Value)
            {
                Player.Stop(ContentPlayerStopReason.Elapsed);
            }
        }

        private void RegionView_ContentPlayerViewTransferred(object sender, ContentPlayerViewTransferEventArgs e)
        {
            // Removing before adding keeps each handler attached once on the current RegionView,
            // however many transfers occur.
            RegionView.ContentPlayerViewTransferred -= RegionView_ContentPlayerViewTransferred;
            RegionView.ContentPlayerViewTransferred += RegionView_ContentPlayerViewTransferred;
            RegionView.SizeChanged -= RegionView_SizeChanged;
            RegionView.SizeChanged += RegionView_SizeChanged;
        }

        private void RegionView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the windowed renderer needs its window moved when the region resizes; the
            // shared-texture renderer gets its size through Measure and Arrange.
            if (_comServerRenderer is WindowedComServerRenderer wcsr)
            {
                wcsr.ResetWindowPosition();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                // Handlers are detached first, so late transport, transfer or resize events no
                // longer reach this view.
                TypedPlayer.TransportRequested -= VideoPlayer_TransportRequested;
                RegionView.ContentPlayerViewTransferred -= RegionView_ContentPlayerViewTransferred;
                RegionView.SizeChanged -= RegionView_SizeChanged;

                var comServerRenderer = _comServerRenderer;
                // The field is nulled before the renderer is disposed, so handlers and layout
                // calls running afterwards see null and return early.
                _comServerRenderer = null;
                if (comServerRenderer != null)
                {
                    comServerRenderer.Error -= ComServerRenderer_Error;
                    comServerRenderer.FadeInComplete -= ComServerRenderer_FadeInComplete;
                    comServerRenderer.FadeOutStarted -= ComServerRenderer_FadeOutStarted;
                    comServerRenderer.FirstFrameLoaded -= ComServerRenderer_FirstFrameLoaded;
                    comServerRenderer.MovieEnded -= ComServerRenderer_MovieEnded;
                    comServerRenderer.Dispose();
                }
            }
            base.Dispose(disposing);
        }

    }

    /// <summary>
    /// D3DImage extensions built on its non-public members. If any name lookup in the static
    /// constructor finds nothing, the field stays null and the first extension method that uses it
    /// throws a NullReferenceException.
    /// </summary>
    public static class D3DImageExtensions
    {
        #region static fields & constructor

        private static readonly System.Reflection.FieldInfo _lockCountField;
        private static readonly System.Reflection.FieldInfo _isDirtyField;
        private static readonly System.Reflection.FieldInfo _canWriteField;
        private static readonly System.Reflection.MethodInfo _subscribeToCommittingBatchMethod;
        private static readonly System.Reflection.FieldInfo _isChangePendingField;
        private static readonly System.Reflection.MethodInfo _writePostScriptMethod;
        private static readonly System.Reflection.MethodInfo _lockImplMethodInfo;
        private static readonly System.Reflection.FieldInfo _pInteropDeviceBitmapField;

        static D3DImageExtensions()
        {
            // Microsoft didn't make this one too easy - we have to use reflection to access some inner properties

            var type = typeof(System.Windows.Interop.D3DImage);
            _lockCountField = type.GetField("_lockCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            _canWriteField = type.GetField("_canWriteEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            _isDirtyField = type.GetField("_isDirty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            _subscribeToCommittingBatchMethod = type.GetMethod("SubscribeToCommittingBatch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            _isChangePendingField = type.GetField("_isChangePending", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            _writePostScriptMethod = type.GetMethod("WritePostscript", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            _lockImplMethodInfo = type.GetMethod("LockImpl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            _pInteropDeviceBitmapField = type.GetField("_pInteropDeviceBitmap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        }

        /// <summary>
        /// Native export that marks a dirty rectangle on the interop bitmap whose handle is read
        /// from _pInteropDeviceBitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wpfgfx_v0400.dll", EntryPoint = "InteropDeviceBitmap_AddDirtyRect")]
        private static extern int AddDirtyRectNative(int x, int y, int w, int h, System.Runtime.InteropServices.SafeHandle pInteropDeviceBitmap);


        #endregion





        /// <summary>
        /// Obtains exclusive lock on this D3DImage instance. Can throw a <see cref="T:System.Windows.Interop.D3DDeviceLost"/> exception in case the underlying d3d resources weren't ready or became lost.
        /// </summary>
        public static void LockEx(this System.Windows.Interop.D3DImage d3dImage)
        {
            // LockImpl with Duration.Forever waits with no timeout until the lock is obtained.
            _lockImplMethodInfo.Invoke(d3dImage, new object[] { System.Windows.Duration.Forever });
        }

        /// <summary>
        /// Releases exclusive lock on this D3DImage instance.
        /// </summary>
        public static void UnlockEx(this System.Windows.Interop.D3DImage d3dImage)
        {
            // Rebuilds unlocking by hand: decrement the count, subscribe to the committing batch
            // when the count reaches 0 and the image is dirty, then clear any pending change and
            // run WritePostscript. The count is a uint, so an UnlockEx without a matching LockEx
            // wraps it from 0 to 4294967295.
            var lockCount = (uint)_lockCountField.GetValue(d3dImage);
            var isDirty = (bool)_isDirtyField.GetValue(d3dImage);

            lockCount--;
            _lockCountField.SetValue(d3dImage, lockCount);

            if (isDirty && lockCount == 0)
                _subscribeToCommittingBatchMethod.Invoke(d3dImage, null);

            var isChangePending = (bool)_isChangePendingField.GetValue(d3dImage);
            if (isChangePending)
            {
                isChangePending = false;
                _isChangePendingField.SetValue(d3dImage, isChangePending);

                // The following makes sure that the image is not composited immediatelly. There is a thread synchonization problem
                // between MilCore.dll and WPF Presentation.Core.dll. The _isChangePendingField is updated from rendering thread,
                // but not as part of a rendering batch which is being send between threads. This then makes it seem as if currentImageField
                // hasn't been committed while the rendering operation is still updating.
                d3dImage.Dispatcher.Invoke(new Action(() => _writePostScriptMethod.Invoke(d3dImage, null)));
            }
        }

        /// <summary>
        /// To be called by owner of the underlying device only (i.e. not WPF).
        /// </summary>
        public static void AddDirtyRectEx(this System.Windows.Interop.D3DImage d3dImage, System.Windows.Int32Rect dirtyRect)
        {
            // The rectangle goes straight to the native call. Setting both flags afterwards lets
            // the next UnlockEx that brings the count to 0 subscribe to a batch and post the
            // change.
            var pInteropDeviceBitmap = (System.Runtime.InteropServices.SafeHandle)_pInteropDeviceBitmapField.GetValue(d3dImage);
            AddDirtyRectNative(dirtyRect.X, dirtyRect.Y, dirtyRect.Width, dirtyRect.Height, pInteropDeviceBitmap);

            _isChangePendingField.SetValue(d3dImage, true);
            _isDirtyField.SetValue(d3dImage, true);
        }

        /// <summary>
        /// Attempt to fix general lock failure (called when "LockFailed" gets invoked).
        /// </summary>
        public static void FixBrokenLocking(this System.Windows.Interop.D3DImage d3dImage)
        {
            // The constant is typed uint because FieldInfo.SetValue with a boxed int on a uint
            // field throws ArgumentException. The count is forced to 0 and the can-write event is
            // set, so waiting lockers can proceed.
            const uint zero = 0;
            _lockCountField.SetValue(d3dImage, zero);
            ((System.Threading.ManualResetEvent)_canWriteField.GetValue(d3dImage)).Set();
        }

        public static uint GetLockCount(this System.Windows.Interop.D3DImage d3dImage)
        {
            // The unboxing cast requires that the field holds a uint.
            return (uint)_lockCountField.GetValue(d3dImage);
        }
    }
}
