/*
 * Serves as the base for merge strategies that resolve one save conflict at a time against a
 * shared session, whose working data, identity map and query function each subclass reaches
 * through the protected properties. MergeConflict picks Replace, Revert or Copy from the
 * resolution. Revert loads the stored copy by type and id and hands it to the subclass's deleted
 * or existing revert. It then runs CleanupAfterRevert, but only when a stored copy exists. The
 * helpers here restore scheduled entries, purge descendants from DeletedItems and move items back
 * to their original parent.
 */
using ContentManager.DataModel;
using static Logging;

namespace ContentManager.Services.SaveConflicts;

public abstract class MergeConflictStrategy
{
    private MergeSaveConflictsSession Session { get; set; }

    protected Company Company => Session.Company;
    protected IdentityMap IdentityMap => Session.IdentityMap;
    protected Func<Type, Guid, object> QueryFunction => Session.QueryFunction;
    protected WorkingDataSet WorkingData => Session.WorkingData;

    public MergeConflictStrategy(MergeSaveConflictsSession session)
    {
        Session = session;
    }

    public virtual void MergeConflict(SaveConflict conflict)
    {
        Logger.InfoFormat("Merging save conflict: name='{0}', resolution={1}, isDeleted={2}, uniqueId={3}, type={4}, user='{5}'",
            conflict.FriendlyAffectedObject, conflict.Resolution, conflict.LevelIsDeleted, conflict.LevelId, conflict.LevelType.Name, conflict.UserName);

        // Ignore drops the user's edit: the item is reverted to the stored copy.
        switch (conflict.Resolution)
        {
            // Resolutions other than these three leave the item untouched.
            case ResolutionType.Replace: Replace(conflict); break;
            case ResolutionType.Ignore: Revert(conflict); break;
            case ResolutionType.Copy: Copy(conflict); break;
        }
    }

    protected virtual void Replace(SaveConflict conflict)
    {
        // Replace keeps the user's edit and only applies the conflict's version data as the item's
        // row version; a missing item is skipped.
        var existingItem = GetExistingItem(conflict.LevelId);

        SetRowVersion(existingItem, conflict.VersionData);
    }

    protected void Revert(SaveConflict conflict)
    {
        RevertInternal(conflict.LevelId, conflict.LevelIsDeleted, conflict.LevelType);
    }

    protected virtual void Copy(SaveConflict conflict)
    {
        throw new NotSupportedException($"Copy for {conflict.LevelType.Name} is not supported for merging save conflicts");
    }

    protected void SetRowVersion(BaseLevel existingItem, IDictionary<Guid, int> versionData)
    {
        if (existingItem != null)
            existingItem.SetRowVersion(versionData);
    }

    protected abstract void RevertExistingItem(Guid id, ExternallyReferencedLevel revertedItem);
    protected abstract void RevertDeletedItem(Guid id, ExternallyReferencedLevel revertedItem);
    protected abstract ExternallyReferencedLevel GetExistingItem(Guid id);

    protected virtual void CleanupAfterRevert(ExternallyReferencedLevel revertedItem)
    {
        IdentityMap.UpdateItem(revertedItem);
        ClearDescendantsFromDeletedItems(revertedItem);
    }

    protected void RevertScheduledContents(ExternallyReferencedLevel level)
    {
        if (level is Content content)
        {
            var scheduledItemConflictHandler = new MergeNetworkTreeItemConflict(Session);

            // Dirty scheduled occurrences of the content are reverted as existing items; then
            // deleted ones that point at this content and still have a parent are restored.
            if (content.IsContainerForScheduledItems)
                foreach (var scheduledContent in WorkingData.FindScheduledOccurrences(content))
                    if (scheduledContent.IsDirty)
                        scheduledItemConflictHandler.RevertInternal(scheduledContent.UniqueId, false, typeof(ScheduledContent));

            // A snapshot is taken because each nested revert removes entries from DeletedItems
            // while this loop runs.
            var scheduledItems = WorkingData.DeletedItems.ToList();

            foreach (var erLevel in scheduledItems)
            {
                if (erLevel is ScheduledContent scheduledContent)
                {
                    if (scheduledContent.ContentUniqueId == level.UniqueId && scheduledContent.Parent != null)
                        scheduledItemConflictHandler.RevertInternal(scheduledContent.UniqueId, true, typeof(ScheduledContent));
                }
            }
        }
    }

    protected void ClearDescendantsFromDeletedItems(ExternallyReferencedLevel level)
    {
        // Matches are collected first and removed afterwards, so DeletedItems is not changed while
        // it is being enumerated.
        List<ExternallyReferencedLevel> toRemove = new();

        foreach (var erLevel in WorkingData.DeletedItems)
        {
            if (level.FindDescendentItem(erLevel.UniqueId) != null)
                toRemove.Add(erLevel);
        }

        foreach (var erLevel in toRemove)
        {
            WorkingData.DeleteFromDeletedItems(erLevel);
            IdentityMap.UpdateItem(erLevel);
        }
    }

    protected void MoveToOriginalParent(ExternallyReferencedLevel revertedItem, ExternallyReferencedLevel foundItem, ExternallyReferencedLevel parentLevel)
    {
        if (parentLevel != null)
            parentLevel.DeleteChildLevelWithoutMakingDirty(foundItem);

        // With no original parent the stored copy becomes a top-level item in the repository.
        var originalParent = foundItem.UndoData.OriginalParent as ExternallyReferencedLevel;

        if (originalParent != null)
            originalParent.AddChildLevelWithoutMakingDirty(revertedItem);
        else
        {
            WorkingData.AddItemToRepository(revertedItem);
            revertedItem.Parent = null;
        }
    }

    private void RevertInternal(Guid id, bool deleted, Type levelType)
    {
        // A null result means storage has no copy; existing-item reverts then remove the item, and
        // cleanup is skipped.
        var level = QueryFunction.Invoke(levelType, id) as ExternallyReferencedLevel;

        if (deleted)
            RevertDeletedItem(id, level);
        else
            RevertExistingItem(id, level);

        if (level != null)
            CleanupAfterRevert(level);
    }
}
