/*
 * Upload window over UploadDialogViewModel. It starts loading asynchronously when shown, cancels
 * the view model's work whenever the window starts closing, and serves error, folder-browse,
 * cancel-confirmation and close requests. The _isClosing flag keeps a close request raised during
 * closing from calling Close again.
 */
using System;
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.Util;

namespace ContentManager.UI.Wpf.Cloud.ContentLibrary;

/// <summary>
/// Interaction logic for UploadDialog.xaml
/// </summary>
public partial class UploadDialog
{
  /// <summary>
  /// Set in the Closing handler and checked by ViewModel_CloseRequested.
  /// </summary>
  private bool _isClosing;

  public UploadDialog()
  {
    InitializeComponent();
  }

  public UploadDialog(UploadDialogViewModel viewModel)
    : this()
  {
    DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

    Loaded += UploadDialog_Loaded;
    Closing += UploadDialog_Closing;

    viewModel.Error += ViewModel_Error;
    viewModel.ShowFolderDialogRequested += ViewModel_ShowFolderDialogRequested;
    viewModel.ShowCancelDialogRequested += ViewModel_ShowCancelDialogRequested;
    viewModel.CloseRequested += ViewModel_CloseRequested;
  }

  private async void UploadDialog_Loaded(object sender, RoutedEventArgs e)
  {
    // Awaited on the UI thread after the window is shown, so the dialog stays responsive while
    // loading.
    await (DataContext as UploadDialogViewModel)!.LoadAsync();
  }

  private void UploadDialog_Closing(object sender, EventArgs e)
  {
    // Set before Cancel, so a CloseRequested raised in response skips its own Close call.
    _isClosing = true;

    (DataContext as UploadDialogViewModel)!.Cancel();
  }

  private void ViewModel_Error(object sender, FieldEventArgs<string> e)
  {
    Dispatcher.Invoke(() => MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
  }

  private void ViewModel_ShowFolderDialogRequested(object sender, ItemBrowseDialogEventArgs e)
  {
    var dialog = new ItemBrowseDialog(e.ViewModel)
    {
      Owner = this,
      WindowStartupLocation = WindowStartupLocation.CenterOwner,
    };

    e.DialogResult = dialog.ShowDialog();
  }

  private void ViewModel_ShowCancelDialogRequested(object sender, UploadCancelEventArgs e)
  {
    // Yes maps to true, any other answer to false; Invoke returns that bool to the requesting
    // thread.
    e.DialogResult = Dispatcher.Invoke(() => MessageBox.Show(this, e.Message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
  }

  private void ViewModel_CloseRequested(object sender, FieldEventArgs<bool> e)
  {
    // Both unsubscriptions make this run once and keep the following close from calling Cancel on
    // the view model again.
    Closing -= UploadDialog_Closing;
    (DataContext as UploadDialogViewModel)!.CloseRequested -= ViewModel_CloseRequested;

    DialogResult = e.Value;

    if (!_isClosing)
    {
      Close();
    }
  }
}
