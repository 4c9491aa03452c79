/*
 * Shows a workflow view model as a modal dialog whose result reports whether the view model's
 * action finished without an error message. The dialog keeps a private copy of the playlist player
 * service tied to this window and uses it when the view model asks for a content preview. On
 * Closing, both view model handlers are removed before the result is set and the window closes.
 */
using ContentManager.UI.Preview;
using ZalvaTro.UtilWpf;
using Signage.Playlists;
using System;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowEventDialog.xaml
    /// </summary>
    public partial class WorkflowEventDialog : Window
    {
        private readonly PlaylistPlayerService _playlistPlayerService;

        public WorkflowEventDialog(WorkflowViewModel viewModel, PlaylistPlayerService playlistPlayerService)
            : this()
        {
            if (playlistPlayerService == null)
                throw new ArgumentNullException(nameof(playlistPlayerService));

            DataContext = viewModel ?? throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            // The copy is built with a synchronizer for this window instead of sharing the
            // caller's service instance.
            _playlistPlayerService = playlistPlayerService.CreateCopy(new WpfPlayerSynchronizer(this));

            viewModel.Closing += viewModel_Closing;
            viewModel.PreviewRequested += viewModel_PreviewRequested;
        }


        WorkflowEventDialog()
        {
            InitializeComponent();
        }

        public bool? ShowFromWinForms(Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (WorkflowViewModel) sender;

            viewModel.Closing -= viewModel_Closing;
            viewModel.PreviewRequested -= viewModel_PreviewRequested;

            // A non-blank ErrorMessage means the action failed, so the message is shown and the
            // dialog returns false.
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

            this.Close();
        }

        private void viewModel_PreviewRequested(object sender, EventArgs e)
        {
            WorkflowViewModel viewModel = (WorkflowViewModel)sender;

            if (viewModel != null)
            {
                // Items that are not Content become null here and are still passed to the preview
                // call.
                var content = viewModel.WorkflowItem as ContentManager.DataModel.Content;

                PreviewUtilForms.PreviewContentItem(content, _playlistPlayerService, viewModel.PreviewSize, viewModel.DataHelper);
            }
        }
    }
}
