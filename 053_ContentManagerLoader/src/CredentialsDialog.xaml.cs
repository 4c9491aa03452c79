/*
 * A modal dialog for entering credentials. It binds to its own view model, and clicking its button
 * closes it with a true result so the caller can read the values.
 */
using System.Windows;

namespace ContentManager.Loader;

public partial class CredentialsDialog
{
    private readonly CredentialsViewModel _viewModel;

    public CredentialsViewModel ViewModel => _viewModel;

    public CredentialsDialog()
    {
        InitializeComponent();

        _viewModel = new CredentialsViewModel();
        DataContext = _viewModel;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a modal window also closes that window.
        DialogResult = true;
    }
}
