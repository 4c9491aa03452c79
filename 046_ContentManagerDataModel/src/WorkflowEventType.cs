/*
 * Workflow events: approval requested, approved, rejected, canceled.
 */
namespace ContentManager.DataModel {
	public enum WorkflowEventType {
		ApprovalRequested,
		Approved,
		Rejected,
		Canceled,
	}
}
