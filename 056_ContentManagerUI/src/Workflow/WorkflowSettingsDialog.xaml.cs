/*
 * Shows the workflow settings view model as a modal window that can be opened from a Windows Forms
 * control. The view model is initialized asynchronously once the window has loaded. Its Closing
 * event detaches the handler and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowSettingsDialog.xaml
    /// </summary>
    public partial class WorkflowSettingsDialog : Window
    {
        public WorkflowSettingsDialog(WorkflowSettingsViewModel viewModel)
            : this()
        {
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            DataContext = viewModel;

            viewModel.Closing += viewModel_Closing;
        }

        WorkflowSettingsDialog()
        {
            InitializeComponent();
        }

        public bool? ShowFromWinForms(Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (WorkflowSettingsViewModel)sender;

            viewModel.Closing -= viewModel_Closing;

            // The result is true even when the settings are invalid; the message below only warns
            // that workflow will be disabled.
            this.DialogResult = true;

            if (!viewModel.Settings.IsValid)
                System.Windows.MessageBox.Show(this, "Root configuration does not have any approvers. Workflow will be disabled.", "Invalid Root Configuration", MessageBoxButton.OK);

            this.Close();
        }

        /// <summary>
        /// DataContext is set in the public constructor, so this cast expects the settings view
        /// model.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (WorkflowSettingsViewModel) DataContext;
            await viewModel.Initialize();
        }
    }
}
