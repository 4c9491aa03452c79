/*
 * Base for reverting conflicts on network-tree containers, whose children are other tree items
 * rather than repository content. Reverting an existing or deleted container first removes its
 * descendants from the identity map. It then applies the differences between the reverted and
 * existing child sets, removing extra children and moving moved ones back under their original
 * parent. Finally it replaces, moves or reinserts the container itself. Subclasses supply
 * FindExistingChild and GetNextSiblingId.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public abstract class MergeNetworkTreeContainerItemConflict : MergeConflictStrategy
{
    protected abstract ExternallyReferencedLevel? FindExistingChild(ILevel revertedChild);
    protected abstract bool GetNextSiblingId(ExternallyReferencedLevel container, ILevel revertedChild, out Guid nextSiblingId);

    public MergeNetworkTreeContainerItemConflict(MergeSaveConflictsSession session) : base(session)
    {
    }

    /// <summary>
    /// Follows the same flow as for content but without repository bookkeeping: with no reverted
    /// version the item is detached and forgotten, a moved item goes back to its original parent,
    /// and anything else is swapped in place.
    /// </summary>
    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        ExternallyReferencedLevel existingItem = GetExistingItem(id);
        if (existingItem == null)
        {
            return;
        }

        // Children are reconciled before the container is replaced, so their removals and moves
        // act on the existing tree.
        RevertDescendants(existingItem, revertedItem);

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
        // Only items in DeletedItems can be restored; the reverted item goes into its current or
        // last-known parent, before the recorded next sibling.
        ExternallyReferencedLevel? deleted = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);

        if (deleted != null)
        {
            RevertDescendants(deleted, revertedItem);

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

    /// <summary>
    /// Scans the sequence for the item by UniqueId and reports the id of the item right after it.
    /// For [A, B, C], finding B gives true and C, finding C gives true and Guid.Empty, and finding
    /// D gives false and Guid.Empty.
    /// </summary>
    protected bool GetChildNeighborIds(IEnumerable<ILevel> items, ILevel itemToFind, out Guid nextSiblingId)
    {
        bool foundIt = false;
        nextSiblingId = Guid.Empty;
        foreach (var item in items)
        {
            if (foundIt)
            {
                nextSiblingId = item.UniqueId;
                break;
            }

            if (itemToFind.UniqueId == item.UniqueId)
            {
                foundIt = true;
            }
        }

        return foundIt;
    }

    private void RevertDescendants(ExternallyReferencedLevel? existingItem, ExternallyReferencedLevel? revertedItem)
    {
        // have to check if both are null because one is null if the user deleted
        // existing item and the other is null if the user moved the item up; in this case
        // we need to revert the item's descendants
        if (revertedItem != null || existingItem != null)
        {
            // Runs when at least one side exists; if only one exists, the clear step or the
            // difference step receives null for the other.
            ClearDescendants(existingItem);
            RevertContainerDescendants(revertedItem, existingItem);
        }
    }

    /// <summary>
    /// Works depth first over Nodes, so grandchildren are handled before their parent. Only
    /// descendants that are ICompanyItem are removed from the identity map, and the tree nodes
    /// themselves stay in place.
    /// </summary>
    private void ClearDescendants(ExternallyReferencedLevel? existingItem)
    {
        if (existingItem != null)
        {
            foreach (ILevel level in existingItem.Nodes)
            {
                if (level is ExternallyReferencedLevel)
                {
                    ClearDescendants((ExternallyReferencedLevel)level);
                    if (level is ICompanyItem)
                    {
                        IdentityMap.DeleteItem(level);
                    }
                }
            }
        }
    }

    private void RevertContainerDescendants(ExternallyReferencedLevel? revertedItem, ExternallyReferencedLevel? existingItem)
    {
        HashSet<ILevel> removeList;
        HashSet<ILevel> moveList;
        // SaveConflictUtils derives removeList and moveList from the two child sets; all removals
        // are applied before any move.
        SaveConflictUtils.FindChildDifferences(revertedItem, existingItem, out removeList, out moveList);

        foreach (ILevel remove in removeList)
        {
            // Each entry to remove is mapped to its working copy through the subclass lookup, and
            // an entry with no match is skipped.
            ExternallyReferencedLevel? existingChild = FindExistingChild(remove);
            RemoveChildFromParent(existingChild);
        }

        foreach (ILevel move in moveList)
        {
            // this might be a scheduled item, in which case we dont need to move it, so test it
            var revertedChild = move as ExternallyReferencedLevel;
            // Only children that existed before, were moved, and remember an original parent of
            // the right type are moved back; new or unmoved entries stay where they are.
            if (revertedChild != null &&
                !revertedChild.IsNew &&
                revertedChild.UndoData.WasMoved && 
                revertedChild.UndoData.OriginalParent is ExternallyReferencedLevel)
            {
                MoveChild((ExternallyReferencedLevel)revertedChild.UndoData.OriginalParent, revertedChild);
                // After the move back, the child's own descendants are reconciled with the child
                // as the existing side and no reverted side.
                RevertDescendants(revertedChild, null);
            }
        }
    }

    /// <summary>
    /// Detaches the child, reinserts it under the target before the sibling recorded in its undo
    /// data, and refreshes its identity-map entry.
    /// </summary>
    private void MoveChild(ExternallyReferencedLevel targetParent, ExternallyReferencedLevel existingChild)
    {
        RemoveChildFromParent(existingChild);

        targetParent.AddChildLevelWithoutMakingDirty(existingChild, existingChild.UndoData.NextSibling);
        IdentityMap.UpdateItem(existingChild);
    }

    /// <summary>
    /// A null child is ignored; otherwise its Parent must be a non-null ExternallyReferencedLevel,
    /// or the cast or the call throws.
    /// </summary>
    private void RemoveChildFromParent(ExternallyReferencedLevel? existingChild)
    {
        if (existingChild != null)
        {
            ((ExternallyReferencedLevel)existingChild.Parent).DeleteChildLevelWithoutMakingDirty(existingChild);
        }
    }
}
