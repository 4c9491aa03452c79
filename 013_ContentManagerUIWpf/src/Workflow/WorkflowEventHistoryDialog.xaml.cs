/*
 * Shows a workflow history view model in a modal WPF dialog that can be opened over a WinForms
 * control.
 */
using System.Windows;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowEventHistoryDialog.xaml
    /// </summary>
    public partial class WorkflowEventHistoryDialog
    {
        public WorkflowEventHistoryDialog(WorkflowHistoryViewModel viewModel)
            : this()
        {
            if (viewModel == null)
            {
                throw new System.ArgumentException("A view model must be supplied.", "viewModel");
            }

            DataContext = viewModel;
            // History is requested in the constructor, after DataContext is set, so loading starts
            // before the dialog is shown.
            viewModel.FetchHistory();
        }

        #region constructors

        private WorkflowEventHistoryDialog()
        {
            InitializeComponent();
        }

        #endregion

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }
    }
}
