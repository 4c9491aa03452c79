/*
 * Presents video frames that an out-of-process movie COM server renders into shared Direct3D 9
 * render targets, by wrapping each shared surface in a WPF D3DImage and drawing the latest one.
 * After a file is rendered, the render targets are queried and one D3DImage is built per surface.
 * A dynamic-format-change event handed to the server makes Render rebuild them. A
 * SharedTextureFrameWorker thread sets an auto-reset event for each finished frame; the
 * composition-target tick polls it and invalidates the visual, and Render draws the surface staged
 * earlier, then stages the server's newest frame for the next pass. Statistics gathered along the
 * way are logged when the movie ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;

using ZalvaTro.Contracts;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;

namespace ZalvaTro.PlayerViewWpf.Video
{
    internal class SharedTextureComServerRenderer : ComServerRenderer
    {
        /// <summary>
        /// Sent to the COM server in CreateTextureRenderView; the count the server reports is read
        /// back separately into _surfaceCount by InitializeD3DImages.
        /// </summary>
        const int REQUESTED_RENDER_TARGET_COUNT = 1;

        /// <summary>
        /// Set from the worker thread for each finished frame and polled with a zero timeout on the
        /// UI tick; being auto-reset, each poll that sees it also clears it, so several frames
        /// finished between two ticks count as one.
        /// </summary>
        private readonly AutoResetEvent _workerFrameCompleteEvent = new AutoResetEvent(false);
        /// <summary>
        /// Its raw handle is given to the COM server to signal on a format change; being
        /// manual-reset it stays signaled, so every Render call rebuilds the images until
        /// InitializeD3DImages resets it.
        /// </summary>
        private readonly ManualResetEvent _dynamicFormatChangeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Guards building, rebuilding and disposing _sharedTextureInfoArray; per-surface staging
        /// in UpdateD3DImageBuffer locks the entry's own Lock object instead.
        /// </summary>
        private readonly object _lock = new object();
        private SharedTextureFrameWorker _worker;

        //Private state data
        private SharedTextureInfo[] _sharedTextureInfoArray;
        /// <summary>
        /// Index of the surface most recently staged into its D3DImage; -1 means nothing has been
        /// staged yet, which makes Render try to stage before drawing.
        /// </summary>
        private int _lastSuccessfulRenderTargetIndex = -1;
        /// <summary>
        /// Server frame number last staged; when GetLastRenderTargetIndex repeats it, the surface
        /// is not staged again. Its final value is logged as the server's frame total.
        /// </summary>
        private int _lastZalvaTroMoviePlayerFrameDrawn = -1;
        /// <summary>
        /// Counts draws made by Render; logged when the movie ends.
        /// </summary>
        private int _totalCPFramesDrawn;

        /// <summary>
        /// Filled through ref by GetRenderTargetCount; a value below one leaves the images unbuilt.
        /// </summary>
        private uint _surfaceCount;

        //Stats data
        private readonly ComServerRendererStatistics _stats = new ComServerRendererStatistics();

        #region Structures

        /// <summary>
        /// Per-surface state. As a struct it is copied on read, so code that changes an entry
        /// either writes the copy back into the array or assigns through the array element
        /// directly.
        /// </summary>
        private struct SharedTextureInfo
        {
            /// <summary>
            /// Per-surface lock taken by UpdateD3DImageBuffer while it stages into this entry or
            /// replaces its image.
            /// </summary>
            public object Lock;
            public D3DImage d3DImage;
            /// <summary>
            /// Surface address written by DirectX9Helper and given to the D3DImage as its back
            /// buffer.
            /// </summary>
            public ulong backbufferAddress;
            /// <summary>
            /// Set when a frame is staged into this surface; cleared after Render draws it or when
            /// the strike rule replaces the image.
            /// </summary>
            public bool Full;
            /// <summary>
            /// Consecutive D3DImage lock timeouts on this surface; reset on a successful stage, and
            /// the fourth timeout in a row triggers EngageThreeStrikesRule.
            /// </summary>
            public int StrikeCount;
        }

        #endregion Structures

        #region Contructor
        public SharedTextureComServerRenderer(FrameworkElement owner) : base(owner)
        {
        }
        #endregion Contructor;

        #region ComServerRenderer Implementation: Initialization

        /// <summary>
        /// Base initialization runs first, then the render-target count and the color key settings
        /// are sent to the COM server.
        /// </summary>
        protected override void HandleInitialize()
        {
            base.HandleInitialize();
            CreateTextureRenderView();
        }

        private bool CreateTextureRenderView()
        {
            MovieComServer.RequestRenderTargetCount(REQUESTED_RENDER_TARGET_COUNT);
            CheckForColorKey();
            return true;
        }

        private void CheckForColorKey()
        {
            // Nothing is sent while color keying is off; otherwise the key color is packed into a
            // uint and sent with both tolerances.
            if (ColorKeyEnable)
            {
                var colorKey = ColorUtil.ColorToUint(ColorKeyColor);
                MovieComServer.SetColorKey(ColorKeyEnable, colorKey, ColorKeyTolerance,
                                            PremulAlphaTolerance);
            }
        }

        protected void SetDynamicFormatChangeEvent()
        {
            // The handle value only has meaning inside this process, so the process id is sent
            // along with it.
            MovieComServer.SetDynamicFormatChangeEvent((uint)Process.GetCurrentProcess().Id, (ulong)_dynamicFormatChangeEvent.SafeWaitHandle.DangerousGetHandle());
        }

        protected bool DynamicFormatChangeOccurred()
        {
            // A zero timeout polls without blocking; this call does not clear the manual-reset
            // event.
            return _dynamicFormatChangeEvent.WaitOne(0);
        }

        protected override void HandleFileRendered()
        {
            SetDynamicFormatChangeEvent();
            InitializeD3DImages();
            // A failing HRESULT from either fade call becomes an exception that is only logged; if
            // the fade-in throws, the fade-out is not sent.
            try {
                ApplyFadeIn();
                ApplyFadeOut();
            }
            catch (Exception ex) {
                Logging.Logger.Error("SharedTextComServerRenderer: error applying fade-in.", ex);
            }
        }

        void ApplyFadeIn()
        {
            if (Fader.HasFadeIn) {
                // The duration is sent as milliseconds truncated to uint, e.g. 1.5 s becomes 1500;
                // transparent black and white go over as packed colors.
                Marshal.ThrowExceptionForHR(MovieComServer.SetFadeIn((uint)Fader.FadeInDuration.TotalMilliseconds,
                    ColorUtil.ColorToUint(TransparentBlack), ColorUtil.ColorToUint(Colors.White)));
            }
        }

        void ApplyFadeOut()
        {
            if (Fader.HasFadeOut) {
                // Only transparent black is passed as a color for the fade-out.
                Marshal.ThrowExceptionForHR(MovieComServer.SetFadeOut((uint)Fader.FadeOutDuration.TotalMilliseconds,
                    ColorUtil.ColorToUint(TransparentBlack)));
            }
        }

        Color TransparentBlack {
            get {
                // All four channels are zero, so the color is fully transparent black.
                return Color.FromArgb(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Create the D3DImages that we will blit into
        /// from rendertargets that are shared by ZalvaTroMoviePlayerLib
        /// </summary>
        private unsafe void InitializeD3DImages()
        {
            //Get dimensions of the render targets
            MovieComServer.GetRenderTargetInfo(out uint width, out uint height, out int pitch, out uint d3dFormat);
            // With fewer than one surface the method returns before touching the array, so the
            // format-change event is not reset either.
            MovieComServer.GetRenderTargetCount(ref _surfaceCount);
            if (_surfaceCount < 1)
            {
                return;
            }

            NaturalVideoWidth = width;
            NaturalVideoHeight = height;

            // The owner's window handle, cast to uint, is passed to DirectX9Helper for every
            // surface.
            var handle = (uint)UtilWpf.Presentation.HandleFromVisual(Owner);

            lock (_lock)
            {
                // A new array replaces any earlier one under _lock; Render and
                // UpdateD3DImageBuffer read the field without taking this lock.
                _sharedTextureInfoArray = new SharedTextureInfo[_surfaceCount];
                uint i;
                for (i = 0; i < _surfaceCount; i++)
                {
                    // Copy of the struct element; it is filled in and written back at the end of
                    // the loop body.
                    var info = _sharedTextureInfoArray[i];
                    info.Lock = new object();

                    lock (info.Lock)
                    {
                        //Create a D3DImage that we can blit into
                        info.d3DImage = new D3DImage();

                        ulong rtHandle = 0;
                        // Server-side handle of surface i; zero aborts the whole build with an
                        // exception, leaving later entries at their default values.
                        MovieComServer.GetRenderTargetHandle(i, ref rtHandle);
                        if (rtHandle == 0)
                        {
                            throw new InvalidOperationException("MovieComServer.GetRenderTargetHandle returned null handle.");
                        }

                        ulong backbufferAddress;
                        // DirectX9Helper receives the server handle and the window handle and
                        // writes the surface address through the pointer; taking that address is
                        // why the method is unsafe.
                        var didCreateTexture = DirectX9Helper.CreateSharedRenderTarget(i,
                            width,
                            height,
                            d3dFormat,
                            pitch,
                            handle,
                            rtHandle,
                            &backbufferAddress);

                        if (!didCreateTexture)
                        {
                            throw new InvalidOperationException(
                                    "SharedTextureComServerRenderer: Failed to create render target.");
                        }

                        if (Logging.IsDebugEnabled)
                        {
                            Logging.Logger.Debug(TexInfo(i, width, height, d3dFormat, pitch, handle, rtHandle, backbufferAddress));
                        }

                        //Set the new texture as the back buffer of the d3dImage
                        var image = info.d3DImage;

                        info.backbufferAddress = backbufferAddress;

                        // D3DImage only accepts SetBackBuffer between Lock and Unlock.
                        info.d3DImage.Lock();
                        info.d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, (IntPtr)backbufferAddress);
                        info.d3DImage.Unlock();

                        // Writes the filled copy back; without this the array entry would keep its
                        // default values.
                        _sharedTextureInfoArray[i] = info;
                    }
                }
                // A pending format change is cleared only after every surface has been built.
                _dynamicFormatChangeEvent.Reset();
            }
        }

        /// <summary>
        /// Formats one debug line per surface; it is only called when debug logging is on.
        /// </summary>
        string TexInfo(uint index, uint width, uint height, uint d3dformat, int pitch, uint windowHandle, ulong rtHandle,
                        ulong backbufferAddress)
        {
            return $"Shared texture created: Index:{index},\tWidth:{width},\tHeight:{height},\tD3D Format:{d3dformat},\tPitch:{pitch},\tWindow Handle:{windowHandle},\tRender Target Handle:{rtHandle},\tBackbuffer Address:{backbufferAddress}\r\n";
        }

        #endregion ComServerRenderer Implementation: Initialization

        #region ComServerRenderer Implementation: VideoAccelerated specific

        protected override void HandleCompositionTargetRendering(bool wasFrameLoaded)
        {
            // Ticks without a newly completed frame do nothing.
            if (!wasFrameLoaded)
            {
                return;
            }
            UpdateFaderState();

            // The first frame only raises FirstFrameLoaded, posted asynchronously to the
            // dispatcher; later frames invalidate the visual so that WPF calls Render.
            if (IsFirstFrameLoaded)
            {
                InvalidateVisual();
            }
            else
            {
                IsFirstFrameLoaded = true;
                Dispatcher.BeginInvoke(new Action(RaiseFirstFrameLoaded));
            }
        }

        /// <summary>
        /// Detaches the back buffers under _lock before DirectX9Helper releases them, then
        /// rebuilds. A failure during teardown is logged, and the rebuild still runs.
        /// </summary>
        private void ReinitializeD3DImages()
        {
            try
            {
                lock (_lock)
                {
                    if (_sharedTextureInfoArray != null)
                    {
                        //Null out the Dx pointers to the d3dImage backbuffers prior to close of DirectX device
                        foreach (var info in _sharedTextureInfoArray)
                        {
                            var image = info.d3DImage;
                            if (image != null)
                            {
                                image.Lock();
                                image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                                image.Unlock();
                            }
                            var mInfo = info;

                            mInfo.d3DImage = null;
                            mInfo.backbufferAddress = 0;
                            mInfo.Lock = null;
                        }
                        _sharedTextureInfoArray = null;
                        DirectX9Helper.ReleaseImageBackBuffers();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("SharedTextureComServerRenderer: Error disposing of unmanaged D3DImage textures.", ex);
            }

            // Runs outside the try and outside _lock; InitializeD3DImages takes the lock itself.
            InitializeD3DImages();
        }

        protected override void OnFirstFrameLoaded(EventArgs e)
        {
            base.OnFirstFrameLoaded(e);
        }

        /// <summary>
        /// Render the video frames using one or more D3DImages that get blitted into
        /// from rendertargets that are shared by ZalvaTroMoviePlayer
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public override bool Render(DrawingContext dc)
        {
            if (IsDisposed)
            {
                return false;
            }

            // Before the first successful stage there is nothing to draw, so staging is tried
            // first.
            if (_lastSuccessfulRenderTargetIndex < 0)
            {
                UpdateD3DImageBuffer();
            }

            // Checked on every call; a rebuild replaces the array but leaves the last staged index
            // and frame number as they were.
            if (DynamicFormatChangeOccurred())
            {
                ReinitializeD3DImages();
            }

            if (_sharedTextureInfoArray == null)
            {
                return false;
            }

            // Draws the surface staged on an earlier call, or just above, then stages the newest
            // server frame for the next call. Example: the server reports index 0 and frame 10,
            // which is staged; the next Render draws surface 0, then stages frame 11 if the server
            // has finished it.
            var idx = _lastSuccessfulRenderTargetIndex;
            try
            {
                if (idx >= 0)
                {
                    var image = _sharedTextureInfoArray[idx].d3DImage;
                    if (image != null)
                    {
                        RenderImage(image, dc);
                        // Marks the drawn surface as consumed.
                        _sharedTextureInfoArray[idx].Full = false;
                        _totalCPFramesDrawn++;
                    }
                }
                // Returns whether staging succeeded; a repeated frame still counts as success.
                return UpdateD3DImageBuffer();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Catching unhandled exception while trying to draw d3dImage in SharedTextureComServerRenderer.", ex);
            }
            // Drawing errors are logged and still reported as true.
            return true;
        }

        private void RenderImage(D3DImage image,DrawingContext dc)
        {
            bool wasAlignmentApplied = ApplyAlignment(dc);
            // The D3DImage fills RenderSize inside the translation pushed by ApplyAlignment.
            dc.DrawImage(image, new Rect(RenderSize));
            if (wasAlignmentApplied)
            {
                dc.Pop();
            }
        }

        private bool ApplyAlignment(DrawingContext dc)
        {
            var renderPosition = RenderLocation;
            // Always pushes an offset to RenderLocation and returns true, so RenderImage always
            // pops it.
            dc.PushTransform(new TranslateTransform(renderPosition.X, renderPosition.Y));
            return true;
        }


        /// <summary>
        ///     Attempts to update the D3DImage buffer to contain the most recently generated and marked for locking RenderTarget
        /// </summary>
        /// <returns>
        ///     true if buffer was updated
        /// </returns>
        private bool UpdateD3DImageBuffer()
        {
            try
            {
                // The server reports the surface it finished last and that frame's number; a
                // negative index means no surface is ready.
                MovieComServer.GetLastRenderTargetIndex(out var lastIdx, out var zalvaTroMoviePlayerFrameNum);
                if (lastIdx < 0)
                {
                    _stats.RecordInvalidRenderTargetIndex();
                    return false;
                }

                if (_sharedTextureInfoArray == null)
                {
                    return false;
                }
                // The entry's own lock keeps staging and the strike rule for one surface from
                // running at the same time.
                lock (_sharedTextureInfoArray[lastIdx].Lock)
                {
                    var image = _sharedTextureInfoArray[lastIdx].d3DImage;
                    var newBackBufferAddress = _sharedTextureInfoArray[lastIdx].backbufferAddress;

                    if (image == null)
                    {
                        return false;
                    }

                    //Play it safe and check that this is not a new frame that we have already drawn
                    if (_lastZalvaTroMoviePlayerFrameDrawn != zalvaTroMoviePlayerFrameNum)
                    {
                        // A nonzero lock count at this point is recorded in the stats and passed
                        // to FixBrokenLocking before the timed lock below.
                        if (image.GetLockCount() != 0)
                        {
                            _stats.RecordFrontBufferUnavailable();
                            image.FixBrokenLocking();
                        }
                        
                        // Waits at most 5 ms for the D3DImage lock; on a timeout the frame is not
                        // staged and the surface gets a strike.
                        if (image.TryLock(TimeSpan.FromMilliseconds(5)))
                        {
                            // Points the image at its shared surface with software fallback
                            // enabled; marking the whole surface dirty makes WPF take up the new
                            // contents.
                            image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, (IntPtr)newBackBufferAddress, true);
                            image.AddDirtyRect(new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight));
                            image.UnlockEx();

                            // Records the staged surface and frame so that Render draws this
                            // surface and the same frame is not staged twice.
                            _sharedTextureInfoArray[lastIdx].Full = true;
                            _lastSuccessfulRenderTargetIndex = lastIdx;
                            _lastZalvaTroMoviePlayerFrameDrawn = zalvaTroMoviePlayerFrameNum;
                            _sharedTextureInfoArray[lastIdx].StrikeCount = 0;
                        }
                        else
                        {
                            _stats.RecordLockTimeout();
                            _sharedTextureInfoArray[lastIdx].StrikeCount++;
                            // The count is reset on every success, so only consecutive timeouts
                            // add up: three leave it at 3, and the fourth makes it 4 and replaces
                            // the image.
                            if (_sharedTextureInfoArray[lastIdx].StrikeCount > 3)
                            {
                                EngageThreeStrikesRule(lastIdx);
                            }
                        }
                    }
                }

                // Also true when the frame repeated or the lock timed out.
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unknown exception trying to copy texture bot backbuffer of d3dimage", ex);
                // Any exception during staging is logged and reported as false.
                return false;
            }
        }


        #endregion ComServerRenderer: VideoAccelerated specific

        #region WpfMovieRenderView Implementation

        protected override void OnMovieEnded(ContentManager.Util.FieldEventArgs<bool> e)
        {
            // Frame totals and the path are put into the stats and logged before the base handles
            // the end of the movie.
            _stats.RecordTotalZalvaTroMoviePlayerFramesDrawn(_lastZalvaTroMoviePlayerFrameDrawn);
            _stats.RecordTotalContentPlayerFramesDrawn(_totalCPFramesDrawn);
            _stats.Path = Path;
            _stats.WriteToLog();
            base.OnMovieEnded(e);
        }

        #endregion WpfMovieRenderView Implementation


        #region MovieRenderView implementation

        protected override void StartListeningForFrames()
        {
            // Only one worker exists at a time; it waits on the base class's frame and
            // movie-complete events and calls back on its own thread.
            if (_worker == null)
            {
                _worker = new SharedTextureFrameWorker(_frameCompleteEvent,_movieCompleteEvent);
                _worker.Start(Worker_FrameComplete, Worker_VideoComplete);
            }
            base.StartListeningForFrames();
        }

        protected override void StopListeningForFrames()
        {
            // The base stops first, then the worker thread is stopped and dropped, so a later
            // StartListeningForFrames creates a new one.
            base.StopListeningForFrames();
            DisposeWorker();
        }

        protected override void HandleCompositionTargetRendering()
        {
            // The zero-timeout poll clears the worker's signal, so each batch of completed frames
            // leads to one render pass.
            HandleCompositionTargetRendering(_workerFrameCompleteEvent.WaitOne(0));
        }

        private void Worker_FrameComplete()
        {
            // Runs on the worker thread and only sets the event; all D3DImage work stays on the UI
            // thread.
            _workerFrameCompleteEvent.Set();
        }

        private void Worker_VideoComplete()
        {
            // Runs on the worker thread, so end-of-movie handling is posted to the dispatcher.
            Dispatcher.BeginInvoke(new Action(HandleMovieEnded));
        }

        #endregion MovieRenderView implementation

        /// <summary>
        /// Replaces a surface's D3DImage after four consecutive lock timeouts with a new image of
        /// the same pixel size and no back buffer; the next successful stage sets the back buffer
        /// on the new image. The entry's Lock object and backbufferAddress are kept.
        /// </summary>
        private void EngageThreeStrikesRule(int bufferIndex)
        {
            if (bufferIndex >= _sharedTextureInfoArray.Length)
            {
                Logging.Logger.Error($"Attempting to engage d3dImage Three Strikes Rule on an invalid buffer index. Index:{bufferIndex}\tCount:{_sharedTextureInfoArray.Length}");
                return;
            }
            var info = _sharedTextureInfoArray[bufferIndex];
            info.Full = false;
            var width = info.d3DImage.PixelWidth;
            var height = info.d3DImage.PixelHeight;
            info.d3DImage = new D3DImage(width, height);
            info.StrikeCount = 0;
            // The struct copy is written back so the array holds the new image and the reset
            // count.
            _sharedTextureInfoArray[bufferIndex] = info;
        }

        #region IDisposable Methods
        protected override void Dispose(bool disposing)
        {
            // Repeat calls return at once.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The worker is stopped first, so no more frame callbacks arrive while the images
                // are torn down.
                DisposeWorker();
                try
                {
                    lock (_lock)
                    {
                        if (_sharedTextureInfoArray != null)
                        {
                            //Null out the Dx pointers to the d3dImage backbuffers prior to close of DirectX device
                            foreach (var info in _sharedTextureInfoArray)
                            {
                                var image = info.d3DImage;
                                if (image != null)
                                {
                                    image.Lock();
                                    image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                                    image.Unlock();
                                }
                                var mInfo = info;

                                mInfo.d3DImage = null;
                                mInfo.backbufferAddress = 0;
                                mInfo.Lock = null;
                            }
                            _sharedTextureInfoArray = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("SharedTextureComServerRenderer: Error disposing of unmanaged D3DImage textures.", ex);
                }
            }

            // Base disposal runs on both the disposing and the finalizer paths.
            base.Dispose(disposing);
        }

        private void DisposeWorker()
        {
            try
            {
                // The field is cleared before Dispose, so a second call, from
                // StopListeningForFrames or Dispose, finds null and does nothing.
                var worker = _worker;
                _worker = null;
                if (worker != null)
                {
                    worker.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("SharedTextureComServerRenderer: Error disposing of frame worker thread.", ex);
            }
        }
        #endregion IDisposable Methods
    }
}
