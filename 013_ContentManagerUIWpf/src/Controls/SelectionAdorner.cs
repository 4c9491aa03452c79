using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// A custom <see cref="Adorner"/> that will provide a border and selection markers to a selected element.
/// </summary>
/// <seealso cref="System.Windows.Documents.Adorner" />
public class SelectionAdorner : AdornerBase
{
    /// <summary>
    /// A single child canvas holds the selection chrome, so that it can be placed in canvas
    /// coordinates.
    /// </summary>
    private readonly Canvas _adornerCanvas;

    public SelectionAdorner(MutableCanvas canvas)
        : base(canvas)
    {
        _adornerCanvas = new Canvas();

        Visuals.Add(_adornerCanvas);

        // The chrome binds to the canvas through its DataContext.
        Selection = new SelectionChrome
        {
            DataContext = canvas
        };

        _adornerCanvas.Children.Add(Selection);
    }

    public SelectionChrome Selection { get; }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _adornerCanvas.Arrange(new Rect(arrangeBounds));

        return arrangeBounds;
    }
}
