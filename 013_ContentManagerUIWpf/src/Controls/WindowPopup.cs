using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// Makes sure that the popup is destroyed and not simply hidden when the window is not active that way stuff from the outside
/// will always work.
/// </summary>
public class WindowPopup : Popup
{
    public WindowPopup(UIElement parent)
    {
        AllowsTransparency = true;
        // AbsolutePoint placement fixes the popup to a screen position, so it would not follow the
        // window when the window moves.
        Placement          = PlacementMode.AbsolutePoint;
        PlacementTarget    = parent ?? throw new ArgumentNullException(nameof(parent));
        PopupAnimation     = PopupAnimation.Fade;
    }

    protected override void OnOpened(EventArgs e)
    {
        // Handlers are attached on open and removed on close, so a closed popup never holds
        // handlers on the window.
        Window parentWindow = PlacementTarget.GetParentWindow();

        if (parentWindow != null)
        {
            // Deactivation, moving or resizing the window all close the popup, so it never stays
            // behind at a stale position.
            parentWindow.Deactivated    += Window_ClosePopup;
            parentWindow.LocationChanged += Window_ClosePopup;
            parentWindow.SizeChanged    += Window_ClosePopup;
        }

        base.OnOpened(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        Window parentWindow = PlacementTarget.GetParentWindow();

        if (parentWindow != null)
        {
            parentWindow.Deactivated    -= Window_ClosePopup;
            parentWindow.LocationChanged -= Window_ClosePopup;
            parentWindow.SizeChanged    -= Window_ClosePopup;
        }

        base.OnClosed(e);
    }

    private void Window_ClosePopup(object sender, EventArgs e)
    {
        IsOpen = false;
    }
}
