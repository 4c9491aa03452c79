/*
 * Asks whether a publish should replace an existing app. The chosen button sets Replace on the
 * shared view model and closes the window with a result.
 */
using ContentManager.UI.ViewModels.Cloud.Apps;
using System;
using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
///     Interaction logic for ReplaceCloudAppDialog.xaml
/// </summary>
public partial class ReplaceCloudAppDialog : Window
{
    public ReplaceCloudAppDialog()
    {
        InitializeComponent();
    }

    public ReplaceCloudAppDialog(PublishCloudAppViewModel viewModel) : this()
    {
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
    }

    private void ReplaceButton_Click(object sender, RoutedEventArgs e)
    {
        ((PublishCloudAppViewModel) DataContext).Replace = true;
        // Replace and Save both return true so the caller proceeds, differing only in the Replace
        // flag; Cancel returns false.
        Close(true);
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        ((PublishCloudAppViewModel) DataContext).Replace = false;
        Close(true);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close(false);
    }

    private void Close(bool? result)
    {
        DialogResult = result;
        Close();
    }
}
