/*
 * Stop trigger condition: duration complete or always.
 */
namespace ContentManager.DataModel {
	public enum StopTriggerInvokeCondition {
		DurationComplete,
		Always
	}
}
