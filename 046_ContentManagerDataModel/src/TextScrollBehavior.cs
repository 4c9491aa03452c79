/*
 * Text scroll direction, either fixed or taken from current culture.
 */
namespace ContentManager.DataModel {
	public enum TextScrollBehavior {
		RightToLeft,
		LeftToRight,
		CurrentCulture,
	}
}
