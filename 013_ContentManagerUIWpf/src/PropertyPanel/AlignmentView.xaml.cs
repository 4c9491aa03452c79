/*
 * Property-panel control: after loading its XAML, it uses a new AlignmentViewModel as its data
 * context for bindings.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// Interaction logic for AlignmentView.xaml
/// </summary>
public partial class AlignmentView : UserControl
{
    public AlignmentView()
    {
        InitializeComponent();
        DataContext = new AlignmentViewModel();
    }
}
