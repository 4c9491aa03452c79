/*
 * Meter extrapolation method: LinearOptimistic, which is zero, or Fine.
 */
namespace ContentManager.DataModel {
	public enum ProgressiveMeterExtrapolationAlgorithm {
		LinearOptimistic,
		Fine
	}
}
