/*
 * Exposes workflow actions for the selected app configuration as relay commands. Each command's
 * can-execute check needs a non-null SelectedItem plus a WorkflowPermissionsManager rule.
 * Approve/reject, cancel and history only build a workflow view model and raise an event, and the
 * view shows the dialog. Revert and self-approve change data through DataHelper and then refresh
 * the configuration through HandleAppConfigurationChanged. In this class, command availability is
 * re-queried only in OnSelectedItemChanged.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI.ViewModels.Apps
{
    public partial class AppWorkflowListViewModel : AppConfigurationsListViewModelBase
    {
        #region Field Data
        /// <summary>
        /// Backing fields for the command properties. Each stays null until its getter first runs,
        /// then holds the same instance for the life of the view model.
        /// </summary>
        private IRelayCommand _approveRejectCommand;
        private IRelayCommand _cancelCommand;
        private IRelayCommand _requestApprovalCommand;
        private IRelayCommand _revertCommand;
        private IRelayCommand _selfApproveCommand;
        private IRelayCommand _historyCommand;
        #endregion


        #region Constructors
        public AppWorkflowListViewModel(IDataProviderHelper dataHelper, Channel channel, System.Drawing.Size previewSize)
            : base(dataHelper, channel, previewSize)
        { }
        #endregion


        #region Public Properties
        public IRelayCommand ApproveRejectCommand
        {
            get
            {
                // Created on first access and reused after that. This matters because
                // NotifyCanExecuteChanged must reach the same instance the view is bound to.
                if (_approveRejectCommand == null)
                {
                    _approveRejectCommand = new RelayCommand(ApproveReject, CanApproveReject);
                }

                return _approveRejectCommand;
            }
        }

        public IRelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(Cancel, CanCancel);
                }

                return _cancelCommand;
            }
        }

        public IRelayCommand RequestApprovalCommand
        {
            get
            {
                if (_requestApprovalCommand == null)
                {
                    _requestApprovalCommand = new RelayCommand(RequestApproval, CanRequestApproval);
                }

                return _requestApprovalCommand;
            }
        }

        public IRelayCommand RevertCommand
        {
            get
            {
                if (_revertCommand == null)
                {
                    _revertCommand = new RelayCommand(Revert, CanRevert);
                }

                return _revertCommand;
            }
        }

        public IRelayCommand SelfApproveCommand
        {
            get
            {
                if (_selfApproveCommand == null)
                {
                    _selfApproveCommand = new RelayCommand(SelfApprove, CanSelfApprove);
                }

                return _selfApproveCommand;
            }
        }

        public IRelayCommand HistoryCommand
        {
            get
            {
                if (_historyCommand == null)
                {
                    _historyCommand = new RelayCommand(ShowHistory, CanShowHistory);
                }

                return _historyCommand;
            }
        }
        #endregion


        #region Event Handling
        /// <summary>
        /// Raised when an approve/reject or cancel dialog should be shown. The args carry a ready
        /// WorkflowViewModel, and the subscriber displays it.
        /// </summary>
        public event EventHandler<WorkflowViewModelEventArgs> ShowWorkflowEventDialog;

        private void OnShowWorkflowEventDialog(WorkflowViewModelEventArgs args)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list, even if the last subscriber detaches between them.
            var handler = ShowWorkflowEventDialog;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raised for the history dialog, with a WorkflowHistoryViewModel built from the workflow
        /// item's unique id.
        /// </summary>
        public event EventHandler<WorkflowHistoryViewModelEventArgs> ShowWorkflowHistoryDialog;

        private void OnShowWorkflowHistoryDialog(WorkflowHistoryViewModelEventArgs args)
        {
            var handler = ShowWorkflowHistoryDialog;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        #endregion


        #region Helper Methods
        private void ApproveReject()
        {
            // Does nothing when the selected configuration has no workflow item.
            if (SelectedItem.WorkflowItem != null)
            {
                // isApprovalView true opens the dialog for an approve/reject decision;
                // Cancel passes false for the same dialog.
                var viewModel = new WorkflowViewModel(DataHelper, SelectedItem.WorkflowItem, isApprovalView: true, previewSize: PreviewSize);
                OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(viewModel));
            }
        }

        private bool CanApproveReject()
        {
            return SelectedItem != null &&
                   WorkflowPermissionsManager.CanApproveOrRejectItem(SelectedItem.WorkflowItem, DataHelper);
        }

        private void Cancel()
        {
            if (SelectedItem.WorkflowItem != null)
            {
                var viewModel = new WorkflowViewModel(DataHelper, SelectedItem.WorkflowItem, isApprovalView: false, previewSize: PreviewSize);
                OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(viewModel));
            }
        }

        private bool CanCancel()
        {
            return SelectedItem != null &&
                   WorkflowPermissionsManager.CanCancelApprovalRequest(SelectedItem.WorkflowItem, DataHelper);
        }

        private bool CanRequestApproval()
        {
            return SelectedItem != null &&
                   WorkflowPermissionsManager.CanRequestApproval(SelectedItem.WorkflowItem, DataHelper);
        }

        private void Revert()
        {
            if (SelectedItem.WorkflowItem != null)
            {
                // Reverts the item to its approved state, then refreshes the configuration with
                // notify true so listeners see the change. The refresh is keyed by the scheduled
                // app id, not by the workflow item.
                DataHelper.RevertToApproved(SelectedItem.WorkflowItem);

                HandleAppConfigurationChanged(SelectedItem.ScheduledAppUniqueId, notify: true);
            }
        }

        private bool CanRevert()
        {
            return SelectedItem != null &&
                   WorkflowPermissionsManager.CanRevertToApproved(SelectedItem.WorkflowItem, DataHelper);
        }

        private void SelfApprove()
        {
            if (SelectedItem.WorkflowItem != null)
            {
                // Approves the item directly without a dialog, then refreshes the configuration
                // the same way Revert does.
                DataHelper.AutoApproveItem(SelectedItem.WorkflowItem);

                HandleAppConfigurationChanged(SelectedItem.ScheduledAppUniqueId, notify: true);
            }
        }

        private bool CanSelfApprove()
        {
            return SelectedItem != null &&
                   WorkflowPermissionsManager.CanSelfApprove(SelectedItem.WorkflowItem, DataHelper);
        }

        private void ShowHistory()
        {
            if (SelectedItem.WorkflowItem != null)
            {
                // The history view model receives only the item's unique id, not the item itself.
                var viewModel = new WorkflowHistoryViewModel(DataHelper, SelectedItem.WorkflowItem.UniqueId);
                OnShowWorkflowHistoryDialog(new WorkflowHistoryViewModelEventArgs(viewModel));
            }
        }

        private bool CanShowHistory()
        {
            return SelectedItem != null &&
                   WorkflowPermissionsManager.CanViewWorkflowHistory(SelectedItem.WorkflowItem, DataHelper);
        }

        /// <summary>
        /// Unlike the other commands, viewing needs only a workflow item on the selection and makes
        /// no permission check.
        /// </summary>
        protected override bool CanViewConfiguration()
        {
            return SelectedItem != null &&
                   SelectedItem.WorkflowItem != null;
        }

        protected override void OnSelectedItemChanged()
        {
            // Every command's CanExecute depends on SelectedItem, so all of them are re-queried
            // here, including ViewCommand from the base class. The base handling runs after that.
            ApproveRejectCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
            HistoryCommand.NotifyCanExecuteChanged();
            RequestApprovalCommand.NotifyCanExecuteChanged();
            RevertCommand.NotifyCanExecuteChanged();
            SelfApproveCommand.NotifyCanExecuteChanged();
            ViewCommand.NotifyCanExecuteChanged();

            base.OnSelectedItemChanged();
        }
        #endregion
    }
}
