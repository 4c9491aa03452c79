using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;

namespace ContentManager.UI.ViewModels.Workflow;

/// <summary>
/// View model for the Workflow Tasks panel
/// </summary>
public class WorkflowTasksViewModel : MvvmViewModelBase
{
	private const string IsAdminViewPropertyName = "IsAdminView";
    private const string IsApproverViewPropertyName = "IsApproverView";
    private const string IsSubmitterViewPropertyName = "IsSubmitterView";

	private readonly IDataProviderHelper _dataHelper;
	private readonly System.Drawing.Size _previewSize;

	private CommunityToolkit.Mvvm.Input.IRelayCommand? _approveRejectCommand;
	private CommunityToolkit.Mvvm.Input.IRelayCommand? _cancelCommand;
	private CommunityToolkit.Mvvm.Input.IRelayCommand? _closeCommand;
    private CommunityToolkit.Mvvm.Input.IRelayCommand? _navigateCommand;
    private readonly ObservableCollection<WorkflowTaskItemViewModel> _results = [];
	private ContentManager.DataModel.WorkflowTaskSearchCriteria _searchCriteria;
	private string _statusText = string.Empty;
	private int _searchVersion;

	public WorkflowTasksViewModel(IDataProviderHelper dataHelper, System.Drawing.Size previewSize)
	{
		_dataHelper = dataHelper;
		_previewSize = previewSize;

		// The role is fixed once, at construction: administrator wins over approver, and anyone
		// else gets the submitter view. The setter is bypassed here, so no search runs until Find
		// is called.
		if (dataHelper.IsAdministrator)
		{
			_searchCriteria = WorkflowTaskSearchCriteria.Admin;
			// IsAdministrator records the user's role and stays set even if SearchCriteria later
			// switches to another view; IsAdminView follows the current criteria instead.
			IsAdministrator = true;
		}
		else if (PermissionsManager.CanApprove(dataHelper.User, dataHelper))
		{
			_searchCriteria = WorkflowTaskSearchCriteria.Approver;
		}
		else
		{
			_searchCriteria = WorkflowTaskSearchCriteria.Submitter;
		}
	}

    /// <summary>
    /// Status text shown while searching for tasks.
    /// </summary>
    public string StatusText
    {
        get => _statusText;
        set => SetProperty(ref _statusText, value, nameof(StatusText));
    }

    /// <summary>
    /// Workflow search criteria, which determines which tasks to search for.
    /// </summary>
    public WorkflowTaskSearchCriteria SearchCriteria
	{
		get
		{
			return _searchCriteria;
		}
		set
		{
			// Only a real change re-runs the search. The three view flags are derived from
			// SearchCriteria, so they are raised together with it.
			if (value != _searchCriteria)
			{
				_searchCriteria = value;
				// Find starts the search on a worker thread and returns at once, so the change
				// notifications below fire before any results arrive.
				Find();
				OnPropertyChanged("SearchCriteria");
				OnPropertyChanged(IsSubmitterViewPropertyName);
				OnPropertyChanged(IsApproverViewPropertyName);
				OnPropertyChanged(IsAdminViewPropertyName);
			}
		}
	}
    public bool IsAdminView => (SearchCriteria == WorkflowTaskSearchCriteria.Admin);

    public bool IsApproverView => (SearchCriteria == WorkflowTaskSearchCriteria.Approver);

    public bool IsSubmitterView => (SearchCriteria == WorkflowTaskSearchCriteria.Submitter);

    public bool IsAdministrator
	{
		get;
		private set;
	}

	public ObservableCollection<WorkflowTaskItemViewModel> Results => _results;

    /// <summary>
    /// Command to approve or reject a workflow task.
    /// </summary>
    public IRelayCommand ApproveRejectCommand
	{
		get
		{
			if (_approveRejectCommand == null)
			{
				// The parameter is typed ILevel but only an IWorkflowItem opens the dialog; any
				// other value is ignored.
				_approveRejectCommand = new RelayCommand<ILevel>(ApproveReject);
			}

			return _approveRejectCommand;
		}
	}

	/// <summary>
	/// Command to cancel a workflow task.
	/// </summary>
	public IRelayCommand CancelCommand
	{
		get
		{
			if (_cancelCommand == null)
			{
				// CanCancelItem is evaluated only when the command asks for it; nothing here calls
				// NotifyCanExecuteChanged after a cancel.
				_cancelCommand = new RelayCommand<ILevel>(CancelItem, CanCancelItem);
			}

			return _cancelCommand;
		}
	}

	/// <summary>
	/// Command to navigate to a workflow task.
	/// </summary>
	public IRelayCommand NavigateCommand
	{
		get
		{
			if (_navigateCommand == null)
			{
				_navigateCommand = new RelayCommand<IWorkflowItem>(Navigate);
			}

			return _navigateCommand;
		}
	}

	/// <summary>
	/// Command to close the panel.
	/// </summary>
	public IRelayCommand CloseCommand
	{
		get
		{
			if (_closeCommand == null)
			{
                _closeCommand = new RelayCommand(OnClosing);
			}

			return _closeCommand;
		}
	}

	/// <summary>
	/// Execute a search for workflow tasks.
	/// </summary>
    public void Find()
	{
		// The list is cleared on the calling thread before the background search adds new rows, so
		// old rows never mix with new ones.
		_results.Clear();

		// The search runs off the UI thread. Rows are added back on the UI thread in
		// AddWorkflowTaskItem, since ObservableCollection must change on its owner's thread.
		int version = ++_searchVersion;
		Task.Factory.StartNew(() => FindAsync(version));
	}

	/// <summary>
	/// Handle a change to the workflow item.
	/// </summary>
	/// <param name="wfItem">Workflow item which has changed.</param>
	public void HandleWorkflowItemChanged(IWorkflowItem wfItem)
	{
		// Listeners are told about the change before the list is rebuilt.
		OnWorkflowItemChanged(wfItem);

		Find();
	}

	/// <summary>
	/// Approve or reject a workflow task.
	/// </summary>
	/// <param name="level">Workflow item PIMS entity.</param>
	private void ApproveReject(ILevel level)
	{
		if (level is IWorkflowItem workflowItem)
		{
			WorkflowViewModel workflowViewModel = new(_dataHelper, workflowItem, isApprovalView: true, _previewSize);
			OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(workflowViewModel));
		}
	}

	/// <summary>
	/// Cancel a workflow task.
	/// </summary>
	/// <param name="target">Workflow item 'target' (PIMS entity).</param>
	private void CancelItem(ILevel target)
	{
		if (target is IWorkflowItem item)
		{
			WorkflowViewModel viewModel = new(_dataHelper, item, isApprovalView: false, _previewSize);
			OnShowWorkflowEventDialog(new WorkflowViewModelEventArgs(viewModel));
		}
	}

	/// <summary>
	/// Determine whether the 'Cancel' command is available.
	/// </summary>
	/// <param name="target">Workflow item target</param>
	/// <returns>True (can cancel) or False (cannot cancel).</returns>
	private bool CanCancelItem(ILevel target)
	{
		var canCancel = false;

		if (target is IWorkflowItem item)
		{
			canCancel = WorkflowPermissionsManager.CanCancelApprovalRequest(item, _dataHelper);
		}

		return canCancel;
    }

    /// <summary>
    /// Navigate to workflow item.
    /// </summary>
    /// <param name="target">Workflow item 'target'.</param>
    private void Navigate(IWorkflowItem? target)
    {
		if (target is ILevel level)
		{
			OnNameLinkClicked(level);
        }
    }

	/// <summary>
	/// Execute a search for workflow items.
	/// </summary>
    private void FindAsync(int version)
    {
        try
        {
			// StatusText is set from the worker thread. If the search throws, the error is only
			// logged and this text stays shown.
			StatusText = "Searching for current tasks...";

            IEnumerable<IWorkflowItem> itemList = _dataHelper.FindWorkflowItemsForCriteria(SearchCriteria);
            foreach (IWorkflowItem wfItem in itemList)
            {
				AddWorkflowTaskItem(wfItem, version);
            }

			StatusText = string.Empty;
        }
        catch (Exception ex)
        {
			Logger.Error("Unexpected exception in FindAsync.", ex);
        }
	}

	/// <summary>
	/// Add a workflow item to the list.
	/// </summary>
	/// <param name="wfItem">Workflow item to add.</param>
	private void AddWorkflowTaskItem(IWorkflowItem wfItem, int version)
	{
		// Only the most recent event of the item is shown in the row. This expects at least one
		// event, because the fields of wfe are read without a null check.
		WorkflowEvent wfe = wfItem.WorkflowInfo.WorkflowEvents.LastOrDefault();
		WorkflowTaskItemViewModel wfeViewModel = new(wfItem,
			wfe.EventCode, wfe.UserName, wfe.UserDescription, wfe.WhenUtc, wfe.Comments);
		if (wfeViewModel != null)
		{
            // This runs the add directly when already on the UI thread and otherwise queues it
            // there.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
				if (version == _searchVersion)
				{
					_results.Add(wfeViewModel);
				}
			});
		}
	}

	public event EventHandler<WorkflowViewModelEventArgs>? ShowWorkflowEventDialog;

	private void OnShowWorkflowEventDialog(WorkflowViewModelEventArgs args)
	{
        ShowWorkflowEventDialog?.Invoke(this, args);
	}

	public event EventHandler? Closing;

	private void OnClosing()
	{
		Closing?.Invoke(this, EventArgs.Empty);
	}

	public event EventHandler<LevelEventArgs>? NameLinkClicked;

	private void OnNameLinkClicked(ILevel? level)
	{
        EventHandler<LevelEventArgs>? handler = NameLinkClicked;
		if (handler != null)
		{
			LevelEventArgs e = new(level);
			handler(this, e);
		}
	}

	public event EventHandler<WorkflowItemEventArgs>? WorkflowItemChanged;

	private void OnWorkflowItemChanged(IWorkflowItem wfItem)
	{
		WorkflowItemChanged?.Invoke(this, new WorkflowItemEventArgs(wfItem));
	}
}
