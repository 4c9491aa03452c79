using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ZALVATRO.CmCpWebShared;
using static Logging;

namespace ContentManager.Services.WorkflowManagement
{
    /// <summary>
    /// Base class for managing <see cref="IWorkflowItem"/> objects. Handles workflow operations and 
    /// sending notifications. This class also provides access to the <see cref="WorkingDataSet"/>. 
    /// </summary>
    public abstract class WorkflowManager
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowManager"/> class with the specified parameters.
        /// </summary>
        /// <param name="workingData">Working data object for the session.</param>
        /// <param name="dataHelper">Data helper.</param>
        /// <param name="notificationService">Notification service to be used by this manager.</param>
        /// <param name="directoryLookupHelper">The shared directory lookup helper to use.</param>
        public WorkflowManager(WorkingDataSet workingData, IDataProviderHelper dataHelper, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper)
        {
            // Only dataHelper is required. The other services fall back to defaults, and a null
            // workingData instead fails later in CheckWorkflowItemAndState.
            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            WorkingData = workingData;
            DataHelper = dataHelper;
            NotificationSvc = notificationService ?? new NotificationService();
            DirectoryLookupHelper = directoryLookupHelper ?? new ActiveDirectoryLookupHelper();
        }

        #endregion

        #region Workflow operations

        /// <summary>
        /// Request approval of the specified item. This puts the item into the <see cref="ApprovalStatus.ApprovalPending"/> state.
        /// </summary>
        /// <param name="item">The item for which to request approval.</param>
        /// <param name="comments">Comments regarding the approval request.</param>
        public void RequestApproval(IWorkflowItem item, string comments)
        {
            // With workflow disabled, every operation is a silent no-op. Return values are false
            // or null.
            if (!Settings.WorkflowEnabled)
            {
                return;
            }

            // false: a first request is allowed with no WorkflowInfo yet.
            CheckWorkflowItemAndState(item, false);

            // Make sure user has access
            if (!WorkflowPermissionsManager.CanRequestApproval(item, DataHelper))
            {
                throw new InvalidOperationException("User does not have permission to request approval or the item is not editable.");
            }

            // Set the status to "Pending" - done in the overall operation in the case of a new Workflow object
            item.WorkflowStatus = ApprovalStatus.ApprovalPending;

            // Create the Workflow object if necessary (based on default configuration if item doesn't have one), 
            // call RequestApproval() to signify that approval has been requested (changes the status and adds a document)
            WorkflowSettings wfSettings = Settings.WorkflowSettingsConfig;
            string effectiveConfig = EffectiveWorkflowConfiguration(item);
            // An existing WorkflowInfo is reused, so a re-request after rejection keeps its
            // history. The configuration is only read when a new Workflow is created.
            Workflow wfInfo = item.WorkflowInfo ?? new Workflow(wfSettings.ConfigurationForName(effectiveConfig));
            wfInfo.RequestApproval(DataHelper.User, comments);
            // The event is recorded after the assignment because AddMostRecentWorkflowEvent reads
            // the item's current WorkflowInfo.
            item.WorkflowInfo = wfInfo; // need to assign it in case it was null
            WorkingData.AddMostRecentWorkflowEvent(item);

            // Send the notification e-mail
            GenerateAndSendNotificationMessage(item, wfSettings, WorkflowMessageType.ApprovalRequested);
        }

        /// <summary>
        /// Reject the specified item. This is done when the user has manager permissions on the item and
        /// does not approve the requested change. The item is put into the <see cref="ApprovalStatus.Rejected"/> state.
        /// </summary>
        /// <param name="item">The item to reject.</param>
        /// <param name="comments">Comments regarding the rejection.</param>
        public void RejectItem(IWorkflowItem item, string comments)
        {
            if (!Settings.WorkflowEnabled)
            {
                return;
            }

            CheckWorkflowItemAndState(item);

            // Make sure user has access
            if (!WorkflowPermissionsManager.CanApproveOrRejectItem(item, DataHelper))
            {
                throw new InvalidOperationException("User does not have permissions or the item does not have correct status for this operation.");
            }

            // Update the Workflow object and this item's WorkflowMode, and save it to the database
            item.WorkflowInfo.Reject(DataHelper.User, comments);
            // Notification comes after the event is recorded and before the status change, so
            // e-mail templates see the rejection but not yet the status.
            WorkingData.AddMostRecentWorkflowEvent(item);

            // Send the notification e-mail
            GenerateAndSendNotificationMessage(item, Settings.WorkflowSettingsConfig, WorkflowMessageType.Rejected);

            // Set workflow status - only do this last since it triggers a PropertyChanged event (database might not be updated yet if done earlier)
            item.WorkflowStatus = ApprovalStatus.Rejected;

            // Save any other changes
            UpdateItem(item);
        }

        /// <summary>
        /// Automatically approve the specified item. This can be called if the user has self-approval
        /// capabilities. The item is put into the <see cref="ApprovalStatus.Approved"/> state.
        /// </summary>
        /// <param name="item">The item to auto-approve.</param>
        public bool AutoApproveItem(IWorkflowItem item)
        {
            if (!Settings.WorkflowEnabled)
            {
                return false;
            }

            // Self-approval goes through request and approval in one step, so it also needs no
            // prior WorkflowInfo.
            CheckWorkflowItemAndState(item, false);

            // Make sure user has self-approval capabilities
            if (!WorkflowPermissionsManager.CanSelfApprove(item, DataHelper))
            {
                throw new InvalidOperationException("User does not have permissions or the item does not have correct status for this operation.");
            }

            // Set up workflow object
            WorkflowSettings wfSettings = Settings.WorkflowSettingsConfig;
            string effectiveConfig = EffectiveWorkflowConfiguration(item);
            Workflow wfInfo = item.WorkflowInfo ?? new Workflow(wfSettings.ConfigurationForName(effectiveConfig));
            // A request is recorded with empty comments so the history shows a request before the
            // automatic approval.
            wfInfo.RequestApproval(DataHelper.User, string.Empty);
            item.WorkflowInfo = wfInfo;

            // Auto approve
            wfInfo.AutoApprove(DataHelper.User);
            WorkingData.AddMostRecentWorkflowEvent(item);
            HandleApprovedItem(item);

            // No e-mail is sent in this case
            return true;
        }

        /// <summary>
        /// Approve the specified item. This is done when the user has manager permissions on the item and
        /// wants to approves the requested change. The item is put into the <see cref="ApprovalStatus.Approved"/> state.
        /// </summary>
        /// <param name="item">The item to approve.</param>
        /// <param name="comments">Comments regarding the approval.</param>
        public bool ApproveItem(IWorkflowItem item, string comments)
        {
            bool approved = false;
            if (!Settings.WorkflowEnabled)
            {
                return approved;
            }

            CheckWorkflowItemAndState(item);

            // Make sure user has access
            if (!WorkflowPermissionsManager.CanApproveOrRejectItem(item, DataHelper))
            {
                throw new InvalidOperationException("User does not have permissions or the item does not have correct status for this operation.");
            }

            // Mark approved (will return whether selections were resolved; if there are no selections, this change will take effect)
            bool selectionsResolved = item.WorkflowInfo.Approve(DataHelper.User, comments);
            WorkingData.AddMostRecentWorkflowEvent(item);

            // Update the status and save changes to database if workflow is complete
            if (selectionsResolved)
            {
                // Send e-mail notification
                GenerateAndSendNotificationMessage(item, Settings.WorkflowSettingsConfig, WorkflowMessageType.ApprovedFinal);
                // The e-mail goes out before HandleApprovedItem, which clears WorkflowInfo and,
                // for Content, may delete the working copy that the templates refer to.
                HandleApprovedItem(item);

                approved = true;
            }
            else
            {
                // Step in process was approved but the workflow requires more selections
                GenerateAndSendNotificationMessage(item, Settings.WorkflowSettingsConfig, WorkflowMessageType.ApprovedInterim);
            }
            return approved;
        }

        /// <summary>
        /// Cancel the specified approval request. This is done by the creator of the workflow request
        /// before the workflow has been approved or rejected. The item is put into a temporary state 
        /// that represents the state before the request, which is <see cref="ApprovalStatus.New"/>
        /// for normal items and <see cref="ApprovalStatus.Revised"/> for working copies.
        /// </summary>
        /// <param name="item">The item to cancel the workflow request for.</param>
        /// <param name="comments">Comments regarding the cancellation request.</param>
        public void CancelApprovalRequest(IWorkflowItem item, string comments)
        {
            if (!Settings.WorkflowEnabled)
            {
                return;
            }

            CheckWorkflowItemAndState(item);

            // Make sure user has access
            if (!WorkflowPermissionsManager.CanCancelApprovalRequest(item, DataHelper))
            {
                throw new InvalidOperationException("User does not have permissions or the item does not have correct status for this operation.");
            }

            item.WorkflowInfo.Cancel(DataHelper.User, comments);
            WorkingData.AddMostRecentWorkflowEvent(item);

            // Send the notification e-mail
            GenerateAndSendNotificationMessage(item, Settings.WorkflowSettingsConfig, WorkflowMessageType.Canceled);

            // Set the status - only do this last since it triggers a PropertyChanged event (database might not be updated yet if done earlier)
            item.WorkflowStatus = item.IsOriginalItem ? ApprovalStatus.New : ApprovalStatus.Revised;
            // Clearing WorkflowInfo means the next request starts a new Workflow from the current
            // configuration.
            item.WorkflowInfo = null;

            // Save any other changes
            UpdateItem(item);
        }

        #endregion

        #region Revert and working copy handling

        /// <summary>
        /// Revert the given item to approved state. This is done when discarding a working copy.
        /// </summary>
        /// <param name="item">The item to return to approved state.</param>
        public void RevertToApproved(IWorkflowItem item)
        {
            if (!Settings.WorkflowEnabled)
            {
                return;
            }
            // Reverting does not require an active workflow.
            CheckWorkflowItemAndState(item, false);
            RevertToApprovedInternal(item);
        }

        /// <summary>
        /// Creates a working copy of the given item for applying changes while in the 
        /// <see cref="ApprovalStatus.Approved"/> state. Note that this only creates the 
        /// object - it does not add the working copy to the database. To add the working 
        /// copy to the database, use the <see cref="CommitWorkingCopy"/> method.
        /// </summary>
        /// <param name="originalItem">The item to copy.</param>
        /// <returns>The working copy.</returns>
        public IWorkflowItem CreateWorkingCopy(IWorkflowItem originalItem)
        {
            if (!Settings.WorkflowEnabled)
            {
                return null;
            }

            // Validate item
            CheckWorkflowItemAndState(originalItem, false);
            if (WorkflowUtils.HasWorkingCopy(originalItem))
            {
                // This should not happen
                throw new InvalidOperationException(string.Format("Working copy already exists for {0}.", originalItem));
            }

            // Create working copy
            IWorkflowItem workingCopy = CreateWorkingCopyInternal(originalItem);

            // Mark it as a working copy (will be held in this state until it is either approved or discarded)
            workingCopy.WorkflowStatus = ApprovalStatus.Revised;
            // These fields are set after CreateWorkingCopyInternal so they override whatever the
            // copy inherited from the original.
            workingCopy.RelatedItemId = originalItem.UniqueId;
            workingCopy.IsOriginalItem = false;
            workingCopy.WorkflowInfo = null;

            return workingCopy;
        }

        /// <summary>
        /// Commits a newly created working copy - this will add the working copy to the database and 
        /// perform any other actions required for using it.      
        /// </summary>
        /// <param name="workingCopy">The item to begin using as a working copy</param>
        public void CommitWorkingCopy(IWorkflowItem workingCopy)
        {

            if (!Settings.WorkflowEnabled)
            {
                return;
            }
            CheckWorkflowItemAndState(workingCopy, false);
            // Order matters: CreateWorkingCopy must be called first, because the subclass relies
            // on RelatedItemId to find the original.
            CommitWorkingCopyInternal(workingCopy);
        }

        #endregion

        #region Private helpers

        private void GenerateAndSendNotificationMessage(IWorkflowItem item, WorkflowSettings wfSettings, WorkflowMessageType wfMessage)
        {
            // This guard only matters if a subclass clears the service; the constructor always
            // supplies one.
            if (NotificationSvc == null)
            {
                Logging.Logger.Error("Notification service was not set up - no e-mail was sent.");
                return;
            }
            // Send the e-mail
            if (wfSettings.NotificationConfigured)
            {
                SmtpConnectionProperties props = wfSettings.NotificationConnectionProperties;
                string fromAddress = props.SourceEmailAddress;
                IEnumerable<string> toAddresses = WorkflowUtils.ToAddresses(item, DataHelper, wfMessage, DirectoryLookupHelper);
                // Recipients are sent as one comma-separated string, for example "a@x,b@y".
                string strToAddresses = string.Join(",", toAddresses);
                if (toAddresses.Any())
                {
                    // Generate and send a notification message
                    string subject = wfSettings.SubjectForMessageType(wfMessage);
                    string body = wfSettings.BodyForMessageType(wfMessage);
                    string finalSubject = WorkflowUtils.ReplaceTokensInTemplate(item, subject, DataHelper);
                    string finalBody = WorkflowUtils.ReplaceTokensInTemplate(item, body, DataHelper);
                    NotificationMessage message = new NotificationMessage(props, fromAddress, strToAddresses, finalSubject, finalBody);
                    NotificationSvc.SendMessage(message);

                    Logging.Logger.InfoFormat("E-mail sent to the following addresses: {0}.", strToAddresses);
                }
                else
                {
                    Logging.Logger.WarnFormat("No e-mail was sent because no destination e-mail addresses were found.");
                }
            }

        }

        #endregion

        #region Settings helpers

        /// <summary>
        /// Returns the name of the effective workflow configuration for the given item.
        /// </summary>
        /// <param name="item">The item to return the effective workflow configuration for.</param>
        /// <returns>The workflow configuration name.</returns>
        protected virtual string EffectiveWorkflowConfiguration(IWorkflowItem item)
        {
            return WorkflowUtils.EffectiveWorkflowConfiguration(item, DataHelper);
        }

        #endregion

        #region Private and protected members/properties

        /// <summary>
        /// Every public operation calls this check first. checkForNullWorkflowInfo=false is used
        /// where an operation may start a new workflow.
        /// </summary>
        private void CheckWorkflowItemAndState(IWorkflowItem item, bool checkForNullWorkflowInfo = true)
        {
            if (WorkingData == null)
            {
                throw new Exception("Not initialized");
            }
            CheckWorkflowItemType(item);
            if (checkForNullWorkflowInfo && item.WorkflowInfo == null)
            {
                throw new InvalidOperationException("Workflow operations cannot be called if WorkflowInfo is null.");
            }
        }

        /// <summary>
        /// Updates the given <see cref="IWorkflowItem"/> in the database. This method is called on the following events:
        /// <list type="bullet">
        /// <item><description>If a request is rejected</description></item>
        /// <item><description>If an approval request is cancelled</description></item>
        /// </list>
        /// </summary>
        /// <param name="item">The item to update in the database.</param>
        protected abstract void UpdateItem(IWorkflowItem item);

        /// <summary>
        /// Performs additional handling required when an item is approved.
        /// </summary>
        /// <param name="item">The approved item.</param>
        protected abstract void HandleApprovedItem(IWorkflowItem item);

        /// <summary>
        /// Checks the given <see cref="IWorkflowItem"/> to ensure that it can be handled by this service instance. 
        /// Each <c>WorkflowManager</c> subclass must support a certain type of item.
        /// </summary>
        /// <param name="item">The item to check.</param>
        protected abstract void CheckWorkflowItemType(IWorkflowItem item);

        /// <summary>
        /// Performs the work of creating a copy of the given item based on the subclass type.
        /// </summary>
        /// <param name="originalItem">The item to copy.</param>
        /// <returns>The working copy.</returns>
        protected abstract IWorkflowItem CreateWorkingCopyInternal(IWorkflowItem originalItem);

        /// <summary>
        /// Performs additional handling to commit a newly created working copy based on the subclass type. 
        /// This will often involve adding the workflow item to the database and assigning it to the appropriate
        /// location (e.g., a <see cref="ContentCategory"/>).
        /// </summary>
        /// <param name="workingCopy">The working copy to commit.</param>
        protected abstract void CommitWorkingCopyInternal(IWorkflowItem workingCopy);

        /// <summary>
        /// Performs additional handling to revert the given item to approved state, based on the subclass type.
        /// </summary>
        /// <param name="item">The item to revert to approved state.</param>
        protected abstract void RevertToApprovedInternal(IWorkflowItem item);

        /// <summary>
        /// Gets the <see cref="IDataProviderHelper"/> to use within this class.
        /// </summary>
        protected IDataProviderHelper DataHelper { get; private set; }

        /// <summary>
        /// Gets the working data for this session.
        /// </summary>
        protected WorkingDataSet WorkingData { get; private set; }

        private IDirectoryLookupHelper DirectoryLookupHelper { get; set; }
        private INotificationService NotificationSvc { get; set; }

        /// <summary>
        /// Without a data helper, defaults are read from a new DatabaseSettings, which is recreated
        /// on every access.
        /// </summary>
        private DatabaseSettings Settings => DataHelper?.Settings ?? new DatabaseSettings();

        #endregion

    }
}
