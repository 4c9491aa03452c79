/*
 * Runs a modal search dialog whose actions are all started by its view model through three events:
 * closing, asking for a save-file location, and asking for an export. The public constructor first
 * runs the private one so the XAML is built, then binds the view model as DataContext, keeps it in
 * ViewModel and subscribes to the events. The file-dialog handler writes the chosen path back into
 * the view model, and the export handler later writes ViewModel.Results to that path. On closing,
 * all three handlers are detached before the window closes, so the view model no longer holds
 * references to this window.
 */
using ContentManager.UI.ViewModels.Search;
using ZalvaTro.UtilWpf;
using static Logging;
using System;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace ContentManager.UI.Wpf.Search
{
    /// <summary>
    /// Interaction logic for FindFromConditionsDialog.xaml
    /// </summary>
    public partial class FindFromConditionsDialog
    {
        public FindFromConditionsDialog(FindFromConditionsViewModel viewModel)
            : this()
        {
            // A null view model is rejected before anything is bound or subscribed.
            if (viewModel is null) throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            DataContext = viewModel;

            ViewModel = viewModel;

            ViewModel.Closing += ViewModel_Closing;
            ViewModel.ShowFileDialogRequested += ViewModel_ShowFileDialogRequested;
            ViewModel.ExportRequested += ViewModel_ExportRequested;
        }

        private void ViewModel_Closing(object? sender, EventArgs e)
        {
            // The sender is assumed to be the view model that raised the event; any other sender
            // type would throw an InvalidCastException here.
            var viewModel = (FindFromConditionsViewModel)sender!;

            viewModel.Closing -= ViewModel_Closing;
            viewModel.ShowFileDialogRequested -= ViewModel_ShowFileDialogRequested;
            viewModel.ExportRequested -= ViewModel_ExportRequested;

            Close();
        }

        private void ViewModel_ShowFileDialogRequested(object? sender, EventArgs e)
        {
            // The path is stored only when the dialog returns exactly true, so a cancelled dialog
            // (false or null) leaves the previous ExportFilePath as it was.
            if (Forms.ExportToCsvUtils.ShowSaveFileDialog("Export Search Results", "SearchResults", out string filePath) == true)
            {
                ViewModel.ExportFilePath = filePath;
            }
        }

        private void ViewModel_ExportRequested(object? sender, EventArgs e)
        {
            try
            {
                // The success message appears only if the export returns without throwing. On
                // failure, the exception is logged and reported, and the dialog stays open.
                ContentManager.UI.ViewModels.ExportToCsv.ExportSearchResults(this.ViewModel.ExportFilePath, this.ViewModel.Results);
                MessageBox.Show(this, "Export completed successfully.", "Export to CSV", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the user sees only its message.
                Logger.Error("Unexpected error while saving exported search results.", ex);
                MessageBox.Show(this, "Export failed: " + ex.Message, "Export to CSV", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only reachable through the public constructor's chaining, which ensures
        /// InitializeComponent runs before DataContext is set.
        /// </summary>
        private FindFromConditionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows this window in the foreground as a modal dialog, and in relation to the parent window, from a WinForms context.
        /// </summary>
        public new bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return this.ShowDialogFromWinForms(control, false);
        }

        /// <summary>
        /// Assigned once in the constructor; the file and export handlers read it instead of their
        /// event sender.
        /// </summary>
        private FindFromConditionsViewModel ViewModel { get; set; }
    }
}
