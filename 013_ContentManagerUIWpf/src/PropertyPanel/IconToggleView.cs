using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// A toggle showing its item (a report criterion); checking it selects the item.
    /// </summary>
    public class IconToggleView : ToggleButton
    {
        public IconToggleView()
        {
            SetBinding(ContentProperty, new Binding());
            SetBinding(IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
        }
    }
}
