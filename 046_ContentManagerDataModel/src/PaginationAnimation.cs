/*
 * Page change animation: none or scrolling; None is zero.
 */
namespace ContentManager.DataModel {
	public enum PaginationAnimation {
		None,
		Scroll
	}
}
