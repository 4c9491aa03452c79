/*
 * Turns mouse input over a ruler strip into marker requests and keeps a hover line under the
 * pointer. Moving the mouse raises a temporary request and moves the current line, while a left
 * click raises a lasting one. Pointer positions are divided by ZoomScale before they are reported
 * and multiplied back when the line is placed, so subscribers work in unscaled units while the
 * line is drawn in screen pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.Controls.Ruler;

public class RulerLineDisplay : Canvas
{
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(RulerLineDisplay),
            new FrameworkPropertyMetadata(Orientation.Horizontal, (o, _) => (o as RulerLineDisplay)?.DirectionChanged()));

    public static readonly DependencyProperty ZoomScaleProperty =
        DependencyProperty.Register(
            nameof(ZoomScale),
            typeof(double),
            typeof(RulerLineDisplay),
            new FrameworkPropertyMetadata(1.0));

    private readonly RulerLine _currentLine;

    public RulerLineDisplay()
    {
        // The line starts off-canvas at (-100, -100) and stays hidden until a caller makes it
        // visible.
        _currentLine = new RulerLine(this, new Point(-100, -100), true);
        SetCurrentVisible(false);
        MouseLeftButtonDown += This_MouseLeftButtonDown;
        MouseMove += This_MouseMove;
    }

    public Orientation Orientation
    {
        get => (Orientation) GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public double ZoomScale
    {
        get => (double) GetValue(ZoomScaleProperty);
        set => SetValue(ZoomScaleProperty, value);
    }

    private void This_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        RequestMarker(e, false);
    }

    private void This_MouseMove(object sender, MouseEventArgs e)
    {
        Point position = RequestMarker(e, true);
        RefreshCurrentRulerLine(position);
    }

    private Point RequestMarker(MouseEventArgs e, bool isTemporary)
    {
        // Markers run across the ruler, so a horizontal ruler asks for a vertical marker.
        Orientation opposite = Orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
        double scale = ZoomScale;
        Point originalPosition = e.GetPosition(this);
        Point position = new Point(originalPosition.X / scale, originalPosition.Y / scale);
        // Only the coordinate along the ruler is rounded, using Math.Round's default to-even
        // midpoint rule: at scale 2 a pointer X of 301 gives 150.5, which is reported as 150. The
        // returned point stays unrounded, so the hover line tracks the pointer exactly.
        double pos = Math.Round(Orientation == Orientation.Horizontal ? position.X : position.Y);
        OnMarkerRequested(new RulerMarkerEventArgs(opposite, pos, isTemporary));
        return position;
    }

    public event EventHandler<RulerMarkerEventArgs>? MarkerRequested;

    private void OnMarkerRequested(RulerMarkerEventArgs e) => MarkerRequested?.Invoke(this, e);

    public void SetCurrentVisible(bool visible)
    {
        _currentLine.SetVisible(visible);
        _currentLine.RefreshText();
    }

    /// <summary>
    /// Takes an unscaled position along the ruler axis, and the other coordinate stays 0.
    /// </summary>
    public void SetCurrentPosition(double position)
    {
        Point point = new();

        if (Orientation == Orientation.Horizontal)
        {
            point.X = position;
        }
        else
        {
            point.Y = position;
        }

        RefreshCurrentRulerLine(point);
    }

    public void ParentSizeChanged()
    {
        _currentLine.ParentResized();
        _currentLine.RefreshText();
    }

    private void DirectionChanged()
    {
        _currentLine.ChangeDirection();
        _currentLine.SetRotation();
    }

    private void RefreshCurrentRulerLine(Point position)
    {
        double scale = ZoomScale;
        _currentLine.MoveLineTo(new Point(position.X * scale, position.Y * scale), scale);
        _currentLine.ParentResized();
        _currentLine.RefreshText();
    }
}
