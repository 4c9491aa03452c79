using System.Windows;
using ContentManager.UI.ViewModels.Workflow;
using Signage.Playlists;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowTasksDialog.xaml
    /// </summary>
    public partial class WorkflowTasksDialog
    {
        private readonly PlaylistPlayerService _playlistPlayerService;

        public WorkflowTasksDialog(WorkflowTasksViewModel viewModel, PlaylistPlayerService playlistPlayerService)
            : this()
        {
            if (viewModel == null)
            {
                throw new System.ArgumentException("A view model must be supplied.", "viewModel");
            }

            if (playlistPlayerService == null)
            {
                throw new System.ArgumentNullException("playlistPlayerService");
            }

            // The service is kept as given; each event dialog opened from here makes its own
            // window-bound copy.
            _playlistPlayerService = playlistPlayerService;

            // The handlers and DataContext are in place before Find runs, so the results and any
            // dialog request it raises reach this window.
            viewModel.ShowWorkflowEventDialog += viewModel_ShowApproveRejectDialog;
            viewModel.Closing += viewModel_Closing;
            DataContext = viewModel;
            viewModel.Find();
        }

        #region constructors

        private WorkflowTasksDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region private void viewModel_Closing(object sender, EventArgs e)

        /// <summary>
        /// Handles the Closing event of the viewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void viewModel_Closing(object sender, System.EventArgs e)
        {
            var viewModel = (WorkflowTasksViewModel)sender;

            viewModel.Closing -= viewModel_Closing;
            viewModel.ShowWorkflowEventDialog -= viewModel_ShowApproveRejectDialog;
            Close();
        }

        #endregion

        #region private void viewModel_ShowApproveRejectDialog(object sender, WorkflowViewModelEventArgs e)

        /// <summary>
        /// Handles the ShowApproveRejectDialog event of the viewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="WorkflowViewModelEventArgs"/> instance containing the event data.</param>
        private void viewModel_ShowApproveRejectDialog(object sender, WorkflowViewModelEventArgs e)
        {
            // Opens the approve/reject dialog modally, owned by this window, for the selected
            // item.
            var viewModel = (WorkflowTasksViewModel)sender;
            var dialog = new WorkflowEventDialog(e.ViewModel, _playlistPlayerService) { Owner = this };
            bool? dialogResult = dialog.ShowDialog();
            // A null result or false leaves the task list untouched; only a true result, which the
            // event dialog gives only when no error occurred, reports the item as changed.
            if (dialogResult != null && dialogResult.Value)
            {
                // Tell the view model to handle this
                viewModel.HandleWorkflowItemChanged(e.ViewModel.WorkflowItem);
            }
        }

        #endregion

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            // Passes false as the third argument, unlike the other workflow dialogs, which use the
            // two-argument overload.
            return Presentation.ShowDialogFromWinForms(this, control, false);
        }
    }
}
