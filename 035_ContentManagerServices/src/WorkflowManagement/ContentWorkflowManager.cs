using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using static Logging;

namespace ContentManager.Services.WorkflowManagement
{
    /// <summary>
    /// A <see cref="WorkflowManager"/> subclass for working with <see cref="Content"/> workflows.
    /// </summary>
    public class ContentWorkflowManager : WorkflowManager
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentWorkflowManager"/>.
        /// </summary>
        /// <param name="workingData">Working data object for the session.</param>
        /// <param name="dataHelper">Data helper.</param>
        /// <param name="notificationService">Notification Service</param>
        /// <param name="directoryLookupHelper">Directory Lookup Helper</param>
        public ContentWorkflowManager(WorkingDataSet workingData, IDataProviderHelper dataHelper, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper)
            : base(workingData, dataHelper, notificationService, directoryLookupHelper)
        {

        }

        #endregion

        #region Base class overrides

        /// <inheritdoc />
        protected override void UpdateItem(IWorkflowItem item)
        {
            // Only the content itself is updated; workflow status and WorkflowInfo changes set by
            // the caller are saved along with it.
            DataHelper.UpdateContent((Content)item);
        }

        /// <inheritdoc />
        protected override void HandleApprovedItem(IWorkflowItem item)
        {
            // Status and WorkflowInfo are set first, so that originalItem.Assign(item) below
            // copies the approved state onto the original.
            item.WorkflowStatus = ApprovalStatus.Approved;
            item.WorkflowInfo = null;

            // If this is a working copy, apply to original item
            if (!item.IsOriginalItem)
            {
                Content originalItem = DataHelper.FindContent(item.RelatedItemId);
                Content workingCopy = item as Content;

                // If either lookup fails, the working copy stays in place and is only logged, so
                // the approval has no effect on the original.
                if (originalItem != null && workingCopy != null)
                {
                    // Move original item to new parent category if needed
                    if (originalItem.Parent != workingCopy.Parent)
                    {
                        // The original is moved to the working copy's parent, so a category change
                        // made on the working copy survives approval.
                        if (originalItem.Parent is ContentCategory)
                        {
                            (originalItem.Parent as ContentCategory).RemoveContent(originalItem);
                        }
                        if (workingCopy.Parent is ContentCategory)
                        {
                            (workingCopy.Parent as ContentCategory).AddContent(originalItem);
                        }
                    }

                    // Move ACL from working copy to original item, if required
                    var acl = DataHelper.FindAclForLevel(workingCopy);
                    // The ACL is detached from the working copy before being re-keyed, so the
                    // working copy is never left holding an ACL whose LevelId points at the
                    // original.
                    if (acl != null)
                    {
                        DataHelper.SetAclForEntity(workingCopy, null);
                        acl.LevelId = originalItem.UniqueId;
                    }
                    // This runs even when acl is null, so an original with no ACL on the working
                    // copy ends up with none.
                    DataHelper.SetAclForEntity(originalItem, acl);

                    // Apply the working copy to the original item, to preserve object references
                    originalItem.Assign(item);

                    // Remove and delete the working copy
                    DeleteWorkingCopy(workingCopy, originalItem);
                }
                else
                {
                    Logging.Logger.ErrorFormat("Unable to apply working copy: item={0} originalItem={1}.",
                        workingCopy == null ? "null" : workingCopy.ToString(),
                        originalItem == null ? "null" : originalItem.ToString());
                }
            }
            // Otherwise, normal update operation (no need for object re-assignment)
            else
            {
                UpdateItem(item);
            }
        }

        /// <inheritdoc />
        protected override void CheckWorkflowItemType(IWorkflowItem item)
        {
            if (!(item is Content))
            {
                throw new ArgumentException("Incorrect type for workflow operation.", "item");
            }
        }

        /// <inheritdoc />
        protected override IWorkflowItem CreateWorkingCopyInternal(IWorkflowItem originalItem)
        {
            return WorkingData.CreateContentCopy((Content)originalItem);
        }

        /// <inheritdoc />
        protected override void CommitWorkingCopyInternal(IWorkflowItem workingCopy)
        {
            // Add the item to the data helper and add working copy to original item's parent category
            Content wc = (Content)workingCopy;
            Content originalItem = DataHelper.FindContent(workingCopy.RelatedItemId);
            if (originalItem != null)
            {
                // This shouldn't happen
                if (WorkflowUtils.HasWorkingCopy(originalItem))
                {
                    throw new InvalidOperationException(string.Format("Working copy already exists for {0}.", originalItem));
                }
                // set before adding it to the database (for designer purposes)
                if (!originalItem.IsOriginalItem)
                {
                    originalItem.IsOriginalItem = true;
                }
                // The original points at the working copy and the working copy points back through
                // RelatedItemId, so each can be found from the other. The link is set before
                // AddContent so it is in place when the copy is stored.
                originalItem.RelatedItemId = workingCopy.UniqueId;
                DataHelper.AddContent(wc);

                // The copy goes into the original's category, not its own parent, so both appear
                // side by side.
                ContentCategory category = originalItem.Parent as ContentCategory;
                if (category != null)
                {
                    category.AddContent(wc);
                }
            }
        }

        /// <inheritdoc />
        protected override void RevertToApprovedInternal(IWorkflowItem item)
        {
            if (!item.IsOriginalItem)
            {
                Content originalItem = DataHelper.FindContent(item.RelatedItemId);
                Content workingCopy = (Content)item;
                if (originalItem != null)
                {
                    // When the original is missing, nothing is deleted and the working copy stays.
                    DeleteWorkingCopy(workingCopy, originalItem);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Undoes CommitWorkingCopyInternal: it removes the copy from its category, deletes it, and
        /// clears the original's link, so HasWorkingCopy no longer sees one.
        /// </summary>
        private void DeleteWorkingCopy(Content workingCopy, Content originalItem)
        {
            // Remove from parent category
            if (workingCopy.Parent is ContentCategory)
            {
                (workingCopy.Parent as ContentCategory).RemoveContent(workingCopy);
            }

            // Delete from database (remove from content collection and remove location associations as needed)
            DataHelper.DeleteItem(workingCopy);

            // Remove working copy assoc from original item
            originalItem.WorkflowInfo = null;
            // Guid.Empty marks "no working copy" for the original.
            originalItem.RelatedItemId = Guid.Empty;
        }

        #endregion

    }
}
