/*
 * Gesture direction; Any is zero, so it is the default value.
 */
namespace ContentManager.DataModel {
	public enum GestureDirection {
		Any,
		Left,
		Right,
		Up,
		Down
	}
}
