/*
 * The stages of a content feed retrieval: ready, retrieving and complete.
 */
namespace Signage.Contents {
	internal enum ContentFeedRetrievalState {
		Ready,
		Retrieving,
		Complete
	}
}
