/*
 * Shows a workflow request view model as a modal dialog that can be opened from a Windows Forms
 * control. Content items are previewed through the dialog's own copy of the playlist player
 * service, bound to this window. The dialog ends when the view model raises Closing: both handlers
 * are detached, any error message is shown, and the result is true only when ErrorMessage is
 * blank.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using ContentManager.UI.Preview;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.UtilWpf;
using Signage.Playlists;

namespace ContentManager.UI.Workflow
{
    /// <summary>
    ///     Interaction logic for WorkflowRequestDialog.xaml
    /// </summary>
    public partial class WorkflowRequestDialog : Window
    {
        private readonly PlaylistPlayerService _playlistPlayerService;

        public WorkflowRequestDialog(WorkflowRequestViewModel viewModel, PlaylistPlayerService playlistPlayerService)
            : this()
        {
            // Both arguments are checked before any state is set, so a failed check leaves no
            // handlers attached.
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            if (playlistPlayerService == null)
                throw new ArgumentNullException(nameof(playlistPlayerService));

            DataContext = viewModel;

            _playlistPlayerService = playlistPlayerService.CreateCopy(new WpfPlayerSynchronizer(this));

            viewModel.Closing += viewModel_Closing;
            viewModel.PreviewRequested += viewModel_PreviewRequested;
        }

        WorkflowRequestDialog()
        {
            InitializeComponent();
        }

        public bool? ShowFromWinForms(Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (WorkflowRequestViewModel)sender;

            viewModel.Closing -= viewModel_Closing;
            viewModel.PreviewRequested -= viewModel_PreviewRequested;

            // An ErrorMessage made only of whitespace counts as success, the same as null or
            // empty.
            if (string.IsNullOrWhiteSpace(viewModel.ErrorMessage))
            {
                DialogResult = true;
            }
            else
            {
                System.Windows.MessageBox.Show(this, "An unexpected problem occurred:" + Environment.NewLine + viewModel.ErrorMessage,
                    "Unexpected Problem", MessageBoxButton.OK);
                DialogResult = false;
            }

            Close();
        }

        private void viewModel_PreviewRequested(object sender, EventArgs e)
        {
            var viewModel = (WorkflowRequestViewModel)sender;

            // The value is null only when the sender was null, because the cast throws for any
            // other type.
            if (viewModel != null)
            {
                var content = viewModel.WorkflowItem as ContentManager.DataModel.Content;

                PreviewUtilForms.PreviewContentItem(content, _playlistPlayerService, viewModel.PreviewSize, viewModel.DataHelper);
            }
        }
    }
}
