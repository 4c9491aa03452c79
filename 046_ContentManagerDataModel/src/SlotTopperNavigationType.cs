/*
 * Navigation target: play content, play template, or switch channel.
 */
namespace ContentManager.DataModel {
	public enum SlotTopperNavigationType {
		PlayContent,
		PlayTemplate,
		SwitchToChannel
	}
}
