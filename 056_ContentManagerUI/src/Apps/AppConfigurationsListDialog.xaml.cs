/*
 * Hosts a list of app configurations and acts as the view for its view model. The view model
 * raises events whenever it needs a dialog or a message box, and the handlers here open the
 * matching window modally and write the outcome back into the event args. The constructor
 * subscribes every handler before it calls Find. The view model's Closing event removes the
 * handlers and closes the window. The preview data built once in the constructor is handed to each
 * child dialog.
 */
using ContentManager.UI.Shared;
using System;
using System.Windows;

using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Preview;
using ContentManager.UI.Workflow;

namespace ContentManager.UI.Apps
{
    /// <summary>
    /// Interaction logic for AppConfigurationsListDialog.xaml
    /// </summary>
    public partial class AppConfigurationsListDialog : Window
    {
        /// <summary>
        /// Built from this window in the constructor. Its PlaylistService goes to the workflow
        /// request dialog, and the whole object goes to each configuration editor.
        /// </summary>
        private readonly PreviewInitializationData _previewInitData;

        private AppConfigurationsListDialog()
            : base()
        {
            this.InitializeComponent();
        }

        public AppConfigurationsListDialog(AppConfigurationsListViewModel viewModel)
            : this()
        {
            if (null == viewModel)
            {
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            }

            // Created before any handler can run, because the request and configuration handlers
            // read it.
            this._previewInitData = Wpf.Preview.PreviewUtil.CreatePreviewInitDataWpf(this);

            viewModel.ShowAppConfigurationDialog += viewModel_ShowAppConfigurationDialog;
            viewModel.ShowMessageBox += viewModel_ShowMessageBox;
            viewModel.ShowWorkflowRequestEventDialog += this.viewModel_ShowRequestDialog;

            viewModel.Closing += this.viewModel_Closing;

            this.DataContext = viewModel;

            // Runs after all handlers are attached and the DataContext is set, so any dialog or
            // message the view model asks for during Find is already handled.
            viewModel.Find();
        }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            AppConfigurationsListViewModel viewModel = (AppConfigurationsListViewModel)sender;

            // Removing the handlers stops the view model's event delegates from keeping a
            // reference to this closed window.
            viewModel.Closing -= this.viewModel_Closing;
            viewModel.ShowWorkflowRequestEventDialog -= this.viewModel_ShowRequestDialog;
            viewModel.ShowAppConfigurationDialog -= viewModel_ShowAppConfigurationDialog;
            viewModel.ShowMessageBox -= viewModel_ShowMessageBox;

            this.Close();
        }

        private void viewModel_ShowRequestDialog(object sender, ContentManager.UI.Workflow.WorkflowRequestViewModelEventArgs e)
        {
            AppConfigurationsListViewModel appModel = (AppConfigurationsListViewModel)sender;

            WorkflowRequestDialog dialog = new WorkflowRequestDialog(e.ViewModel, this._previewInitData.PlaylistService);
            dialog.Owner = this;

            bool? dialogResult = dialog.ShowDialog();
            // ShowDialog returns null or false on cancel, so only an explicit true counts as
            // acceptance.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // The cast throws if the workflow item is not a ChannelSignAppConfiguration; its
                // ScheduledSignAppId tells the view model which app changed.
                ChannelSignAppConfiguration appConfig = (DataModel.Apps.ChannelSignAppConfiguration)e.ViewModel.WorkflowItem;
                appModel.HandleAppConfigurationChanged(appConfig.ScheduledSignAppId, true);
            }
        }

        private void viewModel_ShowAppConfigurationDialog(object sender, ShowAppConfigurationDialogEventArgs e)
        {
            AppConfigurationsListViewModel appModel = (AppConfigurationsListViewModel)sender;

            ContentManager.UI.ViewModels.Apps.AppConfigurationManagerViewModel viewModel = new ContentManager.UI.ViewModels.Apps.AppConfigurationManagerViewModel(e.OwnerChannel, e.SchedSignApp, appModel.DataHelper, this._previewInitData, e.IsReadOnly);

            SignAppConfigurationDialogWpf dialog = new SignAppConfigurationDialogWpf();
            dialog.SetViewModel(viewModel);
            dialog.Owner = this;

            bool? dialogResult = dialog.ShowDialog();

            // Starts at Cancel so that a cancelled or closed editor reports Cancel. On OK, the
            // editor's ApprovalRequested flag picks RequestApproval over SaveSettings.
            e.ConfigurationDialogResult = ConfigurationDialogResult.Cancel;
            if (dialogResult.HasValue && dialogResult.Value)
            {
                e.ConfigurationDialogResult = viewModel.ApprovalRequested ? ConfigurationDialogResult.RequestApproval : ConfigurationDialogResult.SaveSettings;
            }
        }

        private void viewModel_ShowMessageBox(object sender, ShowMessageBoxEventArgs e)
        {
            _ = (AppConfigurationsListViewModel)sender;

            // Only OK sets the result to true; Cancel leaves e.MessageBoxResult as the raiser set
            // it.
            if (MessageBox.Show(this, e.Message, e.Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                e.MessageBoxResult = true;
            }
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }
    }
}
