/*
 * Settable integer loop count.
 */
namespace ContentManager.DataModel {
	public interface ILoopContent {
		int LoopTimes { get; set; }

	}
}
