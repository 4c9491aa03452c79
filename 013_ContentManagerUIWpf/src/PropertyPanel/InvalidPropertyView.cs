using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// Shown for a property spec that names no editor.
    /// </summary>
    public class InvalidPropertyView : UserControl
    {
        public InvalidPropertyView()
        {
            Content = new TextBlock { Text = "No editor for this property." };
        }
    }
}
