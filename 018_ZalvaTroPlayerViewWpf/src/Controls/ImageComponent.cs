/*
 * Shows one still or animated image as a media component. OnInitialize gives a bitmap flagged as a
 * possible animated GIF to AnimatedGifRenderer; if a renderer is created, it is started and
 * HandleRender draws through it, and otherwise the source is drawn directly into the render
 * rectangle. Measure and arrange both size the element from the source's pixel dimensions, scaled
 * by the stretch settings from MediaComponent. If reading those dimensions fails, the source is
 * cleared and Failed is raised. Playback calls only start or stop the animated renderer, so they
 * do nothing for a still image.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.PlayerViewWpf.Images;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class ImageComponent : MediaComponent
    {
        #region Properties

        /// <summary>
        /// Gets the image source.
        /// </summary>
        public ImageSource Source { get; private set; }

        #endregion Properties

        #region Members

        /// <summary>
        /// Starts true so IsLoading reports loading until OnInitialize finishes; nothing sets it
        /// back to true afterwards.
        /// </summary>
        private bool _isLoading = true;
        public override bool IsLoading => _isLoading;

        /// <summary>
        /// Set only when OnInitialize creates an animated GIF renderer; while it is null the image
        /// is drawn as a still from Source and Play, Pause, Stop and TogglePlay do nothing.
        /// </summary>
        private IAnimatedImageRenderer _animatedImage;
        private readonly bool _maybeAnimatedGif;

        public ImageComponent(ImageSource source, bool maybeAnimatedGif)
        {
            Source = source;
            _maybeAnimatedGif = maybeAnimatedGif;
        }

        /// <summary>
        /// Runs once through MediaComponent.Initialize, which has already checked that Owner,
        /// passed to TryCreate here, is set. A source that is not a BitmapSource skips both
        /// branches but is still drawn by HandleRender, and Started is raised in every case.
        /// </summary>
        protected override void OnInitialize()
        {
            if (Source is System.Windows.Media.Imaging.BitmapSource bitmapSource)
            {
                if (_maybeAnimatedGif &&
                    AnimatedGifRenderer.TryCreate(Owner, bitmapSource, out var animatedGifRenderer))
                {
                    _animatedImage = animatedGifRenderer;
                    _animatedImage.Start();
                }
                else
                {
                    // A still bitmap only needs a redraw so HandleRender paints it; the animated
                    // branch skips this call and leaves drawing to the started renderer.
                    InvalidateVisual();
                }
            }

            _isLoading = false;
            OnStarted(EventArgs.Empty);
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            return MeasureArrangeHelper(availableSize);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            return MeasureArrangeHelper(finalSize);
        }

        /// <summary>
        /// This implementation's behavior depends on the current <see cref="Stretch" />
        /// and <see cref="StretchDirection" />.  Typically the measure result is smaller
        /// than the arrange result so that the entire image may be viewed within it's parent
        /// container.
        /// </summary>
        private global::System.Windows.Size MeasureArrangeHelper(global::System.Windows.Size inputSize)
        {
            if (Source == null)
                return new System.Windows.Size();

            System.Windows.Size imageSize;
            // Reading Width or Height can throw for a source that cannot be decoded; the catch
            // clears Source so later layout passes return an empty size and HandleRender draws
            // nothing, then reports the failure instead of letting layout throw.
            try
            {
                imageSize = new global::System.Windows.Size(Source.Width, Source.Height);
            }
            catch (Exception ex)
            {
                Source = null;
                RaiseFailed(ex);
                return new global::System.Windows.Size();
            }

            var scaleFactor = ZalvaTro.UtilWpf.Presentation.ComputeScaleFactor(inputSize, imageSize, Stretch, StretchDirection);
            // The image size is multiplied by separate width and height factors, so the two axes
            // may scale differently depending on the stretch mode.
            return new System.Windows.Size(imageSize.Width * scaleFactor.Width, imageSize.Height * scaleFactor.Height);
        }

        #endregion Members

        #region MediaComponent Implementation

        /// <summary>
        /// Reports Play whether or not an animated renderer exists or is currently running.
        /// </summary>
        public override MediaComponentState CurrentState => MediaComponentState.Play;

        public override void Play()
        {
            _animatedImage?.Start();
        }

        public override void Pause()
        {
            // Pause and Stop both just stop the renderer; no position is tracked here, so a later
            // Play calls Start again.
            _animatedImage?.Stop();
        }

        public override void Stop()
        {
            _animatedImage?.Stop();
        }

        public override void TogglePlay()
        {
            // Uses the renderer's own IsPlaying rather than CurrentState, which always reports
            // Play.
            if (_animatedImage != null)
            {
                if (_animatedImage.IsPlaying)
                {
                    _animatedImage.Stop();
                }
                else
                {
                    _animatedImage.Start();
                }
            }
        }

        /// <summary>
        /// Seeking does nothing for an image, animated or not.
        /// </summary>
        public override void SeekTo(TimeSpan position)
        {
        }

        public override void SeekBy(TimeSpan amount)
        {
        }

        protected override bool HandleRender(DrawingContext dc)
        {
            if (_animatedImage != null)
            {
                _animatedImage.Render(dc, new Rect(RenderSize));
            }
            else
            {
                // Source is read once into a local so the null check and the draw use the same
                // value even if a layout failure clears Source. The animated renderer, when
                // present, takes precedence over Source.
                var src = Source;
                if (src != null)
                {
                    dc.DrawImage(src, new Rect(RenderSize));
                }
            }
            return true;
        }

        /// <summary>
        /// Stops the renderer before disposing it, and disposes it only if it implements
        /// IDisposable; returns early once IsDisposed is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                _animatedImage?.Stop();
                (_animatedImage as IDisposable)?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion MediaComponent Implementation
    }
}
