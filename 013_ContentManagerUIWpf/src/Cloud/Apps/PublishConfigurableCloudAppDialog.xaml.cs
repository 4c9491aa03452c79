/*
 * Runs a modal window for publishing a configurable app. The view model becomes the DataContext,
 * and its publish load starts on Loaded. Its request events open an options dialog, a folder
 * browser or a Save As file dialog, and each returns its result through the event args. A close
 * request ends the window with a true result, and OnClosed detaches all four handlers so the view
 * model no longer holds delegates to this window.
 */
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
///     Interaction logic for PublishConfigurableCloudAppDialog.xaml
/// </summary>
public partial class PublishConfigurableCloudAppDialog : Window
{
    public PublishConfigurableCloudAppDialog()
    {
        InitializeComponent();
    }

    public PublishConfigurableCloudAppDialog(ConfigurableCloudAppViewModel viewModel) : this()
    {
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        viewModel.ShowOptionsDialogRequested +=
            ViewModel_ShowOptionsDialogRequested;
        viewModel.ShowFolderDialogRequested += ViewModel_ShowFolderDialogRequested;
        viewModel.ShowSaveFileDialogRequested += ViewModel_ShowFileBrowseDialogRequested;
        viewModel.ClosePublishDialogRequested += ViewModel_ClosePublishDialogRequested;

        Loaded += This_Loaded;
    }

    private async void This_Loaded(object sender, RoutedEventArgs e)
    {
        var viewModel = (ConfigurableCloudAppViewModel) DataContext;

        // Nothing follows the await, so resuming off the UI thread through ConfigureAwait(false)
        // touches no controls.
        await viewModel.LoadPublishAsync()
            .ConfigureAwait(false);
    }

    private void ViewModel_ClosePublishDialogRequested(object? sender, EventArgs e)
    {
        // This handler does not go through the Dispatcher, so the event must be raised on the UI
        // thread.
        DialogResult = true;
        Close();
    }

    private void ViewModel_ShowOptionsDialogRequested(object? sender,
        PublishOptionsEventArgs e)
    {
        var dialog = new PublishOptionsDialog(e.ViewModel)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };

        e.DialogResult = dialog.ShowDialog();
    }

    private void ViewModel_ShowFolderDialogRequested(object? sender,
        ItemBrowseDialogEventArgs e)
    {
        var dialog = new ItemBrowseDialog(e.ViewModel)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };

        e.DialogResult = dialog.ShowDialog();
    }

    private static void ViewModel_ShowFileBrowseDialogRequested(object? sender,
        SaveConfigurableAppEventArgs e)
    {
        // The default name is the app name plus .zip, so AppName "Sales" gives "Sales.zip". A
        // previous path such as C:\Apps\old.zip starts the dialog in C:\Apps. A blank path, or a
        // null directory from a root path, falls back to an empty string.
        var dialog = new SaveFileDialog
        {
            Title = "Save As",
            FileName = e.AppName + ".zip",
            InitialDirectory = (!string.IsNullOrWhiteSpace(e.SavedFilePath)
                ? Path.GetDirectoryName(e.SavedFilePath)
                : string.Empty) ?? string.Empty,
            DefaultExt = ".zip",
            Filter = "ZIP files|*.zip",
            CheckPathExists = true,
            OverwritePrompt = true,
        };

        var result = dialog.ShowDialog();
        // Only a confirmed choice overwrites SavedFilePath; on cancel the old path stays, while
        // the false or null result is still passed back.
        if (result == true)
        {
            e.SavedFilePath = dialog.FileName;
        }

        e.DialogResult = result;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Relies on DataContext still holding the view model set by the constructor.
        var viewModel = (ConfigurableCloudAppViewModel) DataContext;

        viewModel.ShowOptionsDialogRequested -=
            ViewModel_ShowOptionsDialogRequested;
        viewModel.ShowFolderDialogRequested -= ViewModel_ShowFolderDialogRequested;
        viewModel.ShowSaveFileDialogRequested -= ViewModel_ShowFileBrowseDialogRequested;
        viewModel.ClosePublishDialogRequested -= ViewModel_ClosePublishDialogRequested;

        base.OnClosed(e);
    }
}
