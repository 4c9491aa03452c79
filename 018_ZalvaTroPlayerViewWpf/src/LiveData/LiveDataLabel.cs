/*
 * Draws a border component and an optional content component as one element, handing measure,
 * arrange and render to them. Assigning new content disposes the old component and makes this
 * label its owner. The fade opacity is stored on the border and copied to the content. Rendering
 * clips the content to the border's geometry captured during arrange, unless clipping is disabled
 * by GpuIssueWorkaround.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewWpf.Controls;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal class LiveDataLabel : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Owned by this label: disposed when replaced or when the label is disposed.
        /// </summary>
        private ElementComponent _content;
        /// <summary>
        /// Captured in ArrangeOverride and read in OnRender, so the clip follows the last arrange.
        /// </summary>
        private Geometry _clipGeometry;

        public LiveDataLabel()
        {
            Border = new BorderComponent { Owner = this } ;
        }

        public BorderComponent Border { get; private set; }

        public ElementComponent Content
        {
            get { return _content; }
            set
            {
                // Reassigning the current instance does nothing, so it is not disposed by mistake.
                if (!ReferenceEquals(_content, value))
                {
                    CoerceContent(value);
                    InvalidateMeasure();
                    InvalidateVisual();
                }
            }
        }

        private void CoerceContent(ElementComponent value)
        {
            var oldContent = _content;
            // The field is cleared before the old content is disposed, so anything reading Content
            // during that disposal sees no content.
            _content = null;
            if (oldContent != null)
                oldContent.Dispose();
            _content = value;
            if (value != null)
            {
                value.Owner = this;
                // New content picks up the current fade opacity at once.
                UpdateContentOpacity();
            }
        }

        public double FadeOpacity
        {
            get { return Border.Opacity; }
            set
            {
                Border.Opacity = value;
                UpdateContentOpacity();
            }
        }

        private void UpdateContentOpacity()
        {
            var content = Content;
            if (content != null)
                content.Opacity = FadeOpacity;
        }

        public Brush Background
        {
            get { return Border.Background; }
            set { Border.Background = value; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Border.Measure(constraint);
            var content = Content;
            if (content != null)
                content.Measure(constraint);
            // An explicit Width or Height wins; when unset (NaN) the content's desired size is
            // used, or 0 with no content. The border's measured size does not affect the result.
            double width = Width;
            if (double.IsNaN(width))
            {
                width = content == null ? double.NaN : content.DesiredSize.Width;
                if (double.IsNaN(width))
                    width = 0;
            }
            double height = Height;
            if (double.IsNaN(height))
            {
                height = content == null ? double.NaN : content.DesiredSize.Height;
                if (double.IsNaN(height))
                    height = 0;
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Border.Arrange(finalSize);
            _clipGeometry = Border.ClipGeometry;
            var content = Content;
            if (content != null)
            {
                Size contentSize = content.DesiredSize;
                // Stretched content fills the final size on that axis; otherwise it keeps its
                // desired size. With desired width 80 in a final width of 200, Stretch gives 200
                // and other alignments keep 80.
                if (content.HorizontalAlignment == HorizontalAlignment.Stretch)
                    contentSize.Width = finalSize.Width;
                if (content.VerticalAlignment == VerticalAlignment.Stretch)
                    contentSize.Height = finalSize.Height;
                content.Arrange(contentSize);
                return finalSize;
            }
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            var renderSize = RenderSize;
            // At zero width or height the border and clip are skipped, but content is still
            // rendered.
            bool shouldRender = !DoubleUtil.IsZero(renderSize.Width) && !DoubleUtil.IsZero(renderSize.Height);
            if (shouldRender)
                Border.RenderBackground(dc);
            var content = Content;
            if (content != null)
            {
                bool hasClip = false;
                if (shouldRender && !GpuIssueWorkaround.IsClippingDisabled)
                {
                    var clipGeometry = _clipGeometry;
                    if (clipGeometry != null)
                    {
                        dc.PushClip(clipGeometry);
                        hasClip = true;
                    }
                }
                var hasAlignmentClip = false;
                // Video content skips the alignment step and its possible extra clip.
                if (!(content is SharedTextureVideoComponent))
                {
                    hasAlignmentClip = content.ApplyAlignment(dc);
                }
                content.Render(dc);
                // Clips are popped in reverse order of pushing: the alignment clip first, then the
                // border clip.
                if (hasAlignmentClip)
                    dc.Pop();
                if (hasClip)
                    dc.Pop();
            }
            // The border is drawn after the content, so it lies on top of it.
            if (shouldRender)
                Border.Render(dc);
        }
 
        #region Dispose

        /// <summary>
        /// The finalizer only marks the label disposed; it leaves content and border alone.
        /// </summary>
        ~LiveDataLabel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsDisposed { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are no-ops.
            if (IsDisposed)
                return;
            if (disposing)
            {
                CoerceContent(null);
                Border.Dispose();
            }
            IsDisposed = true;
        }

        #endregion
    }
}
