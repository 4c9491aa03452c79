using System.Windows.Controls;

namespace ContentManager.UI.Wpf;

/// <summary>
/// The items panel of the chart sidebar's draggable lists; the drag itself is DraggableEditor's.
/// </summary>
public class DraggableWrapPanel : WrapPanel
{
}
