/*
 * Static helpers that answer workflow questions about items: whether an item is editable or in
 * approval, who requested or approves it, and whether whole content, app or schedule trees are new
 * or approved. The configuration name for an item comes from walking its ancestors for the first
 * non-blank IWorkflowConfigurationSource value, falling back to the settings' root name.
 * Auto-approval and approver lookups then feed that name into
 * WorkflowSettings.ConfigurationForName. For notifications, ToAddresses picks recipient ids by
 * message type and resolves them to e-mail addresses, while ReplaceTokensInTemplate fills the
 * subject or body tokens from the item's Workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using static Logging;
using WorkflowPermissionsManager = ContentManager.DataModel.Security.WorkflowPermissionsManager;

namespace ContentManager.DataModel
{
    public static class WorkflowUtils
    {
        /// <summary>
        /// Rejected appears both here and in IsInWorkflow, so a rejected item is editable while
        /// still counting as in workflow.
        /// </summary>
        public static bool HasEditableWorkflowStatus(IWorkflowItem wfItem)
        {
            return (wfItem.WorkflowStatus == ApprovalStatus.Revised)
                || (wfItem.WorkflowStatus == ApprovalStatus.New)
                || (wfItem.WorkflowStatus == ApprovalStatus.Rejected);
        }

        public static bool IsInWorkflow(IWorkflowItem wfItem)
        {
            return (wfItem.WorkflowStatus == ApprovalStatus.ApprovalPending)
                || (wfItem.WorkflowStatus == ApprovalStatus.Rejected);
        }

        public static bool IsRequestor(IWorkflowItem wfItem, User user)
        {
            // False when the item has no workflow or the user is null, instead of throwing.
            return (wfItem.WorkflowInfo != null) && (user != null) && (wfItem.WorkflowInfo.RequestorId == user.UniqueId);
        }

        public static bool IsApprover(IWorkflowItem wfItem, User user)
        {
            return (wfItem.WorkflowInfo != null) && (wfItem.WorkflowInfo.IsCurrentApprover(user));
        }

        public static bool IsAnyApprover(IWorkflowItem wfItem, User user, IDataLookupHelper dataHelper)
        {
            Workflow workflow = wfItem.WorkflowInfo;
            // An item not yet submitted has no Workflow, so a temporary one is built from its
            // effective configuration so that that configuration's approvers can be checked.
            if (wfItem.WorkflowInfo == null)
            {
                var settings = dataHelper.Settings.WorkflowSettingsConfig;
                var configName = WorkflowUtils.EffectiveWorkflowConfiguration(wfItem, dataHelper);
                workflow = new Workflow(settings.ConfigurationForName(configName));
            }

            return workflow.IsAnyApprover(user);
        }

        public static bool IsApprover(User user, IDataLookupHelper dataHelper)
        {
            bool result = false;
            var settings = dataHelper.Settings.WorkflowSettingsConfig;
            if (settings != null)
            {
                // True when the user's id appears in the approver list of any configuration; false
                // when no workflow settings exist.
                result = settings.Configurations.Any(x => x.WorkflowApproverIds.Contains(user.UniqueId));
            }

            return result;
        }

        public static bool HasWorkingCopy(IWorkflowItem wfItem)
        {
            // An original item with a non-empty RelatedItemId has a linked working copy.
            return wfItem.IsOriginalItem && (wfItem.RelatedItemId != Guid.Empty);
        }

        public static Guid OriginalItemUniqueId(IWorkflowItem wfItem)
        {
            // For a working copy, RelatedItemId points back to the original, so either kind of
            // item yields the original's id.
            return wfItem.IsOriginalItem ? wfItem.UniqueId : wfItem.RelatedItemId;
        }

        public static bool ContentIsApprovedRecursive(Content item)
        {
            bool approved = false;
            // A category's own status is ignored: it counts as approved only when every Content
            // child is, recursively. Non-Content nodes are skipped, and an empty category yields
            // true.
            if (item is ContentCategory)
            {
                approved = item.Nodes
                    .Where(child => (child is Content)).Select(child => (Content)child)
                    .All(child => ContentIsApprovedRecursive(child));
            }
            else
            {
                approved = item.WorkflowStatus == ApprovalStatus.Approved;
            }

            return approved;
        }

        public static bool ContentIsNewOrApprovedRecursive(Content content)
        {
            bool approved = false;
            // Same traversal as ContentIsApprovedRecursive, but a leaf also passes when its status
            // is New.
            if (content is ContentCategory)
            {
                approved = content.Nodes
                    .Where(x => x is Content).Select(x => (Content)x)
                    .All(x => ContentIsNewOrApprovedRecursive(x));
            }
            else
            {
                approved = IsNewOrApprovedStatus(content);
            }

            return approved;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: the app's own configuration, then
        /// each scheduled occurrence's configuration, then every per-channel or per-machine
        /// configuration keyed by an occurrence id.
        /// </summary>
        public static bool AppConfigurationIsNewOrApproved(SignApp app, bool checkScheduledOccurrences, IDataLookupHelper dataHelper)
        {
            bool approved = false;
            approved = IsNewOrApprovedStatus(app.Configuration);
            if (approved && checkScheduledOccurrences)
            {
                var scheduledOccurrences = dataHelper.FindScheduledOccurrences(app);
                approved = scheduledOccurrences.All(x => IsNewOrApprovedStatus(((ScheduledSignApp)x).Configuration));
                if (approved)
                {
                    var ids = new HashSet<Guid>(scheduledOccurrences.Select(x => x.UniqueId));
                    // An occurrence can carry a separate configuration on each channel or machine;
                    // for example, with occurrence ids {X}, a channel whose
                    // ScheduledAppConfigurations holds X with a Revised configuration makes the
                    // result false.
                    var machinesAndChannels = dataHelper.Company.DescendantChannels.Concat(dataHelper.Company.DescendantMachines);
                    foreach (var item in machinesAndChannels)
                    {
                        foreach (var config in item.ScheduledAppConfigurations)
                        {
                            if (ids.Contains(config.Key))
                            {
                                approved &= IsNewOrApprovedStatus(config.Value);
                                if (!approved) break;
                            }
                        }
                        if (!approved) break;
                    }
                }
            }

            return approved;
        }

        public static bool DescendantAppsAreNewOrApproved(SignAppCategory appCategory, bool checkScheduledOccurrences, IDataLookupHelper dataHelper)
        {
            // Starts true, so a category with no apps and no subcategories passes; apps are
            // checked before subcategories, depth first.
            bool approved = true;
            foreach (SignApp app in appCategory.Apps)
            {
                approved &= AppConfigurationIsNewOrApproved(app, checkScheduledOccurrences, dataHelper);
                if (!approved) break;
            }

            if (approved)
            {
                foreach (SignAppCategory category in appCategory.Categories)
                {
                    approved &= DescendantAppsAreNewOrApproved(category, checkScheduledOccurrences, dataHelper);
                    if (!approved) break;
                }
            }

            return approved;
        }

        public static bool DescendantScheduledAppsAreNewOrApproved(ILevel treeItem)
        {
            bool approved = true;
            var machineOrChannel = treeItem as Channel;
            var scheduledApp = treeItem as ScheduledSignApp;
            bool checkalso = true;
            // A Channel's scheduled configurations are checked first, and its child nodes are
            // checked only if all of those pass.
            if (machineOrChannel != null)
            {
                foreach (var app in machineOrChannel.ScheduledAppConfigurations)
                {
                    approved &= IsNewOrApprovedStatus(app.Value);
                    if (!approved)
                    {
                        checkalso = false;
                        break;
                    }
                }
            }
            else if (scheduledApp != null)
            {
                // A scheduled app is decided by its own configuration alone; its child nodes are
                // not visited.
                approved = IsNewOrApprovedStatus(scheduledApp.Configuration);
                checkalso = false;
            }

            if (checkalso)
            {
                foreach (var child in treeItem.Nodes)
                {
                    approved &= DescendantScheduledAppsAreNewOrApproved(child);
                    if (!approved) break;
                }
            }

            return approved;
        }

        public static string WorkflowConfiguration(this IWorkflowItem wfItem)
        {
            // Null when the item has no Workflow attached.
            return wfItem.WorkflowInfo?.ConfigurationName;
        }

        public static string EffectiveWorkflowConfiguration(IWorkflowItem item, IDataLookupHelper dataHelper)
        {
            // Check for user defined Workflow configuration from the item and item's parent.
            string config = null;
            // The walk begins at the item's parent, so the item's own setting is not consulted.
            // Ancestors that are not configuration sources are skipped while the walk continues
            // upward, and a null item goes straight to the root name.
            var parent = item?.Parent;
            while (parent != null)
            {
                var wfConfigSource = parent as IWorkflowConfigurationSource;
                if (wfConfigSource != null)
                {
                    config = wfConfigSource.WorkflowConfiguration;
                    if (!string.IsNullOrWhiteSpace(config)) break;
                }

                parent = parent.Parent;
            }

            // Check the workflow settings to find the default.
            if (string.IsNullOrWhiteSpace(config))
            {
                config = dataHelper.Settings.WorkflowSettingsConfig.RootConfigurationName;
            }

            return config;
        }

        public static string EffectiveWorkflowConfigForConfigSource(IWorkflowConfigurationSource wfConfigSource, IDataLookupHelper dataHelper)
        {
            // Unlike EffectiveWorkflowConfiguration, this walk starts at the source itself and
            // stops at the first ancestor that is not a configuration source. A null source
            // resolves directly to the root name.
            if (wfConfigSource != null && !(wfConfigSource is ILevel))
            {
                throw new ArgumentException("Argument is of invalid type.", nameof(wfConfigSource));
            }

            // Check for user defined workflow configuration from the config source and config source's parent.
            var config = wfConfigSource?.WorkflowConfiguration;
            if (string.IsNullOrWhiteSpace(config))
            {
                var parent = (wfConfigSource as ILevel)?.Parent;
                while (parent is IWorkflowConfigurationSource parentWfConfigSource)
                {
                    config = parentWfConfigSource.WorkflowConfiguration;
                    if (!string.IsNullOrWhiteSpace(config)) break;

                    parent = parent.Parent;
                }
            }

            // Check the workflow settings to find the default.
            if (string.IsNullOrWhiteSpace(config))
            {
                config = dataHelper.Settings.WorkflowSettingsConfig.RootConfigurationName;
            }
            return config;
        }

        public static bool IsWorkflowConfigurationInUse(IWorkflowConfigurationSource wfConfigSource, string workflowConfiguration)
        {
            return wfConfigSource.IsWorkflowConfigurationInUse(workflowConfiguration);
        }

        public static bool AutoApproveIsEnabled(IWorkflowItem item, IDataLookupHelper dataHelper)
        {
            var effectiveWorkflowConfiguration = EffectiveWorkflowConfiguration(item, dataHelper);
            return AutoApproveIsEnabledForWorkflowConfiguration(dataHelper, effectiveWorkflowConfiguration);
        }

        public static bool AutoApproveIsEnabledForConfigSource(IWorkflowConfigurationSource wfConfigSource, IDataLookupHelper dataHelper)
        {
            var effectiveWorkflowConfiguration = EffectiveWorkflowConfigForConfigSource(wfConfigSource, dataHelper);
            return AutoApproveIsEnabledForWorkflowConfiguration(dataHelper, effectiveWorkflowConfiguration);
        }

        public static bool WorkflowItemIsEditable(IWorkflowItem item, IDataLookupHelper dataHelper)
        {
            // With auto-approve on, anything except ApprovalPending is editable; for example,
            // Approved is editable then but not otherwise, and New, Revised or Rejected are always
            // editable.
            return (AutoApproveIsEnabled(item, dataHelper) && item.WorkflowStatus != ApprovalStatus.ApprovalPending) || HasEditableWorkflowStatus(item);
        }

        public static IEnumerable<string> ToAddresses(IWorkflowItem item, IDataLookupHelper dataHelper, WorkflowMessageType messageType, IDirectoryLookupHelper lookupHelper)
        {
            List<string> results = new List<string>();
            // Returns an empty list when the item has no workflow or no approvers.
            if (item.WorkflowInfo != null && item.WorkflowInfo.ApproverIds.Any())
            {
                Workflow workflow = item.WorkflowInfo;
                List<Guid> approverIds = new List<Guid>();
                Guid currentApproverId = workflow.ApproverIds.First();
                // Recipients by message type: requests, interim approvals and cancellations go to
                // the next approvers; final approval goes to the requestor; rejection goes to the
                // requestor, plus every approver when approval type is Any. Other types get no
                // recipients.
                switch (messageType)
                {
                    case WorkflowMessageType.ApprovalRequested:
                    case WorkflowMessageType.ApprovedInterim:
                    case WorkflowMessageType.Canceled:
                        {
                            approverIds.AddRange(workflow.NextApprovers());
                            break;
                        }

                    case WorkflowMessageType.ApprovedFinal:
                        {
                            approverIds.Add(workflow.RequestorId);
                            break;
                        }

                    case WorkflowMessageType.Rejected:
                        {
                            approverIds.Add(workflow.RequestorId);

                            if ((workflow.ApprovalType == WorkflowApprovalType.Any))
                            {
                                approverIds.AddRange(workflow.ApproverIds);
                            }

                            break;
                        }
                }

                string configurationName = workflow.ConfigurationName;
                var workflowConfig = dataHelper.Settings.WorkflowSettingsConfig.ConfigurationForName(configurationName);
                foreach (Guid approverId in approverIds)
                {
                    User user = null;
                    // The requestor is resolved separately from approvers because approvers are
                    // looked up through the configuration. Addresses are not de-duplicated, so a
                    // requestor who is also an approver under Any can be listed twice.
                    if (approverId == workflow.RequestorId)
                    {
                        user = WorkflowUtils.GetRequestorForId(approverId, workflow, dataHelper);
                    }
                    else
                    {
                        // Approver subjects that are not a User yield no address.
                        user = workflowConfig.GetWorkflowApproverAsSubject(approverId, dataHelper) as User;
                    }

                    // A stored e-mail address is preferred; the directory is queried only for
                    // directory users without one, and only when a lookup helper is supplied.
                    if (user != null && !string.IsNullOrWhiteSpace(user.EmailAddress))
                    {
                        results.Add(user.EmailAddress);
                    }
                    else if (user != null && user.IsActiveDirectoryObject)
                    {
                        if (lookupHelper != null)
                        {
                            var emailAddresss = lookupHelper.GetEmailAddress(user);
                            if (!string.IsNullOrWhiteSpace(emailAddresss))
                            {
                                results.Add(emailAddresss);
                                Logger.DebugFormat("Email address from directory is {0}", emailAddresss);
                            }
                        }
                    }
                }
            }

            return results;
        }

        public static void SetAsNewIndependentItem(IWorkflowItem item)
        {
            // All three entry points reset the item to a standalone original with no Workflow and
            // no related copy, differing only in the status set.
            SetAsIndependentItem(item, ApprovalStatus.New);
        }

        public static void SetAsApprovedIndependentItem(IWorkflowItem item)
        {
            SetAsIndependentItem(item, ApprovalStatus.Approved);
        }

        public static void SetAsRevisedIndependentItem(IWorkflowItem item)
        {
            SetAsIndependentItem(item, ApprovalStatus.Revised);
        }

        #region Helper methods

        private static bool AutoApproveIsEnabledForWorkflowConfiguration(IDataLookupHelper dataHelper, string workflowConfigName)
        {
            // ConfigurationForName falls back to the first configuration, so an unknown name still
            // picks up that configuration's auto-approval flag.
            var workflowConfig = dataHelper.Settings.WorkflowSettingsConfig.ConfigurationForName(workflowConfigName);
            return WorkflowPermissionsManager.CanSelfApprove(dataHelper) && workflowConfig.IsAutoSelfApprovalEnabled;
        }

        private static void SetAsIndependentItem(IWorkflowItem item, ApprovalStatus status)
        {
            // The four fields are reset together so that HasWorkingCopy and OriginalItemUniqueId
            // see a plain original item afterwards.
            item.WorkflowStatus = status;
            item.WorkflowInfo = null;
            item.RelatedItemId = Guid.Empty;
            item.IsOriginalItem = true;
        }

        public static string ReplaceTokensInTemplate(IWorkflowItem item, string templateText, IDataLookupHelper dataHelper)
        {
            string emailText = templateText;
            // Without a Workflow the template is returned unchanged. Tokens whose value is blank
            // are left out of the dictionary, so they stay in the text literally.
            if (item?.WorkflowInfo != null)
            {
                Workflow workflowInfo = item.WorkflowInfo;
                // ItemName is always added; a null item name makes ReplaceTokens throw
                // ArgumentException.
                Dictionary<string, string> replacements = new Dictionary<string, string>
                {
                    { "{ItemName}", item.Name }
                };

                // SubmitterName
                string requestorName = GetRequestorNameForId(workflowInfo.RequestorId, workflowInfo, dataHelper);
                if (!string.IsNullOrWhiteSpace(requestorName)) replacements["{SubmitterName}"] = requestorName;

                // NextApproverName
                string nextApproverName = GetApproverNameForId(workflowInfo.NextSerialApproverId, workflowInfo, dataHelper);
                if (!string.IsNullOrWhiteSpace(nextApproverName)) replacements["{NextApproverName}"] = nextApproverName;

                // ApproverName
                string approverName = workflowInfo.LastApproverName;
                if (!string.IsNullOrWhiteSpace(approverName)) replacements["{ApproverName}"] = approverName;

                // LastComment
                string approverComment = workflowInfo.LastComment;
                if (!string.IsNullOrWhiteSpace(approverComment)) replacements["{Comments}"] = approverComment;

                // Replace Tokens
                emailText = ReplaceTokens(replacements, templateText);
            }

            return emailText;
        }

        private static string GetApproverNameForId(Guid approverId, Workflow workflowInfo, IDataLookupHelper dataHelper)
        {
            string name = null;
            // An empty id, such as when there is no next serial approver, yields null and leaves
            // the token unreplaced.
            if (approverId != Guid.Empty)
            {
                string configName = workflowInfo.ConfigurationName;
                Subject subject = dataHelper.Settings.WorkflowSettingsConfig.ConfigurationForName(configName).GetWorkflowApproverAsSubject(approverId, dataHelper);
                if (subject != null)
                {
                    name = subject.ToString();
                }
            }

            return name;
        }

        private static string GetRequestorNameForId(Guid requestorId, Workflow workflowInfo, IDataLookupHelper dataHelper)
        {
            string name = null;
            if (requestorId != Guid.Empty)
            {
                User user = WorkflowUtils.GetRequestorForId(requestorId, workflowInfo, dataHelper);
                if (user != null)
                {
                    name = user.ToString();
                }
            }

            return name;
        }

        private static User GetRequestorForId(Guid requestorId, Workflow workflowInfo, IDataLookupHelper dataHelper)
        {
            // Missing settings count as not the cloud database.
            bool isZalvatroCloud = dataHelper.Settings?.IsZalvatroCloudDatabase ?? false;
            if (!isZalvatroCloud)
            {
                // Outside the cloud database the requestor is looked up as a stored user, and the
                // result may be null.
                return dataHelper.FindUser(requestorId);
            }
            else
            {
                // On the cloud database a transient User is built from the requestor e-mail and
                // name stored on the Workflow itself.
                return new User
                {
                    UniqueId = requestorId,
                    EmailAddress = workflowInfo.RequestorEmail,
      		        Name = workflowInfo.RequestorName
                };
            }
        }

        private static bool IsNewOrApprovedStatus(IWorkflowItem wfItem)
        {
            return (wfItem.WorkflowStatus == ApprovalStatus.New) || (wfItem.WorkflowStatus == ApprovalStatus.Approved);
        }

        private static string ReplaceTokens(IDictionary<string, string> replacements, string templateText)
        {
            string emailText = templateText;
            // A null or empty template is returned as is.
            if (replacements != null && !string.IsNullOrEmpty(templateText))
            {
                foreach (string key in replacements.Keys)
                {
                    string matchText = key;
                    string replaceText = replacements[key];
                    if (matchText == null || replaceText == null)
                        throw new ArgumentException("Invalid replacement dictionary provided.", "replacements");

                    // Re: $$ notation http://msdn.microsoft.com/en-us/library/ewy2t5e0.aspx
                    replaceText = replaceText.Replace("$", "$$");
                    // Each key is used as a case-insensitive regular-expression pattern, so
                    // "{itemname}" in a template is replaced too.
                    emailText = System.Text.RegularExpressions.Regex.Replace(emailText, 
                        matchText, replaceText, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
            }

            return emailText;
        }

        #endregion
    }
}
