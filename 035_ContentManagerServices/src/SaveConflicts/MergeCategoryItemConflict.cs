/*
 * Reverts leaf items that sit in categories to their stored copy, following the same remove,
 * move-back or replace cases as category reverts but without touching children. Removing an item
 * also reverts the scheduled entries that refer to it. CleanupAfterRevert does the same for the
 * restored copy before clearing its descendants from DeletedItems.
 */
namespace ContentManager.Services.SaveConflicts;

public abstract class MergeCategoryItemConflict : MergeConflictStrategy
{
    public MergeCategoryItemConflict(MergeSaveConflictsSession session)
        : base(session)
    {
    }

    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel revertedItem)
    {
        var existingItem = GetExistingItem(id);

        if (existingItem == null)
            return;

        var isTopLevel = existingItem.Parent == null;

        var parent = existingItem.Parent as ExternallyReferencedLevel;

        if (isTopLevel)
            WorkingData.DeleteItemFromRepository(existingItem);

        // With no stored copy, scheduled contents are reverted before the identity map entry is
        // dropped.
        if (revertedItem == null)
        {
            parent?.DeleteChildLevelWithoutMakingDirty(existingItem);

            RevertScheduledContents(existingItem);

            IdentityMap.DeleteItem(existingItem);
        }
        else if (existingItem.UndoData.WasMoved)
        {
            MoveToOriginalParent(revertedItem, existingItem, parent);
        }
        else
        {
            // Top-level items are only re-added to the repository; others are replaced in their
            // parent, which isTopLevel guarantees is non-null.
            if (isTopLevel)
                WorkingData.AddItemToRepository(revertedItem);
            else
                parent.ReplaceChildLevelWithoutMakingDirty(revertedItem);
        }
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel revertedItem)
    {
        var deletedItem = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);

        if (deletedItem != null)
        {
            var isTopLevel = deletedItem.Parent == null;

            WorkingData.DeleteFromDeletedItems(deletedItem);

            var parent = deletedItem.Parent as ExternallyReferencedLevel;

            if (isTopLevel)
                WorkingData.AddItemToRepository(revertedItem);

            // Falls back to UndoData.LastParent when the deleted item has lost its Parent;
            // NextSibling restores its position.
            if (parent == null)
                parent = deletedItem.UndoData.LastParent as ExternallyReferencedLevel;

            if (parent != null)
                parent.AddChildLevelWithoutMakingDirty(revertedItem, deletedItem.UndoData.NextSibling);

            deletedItem.UndoData.Clear(parent);
        }
        else
        {
            Logger.Debug("Revert:  user deleted item not found in DeletedItems list" + revertedItem);
        }
    }

    protected override void CleanupAfterRevert(ExternallyReferencedLevel revertedItem)
    {
        IdentityMap.UpdateItem(revertedItem);

        RevertScheduledContents(revertedItem);
        ClearDescendantsFromDeletedItems(revertedItem);
    }
}
