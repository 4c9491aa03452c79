using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;

namespace ContentManager.Services.WorkflowManagement
{
    /// <summary>
    /// A <see cref="WorkflowManager"/> subclass for working with <see cref="SignAppConfiguration"/> workflows.
    /// </summary>
    public class SignAppCfgWorkflowManager : WorkflowManager
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SignAppCfgWorkflowManager"/> class with the specified parameters.
        /// </summary>
        /// <param name="workingData">Working data object for the session.</param>
        /// <param name="dataHelper">Data helper.</param>
        /// <param name="notificationService">Notification Service</param>
        /// <param name="directoryLookupHelper">Directory Lookup Helper</param>
        public SignAppCfgWorkflowManager(WorkingDataSet workingData, IDataProviderHelper dataHelper, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper)
            : base(workingData, dataHelper, notificationService, directoryLookupHelper)
        {

        }

        #endregion

        #region Base class overrides

        /// <inheritdoc />
        protected override void HandleApprovedItem(IWorkflowItem item)
        {
            // A sign app configuration is its own working copy: the pending values live in
            // WorkingParameters on the same object, not in a separate item.
            item.WorkflowStatus = ApprovalStatus.Approved;
            item.WorkflowInfo = null;

            // If this is a working copy, apply to original item
            if (!item.IsOriginalItem)
            {
                SignAppConfiguration config = (SignAppConfiguration)item;

                // Approval promotes the working parameters to the live parameters.
                config.Parameters = config.WorkingParameters;

                item.RelatedItemId = Guid.Empty;
                // The object becomes the original again because no separate copy exists to delete.
                item.IsOriginalItem = true;

                // Remove working copy
                config.DeleteWorkingCopy();
            }
        }

        /// <inheritdoc />
        protected override void UpdateItem(IWorkflowItem item)
        {
            // The work is done on the parent sign app and scheduled sign app, so don't do anything here
        }

        /// <inheritdoc />
        protected override void CheckWorkflowItemType(IWorkflowItem item)
        {
            if (!(item is SignAppConfiguration))
            {
                throw new ArgumentException("Incorrect type for workflow operation.", "item");
            }
        }

        /// <inheritdoc />
        protected override IWorkflowItem CreateWorkingCopyInternal(IWorkflowItem originalItem)
        {
            SignAppConfiguration config = (SignAppConfiguration)originalItem;
            // This returns the same object, so CreateWorkingCopy in the base marks this object
            // itself as a working copy, with its RelatedItemId set to its own UniqueId.
            config.CreateWorkingCopy();
            return config;
        }

        /// <inheritdoc />
        protected override void CommitWorkingCopyInternal(IWorkflowItem workingCopy)
        {
            // Do nothing here since no need to add anything to the database or add any object references
        }

        /// <inheritdoc />
        protected override void RevertToApprovedInternal(IWorkflowItem item)
        {
            SignAppConfiguration config = (SignAppConfiguration)item;
            config.DeleteWorkingCopy();
            // Unlike Content, the status is reset here because the reverted item is the original
            // itself.
            item.WorkflowStatus = ApprovalStatus.Approved;
        }

        #endregion

        #region Workflow settings config helpers

        /// <inheritdoc />
        /// <remarks>
        /// Override to handle the workflow configuration for either a <see cref="SignApp"/> or a <see cref="ScheduledSignApp"/>.
        /// </remarks>
        protected override string EffectiveWorkflowConfiguration(IWorkflowItem item)
        {
            // The workflow configuration always comes from the owning SignApp's configuration.
            // Null means no owner was found, and ConfigurationForName then gets null.
            SignAppConfiguration cfg = (SignAppConfiguration)item;
            string wfConfig = null;

            // Look at either the SignApp's configuration or its associated ScheduledSignApp, depending on the parent type
            if (cfg.Parent is SignApp)
            {
                wfConfig = base.EffectiveWorkflowConfiguration(item);
            }
            else if (cfg.Parent is ScheduledSignApp)
            {
                ScheduledSignApp ssa = (ScheduledSignApp)cfg.Parent;
                if (ssa.App != null)
                {
                    wfConfig = base.EffectiveWorkflowConfiguration(ssa.App.Configuration);
                }
            }
            // If a channel configuration, find the associated SSA and App
            else if (item is ChannelSignAppConfiguration)
            {
                ChannelSignAppConfiguration ccfg = (ChannelSignAppConfiguration)item;
                // A channel configuration has no usable parent, so the scheduled item is looked up
                // by id.
                ScheduledSignApp ssa = DataHelper.FindScheduledItem(ccfg.ScheduledSignAppId) as ScheduledSignApp;
                if (ssa != null && ssa.App != null)
                {
                    wfConfig = base.EffectiveWorkflowConfiguration(ssa.App.Configuration);
                }
            }
            return wfConfig;
        }

        #endregion

    }
}
