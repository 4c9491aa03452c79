/*
 * Modal editor for a ConditionsViewModel, which it keeps both in a private property and as
 * DataContext. It can be shown parented to a WinForms control, and the OK button closes it with a
 * true dialog result.
 */
using ContentManager.UI.ViewModels.Conditions;
using ZalvaTro.UtilWpf;
using System;
using System.Windows;

namespace ContentManager.UI.Wpf.Conditions
{
    public partial class ConditionsDialog : Window
    {
        public ConditionsDialog(ConditionsViewModel viewModel)
            : this()
        {
            // Because the parameterless constructor is private, every dialog is built with a view
            // model; passing null throws ArgumentException.
            ViewModel = viewModel ?? throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            DataContext = ViewModel;
        }

        private ConditionsDialog()
        {
            InitializeComponent();
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        private ConditionsViewModel ViewModel
        {
            get;
            set;
        }

        // Event Handlers ////////////////////////////////////////////////////////

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
