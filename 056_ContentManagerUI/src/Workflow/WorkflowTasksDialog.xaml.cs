/*
 * Shows the workflow task list as a window that can be opened from a Windows Forms control. For
 * each task the view model hands over, it opens an approve or reject dialog. When that nested
 * dialog returns true, the view model is told that the item changed. Closing detaches both
 * handlers and closes the window.
 */
using ContentManager.UI.ViewModels.Workflow;
using Signage.Playlists;
using System;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Workflow
{
    public partial class WorkflowTasksDialog : Window
    {
        private readonly PlaylistPlayerService _playlistPlayerService;

        public WorkflowTasksDialog(WorkflowTasksViewModel viewModel, PlaylistPlayerService playlistPlayerService)
            : this()
        {
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            if (playlistPlayerService == null)
                throw new ArgumentNullException(nameof(playlistPlayerService));

            // The service is kept as given, because each nested WorkflowEventDialog makes its own
            // copy bound to its window.
            _playlistPlayerService = playlistPlayerService;

            viewModel.ShowWorkflowEventDialog += viewModel_ShowApproveRejectDialog;
            viewModel.Closing += viewModel_Closing;

            DataContext = viewModel;

            // Find is called only after the handlers and the data context are set.
            viewModel.Find();
        }

        WorkflowTasksDialog()
        {
            InitializeComponent();
        }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (WorkflowTasksViewModel)sender;

            viewModel.Closing -= viewModel_Closing;
            viewModel.ShowWorkflowEventDialog -= viewModel_ShowApproveRejectDialog;

            this.Close();
        }

        private void viewModel_ShowApproveRejectDialog(object sender, WorkflowViewModelEventArgs e)
        {
            var viewModel = (WorkflowTasksViewModel)sender;

            // This window is the owner, so the nested dialog sits modally over the task list.
            var dialog = new WorkflowEventDialog(e.ViewModel, _playlistPlayerService) { Owner = this };
            bool? dialogResult = dialog.ShowDialog();
            // Only an explicit true counts; false or null skips HandleWorkflowItemChanged.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                viewModel.HandleWorkflowItemChanged(e.ViewModel.WorkflowItem);
            }
        }

        public bool? ShowFromWinForms(Control control)
	    {
		    return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control, parent: false);
	    }
    }
}
