/*
 * Exposes the bounds rectangle of an object that acts as a dialog parent.
 */
using System.Windows;

namespace ContentManager.UI.Wpf
{
    public interface IDialogParent
    {
        Rect DialogParentBounds { get; }
    }
}
