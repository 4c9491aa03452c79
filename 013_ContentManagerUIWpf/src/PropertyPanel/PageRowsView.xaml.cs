/*
 * Hosts the page rows editor and gives each instance its own new PageRowsViewModel as data
 * context, so no two views share view model state.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PageRowsView.xaml
    /// </summary>
    public partial class PageRowsView : UserControl
    {
        public PageRowsView()
        {
            InitializeComponent();
            this.DataContext = new PageRowsViewModel();
        }
    }
}
