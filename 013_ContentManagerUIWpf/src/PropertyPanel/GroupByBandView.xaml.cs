using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// Whether the rows are grouped, and the group-by band's height.
/// </summary>
public partial class GroupByBandView : UserControl
{
    public GroupByBandView()
    {
        InitializeComponent();
        DataContext = new GroupByBandViewModel();
    }
}
