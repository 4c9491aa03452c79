/*
 * Draws a border, a background and an optional drop shadow as a component hosted by an owner
 * element, with per-corner rounding. Property setters store values, clear cached pens and forward
 * shape settings to the embedded shadow, then invalidate layout or rendering. ArrangeOverride
 * chooses one of two render paths. The simple path draws rectangles, rounded rectangles or four
 * side lines with cached pens; the complex path fills frozen stream geometries built and cached
 * during arrange. RenderBackground paints the shadow and background, and OnRender paints only the
 * border, both inside the margin, so an arrange pass must run first for the chosen path and caches
 * to be current.
 */
using System.Windows;
using System.Windows.Media;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.UtilWpf;
using static ZalvaTro.UtilWpf.Presentation;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class BorderComponent : ElementComponent
    {
        /// <summary>
        /// Written by every ArrangeOverride and read by both render methods. Before the first
        /// arrange it is false, so the simple path is used.
        /// </summary>
        private bool _useComplexRenderCodePath;

        private Brush _background;
        private Brush _borderBrush;
        private Thickness _borderThickness;
        private CornerRadius _cornerRadius;
        private Thickness _padding;
        private bool _hasShadow;

        /// <summary>
        /// Built only on the complex path in ArrangeOverride, frozen there, and set to null
        /// otherwise. The border geometry holds both the outer and inner outlines, so filling it
        /// paints only the ring between them.
        /// </summary>
        private StreamGeometry BackgroundGeometryCache { get; set; }
        private StreamGeometry BorderGeometryCache { get; set; }

        /// <summary>
        /// Each pen is created lazily for one side on the simple path; LeftPenCache also serves as
        /// the single pen when all sides are equal. All four are dropped whenever the brush,
        /// thickness, corner radius or margin changes, so the next render rebuilds them.
        /// </summary>
        private Pen LeftPenCache { get; set; }
        private Pen RightPenCache { get; set; }
        private Pen TopPenCache { get; set; }
        private Pen BottomPenCache { get; set; }

        /// <summary>
        /// Receives this component's owner, margin, thickness, corner radius and color, and is
        /// measured, arranged, rendered and disposed from here.
        /// </summary>
        private readonly DropShadowComponent _shadow = new DropShadowComponent();

        /// <summary>
        /// The shadow color as given, before any scaling by the background's alpha.
        /// </summary>
        private Color _shadowColor;

        public BorderComponent()
        {
            // The shadow's starting color becomes the unscaled base that later background changes
            // rescale from.
            _shadowColor = _shadow.Color;
        }

        protected override void HandleOwnerChanged()
        {
            // Keeps the shadow attached to the same owner as this component.
            _shadow.Owner = Owner;
        }
        
        public Brush Background
        {
            get => _background;
            set
            {
                // Compared by reference, so changes made in place to the same brush instance do
                // not pass through here.
                if (!ReferenceEquals(_background, value))
                {
                    _background = value;
                    UpdateBackgroundOpacity();
                    // The shadow alpha depends on the background alpha, so it is recomputed from
                    // the stored unscaled color.
                    SetShadowColor(_shadowColor);
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Pushes this component's Opacity into the background brush through SetBrushOpacity;
        /// HandleOpacityChanged reruns it.
        /// </summary>
        private void UpdateBackgroundOpacity()
        {
            SetBrushOpacity(Background, Opacity);
        }

        public Brush BorderBrush
        {
            get => _borderBrush;
            set
            {
                if (!ReferenceEquals(_borderBrush, value))
                {
                    _borderBrush = value;
                    UpdateBorderBrushOpacity();
                    // The cached pens still reference the old brush and must be rebuilt.
                    ClearPenCache();
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Both brushes carry the opacity, so both are refreshed after the base handling.
        /// </summary>
        protected override void HandleOpacityChanged()
        {
            base.HandleOpacityChanged();
            UpdateBackgroundOpacity();
            UpdateBorderBrushOpacity();
        }

        private void UpdateBorderBrushOpacity()
        {
            SetBrushOpacity(BorderBrush, Opacity);
        }

        public Thickness BorderThickness
        {
            get => _borderThickness;
            set
            {
                // Equal values and values that fail the validity check are both ignored, so the
                // previous thickness stays in place.
                if (_borderThickness != value && IsBorderThicknessValid(value))
                {
                    _borderThickness = value;
                    ClearPenCache();
                    _shadow.BorderThickness = value;
                    // Measure is invalidated because the desired size includes the thickness.
                    InvalidateMeasure();
                    InvalidateVisual();
                }
            }
        }

        private static bool IsBorderThicknessValid(Thickness borderThickness)
        {
            return IsThicknessValid(borderThickness, false, false, false, false);
        }

        protected override void HandleMarginChanged()
        {
            // Drops the cached pens and keeps the shadow's margin in step with this one.
            ClearPenCache();
            _shadow.Margin = Margin;
        }

        public CornerRadius CornerRadius
        {
            get => _cornerRadius;
            set
            {
                // Invalid radii are ignored just like invalid thickness. The shadow follows the
                // same corner shape.
                if (_cornerRadius != value && IsCornerRadiusValid(value))
                {
                    _cornerRadius = value;
                    ClearPenCache();
                    _shadow.CornerRadius = value;
                    InvalidateMeasure();
                    InvalidateVisual();
                }
            }
        }

        private static bool IsCornerRadiusValid(CornerRadius radius)
        {
            return ZalvaTro.UtilWpf.Presentation.IsCornerRadiusValid(radius, false, false, false, false);
        }

        public Thickness Padding
        {
            get => _padding;
            set
            {
                if (_padding != value && IsPaddingValid(value))
                {
                    _padding = value;
                    // Padding is only used by the size calculations, so no pens are cleared.
                    InvalidateMeasure();
                    InvalidateVisual();
                }
            }
        }

        private static bool IsPaddingValid(Thickness padding)
        {
            return IsThicknessValid(padding, false, false, false, false);
        }

        public bool HasShadow
        {
            get => _hasShadow;
            set
            {
                // The shadow is measured and arranged only while this is true, so both layout
                // passes are invalidated.
                if (_hasShadow != value)
                {
                    _hasShadow = value;
                    InvalidateMeasure();
                    InvalidateVisual();
                }
            }
        }

        public Color ShadowColor
        {
            get => _shadowColor;
            set => SetShadowColor(value);
        }

        /// <summary>
        /// Stores the color unscaled. When the background is a solid color, the alpha is then
        /// multiplied by the background alpha: for example, shadow alpha 200 over background alpha
        /// 128 gives 200 * 128 / 255 = 100.4, which is truncated to 100. Other brush types and a
        /// null background leave the alpha unchanged.
        /// </summary>
        private void SetShadowColor(Color color)
        {
            _shadowColor = color;
            if (Background is SolidColorBrush brush)
            {
                color.A = (byte) (color.A * brush.Color.A / 255.0);
            }

            _shadow.Color = color;
        }

        /// <summary>
        /// These shadow settings are forwarded straight to the shadow, and their setters do not
        /// invalidate this component.
        /// </summary>
        public double ShadowBlurRadius
        {
            get => _shadow.BlurRadius;
            set => _shadow.BlurRadius = value;
        }

        public double ShadowDepth
        {
            get => _shadow.Depth;
            set => _shadow.Depth = value;
        }

        public double ShadowDirection
        {
            get => _shadow.Direction;
            set => _shadow.Direction = value;
        }

        public double ShadowOpacity
        {
            get => _shadow.Opacity;
            set => _shadow.Opacity = value;
        }

        /// <summary>
        /// Picks the render path for the arranged size and rebuilds or drops both geometry caches;
        /// it always returns finalSize.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var borderThickness = BorderThickness;
            // Each side is rounded to device pixels at the current DPI so the geometry agrees with
            // the rounded values used in measuring, unless the app switch turns this off.
            if (UseLayoutRounding && !FrameworkAppContextSwitches_DoNotApplyLayoutRoundingToMarginsAndBorderThickness)
            {
                var dpiScaleX = UiUtil.DpiScaleX;
                var dpiScaleY = UiUtil.DpiScaleY;
                var left = RoundLayoutValue(borderThickness.Left, dpiScaleX);
                var top = RoundLayoutValue(borderThickness.Top, dpiScaleY);
                var right = RoundLayoutValue(borderThickness.Right, dpiScaleX);

                borderThickness = new Thickness(left, top, right, RoundLayoutValue(borderThickness.Bottom, dpiScaleY));
            }

            // outerRect covers the whole arranged size. listInnerRect is that rect minus the
            // border thickness, and the background goes there.
            var outerRect = new Rect(finalSize);
            var listInnerRect = DeflateRect(outerRect, borderThickness);
            DeflateRect(listInnerRect, Padding);
            var cornerRadius = CornerRadius;
            var borderBrush = BorderBrush;
            var uniformCorners = AreUniformCorners(cornerRadius);
            // Corners that AreUniformCorners rejects always take the complex path. With uniform
            // corners and a border brush, the simple path is used for an opaque solid brush, or a
            // translucent solid brush with equal sides, except when rounded corners meet unequal
            // sides. Any other brush, or a translucent brush with unequal sides, goes complex,
            // because the simple path's side lines overlap at the corners.
            _useComplexRenderCodePath = !uniformCorners;
            if (!_useComplexRenderCodePath && borderBrush != null)
            {
                var solidColorBrush = borderBrush as SolidColorBrush;
                var uniformThickness = ThicknessIsUniform(borderThickness);
                bool useComplexRenderCodePath;
                if (solidColorBrush != null && (solidColorBrush.Color.A >= byte.MaxValue || uniformThickness))
                {
                    // For example, an opaque brush with thickness 1,2,1,2 and radius 4 takes the
                    // complex path, while the same brush with radius 0 takes the simple path and
                    // draws four lines.
                    useComplexRenderCodePath = !DoubleUtil.IsZero(cornerRadius.TopLeft) && !uniformThickness;
                }
                else
                {
                    useComplexRenderCodePath = true;
                }

                _useComplexRenderCodePath = useComplexRenderCodePath;
            }

            if (HasShadow)
            {
                // The shadow is arranged at the full size regardless of the path chosen.
                _shadow.Arrange(finalSize);
            }

            if (_useComplexRenderCodePath)
            {
                var borderRadii = new BorderRadii(cornerRadius, borderThickness, false);
                StreamGeometry streamGeometry = null;
                // The background geometry follows the inner rect and is skipped when that rect has
                // zero width or height.
                if (!DoubleUtil.IsZero(listInnerRect.Width) && !DoubleUtil.IsZero(listInnerRect.Height))
                {
                    streamGeometry = new StreamGeometry();
                    using (var streamGeometryContext = streamGeometry.Open())
                    {
                        GenerateGeometry(streamGeometryContext, listInnerRect, borderRadii);
                    }

                    streamGeometry.Freeze();
                    BackgroundGeometryCache = streamGeometry;
                }
                else
                {
                    BackgroundGeometryCache = null;
                }

                // The border geometry is the outer outline, plus the inner outline when one was
                // built. StreamGeometry's default even-odd fill leaves the inner area empty; with
                // no inner outline, the whole outer shape is filled with the border brush.
                if (!DoubleUtil.IsZero(outerRect.Width) && !DoubleUtil.IsZero(outerRect.Height))
                {
                    var borderRadii2 = new BorderRadii(cornerRadius, borderThickness, true);
                    var streamGeometry2 = new StreamGeometry();
                    using (var streamGeometryContext2 = streamGeometry2.Open())
                    {
                        GenerateGeometry(streamGeometryContext2, outerRect, borderRadii2);
                        if (streamGeometry != null)
                        {
                            GenerateGeometry(streamGeometryContext2, listInnerRect, borderRadii);
                        }
                    }

                    streamGeometry2.Freeze();
                    BorderGeometryCache = streamGeometry2;
                    return finalSize;
                }

                BorderGeometryCache = null;
                return finalSize;
            }

            // The simple path uses no geometry, so stale caches are dropped.
            BackgroundGeometryCache = null;
            BorderGeometryCache = null;
            return finalSize;
        }

        /// <summary>
        /// Computed from the current RenderSize on every read; nothing here is cached.
        /// </summary>
        public Geometry ClipGeometry
        {
            get
            {
                var outerRect = new Rect(RenderSize);
                var thickness = BorderThickness;
                return GenerateClipGeometryIfRounded(CornerRadius, outerRect, thickness)
                       ?? GenerateNonRoundedClipGeometry(outerRect, thickness);
            }
        }

        /// <summary>
        /// Returns null when every corner radius is zero or the area inside the border has zero
        /// width or height. Otherwise it returns a frozen rounded geometry with the inner size,
        /// placed at the origin.
        /// </summary>
        public static Geometry GenerateClipGeometryIfRounded(CornerRadius cornerRadius, Rect outerRect, Thickness thickness)
        {
            if (!DoubleUtil.GreaterThan(cornerRadius.TopLeft, 0.0)
                && !DoubleUtil.GreaterThan(cornerRadius.TopRight, 0.0)
                && !DoubleUtil.GreaterThan(cornerRadius.BottomLeft, 0.0)
                && !DoubleUtil.GreaterThan(cornerRadius.BottomRight, 0.0))
            {
                return null;
            }

            var listInnerRect = DeflateRect(outerRect, thickness);
            if (!DoubleUtil.IsZero(listInnerRect.Width) && !DoubleUtil.IsZero(listInnerRect.Height))
            {
                var borderRadii = new BorderRadii(cornerRadius, thickness, false);
                var streamGeometry = new StreamGeometry();
                var streamGeometryContext = streamGeometry.Open();
                using (streamGeometryContext)
                {
                    GenerateGeometry(streamGeometryContext, new Rect(listInnerRect.Size), borderRadii);
                }

                streamGeometry.Freeze();
                return streamGeometry;
            }

            return null;
        }

        /// <summary>
        /// Non-rounded clip: the rectangle inside the border thickness, frozen.
        /// </summary>
        private static Geometry GenerateNonRoundedClipGeometry(Rect outerRect, Thickness thickness)
        {
            var rectangleGeometry = new RectangleGeometry(DeflateRect(outerRect, thickness));
            rectangleGeometry.Freeze();
            return rectangleGeometry;
        }

        /// <summary>
        /// Gives the share of an edge that goes to the first of two corners whose radii overlap on
        /// it. Equal radii, including two zeros, split evenly; otherwise the split is proportional,
        /// so 30 and 10 give 30 / 40 = 0.75.
        /// </summary>
        private static double DivideSpecial(double left, double right)
        {
            if (DoubleUtil.AreClose(left, right))
            {
                return 0.5;
            }

            return left / (left + right);
        }

        /// <summary>
        /// Adds one closed, filled figure that traces rect clockwise starting on the top edge, with
        /// an elliptical arc at each corner. Each corner takes two radii from radii, one along each
        /// adjacent edge. Points are computed relative to (0,0) and then shifted to the rect's
        /// top-left.
        /// </summary>
        private static void GenerateGeometry(StreamGeometryContext ctx, Rect rect, BorderRadii radii)
        {
            var topLeft = new Point(radii.LeftTop, 0.0);
            var topRight = new Point(rect.Width - radii.RightTop, 0.0);
            var rightTop = new Point(rect.Width, radii.TopRight);
            var rightBottom = new Point(rect.Width, rect.Height - radii.BottomRight);
            var bottomRight = new Point(rect.Width - radii.RightBottom, rect.Height);
            var bottomLeft = new Point(radii.LeftBottom, rect.Height);
            var leftBottom = new Point(0.0, rect.Height - radii.BottomLeft);
            var leftTop = new Point(0.0, radii.TopLeft);
            // When two corners' radii along one edge add up to more than its length, both end
            // points move to one shared point found by DivideSpecial. For example, width 30 with
            // top radii 30 and 10 puts both points at 0.75 * 30 = 22.5.
            if (topLeft.X > topRight.X)
            {
                var split = DivideSpecial(radii.LeftTop, radii.RightTop) * rect.Width;
                topLeft.X = split;
                topRight.X = split;
            }

            if (rightTop.Y > rightBottom.Y)
            {
                var split = DivideSpecial(radii.TopRight, radii.BottomRight) * rect.Height;
                rightTop.Y = split;
                rightBottom.Y = split;
            }

            if (bottomRight.X < bottomLeft.X)
            {
                var split = DivideSpecial(radii.LeftBottom, radii.RightBottom) * rect.Width;
                bottomRight.X = split;
                bottomLeft.X = split;
            }

            if (leftBottom.Y < leftTop.Y)
            {
                var split = DivideSpecial(radii.TopLeft, radii.BottomLeft) * rect.Height;
                leftBottom.Y = split;
                leftTop.Y = split;
            }

            var vector = new Vector(rect.TopLeft.X, rect.TopLeft.Y);
            topLeft += vector;
            topRight += vector;
            rightTop += vector;
            rightBottom += vector;
            bottomRight += vector;
            bottomLeft += vector;
            leftBottom += vector;
            leftTop += vector;
            ctx.BeginFigure(topLeft, true, true);
            ctx.LineTo(topRight, true, false);
            // Arc radii are the distances from the corner to its two end points, so a clamped edge
            // also shrinks the arc. When both are zero the corner is square, and the preceding
            // line already reaches it.
            double radiusX = rect.TopRight.X - topRight.X;
            double radiusY = rightTop.Y - rect.TopRight.Y;
            if (!DoubleUtil.IsZero(radiusX) || !DoubleUtil.IsZero(radiusY))
            {
                ctx.ArcTo(rightTop, new Size(radiusX, radiusY), 0.0, false, SweepDirection.Clockwise, true, false);
            }

            ctx.LineTo(rightBottom, true, false);
            radiusX = rect.BottomRight.X - bottomRight.X;
            radiusY = rect.BottomRight.Y - rightBottom.Y;
            if (!DoubleUtil.IsZero(radiusX) || !DoubleUtil.IsZero(radiusY))
            {
                ctx.ArcTo(bottomRight, new Size(radiusX, radiusY), 0.0, false, SweepDirection.Clockwise, true, false);
            }

            ctx.LineTo(bottomLeft, true, false);
            radiusX = bottomLeft.X - rect.BottomLeft.X;
            radiusY = rect.BottomLeft.Y - leftBottom.Y;
            if (!DoubleUtil.IsZero(radiusX) || !DoubleUtil.IsZero(radiusY))
            {
                ctx.ArcTo(leftBottom, new Size(radiusX, radiusY), 0.0, false, SweepDirection.Clockwise, true, false);
            }

            ctx.LineTo(leftTop, true, false);
            radiusX = topLeft.X - rect.TopLeft.X;
            radiusY = leftTop.Y - rect.TopLeft.Y;
            if (!DoubleUtil.IsZero(radiusX) || !DoubleUtil.IsZero(radiusY))
            {
                ctx.ArcTo(topLeft, new Size(radiusX, radiusY), 0.0, false, SweepDirection.Clockwise, true, false);
            }
        }

        /// <summary>
        /// The desired size is the rounded border thickness plus the padding on each axis. The
        /// constraint only reaches the shadow, and no content is measured here.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var borderThickness = BorderThickness;
            if (UseLayoutRounding && !FrameworkAppContextSwitches_DoNotApplyLayoutRoundingToMarginsAndBorderThickness)
            {
                var dpiScaleX = UiUtil.DpiScaleX;
                var dpiScaleY = UiUtil.DpiScaleY;
                var left = RoundLayoutValue(borderThickness.Left, dpiScaleX);
                var top = RoundLayoutValue(borderThickness.Top, dpiScaleY);
                var right = RoundLayoutValue(borderThickness.Right, dpiScaleX);
                borderThickness = new Thickness(left, top, right, RoundLayoutValue(borderThickness.Bottom, dpiScaleY));
            }

            var borderSize = CollapseThickness(borderThickness);
            var paddingSize = CollapseThickness(Padding);
            if (HasShadow)
            {
                _shadow.Measure(constraint);
            }

            return new Size(borderSize.Width + paddingSize.Width, borderSize.Height + paddingSize.Height);
        }

        /// <summary>
        /// The pens are rebuilt lazily on the next simple-path render.
        /// </summary>
        private void ClearPenCache()
        {
            LeftPenCache = null;
            RightPenCache = null;
            TopPenCache = null;
            BottomPenCache = null;
        }

        /// <summary>
        /// Paints the shadow and background, separately from OnRender, which paints only the
        /// border. The context is popped only when ApplyMargin reports that it pushed something.
        /// </summary>
        public void RenderBackground(DrawingContext dc)
        {
            var pushedMargin = ApplyMargin(dc);
            RenderBackgroundInternal(dc);
            if (pushedMargin)
            {
                dc.Pop();
            }
        }

        private void RenderBackgroundInternal(DrawingContext dc)
        {
            if (HasShadow)
            {
                // The shadow is drawn first so the background covers it.
                _shadow.Render(dc);
            }

            var background = Background;
            if (background == null)
            {
                return;
            }

            // On the complex path, a missing geometry (an empty inner area) means nothing is
            // drawn.
            if (_useComplexRenderCodePath)
            {
                var backgroundGeometryCache = BackgroundGeometryCache;
                if (backgroundGeometryCache != null)
                {
                    dc.DrawGeometry(background, null, backgroundGeometryCache);
                    return;
                }
            }
            else
            {
                var useLayoutRounding = UseLayoutRounding;
                var borderThickness = BorderThickness;
                var cornerRadius = CornerRadius;
                // Only the top-left radius is checked, because the simple path is chosen only for
                // uniform corners.
                var isRounded = !DoubleUtil.IsZero(cornerRadius.TopLeft);
                Point innerTopLeft;
                Point innerBottomRight;
                // With layout rounding the top-left inset is always rounded; the app switch
                // chooses between rounding the whole bottom-right coordinate or only the right and
                // bottom thickness. For example, without rounding, a 100 x 50 size with thickness
                // 2 gives the inner rect (2,2)-(98,48).
                if (useLayoutRounding)
                {
                    var left = RoundLayoutValue(borderThickness.Left, UiUtil.DpiScaleX);
                    innerTopLeft = new Point(left, RoundLayoutValue(borderThickness.Top, UiUtil.DpiScaleY));
                    if (FrameworkAppContextSwitches_DoNotApplyLayoutRoundingToMarginsAndBorderThickness)
                    {
                        innerBottomRight = new Point(RoundLayoutValue(RenderSize.Width - borderThickness.Right, UiUtil.DpiScaleX),
                            RoundLayoutValue(RenderSize.Height - borderThickness.Bottom, UiUtil.DpiScaleY));
                    }
                    else
                    {
                        innerBottomRight = new Point(RenderSize.Width - RoundLayoutValue(borderThickness.Right, UiUtil.DpiScaleX),
                            RenderSize.Height - RoundLayoutValue(borderThickness.Bottom, UiUtil.DpiScaleY));
                    }
                }
                else
                {
                    innerTopLeft = new Point(borderThickness.Left, borderThickness.Top);
                    innerBottomRight = new Point(RenderSize.Width - borderThickness.Right, RenderSize.Height - borderThickness.Bottom);
                }

                // Nothing is drawn when the border takes up the whole size.
                if (innerBottomRight.X > innerTopLeft.X && innerBottomRight.Y > innerTopLeft.Y)
                {
                    if (isRounded)
                    {
                        // Uses the inner (false) top-left radius from BorderRadii for both axes.
                        var topLeft = new BorderRadii(cornerRadius, borderThickness, false).TopLeft;
                        dc.DrawRoundedRectangle(background, null, new Rect(innerTopLeft, innerBottomRight), topLeft, topLeft);
                        return;
                    }

                    dc.DrawRectangle(background, null, new Rect(innerTopLeft, innerBottomRight));
                }
            }
        }

        /// <summary>
        /// Draws only the border, inside the margin; the background comes from RenderBackground.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var pushedMargin = ApplyMargin(dc);
            RenderInternal(dc);
            if (pushedMargin)
            {
                dc.Pop();
            }
        }

        private void RenderInternal(DrawingContext dc)
        {
            var useLayoutRounding = UseLayoutRounding;
            // Complex path: fills the cached ring geometry with the border brush, or draws nothing
            // if either one is missing.
            if (_useComplexRenderCodePath)
            {
                var borderGeometryCache = BorderGeometryCache;
                if (borderGeometryCache != null)
                {
                    var borderBrush = BorderBrush;
                    if (borderBrush != null)
                    {
                        dc.DrawGeometry(borderBrush, null, borderGeometryCache);
                        return;
                    }
                }
            }
            else
            {
                var borderThickness = BorderThickness;
                var cornerRadius = CornerRadius;
                var topLeft = cornerRadius.TopLeft;
                var isRounded = !DoubleUtil.IsZero(topLeft);
                // The simple path draws nothing when the thickness is zero or there is no brush.
                if (!ThicknessIsZero(borderThickness))
                {
                    var borderBrush2 = BorderBrush;
                    if (borderBrush2 != null)
                    {
                        // The left pen is built even when the left side is zero, because it also
                        // serves as the uniform pen. A pen is frozen only when its brush is
                        // already frozen.
                        var pen = LeftPenCache;
                        if (pen == null)
                        {
                            pen = new Pen
                            {
                                Brush = borderBrush2,
                            };
                            if (useLayoutRounding)
                            {
                                pen.Thickness = RoundLayoutValue(borderThickness.Left, UiUtil.DpiScaleX);
                            }
                            else
                            {
                                pen.Thickness = borderThickness.Left;
                            }

                            if (borderBrush2.IsFrozen)
                            {
                                pen.Freeze();
                            }

                            LeftPenCache = pen;
                        }

                        // A pen strokes centered on its path, so the rectangle is inset by half
                        // the pen width to keep the stroke inside RenderSize. For example, width 2
                        // on 100 x 50 gives (1,1)-(99,49).
                        if (ThicknessIsUniform(borderThickness))
                        {
                            var inset = pen.Thickness * 0.5;
                            var rectangle = new Rect(new Point(inset, inset),
                                new Point(RenderSize.Width - inset, RenderSize.Height - inset));
                            if (isRounded)
                            {
                                dc.DrawRoundedRectangle(null, pen, rectangle, topLeft, topLeft);
                                return;
                            }

                            dc.DrawRectangle(null, pen, rectangle);
                            return;
                        }

                        // Unequal sides: each positive side gets a full-length line, inset by half
                        // its own pen width, with its own cached pen. The lines overlap at the
                        // corners, and ArrangeOverride sends only opaque solid brushes down this
                        // path.
                        Point lineStart;
                        Point lineEnd;
                        double halfThickness;
                        if (DoubleUtil.GreaterThan(borderThickness.Left, 0.0))
                        {
                            halfThickness = pen.Thickness * 0.5;
                            lineStart = new Point(halfThickness, 0.0);
                            lineEnd = new Point(halfThickness, RenderSize.Height);
                            dc.DrawLine(pen, lineStart, lineEnd);
                        }

                        if (DoubleUtil.GreaterThan(borderThickness.Right, 0.0))
                        {
                            pen = RightPenCache;
                            if (pen == null)
                            {
                                pen = new Pen
                                {
                                    Brush = borderBrush2,
                                };
                                if (useLayoutRounding)
                                {
                                    pen.Thickness = RoundLayoutValue(borderThickness.Right, UiUtil.DpiScaleX);
                                }
                                else
                                {
                                    pen.Thickness = borderThickness.Right;
                                }

                                if (borderBrush2.IsFrozen)
                                {
                                    pen.Freeze();
                                }

                                RightPenCache = pen;
                            }

                            halfThickness = pen.Thickness * 0.5;
                            lineStart = new Point(RenderSize.Width - halfThickness, 0.0);
                            lineEnd = new Point(RenderSize.Width - halfThickness, RenderSize.Height);
                            dc.DrawLine(pen, lineStart, lineEnd);
                        }

                        if (DoubleUtil.GreaterThan(borderThickness.Top, 0.0))
                        {
                            pen = TopPenCache;
                            if (pen == null)
                            {
                                pen = new Pen
                                {
                                    Brush = borderBrush2,
                                };
                                if (useLayoutRounding)
                                {
                                    pen.Thickness = RoundLayoutValue(borderThickness.Top, UiUtil.DpiScaleY);
                                }
                                else
                                {
                                    pen.Thickness = borderThickness.Top;
                                }

                                if (borderBrush2.IsFrozen)
                                {
                                    pen.Freeze();
                                }

                                TopPenCache = pen;
                            }

                            halfThickness = pen.Thickness * 0.5;
                            lineStart = new Point(0.0, halfThickness);
                            lineEnd = new Point(RenderSize.Width, halfThickness);
                            dc.DrawLine(pen, lineStart, lineEnd);
                        }

                        if (DoubleUtil.GreaterThan(borderThickness.Bottom, 0.0))
                        {
                            pen = BottomPenCache;
                            if (pen == null)
                            {
                                pen = new Pen()
                                {
                                    Brush = borderBrush2,
                                };
                                if (useLayoutRounding)
                                {
                                    pen.Thickness = RoundLayoutValue(borderThickness.Bottom, UiUtil.DpiScaleY);
                                }
                                else
                                {
                                    pen.Thickness = borderThickness.Bottom;
                                }

                                if (borderBrush2.IsFrozen)
                                {
                                    pen.Freeze();
                                }

                                BottomPenCache = pen;
                            }

                            halfThickness = pen.Thickness * 0.5;
                            lineStart = new Point(0.0, RenderSize.Height - halfThickness);
                            lineEnd = new Point(RenderSize.Width, RenderSize.Height - halfThickness);
                            dc.DrawLine(pen, lineStart, lineEnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A second call returns early. The shadow is disposed only during explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _shadow.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
