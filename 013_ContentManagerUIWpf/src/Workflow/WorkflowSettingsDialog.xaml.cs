/*
 * Shows workflow settings in a modal WPF dialog. The view model is initialized asynchronously once
 * the window loads, and its Closing event ends the dialog with a true result.
 */
using System.Windows;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowSettingsDialog.xaml
    /// </summary>
    public partial class WorkflowSettingsDialog
    {
        public WorkflowSettingsDialog(WorkflowSettingsViewModel viewModel)
            : this()
        {
            if (viewModel == null)
            {
                throw new System.ArgumentException("A view model must be supplied.", "viewModel");
            }

            DataContext = viewModel;
            viewModel.Closing += viewModel_Closing;
        }

        #region constructors

        private WorkflowSettingsDialog()
        {
            InitializeComponent();
        }

        #endregion

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        #region Dialog events

        private void viewModel_Closing(object sender, System.EventArgs e)
        {
            var vm = (WorkflowSettingsViewModel)sender;

            vm.Closing -= viewModel_Closing;
            // The result is true even when the settings are invalid; the message below only warns
            // that workflow will be disabled.
            DialogResult = true;

            if (!vm.Settings.IsValid)
            {
                MessageBox.Show(this, "Root configuration does not have any approvers. Workflow will be disabled.",
                    "Invalid Root Configuration");
            }

            Close();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext is cast without a check, so the window must have been built through the
            // public constructor, which sets it.
            await ((WorkflowSettingsViewModel)DataContext).Initialize();
        }

        #endregion
    }
}
