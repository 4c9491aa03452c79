using System;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Controls;
using PInvoke = ContentManager.Util.PInvoke;

namespace ZalvaTro.PlayerViewWpf.Video
{
    /// <summary>
    /// Hosts the native COM server player in an HWND that is managed and parented by
    /// a native windows form. In particular, the HWND is magically placed on the screen
    /// wherever the form would normally be, even though its actually a top-level window.
    /// </summary>
    internal class WindowedComServerRenderer : ComServerRenderer
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowedComServerRenderer"/> class.
        /// </summary>
        /// <param name="owner">
        /// The owner.
        /// </param>
        /// <param name="hwndHost">
        /// The OS HWND handle of the top-level host window to use for the rendering surface.
        /// </param>
        /// <param name="hwndMainWindow">
        /// The OS HWND handle of the WPF main window.
        /// </param>
		public WindowedComServerRenderer(FrameworkElement owner, IntPtr hwndHost, IntPtr hwndMainWindow)
            : base(owner)
        {
            _hwndHost = hwndHost;
            _hwndMainWindow = hwndMainWindow;
        }

		#endregion

        /// <summary>
        /// In windowed mode the video always fills its window. Original becomes Stretch,
        /// KeepProportions becomes Letterbox, and other modes pass through unchanged.
        /// </summary>
        protected override ImageScaleMode ScrubbedScaleMode(ImageScaleMode scaleMode)
        {
            switch (scaleMode)
            {
                case ImageScaleMode.Original:
                    return ImageScaleMode.Stretch;
                case ImageScaleMode.KeepProportions:
                    return ImageScaleMode.Letterbox;
                default:
                    return scaleMode;
            }
        }

        protected override void HandleInitialize()
        {
            base.HandleInitialize();

            InitRenderWindow();
        }

        /// <summary>
        /// Initializes the render window.
        /// </summary>
        void InitRenderWindow()
        {
            try
            {
                // The handle is passed as its low 32 bits, zero-extended to 64 bits.
                MovieComServer.EnableWindowedMode((UInt64)(UInt32)_hwndHost);
                MovieComServer.UnlockAspectRatio(true);

                BumpContentPlayerToForeground();

                // Must be set before the deferred position is applied, because
                // SetWindowPositionOverOwner only marks the position dirty until initialisation.
                _isInitialized = true;
                if (_isWindowPositionDirty)
                    SetWindowPositionOverOwner();
                // Resizes are followed only after initialisation, so earlier size changes rely on
                // the dirty flag above.
                Owner.SizeChanged += Owner_SizeChanged;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("WindowedComServerRenderer.InitRenderWindow error.", ex);
            }

        }

        void Owner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            SetWindowPositionOverOwner();
        }

        /// <summary>
        /// Starts rendering the specified local file.
        /// </summary>
        /// <param name="path">The local path to the file to play.</param>
        protected override void RenderFile(string path)
        {
            Logging.Logger.InfoFormat("ComServerRenderer: About to render file {0}.", path);

            // Its begins behind the main HWND. We don't want that, so bump it above the
            // main window.
            BumpWindow(PInvoke.HWND_TOPMOST);
            
            base.RenderFile(path);

            // But we don't want it to end up always on top, so move back just below the
            // HWND_TOPMOST level.
            BumpWindow(PInvoke.HWND_NOTOPMOST);
        }

        /// <summary>
        /// All bumps are made relative to the WPF main window.
        /// </summary>
        private void BumpWindow(IntPtr specialWindowHandle)
        {
            BumpWindow(_hwndMainWindow, specialWindowHandle);
        }
        
        /// <summary>
        /// Handles mediaRenderer.FileRendered event.
        /// </summary>
        protected override void HandleFileRendered()
        {
            // In windowed mode, use the natural frame size of the video.

            UInt32 width;
            UInt32 height;
            int videoType;
            UInt32 frameRate;
            MovieComServer.GetRenderTargetInfo(out width, out height, out videoType, out frameRate);

            // The server's natural frame size replaces the owner's size, and layout is invalidated
            // so the next pass uses it.
            NaturalVideoWidth = width;
            NaturalVideoHeight = height;

            InvalidateMeasure();
            InvalidateArrange();
        }

        protected override void HandleRenderSizeChanged()
        {
            base.HandleRenderSizeChanged();

            // The native window must follow every change of render size or render location.
            SetWindowPositionOverOwner();
        }

        /// <summary>
        /// Bumps the renderer window to the top of the window Z order. This
        /// method is supposed to solve the problem of background windows or other applications
        /// popping up over the content player's window at times when they don't have mouse or
        /// keyboard focus.
        /// </summary>
        void BumpContentPlayerToForeground()
        {
            // Topmost and then not-topmost lifts the window above other windows without leaving it
            // always on top. HWND_TOP then places it first among the non-topmost windows.
            BumpWindow(PInvoke.HWND_TOPMOST);
            BumpWindow(PInvoke.HWND_NOTOPMOST);
            BumpWindow(PInvoke.HWND_TOP);
        }

        /// <summary>
        /// Sets the window position over owner.
        /// </summary>
        void SetWindowPositionOverOwner()
        {
            // Requests made before initialisation are remembered and applied once InitRenderWindow
            // finishes.
            if (!_isInitialized)
            {
                _isWindowPositionDirty = true;

                return;
            }

            // With an unmeasured owner nothing is moved, and any dirty flag stays set.
            if (double.IsNaN(Owner.RenderSize.Width))
                return;
            if (double.IsNaN(Owner.RenderSize.Height))
                return;

            _isWindowPositionDirty = false;

            Rect renderedBounds = new Rect(RenderLocation, RenderSize);


            // only want the intersection of what is rendered and the actual player bounds
            Rect localBounds = new Rect(new Point(0, 0), Owner.RenderSize);
            // Clips the render rectangle to the owner. For example, a render rectangle at (-100,
            // 0) sized 2120 x 1080 in a 1920 x 1080 owner becomes (0, 0, 1920, 1080).
            renderedBounds.Intersect(localBounds);
            
            Point topLeftLocalScreen = Owner.PointToScreen(renderedBounds.TopLeft);
            Point bottomRightLocalScreen = Owner.PointToScreen(renderedBounds.BottomRight);

            // Screen points are converted into main-window coordinates, because that is the space
            // SetWindowPosition receives.
            Window mainWindow = Window.GetWindow(Owner);
            Point topLeftScreenRelative = mainWindow.PointFromScreen(topLeftLocalScreen);
            Point bottomRightScreenRelative = mainWindow.PointFromScreen(bottomRightLocalScreen);

            SetWindowPosition(new Rect(topLeftScreenRelative, bottomRightScreenRelative));
        }

        /// <summary>
        /// Sets the position of the current render window and tells the player to make sure
        /// it renders content in the full area of the window.
        /// </summary>
        /// <param name="screenBounds">The screen bounds.</param>
        void SetWindowPosition(Rect screenBounds)
        {
            // Casts truncate toward zero, so 10.7 becomes 10 and a width of 1919.6 becomes 1919.
            int x = (int)screenBounds.X;
            int y = (int)screenBounds.Y;
            uint width = (uint)screenBounds.Width;
            uint height = (uint)screenBounds.Height;

            MovieComServer.SetWindowPosition( x, y, width, height, -1);
        }

        /// <summary>
        /// Instructs the current player to reset its position based on the current owner. This
        /// method is used to solve a problem where the player is removed and readded to the
        /// visual tree, which causes its forecolor window to be hidden.
        /// </summary>
        public void ResetWindowPosition()
        {
            try
            {
                SetWindowPositionOverOwner();
                MovieComServer.ShowWindow(true);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("WindowedComServerRenderer.ResetWindowPosition error.", ex);
            }

            // The bump runs even when repositioning or showing the window failed.
            BumpContentPlayerToForeground();
        }

        /// <summary>
        /// Handles mediaRenderer.Started event.
        /// </summary>
        protected override void HandleStarted()
        {
            MovieComServer.ShowWindow(true);

            BumpContentPlayerToForeground();
        }

        protected override void HandleCompositionTargetRendering(bool wasFrameLoaded)
        {
            // Runs on every WPF frame to keep the fader in step with the movie state.
            this.UpdateFaderState();

            // If a video is super short, say 1 or 2 frames in length, the player's internal state in-between
            // playback can be so "fast" that the timing of states looks like this:

            // EVENTS --> Loaded --> Playing --> Stopped --> Loaded --> Playing ... etc.
            
            // Moreover, if the frame at Stopped is the same as the frame at Playing, the only way to detect the 
            // first frame (or the first N frames if you want to fade in over a few frames) of the movie is to 
            // look at the state *between* the first Loaded and Playing events of the movie. For each subsequent and
            // redundant Loaded-Playing event pair after that, don't "fade in" because you don't know if the visual
            // content has changed or not.
            
            // NOTE: In the case of single-frame movies, make sure that at least one Loaded-Playing-Stopped loop is
            // rendered so that the content doesn't look missing.

            if (!IsFirstFrameLoaded & wasFrameLoaded)
            {
                IsFirstFrameLoaded = true;

                // When a brush fade-in exists, the fade covers the start, so the event is raised
                // at once. Otherwise it is raised 250 ms later.
                if (this.Fader.IsUsingBrush && this.Fader.HasFadeIn)
                {
                    // Animation based on fade state is useful in this situation.
                    Dispatcher.BeginInvoke((Action)RaiseFirstFrameLoaded);
                }
                else // put a little bit of a delay in before raising, because there's no fade
                {
                    Dispatcher.BeginInvoke((Action)DelayAndRaiseFirstFrameLoaded);
                }
            }
        }

        protected override void OnMovieEnded(FieldEventArgs<bool> e)
        {
            this.UpdateFaderState();
            
            base.OnMovieEnded(e);
        }

        /// <summary>
        /// Disposal is checked again after the delay, because the renderer may be disposed during
        /// those 250 ms.
        /// </summary>
        async void DelayAndRaiseFirstFrameLoaded()
        {
            if (IsDisposed)
                return;

            await System.Threading.Tasks.Task.Delay(250);

            if (!IsDisposed)
                this.RaiseFirstFrameLoaded();
        }
        
        public void UseFade(Color color)
        {
            this.Fader.UseBrush(color);
        }

        /// <summary>
        /// Invoked to request the renderer render itself.
        /// </summary>
        /// <param name="dc">The object to use as the rendering context.</param>
        /// <returns>
        /// True if the renderer needs to push the specified dc onto the WPF Drawing stack.
        /// False if the renderer has already done so.
        /// </returns>
        public override bool Render(DrawingContext dc)
        {
            // Only the fade brush is drawn in WPF; the video frames appear in the separate native
            // window.
            if (this.Fader.IsUsingBrush)
                this.Fader.Render(dc);

            return true;
        }

        /// <summary>
        /// Cleans up resources.
        /// </summary>
        /// <param name="disposing">
        /// True if not called from finalizer; false otherwise.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Errors while hiding the window are swallowed, so base.Dispose always runs.
                try
                {
                    Owner.SizeChanged -= Owner_SizeChanged;

                    MovieComServer.ShowWindow(false);
                }
                catch
                {
                }
            }

            base.Dispose(disposing);
        }

        readonly IntPtr _hwndHost;
        readonly IntPtr _hwndMainWindow;
        bool _isInitialized;
        bool _isWindowPositionDirty;
    }
}
