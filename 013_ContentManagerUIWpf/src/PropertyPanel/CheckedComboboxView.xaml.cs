using System.Windows.Controls;
using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// A check box that switches a property on or off, beside a combo box of the view model's options.
    /// </summary>
    public partial class CheckedComboboxView : UserControl
    {
        protected CheckedComboboxView(BasePropertyViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
