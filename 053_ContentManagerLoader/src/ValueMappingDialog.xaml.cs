/*
 * Dialog for editing a mapping's enum value rows. Closing it tells the view model to refresh its
 * summary text before the window closes.
 */
using System.Windows;

namespace ContentManager.Loader;
/// <summary>
/// Interaction logic for ValueMappingDialog.xaml
/// </summary>
public partial class ValueMappingDialog : Window
{
    public ValueMappingDialog(PropertyMappingViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        ((PropertyMappingViewModel)DataContext).MappingViewClosed();
        Close();
    }
}
