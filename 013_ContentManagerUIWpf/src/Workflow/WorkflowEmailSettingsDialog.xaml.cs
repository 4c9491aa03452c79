/*
 * Shows the workflow email settings view model as a modal WPF dialog that can be opened over a
 * WinForms control. It looks up resource strings on the view model's behalf and closes with a true
 * result when the view model raises Closing.
 */
using System.Windows;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Workflow
{
    /// <summary>
    /// Interaction logic for WorkflowEmailSettingsDialog.xaml
    /// </summary>
    public partial class WorkflowEmailSettingsDialog
    {
        public WorkflowEmailSettingsDialog(WorkflowEmailSettingsViewModel viewModel)
            : this()
        {
            if (viewModel == null)
            {
                throw new System.ArgumentException("A view model must be supplied.", "viewModel");
            }

            DataContext = viewModel;
            viewModel.Closing += viewModel_Closing;
            viewModel.NeedResourceString += viewModel_NeedResourceString;
        }

        #region constructors

        private WorkflowEmailSettingsDialog()
        {
            InitializeComponent();
        }

        #endregion

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        /// <summary>
        /// TryFindResource yields null for a missing key, and that null is passed on as the string.
        /// A resource that is not a string makes the cast throw.
        /// </summary>
        public void viewModel_NeedResourceString(object sender, NeedResourceStringEventArgs e)
            => e.ResourceString = (string?)Application.Current.TryFindResource(e.ResourceKey);

        private void viewModel_Closing(object sender, System.EventArgs e)
        {
            var vm = (WorkflowEmailSettingsViewModel)sender;

            // Both handlers are detached before closing so the view model keeps no reference to
            // this window.
            vm.Closing -= viewModel_Closing;
            vm.NeedResourceString -= viewModel_NeedResourceString;
           
            DialogResult = true;
            Close();
        }


    }
}
