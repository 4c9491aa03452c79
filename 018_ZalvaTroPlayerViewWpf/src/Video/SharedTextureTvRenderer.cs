using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading;
using System.Runtime.InteropServices;
using ContentManager.Util;

namespace ZalvaTro.PlayerViewWpf.Video
{
    /// <summary>
    /// Renders content of the shared texture as a D3DImage.
    /// </summary>
    internal class SharedTextureTvRenderer : ComServerRenderer
    {
        /// <summary>
        /// Represents data associated with a shared texture.
        /// </summary>
        private struct SharedTextureInfo
        {
            /// <summary>
            /// Lock for this render target
            /// </summary>
            public object Lock;
            /// <summary>
            /// Represents a surface that can holds the content of the shared texture.
            /// </summary>
            public D3DImage d3DImage;

            /// <summary>
            /// Gets or sets the shared texture surface.
            /// </summary>
            public ulong backbufferAddress;

            /// <summary>
            /// Indicates that the buffer has been fully written.
            /// </summary>
            public bool Full;

            /// <summary>
            /// Indicates how many times d3dImage lock wasn't available
            /// </summary>
            public int StrikeCount;
        }

        /// <summary>
        /// The thread/loop that frame complete and movie complete waits for
        /// </summary>
        protected Thread _frameCompleteThread;
        /// <summary>
        /// This count is sent to the TV server in CreateTextureRenderView; the server decides the
        /// actual count, which is read back into _surfaceCount.
        /// </summary>
        private const int REQUESTED_RENDER_TARGET_COUNT = 1;
        protected bool _isListeningForFrames;
        private Size _finalSize;
        /// <summary>
        /// Null until InitializeD3DImages runs and after a reinitialize or dispose; every reader
        /// has to check for null.
        /// </summary>
        private SharedTextureInfo[] _sharedTextureInfoArray = null;
        private int _totalCPFramesDrawn;
        /// <summary>
        /// Number of render targets reported by the COM server.
        /// </summary>
        private uint _surfaceCount;


        /// <summary>
        /// Indicates whether WaitForFrameComplete thread should exit.
        /// </summary>
        protected AutoResetEvent _frameTransferThreadExitRequest = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// The Set and Reset calls are manual, so a format change stays pending until Render
        /// handles it on the UI thread.
        /// </summary>
        private readonly ManualResetEvent _dynamicFormatChangeEvent = new ManualResetEvent(false);

        /// <summary>
        /// Gets the AspectRatio of the natural video dimensions.
        /// </summary>
        public double AspectRatio
        {
            get; private set;
        }

        /// <summary>
        /// Guards replacing _sharedTextureInfoArray and swapping the frame-thread fields; each
        /// element also has its own Lock for buffer updates.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Index of last valid/successful render target
        /// </summary>
        private int _lastSuccessfulRenderTargetIndex = -1;
        /// <summary>
        /// The last ZalvaTroMoviePlayer frame drawn so we don't draw the same frame again.
        /// </summary>
        private int _lastZalvaTroMoviePlayerFrameDrawn = -1;
        /// <summary>
        /// Keeps the event handle from being passed to the server more than once.
        /// </summary>
        private bool _frameCompleteRegistered;

        /// <summary>
        /// Collects performance statistics for ComServerRenderer operations.
        /// </summary>
        private readonly ComServerRendererStatistics _stats = new ComServerRendererStatistics();


        /// <summary>
        /// Initializes a new instance of the SharedTextureComServerRenderer class.
        /// </summary>
        /// <param name="owner">Owner of the renderer.</param>
        public SharedTextureTvRenderer(FrameworkElement owner) : base(owner)
        {
        }

        /// <summary>
        /// Initialize interfaces.
        /// </summary>
        public override void Initialize()
        {
            // Create COM server.
            TvComServer = new ZalvaTroTvCapLib.CaptureClass();
            // The watchdog is started against the new server before the DirectX helper exists and
            // is disposed in TunerDispose.
            _tVWatchdog = new ZalvaTro.PlayerViewWpf.TV.TvWatchdog(TvComServer);
            _tVWatchdog.Start();
            DirectX9Helper = new DirectX9Helper();           
            DirectX9Helper.Initialize();

            // Finish initializing.
            HandleInitialize();      
        }

        /// <summary>
        /// Initialize interfaces.
        /// </summary>
        protected override void HandleInitialize()
        {
            base.HandleInitialize();
            // Placeholder ratio (about 16:9) kept until InitializeD3DImages reads the real width
            // and height from the server.
            AspectRatio = 1.778;

            CreateTextureRenderView();
        }

        /// <summary>
        /// Creates the texture render view.
        /// </summary>
        private bool CreateTextureRenderView()
        {
            //Signal to COM server how many render targets you need
            TvComServer.RequestRenderTargetCount(REQUESTED_RENDER_TARGET_COUNT);    

            // Always true, because the real count isn't known until GetRenderTargetCount after a
            // file is rendered.
            return true;
        }

        /// <summary>
        /// Handles the event that occurs when the media file has been rendered.
        /// </summary>
        protected override void HandleFileRendered()
        {
            // Update d3d images.
            InitializeD3DImages();


            // Handle fade in and fade out.
            try
            {
                // Fade failures are only logged, so a fade problem never stops playback.
                ApplyFadeIn();
                ApplyFadeOut();
            }
            catch (Exception ex) { Logging.Logger.Error("SharedTextComServerRenderer: error applying fade-in.", ex); }

        }

        // Gets D3DImage effect(s) for fade in transition.
        private void ApplyFadeIn()
        {
            if (Fader.HasFadeIn)
            {             
            }

        }                      

        // Gets D3DImage effect(s) for fade out transition.
        private void ApplyFadeOut()
        {
            if (Fader.HasFadeOut)
            {
            }
        }

        private Color TransparentBlack
        {
            get { return Color.FromArgb(0, 0, 0, 0); }
        }

        /// <summary>
        /// Reinitializes list of D3DImages to be used for rendering
        /// </summary>
        private unsafe void InitializeD3DImages()
        {
            uint width, height, format;
            int pitch;

            //Ask renderer about config info that will be used to create each shared texture/render target
            TvComServer.GetRenderTargetInfo(out width, out height, out pitch, out format);

            //Make sure wpf animation constraints in the MP4 Player can fit the new content
            AspectRatio = (double)width / (double)height;
            // Set before RearrangeSize so the layout pass uses the new dimensions.
            NaturalVideoWidth = width;
            NaturalVideoHeight= height;

            // Arranges again with the last size given to Arrange, so a new aspect ratio takes
            // effect without a layout pass from the parent.
            RearrangeSize();

            //Ask renderer about number of render targets
            TvComServer.GetRenderTargetCount(ref _surfaceCount); //ex: 1 for Hap, 3 for jpeg2000

            //If not movie loaded yet, return
            if (_surfaceCount == 0)
                return;

            //Get HWND for a possible fallback
            uint owningHWND = (uint)UtilWpf.Presentation.HandleFromVisual(Owner);
            
            //write access to _sharedTextInfoArray could happen if the renderer sends a new frameComplete event with
            //a different render target index thatn the one displayed by WPF
            lock (_lock)
            {
                // The new array replaces the old one while _lock is held, so a reinitialize or
                // dispose never sees it half built.
                _sharedTextureInfoArray = new SharedTextureInfo[_surfaceCount];

                //For each render target (shared texture) ask the DirectX9 server to create one
                for (uint i = 0; i < _surfaceCount; ++i)
                {              
                    _sharedTextureInfoArray[i].Lock = new object();
                    lock (_sharedTextureInfoArray[i].Lock)
                    {
                        _sharedTextureInfoArray[i].d3DImage = new System.Windows.Interop.D3DImage();
                        
                        ulong sharedTextureHandle = 0;
                        
                        TvComServer.GetRenderTargetHandle(i, ref sharedTextureHandle);
                        // A zero handle means the server has no texture to share, so it fails
                        // instead of building an empty surface.
                        if (sharedTextureHandle == 0)
                        {
                            throw new InvalidOperationException("TVvomServer.GetRenderTargetHandle returned null handle.");
                        }          
                        
                        UInt64 bboff;
                        // The helper opens the server's shared texture and writes the address of
                        // the surface that backs it into bboff.
                        if (!DirectX9Helper.CreateSharedRenderTarget(i, width, height, format, pitch,
                                                            owningHWND,
                                                            sharedTextureHandle,
                                                            &bboff))
                        {
                            throw new InvalidOperationException("SharedTextureTvRenderer: Failed to create render target.");
                        }

                        string debugInfo = string.Format("Shared texture created: Index:{0},\tWidth:{1},\tHeight:{2},\tD3D Format:{3},\tPitch:{4},\tWindow Handle:{5},\tRender Target Handle:{6},\tBackbuffer Address:{7}\r\n",
                                            i, width, height, format, pitch, owningHWND, sharedTextureHandle, bboff);                        

                        Logging.Logger.Debug(debugInfo);


                        D3DImage image = _sharedTextureInfoArray[i].d3DImage;
                        _sharedTextureInfoArray[i].backbufferAddress = bboff;
                        // SetBackBuffer is only allowed while the D3DImage is locked.
                        image.Lock();
                        image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, (IntPtr)bboff);
                        image.Unlock();
                    }
                }
            }
        }

        /// <summary>
        /// On each animation frame.
        /// </summary>
        protected override void HandleCompositionTargetRendering(bool wasFrameLoaded)
        { 
            // Only frames that were actually loaded update the fader and the first-frame flag.
            if (!wasFrameLoaded)
                return;

            // Update state of fader.
            UpdateFaderState();


            // Now that the first frame of a different clip has been loaded, notify the parent.
            if (!IsFirstFrameLoaded)
            {
                IsFirstFrameLoaded = true;
                // Raised asynchronously, because this method is also called from the frame thread
                // through OnNewFrameReady.
                Dispatcher.BeginInvoke(new Action(() => RaiseFirstFrameLoaded()));
            }

        }

        protected override void OnFirstFrameLoaded(EventArgs e)
        {
            base.OnFirstFrameLoaded(e);
        }

        /// <summary>
        /// Called on UI thread by the MoviePlayer.FrameComplete
        /// to redraw the video display
        /// </summary>
        /// <param name="dc"></param>
        public override bool Render(DrawingContext dc)
        {
            if (IsDisposed)
                return false;

            // Are we notified of a new buffer size (dynamic format change _e.g. after playing a hap/jpeg2000)
            if (DynamicFormatChangeOccurred())
            {
                // Done before any drawing so the frame isn't drawn from a surface that is being
                // released.
                ReinitializeD3DImages();
                // Reset only after the rebuild, so a format change signalled during the rebuild is
                // seen on the next Render.
                _dynamicFormatChangeEvent.Reset();            
            }

            //Check if this is the first frame that's rendered
            bool doEarlyCheck = _lastSuccessfulRenderTargetIndex <= -1;

            // Before the first frame there's nothing to draw, so it first tries to fill a buffer.
            if (doEarlyCheck)
            {
                UpdateD3DImageBuffer();
            }


            if(_sharedTextureInfoArray == null)
            {
                return false;
            }

            //re-read _lastSuccessfulRenderTargetIndex in a volatile way, in case it has been reset by the callback tThread
            int currentRenderTargetIndex = _lastSuccessfulRenderTargetIndex;
            try
            {
                //Check renderTargetIndex bounds so we don't crash the paint operation
                if (currentRenderTargetIndex >= 0)
                {                    
                    D3DImage imageToRender = _sharedTextureInfoArray[currentRenderTargetIndex].d3DImage;
                    if (imageToRender != null)
                    {
                        RenderImage(imageToRender, dc);

                        // Marks the buffer as drawn so that UpdateD3DImageBuffer fills it again.
                        _sharedTextureInfoArray[currentRenderTargetIndex].Full = false; // Fresh image, request buffer build again
                        _totalCPFramesDrawn++;
                    }
                }

                // Fetches the next frame right after this draw; its result becomes the return
                // value of Render.
                return UpdateD3DImageBuffer();
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Catching unhandled exception while trying to draw d3dImage in SharedTextureComServerRenderer.", ex);
            }

            return true;
        }

        protected bool DynamicFormatChangeOccurred()
        {
            // A zero timeout only polls the event and never blocks the UI thread.
            return _dynamicFormatChangeEvent.WaitOne(0);
        }

        /// <summary>
        /// Request D3dImageBuffers be reinitialized due to a resolution change.
        /// (_e.g. dynamically adapting .jpg images to the content player resolution.)
        /// </summary>
        public override void TriggerFormatChange()
        {
            _dynamicFormatChangeEvent?.Set();
        }

        /// <summary>
        /// Render a d3d surface to a DrawingContext
        /// </summary>
        /// <param name="image"></param>
        /// <param name="dc"></param>
        private void RenderImage(D3DImage image, DrawingContext dc)
        {
            bool aligned = ApplyAlignment(dc);
            dc.DrawImage(image, new Rect(RenderSize));
            // Pops exactly the transform that ApplyAlignment pushed, keeping the drawing context's
            // stack balanced.
            if (aligned) dc.Pop();
        }

        private void ReinitializeD3DImages()
        {
            try
            {
                lock (_lock)
                {
                    if (_sharedTextureInfoArray != null)
                    {
                        foreach (var t in _sharedTextureInfoArray)
                        {
                            D3DImage image = t.d3DImage;

                            //Direct X will throw an exception in D3DImage if SetBackBuffer is called and we are still trying to draw
                            if (image != null)
                            {
                                image.Lock();
                                image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                                image.Unlock();
                            }

                            // info is a copy of the struct, so these assignments don't change the
                            // array; the references are dropped when the array is set to null.
                            var info = t;
                            info.d3DImage = null;
                            info.backbufferAddress = 0;
                            info.Lock = null;
                        }

                        _sharedTextureInfoArray = null;

                        // Releases the helper's surfaces only after every D3DImage has been
                        // detached from its back buffer.
                        DirectX9Helper.ReleaseImageBackBuffers();
                    }
                    else
                    {
                        //init render targets for the first time
                        InitializeD3DImages();
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("SharedTextureComServerRenderer: Error disposing of unmanaged D3DImage textures.", ex);
            }
            //Create new D3D surfaces for decoding
            InitializeD3DImages();
        }     

        /// <summary>
        /// Determines whether video alignment was applied and is needed.
        /// </summary>
        /// <param name="dc"></param>
        /// <returns><c>true</c> If alignment is needed.</returns>
        private bool ApplyAlignment(DrawingContext dc)
        {
            // Align to logical pixels.
            Point location = RenderLocation;
            // Moves the image to RenderLocation; it always returns true, so RenderImage always
            // pops.
            dc.PushTransform(new TranslateTransform(location.X, location.Y));
            return true;
        }

        /// <summary>
        /// Updates the content of backing D3DImage with the RenderTarget surface
        /// </summary>
        /// <returns>true if drawing has been successful, false otherwise.</returns>
        private bool UpdateD3DImageBuffer()
        {
            try
            {
                if (TvComServer == null)
                    return false;

                int renderTargetIndex;
                int lastZalvaTroMoviePlayerFrameDrawn;

                //Ask renderer for last valid RT
                TvComServer.GetLastRenderTargetIndex(out renderTargetIndex, out lastZalvaTroMoviePlayerFrameDrawn);

                // A negative index from the server means no frame has been delivered yet.
                if (renderTargetIndex < 0)
                {
                    //no valid frame has been delivered so far....
                    _stats.RecordInvalidRenderTargetIndex();
                    return false;
                }

                if (_sharedTextureInfoArray == null)
                {
                    // Buffers are created lazily the first time the server reports a valid frame
                    // before any exist.
                    ReinitializeD3DImages();
                    return false;
                }

                // Takes the lock on that buffer only, so the other render targets stay available.
                lock (_sharedTextureInfoArray[renderTargetIndex].Lock)
                {
                    D3DImage image = _sharedTextureInfoArray[renderTargetIndex].d3DImage;
                    var bb = _sharedTextureInfoArray[renderTargetIndex].backbufferAddress; //safe read
                    if (image == null || bb == 0)
                    {
                        return false;
                    }
                    // Only a frame number that differs from the last one copied gets copied, so a
                    // repeated frame isn't written twice.
                    if (_lastZalvaTroMoviePlayerFrameDrawn != lastZalvaTroMoviePlayerFrameDrawn)
                    {

                        //Check if d3dImage is still in use by WPF and we whould throw an exception...
                        if (image.GetLockCount() != 0)
                        {
                            _stats.RecordFrontBufferUnavailable();

                            //D3Dimage.Unlock seems to be able to throw exceptions even when locked, try to keep Lock count consistent
                            image.FixBrokenLocking();
                        }

                        // The 5 ms limit keeps the UI thread from stalling while WPF still holds
                        // the image.
                        if (image.TryLock(TimeSpan.FromMilliseconds(5)))
                        {
                            // The last argument lets the back buffer be set even when software
                            // rendering is in use.
                            image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, (IntPtr)bb, true);
                            image.AddDirtyRect(new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight));
                            image.UnlockEx();
                            _sharedTextureInfoArray[renderTargetIndex].Full = true;

                            //This info about successful buffer is only neccesary for logging purposes
                            _lastSuccessfulRenderTargetIndex = renderTargetIndex;
                            _lastZalvaTroMoviePlayerFrameDrawn = lastZalvaTroMoviePlayerFrameDrawn;

                            //Reset because the image lock was not avaialble when we tried to write to it
                            _sharedTextureInfoArray[renderTargetIndex].StrikeCount = 0;
                        }
                        else
                        {
                            _stats.RecordLockTimeout();
                            _sharedTextureInfoArray[renderTargetIndex].StrikeCount++;
                            // The fourth timeout in a row on one buffer (StrikeCount goes from 3
                            // to 4) replaces its D3DImage.
                            if (_sharedTextureInfoArray[renderTargetIndex].StrikeCount > 3)
                            {
                                EngageThreeStrikesRule(renderTargetIndex);
                            }
                        }
                    }
                }


                // true also covers a frame that was already drawn or a lock timeout; only the
                // early exits return false.
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error($"Unknown exception trying to copy texture bot backbuffer of d3dimage", ex);
                return false;
            }
           

        }

        /// <summary>
        /// Arranges the last content in the specified size.
        /// </summary>
        /// <param name="finalSize"></param>
        public override void Arrange(Size finalSize)
        {
            // Remembered so RearrangeSize can arrange the video again after the format changes.
            _finalSize = finalSize;
            base.Arrange(finalSize);
        }
        /// <summary>
        /// Adjust the size of the video.
        /// </summary>
        private void RearrangeSize()
        {
            Arrange(_finalSize);
        }

        /// <summary>
        /// Sets up the event ptr to occur when the next frame is ready for pulling to the wpf image buffer
        /// </summary>
        protected override void RegisterFrameCompleteEvent()
        {
            if (_frameCompleteRegistered)
            {
                return;
            }

            bool lockAdded = false;
            try
            {
                // AddRef keeps the handle open while its raw value is given to the server; the
                // finally block releases the reference.
                _frameCompleteEvent.SafeWaitHandle.DangerousAddRef(ref lockAdded);

                // The process id is passed along so the server can duplicate the event handle into
                // its own process.
                TvComServer.SetFrameCompleteEvent((uint)System.Diagnostics.Process.GetCurrentProcess().Id, (ulong)_frameCompleteEvent.SafeWaitHandle.DangerousGetHandle());

                _frameCompleteRegistered = true;
            }
            finally
            {
                if (lockAdded)
                {
                    _frameCompleteEvent.SafeWaitHandle.DangerousRelease();
                }
            }
        }

        public override void SetVolume(uint volume)
        {
            TvComServer.SetVolume(volume);
        }

        public override uint Volume()
        {
            uint volume = 0;
            // Throws when GetVolume returns a failing HRESULT instead of returning zero.
            Marshal.ThrowExceptionForHR(TvComServer.GetVolume(ref volume));
            return volume;
        }

        #region IPlayer Members

        /// <summary>
        /// Start a movie
        /// </summary>
        public override void Play()
        {
            // Listening starts before Play, so the first frame event is not missed.
            StartListeningForFrames();
            TvComServer.Play();
        }

        public override void Pause()
        {
            TvComServer.Pause();
        }

        /// <summary>
        /// Stop playing a movie
        /// </summary>
        public override void Stop()
        {
            // The frame thread stops before the server stops, so it doesn't handle events from a
            // stopping server.
            StopListeningForFrames();
            TvComServer.Stop();
        }

        #endregion

        protected override void OnMovieEnded(FieldEventArgs<bool> e)
        {
            // Report performance statistics.
            _stats.RecordTotalZalvaTroMoviePlayerFramesDrawn(_lastZalvaTroMoviePlayerFrameDrawn);
            _stats.RecordTotalContentPlayerFramesDrawn(_totalCPFramesDrawn);
            _stats.Path = Path;
            _stats.WriteToLog();

            // Continue movie ended event handling in the base class.
            base.OnMovieEnded(e);
        }

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    lock (_lock)
                    {
                        if (_sharedTextureInfoArray != null)
                        {
                            foreach (var t in _sharedTextureInfoArray)
                            {
                                D3DImage image = t.d3DImage;

                                //Direct X will throw an exception in D3DImage if SetBackBuffer is called and we are still trying to draw
                                if (image != null)
                                {
                                    // The image is locked for SetBackBuffer, as WPF requires.
                                    image.Lock();
                                    image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                                    image.Unlock();
                                }

                                var info = t;
                                info.d3DImage = null;
                                info.backbufferAddress = 0;
                                info.Lock = null;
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
            // Runs even when disposing is false, but TunerDispose only releases resources when
            // disposing is true.
            TunerDispose(disposing);

        }

        protected void TunerDispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The frame thread stops before its wait handles are disposed below.
                StopListeningForFrames();
                _tVWatchdog.Dispose();
                //Dispose of movie COM server.
                try
                {
                    var comServer = TvComServer;
                    // The field is cleared before the release, so UpdateD3DImageBuffer sees null
                    // and returns early.
                    TvComServer = null;
                    if (comServer != null)
                    {
                        Marshal.FinalReleaseComObject(comServer);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("ComServerRenderer: Error disposing of movie COM server.", ex);
                }


                try
                {
                    var movieCompleteEvent = _movieCompleteEvent;
                    _movieCompleteEvent = null;
                    movieCompleteEvent?.Dispose();

                    var frameCompleteEvent = _frameCompleteEvent;
                    _frameCompleteEvent = null;

                    frameCompleteEvent?.Dispose();

                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("ComServerRenderer: Error disposing of events.", ex);
                }

                try
                {
                    if (DirectX9Helper != null)
                    {
                        DirectX9Helper.ReleaseImageBackBuffers();
                        DirectX9Helper.Dispose();
                        DirectX9Helper = null;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("ComServerRenderer: Error disposing of DirectX9Helper", ex);
                }
            }

            // Set only here, so it also blocks a second call to Dispose(bool) from the derived
            // path.
            IsDisposed = true;
        }

     
        #endregion


        #region Watch COM Server as it serves us a new frame

        /// <summary>
        /// Starts the async thread that pulls frames from the movie program in shared memory to ram
        /// </summary>
        /// <returns></returns>
        protected override void StartListeningForFrames()
        {
            RegisterFrameCompleteEvent();

            // StartFrameCopyThread always returns true, so the flag is set on every call.
            if (StartFrameCopyThread())
                _isListeningForFrames = true;

        }

        /// <summary>
        /// Cancel async thread that is pulling nex frames from the movie program in shared memory to ram
        /// </summary>
        protected override void StopListeningForFrames()
        {
            StopFrameCopyThread();
            _isListeningForFrames = false;
        }

        /// <summary>
        /// Invoke the WaitForFrameComplete method in separate thread to prevent blocking UI.
        /// </summary>
        private bool StartFrameCopyThread()
        {
            if (_frameCompleteThread == null)
            {
                // may be null, if we previous closed it in StopFrameCopyThread()
                if (_frameTransferThreadExitRequest == null)
                    _frameTransferThreadExitRequest = new AutoResetEvent(false);

                _frameTransferThreadExitRequest.Reset();

                // Highest priority so frame events are handled quickly.
                _frameCompleteThread = new Thread(WaitForFrameComplete) { Priority = ThreadPriority.Highest };
                _frameCompleteThread.Start();
            }
            else
            {
                // may be null, if we previous closed it in StopFrameCopyThread()
                if (_frameTransferThreadExitRequest == null)
                    _frameTransferThreadExitRequest = new AutoResetEvent(false);

                // A thread that hasn't stopped is reused; only a stopped thread is replaced.
                if (_frameCompleteThread.ThreadState != ThreadState.Stopped)
                {
                    return true;
                }

                _frameTransferThreadExitRequest.Reset();
                _frameCompleteThread = new Thread(WaitForFrameComplete) { Priority = ThreadPriority.Highest };
                _frameCompleteThread.Start();
            }
            return true;
        }

        /// <summary>
        /// Sets and event to terminating a thread that waits for movie data from COM server.
        /// </summary>
        private bool StopFrameCopyThread()
        {
            AutoResetEvent exitRequestEvent;
            Thread copyThread;

            // The fields are taken and cleared under _lock; the waiting and closing happen outside
            // it so the lock isn't held for up to 40 ms.
            lock (_lock)
            {
                exitRequestEvent = _frameTransferThreadExitRequest;
                _frameTransferThreadExitRequest = null;   // Indicate to other code that frame copying thread has been terminated.

                copyThread = _frameCompleteThread;
                _frameCompleteThread = null;
            }

            if (exitRequestEvent != null)
            {
                exitRequestEvent.Set();

                if (copyThread != null)
                    copyThread.Join(40);  // Give the copy thread a short time to exit.

                exitRequestEvent.Close();
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on a dedicated thread, waits for new frame.
        /// raises the OnNewFrameReady event and repeats
        /// </summary>
        private void WaitForFrameComplete() 
        {
          
            try
            {
                // The index order matters: 0 is frame, 1 is movie done, 2 is exit, and the switch
                // below relies on it.
                WaitHandle[] waitingList = new WaitHandle[] { _frameCompleteEvent, _movieCompleteEvent, _frameTransferThreadExitRequest };

                while (true)
                {
                    int anyResult = WaitHandle.WaitAny(waitingList);

                    switch (anyResult)
                    {
                        case 2:
                            return;

                        case 0: //new frame event
                            OnNewFrameReady(); //forwards the frame to WPF drawing context
                            break;
                        case 1:
                            OnMovieDone();
                            break;
                        // WaitAny is called with no timeout, so this case is never hit.
                        case WaitHandle.WaitTimeout:
                            break;
                        default:
                            return;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("SharedMemoryRenderView: Error in WaitForFrameComplete.", ex);
            }
        }

        /// <summary>
        /// Handles a new frame event incoming from the COM server
        /// </summary>
        /// <returns></returns>
        protected bool OnNewFrameReady()
        {
            // Before the first successful frame it only tries to fill a buffer; after that it also
            // triggers the fader update and a redraw.
            if (_lastSuccessfulRenderTargetIndex < 0)
            {
                // Invoke with Send priority blocks this thread until the UI thread has handled the
                // frame, which limits the pace to one frame at a time.
                Dispatcher.Invoke(new Action(() => 
                {
                    UpdateD3DImageBuffer();
                }), System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                HandleCompositionTargetRendering(true);

                Dispatcher.Invoke(new Action(() =>
                {
                    InvalidateVisual();
                }), System.Windows.Threading.DispatcherPriority.Send);
            }

            return true;
        }

        private void OnMovieDone()
        {
            //Trigger event RaisePlaybackFinishedEvent that will raise the corresponding mpf event and play the next file on playlist
            Dispatcher.BeginInvoke(new Action(HandleMovieEnded));
        }

        private void EngageThreeStrikesRule(int bufferIndex)
        {

            // Only the upper bound is checked; the caller passes an index that was already used to
            // index the array.
            if (bufferIndex >= _sharedTextureInfoArray.Length)
            {
                Logging.Logger.Error($"Attempting to engage d3dImage Three Strikes Rule on an invalid buffer index. Index:{bufferIndex}\tCount:{_sharedTextureInfoArray.Length}");
                return;
            }

            //Create a new D3DImage to display from now on
            _sharedTextureInfoArray[bufferIndex].Full = false;
            var pixelWidth = _sharedTextureInfoArray[bufferIndex].d3DImage.PixelWidth;
            var pixelHeight = _sharedTextureInfoArray[bufferIndex].d3DImage.PixelHeight;
            // The new D3DImage keeps the old pixel size but has no back buffer, so it only shows
            // content after the next successful SetBackBuffer.
            _sharedTextureInfoArray[bufferIndex].d3DImage = new D3DImage(pixelWidth, pixelHeight);
            _sharedTextureInfoArray[bufferIndex].StrikeCount = 0;
        }

        #endregion

    }
}
