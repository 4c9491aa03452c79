/*
 * Draws a filled arrowhead at the end of a route leg section, pointing along the section's final
 * direction. The geometry is built once; a transform group rotates it and then moves it to the
 * section's device endpoint through a content-to-viewport translation from the route container, so
 * pan and zoom move it with no extra code here. Setting Section moves the event subscription to
 * the new section, rebuilds the pen and recomputes position and angle. Render draws only while a
 * pen exists and the section has an ending vector.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Wayfinding;

internal class RouteArrowhead
{
    private RouteLegSection _section;
    private Pen _pen;

    private readonly RouteContainer _container;

    private readonly PathGeometry _geometry = new PathGeometry();
    /// <summary>
    /// Endpoint in device coordinates; the bound translation follows changes to its X and Y, so
    /// updating it moves the arrowhead.
    /// </summary>
    private readonly NotifiablePoint _deviceEndpoint = 
        new NotifiablePoint(0, 0);
    private readonly RotateTransform _rotation = new RotateTransform();

    /// <summary>
    /// Angle is the full opening in degrees between the two sides; Length is the length of each
    /// side.
    /// </summary>
    private const double Angle = 45;
    private const double Length = 12;

    public RouteArrowhead(RouteContainer container)
    {
        _container = container;

        // Define geometry that points east.
        var figure = new PathFigure() {
            StartPoint = new Point(0, 0),
            IsClosed = true,
            IsFilled = true,
        };
        var polylineSegment = new PolyLineSegment();
        // The start point (0, 0) is the tip; the other corners lie Length away at plus and minus
        // Angle/2 from the +x axis, about (11.09, ±4.59).
        AddFigurePoints(polylineSegment.Points);
        figure.Segments.Add(polylineSegment);
        _geometry.Figures.Add(figure);

        // Transform for rotation properties and to update content -> viewport
        // translation whenever the player does so we don't have to subscribe
        // to an event.

        var group = new TransformGroup();
        group.Children.Add(_rotation);
        var translation = _container.CreateContentToViewportTranslateTransform(
            _deviceEndpoint);

        group.Children.Add(translation);
        _geometry.Transform = group;
    }

    private void AddFigurePoints(PointCollection figurePoints)
    {
        var v = new Vector(Length, 0);        
        var rx = new Matrix();

        rx.Rotate(Angle/2.0);
        var left = v * rx;
        figurePoints.Add(new Point(left.X, left.Y));

        rx.Rotate(-Angle);
        var right = v * rx;
        figurePoints.Add(new Point(right.X, right.Y));
    }

    private void SetCanRender(bool value)
    {
        // Redraws only on a change, so repeated updates with the same result cause no extra
        // invalidation.
        if(_canRender != value)
        {
            Invalidate();
            _canRender = value;
        }
    }

    public RouteLegSection Section
    {
        get
        {
            return _section;
        }

        set
        {
            // Unsubscribe from the old section first so its later changes no longer move this
            // arrowhead.
            if(Section != null)
            {
                Section.EndingVectorChanged -= 
                    this.Section_EndingVectorChanged;
            }

            _section = value;
            UpdatePen();
            UpdateTransforms();

            if(Section != null)
            {
                Section.EndingVectorChanged += 
                    this.Section_EndingVectorChanged;
            }
        }
    }

    private void UpdatePen()
    {
        if(Section == null)
        {
            _pen = null; 
            return;
        }

        // Clone and adjust styles for pen.
        _pen = Section.LinePen.CloneCurrentValue();
        _pen.DashStyle = DashStyles.Solid;
        _pen.Freeze();
    }

    private void Section_EndingVectorChanged(object sender, EventArgs e)
    {
        UpdateTransforms();
    }

    private void UpdateTransforms()
    {
        // A null section or a null ending vector hides the arrowhead; position and angle are only
        // updated while it can render.
        var devicePoints = Section?.EndingVector;

        var canRender = devicePoints != null;
        SetCanRender(canRender);

        if(canRender)
        {
            // Update location.
            SetEndpoint(devicePoints.Item2);

            // Update rotation.
            UpdateRotation(devicePoints);            
        }
    }

    private void SetEndpoint(Point value)
    {
        _deviceEndpoint.X = value.X;
        _deviceEndpoint.Y = value.Y;
    }

    private void UpdateRotation(Tuple<Point, Point> devicePoints)
    {
        // v points from the end back toward the earlier point; rotating by the angle from the x
        // axis to v puts the corners behind the tip, e.g. a line ending while moving right gives v
        // = (-1, 0) and 180°.
        var v = devicePoints.Item1 - devicePoints.Item2;
        var x = new Vector(1.0, 0.0);
        _rotation.Angle = -Vector.AngleBetween(v, x);
    }

    private void Invalidate()
    {
        _container.InvalidateVisual();
    }

    private bool _canRender = false;

    public void Render(DrawingContext dc)
    {
        if(_pen != null && _canRender)
        {
            dc.DrawGeometry(_pen.Brush, _pen, _geometry);
        }
    }
}
