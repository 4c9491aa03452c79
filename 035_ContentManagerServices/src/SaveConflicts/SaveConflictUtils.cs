/*
 * Compares the direct children of two levels and returns, as two sets, the children found on only
 * one side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts
{
	public static class SaveConflictUtils
	{

        public static void FindChildDifferences(ILevel revertedItem, ILevel existingItem, out HashSet<ILevel> revertedOnlyItems, out HashSet<ILevel> existingOnlyItems)
        {
            // A null level counts as having no children, and duplicate children collapse into one.
            HashSet<ILevel> existingItemChildren = existingItem != null ? new HashSet<ILevel>(existingItem.Nodes) : new HashSet<ILevel>();
            HashSet<ILevel> revertedItemChildren = revertedItem != null ? new HashSet<ILevel>(revertedItem.Nodes) : new HashSet<ILevel>();

            // For reverted children {A, B} and existing children {B, C}, revertedOnlyItems is {A}
            // and existingOnlyItems is {C}. Membership uses the equality of the ILevel objects.
            revertedOnlyItems = new HashSet<ILevel>(revertedItemChildren.Where(g => !existingItemChildren.Contains(g)));
            existingOnlyItems = new HashSet<ILevel>(existingItemChildren.Where(g => !revertedItemChildren.Contains(g)));
        }
    }
}
