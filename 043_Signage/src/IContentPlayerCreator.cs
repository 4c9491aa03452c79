/*
 * Creates the ContentPlayer for a play request within the given player context.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using Signage.Contents;
using Signage.Playlists;

namespace Signage {
	public interface IContentPlayerCreator {
		ContentPlayer CreatePlayer(PlayRequest request, IPlayerContext context);
	}
}
