/*
 * The sources that can cause a play, from the schedule through triggers, commands and hot spots.
 */
namespace Signage.Playlists {
	internal enum PlayReasonSource {
		Schedule,
		Interruption,
		Interactivity,
		ResourcesLoaded,
		UserInactivity,
		Browser,
		MulticastMessage,
		ReaderId,
		PlayTrigger,
		StopTrigger,
		VariableTrigger,
		MapRouteTrigger,
		ProgressiveTrigger,
		Command,
		HotSpot
	};
}
