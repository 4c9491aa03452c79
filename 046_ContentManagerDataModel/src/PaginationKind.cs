/*
 * Pagination direction: back or forward; Back is zero.
 */
namespace ContentManager.DataModel {
	public enum PaginationKind {
		Back,
		Forward
	}
}
