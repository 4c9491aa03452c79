/*
 * Property-panel control: after loading its XAML, it uses a new ChartLegendViewModel as its data
 * context for bindings.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// Interaction logic for ChartLegendView.xaml
/// </summary>
public partial class ChartLegendView : UserControl
{
    public ChartLegendView()
    {
        InitializeComponent();
        DataContext = new ChartLegendViewModel();
    }
}
