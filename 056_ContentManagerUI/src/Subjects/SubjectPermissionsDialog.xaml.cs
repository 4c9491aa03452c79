/*
 * Code-behind for a WPF dialog that shows one subject's permissions and lets the user export them.
 * The public constructor binds the view model, listens to its closing, file-dialog and
 * export-completed events, and starts the permission search at once. From then on the view model
 * drives the dialog through those events.
 */
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ZalvaTro.UtilWpf;
using System;
using System.Windows;
using System.Windows.Controls;
using FormsControl = System.Windows.Forms.Control;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Interaction logic for SubjectPermissionsDialog.xaml
    /// </summary>
    public partial class SubjectPermissionsDialog : Window
    {
        #region Constructors

        /// <summary>
        /// A null view model throws ArgumentException naming the parameter before any binding or
        /// subscription takes place.
        /// </summary>
        public SubjectPermissionsDialog(SubjectPermissionsViewModel viewModel)
           : this()
        {
            if (viewModel == null)
            {
                throw new ArgumentException("A view model must be supplied.", "viewModel");
            }

            DataContext = viewModel;
            ViewModel = viewModel;
            viewModel.Closing += viewModel_Closing;
            viewModel.ShowFileDialogRequested += viewModel_ShowFileDialogRequested;
            viewModel.ExportCompleted += viewModel_ExportCompleted;

            // The search starts while the window is still being set up; rows are posted to the UI
            // thread as they are found.
            ViewModel.Find();
        }

        #endregion

        #region Constructors

        private SubjectPermissionsDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// All three handlers are detached before closing, so the view model keeps no reference
        /// back to this window.
        /// </summary>
        void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (SubjectPermissionsViewModel)sender;
            viewModel.Closing -= viewModel_Closing;
            viewModel.ShowFileDialogRequested -= viewModel_ShowFileDialogRequested;
            viewModel.ExportCompleted -= viewModel_ExportCompleted;

            Close();
        }

        /// <summary>
        /// The view model raises this event and reads ExportFilePath as soon as the handler
        /// returns, so the path must be set synchronously here. A cancelled dialog leaves the path
        /// empty, and nothing is written.
        /// </summary>
        void viewModel_ShowFileDialogRequested(object sender, EventArgs e)
        {
            string filePath = string.Empty;

            var result = ExportToCsvUtils.ShowSaveFileDialog(@"Export Permissions", @"Permissions", out filePath);
            if (result == true)
            {
                ViewModel.ExportFilePath = filePath;
            }
        }

        void viewModel_ExportCompleted(object sender, EventArgs e)
        {
            MessageBox.Show(this, @"Export completed successfully.", @"Export to CSV", MessageBoxButton.OK);
        }

        #endregion

        #region Methods

        public bool? ShowFromWinForms(FormsControl control)
        {
            return Presentation.ShowDialogFromWinForms(this, control, false);
        }

        #endregion


        private SubjectPermissionsViewModel ViewModel
        {
            get;
            set;
        }

    }
}
