/*
 * Odometer animation: wheel top-to-bottom, bottom-to-top, or spinner.
 */
namespace ContentManager.DataModel {
	public enum OdometerType {
		WheelTopToBottom,
		WheelBottomToTop,
		Spinner,
	}
}
