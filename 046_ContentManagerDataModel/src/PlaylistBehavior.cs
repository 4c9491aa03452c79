/*
 * Playlist placement relative to the player, with fixed values 0 to 3.
 */
namespace ContentManager.DataModel {
	public enum PlaylistBehavior {
		EmptyPlayerOnly = 0,
		BeforePlayer = 1,
		AfterPlayer = 2,
		OverridePlayer = 3
	}
}
