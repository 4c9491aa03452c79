/*
 * Reverts a category and its subtree to the stored copy. Both revert paths first run
 * RevertDescendants, which drops every existing category child from the identity map and then
 * moves children whose membership differs back to where they belong. Only after that is the
 * category itself removed, moved back or replaced, either in its parent or in the repository.
 * Subclasses supply GetExistingItem and FindCategoryChild, the id lookups that all of this tree
 * surgery goes through.
 */
namespace ContentManager.Services.SaveConflicts;

public abstract class MergeCategoryConflict : MergeConflictStrategy
{
    /// <summary>
    /// Finds a category child by id wherever it currently sits in the working data, or returns
    /// null; RemoveChildFromParent relies on it to detach items.
    /// </summary>
    protected abstract ExternallyReferencedLevel FindCategoryChild(Guid id);

    public MergeCategoryConflict(MergeSaveConflictsSession session)
        : base(session)
    {
    }

    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel revertedItem)
    {
        var existingItem = GetExistingItem(id);

        if (existingItem == null)
            return;

        // This is read before any change: a null Parent marks a top-level item held directly in
        // the repository, which is removed from and re-added to the repository instead of to a
        // parent.
        var isTopLevel = existingItem.Parent == null;

        RevertDescendants(existingItem, revertedItem);

        var parent = existingItem.Parent as ExternallyReferencedLevel;

        if (isTopLevel)
            WorkingData.DeleteItemFromRepository(existingItem);

        // A null stored copy means storage no longer has the item, so it is detached and dropped
        // from the identity map; a moved item goes back under its original parent; otherwise the
        // stored copy replaces it in place, and for a top-level item the null parent makes the
        // replace call a no-op.
        if (revertedItem == null)
        {
            parent?.DeleteChildLevelWithoutMakingDirty(existingItem);

            IdentityMap.DeleteItem(existingItem);
        }
        else if (existingItem.UndoData.WasMoved)
        {
            MoveToOriginalParent(revertedItem, existingItem, parent);
        }
        else
        {
            if (isTopLevel)
                WorkingData.AddItemToRepository(revertedItem);

            parent?.ReplaceChildLevelWithoutMakingDirty(revertedItem);
        }
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel revertedItem)
    {
        var deletedItem = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);

        if (deletedItem != null)
        {
            var isTopLevel = deletedItem.Parent == null;

            RevertDescendants(deletedItem, revertedItem);

            WorkingData.DeleteFromDeletedItems(deletedItem);

            var parent = deletedItem.Parent as ExternallyReferencedLevel;

            if (isTopLevel)
                WorkingData.AddItemToRepository(revertedItem);

            // A deleted item may have lost its Parent link, so the parent recorded in
            // UndoData.LastParent is the fallback, and NextSibling restores its position.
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

    private void RevertDescendants(ExternallyReferencedLevel existingItem, ExternallyReferencedLevel revertedItem)
    {
        // This runs when either side is a category, so old children are still cleared when only
        // one side is a category; the as-casts then yield null for the other side.
        if (revertedItem is CategoryBase || existingItem is CategoryBase)
        {
            var existingCategory = existingItem as CategoryBase;
            var userCategory     = revertedItem as CategoryBase;

            var existingDescendants = ClearCategoryDescendants(existingCategory);

            RevertCategoryDescendants(userCategory, existingCategory, existingDescendants);
        }
    }

    private Dictionary<Guid, ExternallyReferencedLevel> ClearCategoryDescendants(CategoryBase existingItem)
    {
        var descendants = new Dictionary<Guid, ExternallyReferencedLevel>();

        // Walks the subtree depth first. The children stay in Nodes and only their identity map
        // entries go. Example: category A holding category B, which holds app X, returns X and B,
        // provided both implement ICategoryChild; a null category yields an empty map.
        if (existingItem != null)
            foreach (var child in existingItem.Nodes)
            {
                // Recursively get descendants that are category bases.
                if (child is CategoryBase baseChild)
                    foreach (var childChild in ClearCategoryDescendants(baseChild))
                        descendants[childChild.Key] = childChild.Value;

                if (child is ICategoryChild categoryChild && child is ExternallyReferencedLevel erChild)
                {
                    IdentityMap.DeleteItem(child); // Exiting Ids cannot be reused when adding a reverted child.
                    descendants[child.UniqueId] = erChild;
                }
            }

        return descendants;
    }

    private void RevertCategoryDescendants(CategoryBase revertedItem, CategoryBase existingItem, IDictionary<Guid, ExternallyReferencedLevel> existingDescendants)
    {
        SaveConflictUtils.FindChildDifferences(revertedItem, existingItem, out var added, out var removed);

        // Children reported as added are pulled out of wherever they now sit; removed ones are
        // moved back to their original parent only if they were among the collected descendants,
        // existed before and were moved.
        foreach (var child in added)
            RemoveChildFromParent(child.UniqueId);

        foreach (var child in removed)
        {
            ExternallyReferencedLevel existingChild;

            if (existingDescendants.TryGetValue(child.UniqueId, out existingChild) && !existingChild.IsNew && existingChild.UndoData.WasMoved)
                MoveCategoryChild(existingChild.UndoData.OriginalParent as CategoryBase, existingChild);
        }
    }

    private void MoveCategoryChild(CategoryBase targetParent, ExternallyReferencedLevel child)
    {
        var childId    = child.UniqueId;
        var childInDb  = RemoveChildFromParent(childId);
        if (targetParent != null)
        {
            targetParent.AddChildLevelWithoutMakingDirty(child);
        }
        else
        {
            WorkingData.AddItemToRepository(child);
            child.Parent = null;
        }

        IdentityMap.UpdateItem(child);

        if (child is CategoryBase)
            RevertDescendants(childInDb, child);
    }

    private ExternallyReferencedLevel RemoveChildFromParent(Guid childId)
    {
        var child = FindCategoryChild(childId);

        if (child != null)
        {
            if (child.Parent == null)
                WorkingData.DeleteItemFromRepository(child);
            else
            {
                var parent = (ExternallyReferencedLevel)child.Parent;
                parent.DeleteChildLevelWithoutMakingDirty(child);
            }
        }
        return child;
    }
}
