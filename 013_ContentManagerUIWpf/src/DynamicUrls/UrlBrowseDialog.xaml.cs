/*
 * Hosts a URL-browse view model in a modal window and acts on its requests. The public constructor
 * runs the XAML setup, hands the view model the preview services and the dynamic URL control, then
 * subscribes to events asking for a file or folder picker, a clipboard copy, an error box or
 * closing. Picker handlers answer by writing the chosen path back into the event args, so the view
 * model reads the result after raising the event. Handlers are removed both when the view model
 * asks to close and in Window_Closing; removing a handler that is already gone does nothing.
 */
using System.Windows;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Shared.Settings;
using System.IO;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Preview;
using PreviewUtil = ContentManager.UI.Wpf.Preview.PreviewUtil;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Forms.DynamicUrls;
using ContentManager.UI.Forms;
using System.ComponentModel;

namespace ContentManager.UI.Wpf.DynamicUrls;

/// <summary>
/// Interaction logic for UrlBrowseDialog.xaml
/// </summary>
public partial class UrlBrowseDialog
{
   /// <summary>
   /// Chains to the private constructor so InitializeComponent has created DynamicUrlControl and
   /// PreviewPanel before they are used below.
   /// </summary>
   public UrlBrowseDialog(UrlBrowseViewModel viewModel, IUserSettings userSettings) : this()
   {
      var playlistPlayerService = Preview.PreviewUtil.CreatePlaylistPlayerServiceWpf(this);
      ViewModel = viewModel ?? throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
      DataContext = ViewModel;
      DynamicUrlControl.UploadSettings = new UploadSettings(userSettings, new DialogFactory());
      // UploadSettings is assigned on the control first, and the same control is then passed to
      // Initialize.
      ViewModel.Initialize(playlistPlayerService, PreviewControllerServiceHost.Current, new PreviewDataFactory(), DynamicUrlControl);
      // The preview panel binds to the preview view model that Initialize has set up, so this line
      // must follow it.
      PreviewPanel.SetViewModel(ViewModel.ContentPreviewViewModel);
      ViewModel.Closing += ViewModel_Closing;
      ViewModel.ShowFileBrowseDialogRequested += ViewModel_ShowFileBrowseDialogRequested;
      ViewModel.ShowFolderBrowseDialogRequested += ViewModel_ShowFolderBrowseDialogRequested;
      ViewModel.CopyUrlRequested += ViewModel_CopyUrlRequested;
      // The Error subscription depends on IsCloudBrowseVisible, and DetachEventHandlers checks the
      // same flag, so the removal matches the subscription while the flag keeps its value.
      if (ViewModel.IsCloudBrowseVisible) ViewModel.BrowseCloudItemsViewModel.Error += BrowseCloudItemsViewModel_Error;

   }

   private UrlBrowseDialog()
   {
      InitializeComponent();
   }

   private void BrowseCloudItemsViewModel_Error(object? sender, FieldEventArgs<string> e)
   {
      MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
   }

   private void ViewModel_CopyUrlRequested(object? sender, EventArgs e)
   {
      // Clipboard access can throw when another process holds the clipboard; the failure is shown
      // to the user instead of propagating.
      try
      {
         Clipboard.SetDataObject(ViewModel.SelectedDynamicUrl.ToString());
      }
      catch
      {
         MessageBox.Show("An error occurred while copying the URL to the clipboard.");
      }
   }

   private void ViewModel_Closing(object? sender, EventArgs e)
   {
      DetachEventHandlers();
      // Setting DialogResult makes ShowDialog or ShowFromWinForms return true to the caller.
      DialogResult = true;
      Close();
   }

   private void ViewModel_ShowFileBrowseDialogRequested(object? sender, ShowBrowseDialogEventArgs e)
   {
      var dialog = new Microsoft.Win32.OpenFileDialog
      {
         CheckFileExists = true,
         CheckPathExists = true,
         Multiselect = false,
         Title = "Select File",
         Filter = e.FileDialogFilter ?? string.Empty,
      };

      // The previous path is preselected only when that file still exists; otherwise the dialog
      // opens at its default location.
      if (!string.IsNullOrWhiteSpace(e.Path) && File.Exists(e.Path))
      {
         dialog.FileName = Path.GetFileName(e.Path);
         dialog.InitialDirectory = Path.GetDirectoryName(e.Path);
      }

      var result = dialog.ShowDialog(this);
      // ShowDialog returns a nullable bool; on cancel e.Path is left as it was, so the view model
      // keeps its earlier value.
      if (result.HasValue && result.Value)
      {
         e.Path = dialog.FileName;
      }
   }

   private void ViewModel_ShowFolderBrowseDialogRequested(object? sender, ShowBrowseDialogEventArgs e)
   {
      // e.Path is replaced only when the helper reports a selection, so a cancelled folder pick
      // keeps the old path.
      if (DialogHelper.ShowFolderBrowserDialog(null, true, e.Path, Presentation.GetIWin32Window(this), out string directory))
      {
         e.Path = directory;
      }
   }

   /// <summary>
   /// Lets WinForms code show this WPF window modally with a WinForms control as owner.
   /// </summary>
   public bool? ShowFromWinForms(System.Windows.Forms.Control owner)
   {
      return Presentation.ShowDialogFromWinForms(this, owner);
   }

   #region Properties

   private UrlBrowseViewModel ViewModel { get; }

   #endregion

   #region Private Methods

   /// <summary>
   /// Releases view model resources and unsubscribes whichever way the window is closed.
   /// </summary>
   private void Window_Closing(object sender, CancelEventArgs e)
   {
      ViewModel.Cleanup();
      DetachEventHandlers();
   }

   private void DetachEventHandlers()
   {
      ViewModel.Closing -= ViewModel_Closing;
      ViewModel.ShowFileBrowseDialogRequested -= ViewModel_ShowFileBrowseDialogRequested;
      ViewModel.ShowFolderBrowseDialogRequested -= ViewModel_ShowFolderBrowseDialogRequested;
      ViewModel.CopyUrlRequested -= ViewModel_CopyUrlRequested;
      if (ViewModel.IsCloudBrowseVisible)
      {
         ViewModel.BrowseCloudItemsViewModel.Error -= BrowseCloudItemsViewModel_Error;
      }
   }

   #endregion
}
