/*
 * Immutable pair of the playlist and player context a preview plays.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Preview;

public class PreviewData(Playlist playlist, PlayerContext context)
{
    public Playlist PreviewPlaylist { get; } = playlist;
    public PlayerContext Context { get; } = context;
}
