/*
 * Property-panel control: after loading its XAML, it uses a new AdvancedButtonsViewModel as its
 * data context for bindings.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// Interaction logic for AdvancedButtonsView.xaml
/// </summary>
public partial class AdvancedButtonsView : UserControl
{
    public AdvancedButtonsView()
    {
        InitializeComponent();
        DataContext = new AdvancedButtonsViewModel();
    }
}
