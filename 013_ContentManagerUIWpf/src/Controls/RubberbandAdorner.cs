/*
 * Draws a dashed rectangle over a MutableCanvas while the left button is held, and marks as
 * selected each content item whose bounds lie wholly inside it. The start point comes from the
 * constructor. Each mouse move sets the end point, redraws the rectangle and then recomputes the
 * selection, in that order. Releasing the mouse frees the capture and removes the adorner from its
 * layer, which ends the session.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// A custom <see cref="Adorner"/> to show a rubberband when performing a drag-selection onto a <see cref="MutableCanvas"/>.
/// </summary>
/// <seealso cref="System.Windows.Documents.Adorner" />
public class RubberbandAdorner : AdornerBase
{
    /// <summary>
    /// The <see cref="MutableCanvas"/> being drag-selected.
    /// </summary>
    private readonly MutableCanvas _canvas;

    /// <summary>
    /// Host for the rubberband; it is added to Visuals in the constructor and arranged over the
    /// full adorner size in ArrangeOverride.
    /// </summary>
    private readonly Canvas          _adornerCanvas;

    private readonly Rectangle       _rubberband;

    /// <summary>
    /// The starting point of the rubberband.
    /// </summary>
    private Point? _startPoint;

    /// <summary>
    /// The current mouse position, where the rubberband ends.
    /// </summary>
    private Point? _endPoint;

    public RubberbandAdorner(MutableCanvas canvas, Point? dragStartPoint)
        : base(canvas)
    {
        _canvas          = canvas;
        _startPoint      = dragStartPoint;

        // A transparent rather than null background makes the whole canvas hit-testable, so mouse
        // moves over empty space still reach this adorner.
        _adornerCanvas   = new Canvas {Background = Brushes.Transparent};

        Visuals.Add(_adornerCanvas);

        _rubberband      = new Rectangle
        {
            Stroke          = Brushes.Navy,
            StrokeThickness = 1.0,
            StrokeDashArray = new DoubleCollection {2}
        };

        _adornerCanvas.Children.Add(_rubberband);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // Capturing keeps move events coming even when the pointer leaves the adorner during
            // the drag.
            if (!IsMouseCaptured)
            {
                CaptureMouse();
            }

            _endPoint = e.GetPosition(this);
            UpdateRubberband();
            UpdateSelection();

            e.Handled = true;
        }
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        if (IsMouseCaptured)
        {
            ReleaseMouseCapture();
        }

        if (Parent is AdornerLayer layer)
        {
            layer.Remove(this);
        }
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _adornerCanvas.Arrange(new Rect(arrangeBounds));

        return arrangeBounds;
    }

    /// <summary>
    /// Example: start (50,40) and end (20,70) give left 20, top 40, width 30 and height 30, so
    /// dragging up or left still yields a non-negative size; with either point null nothing is
    /// drawn.
    /// </summary>
    private void UpdateRubberband()
    {
        if ((_startPoint != null) && (_endPoint != null))
        {
            double left   = Math.Min(_startPoint.Value.X, _endPoint.Value.X);
            double top    = Math.Min(_startPoint.Value.Y, _endPoint.Value.Y);

            double width  = Math.Abs(_startPoint.Value.X - _endPoint.Value.X);
            double height = Math.Abs(_startPoint.Value.Y - _endPoint.Value.Y);

            _rubberband.Width  = width;
            _rubberband.Height = height;

            Canvas.SetLeft(_rubberband, left);
            Canvas.SetTop(_rubberband, top);
        }
    }

    private void UpdateSelection()
    {
        if ((_startPoint != null) && (_endPoint != null))
        {
            // Building a Rect from two points puts them in order, as UpdateRubberband does by
            // hand. Contains needs the item to lie fully inside, so partly covered items are
            // deselected.
            var rubberBand = new Rect(_startPoint.Value, _endPoint.Value);

            foreach (MoveResizeContent item in _canvas.ContentItems)
            {
                Rect relativeBounds    = VisualTreeHelper.GetDescendantBounds(item);
                Rect transformedBounds = item.TransformToAncestor(_canvas).TransformBounds(relativeBounds);
                item.IsSelected        = rubberBand.Contains(transformedBounds);
            }
        }
    }
}
