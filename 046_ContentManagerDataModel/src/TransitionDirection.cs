/*
 * Transition direction; Random is zero, followed by compass directions.
 */
namespace ContentManager.DataModel {
	public enum TransitionDirection {
		Random,
		Left,
		UpperLeft,
		Up,
		UpperRight,
		Right,
		LowerRight,
		Down,
		LowerLeft,
	}
}
