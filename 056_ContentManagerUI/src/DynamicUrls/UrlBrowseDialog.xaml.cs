/*
 * Hosts a URL-browsing view model in a WPF window and supplies what needs a real window: file and
 * folder pickers, the clipboard, message boxes and the player service. The factory builds one
 * dialog per view model. The constructor wires the view model to the named XAML elements and
 * subscribes to its requests. When the view model raises Closing, handlers are detached,
 * DialogResult is set to true and the window closes. Window_Closing then runs the view model's
 * Cleanup and detaches the handlers again.
 */
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Preview;
using System;
using System.ComponentModel;
using System.Windows;

namespace ContentManager.UI.DynamicUrls
{
    /// <summary>
    /// Creates <see cref="UrlBrowseDialog"/> instances.
    /// </summary>
    public class UrlBrowseDialogFactory : IUrlBrowseDialogFactory
    {
        /// <summary>
        /// Returns a new window on every call; a null view model makes the dialog's constructor
        /// throw.
        /// </summary>
        public IUrlBrowseDialog Create(UrlBrowseViewModel viewModel)
        {
            return new UrlBrowseDialog(viewModel);
        }
    }

    public partial class UrlBrowseDialog : Window, IUrlBrowseDialog
    {
        private UrlBrowseViewModel ViewModel { get; set; }

        /// <summary>
        /// Chains to the private constructor first, so InitializeComponent has built
        /// DynamicUrlControl and PreviewPanel before they are passed to the view model.
        /// </summary>
        public UrlBrowseDialog(UrlBrowseViewModel viewModel)
            : this()
        {
            var playlistPlayerService = Wpf.Preview.PreviewUtil.CreatePlaylistPlayerServiceWpf(this);

            // A null view model throws here, before DataContext or any subscription is set.
            ViewModel = viewModel ?? throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            this.DataContext = ViewModel;

            ViewModel.Initialize(
                playlistPlayerService,
                PreviewControllerFactoryHost.HostedFactory,
                new PreviewDataFactory(),
                DynamicUrlControl);

            // Runs after Initialize, so the preview view model is read only once the view model
            // has been set up.
            PreviewPanel.SetViewModel(ViewModel.ContentPreviewViewModel);

            ViewModel.Closing += ViewModel_Closing;
            ViewModel.ShowFileBrowseDialogRequested += ViewModel_ShowFileBrowseDialogRequested;
            ViewModel.ShowFolderBrowseDialogRequested += ViewModel_ShowFolderBrowseDialogRequested;
            ViewModel.CopyUrlRequested += ViewModel_CopyUrlRequested;

            // Cloud errors are subscribed only when cloud browsing is visible; DetachEventHandlers
            // checks the same flag so the removal matches.
            if (ViewModel.IsCloudBrowseVisible)
            {
                ViewModel.BrowseCloudItemsViewModel.Error += BrowseCloudItemsViewModel_Error;
            }
        }

        private UrlBrowseDialog()
        {
            InitializeComponent();
        }

        private void BrowseCloudItemsViewModel_Error(object sender, Util.FieldEventArgs<string> e)
        {
            MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void ViewModel_TestUrlRequested(object sender, EventArgs e)
        {
            DynamicUrlControl.TestUrl();
        }

        private void ViewModel_CopyUrlRequested(object sender, EventArgs e)
        {
            try
            {
                // Clipboard access can throw, for example when another process holds the
                // clipboard, so any failure is shown as a message instead of an exception.
                Clipboard.SetDataObject(ViewModel.SelectedDynamicUrl.ToString());
            }
            catch
            {
                MessageBox.Show("An error occurred while copying the URL to the clipboard.");
            }
        }

        private void ViewModel_Closing(object sender, EventArgs e)
        {
            // Handlers are removed before Close, so no further view-model requests reach the
            // closing window.
            DetachEventHandlers();

            // True is the value ShowDialog hands back to the caller, marking the close as
            // accepted.
            DialogResult = true;
            Close();
        }

        private void ViewModel_ShowFileBrowseDialogRequested(object sender, ZalvaTro.UtilWpf.ViewModels.ShowBrowseDialogEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Title = "Select File",
                Filter = e.FileDialogFilter ?? string.Empty
            };

            // A file is preselected only when the path names an existing file; for a path like
            // dir\name.ext, FileName becomes name.ext and InitialDirectory becomes dir.
            if (!string.IsNullOrWhiteSpace(e.Path) && System.IO.File.Exists(e.Path))
            {
                dialog.FileName = System.IO.Path.GetFileName(e.Path);
                dialog.InitialDirectory = System.IO.Path.GetDirectoryName(e.Path);
            }

            bool? dialogResult = dialog.ShowDialog(this);
            // Only an explicit true writes the choice back into e.Path; after a cancel, e.Path
            // keeps its old value for the view model to read.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                e.Path = dialog.FileName;
            }
        }

        private void ViewModel_ShowFolderBrowseDialogRequested(object sender, ZalvaTro.UtilWpf.ViewModels.ShowBrowseDialogEventArgs e)
        {
            // The window is passed as the Win32 owner, and the chosen folder is written to e.Path
            // only when the helper returns true.
            if (Forms.DialogHelper.ShowFolderBrowserDialog(null, true, null, ZalvaTro.UtilWpf.Presentation.GetIWin32Window(this), out string path))
            {
                e.Path = path;
            }
        }

        /// <summary>
        /// Shows the dialog as if it were a Windows Forms Control, by passing the Window
        /// Handle (HWND) to Win32.
        /// </summary>
        /// <param name="owner">The owning Windows Forms Control.</param>
        public bool? ShowFromWinForms(System.Windows.Forms.Control owner)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, owner);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This also runs after ViewModel_Closing calls Close, so handlers may be removed
            // twice; removing a delegate that is not subscribed has no effect.
            ViewModel.Cleanup();
            DetachEventHandlers();
        }

        /// <summary>
        /// Undoes each subscription made in the constructor, including the conditional cloud error
        /// handler.
        /// </summary>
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
    }
}
