/*
 * Resolves save conflicts for content items and content categories by taking the working copy's
 * version out and putting the reverted one back into the working data's repository, the identity
 * map and the parent container. The overrides are hooks of the shared merge strategy. The private
 * helpers rebuild a category's child content when a category is reverted, either by reusing
 * cleared instances or by querying fresh ones through the session's query function. An existing
 * item's descendants are handled before the item itself is detached, and its parent is read before
 * any removal.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergeContentConflict(MergeSaveConflictsSession session) : MergeConflictStrategy(session)
{
    /// <summary>
    /// Looks up the user's content by the conflict's level id, hands it to CopyContent, and then
    /// runs Revert on the same conflict.
    /// </summary>
    protected override void Copy(SaveConflict conflict)
    {
        Content userContent = WorkingData.FindContent(conflict.LevelId);
        WorkingData.CopyContent(userContent);
        Revert(conflict);
    }

    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        // GetExistingItem already logs a warning when the id is not found, so a missing item is
        // simply skipped here.
        ExternallyReferencedLevel existingItem = GetExistingItem(id);
        if (existingItem == null)
        {
            return;
        }

        // Descendants are rebuilt while the existing category still holds its children; the item
        // itself leaves the repository only afterwards.
        RevertDescendants(existingItem, revertedItem, false);
        // The parent is read before any removal so the replacement can be placed in the same
        // container.
        ExternallyReferencedLevel? existingItemsContainer = existingItem.Parent as ExternallyReferencedLevel;

        WorkingData.DeleteItemFromRepository(existingItem);

        // A null reverted item means there is no stored version to go back to, so the existing
        // item is detached from its container, RevertScheduledContents runs on it, and it is
        // dropped from the identity map instead of being replaced.
        if (revertedItem == null)
        {
            if (existingItemsContainer != null)
            {
                existingItemsContainer.DeleteChildLevelWithoutMakingDirty(existingItem);
            }
            RevertScheduledContents(existingItem);
            IdentityMap.DeleteItem(existingItem);
        }
        else if (existingItem.UndoData.WasMoved)
        {
            // An item the user moved goes back under its original parent rather than being swapped
            // in place in its current one.
            MoveToOriginalParent(revertedItem, existingItem, existingItemsContainer);
        }
        else
        {
            // For an unmoved item, the reverted version takes the existing item's place in the
            // repository and in the same container slot, and then a stale production item is
            // dropped if the two workflow working copies point at different ones.
            WorkingData.AddItemToRepository(revertedItem);
            if (existingItemsContainer != null)
            {
                existingItemsContainer.ReplaceChildLevelWithoutMakingDirty(revertedItem);
            }
            RevertWorkflowWorkingCopy(revertedItem, existingItem);
        }
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        // Only items deleted in the working data are listed in DeletedItems; if the item is not
        // there, the miss is logged at debug level and nothing is restored.
        ExternallyReferencedLevel? deleted = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);

        if (deleted != null)
        {
            // With deleted set to true, every child of a reverted category is queried again,
            // because the deleted copy's children are not reused.
            RevertDescendants(deleted, revertedItem, true);
            WorkingData.DeleteFromDeletedItems(deleted);

            ExternallyReferencedLevel? container = deleted.Parent as ExternallyReferencedLevel;


            WorkingData.AddItemToRepository(revertedItem);
            if (container == null)
            {
                // A deleted item may already be detached, so the parent recorded at deletion time
                // in its undo data serves as the fallback container.
                container = deleted.UndoData.LastParent as ExternallyReferencedLevel;
            }
            if (container != null)
            {
                // NextSibling from the undo data puts the item back at its former position among
                // the container's children.
                container.AddChildLevelWithoutMakingDirty(revertedItem, deleted.UndoData.NextSibling);
            }
            // The undo record is cleared against whichever container was used, which is null if
            // neither parent was found.
            deleted.UndoData.Clear(container);
        }
        else
        {
            Logging.Logger.Debug($"{"Revert:  user deleted item not found in DeletedItems list"}{revertedItem}");
        }
    }

    protected override void CleanupAfterRevert(ExternallyReferencedLevel revertedItem)
    {
        // Makes the reverted item the identity map's entry, then runs the scheduled-content and
        // deleted-item cleanup on it.
        IdentityMap.UpdateItem(revertedItem);
        RevertScheduledContents(revertedItem);
        ClearDescendantsFromDeletedItems(revertedItem);
    }

    protected override ExternallyReferencedLevel? GetExistingItem(Guid id)
    {
        // A miss logs a warning and returns null to the caller.
        Content? content = WorkingData.FindContent(id);
        if (content == null)
        {
            Logging.Logger.Warn(string.Format("GetExistingItem: cannot find existing item with id {0}", id));
        }
        return content;
    }

    private void RevertDescendants(ExternallyReferencedLevel? existingItem, ExternallyReferencedLevel? revertedItem, bool deleted)
    {
        // Only category-to-category reverts have descendants to rebuild; plain content, or a null
        // on either side, makes this call do nothing.
        if ((revertedItem is ContentCategory) && (existingItem is ContentCategory))
        {
            ContentCategory existingCategory = (ContentCategory)existingItem;
            ContentCategory userCategory = (ContentCategory)revertedItem;
            if (!deleted)
            {
                // clear existing

                Dictionary<Guid, Content> existingDescendentItems = ClearCategoryDescendants(existingCategory);
                // The cleared instances are offered for reuse, so unchanged children keep their
                // objects instead of being fetched again.
                RevertExistingCategoryDescendants(userCategory, existingCategory, existingDescendentItems);
            }
            else
            {
                RevertDeletedCategoryDescendants(userCategory);
            }
        }
    }

    /// <summary>
    /// Walks the category depth first, removes every nested Content node from the repository and
    /// the identity map, and returns those nodes keyed by id. Nested categories are merged into the
    /// same flat map, and a later entry with the same key overwrites an earlier one. A node that
    /// passes both type checks is recursed into before it is removed itself.
    /// </summary>
    private Dictionary<Guid, Content> ClearCategoryDescendants(ContentCategory existingItem)
    {
        Dictionary<Guid, Content> existingItems = new Dictionary<Guid, Content>();
        foreach (ILevel level in existingItem.Nodes)
        {
            if (level is ContentCategory)
            {
                foreach (KeyValuePair<Guid, Content> kvp in ClearCategoryDescendants((ContentCategory)level))
                {
                    existingItems[kvp.Key] = kvp.Value;
                }
            }
            if (level is Content)
            {
                WorkingData.DeleteItemFromRepository((Content)level);
                IdentityMap.DeleteItem(level);

                existingItems[level.UniqueId] = (Content)level;
            }
        }
        return existingItems;
    }

    private void RevertExistingCategoryDescendants(ContentCategory revertedItem, ContentCategory existingItem,
        IDictionary<Guid, Content> existingItems)
    {
        HashSet<Guid> existingItemChildIds = new HashSet<Guid>(existingItem.ChildContentIds);
        // uniqueChildIds holds the children found only in the reverted version; for reverted {A,
        // B, C} and existing {A, B} it is {C}.
        HashSet<Guid> uniqueChildIds = new HashSet<Guid>(new HashSet<Guid>(revertedItem.ChildContentIds).Where(g => !existingItemChildIds.Contains(g)));

        foreach (Guid id in revertedItem.ChildContentIds)
        {
            // get the content from the identity map or the repo
            Content? existingContent = null;
            Content? revertedContent = null;
            // A child is restored only if it was among the cleared descendants or exists only in
            // the reverted version, and any other id is skipped. In the example, with A clean and
            // B dirty in the cleared map, A is reused, B is queried again because it is dirty, and
            // C is queried because no instance exists.
            if (existingItems.TryGetValue(id, out existingContent) || uniqueChildIds.Contains(id))
            {
                revertedContent = existingContent;
                if ((existingContent != null && existingContent.IsDirty) || existingContent == null)
                {
                    // If the query returns null, the child is left out of the category.
                    revertedContent = (Content?)QueryFunction(typeof(Content), id);
                }
            }

            if (revertedContent != null)
            {
                revertedItem.AddReferencedContent(revertedContent);
                WorkingData.AddItemToRepository(revertedContent);
                IdentityMap.UpdateItem(revertedContent);

                if (revertedContent is ContentCategory)
                {
                    // Nested categories recurse with the reused instance; when the child was
                    // queried without a cleared counterpart, existingContent is null and the call
                    // does nothing.
                    RevertDescendants(existingContent, revertedContent, false);
                }
            }
        }
    }

    /// <summary>
    /// Queries every child id of a category that came back from deletion, then adds each result to
    /// the category, the repository and the identity map, and passes child categories on to
    /// RevertDescendants.
    /// </summary>
    private void RevertDeletedCategoryDescendants(ContentCategory revertedItem)
    {
        // examine the revertedItem's child id's
        foreach (Guid id in revertedItem.ChildContentIds)
        {
            Content? revertedChild = null;

            // restore the child from the database 
            revertedChild = (Content?)this.QueryFunction(typeof(Content), id);

            if (revertedChild != null)
            {
                revertedItem.AddReferencedContent(revertedChild);
                WorkingData.AddItemToRepository(revertedChild);
                IdentityMap.UpdateItem(revertedChild);
                // if descentant is a category, revert it's descendants
                if (revertedChild is ContentCategory)
                {
                    RevertDescendants(null, revertedChild, true);
                }
            }
        }
    }
    /// <summary>
    /// Acts only when both versions are workflow items that have working copies and differ in
    /// RelatedItemId. The production item that the existing copy relates to is then removed from
    /// the repository and from its container. The null-forgiving operator assumes that this lookup
    /// finds the item.
    /// </summary>
    private void RevertWorkflowWorkingCopy(ExternallyReferencedLevel revertedItem, ExternallyReferencedLevel foundItem)
    {
        // handle a special case -- both items are workflow items that have a working copy
        // so, get the production item and remove it
        IWorkflowItem? revertedWorkflowItem = revertedItem as IWorkflowItem;
        IWorkflowItem? foundWorkflowItem = foundItem as IWorkflowItem;
        if (revertedWorkflowItem != null && foundWorkflowItem != null
            && WorkflowUtils.HasWorkingCopy(revertedWorkflowItem) && WorkflowUtils.HasWorkingCopy(foundWorkflowItem)
            && revertedWorkflowItem.RelatedItemId != foundWorkflowItem.RelatedItemId)
        {
            ExternallyReferencedLevel productionItem = GetExistingItem(foundWorkflowItem.RelatedItemId)!;
            ExternallyReferencedLevel? container = productionItem.Parent as ExternallyReferencedLevel;

            WorkingData.DeleteItemFromRepository(productionItem);

            if (container != null)
            {
                container.DeleteChildLevelWithoutMakingDirty(productionItem);
            }
        }
    }
}
