/*
 * Whether a suggested attribute is explicit or implicit.
 */
namespace ContentManager.DataModel {

	public enum SuggestedAttributeKind {
		Explicit,
		Implicit
	}
}
