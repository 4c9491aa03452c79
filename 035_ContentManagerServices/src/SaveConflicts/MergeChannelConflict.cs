/*
 * Merges conflicts on channels: the existing item is looked up as a channel and then as a machine,
 * with a warning when neither matches, and only scheduled content children can be located or
 * positioned.
 */
namespace ContentManager.Services.SaveConflicts;

public class MergeChannelConflict : MergeNetworkTreeContainerItemConflict
{
    public MergeChannelConflict(MergeSaveConflictsSession session)
        : base(session)
    {
    }

    protected override ExternallyReferencedLevel FindExistingChild(ILevel revertedChild)
    {
        ExternallyReferencedLevel existingChild = null;

        var id = revertedChild.UniqueId;

        // Other kinds of child are not resolved here and yield null.
        if (revertedChild is ScheduledContent)
            existingChild = WorkingData.FindScheduledItem(id);

        return existingChild;
    }

    protected override bool GetNextSiblingId(ExternallyReferencedLevel container, ILevel revertedChild, out Guid nextSiblingId)
    {
        bool nextSiblingFound = false;
        nextSiblingId         = Guid.Empty;

        var channel = container as Channel;

        // Siblings are searched in the channel playlist's scheduled items; for any other container
        // or kind of child the result is false with an empty id.
        if (channel != null && revertedChild is ScheduledContent)
            nextSiblingFound = GetChildNeighborIds(channel.Playlist.ScheduledItems, revertedChild, out nextSiblingId);

        return nextSiblingFound;
    }

    protected override ExternallyReferencedLevel GetExistingItem(Guid id)
    {
        ExternallyReferencedLevel containerToRevert = null;

        containerToRevert = WorkingData.FindChannel(id);

        if (containerToRevert == null)
            containerToRevert = WorkingData.FindMachine(id);

        if (containerToRevert == null)
            Logger.Warn($"RevertExistingItem: cannot find existing item with id {id}");

        return containerToRevert;
    }
}
