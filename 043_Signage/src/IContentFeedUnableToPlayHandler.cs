/*
 * Receives notice that a content feed was unable to play.
 */
using ContentManager.DataModel;

namespace Signage {
	public interface IContentFeedUnableToPlayHandler {
		void HandleContentFeedUnableToPlay(Contents.UnableToPlayEventArgs e);
	}
}
