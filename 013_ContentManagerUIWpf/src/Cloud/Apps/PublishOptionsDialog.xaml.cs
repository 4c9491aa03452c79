/*
 * Shows publish options modally and closes with the result the view model reports through
 * CloseRequested.
 */
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.Util;
using System;
using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
///     Interaction logic for PublishOptionsDialog.xaml
/// </summary>
public partial class PublishOptionsDialog : Window
{
    public PublishOptionsDialog()
    {
        InitializeComponent();
    }

    public PublishOptionsDialog(PublishOptionsViewModel viewModel) : this()
    {
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        viewModel.CloseRequested += ViewModel_CloseRequested;
    }

    private void ViewModel_CloseRequested(object? sender, FieldEventArgs<bool> e)
    {
        // The event carries a plain bool, so after this assignment DialogResult has a value and
        // Close follows; setting it is only allowed on a window opened with ShowDialog.
        DialogResult = e.Value;

        if (DialogResult.HasValue)
        {
            Close();
        }
    }
}
