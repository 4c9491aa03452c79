/*
 * Wraps a region's view in a border placed in the template's panel and keeps that border's size,
 * position, stacking, rotation, colours and effects in step with the region player and its runtime
 * properties. The constructor puts the view inside the border and hands gestures to a companion
 * handler. Initialize must then run once to apply current values, set bindings and subscribe to
 * player and property changes, whose handlers route each named property to an update. Position and
 * angle are stored on the border, and the gesture handler moves and rotates the region through
 * this controller's view properties. Dispose detaches the subscriptions and releases the handler's
 * inertial motion.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewWpf.Bindings;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels.Effects;
using static Logging;
using ShaderEffectLibrary;
using Signage.Regions;
using Panel = System.Windows.Controls.Panel;
using ColorConverter = ZalvaTro.PlayerViewWpf.Bindings.ColorConverter;
using Point = System.Windows.Point;

namespace ZalvaTro.PlayerViewWpf
{
    public class RegionPlayerViewController : IDisposable
    {
        /// <summary>
        /// The wrapped view is the border's only child, so all placement and rotation is applied to
        /// the border rather than to the view.
        /// </summary>
        private readonly RegionPlayerView _regionView;
        private readonly RegionPlayerViewGestureHandler _gestureHandler;

        /// <summary>
        /// The outer element that actually sits in the parent panel; it carries background, stroke,
        /// corner radius, shadow or effect, canvas position, z-order and rotation.
        /// </summary>
        private readonly RegionPlayerViewBorder _border =
            new RegionPlayerViewBorder();

        /// <summary>
        /// The shadow colour requested by the effect data, kept unmodified so UpdateShadowColor can
        /// rescale its alpha again each time the background changes.
        /// </summary>
        private Color _shadowColor;
        /// <summary>
        /// Created lazily by CheckRenderTransform and null until rotation, zoom or a non-zero angle
        /// first needs it.
        /// </summary>
        private TransformGroup _transform;

        public RegionPlayerViewController(RegionPlayerView regionView)
        {
            // The handler only stores this controller here and reads the view and properties
            // later, so creating it before _regionView is assigned does not matter.
            _gestureHandler = new RegionPlayerViewGestureHandler(this);
            _regionView = regionView;

            _regionView.GestureHandler = _gestureHandler;
            _regionView.OuterElement = _border;
            _regionView.StateChanged += RegionView_StateChanged;
            _border.Child = _regionView;
        }

        #region Properties

        public RegionPlayerView RegionView
        {
            get { return _regionView; }
        }

        public RegionPlayer Player
        {
            get { return _regionView.Player; }
        }

        public RegionPlayerPropertySet RuntimeProperties
        {
            get { return Player.RuntimeProperties; }
        }

        public TemplatePlayerView TemplateView
        {
            get { return TemplatePlayerView.GetTemplateView(_regionView); }
        }

        #endregion

        #region PlayerView Action Methods

        /// <summary>
        /// Applies the current runtime values and subscribes to changes. Width and height go
        /// through the clamping setters, so they respect the current limits even though the Min/Max
        /// bindings are only set afterwards.
        /// </summary>
        public void Initialize()
        {
            ViewWidth = RuntimeProperties.Width;
            ViewHeight = RuntimeProperties.Height;

            // These bindings keep the view's layout limits in step with later changes to the
            // runtime limits, which ViewWidth and ViewHeight also clamp against.
            _regionView.SetBinding(FrameworkElement.MinWidthProperty,
                new Binding("MinWidth") { Source = RuntimeProperties });
            _regionView.SetBinding(FrameworkElement.MinHeightProperty,
                new Binding("MinHeight") { Source = RuntimeProperties });
            _regionView.SetBinding(FrameworkElement.MaxWidthProperty,
                new Binding("MaxWidth") { Source = RuntimeProperties });
            _regionView.SetBinding(FrameworkElement.MaxHeightProperty,
                new Binding("MaxHeight") { Source = RuntimeProperties });
            // A null background image yields a transparent brush, so the border's background
            // colour shows through.
            _regionView.SetBinding(Panel.BackgroundProperty, new Binding("BackgroundImage")
            {
                Source = Player,
                Converter = new CachedImageToBrushConverter(CachedImageType.RegionBackground),
                TargetNullValue = Brushes.Transparent,
            });

            // Placement depends on the right/bottom anchors and the current render sizes; see
            // UpdateViewLeft.
            UpdateViewLeft();
            UpdateViewTop();

            ViewZIndex = RuntimeProperties.ZIndex;
            ViewAngle = RuntimeProperties.Angle;

            // Both subscriptions are removed again in Dispose(true).
            Player.PropertyChanged += RegionPlayer_PropertyChanged;
            RuntimeProperties.PropertyChanged += RuntimeProperties_PropertyChanged;

            // We won't retrieve background images from flash in xp or server
            // because of flash's transparency support
            Player.CanUseFlashAsBackground = false;
            Player.RetrieveBackgroundAsync();

            ConfigureBorder();
            // ConfigureEffect must come before UpdateBackgroundColor, because the latter
            // re-derives the shadow colour and that only happens once a shadow exists.
            ConfigureEffect();
            UpdateBackgroundColor();
            // Creates the transform now if rotation or zoom is allowed or the initial angle is
            // non-zero.
            CheckRenderTransform();
        }

        public void AddTo(Panel panel)
        {
            // The border, not the view, is added, since the border carries the position and
            // decoration.
            panel.Children.Add(_border);
        }

        /// <summary>
        /// Returns false without changing anything when the border is not a child of the panel.
        /// </summary>
        public bool RemoveFrom(Panel panel)
        {
            if (!panel.Children.Contains(_border)) return false;
            panel.Children.Remove(_border);
            return true;
        }

        #endregion

        #region View properties

        public double ViewWidth
        {
            get { return _regionView.Width; }
            set
            {
                // For example, with MinWidth 100 and MaxWidth 400, a value of 50 gives 100 and a
                // value of 500 gives 400. If MinWidth exceeds MaxWidth, MaxWidth wins because Min
                // is applied last.
                var clamped = Math.Min(Math.Max(value, Player.RuntimeProperties.MinWidth),
                    Player.RuntimeProperties.MaxWidth);
                _regionView.Width = clamped;
            }
        }

        public double ViewHeight
        {
            get { return _regionView.Height; }
            set
            {
                // Clamped the same way as ViewWidth, against the height limits.
                var clamped = Math.Min(Math.Max(value, Player.RuntimeProperties.MinHeight),
                    Player.RuntimeProperties.MaxHeight);
                _regionView.Height = clamped;
            }
        }

        /// <summary>
        /// These are Canvas attached properties on the border, so they place the region only when
        /// the parent panel is a Canvas.
        /// </summary>
        public double ViewLeft
        {
            get { return Canvas.GetLeft(_border); }
            set { Canvas.SetLeft(_border, value); }
        }

        public double ViewTop
        {
            get { return Canvas.GetTop(_border); }
            set { Canvas.SetTop(_border, value); }
        }

        /// <summary>
        /// Stacking order among the template's regions; the gesture handler raises it while
        /// dragging.
        /// </summary>
        public int ViewZIndex
        {
            get { return Panel.GetZIndex(_border); }
            set { Panel.SetZIndex(_border, value); }
        }

        /// <summary>
        /// The angle is stored on the border as a RotateTransform.AngleProperty value. The rotation
        /// created in CheckRenderTransform binds to that value, so the angle can be set before any
        /// transform exists and takes effect once one does.
        /// </summary>
        public double ViewAngle
        {
            get { return (double)_border.GetValue(RotateTransform.AngleProperty); }
            set { _border.SetValue(RotateTransform.AngleProperty, value); }
        }

        /// <summary>
        /// Laid-out size of the border, including its stroke; it stays zero until WPF layout has
        /// run.
        /// </summary>
        public double ActualWidth
        {
            get { return _border.ActualWidth; }
        }

        public double ActualHeight
        {
            get { return _border.ActualHeight; }
        }

        #endregion

        private void ConfigureBorder()
        {
            // The border's background follows the player's ARGB colour through this binding.
            _border.SetBinding(Border.BackgroundProperty, new Binding("BackgroundColorArgb")
            {
                Source = Player,
                Converter = ColorConverter.Instance,
            });

            var templateRegionBorder = Player.ScheduledRegion.Region.Border;

            // When the template region has no border, the stroke is removed and no colour, margin
            // or corner radius is applied.
            if (templateRegionBorder == null)
            {
                _border.BorderThickness = new Thickness(0);
                return;
            }

            var borderColor = ColorConverter.ArgbToColor(Player.BorderColorArgb);

            // A stroke is drawn only when its colour is not fully transparent and the thickness is
            // positive.
            if (borderColor != Colors.Transparent && templateRegionBorder.Thickness > 0)
            {
                _border.BorderBrush = new SolidColorBrush(borderColor);
                _border.BorderThickness =
                    new Thickness(templateRegionBorder.Thickness);
                // A negative margin equal to the thickness grows the border outward by that amount
                // on every side. The content therefore stays where the canvas position puts it,
                // and the stroke sits outside it.
                _border.Margin = new Thickness(-templateRegionBorder.Thickness);
            }

            if (!templateRegionBorder.IsRectangular())
            {
                // Negative corner radii are raised to 0, so -5 becomes 0.
                _border.CornerRadius = new CornerRadius(
                    Math.Max(templateRegionBorder.CornerRadiusTopLeft, 0),
                    Math.Max(templateRegionBorder.CornerRadiusTopRight, 0),
                    Math.Max(templateRegionBorder.CornerRadiusBottomRight, 0),
                    Math.Max(templateRegionBorder.CornerRadiusBottomLeft, 0));
            }
        }

        /// <summary>
        /// Chooses between the lightweight drop-shadow component and a general WPF effect. The
        /// shadow path leaves Effect untouched, while the other path clears Shadow.
        /// </summary>
        private void ConfigureEffect()
        {
            var effectData = Player.EffectData;

            // When there is no effect data, both the shadow and the effect stay as they are.
            if (effectData == null)
            {
                return;
            }

            if (IsEffectHighPerformanceDropShadow(effectData))
            {
                DropShadowComponent shadow = new DropShadowComponent();

                EffectUtils.GetDropShadowProperties(effectData.Attributes,
                    out RenderingBias? mode,
                    out Color? color,
                    out double? blurSize,
                    out double? direction,
                    out double? shadowOpacity,
                    out double? shadowDepth);

                if (blurSize.HasValue)
                {
                    shadow.BlurRadius = blurSize.Value;
                }

                // Either the requested colour or the component's default is kept in _shadowColor;
                // the colour actually applied is derived from it in UpdateShadowColor.
                _shadowColor = color.HasValue
                    ? color.GetValueOrDefault()
                    : shadow.Color;

                if (direction.HasValue)
                {
                    shadow.Direction = direction.Value;
                }

                if (shadowOpacity.HasValue)
                {
                    shadow.Opacity = shadowOpacity.Value;
                }

                if (shadowDepth.HasValue)
                {
                    shadow.Depth = shadowDepth.Value;
                }

                _border.Shadow = shadow;

                UpdateShadowColor();
            }
            else
            {
                _border.Shadow = null;

                Effect regionViewEffect = EffectUtils.EffectFromData(effectData.Name, effectData.Attributes);

                // Effects that can be frozen are frozen, except ZalvatroShaderEffect instances,
                // which stay mutable.
                if (
                    regionViewEffect != null &&
                    (!(regionViewEffect is ZalvatroShaderEffect)) &&
                    regionViewEffect.CanFreeze
                )
                {
                    regionViewEffect.Freeze();
                }

                _border.Effect = regionViewEffect;
            }
        }

        /// <summary>
        /// Scales the requested shadow alpha by the background's alpha. For example, shadow alpha
        /// 200 on background alpha 128 gives 200*128/255 ≈ 100.4, stored as 100. Without a solid
        /// background brush, the shadow colour is left unchanged.
        /// </summary>
        private void UpdateShadowColor()
        {
            var shadow = _border.Shadow;
            if (shadow == null) return;
            var brush = _border.Background as SolidColorBrush;
            if (brush != null)
            {
                var requestedColor = _shadowColor;
                requestedColor.A = (byte)(requestedColor.A * brush.Color.A / 255.0);
                shadow.Color = requestedColor;
            }
        }

        /// <summary>
        /// Returns true only when the effect is a drop shadow (matched case-insensitively) whose
        /// Optimization attribute is "performance". A value of "quality", a missing or empty value,
        /// or any other value returns false, and only the last case logs a warning.
        /// </summary>
        private bool IsEffectHighPerformanceDropShadow(EffectData effectData)
        {
            if (string.Equals(effectData.Name, EffectMetadata.DropShadow.Name,
                    StringComparison.InvariantCultureIgnoreCase) &&
                effectData.Attributes.TryGetValue("Optimization", out var value) && !string.IsNullOrEmpty(value))
            {
                if (value.Equals("performance", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (!value.Equals("quality", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Warn(
                        "NumericUserInputControl: Didn't understand drop shadow Optimization value \"" +
                        value + "\". Ignoring.");
                }
            }

            return false;
        }

        private void RegionView_StateChanged(object sender, RegionPlayerViewStateChangedEventArgs e)
        {
            // Hidden rather than Collapsed, so an ended region keeps its layout space.
            _border.Visibility = e.State == RegionPlayerViewState.Ended
                ? Visibility.Hidden
                : Visibility.Visible;
        }

        #region RegionPlayer Event Handling

        private void RegionPlayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the listed names are handled; any other player property change is ignored.
            switch (e.PropertyName)
            {
                case "CanDrag":
                case "CanZoom":
                case "CanSize":
                case "CanRotate":
                    CheckRenderTransform();
                    break;
                case "RotationCenterX":
                case "RotationCenterY":
                    UpdateRenderTransformOrigin();
                    break;
                case "BackgroundColorArgb":
                    UpdateBackgroundColor();
                    break;
                case "BorderColor":
                    UpdateBorderColor();
                    break;
            }
        }

        private void RuntimeProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var properties = (RegionPlayerPropertySet)sender;
            switch (e.PropertyName)
            {
                // Right and Bottom lead to the same updates as Left and Top, because either anchor
                // can decide the position.
                case "Left":
                case "Right":
                    UpdateViewLeft();
                    break;
                case "Top":
                case "Bottom":
                    UpdateViewTop();
                    break;
                case "Width":
                    ViewWidth = properties.Width;
                    break;
                case "Height":
                    ViewHeight = properties.Height;
                    break;
                case "Angle":
                    ViewAngle = properties.Angle;
                    CheckRenderTransform();
                    break;
                case "LinearVelocity":
                    // The tuple's first and second items are passed as the linear X and Y
                    // velocities, with null for angular.
                    var velocity = properties.LinearVelocity;
                    _gestureHandler.SetVelocities(velocity.Item1, velocity.Item2, null);
                    break;
                case "AngularVelocity":
                    _gestureHandler.SetVelocities(null, null, properties.AngularVelocity);
                    break;
                case "ZIndex":
                    ViewZIndex = properties.ZIndex;
                    break;
            }
        }

        /// <summary>
        /// With a right anchor, Left = template width − border width − Right; for example, 1920 −
        /// 400 − 20 = 1500. Both widths are current render sizes, and the value is recomputed only
        /// in Initialize and on Left or Right changes.
        /// </summary>
        private void UpdateViewLeft()
        {
            ViewLeft = RuntimeProperties.HasRight
                ? TemplateView.RenderSize.Width - _border.RenderSize.Width - RuntimeProperties.Right
                : RuntimeProperties.Left;
        }

        /// <summary>
        /// The same calculation as UpdateViewLeft, on the vertical axis, using the Bottom anchor.
        /// </summary>
        private void UpdateViewTop()
        {
            ViewTop = RuntimeProperties.HasBottom
                ? TemplateView.RenderSize.Height - _border.RenderSize.Height - RuntimeProperties.Bottom
                : RuntimeProperties.Top;
        }

        #endregion

        #region Rendering transform

        private RotateTransform Rotation
        {
            // Relies on the rotation being the first child added in CheckRenderTransform; returns
            // null before the group exists.
            get { return _transform == null ? null : (RotateTransform)_transform.Children[0]; }
        }

        /// <summary>
        /// The group is created at most once and never removed, so turning rotation and zoom off
        /// later keeps the existing transform. The ScaleTransform at index 1 is added with default
        /// values.
        /// </summary>
        private void CheckRenderTransform()
        {
            if (RuntimeProperties.CanRotate ||
                RuntimeProperties.CanZoom ||
                Math.Abs(ViewAngle) > double.Epsilon)
            {
                if (_transform == null)
                {
                    _border.RenderTransform = _transform =
                        new TransformGroup();
                    var rotation =
                        new RotateTransform();

                    // Binds the rotation's angle to the value that ViewAngle writes on the border.
                    BindingOperations.SetBinding(
                        rotation,
                        RotateTransform.AngleProperty,
                        new Binding
                        {
                            Source = _border,
                            Path = new PropertyPath(RotateTransform.AngleProperty)
                        });

                    _transform.Children.Add(rotation);
                    _transform.Children.Add(new ScaleTransform());
                    UpdateRenderTransformOrigin();
                }
            }
        }

        /// <summary>
        /// RenderTransformOrigin is relative to the border's size, so 0.5, 0.5 rotates about its
        /// centre. Nothing is set until the rotation exists.
        /// </summary>
        private void UpdateRenderTransformOrigin()
        {
            if (Rotation == null) return;
            _border.RenderTransformOrigin = new Point(
                RuntimeProperties.RotationCenterX,
                RuntimeProperties.RotationCenterY);
        }

        #endregion

        /// <summary>
        /// Replaces the background brush with a new solid brush, then re-derives the shadow colour
        /// from that brush's alpha.
        /// </summary>
        private void UpdateBackgroundColor()
        {
            var backgroundColor = ColorConverter.ArgbToColor(Player.BackgroundColorArgb);
            _border.Background = new SolidColorBrush(backgroundColor);
            UpdateShadowColor();
        }

        /// <summary>
        /// Only the brush changes; the thickness set by ConfigureBorder is kept.
        /// </summary>
        private void UpdateBorderColor()
        {
            var borderColor = ColorConverter.ArgbToColor(Player.BorderColorArgb);
            _border.BorderBrush = new SolidColorBrush(borderColor);
        }

        /// <summary>
        /// Fades the border's fill and stroke, together with the view's own background, by the same
        /// value.
        /// </summary>
        public void SetBackgroundOpacity(double value)
        {
            Presentation.SetBrushOpacity(_border.Background, value);
            Presentation.SetBrushOpacity(_border.BorderBrush, value);
            _regionView.SetBackgroundOpacity(value);
        }

        /// <summary>
        /// Regions that handle their own fade-in get neither the opacity change nor the forwarded
        /// progress.
        /// </summary>
        public void HandleTemplateFadeInProgress(double value)
        {
            if (_regionView.DoesRegionHandleFadeIn) return;
            SetBackgroundOpacity(value);
            _regionView.HandleTemplateFadeInProgress(value);
        }

        public void HandleTemplateFadeInComplete()
        {
            if (_regionView.DoesRegionHandleFadeIn) return;
            _regionView.HandleTemplateFadeInComplete();
        }

        /// <summary>
        /// Fade-out has no such opt-out, so opacity and progress always reach the view.
        /// </summary>
        internal void HandleTemplateFadeOutProgress(double value)
        {
            SetBackgroundOpacity(value);
            _regionView.HandleTemplateFadeOutProgress(value);
        }

        internal void HandleTemplateFadeOutComplete()
        {
            _regionView.HandleTemplateFadeOutComplete();
        }

        #region IDisposable Support

        /// <summary>
        /// Set by either Dispose path; any later call returns at once.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer path only marks the object disposed; event handlers are detached only
        /// through Dispose().
        /// </summary>
        ~RegionPlayerViewController()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, this detaches the three handlers attached in the constructor and
        /// Initialize, stops and drops the gesture handler's manipulator, and clears the border's
        /// effect through EffectUtils.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            if (disposing)
            {
                RuntimeProperties.PropertyChanged -= RuntimeProperties_PropertyChanged;
                Player.PropertyChanged -= RegionPlayer_PropertyChanged;
                _regionView.StateChanged -= RegionView_StateChanged;
                _gestureHandler.Release();
                EffectUtils.SetEffectAndRelease(_border, null);
            }

            IsDisposed = true;
        }

        #endregion
    }
}
