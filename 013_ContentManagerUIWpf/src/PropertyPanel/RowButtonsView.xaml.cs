/*
 * Hosts the row buttons editor and gives each instance a new RowButtonsViewModel as its data
 * context.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// Interaction logic for RowButtonsView.xaml
    /// </summary>
    public partial class RowButtonsView : UserControl
    {
        public RowButtonsView()
        {
            InitializeComponent();
            this.DataContext = new RowButtonsViewModel();
        }
    }
}
