using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ContentManager.UI.Wpf;

/// <summary>
/// A click opens the button's ContextMenu below it, or closes it when open.
/// </summary>
public class ToggleMenuButton : Button
{
    protected override void OnClick()
    {
        base.OnClick();
        if (ContextMenu != null)
        {
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            ContextMenu.IsOpen = !ContextMenu.IsOpen;
        }
    }
}
