/*
 * Property-panel control: after loading its XAML, it uses a new TrueFalseCheckViewModel as its
 * data context.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// Interaction logic for BoolCheckView.xaml
/// </summary>
public partial class BoolCheckView : UserControl
{
    public BoolCheckView()
    {
        InitializeComponent();
        DataContext = new TrueFalseCheckViewModel();
    }
}
