/*
 * Adds workflow actions to an app-configuration list. Six lazily created relay commands each pair
 * an action with a permission check on the current SelectedItem. Approve/reject and cancel hand a
 * new WorkflowViewModel to listeners through ShowWorkflowEventDialog. History hands a
 * WorkflowHistoryViewModel through ShowWorkflowHistoryDialog. Revert and self-approve call the
 * data helper directly and then report the configuration change. The execute methods dereference
 * SelectedItem without a null test, so they depend on the matching Can method having passed first.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Workflow;
using ContentManager.Services;

namespace ContentManager.UI.Apps
{
    public partial class AppWorkflowListViewModel : AppConfigurationsListViewModelBase
    {
        #region Fields

        /// <summary>
        /// Each command field stays null until its property is first read, and from then on holds
        /// the one RelayCommand that property returns.
        /// </summary>
        private ICommand _approveRejectCommand;
        private ICommand _cancelCommand;
        private ICommand _requestApprovalCommand;
        private ICommand _revertCommand;
        private ICommand _selfApproveCommand;
        private ICommand _historyCommand;

        #endregion

        #region Constructors
        public AppWorkflowListViewModel(IDataProviderHelper dataHelper, Channel channel, System.Drawing.Size previewSize)
            : base(dataHelper, channel, previewSize) { }
        #endregion

        #region Commands
        public ICommand ApproveRejectCommand
        {
            get
            {
                if (_approveRejectCommand == null)
                {
                    // The WPF RelayCommand variant re-evaluates CanApproveReject whenever WPF's
                    // CommandManager raises RequerySuggested, so its enabled state needs no manual
                    // notification.
                    _approveRejectCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ApproveReject, CanApproveReject);
                }
                return _approveRejectCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(Cancel, CanCancel);
                }
                return _cancelCommand;
            }
        }

        public ICommand RequestApprovalCommand
        {
            get
            {
                if (_requestApprovalCommand == null)
                {
                    _requestApprovalCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(RequestApproval, CanRequestApproval);
                }
                return _requestApprovalCommand;
            }
        }

        public ICommand RevertCommand
        {
            get
            {
                if (_revertCommand == null)
                {
                    _revertCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(Revert, CanRevert);
                }
                return _revertCommand;
            }
        }

        public ICommand SelfApproveCommand
        {
            get
            {
                if (_selfApproveCommand == null)
                {
                    _selfApproveCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(SelfApprove, CanSelfApprove);
                }
                return _selfApproveCommand;
            }
        }

        public ICommand HistoryCommand
        {
            get
            {
                if (_historyCommand == null)
                {
                    _historyCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ShowHistory, CanShowHistory);
                }
                return _historyCommand;
            }
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Runs only after CanApproveReject passed, which guarantees SelectedItem is not null. The
        /// WorkflowItem test guards the constructor call. Passing true is the only difference from
        /// Cancel, which builds the same view model with false and raises the same event.
        /// </summary>
        private void ApproveReject()
        {
            if (this.SelectedItem.WorkflowItem != null)
            {
                var viewModel = new WorkflowViewModel(this.DataHelper, this.SelectedItem.WorkflowItem, true, this.PreviewSize);

                OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(viewModel));
            }
        }

        /// <summary>
        /// Short-circuits on a null selection. A selected row whose WorkflowItem is null still
        /// reaches WorkflowPermissionsManager, which makes the decision.
        /// </summary>
        private bool CanApproveReject()
        {
            return this.SelectedItem != null && WorkflowPermissionsManager.CanApproveOrRejectItem(this.SelectedItem.WorkflowItem, this.DataHelper);
        }

        private void Cancel()
        {
            if (this.SelectedItem.WorkflowItem != null)
            {
                var viewModel = new WorkflowViewModel(this.DataHelper, this.SelectedItem.WorkflowItem, false, this.PreviewSize);

                OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(viewModel));
            }
        }

        private bool CanCancel()
        {
            return this.SelectedItem != null && WorkflowPermissionsManager.CanCancelApprovalRequest(this.SelectedItem.WorkflowItem, this.DataHelper);
        }

        private bool CanRequestApproval()
        {
            return this.SelectedItem != null && WorkflowPermissionsManager.CanRequestApproval(this.SelectedItem.WorkflowItem, this.DataHelper);
        }

        /// <summary>
        /// Reverts through the data helper first, and only then calls HandleAppConfigurationChanged
        /// for the selected app with true. The change notification therefore follows the stored
        /// change rather than preceding it.
        /// </summary>
        private void Revert()
        {
            if (this.SelectedItem.WorkflowItem != null)
            {
                DataHelper.RevertToApproved(this.SelectedItem.WorkflowItem);
                this.HandleAppConfigurationChanged(this.SelectedItem.ScheduledAppUniqueId, true);
            }
        }

        private bool CanRevert()
        {
            return this.SelectedItem != null && WorkflowPermissionsManager.CanRevertToApproved(this.SelectedItem.WorkflowItem, this.DataHelper);
        }

        /// <summary>
        /// Same sequence as Revert: AutoApproveItem changes the workflow item, then the selected
        /// app's ScheduledAppUniqueId is reported as changed.
        /// </summary>
        private void SelfApprove()
        {
            if (this.SelectedItem.WorkflowItem != null)
            {
                DataHelper.AutoApproveItem(this.SelectedItem.WorkflowItem);
                this.HandleAppConfigurationChanged(this.SelectedItem.ScheduledAppUniqueId, true);
            }
        }

        private bool CanSelfApprove()
        {
            return this.SelectedItem != null && WorkflowPermissionsManager.CanSelfApprove(this.SelectedItem.WorkflowItem, this.DataHelper);
        }

        /// <summary>
        /// Opens history by the workflow item's UniqueId rather than by the item object, unlike the
        /// approve/reject dialogs.
        /// </summary>
        private void ShowHistory()
        {
            if (this.SelectedItem.WorkflowItem != null)
            {
                var viewModel = new WorkflowHistoryViewModel(this.DataHelper, this.SelectedItem.WorkflowItem.UniqueId);

                OnShowWorkflowHistoryDialog(new WorkflowHistoryViewModelEventArgs(viewModel));
            }
        }

        private bool CanShowHistory()
        {
            return this.SelectedItem != null && WorkflowPermissionsManager.CanViewWorkflowHistory(this.SelectedItem.WorkflowItem, this.DataHelper);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Viewing needs both a selection and a workflow item, so rows whose WorkflowItem is null
        /// are excluded.
        /// </summary>
        protected override bool CanViewConfiguration()
        {
            return this.SelectedItem != null && this.SelectedItem.WorkflowItem != null;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The view model never shows a dialog itself. It raises this event with a prepared
        /// WorkflowViewModel, leaves presentation to subscribers, and does nothing if none are
        /// attached.
        /// </summary>
        public event EventHandler<WorkflowViewModelEventArgs> ShowWorkflowEventDialog;

        private void OnShowWorkflowEventDialog(WorkflowViewModelEventArgs args)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // test and the call cannot cause a NullReferenceException.
            EventHandler<WorkflowViewModelEventArgs> handler = this.ShowWorkflowEventDialog;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public event EventHandler<WorkflowHistoryViewModelEventArgs> ShowWorkflowHistoryDialog;

        private void OnShowWorkflowHistoryDialog(WorkflowHistoryViewModelEventArgs args)
        {
            // Same local-copy pattern as OnShowWorkflowEventDialog.
            EventHandler<WorkflowHistoryViewModelEventArgs> handler = this.ShowWorkflowHistoryDialog;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
    }
}
