using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// The edges a field keeps its distance to when the layout is resized.
/// </summary>
public partial class FieldAnchorView : UserControl
{
    public FieldAnchorView()
    {
        InitializeComponent();
        DataContext = new FieldAnchorViewModel();
    }
}
