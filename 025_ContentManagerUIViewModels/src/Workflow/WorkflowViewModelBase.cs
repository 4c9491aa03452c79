using System;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Workflow;

/// <summary>
/// Base class for workflow view models.
/// </summary>
public abstract class WorkflowViewModelBase : MvvmViewModelBase
{
    private IRelayCommand? _previewCommand;

    public WorkflowViewModelBase(IDataProviderHelper dataHelper, IWorkflowItem? workflowItem, System.Drawing.Size previewSize)
	{
		// Both arguments are required even though they are typed nullable; null throws here and
		// not later on use.
		WorkflowItem = workflowItem ?? throw new ArgumentNullException(nameof(workflowItem));
		DataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
        PreviewSize = previewSize;
    }

    /// <summary>
    /// Gets the command to preview a content item.
    /// </summary>
    public IRelayCommand PreviewCommand
    {
        get
        {
            // CanPreviewItem is asked for only when the command queries it. WorkflowItem can't be
            // replaced from outside, so the answer is fixed for this instance.
            _previewCommand ??= new RelayCommand(OnPreviewRequested, CanPreviewItem);

            return _previewCommand;
        }
    }

    /// <summary>
    /// Gets the workflow item for this view.
    /// </summary>
    public IWorkflowItem WorkflowItem { get; private set; }

    /// <summary>
    /// Gets the data helper in use by this view.
    /// </summary>
    public IDataProviderHelper DataHelper { get; private set; }

    /// <summary>
    /// Size to use when previewing a resource.
    /// </summary>
    public System.Drawing.Size PreviewSize { get; }

    /// <summary>
    /// Determine whether preview is possible.
    /// </summary>
    /// <returns>True/False if can/cannot preview.</returns>
    protected bool CanPreviewItem()
    {
        // Only Content items can be previewed; other workflow items turn the command off.
        return WorkflowItem is Content;
    }

    /// <summary>
    /// Event raised when this view is closing.
    /// </summary>
    public event EventHandler<EventArgs>? Closing;

	/// <summary>
	/// On closing handler.
	/// </summary>
	protected void OnClosing()
	{
		// Approve, Reject and Cancel raise this even after a failure, so a handler has to check
		// ErrorMessage to tell a success from a failure.
		Closing?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Event raised when preview of content has been requested.
	/// </summary>
	public event EventHandler<EventArgs>? PreviewRequested;

	/// <summary>
	/// On 'Preview Requested' handler.
	/// </summary>
	protected void OnPreviewRequested()
	{
		PreviewRequested?.Invoke(this, EventArgs.Empty);
	}
}
