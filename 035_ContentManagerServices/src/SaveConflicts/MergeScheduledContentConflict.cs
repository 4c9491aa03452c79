using System;

using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts
{
    /// <summary>
    /// Encapsulates resolution of conflicts between
    /// user and database data for scheduled items.
    /// </summary>
    public class MergeScheduledContentConflict : MergeNetworkTreeContainerItemConflict
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the MergeScheduledContentConflict class.
        /// </summary>
        /// <param name="session">
        /// A <see cref="MergeSaveConflictsSession"/> representing the
        /// instance to use for session data.
        /// </param>
        public MergeScheduledContentConflict(MergeSaveConflictsSession session)
            : base(session)
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Locates the live copy of a reverted child so the base class can reuse it. Only scheduled
        /// items are looked up here; any other child type yields null.
        /// </summary>
        protected override ExternallyReferencedLevel FindExistingChild(ILevel revertedChild)
        {
            ExternallyReferencedLevel childLevel = null;
            System.Guid uniqueId = revertedChild.UniqueId;

            if (revertedChild is ScheduledContent)
            {
                childLevel = WorkingData.FindScheduledItem(uniqueId);
            }

            return childLevel;
        }

        /// <summary>
        /// Reports the id of the sibling that follows the reverted child, so it can be reinserted
        /// at the same position. Returns false and Guid.Empty unless both the container and the
        /// child are scheduled content.
        /// </summary>
        protected override bool GetNextSiblingId(ExternallyReferencedLevel container,
                                                 ILevel revertedChild,
                                                 out Guid nextSiblingId)
        {
            bool retVal = false;

            nextSiblingId = Guid.Empty;
            ScheduledContent parentConetntFolder = container as ScheduledContent;

            if (((parentConetntFolder != null) &&
                 (revertedChild is ScheduledContent)))
            {
                retVal = GetChildNeighborIds(parentConetntFolder.ScheduledContents, revertedChild, out nextSiblingId);
            }

            return retVal;
        }

        /// <summary>
        /// GetExistingItem is called with the Id of the conflicting item.
        /// Retrieves the scheduled item from WorkingData.
        /// </summary>
        /// <param name="id">
        /// A <see cref="System.Guid"/> representing the id of the object to revert.
        /// </param>
        protected override ExternallyReferencedLevel GetExistingItem(Guid id)
        {
            // A missing item is logged and returned as null rather than thrown, leaving the caller
            // to skip the revert.
            ScheduledContent scheduledContent = WorkingData.FindScheduledItem(id);

            if (scheduledContent == null)
            {
                Logging.Logger.Warn(string.Format("RevertExistingItem: cannot find existing item with id {0}", id));
            }

            return scheduledContent;
        }
        #endregion Protected Methods
    }
}
