/*
 * Shared UI utilities: drag-and-drop data keys, per-user storage paths, a color picker that
 * persists custom colors, and window placement. SetBounds restores saved bounds when they have a
 * positive size and otherwise falls back to SetDefaultBounds, which derives the placement from the
 * parent's bounds. GetBounds reads the current bounds back for saving. Infinite values are
 * replaced before being assigned.
 */
using System.IO;
using System.Windows;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Wpf.Dialogs;
using ZalvaTro.Base;
using MediaColor = System.Windows.Media.Color;

namespace ContentManager.UI.Wpf;

public static class UiUtil
{
    /// <summary>
    /// DataObject keys that DraggableEditor uses for the dragged item and its owning view model.
    /// </summary>
    internal static string DragSourceName = "Source";
    internal static string DragParentName = "Parent";

    public static string CachePath => Path.Combine(ContentManager.Util.Paths.UserAppDataPath, "cache");

    public static string PowerPointDatabasePath => Path.Combine(ContentManager.Util.Paths.UserAppDataPath, "ppt.xml");

    public static MediaColor? ShowColorDialog(Window owner, MediaColor selectedColor, IUserSettings settings, string title = "")
    {
        var dlg = new ColorPickerDialog
        {
            CustomColors = settings.CustomColors46,
            SelectedColor = selectedColor,
            Owner = owner,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        if (!string.IsNullOrEmpty(title))
        {
            dlg.Title = title;
        }
        MediaColor? result = null;

        var showDialogResult = dlg.ShowDialog();
        // Returns null on cancel and saves custom colors only when the user confirms.
        if (showDialogResult.HasValue && showDialogResult.Value)
        {
            result = dlg.SelectedColor;
            settings.CustomColors46 = dlg.CustomColors;
        }

        return result;
    }


    public static void SetBounds(Window window, RectangleD? bounds, IDialogParent parent)
    {
        // Null bounds, or a zero or negative width or height, fall through to the defaults.
        if (bounds is { Width: > 0, Height: > 0 })
        {
            window.Left = Sanitize(bounds.Value.X, 50);
            window.Top = Sanitize(bounds.Value.Y, 50);
            // An infinite size becomes NaN, which makes a WPF window size itself to its content.
            window.Width = Sanitize(bounds.Value.Width, double.NaN);
            window.Height = Sanitize(bounds.Value.Height, double.NaN);
        }
        else
        {
            SetDefaultBounds(window, parent);
        }
    }

    public static RectangleD GetBounds(Window window)
    {
        return new RectangleD(window.Left, window.Top, window.Width, window.Height);
    }

    public static void SetDefaultBounds(Window window, IDialogParent parent)
    {
        var pb = parent.DialogParentBounds;
        if (!pb.IsEmpty)
        {
            // Shrinks each side by 50, so parent bounds of (0, 0, 800, 600) give (50, 50, 700,
            // 500). Empty bounds are used unchanged.
            pb.Inflate(-50f, -50f);
        }

        window.Left = Sanitize(pb.X, 50);
        window.Top = Sanitize(pb.Y, 50);
        window.Width = Sanitize(pb.Width, double.NaN);
        window.Height = Sanitize(pb.Height, double.NaN);
    }

    private static double Sanitize(double value, double defaultValue)
    {
        // Only infinity is replaced; NaN and negative values pass through.
        return double.IsInfinity(value) ? defaultValue : value;
    }
}
