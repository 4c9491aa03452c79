/*
 * Plugs location-specific lookups into the container merge: mapping a reverted child to its
 * working copy, and finding the child that follows it inside a location.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergeLocationConflict(MergeSaveConflictsSession session) : MergeNetworkTreeContainerItemConflict(session)
{
    /// <summary>
    /// Dispatches on the child's runtime type to the finder for machines, channels, playlists or
    /// locations; any other kind yields null, which the caller treats as nothing to remove.
    /// </summary>
    protected override ExternallyReferencedLevel? FindExistingChild(ILevel revertedChild)
    {
        ExternallyReferencedLevel? existingChild = null;

        Guid childId = revertedChild.UniqueId;
        if (revertedChild is Machine)
        {
            existingChild = WorkingData.FindMachine(childId);
        }
        else if (revertedChild is Channel)
        {
            existingChild = WorkingData.FindChannel(childId);
        }
        else if (revertedChild is Playlist)
        {
            existingChild = WorkingData.FindPlaylist(childId);
        }
        else if (revertedChild is Location)
        {
            existingChild = WorkingData.FindLocation(childId);
        }

        return existingChild;
    }

    /// <summary>
    /// Searches the location's collection that matches the child's kind. It returns false with an
    /// empty id when the container is not a Location, the child is of another kind, or the child is
    /// absent. It returns true with an empty id when the child is last in its collection.
    /// </summary>
    protected override bool GetNextSiblingId(ExternallyReferencedLevel container, ILevel revertedChild, out Guid nextSiblingId)
    {
        bool foundIt = false;

        nextSiblingId = Guid.Empty;

        Location? containerLocation = container as Location;
        if (containerLocation != null)
        {
            if (revertedChild is Machine)
            {
                foundIt = GetChildNeighborIds(containerLocation.Machines, revertedChild, out nextSiblingId);
            }
            else if (revertedChild is Channel)
            {
                foundIt = GetChildNeighborIds(containerLocation.Channels, revertedChild, out nextSiblingId);
            }
            else if (revertedChild is Playlist)
            {
                foundIt = GetChildNeighborIds(containerLocation.Playlists, revertedChild, out nextSiblingId);
            }
            else if (revertedChild is Location)
            {
                foundIt = GetChildNeighborIds(containerLocation.Locations, revertedChild, out nextSiblingId);
            }
        }

        return foundIt;
    }

    protected override ExternallyReferencedLevel? GetExistingItem(Guid id)
    {
        // A location missing from the working data is logged as a warning and returned as null.
        ExternallyReferencedLevel? location = WorkingData.FindLocation(id);
        if (location == null)
        {
            Logging.Logger.Warn(string.Format("RevertExistingItem: cannot find existing item with id {0}", id));
        }
        return location;
    }
}
