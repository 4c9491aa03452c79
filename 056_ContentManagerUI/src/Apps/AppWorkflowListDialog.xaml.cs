/*
 * Shows a list of app workflow items and, through events, opens the approve/reject, request,
 * history and configuration dialogs that its view model asks for. The constructor attaches the
 * four dialog handlers and the Closing handler before calling Find, and Closing detaches all five
 * and closes the window. After an approve/reject or request dialog ends with OK, the handler tells
 * the view model which scheduled sign app changed. Configurations opened from here are always
 * read-only.
 */
using System;
using System.Windows;

using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Preview;
using ContentManager.UI.Workflow;

namespace ContentManager.UI.Apps
{
    /// <summary>
    /// Interaction logic for AppWorkflowListDialog.xaml
    /// </summary>
    public partial class AppWorkflowListDialog : Window
    {
        /// <summary>
        /// Built from this window once. Its PlaylistService feeds both workflow dialogs, and the
        /// whole object feeds the configuration editor.
        /// </summary>
        private readonly PreviewInitializationData _previewInitData;

        private AppWorkflowListDialog()
            : base()
        {
            this.InitializeComponent();
        }

        public AppWorkflowListDialog(AppWorkflowListViewModel viewModel)
            : this()
        {
            if (null == viewModel)
            {
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            }

            this._previewInitData = Wpf.Preview.PreviewUtil.CreatePreviewInitDataWpf(this);

            viewModel.ShowWorkflowEventDialog += this.viewModel_ShowApproveRejectDialog;
            viewModel.ShowWorkflowRequestEventDialog += this.viewModel_ShowRequestDialog;
            viewModel.ShowWorkflowHistoryDialog += viewModel_ShowWorkflowHistoryDialog;
            viewModel.ShowAppConfigurationDialog += viewModel_ShowAppConfigurationDialog;

            viewModel.Closing += this.viewModel_Closing;

            this.DataContext = viewModel;

            // Called last, so any event raised while the list loads already has a handler.
            viewModel.Find();
        }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            AppWorkflowListViewModel viewModel = (AppWorkflowListViewModel)sender;

            // Detaches before closing so that the view model's event delegates no longer hold this
            // window.
            viewModel.Closing -= this.viewModel_Closing;
            viewModel.ShowWorkflowEventDialog -= this.viewModel_ShowApproveRejectDialog;
            viewModel.ShowWorkflowRequestEventDialog -= this.viewModel_ShowRequestDialog;
            viewModel.ShowWorkflowHistoryDialog -= viewModel_ShowWorkflowHistoryDialog;
            viewModel.ShowAppConfigurationDialog -= viewModel_ShowAppConfigurationDialog;

            this.Close();
        }

        private void viewModel_ShowApproveRejectDialog(object sender, WorkflowViewModelEventArgs e)
        {
            AppWorkflowListViewModel appModel = (AppWorkflowListViewModel)sender;

            WorkflowEventDialog dialog = new WorkflowEventDialog(e.ViewModel, this._previewInitData.PlaylistService);
            dialog.Owner = this;

            bool? dialogResult = dialog.ShowDialog();
            // Only an explicit true from ShowDialog counts. For an accepted item, the cast to
            // ChannelSignAppConfiguration supplies the ScheduledSignAppId passed back, and the
            // cast throws if the item is of another type.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ChannelSignAppConfiguration appConfig = (ChannelSignAppConfiguration)e.ViewModel.WorkflowItem;
                appModel.HandleAppConfigurationChanged(appConfig.ScheduledSignAppId, true);
            }
        }

        private void viewModel_ShowRequestDialog(object sender, ContentManager.UI.Workflow.WorkflowRequestViewModelEventArgs e)
        {
            AppWorkflowListViewModel appModel = (AppWorkflowListViewModel)sender;

            WorkflowRequestDialog dialog = new WorkflowRequestDialog(e.ViewModel, this._previewInitData.PlaylistService);
            dialog.Owner = this;

            bool? dialogResult = dialog.ShowDialog();
            // Uses the same acceptance test and change notification as the approve/reject handler,
            // here for request dialogs.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ChannelSignAppConfiguration appConfig = (ChannelSignAppConfiguration)e.ViewModel.WorkflowItem;
                appModel.HandleAppConfigurationChanged(appConfig.ScheduledSignAppId, true);
            }
        }

        private void viewModel_ShowWorkflowHistoryDialog(object sender, WorkflowHistoryViewModelEventArgs e)
        {
            WorkflowEventHistoryDialog dialog = new WorkflowEventHistoryDialog(e.ViewModel);
            dialog.Owner = this;

            // History is view-only: the dialog result is ignored and nothing is reported back to
            // the view model.
            dialog.ShowDialog();
        }

        private void viewModel_ShowAppConfigurationDialog(object sender, ShowAppConfigurationDialogEventArgs e)
        {
            AppWorkflowListViewModel appModel = (AppWorkflowListViewModel)sender;

            // The final argument true opens the editor read-only, whatever IsReadOnly the event
            // args carry.
            ContentManager.UI.ViewModels.Apps.AppConfigurationManagerViewModel viewModel = new ContentManager.UI.ViewModels.Apps.AppConfigurationManagerViewModel(e.OwnerChannel, e.SchedSignApp, appModel.DataHelper, this._previewInitData, true);

            SignAppConfigurationDialogWpf dialog = new SignAppConfigurationDialogWpf();
            dialog.SetViewModel(viewModel);
            dialog.Owner = this;
            dialog.ShowDialog();

            // no matter what - this is the translation of the result of the
            // ShowDialog result.
            e.ConfigurationDialogResult = ConfigurationDialogResult.Cancel;
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }
    }
}
