/*
 * Gesture kinds: touch, swipe, TwoTouch and pan; Touch is zero.
 */
namespace ContentManager.DataModel {
	public enum GestureType {
		Touch,
		Swipe,
		TwoTouch,
		Pan
	}
}
