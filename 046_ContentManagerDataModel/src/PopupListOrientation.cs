/*
 * Popup list placement: above, below, left or right.
 */
namespace ContentManager.DataModel {
	public enum PopupListOrientation {
		Above,
		Below,
		Left,
		Right
	}
}
