/*
 * Playback state; Unknown is zero, so it is the default.
 */
namespace ContentManager.DataModel
{
	public enum MediaState {
		Unknown,
		Play,
		Pause,
		Stop
	}
}
