/*
 * Approval status, workflow info and parent are settable. IsApproved and HasWorkingCopy can only
 * be read, while RelatedItemId and IsOriginalItem can be set.
 */
using System;

namespace ContentManager.DataModel {
	/// <summary>
	/// Identifies workflow-enabled content.
	/// </summary>
	public interface IWorkflowItem {
		ApprovalStatus WorkflowStatus { get; set; }
		Guid UniqueId { get; }
		string Name { get; }
		ILevel Parent { get; set; }
		Workflow WorkflowInfo { get; set; }
		bool IsApproved { get; }
		Guid RelatedItemId { get; set; }
		bool IsOriginalItem { get; set; }
		bool HasWorkingCopy { get; }
	}
}
