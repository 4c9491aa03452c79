/*
 * Approval states; Revised is written to XML as the name Modified.
 */
namespace ContentManager.DataModel {
	public enum ApprovalStatus {
		New,
		ApprovalPending,
		Approved,
		[System.Xml.Serialization.XmlEnum("Modified")]
		Revised,
		Rejected,
		NotDeployed
	}
}
