/*
 * User control that exposes a bool IsEditing dependency property, false by default, for XAML
 * bindings and styles; apart from loading its layout it has no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
/// Interaction logic for ParameterValueControl.xaml
/// </summary>
public partial class ParameterValueControl : UserControl
{
  public readonly static DependencyProperty IsEditingProperty =
  DependencyProperty.Register(
    nameof(IsEditing),
    typeof(bool),
    typeof(ParameterValueControl),
    new FrameworkPropertyMetadata(false)
  );

  public ParameterValueControl()
  {
    InitializeComponent();
  }

  public bool IsEditing
  {
    get { return (bool)GetValue(IsEditingProperty); }
    set { SetValue(IsEditingProperty, value); }
  }
}
