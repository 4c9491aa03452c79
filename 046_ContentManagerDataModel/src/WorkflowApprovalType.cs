/*
 * Approval by any approver, or by all approvers in sequence.
 */
namespace ContentManager.DataModel {
	public enum WorkflowApprovalType {
		Any,
		AllSerial,
	}
}
