/*
 * Hosts the web sign creation view model in a WPF dialog. Whenever the view model asks for
 * variables to be edited, it opens the WinForms variables dialog and reports the edited variables
 * back through the event arguments. The three injected services are kept only to build the
 * settings that dialog needs.
 */
using System.Windows;
using ContentManager.UI.Forms;
using ContentManager.UI.Forms.Variables;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Variables;
using ContentManager.UI.ViewModels.WebSigns;

namespace ContentManager.UI.Wpf.WebSigns
{
    /// <summary>
    /// Interaction logic for CreateWebSignDialog.xaml
    /// </summary>
    public partial class CreateWebSignDialog
    {
        public CreateWebSignDialog(CreateWebSignDialogViewModel viewModel, IUserSettings userSettings,
                                   IContentCreator contentCreator, IListBehaviorControlFactory listBehaviorControlFactory)
        {
            InitializeComponent();

            UserSettings = userSettings;
            ContentCreator = contentCreator;
            ListBehaviorControlFactory = listBehaviorControlFactory;
            viewModel.ShowVariablesDialogRequested += ViewModel_ShowVariablesDialogRequested;
            DataContext = viewModel;
        }

        private IUserSettings UserSettings { get; }
        private IContentCreator ContentCreator { get; }
        private IListBehaviorControlFactory ListBehaviorControlFactory { get; }

        private void ViewModel_ShowVariablesDialogRequested(object sender, ShowVariablesDialogEventArgs e)
        {
            var uiSettings = new UISettings(e.Context, UserSettings, ContentCreator, ListBehaviorControlFactory);
            // A new dialog is built for each request and disposed by the using block once it
            // closes. Its settings combine the request's context with the injected services.
            using (var dialog = new VariablesDialog(uiSettings, new DialogFactory()))
            {
                dialog.Text = e.Text;
                dialog.Variables = e.Variables;
                dialog.ShowDialog();
                // Only an OK result writes back. On cancel, e.Variables and e.Result are left as
                // the requester set them.
                if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    e.Variables = dialog.Variables;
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
