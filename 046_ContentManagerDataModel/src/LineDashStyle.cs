/*
 * Line dash patterns; Solid is zero and Custom comes last.
 */
namespace ContentManager.DataModel {
	public enum LineDashStyle {
		Solid,
		Dash,
		Dot,
		DashDot,
		DashDotDot,
		Custom,
	}
}
