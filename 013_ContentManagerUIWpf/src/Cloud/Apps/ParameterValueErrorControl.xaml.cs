using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
/// Interaction logic for ParameterValueErrorControl.xaml
/// </summary>
public partial class ParameterValueErrorControl : UserControl
{
  /// <summary>
  /// Only loads its XAML; there is no code behind.
  /// </summary>
  public ParameterValueErrorControl()
  {
    InitializeComponent();
  }
}
