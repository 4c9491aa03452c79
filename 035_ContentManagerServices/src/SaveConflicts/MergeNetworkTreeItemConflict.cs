/*
 * Reverts conflicts on network-tree items with no descendants to reconcile, working only on the
 * item's place in the company tree and its identity-map entry. It is the fallback strategy for
 * company items that no more specific strategy matches.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergeNetworkTreeItemConflict(MergeSaveConflictsSession session) : MergeConflictStrategy(session)
{
    /// <summary>
    /// GetExistingItem has already logged a missing item. With no reverted version, the item is
    /// detached and forgotten; a moved item goes back to its original parent; anything else is
    /// swapped in place in its current container.
    /// </summary>
    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        ExternallyReferencedLevel? existingItem = GetExistingItem(id);
        if (existingItem == null)
        {
            return;
        }

        ExternallyReferencedLevel? existingItemsContainer = existingItem.Parent as ExternallyReferencedLevel;

        if (revertedItem == null)
        {
            if (existingItemsContainer != null)
            {
                existingItemsContainer.DeleteChildLevelWithoutMakingDirty(existingItem);
            }
            IdentityMap.DeleteItem(existingItem);
        }
        else if (existingItem.UndoData.WasMoved)
        {
            MoveToOriginalParent(revertedItem, existingItem, existingItemsContainer);
        }
        else
        {
            if (existingItemsContainer != null)
            {
                existingItemsContainer.ReplaceChildLevelWithoutMakingDirty(revertedItem);
            }
        }
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        // Restores the item under its current or last-known parent at its recorded position and
        // then clears the undo record; an item not found in DeletedItems is only logged.
        ExternallyReferencedLevel? deleted = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);

        if (deleted != null)
        {
            WorkingData.DeleteFromDeletedItems(deleted);

            ExternallyReferencedLevel? container = deleted.Parent as ExternallyReferencedLevel;
            if (container == null)
            {
                container = deleted.UndoData.LastParent as ExternallyReferencedLevel;
            }

            if (container != null)
            {
                container.AddChildLevelWithoutMakingDirty(revertedItem, deleted.UndoData.NextSibling);
            }

            deleted.UndoData.Clear(container);
        }
        else
        {
            Logging.Logger.Debug($"{"Revert:  user deleted item not found in DeletedItems list"}{revertedItem}");
        }
    }

    protected override ExternallyReferencedLevel? GetExistingItem(Guid id)
    {
        // Searches the whole company tree for the id; a hit that is not an
        // ExternallyReferencedLevel counts as not found.
        ExternallyReferencedLevel? existingItem = Company.FindDescendentItem(id) as ExternallyReferencedLevel;
        if (existingItem == null)
        {
            Logging.Logger.Warn(string.Format("RevertExistingItem: cannot find existing item with id {0}", id));
        }
        return existingItem;
    }
}
