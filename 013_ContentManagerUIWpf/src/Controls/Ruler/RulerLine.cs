using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ContentManager.UI.Wpf.Controls.Ruler;

/// <summary>
/// A marker across a ruler: a line at a screen position and, when asked for, a label giving that
/// position in unzoomed units.
/// </summary>
internal class RulerLine
{
    private readonly RulerLineDisplay _display;
    private readonly Line _line = new() { Stroke = Brushes.Red, StrokeThickness = 1, IsHitTestVisible = false };
    private readonly TextBlock _text = new() { FontSize = 9, Foreground = Brushes.Red, IsHitTestVisible = false };
    private Point _position;
    private double _scale = 1.0;

    public RulerLine(RulerLineDisplay display, Point position, bool showText)
    {
        _display = display;
        _position = position;
        _display.Children.Add(_line);
        if (showText)
        {
            _display.Children.Add(_text);
        }
        ChangeDirection();
        SetRotation();
    }

    private bool IsHorizontal => _display.Orientation == Orientation.Horizontal;

    public void SetVisible(bool visible)
    {
        _line.Visibility = _text.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public void MoveLineTo(Point position, double scale)
    {
        _position = position;
        _scale = scale;
    }

    /// <summary>
    /// The line spans the ruler's thickness at the position; the label sits just after it.
    /// </summary>
    public void ParentResized()
    {
        if (IsHorizontal)
        {
            _line.X1 = _line.X2 = _position.X;
            _line.Y1 = 0;
            _line.Y2 = _display.ActualHeight;
            Canvas.SetLeft(_text, _position.X + 2);
            Canvas.SetTop(_text, 0);
        }
        else
        {
            _line.Y1 = _line.Y2 = _position.Y;
            _line.X1 = 0;
            _line.X2 = _display.ActualWidth;
            Canvas.SetLeft(_text, 0);
            Canvas.SetTop(_text, _position.Y + 2);
        }
    }

    public void RefreshText()
    {
        double position = (IsHorizontal ? _position.X : _position.Y) / _scale;
        _text.Text = Math.Round(position).ToString(CultureInfo.CurrentCulture);
    }

    public void ChangeDirection()
    {
        ParentResized();
    }

    /// <summary>
    /// On a vertical ruler the label is turned to run along the ruler.
    /// </summary>
    public void SetRotation()
    {
        _text.LayoutTransform = IsHorizontal ? Transform.Identity : new RotateTransform(-90);
    }
}
