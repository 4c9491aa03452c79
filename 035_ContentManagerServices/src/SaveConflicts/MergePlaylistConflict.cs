/*
 * Handles conflicts on playlists, whose only children reconciled by the container merge are
 * scheduled content items.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergePlaylistConflict(MergeSaveConflictsSession session) : MergeNetworkTreeContainerItemConflict(session)
{
    /// <summary>
    /// A child that is not ScheduledContent returns null, so it is never removed.
    /// </summary>
    protected override ExternallyReferencedLevel? FindExistingChild(ILevel revertedChild)
    {
        ExternallyReferencedLevel? existingChild = null;

        Guid childId = revertedChild.UniqueId;
        if (revertedChild is ScheduledContent)
        {
            existingChild = WorkingData.FindScheduledItem(childId);
        }

        return existingChild;
    }

    /// <summary>
    /// Only a Playlist container with a ScheduledContent child is searched; every other combination
    /// reports false and Guid.Empty.
    /// </summary>
    protected override bool GetNextSiblingId(ExternallyReferencedLevel container, ILevel revertedChild, out Guid nextSiblingId)
    {
        bool foundIt = false;

        nextSiblingId = Guid.Empty;

        Playlist? containerPlaylist = container as Playlist;
        if (containerPlaylist != null && revertedChild is ScheduledContent)
        {
            foundIt = GetChildNeighborIds(containerPlaylist.ScheduledItems, revertedChild, out nextSiblingId);
        }

        return foundIt;
    }

    protected override ExternallyReferencedLevel? GetExistingItem(Guid id)
    {
        ExternallyReferencedLevel? playlist = WorkingData.FindPlaylist(id);
        if (playlist == null)
        {
            Logging.Logger.Warn(string.Format("RevertExistingItem: cannot find existing item with id {0}", id));
        }
        return playlist;
    }
}
