/*
 * Play items sequentially or in random order; Sequential is zero.
 */
namespace ContentManager.DataModel {
	public enum PlayOrder {
		Sequential,
		Random
	}
}
