/*
 * Plays a sequence of image files as an animation. OnInitialize starts a long-running task that
 * asks the download service to prepare the sequence, then passes the result to the dispatcher
 * thread, where an ImageSequenceFrameHandler is built and the state becomes whichever playback
 * call was last made during loading (Play by default). In Play the component subscribes to
 * CompositionTarget.Rendering and advances a frame every few render ticks according to FrameRate;
 * HandleRender draws the current frame and, once the handler reports completion, pauses and raises
 * Ended. Before the handler exists, Play, Pause, Stop and TogglePlay only record the state to
 * apply on load.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using ZALVATRO.PlayerCache;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class ImageSequenceComponent : MediaComponent
    {
        #region Properties

        /// <summary>
        /// Path of the sequence as given to the download service; the constructor rejects null.
        /// </summary>
        protected string Path { get; }

        /// <summary>
        /// Not assigned until the sequence is loaded; after that, only the playback methods change
        /// it, and only while FrameHandler exists.
        /// </summary>
        protected ImageSequenceComponentState State { get; set; }

        /// <summary>
        /// The state to enter once loading finishes; the playback methods write here while
        /// FrameHandler is null.
        /// </summary>
        private ImageSequenceComponentState _stateOnLoad = ImageSequenceComponentState.Play;

        /// <summary>
        /// Applies the pending state without subscribing to rendering, so a caller entering Play
        /// must also call StartRendering.
        /// </summary>
        protected void SetStateToStateOnLoad()
        {
            State = _stateOnLoad;
        }
        /// <summary>
        /// Null until the loaded sequence is handed over on the dispatcher thread, and null again
        /// after Dispose; every member that uses it checks for null first.
        /// </summary>
        protected IAnimatedFrameHandler FrameHandler { get; set; }

        #endregion Properties

        #region Members

        public ImageSequenceComponent(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>
        /// Starts loading the image sequence on a background task, downloading it
        /// if it wasn't already in the cache.
        /// </summary>
        protected override void OnInitialize()
        {
            // LongRunning hints that this potentially slow download and unpack work should get its
            // own thread rather than a pool thread, keeping it off the UI thread.
            System.Threading.Tasks.Task.Factory.StartNew(LoadImageSequenceTask, null, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureArrangeHelper(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return MeasureArrangeHelper(finalSize);
        }

        private Size MeasureArrangeHelper(Size inputSize)
        {
            // Reports zero size until the frame dimensions are known.
            if (FrameHandler == null)
                return new Size(0, 0);

            var imageSize = new Size(FrameHandler.FrameWidth, FrameHandler.FrameHeight);
            var scaleFactor = Presentation.ComputeScaleFactor(inputSize, imageSize, Stretch, StretchDirection);
            return new Size(imageSize.Width * scaleFactor.Width, imageSize.Height * scaleFactor.Height);
        }

        public override bool IsLoading => State == ImageSequenceComponentState.Load;

        /// <summary>
        /// Any exception from preparation or validation is logged and reported through RaiseFailed,
        /// which moves to the dispatcher thread because this runs in the background.
        /// </summary>
        private void LoadImageSequenceTask(object arg)
        {
            try
            {
                LoadImageSequence();
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Error unpacking image sequence.", ex);
                RaiseFailed(ex);
            }
        }

        private void LoadImageSequence()
        {
            // Blocks this background thread while the download service prepares the sequence;
            // ImageSizeRetriever lets the service read each image's dimensions.
            var imageSequenceInfo = Signage.Settings.DownloadService.PrepareImageSequence(Path, TimeSpan.FromMinutes(2), new ImageSizeRetriever());

            // A null result, or a component disposed during the wait, ends loading silently, with
            // neither Failed nor Started raised.
            if (IsDisposed || imageSequenceInfo == null)
                return;

            if (!imageSequenceInfo.IsReady)
                throw new InvalidOperationException("ImageSequenceComponent: returned info was not ready.");

            if (!imageSequenceInfo.Files.Any())
                throw new ArgumentException("ImageSequenceComponent: returned info has no images.");
            
            // The handler creates a WriteableBitmap, which is tied to the thread that creates it,
            // so the result is passed to the dispatcher thread; the null-conditional skips the
            // call when there is no Dispatcher.
            Dispatcher?.BeginInvoke(new Action<ImageSequenceInfo>(HandleImageSequenceLoaded), imageSequenceInfo);
        }

        /// <summary>
        /// MaxPlayCount is pushed to the new handler before rendering starts, so a limit set during
        /// loading still applies; InvalidateMeasure then lets layout pick up the frame size. If
        /// creating the handler throws, Failed is raised and Started is not.
        /// </summary>
        private void HandleImageSequenceLoaded(ImageSequenceInfo info)
        {
            if (IsDisposed)
                return;
            try
            {
                FrameHandler = new ImageSequenceFrameHandler(info.Files, info.Width, info.Height);
                UpdateFrameHandlerMaxPlayCount();
                State = _stateOnLoad;
                if (State == ImageSequenceComponentState.Play) StartRendering();
                InvalidateMeasure();
                OnStarted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override int MaxPlayCount
        {
            set
            {
                // Forwards the limit to the handler when it exists; a value set during loading is
                // applied by HandleImageSequenceLoaded instead.
                base.MaxPlayCount = value;
                UpdateFrameHandlerMaxPlayCount();
            }
        }

        protected void UpdateFrameHandlerMaxPlayCount()
        {
            if (FrameHandler != null)
            {
                FrameHandler.MaxPlayCount = MaxPlayCount;
            }
        }

        protected void StartRendering()
        {
            // Each call adds another subscription, and each subscription would advance frames once
            // more per tick, so callers subscribe only when moving into Play from another state.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void StopRendering()
        {
            // Removing a handler that is not subscribed has no effect, which lets Stop and Pause
            // call this unconditionally.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        #endregion Members

        #region MediaComponent Implementation

        public override MediaComponentState CurrentState
        {
            get
            {
                switch (State)
                {
                    case ImageSequenceComponentState.Pause:
                        return MediaComponentState.Pause;
                    case ImageSequenceComponentState.Play:
                        return MediaComponentState.Play;
                    case ImageSequenceComponentState.Stop:
                        return MediaComponentState.Stop;
                    default:
                        // Load, and any state not listed above, map to Unknown.
                        return MediaComponentState.Unknown;
                }
            }
        }

        public override void Play()
        {
            if (IsDisposed) return;

            if (FrameHandler == null)
            {
                _stateOnLoad = ImageSequenceComponentState.Play;
                return;
            }

            // Play while already in Play does nothing, which also keeps rendering from being
            // subscribed twice.
            var state = State;
            switch (state)
            {
                case ImageSequenceComponentState.Pause:
                case ImageSequenceComponentState.Stop:
                    State = ImageSequenceComponentState.Play;
                    StartRendering();
                    break;
            }
        }

        /// <summary>
        /// Stop does not reset the frame position; it differs from Pause in that HandleRender draws
        /// nothing in the Stop state.
        /// </summary>
        public override void Stop()
        {
            if (IsDisposed) return;

            if (FrameHandler == null)
            {
                _stateOnLoad = ImageSequenceComponentState.Stop;
                return;
            }

            StopRendering();

            var state = State;
            switch (state)
            {
                case ImageSequenceComponentState.Play:
                case ImageSequenceComponentState.Pause:
                    State = ImageSequenceComponentState.Stop;
                    break;
            }
        }

        public override void Pause()
        {
            if (IsDisposed) return;

            if (FrameHandler == null)
            {
                _stateOnLoad = ImageSequenceComponentState.Pause;
                return;
            }

            StopRendering();

            // Only Play becomes Pause; from Stop the state stays Stop, though rendering is still
            // unsubscribed.
            if (State == ImageSequenceComponentState.Play)
            {
                State = ImageSequenceComponentState.Pause;
            }
        }

        public override void TogglePlay()
        {
            if (IsDisposed) return;

            if (FrameHandler == null)
            {
                // Before loading this flips the pending state, treating Stop as not playing, so a
                // pending Stop toggles to Play.
                switch (_stateOnLoad)
                {
                    case ImageSequenceComponentState.Pause:
                    case ImageSequenceComponentState.Stop:
                        _stateOnLoad = ImageSequenceComponentState.Play;
                        break;
                    case ImageSequenceComponentState.Play:
                        _stateOnLoad = ImageSequenceComponentState.Pause;
                        break;
                }
                return;
            }

            var state = State;
            switch (state)
            {
                // After loading, Stop also resumes through Play, which resubscribes to rendering.
                case ImageSequenceComponentState.Pause:
                case ImageSequenceComponentState.Stop:
                    Play();
                    break;
                case ImageSequenceComponentState.Play:
                    Pause();
                    break;
            }
        }

        public override void SeekTo(TimeSpan position)
        {
            Logging.Logger.Warn("SeekTo is not currently supported for image sequences.");
        }

        public override void SeekBy(TimeSpan position)
        {
            Logging.Logger.Warn("SeekBy is not currently supported for image sequences.");
        }

        #endregion MediaComponent Implementation


        /// <summary>
        /// Reads image dimensions through the GDI helper in UiUtil and returns them as a SizeI for
        /// the download service.
        /// </summary>
        private class ImageSizeRetriever : IImageSizeRetriever
        {
            public SizeI GetImageDimensions(string imagePath)
            {
                UiUtil.GetImageDimensionsGdi(imagePath, out var width, out var height);
                return new SizeI(width, height);
            }
        }

        #region Frame Updating

        /// <summary>
        /// Counts render ticks modulo the tick interval computed below; a frame advances only on
        /// ticks where it is zero.
        /// </summary>
        private int _renderCount;
        
        protected virtual void HandleCompositionTargetRendering()
        {
            if (IsDisposed || FrameHandler == null)
                return;

            if (State == ImageSequenceComponentState.Play && !FrameHandler.IsComplete)
            {
                // AdvanceFrame returns false while buffers are still loading, so the view is
                // invalidated only when a renderable frame is current.
                if (_renderCount == 0)
                {
                    if (FrameHandler.AdvanceFrame())
                    {
                        InvalidateVisual();
                    }
                }

                // This is completely empirical, and should really be based on the
                // refresh rate of the monitor.
                // For instance, presumably a 60 Hz monitor will always call this
                // method 60 times per second.

                // Anyway, the math ensures that we update the frame 30 times per second, or some other
                // fraction of 60, so that we are not called overly frequently.

                // A potential drawback here is that this might update the image before the
                // transition in has finished.

                var effectiveRefreshRate = 60/(int) FrameRate;
                // Example: if (int)FrameRate is 15, the interval is 60/15 = 4, so _renderCount
                // cycles 0,1,2,3 and a frame advances on every fourth tick. The counter moves only
                // while playing and not complete, so a pause freezes it mid-cycle.
                _renderCount = (_renderCount + 1) %effectiveRefreshRate;
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            HandleCompositionTargetRendering();
        }

        /// <summary>
        /// Draws only in Pause or Play, and only when the current buffer's copy succeeds; the
        /// return value tells whether a frame was drawn.
        /// </summary>
        protected override bool HandleRender(DrawingContext dc)
        {
            if (IsDisposed || FrameHandler == null)
                return false;

            bool handled = false;
            if (State == ImageSequenceComponentState.Pause || State == ImageSequenceComponentState.Play)
            {
                if (FrameHandler.TryGetCurrentFrame(out var imageSource))
                {
                    dc.DrawImage(imageSource, new Rect(RenderSize));
                    handled = true;
                }
            }

            // When the handler reports completion during Play, Pause unsubscribes from rendering
            // and Ended is queued rather than raised in the middle of rendering.
            if (State == ImageSequenceComponentState.Play && FrameHandler.IsComplete)
            {
                Pause();
                RaiseEnded();
            }

            return handled;
        }

        #endregion Frame Updating

        #region Event Handling
        
        /// <summary>
        /// Queues OnEnded on the dispatcher, so Ended subscribers run after the current render pass
        /// rather than inside it.
        /// </summary>
        protected void RaiseEnded()
        {
            var d = Dispatcher;
            d?.BeginInvoke(new Action<EventArgs>(OnEnded), EventArgs.Empty);
        }

        #endregion Event Handling

        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                // Stop runs first to unsubscribe from rendering while FrameHandler is still set.
                // The handler is then cleared before it is disposed, so any code that checks
                // FrameHandler afterwards sees null rather than a disposed handler.
                Stop();
                var disposable = FrameHandler as IDisposable;
                FrameHandler = null;
                disposable?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Cleanup
    }
}
