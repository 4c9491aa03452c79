/*
 * Hosts an app-configuration list view model in a WPF window and turns the view model's events
 * into modal child dialogs owned by this window. The constructor checks its arguments, builds
 * preview initialization data tied to this window, subscribes to four view model events, sets the
 * data context and only then calls Find. Handlers pass dialog outcomes back either by writing into
 * the event args or by calling the view model. The Closing handler removes the same four
 * subscriptions before closing. The request dialog and the configuration editor both reuse the
 * same preview data.
 */
using ContentManager.DataModel.Apps;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.ViewModels.Workflow;
using ContentManager.UI.Wpf.Preview;
using PreviewUtil = ContentManager.UI.Wpf.Preview.PreviewUtil;
using ContentManager.UI.Wpf.Workflow;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Apps
{
    public partial class AppConfigurationsListDialog : Window
    {
        private readonly PreviewInitializationData _previewInitData;

        /// <summary>
        /// Only loads the XAML; the public constructor chains here so the visual tree exists before
        /// any binding or subscription.
        /// </summary>
        private AppConfigurationsListDialog()
        {
            InitializeComponent();
        }

        public AppConfigurationsListDialog(AppConfigurationsListViewModel viewModel, ITextFormatDialogFactory textFormatDialogFactory, IListBehaviorControlFactory listBehaviorControlFactory)
            : this()
        {
            TextFormatDialogFactory = textFormatDialogFactory ?? throw new ArgumentNullException(nameof(textFormatDialogFactory));
            ListBehaviorControlFactory = listBehaviorControlFactory ?? throw new ArgumentNullException(nameof(listBehaviorControlFactory));

            // A null view model raises ArgumentException, unlike the factories, which raise
            // ArgumentNullException.
            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            // Built once and kept for the window's lifetime, so each child dialog opened later
            // shares its playlist service.
            _previewInitData = PreviewUtil.CreatePreviewInitDataWpf(this, false);
            viewModel.ShowAppConfigurationDialog += viewModel_ShowAppConfigurationDialog;
            viewModel.ShowMessageBox += viewModel_ShowMessageBox;
            viewModel.ShowWorkflowRequestEventDialog += viewModel_ShowRequestDialog;
            viewModel.Closing += viewModel_Closing;
      
            DataContext = viewModel;

            // Runs after the subscriptions and DataContext are in place, so any dialog event
            // raised during the search already has a handler.
            viewModel.Find();
        }

        private ITextFormatDialogFactory TextFormatDialogFactory { get; }

        private IListBehaviorControlFactory ListBehaviorControlFactory { get; }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (AppConfigurationsListViewModel)sender;
            // Removes exactly the four handlers the constructor added, so the view model stops
            // holding delegates that point at this window.
            viewModel.Closing -= viewModel_Closing;
            viewModel.ShowWorkflowRequestEventDialog -= viewModel_ShowRequestDialog;
            viewModel.ShowAppConfigurationDialog -= viewModel_ShowAppConfigurationDialog;
            viewModel.ShowMessageBox -= viewModel_ShowMessageBox;
            Close();
        }

        private void viewModel_ShowRequestDialog(object sender, WorkflowRequestViewModelEventArgs e)
        {
            var viewModel = (AppConfigurationsListViewModel)sender;
            var dlg = new WorkflowRequestDialog(e.ViewModel, _previewInitData.PlaylistService) { Owner = this };
            bool? result = dlg.ShowDialog();
            // Only an explicit true result refreshes the row; false or null (dialog closed or
            // cancelled) changes nothing.
            if (result.HasValue && result.Value)
            {
                // The workflow item is cast, so anything other than a
                // ChannelSignAppConfiguration throws here.
                var request = (ChannelSignAppConfiguration)e.ViewModel.WorkflowItem;
                //Important: Load will wipe out the change status workflow, so have to pass in the above
                viewModel.HandleAppConfigurationChanged(request.ScheduledSignAppId, true);
            }
        }

        private void viewModel_ShowAppConfigurationDialog(object sender, ShowAppConfigurationDialogEventArgs e)
        {
            var listViewModel = (AppConfigurationsListViewModel)sender;

            // The editor gets the owning channel, the app and the read-only flag from the event
            // args, and the data helper, content creator and user settings from the list view
            // model.
            var viewModel = new AppConfigurationManagerViewModel(e.OwnerChannel, e.SchedSignApp, listViewModel.DataHelper, _previewInitData, e.IsReadOnly)
            { ContentCreator = listViewModel.ContentCreator, UserSettings = listViewModel.UserSettings };
            var dlg = new SignAppConfigurationDialogWpf();
            dlg.SetViewModel(viewModel, TextFormatDialogFactory, ListBehaviorControlFactory);

            dlg.Owner = this;
            bool? result = dlg.ShowDialog();
            // Set after the modal dialog closes, so cancelling or closing the editor always leaves
            // Cancel.
            e.ConfigurationDialogResult = ConfigurationDialogResult.Cancel;
            if (result.HasValue && result.Value)
            {
                // A true result maps to RequestApproval when the editor flagged an approval
                // request, otherwise to Ok.
                e.ConfigurationDialogResult = viewModel.ApprovalRequested ? ConfigurationDialogResult.RequestApproval : ConfigurationDialogResult.Ok;
            }
        }

        private void viewModel_ShowMessageBox(object sender, ShowMessageBoxEventArgs e)
        {
            // With OK/Cancel buttons, only OK sets the result to true; Cancel or closing leaves
            // MessageBoxResult as it was.
            if (System.Windows.MessageBox.Show(this, e.Message, e.Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                e.MessageBoxResult = true;
            }
        }

        /// <summary>
        /// Hands this window to the shared WinForms helper with a true flag and returns nothing to
        /// the caller.
        /// </summary>
        public void ShowFromWinForms(System.Windows.Forms.Control control)
        {
            Presentation.ShowDialogFromWinForms(this, control, true);
        }
    }
}
