/*
 * Scaling: actual size, fit to screen, or custom size.
 */
namespace ContentManager.DataModel {
	public enum ScalingBehavior {
		ActualSize,
		FitToScreen,
		CustomSize,
	}
}
