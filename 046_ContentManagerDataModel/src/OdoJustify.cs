/*
 * Odometer justification; Right is zero, so it is the default.
 */
namespace ContentManager.DataModel {
	public enum OdoJustify {
		Right,
		Center,
		Left
	}
}
