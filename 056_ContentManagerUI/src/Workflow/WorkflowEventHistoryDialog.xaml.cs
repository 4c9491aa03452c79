/*
 * Shows a workflow history view model as a modal window that can be opened from a Windows Forms
 * control. The constructor sets the data context and then asks the view model to fetch the history
 * straight away.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Workflow
{
    public partial class WorkflowEventHistoryDialog : Window
    {
        public WorkflowEventHistoryDialog(WorkflowHistoryViewModel viewModel)
            : this()
        {
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            DataContext = viewModel;

            viewModel.FetchHistory();
        }

        WorkflowEventHistoryDialog()
        {
            InitializeComponent();
        }

        public bool? ShowFromWinForms(Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }
    }
}
