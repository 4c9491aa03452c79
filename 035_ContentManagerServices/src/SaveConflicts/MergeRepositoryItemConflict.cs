/*
 * Reverts conflicts on items held only in the working data's repository, such as groups, access
 * control lists and users, so there is no tree position to restore.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergeRepositoryItemConflict(MergeSaveConflictsSession session) : MergeConflictStrategy(session)
{
    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        ExternallyReferencedLevel? existingItem = GetExistingItem(id);
        if (existingItem == null)
        {
            return;
        }

        // The existing item always leaves the repository. It is replaced by the reverted version,
        // or, when there is none, also dropped from the identity map.
        WorkingData.DeleteItemFromRepository(existingItem);

        if (revertedItem == null)
        {
            IdentityMap.DeleteItem(existingItem);
        }
        else
        {
            WorkingData.AddItemToRepository(revertedItem);
        }
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        ExternallyReferencedLevel? deleted = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);

        if (deleted != null)
        {
            WorkingData.DeleteFromDeletedItems(deleted);

            ExternallyReferencedLevel? container = deleted.Parent as ExternallyReferencedLevel;

            // A restored item goes back into the repository only; its parent is read just to clear
            // the undo record against it.
            WorkingData.AddItemToRepository(revertedItem);

            deleted.UndoData.Clear(container);
        }
        else
        {
            Logging.Logger.Debug($"{"Revert:  user deleted item not found in DeletedItems list"}{revertedItem}");
        }
    }

    protected override ExternallyReferencedLevel? GetExistingItem(Guid id)
    {
        ExternallyReferencedLevel? existingItem = WorkingData.FindFromRepository(id);
        if (existingItem == null)
        {
            Logging.Logger.Warn(string.Format("RevertExistingItem: cannot find existing item with id {0}", id));
        }
        return existingItem;
    }
}
