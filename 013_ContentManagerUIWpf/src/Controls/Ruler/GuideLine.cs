using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.Wpf.Controls.Ruler;

/// <summary>
/// A Wpf control for drawing a guideline to assist in displayed attribute positioning.
/// </summary>
/// <seealso cref="System.Windows.Controls.Control" />
public class GuideLine : Control, IDragElement
{
    /// <summary>
    /// A vertical guide only checks against edges spread horizontally, that is left, centre and
    /// right. A horizontal guide uses top, middle and bottom.
    /// </summary>
    private static readonly List<MoveResizeEdge> VerticalEdges = new()
                                                                 {
                                                                     MoveResizeEdge.Left,
                                                                     MoveResizeEdge.Center,
                                                                     MoveResizeEdge.Right
                                                                 };

    private static readonly List<MoveResizeEdge> HorizontalEdges = new()
                                                                   {
                                                                       MoveResizeEdge.Top,
                                                                       MoveResizeEdge.Middle,
                                                                       MoveResizeEdge.Bottom
                                                                   };

    static GuideLine()
    {
        // Provides a default template:
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GuideLine),
            new FrameworkPropertyMetadata(typeof(GuideLine)));
    }

    public GuideLine()
    {
        DeleteCommand = new RelayCommand(Delete);
    }

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(GuideLine),
            new PropertyMetadata(Orientation.Vertical));

    public static readonly DependencyProperty ThumbVisibilityProperty =
        DependencyProperty.Register("ThumbVisibility",
            typeof(Visibility), typeof(GuideLine),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Only edgeToCheck is tested; edgeToShow has no effect on the result.
    /// </summary>
    public bool IsValidEdge(MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow)
    {
        List<MoveResizeEdge> validEdges = (Orientation == Orientation.Vertical)
                                              ? VerticalEdges
                                              : HorizontalEdges;

        return validEdges.Contains(edgeToCheck);
    }

    public bool IsAbsolutePosition => true;

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);

        set => SetValue(OrientationProperty, value);
    }

    public Visibility ThumbVisibility
    {
        get => (Visibility) GetValue(ThumbVisibilityProperty);

        set => SetValue(ThumbVisibilityProperty, value);
    }

    public Rect Bounds
    {
        // Position comes from the attached Canvas properties. The line has zero thickness across
        // its direction, so a vertical guide has width 0.
        get => new(
            Canvas.GetLeft(this),
            Canvas.GetTop(this),
            Orientation == Orientation.Horizontal ? ActualWidth : 0,
            Orientation == Orientation.Vertical ? ActualHeight : 0);

        // The setter ignores the value; a guide is moved by its own drag handling and not by a
        // group resize.
        set { }
    }

    public bool IsSelected
    {
        // A guide never reports as selected, and setting the value has no effect.
        get => false;

        set { }
    }

    #region Commands

    public IRelayCommand DeleteCommand { get; }

    private void Delete()
    {
        OnDeleteRequested(EventArgs.Empty);
    }

    #endregion Commands

    /// <summary>
    /// Occurs when the delete of this element has been requested.
    /// </summary>
    public event EventHandler DeleteRequested;

    /// <summary>
    /// Handles cleanup action of this element when a remove has been requested by
    /// a third-party.
    /// </summary>
    /// <param name="e">
    /// Any event arguments that should be passed to the event handlers.
    /// </param>
    private void OnDeleteRequested(EventArgs e)
    {
        DeleteRequested?.Invoke(this, e);
    }

    /// <summary>
    /// Occurs when dragging this element.
    /// </summary>
    public event EventHandler Dragging;

    /// <summary>
    /// Occurs when dragging.
    /// </summary>
    /// <param name="e"></param>
    private void OnDragging(EventArgs e)
    {
        Dragging?.Invoke(this, e);
    }

    /// <summary>
    /// Is dragging.
    /// </summary>
    internal void IsDragging()
    {
        OnDragging(EventArgs.Empty);
    }

    /// <summary>
    /// Occurs when dragging of this element has been completed.
    /// </summary>
    public event EventHandler Dragged;

    /// <summary>
    /// Occurs when dragging has been completed.
    /// </summary>
    /// <param name="e"></param>
    private void OnDragged(EventArgs e)
    {
        Dragged?.Invoke(this, e);
    }

    /// <summary>
    /// Drag completed.
    /// </summary>
    internal void DragComplete()
    {
        OnDragged(EventArgs.Empty);
    }
}
