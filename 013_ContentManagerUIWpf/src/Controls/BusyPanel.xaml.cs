/*
 * Code-behind that sets the given view model as DataContext before loading the XAML.
 */
using System;
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.Wpf.Controls
{
  /// <summary>
  /// Interaction logic for BusyPanel.xaml
  /// </summary>
  public partial class BusyPanel : UserControl
  {
    public BusyPanel(BusyPanelViewModel viewModel)
    {
      // A null view model throws before InitializeComponent runs.
      DataContext= viewModel ?? throw new ArgumentException(nameof(viewModel));
      InitializeComponent();
    }
  }
}
