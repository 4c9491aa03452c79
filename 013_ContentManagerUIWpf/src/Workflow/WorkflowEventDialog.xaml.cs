/*
 * Presents a workflow view model for a single event in a modal WPF dialog. Its Closing event
 * becomes a dialog result, and its preview requests become a content preview. Any non-blank
 * ErrorMessage is shown to the user and gives false; otherwise the result is true. Previews go
 * through a private copy of the player service tied to this window.
 */
using System.Windows;
using ContentManager.UI.Forms;
using ContentManager.UI.ViewModels.Workflow;
using Signage.Playlists;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowEventDialog.xaml
    /// </summary>
    public partial class WorkflowEventDialog
    {
        private readonly PlaylistPlayerService _playlistPlayerService;

        public WorkflowEventDialog(WorkflowViewModel viewModel, PlaylistPlayerService playlistPlayerService)
            : this()
        {
            // The player service is checked before the view model, so when both are null the
            // ArgumentNullException for playlistPlayerService wins.
            if (playlistPlayerService == null)
            {
                throw new System.ArgumentNullException("playlistPlayerService");
            }

            DataContext = viewModel ?? throw new System.ArgumentException("A view model must be supplied.", "viewModel");
            _playlistPlayerService = playlistPlayerService.CreateCopy(new WpfPlayerSynchronizer(this));
            viewModel.Closing += viewModel_Closing;
            viewModel.PreviewRequested += viewModel_PreviewRequested;
        }

        #region constructors

        private WorkflowEventDialog()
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
            var vm = (WorkflowViewModel)sender;

            // Handlers are removed first so a later event from the view model cannot reach this
            // closed window.
            vm.Closing -= viewModel_Closing;
            vm.PreviewRequested -= viewModel_PreviewRequested;

            // A whitespace-only message counts as no error.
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
            var viewModel = (WorkflowViewModel)sender;

            if (viewModel != null)
            {
                // The as cast passes null when the workflow item is not Content.
                await PreviewUtilForms.PreviewContentItem(viewModel.WorkflowItem as DataModel.Content,
                    _playlistPlayerService, viewModel.PreviewSize, viewModel.DataHelper);
            }
        }
    }
}
