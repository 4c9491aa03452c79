using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.Services;
using static Logging;

namespace ContentManager.UI.ViewModels.Workflow;

/// <summary>
/// View model for the Approve, Reject, or Cancel Content panel.
/// </summary>
public class WorkflowViewModel : WorkflowViewModelBase
{
	private readonly List<WorkflowEventViewModel>? _events;

	private IRelayCommand? _approveCommand;
	private IRelayCommand? _rejectCommand;
	private IRelayCommand? _cancelCommand;

	public WorkflowViewModel(IDataProviderHelper dataHelper, IWorkflowItem? workflowItem, bool isApprovalView,
        System.Drawing.Size previewSize = default)
		: base(dataHelper, workflowItem, previewSize)
	{
		IsApprovalView = isApprovalView;
		ViewCaptionResourceKey = isApprovalView ? "workflowevent-ApproveReject" : "workflowevent-Cancel";

		// _events stays null when the item has no WorkflowInfo, and WorkflowEvents then returns
		// null rather than an empty list.
		_events = (workflowItem.WorkflowInfo != null)
			? workflowItem.WorkflowInfo.WorkflowEvents.Select(x => new WorkflowEventViewModel(x.EventCode, x.UserName, x.UserDescription, x.WhenUtc, x.Comments)).ToList()
			: null;
	}

	/// <summary>
	/// Comments that are entered by the user for the workflow request.
	/// </summary>
	public string? Comments { get; set; }

	/// <summary>
	/// Name of the content item that has been or is being submitted.
	/// </summary>
	public string ItemName => WorkflowItem.Name;

	/// <summary>
	/// Gets the caption text resource key for 'Approve/Reject' or 'Cancel'.
	/// </summary>
	public string? ViewCaptionResourceKey { get; private set; }

	/// <summary>
	/// Gets a value indicating whether approval is occurring or request is being canceled.
	/// </summary>
	public bool IsApprovalView { get; private set; }

	/// <summary>
	/// Gets the error message encountered while processing the workflow request.
	/// </summary>
	public string? ErrorMessage { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this is a cancel request view.
	/// </summary>
	public bool IsCancelView => !IsApprovalView;

	/// <summary>
	/// Gets a value indicating whether this view can preview an item.
	/// </summary>
	public bool CanPreview => IsApprovalView && CanPreviewItem();

	/// <summary>
	/// Gets the list of workflow events.
	/// </summary>
	public IEnumerable<WorkflowEventViewModel>? WorkflowEvents => _events;

    /// <summary>
    /// Gets the 'approve' command.
    /// </summary>
    public IRelayCommand ApproveCommand
    {
        get
        {
            // The command is created once on first access, so bindings always get the same
            // instance.
            _approveCommand ??= new RelayCommand(Approve);

            return _approveCommand;
        }
    }

    /// <summary>
    /// Gets the 'reject' command.
    /// </summary>
    public IRelayCommand RejectCommand
    {
        get
        {
            _rejectCommand ??= new RelayCommand(Reject);

            return _rejectCommand;
        }
    }

    /// <summary>
    /// Gets the command to cancel the approval request.
    /// </summary>
    public IRelayCommand CancelCommand
    {
        get
        {
            _cancelCommand ??= new RelayCommand(Cancel);

            return _cancelCommand;
        }
    }

    /// <summary>
    /// Approve the request.
    /// </summary>
    private void Approve()
	{
		// A failure is logged and its text kept in ErrorMessage, and the dialog closes either way.
		// ErrorMessage raises no change notification, so the owner must read it after Closing.
		try
		{
			DataHelper.ApproveItem(WorkflowItem, Comments);
		}
		catch (Exception ex)
		{
			Logger.Error("Unexpected error when approving workflow.", ex);
			ErrorMessage = ex.Message;
		}

		OnClosing();
	}

	/// <summary>
	/// Reject the workflow request.
	/// </summary>
	private void Reject()
	{
		try
		{
			DataHelper.RejectItem(WorkflowItem, Comments);
		}
		catch (Exception ex)
		{
			Logger.Error("Unexpected error when rejecting workflow.", ex);
			ErrorMessage = ex.Message;
		}

		OnClosing();
	}

	/// <summary>
	/// Cancel the workflow approval request.
	/// </summary>
	private void Cancel()
	{
		try
		{
			DataHelper.CancelApprovalRequest(WorkflowItem, Comments);
		}
		catch (Exception ex)
		{
			Logger.Error("Unexpected error when canceling workflow.", ex);
			ErrorMessage = ex.Message;
		}

		OnClosing();
	}
}
