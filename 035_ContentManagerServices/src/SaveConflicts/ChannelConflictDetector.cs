/*
 * Reports the channel as an older version when the channel itself or its playlist is older; the
 * non-short-circuit | evaluates both checks every time.
 */
namespace ContentManager.Services.SaveConflicts;

public class ChannelConflictDetector : TypedEntityConflictDetector<Channel>
{
    public ChannelConflictDetector(Channel userNode, Channel dbNode)
        : base(userNode, dbNode)
    {
    }

    public override bool IsOlderVersion()
    {
        var playlistDetector = new EntityConflictDetector(TypedUserNode.Playlist, TypedDbNode.Playlist);

        return base.IsOlderVersion() | playlistDetector.IsOlderVersion();
    }
}
