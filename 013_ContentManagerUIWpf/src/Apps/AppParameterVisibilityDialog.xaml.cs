/*
 * Shows an app-parameter visibility view model as its data context and reports a true dialog
 * result when OK is clicked.
 */
using ContentManager.UI.ViewModels.Apps;
using ZalvaTro.UtilWpf;
using System;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Wpf.Apps
{
    public partial class AppParameterVisibilityDialog : Window
    {
        public AppParameterVisibilityDialog(AppParameterVisibilityViewModel viewModel) : this()
        {
            // A null view model raises ArgumentException.
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            DataContext = viewModel;
          
        }

        public bool? ShowFromWinForms(Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        private AppParameterVisibilityDialog()
        {
            InitializeComponent();
        }

      

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown as a dialog, setting DialogResult closes it, so no Close call is
            // needed.
            DialogResult = true;
        }
    }
}
