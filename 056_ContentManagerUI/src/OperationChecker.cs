/*
 * Gatekeeps user actions in the content manager UI by asking the permission and workflow rules
 * whether the current user, taken from the IDataLookupHelper passed to each call, may do an
 * operation. Methods named Check… show an error, information or yes/no dialog through the injected
 * message dispatcher when they refuse or need confirmation, and then return the decision. Methods
 * named Can… return the same kind of answer silently, so menus and commands can be enabled or
 * disabled. Most checks let an administrator through before asking PermissionsManager. Edit checks
 * for workflow items also return an out flag that tells the caller to edit a working copy of an
 * approved item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.ViewModels;
using ZalvaTro.Download.Context;
using ZALVATRO.ContentManagerShared;

namespace ContentManager.UI
{
    /// <summary>
    /// Keeps no state besides the dispatcher. Every other input arrives as method arguments, so one
    /// instance can answer for any data helper and user.
    /// </summary>
    public class OperationChecker
    {
        #region Public Methods

        /// <summary>
        /// The dispatcher is stored once and used by every Check method that refuses or prompts. A
        /// null dispatcher would throw on the first message rather than here.
        /// </summary>
        public OperationChecker(IMessageBoxDispatcher messageDispatcher)
        {
            MessageDispatcher = messageDispatcher;
        }

        /// <summary>
        /// Determines whether the content category can be edited,
        /// given category usage and adding/removing content permissions.
        /// </summary>
        /// <param name="category">The content category.</param>
        /// <param name="contents">The content (or subcategories)
        /// to add/remove to/from the category.</param>
        /// <param name="addContent">if set to <c>true</c>,
        /// the content items are being added to the category.</param>
        /// <param name="dataProvider">The data provider.</param>
        /// <returns></returns>
        public bool CheckCategoryChange(ContentCategory category, ICollection<Content> contents, bool addContent,
            IDataLookupHelper dataProvider)
        {
            // The sub-category rule runs first, even for a null category. A user who lacks it and
            // moves a category gets that one error, and none of the in-use dialogs below.
            if (!CheckCreateSubCategory(category, contents, dataProvider))
            {
                return false;
            }

            if (category == null)
            {
                // can always change an "uncategorized" item
                return true;
            }
            // These are the levels that reference the category. A count of zero skips the whole
            // in-use block, so an unused category only goes through the workflow rule below.
            IList<ILevel> usedBys = dataProvider.FindContentReferences(category);

            bool usedBy = usedBys.Count > 0;
            var result = true;

            // With workflow on, every moved item must pass the recursive new-or-approved test,
            // whether or not the category is in use. A failure sets result to false, and that
            // skips the in-use block, so the user sees only one dialog.
            if (dataProvider.Settings.WorkflowEnabled)
            {
                if (!contents.All(x => WorkflowUtils.ContentIsNewOrApprovedRecursive(x)))
                {
                    string msg = "All content items added to or removed from a category must be " +
                        "New or Approved status.";
                    MessageDispatcher.ShowErrorMessage(msg, "Cannot Add to Category");
                    result = false;
                }
            }

            if (usedBy && result)
            {
                // is selected category being used?
                bool isCompany = (usedBys[0] is Company);
                // Only the first reference decides the wording and the branch. If usedBys[0] is a
                // Company, the whole list is reported as companies and the change is refused. The
                // listed levels come first, followed by two blank lines before the reason or
                // question.
                var msgBldr = new StringBuilder("The following ")
                    .Append(isCompany ? "unopened companies" : "players/locations/channels")
                    .Append(" use category '" + category.Name + "':")
                    .Append(Environment.NewLine)
                    .Append(DialogHelper.LevelListMessage(usedBys))
                    .Append(Environment.NewLine + Environment.NewLine);

                // When companies use the category the change is always refused. Otherwise it
                // starts allowed, and each check below may clear it and append its reason.
                var canChange = !isCompany;
                if (isCompany)
                {
                    msgBldr.Append("To change the category contents, first remove all scheduled occurrences of it in these companies.");
                }
                else
                {
                    // This rule applies only when adding, and it is stricter than the one above:
                    // it needs IsApproved, so a New item that passed there fails here. Removing
                    // items never reaches this test.
                    if (dataProvider.Settings.WorkflowEnabled && addContent)
                    {
                        if (contents.Any(x => !x.IsApproved))
                        {
                            msgBldr.Append("All content items added to a scheduled category must be approved.");
                            canChange = false;
                        }
                    }

                    if (canChange)
                    {
                        // need schedule permissions for each scheduled occurrence
                        foreach (ScheduledCategory sc in dataProvider.FindScheduledOccurrences(category))
                        {
                            // The region is looked up once per scheduled occurrence. It feeds both
                            // the media-type validity test and the schedule permission check.
                            var schedTemplateRegion = sc.FindParentRegion();

                            if (addContent)
                            {
                                bool allValid = true;

                                foreach (Content c in contents)
                                {
                                    // The assignment inside the condition keeps the outcome for
                                    // the last item tested. The break stops at the first item the
                                    // region rejects. Example: with items A, B and C, if B is
                                    // invalid then C is never tested and allValid stays false.
                                    if (!(allValid = schedTemplateRegion.Region.IsContentValid(dataProvider, c)))
                                    {
                                        break;
                                    }
                                }

                                if (!allValid)
                                {
                                    msgBldr.Append("One or more of the scheduled regions do not allow one or more of the content media types.");
                                    canChange = false;
                                    // Leaving the occurrence loop here means later occurrences are
                                    // not examined, so the message carries exactly one reason.
                                    break;
                                }
                            }

                            // The user needs schedule rights on the region of every occurrence.
                            // The first region that fails ends the loop with one appended reason.
                            if (!PermissionsManager.CanScheduleContent(dataProvider.User, schedTemplateRegion, dataProvider))
                            {
                                msgBldr.Append("You don't have sufficient permissions to change the existing scheduled occurrences of the category.");
                                canChange = false;
                                break;
                            }
                        }
                    }

                    if (canChange)
                    {
                        // check permissions for add/remove items
                        foreach (Content c in contents)
                        {
                            // Adding asks the overload that also takes the target category.
                            // Removing asks the overload for the item alone. The first item that
                            // fails stops the loop.
                            if (!(addContent
                                ? PermissionsManager.CanScheduleContent(dataProvider.User, c,
                                    category, dataProvider)
                                : PermissionsManager.CanScheduleContent(dataProvider.User, c,
                                    dataProvider)))
                            {
                                msgBldr.Append("You don't have sufficient permissions to change the existing scheduled occurrences of the category.");
                                canChange = false;
                                break;
                            }
                        }
                    }

                    // A confirmation question is appended only if every check above passed. The
                    // same builder text then becomes a yes/no prompt instead of an error.
                    if (canChange)
                    {
                        msgBldr.Append("Changing the category contents will cause all scheduled occurrences to be changed.")
                            .Append(Environment.NewLine + Environment.NewLine)
                            .Append("Are you sure you want to change the category contents?");
                    }
                }

                if (canChange)
                {
                    // The user's answer becomes the result, so declining the prompt cancels the
                    // change just as a failed check would.
                    result = MessageDispatcher.ShowPromptMessage(msgBldr.ToString(), "Category In Use");
                }
                else
                {
                    MessageDispatcher.ShowErrorMessage(msgBldr.ToString(), "Category In Use");
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// The permission is asked against the given category, which may be null. Lacking it blocks
        /// only when at least one moved item is itself a ContentCategory, so plain items still
        /// pass. An empty collection always returns true. There is no administrator shortcut here.
        /// </summary>
        public bool CheckCreateSubCategory(ContentCategory category, ICollection<Content> contents,
            IDataLookupHelper dataHelper)
        {
            bool result = true;
            if (!PermissionsManager.CanCreateContentCategory(dataHelper.User, category, dataHelper))
            {
                if (contents.Any(x => x is ContentCategory))
                {
                    MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to add or remove " +
                        "a (sub) category.", "Permissions");
                    result = false;
                }
            }
            return result;
        }

        public bool CheckEditTemplateRegion(FormatTemplateRegion region, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // This check has no administrator shortcut, so the answer rests entirely on
            // PermissionsManager for the region.
            if (!PermissionsManager.CanEditFormatTemplateRegionProperties(dataHelper.User, region, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this template region.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckRemoveTemplateRegion(FormatTemplate template, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // The permission is judged on the owning template, not on a single region. Every
            // region of that template gets the same answer.
            if (!PermissionsManager.CanRemoveFormatTemplateRegion(dataHelper.User, template, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to remove regions from this template.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckEditTemplate(FormatTemplate template, IDataLookupHelper dataHelper)
        {
            // A null template returns false without a message, and PermissionsManager is not
            // called.
            bool result = template != null;
            if (result && !PermissionsManager.CanEditFormatTemplateProperties(dataHelper.User, template, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this template.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckAddTemplateRegion(FormatTemplate template, IDataLookupHelper dataHelper)
        {
            bool result = true;
            if (!PermissionsManager.CanAddFormatTemplateRegion(dataHelper.User, template, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to add regions to this template.", "Permissions");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// An administrator skips only the permission test and still goes through the workflow
        /// status check. needWorkingCopy comes back true only for an approved, non-editable item
        /// that the user confirms, or that is accepted silently when prompt is false. With prompt
        /// false, no dialog is shown on any path.
        /// </summary>
        public bool CheckEditItem(Content item, IDataLookupHelper dataHelper, bool prompt, out bool needWorkingCopy)
        {
            // The out flag is set first because the permission-failure path returns without
            // calling the workflow check.
            needWorkingCopy = false;

            bool result = dataHelper.IsAdministrator ||
                PermissionsManager.CanEditContentProperties(dataHelper.User, item, dataHelper);

            if (result)
            {
                result = CheckContentWorkflowStatus(item, dataHelper, prompt, out needWorkingCopy);
            }
            else if (prompt)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this item.", "Permissions");
            }
            return result;
        }

        /// <summary>
        /// The interactive form, always with prompt set to true, so failures and approved items
        /// raise dialogs.
        /// </summary>
        public bool CheckEditItem(Content item, IDataLookupHelper dataHelper, out bool needWorkingCopy)
        {
            return CheckEditItem(item, dataHelper, true, out needWorkingCopy);
        }

        /// <summary>
        /// Importing needs a combined set of rights: self-approval when workflow is on, and then
        /// player creation plus root-level template and content create and delete rights. An
        /// administrator passes at once with no message.
        /// </summary>
        public bool CheckImportSign(Location location, IDataLookupHelper dataHelper) 
        {
            if (dataHelper.IsAdministrator)
            {
                return true;
            }

            bool result = true;
            if (dataHelper.Settings.WorkflowEnabled)
            {
                result = WorkflowPermissionsManager.CanSelfApprove(dataHelper);
            }

            if (result)
            {
                // The && chain stops at the first missing right, and the null arguments ask the
                // same root-level question that the CanCreateRoot… helpers ask. Whichever right is
                // missing, the user sees the same single error.
                result = PermissionsManager.CanCreatePlayer(dataHelper.User, location, dataHelper) &&
                    CanCreateRootTemplate(dataHelper) && CanDeleteTemplate(null, dataHelper) &&
                    CanCreateRootContent(dataHelper) && CanDeleteContent(null, dataHelper);
            }

            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to import a sign.", "Permissions");
            }
            return result;
        }

        /// <summary>
        /// An administrator, or a child of any type other than these four, passes with true. Each
        /// listed type is sent to its own check, and that check shows its own error.
        /// </summary>
        public bool CheckAddTreeItem(TreeItemCreationData data, IDataLookupHelper dataHelper)
        {
            bool result = true;
            if (!dataHelper.IsAdministrator)
            {
                if (data.Child is Location)
                {
                    result = CheckAddChildLocation(data.Parent, dataHelper);
                }
                else if (data.Child is Machine)
                {
                    result = CheckAddChildPlayer(data.Parent, dataHelper);
                }
                else if (data.Child is Playlist)
                {
                    result = CheckAddChildPlaylist(data.Parent, dataHelper);
                }
                else if (data.Child is Channel)
                {
                    result = CheckAddChildChannel(data.Parent, dataHelper);
                }
            }
            return result;
        }

        public bool CheckEditTemplateCategory(FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            // A null category returns false silently. A non-null one passes for administrators
            // before PermissionsManager is asked.
            bool result = category != null;
            if (result && !dataHelper.IsAdministrator &&
                !PermissionsManager.CanEditTemplateCategoryProperties(dataHelper.User, category, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this category.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckEditLevelProperties(ILevel level, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // level.Name is read only in the failure branch, to put the level's name into the
            // message.
            if (!dataHelper.IsAdministrator &&
                !PermissionsManager.CanEditLevelProperties(dataHelper.User, level, dataHelper))
            {
                string msg = "You don't have sufficient permissions to edit the properties for '" +
                    level.Name + "'.";
                MessageDispatcher.ShowErrorMessage(msg, "Permissions");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The result starts as false, so an item of none of these types is refused without any
        /// message. The region type is tested before the template and content types. The last
        /// branch also excludes the region type explicitly, so a region can never reach the
        /// content-item check.
        /// </summary>
        public bool CheckEditScheduledContent(IScheduled scheduledItem, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (scheduledItem is ScheduledSignApp app)
            {
                result = CheckEditScheduledApp(app, dataHelper);
            }
            else if (scheduledItem is ScheduledFormatTemplateRegion templateRegion)
            {
                result = CheckEditScheduledFormatTemplateRegion(templateRegion, dataHelper);
            }
            else if (scheduledItem is ScheduledFormatTemplate template)
            {
                result = CheckEditScheduledFormatTemplate(template, dataHelper);
            }
            else if (scheduledItem is ScheduledContent sc &&
                !(scheduledItem is ScheduledFormatTemplateRegion))
            {
                result = CheckEditScheduledContentItem(sc, dataHelper);
            }
            return result;
        }

        public bool CheckAddApp(SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            // The rule is judged for the given parent category, which may be null.
            bool result = dataHelper.IsAdministrator ||
                PermissionsManager.CanCreateApp(dataHelper.User, parent, dataHelper);

            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to add apps.", "Permissions");
            }
            return result;
        }

        public bool CheckAddAppRecursive(IDataLookupHelper dataHelper)
        {
            bool result = true;
            // The user passes as an administrator, with create rights at the null parent, or with
            // recursive create rights under at least one app category. Any stops at the first
            // category that grants it. With no categories, only the first two tests can pass.
            if (!dataHelper.IsAdministrator &&
                !PermissionsManager.CanCreateApp(dataHelper.User, null, dataHelper) &&
                !dataHelper.FindAppCategories().Any(x =>
                    PermissionsManager.CanCreateAppRecursive(dataHelper.User, x, dataHelper)))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to add apps.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckEditAppCategory(SignAppCategory category, IDataLookupHelper dataHelper)
        {
            bool result = category != null;
            // Same shape as the other edit checks: null returns false silently, and an
            // administrator skips PermissionsManager.
            if (result && !dataHelper.IsAdministrator &&
                !PermissionsManager.CanEditAppCategoryProperties(dataHelper.User, category, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this category.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckEditApp(SignApp app, IDataLookupHelper dataHelper)
        {
            bool result = app != null;
            if (result && !dataHelper.IsAdministrator &&
                !PermissionsManager.CanEditAppProperties(dataHelper.User, app, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this app.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckConfigureApp(SignApp app, IDataLookupHelper dataHelper, out bool needWorkingCopy)
        {
            needWorkingCopy = false;

            // A null app returns false with no dialog and leaves needWorkingCopy false. Otherwise,
            // edit rights must pass before the configuration's workflow status is examined. That
            // examination always prompts for an approved configuration.
            bool result = app != null && CheckEditApp(app, dataHelper);
            if (result)
            {
                result = CheckAppConfigWorkflowStatus(app.Configuration, dataHelper, out needWorkingCopy);
            }
            return result;
        }

        public bool CheckAddTemplate(FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // CanCreateTemplate already includes the administrator shortcut, so the dialog appears
            // only for a non-administrator without create rights under the parent.
            if (!CanCreateTemplate(parent, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create templates.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckAddTemplateRecursive(IDataLookupHelper dataHelper)
        {
            bool result = true;
            // The user passes with root create rights, which include the administrator case, or
            // with recursive rights under at least one template category.
            if (!CanCreateRootTemplate(dataHelper) &&
                !dataHelper.FindTemplateCategories().Any(x =>
                    PermissionsManager.CanCreateFormatTemplateRecursive(dataHelper.User, x, dataHelper)))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create templates.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckAddTemplateCategory(FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // The category is judged under the given parent. A null parent asks the same
            // root-level question that CanCreateRootTemplateCategory asks.
            if (!dataHelper.IsAdministrator &&
                !PermissionsManager.CanCreateTemplateCategory(dataHelper.User, parent, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create a template category.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckAddAppCategory(SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            if (!dataHelper.IsAdministrator &&
                !PermissionsManager.CanCreateAppCategory(dataHelper.User, parent, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create an app category.", "Permissions");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Determines whether the content can be added.
        /// </summary>
        /// <param name="c">The content.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="dataHelper">The data helper.</param>
        /// <returns></returns>
        public bool CheckAddContent(Content c, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            if (c is ContentCategory cc)
            {
                result = CheckAddContentCategory(cc, parent, dataHelper);
            }
            else if (!dataHelper.IsAdministrator && !PermissionsManager.CanCreateContent(dataHelper.User, parent, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create content.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckAddContentAnywhere(IDataLookupHelper dataHelper)
        {
            bool result = true;
            // The user passes if content can be created at the null parent or in at least one
            // category returned by FindContentCategoryItems. Any stops at the first category that
            // allows it.
            if (!dataHelper.IsAdministrator && !PermissionsManager.CanCreateContent(dataHelper.User, null, dataHelper)
                    && !dataHelper.FindContentCategoryItems().Any(x => PermissionsManager.CanCreateContent(dataHelper.User, x, dataHelper)))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create content.", "Permissions");
                result = false;
            }
            return result;
        }

        public bool CheckConfigureScheduledApp(ScheduledSignApp sc, IDataLookupHelper dataHelper,
            out bool needWorkingCopy)
        {
            // The out flag must be set before the && below. If the edit check fails, the workflow
            // call never runs and needWorkingCopy stays false.
            needWorkingCopy = false;
            return CheckEditScheduledApp(sc, dataHelper) &&
                CheckAppConfigWorkflowStatus(sc.Configuration, dataHelper, out needWorkingCopy);
        }

        public bool CheckCreateScheduledApp(SignApp app, ILevel parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // Only channel, playlist and scheduled template region parents are checked. Any other
            // parent returns true with no test.
            if (parent is Channel || parent is Playlist || parent is ScheduledFormatTemplateRegion)
            {
                if (!dataHelper.IsAdministrator && !PermissionsManager.CanScheduleApp(dataHelper.User, app, parent, dataHelper))
                {
                    MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to schedule this app.",
                        "Permissions");
                    result = false;
                }
                else if (dataHelper.Settings.WorkflowEnabled && !app.Configuration.IsApproved)
                {
                    string msg = string.Format("Cannot schedule app '{0}' with unapproved configuration.", app.Name);
                    MessageDispatcher.ShowErrorMessage(msg, "Workflow Status");
                    result = false;
                }
            }
            return result;
        }

        public bool CheckCreateScheduledContent(Content content, ScheduledFormatTemplateRegion scheduledRegion,
            IDataLookupHelper dataHelper)
        {
            bool result = true;

            // An administrator passes the permission branch but still meets the workflow test
            // below. With workflow on, unapproved content is refused for everyone.
            if (!dataHelper.IsAdministrator && !PermissionsManager.CanScheduleContent(dataHelper.User, content, scheduledRegion, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to schedule the item.", "Permissions");
                result = false;
            }
            else if (dataHelper.Settings.WorkflowEnabled && !content.IsApproved)
            {
                string msg = string.Format("Cannot schedule unapproved content '{0}'.", content.Name);
                // For a category, the message speaks of its contents, since it is the category's
                // IsApproved flag that failed.
                if (content is ContentCategory)
                {
                    msg = string.Format("Cannot schedule category '{0}' with unapproved content items.",
                        content.Name);
                }
                MessageDispatcher.ShowErrorMessage(msg, "Workflow Status");
                result = false;
            }
            return result;
        }

        public bool CheckCreateScheduledTemplate(FormatTemplate template, ILevel parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // There is no administrator shortcut. Only channel and playlist parents are tested,
            // and any other parent returns true.
            if (parent is Channel || parent is Playlist)
            {
                if (!PermissionsManager.CanScheduleFormatTemplate(dataHelper.User, template, parent, dataHelper))
                {
                    MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to schedule this template for this player.",
                        "Permissions");
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// App delete rights are checked per parent container, and every category is checked on its
        /// own. Guid.Empty stands for the root. A
        /// parent is recorded only after it passes, so the first failure stops the loop. Example:
        /// ten apps in one category cost a single permission check.
        /// </summary>
        public bool CheckDeleteAppsAndCategories(IEnumerable<ILevel> items, bool forMove, bool showErrorMessage,
            IDataLookupHelper dataHelper)
        {
            bool result = true;
            // This set records the parents whose app-delete right has already passed. It is empty
            // on each call, including each recursive call.
            var containers = new HashSet<Guid>();
            foreach (ILevel level in items)
            {
                SignAppCategory parent = level.Parent as SignAppCategory;
                Guid uniqueID = (parent == null ? Guid.Empty : parent.UniqueId);
                // A category is always checked. An app is skipped when its parent is already
                // recorded. Example: apps A and B in category X. A checks X and records it, and B
                // is skipped.
                if (level is SignAppCategory || !containers.Contains(uniqueID))
                {
                    if (level is SignApp)
                    {
                        if (!PermissionsManager.CanDeleteApps(dataHelper.User, parent, dataHelper))
                        {
                            result = false;
                        }
                    }
                    else if (level is SignAppCategory)
                    {
                        // The category is judged against its own parent. Its children are then
                        // checked recursively with messages turned off, so only the outermost call
                        // shows one error.
                        if (!PermissionsManager.CanDeleteAppCategory(dataHelper.User, parent, dataHelper))
                        {
                            result = false;
                        }
                        // The short-circuit skips the recursion into the children once the
                        // category itself is refused.
                        result = result && CheckDeleteAppsAndCategories(level.Nodes, forMove, false, dataHelper);
                    }

                    if (!result)
                    {
                        break;
                    }
                    // Only apps record their parent. A category's delete right is a different
                    // permission, so it must not mark the container as checked for apps.
                    if (level is SignApp)
                    {
                        containers.Add(uniqueID);
                    }
                }
            }

            // A recursive call always passes false here, so one failed selection produces one
            // dialog however deeply the failure lies.
            if (showErrorMessage && !result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to delete the selected " +
                    "apps and/or app categories.", "Permissions");
            }
            return result;
        }

        public bool CheckEditScheduledApps(IEnumerable<ScheduledSignApp> schedApps, IDataLookupHelper dataHelper)
        {
            // Each scheduled app is judged against its own parent, and All stops at the first
            // refusal. An empty sequence passes.
            bool result = dataHelper.IsAdministrator || schedApps.All(x => 
                PermissionsManager.CanScheduleApp(dataHelper.User, x.App, x.Parent, dataHelper));

            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit the app configurations.",
                    "Permissions");
            }
            return result;
        }

        public bool CheckViewScheduledApps(IEnumerable<ScheduledSignApp> schedApps, IDataLookupHelper dataHelper)
        {
            // View rights are asked for each scheduled app as a level. An empty sequence returns
            // true without any dialog.
            bool result = dataHelper.IsAdministrator || schedApps.All(x => CanViewLevel(x, dataHelper));

            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to view the app configurations.",
                    "Permissions");
            }
            return result;
        }

        /// <summary>
        /// The root variants pass a null parent. The PermissionsManager rules are asked with that
        /// null to mean the top level.
        /// </summary>
        public bool CanCreateRootContent(IDataLookupHelper dataHelper)
        {
            return CanCreateContent(null, dataHelper);
        }

        public bool CanCreateRootContentCategory(IDataLookupHelper dataHelper)
        {
            // Unlike the other root helpers, this one calls PermissionsManager directly, with the
            // same administrator shortcut.
            return dataHelper.IsAdministrator ||
                PermissionsManager.CanCreateContentCategory(dataHelper.User, null, dataHelper);
        }

        public bool CanCreateContent(ContentCategory category, IDataLookupHelper dataHelper)
        {
            // The silent pattern that most of the Can… helpers follow: an administrator is always
            // allowed, and anyone else gets PermissionsManager's answer for the given parent.
            return dataHelper.IsAdministrator || PermissionsManager.CanCreateContent(dataHelper.User, category, dataHelper);
        }

        public bool CanUseContent(IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanUseContent(dataHelper.User, dataHelper);
        }

        public bool CanCreateRootAppCategory(IDataLookupHelper dataHelper)
        {
            return CanCreateAppCategory(null, dataHelper);
        }

        public bool CanCreateRootTemplate(IDataLookupHelper dataHelper)
        {
            return CanCreateTemplate(null, dataHelper);
        }

        public bool CanCreateApp(SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanCreateApp(dataHelper.User, parent, dataHelper);
        }

        public bool CanCreateAppCategory(SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanCreateAppCategory(dataHelper.User, parent, dataHelper);
        }

        public bool CanUseApps(IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanUseApps(dataHelper.User, dataHelper);
        }

        public bool CanCreateRootTemplateCategory(IDataLookupHelper dataHelper)
        {
            return CanCreateTemplateCategory(null, dataHelper);
        }

        public bool CanCreateTemplate(FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanCreateFormatTemplate(dataHelper.User, parent, dataHelper);
        }

        public bool CanCreateTemplateCategory(FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanCreateTemplateCategory(dataHelper.User, parent, dataHelper);
        }

        public bool CanUseTemplates(IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanUseTemplates(dataHelper.User, dataHelper);
        }

        public bool CanViewLevel(ILevel level, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanViewLevel(dataHelper.User, level, dataHelper);
        }

        public bool CanViewContent(Content content, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanViewContent(dataHelper.User, content, dataHelper);
        }
        
        public bool CanPreviewContent(Content c, IDataLookupHelper dataHelper)
        {
            // A category is never previewable. For other content, any one of four rights is
            // enough: create in its parent, edit its properties, approve or reject it, or
            // self-approve it. There is no administrator shortcut. A parent that is not a
            // ContentCategory is passed as null.
            return !(c is ContentCategory) && (PermissionsManager.CanCreateContent(dataHelper.User, c.Parent as ContentCategory, dataHelper) ||
                PermissionsManager.CanEditContentProperties(dataHelper.User, c, dataHelper) ||
                    WorkflowPermissionsManager.CanApproveOrRejectItem(c, dataHelper) ||
                    WorkflowPermissionsManager.CanSelfApprove(c, dataHelper));
        }

        public bool CanAddToCategory(Content c, IDataLookupHelper dataHelper)
        {
            bool result;
            // Only a content category can receive new items. Any other item, or null, gives false.
            ContentCategory cat = c as ContentCategory;
            if (cat != null)
            {
                result = PermissionsManager.CanCreateContent(dataHelper.User, cat, dataHelper);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool CanAddCategoryToCategory(Content c, IDataLookupHelper dataHelper)
        {
            bool result;
            ContentCategory cat = c as ContentCategory;
            if (cat != null)
            {
                // This asks for the right to create a sub-category inside cat, not the right to
                // create content, so it differs from CanAddToCategory.
                result = PermissionsManager.CanCreateContentCategory(dataHelper.User, cat, dataHelper);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool CanRemoveFromCategory(Content c, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (c is ContentCategory)
            {
                // Removing a category needs two rights: create a category at the null parent, and
                // delete categories from its current parent. An item whose parent is not a
                // ContentCategory gives false.
                ContentCategory cat = c.Parent as ContentCategory;
                if (cat != null)
                {
                    result = PermissionsManager.CanCreateContentCategory(
                                 dataHelper.User, null, dataHelper) &&
                                    PermissionsManager.CanDeleteContentCategory(
                                        dataHelper.User, cat, dataHelper);
                }
            }
            else
            {
                ContentCategory cat = c.Parent as ContentCategory;
                if (cat != null)
                {
                    // Plain content follows the same two-part rule with the content rights: create
                    // content at the null parent, and delete content from the current parent.
                    result = PermissionsManager.CanCreateContent(
                                dataHelper.User, null, dataHelper) &&
                                    PermissionsManager.CanDeleteContent(
                                        dataHelper.User, cat, dataHelper);
                }
            }
            return result;
        }

        public bool CanDuplicateInCategory(Content c, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (c is ContentCategory)
            {
                // Duplicating needs only create rights in the item's own parent, for a category or
                // plain content as fits the item. Without a ContentCategory parent the result is
                // false.
                var cat = c.Parent as ContentCategory;
                if (cat != null)
                {
                    result = PermissionsManager.CanCreateContentCategory(
                        dataHelper.User, cat, dataHelper);
                }
            }
            else
            {
                var cat = c.Parent as ContentCategory;
                if (cat != null)
                {
                    result = PermissionsManager.CanCreateContent(
                                dataHelper.User, cat, dataHelper);
                }
            }
            return result;
        }

        public bool CanAddToTemplateCategory(ILevel templateOrCategory, IDataLookupHelper dataHelper)
        {
            bool result;
            FormatTemplateCategory cat = templateOrCategory as FormatTemplateCategory;
            if (cat != null)
            {
                // Unlike the content version, this goes through CanCreateTemplate, so an
                // administrator can add to any template category.
                result = CanCreateTemplate(cat, dataHelper);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool CanAddCategoryToTemplateCategory(ILevel templateOrCategory, IDataLookupHelper dataHelper)
        {
            bool result;
            FormatTemplateCategory cat = templateOrCategory as FormatTemplateCategory;
            if (cat != null)
            {
                // This asks PermissionsManager directly, so there is no administrator shortcut,
                // unlike CanCreateTemplateCategory.
                result = PermissionsManager.CanCreateTemplateCategory(dataHelper.User, cat, dataHelper);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool CanRemoveFromTemplateCategory(ILevel templateOrCategory, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (templateOrCategory is FormatTemplateCategory)
            {
                FormatTemplateCategory cat = templateOrCategory.Parent as FormatTemplateCategory;
                if (cat != null)
                {
                    // A template category needs create rights at the null parent and delete rights
                    // for categories in its current parent.
                    result = PermissionsManager.CanCreateTemplateCategory(dataHelper.User, null, dataHelper) &&
                        PermissionsManager.CanDeleteTemplateCategory(dataHelper.User, cat, dataHelper);
                }
            }
            else
            {
                FormatTemplateCategory cat = templateOrCategory.Parent as FormatTemplateCategory;
                if (cat != null)
                {
                    // A template needs root create rights, which include the administrator
                    // shortcut, and delete rights for templates in its parent category. A parent
                    // that is not a FormatTemplateCategory gives false.
                    result = CanCreateRootTemplate(dataHelper) &&
                        PermissionsManager.CanDeleteFormatTemplate(dataHelper.User, cat, dataHelper);
                }
            }
            return result;
        }

        public bool CanDuplicateInTemplateCategory(ILevel templateOrCategory, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (templateOrCategory is FormatTemplateCategory)
            {
                FormatTemplateCategory cat = templateOrCategory.Parent as FormatTemplateCategory;
                if (cat != null)
                {
                    // Duplicating needs create rights in the same parent. The template branch
                    // below goes through CanCreateTemplate and gets the administrator shortcut.
                    result = PermissionsManager.CanCreateTemplateCategory(dataHelper.User, cat, dataHelper);
                }
            }
            else
            {
                FormatTemplateCategory cat = templateOrCategory.Parent as FormatTemplateCategory;
                if (cat != null)
                {
                    result = CanCreateTemplate(cat, dataHelper);
                }
            }
            return result;
        }

        public bool CanAddCategoryToAppCategory(ILevel appOrCategory, IDataLookupHelper dataHelper)
        {
            bool result;
            SignAppCategory cat = appOrCategory as SignAppCategory;
            if (cat != null)
            {
                // Only a SignAppCategory target can receive a sub-category. Any other level gives
                // false.
                result = PermissionsManager.CanCreateAppCategory(dataHelper.User, cat, dataHelper);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool CanRemoveFromAppCategory(ILevel appOrCategory, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (appOrCategory is SignAppCategory)
            {
                SignAppCategory cat = appOrCategory.Parent as SignAppCategory;
                if (cat != null)
                {
                    // Removing an app category needs create rights at the null parent and delete
                    // rights for categories in its current parent. An app needs the matching app
                    // rights. A parent that is not a SignAppCategory gives false.
                    result = PermissionsManager.CanCreateAppCategory(dataHelper.User, null, dataHelper) &&
                                    PermissionsManager.CanDeleteAppCategory(dataHelper.User, cat, dataHelper);
                }
            }
            else
            {
                SignAppCategory cat = appOrCategory.Parent as SignAppCategory;
                if (cat != null)
                {
                    result = PermissionsManager.CanCreateApp(dataHelper.User, null, dataHelper) &&
                                    PermissionsManager.CanDeleteApps(dataHelper.User, cat, dataHelper);
                }
            }
            return result;
        }

        public bool CanAddAppToAppCategory(ILevel appOrCategory, IDataLookupHelper dataHelper)
        {
            bool result;
            SignAppCategory cat = appOrCategory as SignAppCategory;
            if (cat != null)
            {
                // The app-creation rule is judged for the target category. A non-category target
                // gives false.
                result = PermissionsManager.CanCreateApp(dataHelper.User, cat, dataHelper);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool CanDeleteContentCategory(ContentCategory parent, IDataLookupHelper dataHelper)
        {
            // The parent is the category that holds the items to delete, and null asks about the
            // top level.
            return dataHelper.IsAdministrator || PermissionsManager.CanDeleteContentCategory(dataHelper.User, parent, dataHelper);
        }

        public bool CanDeleteContent(ContentCategory parent, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator || PermissionsManager.CanDeleteContent(dataHelper.User, parent, dataHelper);
        }

        public bool CanDeleteTemplate(FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            // CheckImportSign calls this with null to ask about deleting at the root.
            return dataHelper.IsAdministrator || PermissionsManager.CanDeleteFormatTemplate(dataHelper.User, parent, dataHelper);
        }

        public bool CanDeleteTemplateCategory(FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator ||
                PermissionsManager.CanDeleteTemplateCategory(dataHelper.User, parent, dataHelper);
        }

        public bool CanDeleteTreeItem(ILevel level, IDataLookupHelper dataHelper)
        {
            // Only the success flag of the delete check is kept. Any reason it carries is dropped,
            // and no message is shown.
            return DeleteUtils.CheckDeleteTreeItem(level, dataHelper).IsSuccess;
        }

        public bool CanDeploy(ILevel level, IDataLookupHelper dataHelper)
        {
            // Deployment is judged per level, with the usual administrator shortcut.
            return dataHelper.IsAdministrator ||
                PermissionsManager.CanDeploy(dataHelper.User, level, dataHelper);
        }

        public bool CanScheduleContent(ScheduledContent sc, IDataLookupHelper dataHelper)
        {
            // This overload takes the scheduled item itself, unlike the private edit checks, which
            // pass its content and container separately.
            return dataHelper.IsAdministrator ||
                PermissionsManager.CanScheduleContent(dataHelper.User, sc, dataHelper);
        }

        /// <summary>
        /// Gets the effective ACL of the specified entity, if the data is secured and the user is an administrator.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="dataHelper">The data provider.</param>
        /// <returns></returns>
        public AccessControlList AclForEntity(ExternallyReferencedLevel entity, IDataLookupHelper dataHelper)
        {
            AccessControlList result = null;
            if (dataHelper.IsSecured && dataHelper.IsAdministrator)
            {
                result = PermissionsManager.EffectiveAccessControlList(entity, dataHelper);
                // When PermissionsManager has no effective list, a new list for the entity is
                // returned. On secured data an administrator therefore always gets a non-null
                // list. Every other caller gets null.
                if (result == null)
                {
                    result = new AccessControlList(entity);
                }
            }
            return result;
        }

        public bool CanDownloadContent(Content c, IPlayerContext context)
        {
            // The conditions run left to right, so the null and empty URL tests come before any
            // property of DynamicUrl is read. Downloadable content is non-category content whose
            // URL is not custom, not a content reference and not a file for this player context,
            // and that uses GET or POST.
            return c != null && !(c is ContentCategory) && !DynamicUrl.IsNullOrEmpty(c.DynamicUrl) &&
                !c.DynamicUrl.IsCustomUrl && !c.DynamicUrl.IsContentUrlReference &&
                !ZalvaTro.Download.DynamicUrlUtil.IsFile(c.DynamicUrl, context) &&
                (c.DynamicUrl.Method == DynamicUrl.RequestMethod.Get || c.DynamicUrl.Method == DynamicUrl.RequestMethod.Post);
        }

        #endregion //Public Methods


        #region Private Methods

        /// <summary>
        /// With workflow off, every item counts as editable and the workflow utilities are never
        /// asked.
        /// </summary>
        private bool WorkflowItemIsEditable(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
        {
            bool result = true;
            if (dataHelper.Settings.WorkflowEnabled)
            {
                result = WorkflowUtils.WorkflowItemIsEditable(wfItem, dataHelper);
            }
            return result;
        }

        /// <summary>
        /// A null item, or an editable one, returns true with needWorkingCopy false. An approved
        /// item that is not editable is allowed only with a working copy, after confirmation or
        /// silently when prompt is false. Any other non-editable status is refused.
        /// </summary>
        private bool CheckContentWorkflowStatus(Content content, IDataLookupHelper dataHelper,
            bool prompt, out bool needWorkingCopy)
        {
            bool result = true;
            needWorkingCopy = false;
            if (content != null && !WorkflowItemIsEditable(content, dataHelper))
            {
                result = false;
                if (ApprovalStatus.Approved == content.WorkflowStatus)
                {
                    if (!prompt || MessageDispatcher.ShowPromptMessage(
                        "This is an approved item. Are you sure you want to edit this item?", "Workflow Item"))
                    {
                        needWorkingCopy = true;
                        result = true;
                    }
                }
                else if (prompt)
                {   // pending
                    MessageDispatcher.ShowInformationMessage("This is an item awaiting approval. " +
                        "Please cancel the approval request to edit this item.", "Workflow Item");
                }
            }
            return result;
        }

        private bool CheckAddChildLocation(ILevel parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // There is no administrator shortcut here, because CheckAddTreeItem already filters
            // administrators out before calling it.
            if (!PermissionsManager.CanCreateLocation(dataHelper.User, parent, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to " +
                    "create a location here.", "Permissions");
                result = false;
            }
            return result;
        }

        private bool CheckAddChildPlayer(ILevel parent, IDataLookupHelper dataHelper)
        {
            // Players, channels and playlists share one rule. Only the noun in the error message
            // differs.
            return CheckAddChildChannelPlayerOrPlaylist(parent, "player", dataHelper);
        }

        private bool CheckAddChildChannel(ILevel parent, IDataLookupHelper dataHelper)
        {
            return CheckAddChildChannelPlayerOrPlaylist(parent, "channel", dataHelper);
        }

        private bool CheckAddChildPlaylist(ILevel parent, IDataLookupHelper dataHelper)
        {
            return CheckAddChildChannelPlayerOrPlaylist(parent, "playlist", dataHelper);
        }

        private bool CheckAddChildChannelPlayerOrPlaylist(ILevel parent, string nodeType, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // The parent must be a Location or null. Any other type makes this cast throw
            // InvalidCastException before the permission is asked.
            var parentLoc = (Location) parent;
            if (!PermissionsManager.CanCreatePlayer(dataHelper.User, parentLoc, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage($"You don't have sufficient permissions to create " + 
                    $"a {nodeType} at this folder.", "Permissions");
                result = false;
            }
            return result;
        }

        private bool CheckEditScheduledFormatTemplateRegion(ScheduledFormatTemplateRegion sftr,
            IDataLookupHelper dataHelper)
        {
            // Editing a scheduled region is judged by schedule rights on the region it wraps, not
            // on the scheduled item.
            bool result = dataHelper.IsAdministrator ||
                PermissionsManager.CanScheduleFormatTemplateRegion(dataHelper.User, sftr.Region, dataHelper);
            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this template region.",
                    "Permissions");
            }
            return result;
        }

        private bool CheckEditScheduledFormatTemplate(ScheduledFormatTemplate sft, IDataLookupHelper dataHelper)
        {
            // The template and the parent it is scheduled under are both passed, so the same
            // template may be editable under one channel and not under another.
            bool result = dataHelper.IsAdministrator ||
                PermissionsManager.CanScheduleFormatTemplate(dataHelper.User, sft.Template, sft.Parent, dataHelper);
            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this scheduled template.",
                    "Permissions");
            }
            return result;
        }

        private bool CheckEditScheduledContentItem(ScheduledContent sc, IDataLookupHelper dataHelper)
        {
            // The content is judged against the nearest container found from the scheduled item,
            // which is the place it is scheduled into.
            bool result = dataHelper.IsAdministrator ||
                PermissionsManager.CanScheduleContent(dataHelper.User, sc.Content, sc.FindNearestContainer(), dataHelper);
            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this scheduled item.",
                    "Permissions");
            }
            return result;
        }

        private bool CheckAddContentCategory(ContentCategory c, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            bool result = true;
            // Only the parent matters to the rule. The category being created is not passed to
            // PermissionsManager.
            if (!dataHelper.IsAdministrator && !PermissionsManager.CanCreateContentCategory(dataHelper.User, parent, dataHelper))
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to create a category.",
                    "Permissions");
                result = false;
            }
            return result;
        }

        private bool CheckEditScheduledApp(ScheduledSignApp sc, IDataLookupHelper dataHelper)
        {
            // The app is judged under the parent it is scheduled in, as CheckEditScheduledApps
            // does for each item.
            bool result = dataHelper.IsAdministrator ||
                PermissionsManager.CanScheduleApp(dataHelper.User, sc.App, sc.Parent, dataHelper);
            if (!result)
            {
                MessageDispatcher.ShowErrorMessage("You don't have sufficient permissions to edit this scheduled item.",
                    "Permissions");
            }
            return result;
        }

        /// <summary>
        /// Unlike the content version, this always prompts, and the pending notice is always shown.
        /// It also has no null guard, so the configuration must be non-null.
        /// </summary>
        private bool CheckAppConfigWorkflowStatus(IWorkflowItem wfItem, IDataLookupHelper dataHelper,
            out bool needWorkingCopy)
        {
            bool result = true;
            needWorkingCopy = false;
            if (!WorkflowItemIsEditable(wfItem, dataHelper))
            {
                result = false;
                if (ApprovalStatus.Approved == wfItem.WorkflowStatus)
                {   // approved
                    if (MessageDispatcher.ShowPromptMessage(
                        "This is an approved item. Are you sure you want to edit this item?",
                        "Workflow Item"))
                    {
                        needWorkingCopy = true;
                        result = true;
                    }
                }
                else // pending
                {
                    MessageDispatcher.ShowInformationMessage("This is an item awaiting approval. " +
                        "Please cancel the approval request to edit this item.", "Workflow Item");
                }
            }
            return result;
        }

        #endregion //Private Methods


        #region Private Properties

        /// <summary>
        /// Set only by the constructor and read by every Check method that shows a dialog.
        /// </summary>
        private IMessageBoxDispatcher MessageDispatcher
        {
            get;
        }

        #endregion
    }
}
