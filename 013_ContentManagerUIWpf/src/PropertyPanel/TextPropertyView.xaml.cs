/*
 * Hosts the multi-purpose text editor view and gives each instance a new TextPropertyViewModel as
 * its data context, so instances share no view model state.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// Interaction logic for TextPropertyView.xaml
    /// </summary>
    public partial class TextPropertyView : UserControl
    {
        public TextPropertyView()
        {
            InitializeComponent();
            this.DataContext = new TextPropertyViewModel();
        }
    }
}
