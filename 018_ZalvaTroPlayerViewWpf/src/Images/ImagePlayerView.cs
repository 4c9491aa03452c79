/*
 * Shows image content for an ImagePlayer by turning the player's cached document into one
 * MediaComponent renderer that this element measures, arranges and draws. File-based documents
 * become a video or image-sequence renderer, and in-memory image documents become an
 * ImageComponent, optionally cropped. Starting takes a wait token from the start operation, and
 * the renderer's first Started event hands it back through ListenerReady. Renderer end asks the
 * player to transition out or stop, and renderer failure reports the player as unable to play.
 * Each CachedImage change disposes the current renderer before building the next one.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.PlayerViewWpf.Controls;
using static Logging;
using Signage;
using Signage.Contents;
using Signage.Image;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Images
{
    /// <summary>
    /// WPF class for managing a Signage.Image.ImagePlayer.
    /// </summary>
    public class ImagePlayerView : TypedContentPlayerView<ImagePlayer>
    {
        /// <summary>
        /// The only live renderer; null means nothing is drawn and print requests are ignored.
        /// </summary>
        private MediaComponent _renderer;
        /// <summary>
        /// Held from WaitForListener until the renderer first starts, then passed to ListenerReady
        /// once and cleared.
        /// </summary>
        private object _waitToken;

        /// <summary>
        /// Creates a new ImagePlayerView using the specified values.
        /// </summary>
        /// <param name="player">The player to which this view is bound.</param>
        /// <param name="regionView">The ancestor RegionManagerView responsible for arranging this presentation.</param>
        public ImagePlayerView(ImagePlayer player, RegionPlayerView regionView) 
            : base(player, regionView)
        {
            // Set on the view itself, so images the renderer draws into this element are resampled
            // with high-quality scaling.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        #region HandleContentStarting, HandleContentStopping

        /// <inheritdoc />
        protected override Task HandlePlayerStarting(StartingEventArgs e)
        {
            // HTML image URLs and a missing cached document cancel the start before a wait token
            // is taken, so nothing waits on a listener.
            if (TypedPlayer.IsImageUrlHtml)
            {
                e.Operation.Cancel("Retrieving HTML from Image content is no longer supported. Use HTML content type instead.");
                return Task.CompletedTask;
            }

            CachedDocument cachedImage = TypedPlayer.CachedImage;
            if (cachedImage == null)
            {
                e.Operation.Cancel("ImagePlayerView: CachedDocument was null.");
                return Task.CompletedTask;
            }

            // The token is taken before the renderer is built, so it already exists when the
            // renderer's Started event calls RegisterListenerReadyIfWaitingToStart.
            _waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));

            HandleCachedDocumentChanged(cachedImage);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override Task HandlePlayerStopping(StopEventArgs e)
        {
            // Only pauses; the renderer stays alive until it is replaced or the view is disposed.
            _renderer?.Pause();

            return base.HandlePlayerStopping(e);
        }

        #endregion

        #region Printing

        protected override void HandlePrintRequested(PrintFromScriptEventArgs e)
        {
            // The renderer is copied to a local so a later swap of _renderer cannot change what
            // gets printed. Only an ImageComponent with a source can print, so file-based
            // renderers are logged and ignored.
            MediaComponent renderer = _renderer;
            ImageComponent imageComponent = renderer as ImageComponent;
            if (imageComponent == null || imageComponent.Source == null)
            {
                Logger.Error("Ignoring print request. No image to print.");
                return;
            }

            // Executing on thread pool since this can take several seconds.
            Task.Factory.StartNew(() =>
            {
                // Printer and paginator are released by the using blocks on every path. A
                // paginator with zero pages only logs a warning, and any exception is logged and
                // not rethrown.
                Action action = () =>
                {
                    try
                    {
                        using (Printer printer = new Printer(Player.Context, e.Arguments))
                        {
                            using (ImageDocumentPaginator documentPaginator = new ImageDocumentPaginator(imageComponent.Source, printer))
                            {
                                if (documentPaginator.PageCount == 0)
                                {
                                    Logger.Warn("Ignoring print request. No image to print.");
                                    return;
                                }

                                printer.Print(documentPaginator);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error printing image.", ex);
                    }
                };

                // This delegate runs on a pool thread, so CheckAccess is normally false and the
                // print action is queued onto the view's dispatcher thread.
                if (Dispatcher != null && Dispatcher.CheckAccess())
                    action();
                else
                    Dispatcher?.BeginInvoke(action);

            });
        }

        #endregion

        #region Property Handling

        protected override async Task HandlePlayerPropertyChanged(string propertyName)
        {
            if (IsDisposed)
                return;

            await base.HandlePlayerPropertyChanged(propertyName);

            // The base handler runs first, and only a CachedImage change rebuilds the renderer. A
            // null document reports the player as unable to play instead.
            if (propertyName == nameof(ImagePlayer.CachedImage))
            {
                CachedDocument cachedImage = TypedPlayer.CachedImage;
                if (cachedImage == null)
                {
                    Player?.InvokeUnableToPlay("ImagePlayerView: CachedDocument was null.", null, true);
                    return;
                }

                HandleCachedDocumentChanged(cachedImage);
            }
        }

        private void HandleCachedDocumentChanged(CachedDocument cachedDoc)
        {
            // A disposed view or disposed document is ignored, so a late property change cannot
            // build a renderer after teardown.
            if (IsDisposed || cachedDoc.IsDisposed)
                return;

            // The document's strategy type picks the renderer. FileStrategy uses the local path,
            // ImageStrategy uses an in-memory image source, and any other strategy reports unable
            // to play with its type name.
            if (cachedDoc.Strategy is FileStrategy)
            {
                HandleMediaPathChanged(cachedDoc.LocalPath);
                return;
            }

            if (cachedDoc.Strategy is ImageStrategy)
            {
                SetImageSourceFromCachedDocument(cachedDoc);
                return;
            }

            Player?.InvokeUnableToPlay(String.Format("ImagePlayerView: Unexpected document strategy: " + cachedDoc.Strategy.GetType()), null, true);
        }

        private void HandleMediaPathChanged(string mediaPath)
        {
            try
            {
                // Disposing can fire video end event when media ends naturally, so only dispose when path sent to player is *cleared*.
                DisposeRenderer();

                // An empty path leaves no renderer and only redraws, which clears what was shown.
                if (String.IsNullOrEmpty(mediaPath))
                {
                    InvalidateVisual();
                    return;
                }

                // Built with the MediaElement player type, then initialized before Play so the
                // event handlers are attached before playback can raise Started or Ended.
                _renderer = MediaComponent.CreateVideoOrImageSequence(this, mediaPath, VideoPlayerType.MediaElement);
                InitializeRenderer();
                Play();
            }
            catch (Exception ex)
            {
                Logger.Error("ImagePlayerView.HandleMediaPathChanged failed.", ex);
                RaiseFailed(ex);
            }
        }

        /// <summary>
        /// Copies loop count, frame rate and scale mode from the player and applies the current
        /// fade opacity. Started, Ended and Failed are subscribed before Initialize is called.
        /// </summary>
        private void InitializeRenderer()
        {
            _renderer.Owner = this;
            _renderer.MaxPlayCount = TypedPlayer.LoopCount;
            _renderer.FrameRate = TypedPlayer.FrameRate;
            _renderer.ScaleMode = TypedPlayer.TypedContent.ScaleMode;
            ApplyFadeOpacityToRenderer();

            _renderer.Started += Renderer_Started;
            _renderer.Ended += Renderer_Ended;
            _renderer.Failed += Renderer_Failed;
            _renderer.Initialize();
        }

        /// <summary>
        /// Measures this element.
        /// </summary>
        /// <param name="constraint">Constraint size is an "upper limit" that the return value should not exceed.</param>
        /// <returns>The element's desired size.</returns>
        /// <remarks>
        /// This implementation overrides the base class method to measure the video, as well as any child elements.
        /// </remarks>
        protected override Size MeasureOverride(Size constraint)
        {
            _renderer?.Measure(constraint);

            // The renderer is measured with the same constraint, but the returned desired size is
            // the base result, so the renderer does not change this element's size.
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _renderer?.Arrange(finalSize);

            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            DrawRenderer(dc);
        }

        private void DrawRenderer(DrawingContext dc)
        {
            MediaComponent renderer = _renderer;
            if (renderer == null)
                return;

            // ApplyAlignment reports whether it pushed a transform. Pop is called only in that
            // case, which keeps the DrawingContext push/pop stack balanced.
            bool hasPushedAlignmentTransform = renderer.ApplyAlignment(dc);

            renderer.Render(dc);

            if (hasPushedAlignmentTransform)
                dc.Pop();
        }

        private void DisposeRenderer()
        {
            MediaComponent player = _renderer;
            // The field is cleared before teardown so other code sees no renderer. Handlers are
            // detached before Dispose, so events raised while disposing do not reach this view.
            _renderer = null;
            if (player == null)
                return;

            player.Started -= Renderer_Started;
            player.Ended -= Renderer_Ended;
            player.Failed -= Renderer_Failed;

            player.Dispose();
        }

        #endregion

        #region Renderer Event Handling

        private void Renderer_Started(object sender, EventArgs e)
        {
            // Each renderer handler returns immediately once the view is disposed.
            if (IsDisposed)
                return;

            // The first Started releases the pending start wait; later Started events find no
            // token and do nothing.
            RegisterListenerReadyIfWaitingToStart();
        }

        private void Renderer_Ended(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            // Ending is left to the player, which transitions out or stops.
            Player.BeginTransitionOutOrStop();
        }

        private void Renderer_Failed(object sender, FieldEventArgs<Exception> e)
        {
            if (IsDisposed)
                return;

            RaiseFailed(e.Value);
        }
        #endregion

        #region Event Raising / Handling
        private void RaiseFailed(Exception ex)
        {
            Player?.InvokeUnableToPlay(ex);
        }
        #endregion

        #region Image If Needed
        private void SetImageSourceFromCachedDocument(CachedDocument cachedImage)
        {
            // A null conversion result reports unable to play, including the document's string
            // form. The == true check treats a missing ImageStrategy as not an animated GIF.
            ImageSource imageSource = WpfImageConverter.SourceFrom(cachedImage);
            if (imageSource == null)
            {
                Player?.InvokeUnableToPlay($"ImagePlayerView: conversion failed. Image: {cachedImage}", null, true);
                return;
            }

            try
            {
                ImageStrategy imageStrategy = cachedImage.Strategy as ImageStrategy;
                HandleSourceChanged(imageSource, imageStrategy?.MaybeAnimatedGif == true);
            }
            catch (Exception ex)
            {
                Player?.InvokeUnableToPlay(ex);
            }
        }

        /// <summary>
        /// Follows the same dispose-then-rebuild order as HandleMediaPathChanged, with a null
        /// source only clearing the view.
        /// </summary>
        private void HandleSourceChanged(ImageSource source, bool maybeAnimatedGif)
        {
            if (IsDisposed)
                return;

            try
            {
                DisposeRenderer();

                if (source == null)
                {
                    InvalidateVisual();
                    return;
                }

                _renderer = new ImageComponent(ApplyCaptureArea(source), maybeAnimatedGif);
                InitializeRenderer();
                Play();
            }
            catch (Exception ex)
            {
                Logger.Error("ImagePlayerView.HandleSourceChanged failed.", ex);
                RaiseFailed(ex);
            }
        }

        private ImageSource ApplyCaptureArea(ImageSource source)
        {
            ImageSource captured = source;
            ImagePlayer typedPlayer = TypedPlayer;

            // Clipping applies only when enabled with positive width and height. The rectangle is
            // trimmed to the image edges. For example, an 800x600 source with clip (700, 100, 200,
            // 300) has Right 900 > 800, so Width becomes 100. Bottom 400 stays inside, so the crop
            // is (700, 100, 100, 300).
            if (typedPlayer != null && typedPlayer.TypedContent.UseClipRectangle &&
                typedPlayer.TypedContent.ClipWidth > 0 && typedPlayer.TypedContent.ClipHeight > 0)
            {
                Rect rect = new Rect(
                    typedPlayer.TypedContent.ClipX,
                    typedPlayer.TypedContent.ClipY,
                    typedPlayer.TypedContent.ClipWidth,
                    typedPlayer.TypedContent.ClipHeight);
                
                if (rect.Right > source.Width)
                    rect.Width = source.Width - rect.X;
                if (rect.Bottom > source.Height)
                    rect.Height = source.Height - rect.Y;
                if (rect.Width > 0 && rect.Height > 0)
                {
                    // Bitmaps are cropped with the rectangle truncated to integers. Drawing images
                    // are wrapped in a clipped DrawingGroup, and any other source type stays
                    // uncropped.
                    if (source is BitmapSource bitmapSource)
                    {
                        Int32Rect cropRect = new Int32Rect((int) rect.X, (int) rect.Y, (int) rect.Width, (int) rect.Height);
                        captured = new CroppedBitmap(bitmapSource, cropRect);
                    }
                    else if (source is DrawingImage drawingImage)
                    {
                        DrawingGroup clipWrapper = new DrawingGroup();
                        clipWrapper.Children.Add(drawingImage.Drawing);
                        clipWrapper.ClipGeometry = new RectangleGeometry(rect);
                        captured = new DrawingImage(clipWrapper);
                    }
                }
            }

            // Freeze source for threadsafe GPU access, do not get horrible cross-thread errors or performance issues in dev.
            if (captured.CanFreeze && !captured.IsFrozen)
                captured.Freeze();

            return captured;
        }
        #endregion

        #region Play Image
        private void Play()
        {
            _renderer?.Play();
        }
        #endregion

        #region Player Events and Event Helpers
        private void RegisterListenerReadyIfWaitingToStart()
        {
            if (IsDisposed)
                return;
            
            if (_waitToken != null)
            {
                // The field is cleared before ListenerReady is called, so the token is handed over
                // only once.
                object token = _waitToken;
                _waitToken = null;
                Player.ListenerReady(token);
            }
        }
        #endregion

        #region Fade Opacity
        protected override void HandleFadeOpacityChanged()
        {
            ApplyFadeOpacityToBackground();
            // The renderer also takes the current fade opacity in InitializeRenderer, so a
            // renderer created mid-fade starts at the right opacity.
            ApplyFadeOpacityToRenderer();
        }

        private void ApplyFadeOpacityToRenderer()
        {
            MediaComponent renderer = _renderer;
            if (renderer != null)
                renderer.Opacity = FadeOpacity;
        }
        #endregion

        #region Dispose

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The renderer is disposed only on explicit Dispose, not on the finalizer path, before
            // base teardown runs.
            if (disposing)
            {
                DisposeRenderer();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
