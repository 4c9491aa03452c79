using System;
using System.Linq;

using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts
{
    /// <summary>
    /// Handles collisions between user and database
    /// version of template regions.
    /// </summary>
    public class MergeTemplateRegionConflict : MergeConflictStrategy
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the MergeTemplateRegionConflict class.
        /// </summary>
        /// <param name="session">
        /// A <see cref="MergeSaveConflictsSession"/> representing the
        /// instance to use for session data.
        /// </param>
        public MergeTemplateRegionConflict(MergeSaveConflictsSession session)
            : base(session)
        {
        }
        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Replaces the working region with the stored version, or removes it when the stored side
        /// has no region. Does nothing if the region is no longer in WorkingData.
        /// </summary>
        protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel revertedItem)
        {
            FormatTemplateRegion revertedRegion = GetExistingItem(id) as FormatTemplateRegion;

            if (revertedRegion == null)
            {
                return;
            }

            FormatTemplate parent = revertedRegion.Template;

            // A null revertedItem means the region is gone from the database, so the working copy
            // is detached from its template and dropped from the identity map.
            if (revertedItem == null)
            {
                // if the user deleted the level in the database AND in the UI and
                // we don't have a revert item then the work is already done.
                if (parent != null)
                {
                    parent.DeleteChildLevelWithoutMakingDirty(revertedRegion);
                }

                IdentityMap.DeleteItem(revertedRegion);
                return;
            }

            // database revert item update
            if (parent != null)
            {
                // The template keeps no dirty flag for this swap, so the reverted region is not
                // treated as a new user change on the next save.
                parent.ReplaceChildLevelWithoutMakingDirty(revertedItem);
            }
        }

        /// <summary>
        /// Restores a region the user deleted by taking it off the deleted list and reinserting the
        /// stored version next to its recorded sibling.
        /// </summary>
        protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel revertedItem)
        {
            ExternallyReferencedLevel deletedItem = WorkingData.DeletedItems.FirstOrDefault(s => s.UniqueId == id);
            if (deletedItem != null)
            {
                WorkingData.DeleteFromDeletedItems(deletedItem);

                ExternallyReferencedLevel parent = deletedItem.Parent as ExternallyReferencedLevel;

                // With no current parent the region is not reinserted; the last recorded parent is
                // only used to clear the undo data.
                if (parent == null)
                {
                    parent = deletedItem.UndoData.LastParent as ExternallyReferencedLevel;
                }
                else
                {
                    parent.AddChildLevelWithoutMakingDirty(revertedItem, deletedItem.UndoData.NextSibling);
                }

                deletedItem.UndoData.Clear(parent);
            }
            else
            {
                Logging.Logger.Debug("Revert:  user deleted item not found in DeletedItems list" + revertedItem);
            }
        }

        /// <summary>
        /// GetExistingItem is called with the Id of the conflicting item.
        /// Retrieves the template region from WorkingData.
        /// </summary>
        /// <param name="id">
        /// A <see cref="System.Guid"/> representing the id of the object to revert.
        /// </param>
        protected override ExternallyReferencedLevel GetExistingItem(Guid id)
        {
            FormatTemplateRegion region = WorkingData.FindRegion(id);

            if (region == null)
            {
                Logging.Logger.Warn(string.Format("GetExistingItem: cannot find existing item with id {0}", id));
            }

            return region;
        }

        /// <summary>
        /// Order matters: the identity map is updated first, so the steps that follow see the
        /// reverted region.
        /// </summary>
        protected override void CleanupAfterRevert(ExternallyReferencedLevel revertedItem)
        {
            IdentityMap.UpdateItem(revertedItem);
            RevertScheduledContents(revertedItem);
            ClearDescendantsFromDeletedItems(revertedItem);
        }

        #endregion Protected Methods
    }
}
