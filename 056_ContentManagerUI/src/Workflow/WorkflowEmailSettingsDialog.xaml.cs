/*
 * Shows the email settings view model as a modal WPF window that can be opened from a Windows
 * Forms control. The view model drives the window through two events: it asks the window for
 * resource strings, which are looked up in the application's resources, and it raises Closing. On
 * Closing, the window detaches both handlers and closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowEmailSettingsDialog.xaml
    /// </summary>
    public partial class WorkflowEmailSettingsDialog : Window
    {
        public WorkflowEmailSettingsDialog(WorkflowEmailSettingsViewModel viewModel)
            : this()
        {
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            DataContext = viewModel;

            viewModel.Closing += viewModel_Closing;
            viewModel.NeedResourceString += viewModel_NeedResourceString;
        }

        WorkflowEmailSettingsDialog()
        {
            InitializeComponent();
        }

        public bool? ShowFromWinForms(Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        public void viewModel_NeedResourceString(object sender, NeedResourceStringEventArgs e)
        {
            // TryFindResource returns null when the key is missing, so ResourceString is then
            // null.
            e.ResourceString = (string)System.Windows.Application.Current.TryFindResource(e.ResourceKey);
        }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (WorkflowEmailSettingsViewModel)sender;

            viewModel.Closing -= viewModel_Closing;
            viewModel.NeedResourceString -= viewModel_NeedResourceString;

            this.DialogResult = true;
            this.Close();
        }
    }
}
