/*
 * Hosts an app workflow list view model in a WPF window and opens modal dialogs owned by this
 * window for approve/reject, workflow requests, workflow history and configuration viewing. The
 * constructor checks its arguments, builds preview initialization data tied to this window,
 * subscribes to five view model events including Closing, sets the data context and then calls
 * Find. Accepted approve/reject or request dialogs tell the view model to reload the affected app.
 * The configuration editor always opens read-only and always reports Cancel. The Closing handler
 * removes all five subscriptions before closing.
 */
using ContentManager.DataModel.Apps;
using ContentManager.UI.Forms;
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
    public partial class AppWorkflowListDialog : Window
    {
        private readonly PreviewInitializationData _previewInitData;

        private AppWorkflowListDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null view model raises ArgumentException, while null factories raise
        /// ArgumentNullException.
        /// </summary>
        public AppWorkflowListDialog(AppWorkflowListViewModel viewModel, ITextFormatDialogFactory textFormatDialogFactory, IListBehaviorControlFactory listBehaviorControlFactory)
            : this()
        {
            TextFormatDialogFactory = textFormatDialogFactory ?? throw new ArgumentNullException(nameof(textFormatDialogFactory));
            ListBehaviorControlFactory = listBehaviorControlFactory ?? throw new ArgumentNullException(nameof(listBehaviorControlFactory));

            if (viewModel == null)
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

            // Built once per window; the approve/reject, request and configuration dialogs all use
            // its playlist service.
            _previewInitData = PreviewUtil.CreatePreviewInitDataWpf(this, false);
            viewModel.ShowWorkflowEventDialog += viewModel_ShowApproveRejectDialog;
            viewModel.ShowWorkflowRequestEventDialog += viewModel_ShowRequestDialog;
            viewModel.ShowWorkflowHistoryDialog += viewModel_ShowWorkflowHistoryDialog;
            viewModel.ShowAppConfigurationDialog += viewModel_ShowAppConfigurationDialog;            
            viewModel.Closing += viewModel_Closing;

            DataContext = viewModel;

            // Runs after all subscriptions and the DataContext are in place, so events raised
            // during the search reach their handlers.
            viewModel.Find();
        }

        private ITextFormatDialogFactory TextFormatDialogFactory { get; }

        private IListBehaviorControlFactory ListBehaviorControlFactory { get; }

        private void viewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (AppWorkflowListViewModel)sender;
            // Removes the same five handlers the constructor added, so the view model no longer
            // references this window.
            viewModel.Closing -= viewModel_Closing;
            viewModel.ShowWorkflowEventDialog -= viewModel_ShowApproveRejectDialog;
            viewModel.ShowWorkflowRequestEventDialog -= viewModel_ShowRequestDialog;
            viewModel.ShowWorkflowHistoryDialog -= viewModel_ShowWorkflowHistoryDialog;
            viewModel.ShowAppConfigurationDialog -= viewModel_ShowAppConfigurationDialog;     
            Close();
        }

        private void viewModel_ShowApproveRejectDialog(object sender, WorkflowViewModelEventArgs e)
        {
            var viewModel = (AppWorkflowListViewModel)sender;
            var dlg = new WorkflowEventDialog(e.ViewModel, _previewInitData.PlaylistService) { Owner = this };
            bool? result = dlg.ShowDialog();
            // Only an explicit true result triggers a reload; false or null leaves the list
            // unchanged.
            if (result.HasValue && result.Value)
            {
                // The workflow item is cast, so anything other than a ChannelSignAppConfiguration
                // throws here.
                var request = (ChannelSignAppConfiguration)e.ViewModel.WorkflowItem;
                //Important: Load will wipe out the change status workflow, so have to pass in the above
                viewModel.HandleAppConfigurationChanged(request.ScheduledSignAppId, true);
            }
        }

        private void viewModel_ShowRequestDialog(object sender, WorkflowRequestViewModelEventArgs e)
        {
            var viewModel = (AppWorkflowListViewModel)sender;
            var dlg = new WorkflowRequestDialog(e.ViewModel, _previewInitData.PlaylistService) { Owner = this };
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // Same cast and reload as the approve/reject handler, applied after an accepted
                // request dialog.
                var request = (ChannelSignAppConfiguration)e.ViewModel.WorkflowItem;
                //Important: Load will wipe out the change status workflow, so have to pass in the above
                viewModel.HandleAppConfigurationChanged(request.ScheduledSignAppId, true);
            }
        }

        private void viewModel_ShowWorkflowHistoryDialog(object sender, WorkflowHistoryViewModelEventArgs e)
        {
            // The history dialog's result is ignored; nothing is reloaded afterwards.
            var dlg = new WorkflowEventHistoryDialog(e.ViewModel) { Owner = this };
            dlg.ShowDialog();
        }

        private void viewModel_ShowAppConfigurationDialog(object sender, ShowAppConfigurationDialogEventArgs e)
        {
            var listViewModel = (AppWorkflowListViewModel)sender;

            // The true argument is passed in the read-only position, so this editor is opened for
            // viewing with the list's data helper, content creator and user settings.
            var viewModel = new AppConfigurationManagerViewModel(e.OwnerChannel, e.SchedSignApp, listViewModel.DataHelper, _previewInitData, true)
            { ContentCreator = listViewModel.ContentCreator, UserSettings = listViewModel.UserSettings };
            var dlg = new SignAppConfigurationDialogWpf();
            dlg.SetViewModel(viewModel, TextFormatDialogFactory, ListBehaviorControlFactory);

            dlg.Owner = this;
            dlg.ShowDialog();
            // Always Cancel, whatever the dialog returned, so the list never treats this view as a
            // change.
            e.ConfigurationDialogResult = ConfigurationDialogResult.Cancel;      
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
