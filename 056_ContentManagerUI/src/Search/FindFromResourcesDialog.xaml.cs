/*
 * A WPF window that serves as the view for FindFromResourcesViewModel. The public constructor
 * makes the view model the DataContext and subscribes to its close, file-dialog and export events,
 * and the close handler removes them again before closing. Export takes two events in order: the
 * first stores the path picked in a save dialog, the second writes Results to that path and shows
 * the outcome in a message box. When the window loads, it asks the view model to fetch the
 * variable names for its filter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Search
{
    /// <summary>
    /// Interaction logic for FindFromResourcesDialog.xaml
    /// </summary>
    public partial class FindFromResourcesDialog : Window
    {
        /// <summary>
        /// Constructs a new instance of this control.
        /// </summary>
        /// <param name="viewModel"></param>
        public FindFromResourcesDialog(FindFromResourcesViewModel viewModel)
            : this()
        {
            this.DataContext = viewModel ?? throw new ArgumentException("A view model must be supplied.", "viewModel");
            this.ViewModel = viewModel;

            viewModel.Closing += ViewModel_Closing;
            viewModel.ShowFileDialogRequested += ViewModel_ShowFileDialogRequested;
            viewModel.ExportRequested += ViewModel_ExportRequested;
        }

        private void ViewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (FindFromResourcesViewModel)sender;
            viewModel.Closing -= ViewModel_Closing;
            viewModel.ShowFileDialogRequested -= ViewModel_ShowFileDialogRequested;
            viewModel.ExportRequested -= ViewModel_ExportRequested;
            this.Close();
        }

        private void ViewModel_ShowFileDialogRequested(object sender, EventArgs e)
        {            
            string selectedFilePath;
            // A true result is the only case that writes the path; the view model's Export empties
            // ExportFilePath first, so cancelling leaves it empty and no ExportRequested follows.
            bool? result = ExportToCsvUtils.ShowSaveFileDialog("Export Search Results", "SearchResults", out selectedFilePath);
            if(result == true)
            {
                ViewModel.ExportFilePath = selectedFilePath;
            }
        }

        private void ViewModel_ExportRequested(object sender, EventArgs e)
        {
            try
            {
                // Results is the view model's collection, and its Export command is only enabled
                // while that collection holds at least one item.
                ExportToCsvUtils.ExportSearchResults(ViewModel.ExportFilePath, ViewModel.Results);
                MessageBox.Show(this, "Export completed successfully.", "Export to CSV", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                // Export failures are logged and reported to the user.
                Logging.Logger.Error("Unexpected error while saving exported search results.", ex);
                MessageBox.Show(this, "Export failed: " + ex.Message, "Export to CSV", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private FindFromResourcesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Used to show this control using the <see cref="ZalvaTro.UtilWpf.Presentation"/> class from WinForms.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        /// <summary>
        /// Gets or sets the <see cref="FindFromResourcesViewModel"/> used by this control.
        /// </summary>
        private new FindFromResourcesViewModel ViewModel { get; set; }

        /// <summary>
        /// Reads the view model through DataContext; FetchVariableNames runs synchronously here on
        /// the UI thread, so the window waits while resource variable names are loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((FindFromResourcesViewModel)this.DataContext).FetchVariableNames();
        }
    }
}
