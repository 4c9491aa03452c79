/*
 * Hosts a WPF window for replacing a drive file and binds it to a view model, which drives it
 * through two events. One event asks for a file picker, and the chosen path is handed back on the
 * event args. The other event closes the window. When the window is closing, the view model is
 * cleaned up and both handlers are detached. The window can be shown modally over a WinForms
 * control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZalvaTro.UtilWpf.ViewModels;
using ContentManager.UI.ViewModels.ZalvatroDrive;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Window = System.Windows.Window;

namespace ContentManager.UI.Wpf.ZalvatroDrive
{
    /// <summary>
    /// Interaction logic for ReplaceZalvatroDriveFile.xaml
    /// </summary>
    public partial class ReplaceZalvatroDriveFile
    {
        #region Fields

        private readonly ReplaceZalvatroDriveFileViewModel _viewModel;

        #endregion

        #region Constructors

        public ReplaceZalvatroDriveFile(ReplaceZalvatroDriveFileViewModel viewModel)
            : this()
        {
            // The view model is checked before any field, binding or event is set up, so no
            // handler is ever wired to a null view model.
            if (viewModel == null)
            {
                throw new ArgumentException("A view model must be supplied.", "viewModel");
            }
            _viewModel = viewModel;
            DataContext = viewModel;
            // These two subscriptions are undone in Window_Closing, which stops the view model
            // from keeping this window referenced after it closes.
            viewModel.ShowFileBrowseDialogRequested += viewModel_ShowFileBrowseDialogRequested;
            viewModel.Closing += viewModel_Closing;
        }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handler for show file browse dialog <see cref="ReplaceZalvatroDriveFileViewModel"/> event.
        /// </summary>
        private void viewModel_ShowFileBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
        {
            // Only one existing file can be picked, and a null filter from the view model becomes
            // an empty string.
            var dialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Title = "Select File",
                Filter = e.FileDialogFilter ?? string.Empty
            };

            var result = dialog.ShowDialog(this);
            // A cancelled or dismissed picker returns false or null, so e.Path is left as the view
            // model set it.
            if (result != null && result.Value)
            {
                e.Path = dialog.FileName;
            }
        }

        /// <summary>
        /// The public constructor chains here through this(), so InitializeComponent runs before
        /// DataContext is assigned.
        /// </summary>
        private ReplaceZalvatroDriveFile()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        public bool? ShowFromWinForms(Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        #endregion

        #region Event Handlers

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _viewModel.Cleanup();
            _viewModel.ShowFileBrowseDialogRequested -= viewModel_ShowFileBrowseDialogRequested;
            _viewModel.Closing -= viewModel_Closing;
        }

        #endregion

      
    }
}
