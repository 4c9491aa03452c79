/*
 * Shows a workflow request view model in a modal WPF dialog. The dialog closes with a result taken
 * from the view model's ErrorMessage and handles preview requests by previewing the workflow item.
 * A non-blank error message is shown in a message box and yields false; otherwise the result is
 * true. Previews use a copy of the supplied player service made with a synchronizer for this
 * window, not the service itself.
 */
using System.Windows;
using ContentManager.UI.ViewModels.Workflow;
using Signage.Playlists;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowRequestDialog.xaml
    /// </summary>
    public partial class WorkflowRequestDialog
    {
        private readonly PlaylistPlayerService _playlistPlayerService;

        public WorkflowRequestDialog(WorkflowRequestViewModel viewModel, PlaylistPlayerService playlistPlayerService)
            : this()
        {
            // The view model is checked first, so a null view model is reported even when the
            // player service is also null.
            if (viewModel == null)
            {
                throw new System.ArgumentException("A view model must be supplied.", "viewModel");
            }

            if (playlistPlayerService == null)
            {
                throw new System.ArgumentNullException("playlistPlayerService");
            }

            DataContext = viewModel;
            _playlistPlayerService = playlistPlayerService.CreateCopy(new WpfPlayerSynchronizer(this));
            viewModel.Closing += viewModel_Closing;
            viewModel.PreviewRequested += viewModel_PreviewRequested;
        }

        #region constructors

        private WorkflowRequestDialog()
        {
            InitializeComponent();
        }

        #endregion

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        private void viewModel_Closing(object sender, System.EventArgs e)
        {
            var vm = (WorkflowRequestViewModel)sender;

            // Handlers are detached before the result is set so the view model holds no reference
            // to this window after it closes.
            vm.Closing -= viewModel_Closing;
            vm.PreviewRequested -= viewModel_PreviewRequested;

            if (!string.IsNullOrWhiteSpace(vm.ErrorMessage))
            {
                MessageBox.Show(this, "An unexpected problem occurred:" + System.Environment.NewLine + vm.ErrorMessage, "Unexpected Problem");
                DialogResult = false;
            }
            else
            {
                DialogResult = true;
            }

            Close();
        }

        private async void viewModel_PreviewRequested(object sender, System.EventArgs e)
        {
            var viewModel = (WorkflowRequestViewModel)sender;

            if (viewModel != null)
            {
                // The item is passed as null when it is not Content.
                await ContentManager.UI.Forms.PreviewUtilForms.PreviewContentItem(viewModel.WorkflowItem as DataModel.Content,
                    _playlistPlayerService, viewModel.PreviewSize, viewModel.DataHelper);
            }
        }
    }
}
