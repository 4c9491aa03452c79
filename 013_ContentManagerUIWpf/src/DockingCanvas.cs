/*
 * Abstract base for a docked canvas that reports text-editing state.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf;

public abstract class DockingCanvas : UserControl
{
    public abstract bool IsEditingText { get; set; }
}
