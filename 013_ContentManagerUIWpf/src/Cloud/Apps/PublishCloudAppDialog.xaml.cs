/*
 * Hosts a publish view model in a modal window. The constructor makes the view model the
 * DataContext and subscribes to its events, and Loaded starts its asynchronous load. Error and
 * close requests are marshalled through the Dispatcher. Folder and replace requests open child
 * dialogs owned by this window and hand their results back through the event args.
 */
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using System;
using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
///     Interaction logic for PublishCloudAppDialog.xaml
/// </summary>
public partial class PublishCloudAppDialog : Window
{
    public PublishCloudAppDialog()
    {
        InitializeComponent();
    }

    public PublishCloudAppDialog(PublishCloudAppViewModel viewModel) : this()
    {
        // Only this constructor wires the view model; the handlers below expect DataContext to
        // hold a PublishCloudAppViewModel.
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        Loaded += Dialog_Loaded;

        viewModel.Error += ViewModel_Error;
        viewModel.ShowFolderDialogRequested += ViewModel_ShowFolderDialogRequested;
        viewModel.ShowReplaceDialogRequested += ViewModel_ShowReplaceDialogRequested;
        viewModel.CloseRequested += ViewModel_CloseRequested;
    }

    private async void Dialog_Loaded(object sender, RoutedEventArgs e)
    {
        var viewModel = (PublishCloudAppViewModel) DataContext;
        await viewModel.LoadAsync();
    }

    private void ViewModel_Error(object? sender, Util.FieldEventArgs<string> e)
    {
        Dispatcher.Invoke(() => MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
    }

    private void ViewModel_ShowFolderDialogRequested(object? sender, ViewModels.Cloud.ContentLibrary.ItemBrowseDialogEventArgs e)
    {
        var dialog = new ItemBrowseDialog(e.ViewModel)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };

        // ShowDialog blocks until the child window closes, so the result is already in the args
        // when the event call returns.
        e.DialogResult = dialog.ShowDialog();
    }

    private void ViewModel_ShowReplaceDialogRequested(object? sender, PublishCloudAppEventArgs e)
    {
        var dialog = new ReplaceCloudAppDialog(e.ViewModel)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };

        e.DialogResult = dialog.ShowDialog();
    }

    private void ViewModel_CloseRequested(object? sender, Util.FieldEventArgs<bool> e)
    {
        Dispatcher.Invoke(() =>
        {
            var viewModel = (PublishCloudAppViewModel) DataContext;

            // Detaching first means a later close request cannot reach a window that is already
            // closing.
            viewModel.CloseRequested -= ViewModel_CloseRequested;

            // WPF allows setting DialogResult only on a window opened with ShowDialog.
            DialogResult = e.Value;

            Close();
        });
    }
}
