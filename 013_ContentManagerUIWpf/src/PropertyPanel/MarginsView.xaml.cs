/*
 * Hosts the margins editor with a new MarginsViewModel as its data context.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// Interaction logic for MarginsView.xaml
    /// </summary>
    public partial class MarginsView : UserControl
    {
        public MarginsView(bool showOnlyHeader)
        {
            InitializeComponent();
            DataContext = new MarginsViewModel();
            // With showOnlyHeader set, rows 2 to 4 of MainGrid get zero height, so only rows 0 and
            // 1 stay visible while their content still exists.
            if (showOnlyHeader)
            {
                MainGrid.RowDefinitions[2].Height = new System.Windows.GridLength(0);
                MainGrid.RowDefinitions[3].Height = new System.Windows.GridLength(0);
                MainGrid.RowDefinitions[4].Height = new System.Windows.GridLength(0);
            }
        }
    }
}
