/*
 * Lists workflow tasks through the data helper and opens approval or cancellation dialogs for
 * them. The constructor picks a search scope from the current user's role. Setting SearchCriteria
 * or calling Find starts a fresh search on a background task. Each found item becomes a row built
 * from its last workflow event and is added to Results on the UI thread; a version counter drops
 * rows from searches that a later Find has replaced. The commands raise ShowWorkflowEventDialog,
 * NameLinkClicked or Closing for the view to handle, and HandleWorkflowItemChanged forwards a
 * change and then refreshes the list.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using static Logging;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ContentManager.UI.Workflow
{
    public class WorkflowTasksViewModel : ViewModelBase
    {
        private const string StatusTextPropertyName = "StatusText";
        private const string SearchCriteriaPropertyName = "SearchCriteria";
        private const string IsAdminViewPropertyName = "IsAdminView";
        private const string IsApproverViewPropertyName = "IsApproverView";
        private const string IsSubmitterViewPropertyName = "IsSubmitterView";
        private readonly IDataProviderHelper _dataHelper;
        // Holds the size to be used to create preview images.
        private readonly Size _previewSize;

        /// <summary>
        /// Decides which tasks the search returns; the three Is*View properties are computed from
        /// it.
        /// </summary>
        private WorkflowTaskSearchCriteria _searchCriteria;

        private string _statusText = string.Empty;
        /// <summary>
        /// Incremented by each Find. A search adds rows only while its version is still the latest.
        /// </summary>
        private int _searchVersion;

        private readonly ObservableCollection<WorkflowTaskItemViewModel> _results =
            new ObservableCollection<WorkflowTaskItemViewModel>();

        private ICommand _approveRejectCommand;
        private ICommand _cancelCommand;
        private ICommand _closeCommand;
        private ICommand _navigateCommand;

        public WorkflowTasksViewModel(IDataProviderHelper dataHelper, Size previewSize)
        {
            this._dataHelper = dataHelper;
            this._previewSize = previewSize;
            // Administrators get Admin, users allowed to approve get ByApprover, and everyone else
            // gets ByUser; only the first case sets IsAdministrator.
            if (dataHelper.IsAdministrator)
            {
                this._searchCriteria = WorkflowTaskSearchCriteria.Admin;
                this.IsAdministrator = true;
            }
            else if (PermissionsManager.CanApprove(dataHelper.User, dataHelper))
            {
                this._searchCriteria = WorkflowTaskSearchCriteria.ByApprover;
            }
            else
            {
                this._searchCriteria = WorkflowTaskSearchCriteria.ByUser;
            }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }

            set
            {
                if (value != _statusText)
                {
                    _statusText = value;
                    this.RaisePropertyChanged(StatusTextPropertyName);
                }
            }
        }

        public WorkflowTaskSearchCriteria SearchCriteria
        {
            get { return this._searchCriteria; }
            set
            {
                if (value != this._searchCriteria)
                {
                    this._searchCriteria = value;
                    // Find clears Results and starts the new search. The Is*View flags are raised
                    // as well because they derive from SearchCriteria.
                    this.Find();
                    this.RaisePropertyChanged(SearchCriteriaPropertyName);
                    this.RaisePropertyChanged(IsSubmitterViewPropertyName);
                    this.RaisePropertyChanged(IsApproverViewPropertyName);
                    this.RaisePropertyChanged(IsAdminViewPropertyName);
                }
            }
        }

        public bool IsSubmitterView
        {
            get { return this.SearchCriteria == WorkflowTaskSearchCriteria.ByUser; }
        }

        public bool IsApproverView
        {
            get { return this.SearchCriteria == WorkflowTaskSearchCriteria.ByApprover; }
        }

        public bool IsAdminView
        {
            get { return this.SearchCriteria == WorkflowTaskSearchCriteria.Admin; }
        }

        /// <summary>
        /// Fixed by the constructor and not affected by later SearchCriteria changes.
        /// </summary>
        public bool IsAdministrator { get; private set; }

        public ObservableCollection<WorkflowTaskItemViewModel> Results
        {
            get { return this._results; }
        }

        public ICommand ApproveRejectCommand
        {
            get
            {
                if (_approveRejectCommand == null)
                {
                    // There is no CanExecute predicate, so any parameter is accepted;
                    // ApproveReject ignores levels that are not workflow items.
                    _approveRejectCommand = new RelayCommand<ILevel>(this.ApproveReject);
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
                    // CanCancelItem asks WorkflowPermissionsManager about each parameter.
                    _cancelCommand = new RelayCommand<ILevel>(this.CancelItem, this.CanCancelItem);
                }
                return _cancelCommand;
            }
        }

        public ICommand NavigateCommand
        {
            get
            {
                if (_navigateCommand == null)
                {
                    _navigateCommand = new RelayCommand<IWorkflowItem>(this.Navigate);
                }
                return _navigateCommand;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(this.OnClosing);
                }
                return _closeCommand;
            }
        }

        public event EventHandler<WorkflowViewModelEventArgs> ShowWorkflowEventDialog;
        private void OnShowWorkflowEventDialog(WorkflowViewModelEventArgs args)
        {
            // Copying the handler to a local stops a concurrent unsubscribe between the check and
            // the call from nulling it.
            var handler = this.ShowWorkflowEventDialog;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Clears the results and searches in the background without awaiting. When two calls
        /// overlap, the rows of the earlier search are dropped.
        /// </summary>
        public void Find()
        {
            // Clear runs on the calling thread, while rows are added through the UI dispatcher.
            _results.Clear();
            // Example: a first Find takes version 1. If a second Find takes 2 before the first
            // search finishes, the first search's remaining rows see _searchVersion 2 and are
            // skipped.
            int version = ++_searchVersion;
            // The task is not awaited; FindAsync catches and logs its own errors.
            Task.Factory.StartNew(() => this.FindAsync(version));
        }

        public event EventHandler Closing;
        private void OnClosing()
        {
            var handler = this.Closing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<LevelEventArgs> NameLinkClicked;
        private void OnNameLinkClicked(ILevel level)
        {
            var handler = this.NameLinkClicked;
            if (handler != null)
            {
                var args = new LevelEventArgs(level);
                handler(this, args);
            }
        }

        public event EventHandler<WorkflowItemEventArgs> WorkflowItemChanged;
        private void OnWorkflowItemChanged(IWorkflowItem wfItem)
        {
            var handler = this.WorkflowItemChanged;
            if (handler != null)
            {
                handler(this, new WorkflowItemEventArgs(wfItem));
            }
        }

        public void HandleWorkflowItemChanged(IWorkflowItem wfItem)
        {
            this.OnWorkflowItemChanged(wfItem);
            // Subscribers hear of the change first, then the list is rebuilt by a new search.
            this.Find();
        }

        private void ApproveReject(ILevel level)
        {
            IWorkflowItem wfItem = level as IWorkflowItem;

            if (wfItem != null)
            {
                // The third argument is true here and false in CancelItem, which is the only
                // difference in how the two commands build the dialog's view model.
                WorkflowViewModel vm = new WorkflowViewModel(_dataHelper, wfItem, true, this._previewSize);
                this.OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(vm));
            }
        }

        private void CancelItem(ILevel level)
        {
            IWorkflowItem wfItem = level as IWorkflowItem;
            if (wfItem != null)
            {
                WorkflowViewModel vm = new WorkflowViewModel(_dataHelper, wfItem, false, this._previewSize);
                this.OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(vm));
            }
        }

        private bool CanCancelItem(ILevel level)
        {
            bool canCancel = false;
            IWorkflowItem wfItem = level as IWorkflowItem;
            if (wfItem != null)
            {
                canCancel = WorkflowPermissionsManager.CanCancelApprovalRequest(wfItem, this._dataHelper);
            }

            return canCancel;
        }

        private void Navigate(IWorkflowItem target)
        {
            // Only targets that are also ILevel raise NameLinkClicked; all others are ignored.
            if (target is ILevel)
            {
                this.OnNameLinkClicked((ILevel)target);
            }
        }

        private void FindAsync(int version)
        {
            try
            {
                // Every search sets and clears this text, even one that a later Find has
                // superseded.
                StatusText = "Searching for current tasks...";

                // Reads SearchCriteria when the worker runs, which can differ from its value at
                // the time Find was called.
                var levels = _dataHelper.FindWorkflowItemsForCriteria(this.SearchCriteria);
                foreach (IWorkflowItem item in levels)
                {
                    this.AddWorkflowTaskItem(item, version);
                }
                StatusText = string.Empty;
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, and nothing awaits this task.
                Logger.Error("Unexpected exception in FindAsync.", e);
            }
        }

        private void AddWorkflowTaskItem(IWorkflowItem wfItem, int version)
        {
            // The row shows the last event in WorkflowEvents: its code, user name and description,
            // UTC time and comments.
            var evt = wfItem.WorkflowInfo.WorkflowEvents.LastOrDefault();
            var workflowEventViewModel = new WorkflowTaskItemViewModel(
                wfItem, evt.EventCode, evt.UserName, evt.UserDescription, evt.WhenUtc, evt.Comments);
            if (workflowEventViewModel != null)
            {
                // Results is bound to the view, so each item is added on the UI thread, one at a
                // time as items are found; rows of a superseded search are dropped.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (version == _searchVersion)
                    {
                        _results.Add(workflowEventViewModel);
                    }
                });
            }
        }
    }
}
