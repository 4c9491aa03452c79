/*
 * Window over a ParameterImportViewModel that serves the view model's requests. It opens a modal
 * variables dialog, shows an open-file dialog limited to ZIP files, and closes with the result the
 * view model supplies. Handlers attached in the constructor are removed in OnClosed, which casts
 * DataContext back, so DataContext must still hold that view model when the window closes.
 */
using System;
using System.Windows;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.Util;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
/// Interaction logic for ImportParametersDialog.xaml
/// </summary>
public partial class ImportParametersDialog : System.Windows.Window
{
  public ImportParametersDialog()
  {
    InitializeComponent();
  }

  public ImportParametersDialog(ParameterImportViewModel viewModel)
    : this()
  {
    ArgumentNullException.ThrowIfNull(viewModel);

    DataContext = viewModel;

    viewModel.ShowVariablesDialogRequested += ViewModel_ShowVariablesDialogRequested;
    viewModel.ShowOpenFileDialogRequested += ViewModel_ShowOpenFileDialogRequested;
    viewModel.CloseRequested += ViewModel_CloseRequested;
  }

  private void ViewModel_ShowVariablesDialogRequested(object sender, DialogEventArgs e)
  {
    // The sender is cast directly, so this event must be raised by the ParameterImportViewModel
    // itself.
    var dialog = new ImportVariablesDialog((ParameterImportViewModel)sender)
    {
      Owner = this,
      WindowStartupLocation = WindowStartupLocation.CenterOwner
    };
    e.DialogResult = dialog.ShowDialog();
  }

  /// <summary>
  /// Static because it uses only the event args; the file dialog is shown without an owner window.
  /// </summary>
  private static void ViewModel_ShowOpenFileDialogRequested(object sender, SaveConfigurableAppEventArgs e)
  {
    // The file name and folder are prefilled from a previously saved path, or left empty when that
    // path is blank.
    var dialog = new Microsoft.Win32.OpenFileDialog()
    {
      Title = "Select Appmaker",
      DefaultExt = ".zip",
      Filter = "ZIP files|*.zip",
      CheckFileExists = true,
      FileName = !string.IsNullOrWhiteSpace(e.SavedFilePath) ? System.IO.Path.GetFileName(e.SavedFilePath) : string.Empty,
      InitialDirectory = !string.IsNullOrWhiteSpace(e.SavedFilePath) ? System.IO.Path.GetDirectoryName(e.SavedFilePath) ?? string.Empty : string.Empty
    };

    var result = dialog.ShowDialog();
    // The path changes only on OK. On cancel the old path stays, but the false or null result is
    // still returned.
    if (result == true)
    {
      e.SavedFilePath = dialog.FileName;
    }
    e.DialogResult = result;
  }

  private void ViewModel_CloseRequested(object sender, FieldEventArgs<bool> e)
  {
    DialogResult = e.Value;
    Close();
  }

  protected override void OnClosed(EventArgs e)
  {
    // Cast to undo the constructor's subscriptions; a different DataContext here would throw.
    var viewModel = (ParameterImportViewModel)DataContext;
    viewModel.ShowVariablesDialogRequested -= ViewModel_ShowVariablesDialogRequested;
    viewModel.ShowOpenFileDialogRequested -= ViewModel_ShowOpenFileDialogRequested;
    viewModel.CloseRequested -= ViewModel_CloseRequested;
    base.OnClosed(e);
  }

}
