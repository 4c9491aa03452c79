/*
 * Keyboard, focus and color helpers shared by WPF text boxes and windows. Enter commits a bound
 * TextBox's Text to its source and Escape reloads it from the source. Gaining focus selects all
 * text, and color picking goes to UiUtil.ShowColorDialog with the element's window as owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ContentManager.UI.Wpf;

internal static class ControlHelper
{
    public static bool HandleTextBoxEnterOrEscapeKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Enter or Key.Escape)
        {
            // The sender must be a TextBox, or the cast throws InvalidCastException.
            var tb = (TextBox)sender;
            var dp = TextBox.TextProperty;
            var be = BindingOperations.GetBindingExpression(tb, dp);

            switch (e.Key)
            {
                case Key.Enter:
                    // When Text has no binding, be is null and nothing updates, but the key is
                    // still marked handled.
                    be?.UpdateSource();
                    break;
                case Key.Escape:
                    be?.UpdateTarget();
                    break;
            }

            e.Handled = true;
        }

        // For other keys, this returns whatever Handled earlier handlers left.
        return e.Handled;
    }
    
    public static void HandleTextBoxGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        if (e.OriginalSource is TextBox tb)
        {
            tb.SelectAll();
            e.Handled = true;
        }
    }
    
    public static Color? GetColorFromUser(UIElement element, Color cr, string title, UI.Shared.Settings.IUserSettings settings)
    {
        var owner = Window.GetWindow(element);
        return UiUtil.ShowColorDialog(owner, cr, settings, title);
    }
}
