using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.LiveData;

/// <summary>
/// Holds a sidebar section whose items are dragged by the editor around it (DraggableEditor does the drag and drop).
/// ShowDragIndicator only records whether the section wants a drag indicator; the chart sidebar turns it off, its
/// item templates drawing their own.
/// </summary>
public class DragPanel : ContentControl
{
    public static readonly DependencyProperty ShowDragIndicatorProperty = DependencyProperty.Register(
        nameof(ShowDragIndicator), typeof(bool), typeof(DragPanel), new PropertyMetadata(true));

    public bool ShowDragIndicator
    {
        get => (bool)GetValue(ShowDragIndicatorProperty);
        set => SetValue(ShowDragIndicatorProperty, value);
    }
}
