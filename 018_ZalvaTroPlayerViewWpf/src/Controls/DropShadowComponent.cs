/*
 * Draws a soft drop shadow under a rounded rectangle for an owner element. ArrangeOverride turns
 * the arranged size, CornerRadius and BorderThickness into eight strips plus a solid interior. The
 * strips are four straight edges with linear gradients and four corners with radial gradients,
 * each fading from the shadow color to transparent over the blur width. These are cached as frozen
 * brushes, geometry and guideline sets. OnRender only reads that cache: it shifts everything by
 * Depth along Direction and draws the strips, then the interior, so it relies on an arrange pass
 * having run first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.Controls;

internal class DropShadowComponent : ElementComponent
{
    private Color _color = Colors.Black;
    private double _blurRadius = 5;
    private double _depth = 5;
    /// <summary>
    /// Degrees, counted counter-clockwise from the positive x axis as OnRender converts it; the
    /// default 315 yields an offset to the right and downward.
    /// </summary>
    private double _direction = 315;

    private Thickness _borderThickness;
    private CornerRadius _cornerRadius;

    /// <summary>
    /// Filled by ComputeShadowLines during arrange and read in order by OnRender; the interior
    /// fields below are built in the same pass from the same outline.
    /// </summary>
    private ShadowLine[] _shadowLines;
    private Geometry _interiorGeometry;
    private Brush _interiorBrush;
    private GuidelineSet _interiorGuidelines;

    /// <summary>
    /// Defines the color of the DropShadowEffect.
    /// </summary>
    public Color Color
    {
        get { return _color; }
        set
        {
            if (_color != value)
            {
                _color = value;
                // These four shadow setters request only a redraw; BorderThickness and
                // CornerRadius below also invalidate measure because they change the outline.
                InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Defines the blur radius of the DropShadowEffect.
    /// </summary>
    public double BlurRadius
    {
        get { return _blurRadius; }
        set
        {
            if (_blurRadius != value)
            {
                _blurRadius = value;
                InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Defines the shadow depth of the DropShadowEffect.
    /// </summary>
    public double Depth
    {
        get { return _depth; }
        set
        {
            if (_depth != value)
            {
                _depth = value;
                InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Defines the direction of the DropShadowEffect.
    /// </summary>
    public double Direction
    {
        get { return _direction; }
        set
        {
            if (_direction != value)
            {
                _direction = value;
                InvalidateVisual();
            }
        }
    }

    public Thickness BorderThickness
    {
        get
        {
            return _borderThickness;
        }
        set
        {
            // A value rejected by Presentation.IsThicknessValid is dropped silently and the
            // previous thickness stays in effect.
            if (_borderThickness != value && IsBorderThicknessValid(value))
            {
                _borderThickness = value;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    private static bool IsBorderThicknessValid(Thickness borderThickness)
    {
        return Presentation.IsThicknessValid(borderThickness, false, false, false, false);
    }

    public CornerRadius CornerRadius
    {
        get { return _cornerRadius; }
        set
        {
            // Invalid radii are ignored the same way, keeping the previous CornerRadius.
            if (_cornerRadius != value && IsCornerRadiusValid(value))
            {
                _cornerRadius = value;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    private static bool IsCornerRadiusValid(CornerRadius radius)
    {
        return Presentation.IsCornerRadiusValid(radius, false, false, false, false);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // The base arrange returns the size unchanged, so the shadow covers exactly the space the
        // component was given, starting at (0,0).
        finalSize = base.ArrangeOverride(finalSize);

        CornerRadius cornerRadius = CornerRadius;
        Thickness borderThickness = BorderThickness;
        Rect rect = new Rect(finalSize);
        Color color = Color;

        double blurRadius = Math.Min(BlurRadius, 255); // must be in range [0 - 255]
        // Color.Multiply scales every channel, alpha included, so a wider blur gives a fainter
        // shadow: BlurRadius 5 scales by 1 - 5/255 ≈ 0.98, and BlurRadius 255 makes it fully
        // transparent.
        color = Color.Multiply(color, (float)(1 - (blurRadius / 255)));

        // BorderRadii supplies the per-side radii (LeftTop, TopLeft and so on) that
        // GeneratePointsAndArcs uses to place the tangent points.
        var radii = new BorderRadii(cornerRadius, borderThickness, true);
        ComputeShadowLines(color, blurRadius, rect, radii);

        return finalSize;
    }

    protected override void OnRender(DrawingContext dc)
    {
        double depth = Depth;
        // Direction is stored in degrees and converted to radians for Math.Cos and Math.Sin.
        double direction = Math.PI / 180 * Direction;

        var offsetX = depth * Math.Cos(direction);
        // The y component is negated because screen y grows downward: Depth 5 at 315° gives cos ≈
        // 0.707 and sin ≈ -0.707, so the offset is about (3.54, 3.54), right and down.
        var offsetY = -depth * Math.Sin(direction);

        // Apply shadow depth offset and opacity:

        dc.PushTransform(new TranslateTransform(offsetX, offsetY));
        // Opacity is pushed here even at 1.0, which keeps the two final Pop calls matched to this
        // opacity and the transform above.
        dc.PushOpacity(Opacity);

        // Draw shadow areas:

        foreach (var shadowLine in _shadowLines)
        {
            // Each strip snaps its own edges to device pixels, and its guideline set is popped
            // before the next strip is drawn.
            dc.PushGuidelineSet(shadowLine.Guidelines);
            dc.DrawRectangle(shadowLine.Brush, null, shadowLine.Rect);
            dc.Pop();
        }

        // Draw interior:

        dc.PushGuidelineSet(_interiorGuidelines);
        // The interior is drawn after the strips; since its geometry has the strip rectangles cut
        // out, no area is painted twice.
        dc.DrawGeometry(_interiorBrush, null, _interiorGeometry);
        dc.Pop();

        // Pops the opacity, then the transform, in reverse order of the pushes above.
        dc.Pop();
        dc.Pop();
    }

    private void ComputeShadowLines(Color color, double blurRadius, Rect rect, BorderRadii radii)
    {
        // points are the eight tangent points where straight edges meet corner arcs; arcSizes are
        // the corner sizes left after any overlap correction.
        GeneratePointsAndArcs(rect, radii, out var points, out var arcSizes);

        // Fully transparent color, used to ensure smooth transitions.
        Color transColor = color;
        // Same RGB as the shadow with zero alpha, so the gradients fade out without shifting hue.
        transColor.A = 0;

        // Half of blur radius:
        double halfBlur = blurRadius / 2;

        // Each tangent point is pushed outward by half the blur, perpendicular to its own edge (up
        // for the top edge, right for the right edge, and so on), marking the outer end of the
        // fade.
        Point[] offsetPoints = new Point[]
        {
            new Point(points[0].X,     points[0].Y - halfBlur),
            new Point(points[1].X,     points[1].Y - halfBlur),
            new Point(points[2].X + halfBlur,  points[2].Y),
            new Point(points[3].X + halfBlur,  points[3].Y),
            new Point(points[4].X,     points[4].Y + halfBlur),
            new Point(points[5].X,     points[5].Y + halfBlur),
            new Point(points[6].X - halfBlur,  points[6].Y),
            new Point(points[7].X - halfBlur,  points[7].Y),
        };

        // Top edge strip spans from above point 0 down to point 1; at 90° the gradient runs top to
        // bottom, transparent outside and solid at the edge.
        var shadowLine1 = new ShadowLine(new Rect(offsetPoints[0],
                                            points[1]),
                                            new LinearGradientBrush(transColor, color, 90));
        // Top-right corner box runs from above point 1 to the right of point 2, and its
        // bottom-left corner is the arc's center. With a radius of 10 and halfBlur 5 the box is 15
        // by 15, and the radial fade runs from 10 to 15.
        var arcRect20 = new Rect(offsetPoints[1], offsetPoints[2]);
        var shadowLine2 = new ShadowLine(arcRect20, ArcBrush(arcRect20,
                                                                arcRect20.BottomLeft,
                                                                halfBlur,
                                                                color,
                                                                transColor));

        // Right edge strip: angle 0 runs left to right, solid at the edge and transparent outward.
        var shadowLine3 = new ShadowLine(new Rect(points[2],
                                            offsetPoints[3]),
                                            new LinearGradientBrush(color, transColor, 0));
        // The other corners follow the same pattern; the center passed each time is the box corner
        // that sits at the arc's center inside the shape.
        var arcRect40 = new Rect(offsetPoints[3], offsetPoints[4]);
        var shadowLine4 = new ShadowLine(arcRect40, ArcBrush(arcRect40,
                                                                arcRect40.TopLeft,
                                                                halfBlur,
                                                                color,
                                                                transColor));

        // Bottom strip fades downward, solid at the edge.
        var shadowLine5 = new ShadowLine(new Rect(points[4],
                                                offsetPoints[5]),
                                                new LinearGradientBrush(color, transColor, 90));
        var arcRect60 = new Rect(offsetPoints[5], offsetPoints[6]);
        var shadowLine6 = new ShadowLine(arcRect60, ArcBrush(arcRect60,
                                                                arcRect60.TopRight,
                                                                halfBlur,
                                                                color,
                                                                transColor));

        // Left strip fades leftward, so the transparent color is the start of the gradient.
        var shadowLine7 = new ShadowLine(new Rect(points[6],
                                            offsetPoints[7]),
                                            new LinearGradientBrush(transColor, color, 0));
        var arcRect80 = new Rect(offsetPoints[7], offsetPoints[0]);
        var shadowLine8 = new ShadowLine(arcRect80, ArcBrush(arcRect80,
                                                                arcRect80.BottomRight,
                                                                halfBlur,
                                                                color,
                                                                transColor));

        _shadowLines = new ShadowLine[] {
            shadowLine1, shadowLine2,
            shadowLine3, shadowLine4,
            shadowLine5, shadowLine6,
            shadowLine7, shadowLine8
        };


        // The rounded outline is built from the same points and arc sizes, so the interior meets
        // the strips exactly.
        _interiorGeometry = new StreamGeometry();
        using (StreamGeometryContext ctx = ((StreamGeometry)_interiorGeometry).Open())
        {
            GenerateGeometry(ctx, points, arcSizes);
        }
        
        // Two x and two y guidelines per strip, 16 of each, so the interior's cut edges snap to
        // the same device pixels as the strips they border.
        var guidelineX = new double[_shadowLines.Length * 2];
        var guidelineY = new double[_shadowLines.Length * 2];

        int index = 0;
        foreach (var shadowLine in _shadowLines)
        {
            // Subtracting each strip rectangle removes the corner boxes, which the radial brushes
            // already fill solid up to the arc, so translucent shadow color never doubles up.
            _interiorGeometry = Geometry.Combine(_interiorGeometry, new RectangleGeometry(shadowLine.Rect), GeometryCombineMode.Exclude, null);

            var shadowRect = shadowLine.Rect;
            guidelineX[index] = shadowRect.Left;
            guidelineY[index++] = shadowRect.Top;
            guidelineX[index] = shadowRect.Right;
            guidelineY[index++] = shadowRect.Bottom;
        }

        // Frozen objects are immutable and skip WPF change tracking; the next arrange replaces
        // them rather than editing them.
        _interiorGeometry.Freeze();

        _interiorBrush = new SolidColorBrush(color);
        _interiorBrush.Freeze();

        _interiorGuidelines = new GuidelineSet(guidelineX, guidelineY);
        _interiorGuidelines.Freeze();
    }

    /// <summary>
    /// Places the eight tangent points of the rounded outline inside rect, then derives each
    /// corner's arc size from them.
    /// </summary>
    private static void GeneratePointsAndArcs(Rect rect, BorderRadii radii, out Point[] points, out Size[] arcSizes)
    {
        // Points are laid out, starting top-left, clockwise:
        //
        // [0]+---[1]
        // [7]|     |[2]
        // [6]+-----+[3]
        //     [5] [4]

        points = new Point[]
        {
            new Point(radii.LeftTop,            0),
            new Point(rect.Width - radii.RightTop,      0),
            new Point(rect.Width,               radii.TopRight),
            new Point(rect.Width,               rect.Height - radii.BottomRight),
            new Point(rect.Width - radii.RightBottom,   rect.Height),
            new Point(radii.LeftBottom,         rect.Height),
            new Point(0,                        rect.Height - radii.BottomLeft),
            new Point(0,                        radii.TopLeft)
        };

        // Take radius into account
        if (points[0].X > points[1].X)
        {
            // When two radii on one side add up to more than its length, the side is split in
            // proportion. Width 100 with LeftTop 80 and RightTop 40 gives 80 and 60, which cross,
            // so both points move to 80/120 × 100 ≈ 66.7. The branch runs only when the sum
            // exceeds the side, so the divisor is positive.
            points[0].X = points[1].X = radii.LeftTop / (radii.LeftTop + radii.RightTop) * rect.Width;
        }
        if (points[2].Y > points[3].Y)
        {
            points[2].Y = points[3].Y = radii.TopRight / (radii.TopRight + radii.BottomRight) * rect.Height;
        }
        if (points[4].X < points[5].X)
        {
            points[4].X = points[5].X = radii.LeftBottom / (radii.LeftBottom + radii.RightBottom) * rect.Width;
        }
        if (points[6].Y < points[7].Y)
        {
            points[6].Y = points[7].Y = radii.TopLeft / (radii.TopLeft + radii.BottomLeft) * rect.Height;
        }

        // Shifts points from the rectangle's local frame to its position; for the Rect built from
        // a size in ArrangeOverride this offset is (0,0).
        Vector toTopLeft = new Vector(rect.TopLeft.X, rect.TopLeft.Y);
        for (int i = 0; i < points.Length; i++)
        {
            points[i] += toTopLeft;
        }

        // Index 0 is the top-right corner, then bottom-right, bottom-left and top-left, matching
        // the order GenerateGeometry draws the arcs; after overlap correction a size can be
        // smaller than the requested radius.
        arcSizes = new Size[]
        {
            new Size(rect.TopRight.X - points[1].X, points[2].Y - rect.TopRight.Y),
            new Size(rect.BottomRight.X - points[4].X, rect.BottomRight.Y - points[3].Y),
            new Size(points[5].X - rect.BottomLeft.X, rect.BottomLeft.Y - points[6].Y),
            new Size(points[0].X - rect.TopLeft.X, points[7].Y - rect.TopLeft.Y)
        };
    }

    /// <summary>
    /// Overload that computes the points and arc sizes itself before building the outline.
    /// </summary>
    private static void GenerateGeometry(StreamGeometryContext ctx, Rect rect, BorderRadii radii)
    {
        GeneratePointsAndArcs(rect, radii, out Point[] points, out Size[] arcSizes);
        GenerateGeometry(ctx, points, arcSizes);
    }

    /// <summary>
    /// Writes one filled, closed figure clockwise from point 0, with a straight line for each edge
    /// and an elliptical arc of the computed size for each corner.
    /// </summary>
    private static void GenerateGeometry(StreamGeometryContext ctx, Point[] points, Size[] arcSizes)
    {
        // Line from [0] to [1]
        ctx.BeginFigure(points[0], true, true);
        ctx.LineTo(points[1], true, false);
        // A zero arc size means a square corner: the two tangent points coincide at the corner, so
        // the arc is skipped.
        if (!Presentation.SizeIsZero(arcSizes[0]))
        {
            ctx.ArcTo(points[2], arcSizes[0], 0, false, SweepDirection.Clockwise, true, false);
        }

        // Line from [2] to [3]
        ctx.LineTo(points[3], true, false);
        if (!Presentation.SizeIsZero(arcSizes[1]))
        {
            ctx.ArcTo(points[4], arcSizes[1], 0, false, SweepDirection.Clockwise, true, false);
        }

        // Line from [4] to [5]
        ctx.LineTo(points[5], true, false);
        if (!Presentation.SizeIsZero(arcSizes[2]))
        {
            ctx.ArcTo(points[6], arcSizes[2], 0, false, SweepDirection.Clockwise, true, false);
        }

        // Line from [6] to [7]
        ctx.LineTo(points[7], true, false);
        if (!Presentation.SizeIsZero(arcSizes[3]))
        {
            // The closing arc returns to point 0; BeginFigure's isClosed flag closes the figure in
            // any case.
            ctx.ArcTo(points[0], arcSizes[3], 0, false, SweepDirection.Clockwise, true, false);
        }
    }

    /// <summary>
    /// Builds a radial fade for one corner box: solid color out to the arc radius, then transparent
    /// at the box's far edge.
    /// </summary>
    private static Brush ArcBrush(Rect arcRect, Point center, double blurRadius, Color color, Color transColor)
    {
        // blurRadius here receives halfBlur, so subtracting it from the box leaves the arc radius
        // itself.
        var half = new Size(
            arcRect.Width - blurRadius,
            arcRect.Height - blurRadius);

        double diag = Math.Sqrt(arcRect.Width * arcRect.Width + arcRect.Height * arcRect.Height);
        // blend is where the fade begins, as a fraction of the gradient radius: a 15 by 15 box
        // with halfBlur 5 gives sqrt(200)/sqrt(450) ≈ 0.667.
        double blend = Math.Sqrt(half.Width * half.Width + half.Height * half.Height) / diag;

        // Absolute mapping puts Center and the radii in arcRect's coordinates; Pad keeps
        // everything past the last stop transparent, which hides the box's outer corner.
        var brush = new RadialGradientBrush
        {
            GradientStops =
                                    new GradientStopCollection(new GradientStop[]
                                    {
                                        new GradientStop(color,    0),
                                        new GradientStop(color,    blend),
                                        new GradientStop(transColor, 1)
                                    }),
            MappingMode = BrushMappingMode.Absolute,
            Center = center,
            GradientOrigin = center,
            RadiusX = arcRect.Width,
            RadiusY = arcRect.Height,
            SpreadMethod = GradientSpreadMethod.Pad
        };

        return brush;
    }

    /// <summary>
    /// One shadow strip: the area it fills, its frozen brush and a guideline set on its four edges.
    /// </summary>
    private struct ShadowLine
    {
        internal Rect Rect;
        internal Brush Brush;
        internal GuidelineSet Guidelines;

        public ShadowLine(Rect rect, Brush brush)
        {
            Rect = rect;
            Brush = brush;

            if (Brush.CanFreeze)
            {
                Brush.Freeze();
            }

            // Guidelines on the strip's own edges snap it to whole device pixels when it is drawn.
            Guidelines = new GuidelineSet(new double[] { rect.Left, rect.Right }, new double[] { rect.Top, rect.Bottom });
            Guidelines.Freeze();
        }
    }
}
