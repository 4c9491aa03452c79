using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// A whole-number editor: the string editor's narrow text box bound to the view model's text.
    /// </summary>
    public class IntPropertyView : StringPropertyView
    {
        public IntPropertyView()
            : base(true)
        {
            PositioningGrid.ColumnDefinitions[1].Width = GridLength.Auto;
            TextBoxCtrl.Width = 60;
            DataContext = new IntPropertyViewModel();
            BindingOperations.SetBinding(TextBoxCtrl, TextBox.TextProperty, new Binding(nameof(IntPropertyViewModel.LeftText)) { Mode = BindingMode.TwoWay });
        }
    }
}
