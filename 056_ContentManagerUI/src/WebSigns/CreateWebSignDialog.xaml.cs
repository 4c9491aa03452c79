/*
 * Hosts the create-sign view model in a window and answers its requests for the variables editor.
 * The editor runs modally inside the event call, so the view model can read e.Result and
 * e.Variables as soon as its invocation returns.
 */
using System.Windows;
using ContentManager.UI.Variables;

namespace ContentManager.UI.WebSigns
{
    /// <summary>
    /// Interaction logic for CreateWebSignDialog.xaml
    /// </summary>
    public partial class CreateWebSignDialog : Window
    {
        public CreateWebSignDialog(CreateWebSignDialogViewModel viewModel)
        {
            InitializeComponent();
            viewModel.ShowVariablesDialogRequested += ViewModel_ShowVariablesDialogRequested;
            DataContext = viewModel;
        }

        private void ViewModel_ShowVariablesDialogRequested(object sender,
            ShowVariablesDialogEventArgs e)
        {
            using (var dlg = new VariablesDialog(e.Context))
            {
                dlg.Text = e.Text;
                dlg.Variables = e.Variables;
                dlg.ShowDialog();

                // Only OK copies the edited variables back and sets Result; any other outcome
                // leaves the event args untouched.
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    e.Variables = dlg.Variables;
                    e.Result = true;
                }
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
