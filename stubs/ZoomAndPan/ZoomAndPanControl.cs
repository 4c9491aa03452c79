// Stand-in for ZoomAndPan.ZoomAndPanControl (the ZoomAndPan WPF control library, which no registry serves): a content
// control that shows its content scaled by ContentScale and shifted so that content point (ContentOffsetX,
// ContentOffsetY) sits at the viewport's top-left. Called members only, written from MapPlayerView and its helpers.
// The "Animated" methods reach their end state at once and then raise AnimatedZoomCompleted.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZoomAndPan
{
    public class ZoomAndPanControl : ContentControl
    {
        public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register(
            nameof(ContentScale), typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(1.0, OnContentScaleChanged, CoerceContentScale));

        public static readonly DependencyProperty MinContentScaleProperty = DependencyProperty.Register(
            nameof(MinContentScale), typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.01, OnScaleBoundsChanged));

        public static readonly DependencyProperty MaxContentScaleProperty = DependencyProperty.Register(
            nameof(MaxContentScale), typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(10.0, OnScaleBoundsChanged));

        public static readonly DependencyProperty ContentOffsetXProperty = DependencyProperty.Register(
            nameof(ContentOffsetX), typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, OnContentOffsetXChanged));

        public static readonly DependencyProperty ContentOffsetYProperty = DependencyProperty.Register(
            nameof(ContentOffsetY), typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, OnContentOffsetYChanged));

        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register(
            nameof(AnimationDuration), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.4));

        public static readonly DependencyProperty ContentOffsetTransformProperty = DependencyProperty.Register(
            nameof(ContentOffsetTransform), typeof(TranslateTransform), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(null));

        private readonly ScaleTransform _scaleTransform = new ScaleTransform(1.0, 1.0);

        public event EventHandler ContentScaleChanged;
        public event EventHandler ContentOffsetXChanged;
        public event EventHandler ContentOffsetYChanged;
        public event EventHandler AnimatedZoomCompleted;

        public ZoomAndPanControl()
        {
            ContentOffsetTransform = new TranslateTransform();
            ClipToBounds = true;
        }

        public double ContentScale { get => (double)GetValue(ContentScaleProperty); set => SetValue(ContentScaleProperty, value); }
        public double MinContentScale { get => (double)GetValue(MinContentScaleProperty); set => SetValue(MinContentScaleProperty, value); }
        public double MaxContentScale { get => (double)GetValue(MaxContentScaleProperty); set => SetValue(MaxContentScaleProperty, value); }
        public double ContentOffsetX { get => (double)GetValue(ContentOffsetXProperty); set => SetValue(ContentOffsetXProperty, value); }
        public double ContentOffsetY { get => (double)GetValue(ContentOffsetYProperty); set => SetValue(ContentOffsetYProperty, value); }

        /// <summary>Length of zoom and pan animations, in seconds.</summary>
        public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }

        public TranslateTransform ContentOffsetTransform { get => (TranslateTransform)GetValue(ContentOffsetTransformProperty); set => SetValue(ContentOffsetTransformProperty, value); }

        public ScaleTransform ContentScaleTransform => _scaleTransform;

        public IEasingFunction EasingFunction { get; set; }

        public double ViewportWidth => ActualWidth;
        public double ViewportHeight => ActualHeight;
        public double ContentViewportWidth => ViewportWidth / ContentScale;
        public double ContentViewportHeight => ViewportHeight / ContentScale;

        public void ZoomTo(double contentScale)
        {
            ZoomAboutPoint(contentScale, ViewportCenter());
        }

        public void ZoomTo(Rect contentRect)
        {
            var scale = Math.Min(ViewportWidth / contentRect.Width, ViewportHeight / contentRect.Height);
            ContentScale = scale;
            SnapTo(new Point(contentRect.X + contentRect.Width / 2, contentRect.Y + contentRect.Height / 2));
        }

        /// <summary>Changes the scale while keeping the given content point where it is in the viewport.</summary>
        public void ZoomAboutPoint(double contentScale, Point contentZoomFocus)
        {
            var oldScale = ContentScale;
            var screenX = (contentZoomFocus.X - ContentOffsetX) * oldScale;
            var screenY = (contentZoomFocus.Y - ContentOffsetY) * oldScale;
            ContentScale = contentScale;
            ContentOffsetX = contentZoomFocus.X - screenX / ContentScale;
            ContentOffsetY = contentZoomFocus.Y - screenY / ContentScale;
        }

        /// <summary>Centres the viewport on the given content point.</summary>
        public void SnapTo(Point contentPoint)
        {
            ContentOffsetX = contentPoint.X - ContentViewportWidth / 2;
            ContentOffsetY = contentPoint.Y - ContentViewportHeight / 2;
        }

        /// <summary>Scales the content so that all of it fits the viewport.</summary>
        public void ScaleToFit()
        {
            if (Content is FrameworkElement content && content.ActualWidth > 0 && content.ActualHeight > 0)
            {
                ContentScale = Math.Min(ViewportWidth / content.ActualWidth, ViewportHeight / content.ActualHeight);
            }
            ContentOffsetX = 0;
            ContentOffsetY = 0;
        }

        public void AnimatedZoomTo(double contentScale) { ZoomTo(contentScale); RaiseAnimatedZoomCompleted(); }
        public void AnimatedZoomTo(Rect contentRect) { ZoomTo(contentRect); RaiseAnimatedZoomCompleted(); }
        public void AnimatedZoomAboutPoint(double contentScale, Point contentZoomFocus) { ZoomAboutPoint(contentScale, contentZoomFocus); RaiseAnimatedZoomCompleted(); }
        public void AnimatedSnapTo(Point contentPoint) { SnapTo(contentPoint); RaiseAnimatedZoomCompleted(); }
        public void AnimatedScaleToFit() { ScaleToFit(); RaiseAnimatedZoomCompleted(); }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement oldElement)
                oldElement.RenderTransform = Transform.Identity;
            if (newContent is UIElement newElement)
            {
                var group = new TransformGroup();
                group.Children.Add(ContentOffsetTransform);
                group.Children.Add(_scaleTransform);
                newElement.RenderTransform = group;
            }
        }

        private Point ViewportCenter()
        {
            return new Point(ContentOffsetX + ContentViewportWidth / 2, ContentOffsetY + ContentViewportHeight / 2);
        }

        private void RaiseAnimatedZoomCompleted()
        {
            AnimatedZoomCompleted?.Invoke(this, EventArgs.Empty);
        }

        private static object CoerceContentScale(DependencyObject d, object value)
        {
            var c = (ZoomAndPanControl)d;
            return Math.Min(Math.Max((double)value, c.MinContentScale), c.MaxContentScale);
        }

        private static void OnScaleBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ContentScaleProperty);
        }

        private static void OnContentScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomAndPanControl)d;
            c._scaleTransform.ScaleX = c.ContentScale;
            c._scaleTransform.ScaleY = c.ContentScale;
            c.ContentScaleChanged?.Invoke(c, EventArgs.Empty);
        }

        private static void OnContentOffsetXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomAndPanControl)d;
            c.ContentOffsetTransform.X = -c.ContentOffsetX;
            c.ContentOffsetXChanged?.Invoke(c, EventArgs.Empty);
        }

        private static void OnContentOffsetYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomAndPanControl)d;
            c.ContentOffsetTransform.Y = -c.ContentOffsetY;
            c.ContentOffsetYChanged?.Invoke(c, EventArgs.Empty);
        }
    }
}
