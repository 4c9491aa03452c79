using ContentManager.UI.ViewModels.Settings;
using ZalvaTro.UtilWpf;
using System.Windows;

namespace ContentManager.UI.Wpf.Settings
{
    public partial class ManageColumnsDialog
    {
        private readonly ManageColumnsViewModel _viewModel;

        public ManageColumnsDialog(ManageColumnsViewModel vm)
        {
            InitializeComponent();

            _viewModel = vm;
            DataContext = _viewModel;
        }

        private void OKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true. The Close
            // button uses IsCancel, so closing that way returns false.
            DialogResult = true;
        }

        /// <summary>
        /// Shows this window in the foreground as a modal dialog, and in relation to the parent window, from a WinForms context.
        /// </summary>
        public new bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return this.ShowDialogFromWinForms(control);
        }
    }
}
