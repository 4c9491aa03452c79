/*
 * Popup list layout axis: vertical or horizontal.
 */
namespace ContentManager.DataModel {
	public enum PopupListDirection {
		Vertical,
		Horizontal,
	}
}
