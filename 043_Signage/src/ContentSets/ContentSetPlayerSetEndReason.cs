/*
 * The reasons a content set player's set ends.
 */
namespace Signage.ContentSets {
	public enum ContentSetPlayerSetEndReason {
		NoCandidates,
		LastCandidateEnded,
		LastCandidateFailed,
		RegionEnded
	}
}
