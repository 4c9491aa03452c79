/*
 * Code-behind for the shared resource dictionary: loads the closed-hand drag cursor from an
 * embedded resource and forwards text box focus to select-all.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ContentManager.UI.Wpf;

public partial class ResourceDictionary
{
    /// <summary>
    /// Single throws unless exactly one manifest resource name ends with ClosedHand.cur.
    /// </summary>
    public static readonly Cursor ClosedHandCursor = new(System.Reflection.Assembly.GetExecutingAssembly()
        .GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames()
            .Single(r => r.EndsWith("ClosedHand.cur"))));

    /// <summary>
    /// After this call, the shared cursor must not be used again.
    /// </summary>
    public static void Dispose() => ClosedHandCursor.Dispose();

    private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) =>
        ControlHelper.HandleTextBoxGotKeyboardFocus(e);
}
