/*
 * Answers permission questions for a subject against the location tree (company, locations,
 * channels, playlists) and the repositories of content, apps and format templates, returning
 * booleans that gate create, delete, edit, schedule, view and approve actions. Many public checks
 * return true at once when dataHelper.IsAdministrator is set. Otherwise they resolve an
 * OperationAccess in one of two ways. The NearestAccessFor* chain reads one level's own ACL and
 * climbs to its parent only while the answer is None, ending at the company.
 * EffectiveAccessControlList instead merges entries from a level and all its ancestors into one
 * list. View checks combine many of these predicates and recurse into children, so a container is
 * visible when anything inside it is.
 */
using ContentManager.DataModel.Apps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel.Security
{
    public static class PermissionsManager
    {
        #region Access Predicates
        /// <summary>
        /// Reads only the ACL attached directly to this level, with no inheritance. A level without
        /// an ACL, or whose ACL says nothing for the subject and operation, gives None, which every
        /// NearestAccessFor* caller takes as the cue to ask the parent.
        /// </summary>
        private static OperationAccess Access(Subject subject, ExternallyReferencedLevel entity,
            Operation operation, IDataLookupHelper dataHelper)
        {
            AccessControlList ac = dataHelper.FindAclForLevel(entity);
            return ac != null ? ac.Access(subject, operation, dataHelper) : OperationAccess.None;
        }

        /// <summary>
        /// Same as Access but evaluated against the merged list from EffectiveAccessControlList.
        /// Entries inherited from ancestors, and for repository items also from the company ACL,
        /// therefore count. A null merged list gives None, which callers treat as not allowed.
        /// </summary>
        private static OperationAccess AccessUsingEffectiveAccessControlList(Subject subject, 
            ExternallyReferencedLevel entity,
            Operation operation, IDataLookupHelper dataHelper)
        {
            AccessControlList ac = EffectiveAccessControlList(entity, dataHelper);
            return ac != null ? ac.Access(subject, operation, dataHelper) : OperationAccess.None;
        }

        /// <summary>
        /// Looks first at the ACL of the content this scheduled category stands for. On None it
        /// climbs: a nested scheduled category recurses, and any other parent is cast to
        /// ScheduledFormatTemplateRegion, so the parent must be one of those two types or the cast
        /// throws InvalidCastException. Full chain: category, region, template, playlist, channel
        /// or location, location ancestors, company.
        /// </summary>
        private static OperationAccess NearestAccessForScheduledCategory(Subject subject, 
            ScheduledCategory schCategory,
            Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess result = Access(subject, schCategory.Content, operation, dataHelper);

            if (result == OperationAccess.None)
            {
                ILevel parent = schCategory.Parent;

                if (parent is ScheduledCategory)
                {
                    result = NearestAccessForScheduledCategory(subject, (ScheduledCategory)parent, operation, dataHelper);
                }
                else
                {
                    result = NearestAccessForScheduledRegion(subject, (ScheduledFormatTemplateRegion)parent, operation, dataHelper);
                }
            }

            return result;
        }

        /// <summary>
        /// Tries the ACL of the template region behind this scheduled region, then continues with
        /// the scheduled template returned by FindParentTemplate.
        /// </summary>
        private static OperationAccess NearestAccessForScheduledRegion(Subject subject, 
            ScheduledFormatTemplateRegion scheduledRegion, 
        Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess result = Access(subject, scheduledRegion.Region, operation, dataHelper);
            if (result == OperationAccess.None)
            {
                result =
                    NearestAccessForScheduledFormatTemplate(subject, scheduledRegion.FindParentTemplate(), operation, dataHelper);
            }

            return result;
        }

        /// <summary>
        /// Tries the template's own ACL, then continues with the playlist returned by
        /// FindParentPlaylist.
        /// </summary>
        private static OperationAccess NearestAccessForScheduledFormatTemplate(Subject subject, 
            ScheduledFormatTemplate scheduledTemplate, 
            Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess result = Access(subject, scheduledTemplate.Template, operation, dataHelper);
            if (result == OperationAccess.None)
            {
                result = NearestAccessForPlaylist(subject,
                    scheduledTemplate.FindParentPlaylist(), operation, dataHelper);
            }

            return result;
        }

        /// <summary>
        /// Checks the playlist's own ACL first. On None, a playlist whose parent is a Channel
        /// continues through that channel. Any other playlist jumps to playlist.Location and climbs
        /// from there.
        /// </summary>
        private static OperationAccess NearestAccessForPlaylist(Subject subject, Playlist playlist, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess result = Access(subject, playlist, operation, dataHelper);
            if (result == OperationAccess.None)
            {
                Channel c = playlist.Parent as Channel;
                if (c != null)
                {
                    result = NearestAccessForChannel(subject, c, operation, dataHelper);
                }
                else
                {
                    result = NearestAccessForLocation(subject, playlist.Location, operation, dataHelper);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the channel's ACL, then the location chain if the parent is a Location. When the
        /// parent is not a Location the result stays None, so the company fallback inside
        /// NearestAccessForLocation is never reached on that path.
        /// </summary>
        private static OperationAccess NearestAccessForChannel(Subject subject, Channel channel, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess result = Access(subject, channel, operation, dataHelper);
            if (result == OperationAccess.None)
            {
                Location l = channel.Parent as Location;
                if (l != null)
                {
                    result = NearestAccessForLocation(subject, l, operation, dataHelper);
                }
            }

            return result;
        }

        /// <summary>
        /// Climbs through ParentLocation until some ACL answers Allow or Deny, or the chain ends,
        /// and only then asks the company ACL. Example: a subject with no entries on a store or its
        /// region but Allow at the company gets Allow after the store lookup, the region lookup and
        /// the company lookup. A Deny found on the store ends the walk at once, even if the company
        /// allows.
        /// </summary>
        private static OperationAccess NearestAccessForLocation(Subject subject, Location location, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess result;
            do
            {
                result = Access(subject, location, operation, dataHelper);
                if (result == OperationAccess.None)
                {
                    location = location.ParentLocation;
                }
            } while (result == OperationAccess.None && location != null);


            // Reached only when every location in the chain answered None. The company is the
            // final authority for the whole location tree.
            if (result == OperationAccess.None)
            {
                result = Access(subject, dataHelper.Company, operation, dataHelper);
            }

            return result;
        }
        #endregion
        #region Public methods

        #region Global methods
        /// <summary>
        /// A null parent means the repository root, so the check runs against the company's
        /// effective ACL. Otherwise it runs against the category's merged ACL, which includes the
        /// category's ancestors and the company ACL. Only Allow grants; None and Deny both give
        /// false.
        /// </summary>
        public static bool CanCreateApp(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;
            ExternallyReferencedLevel refLevel = parent == null ? dataHelper.Company : parent;
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, refLevel, Operation.CompanyCreateApp, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Deleting apps requires exactly the create-app permission on the same parent category, so
        /// the two rights cannot be granted separately.
        /// </summary>
        public static bool CanDeleteApps(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateApp(subject, parent, dataHelper);
        }
        /// <summary>
        /// Follows the same pattern as CanCreateApp but for format templates. A null parent falls
        /// back to the company's effective ACL.
        /// </summary>
        public static bool CanCreateFormatTemplate(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;
            ExternallyReferencedLevel refLevel = parent == null ? dataHelper.Company : parent;
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, refLevel, Operation.CompanyCreateFormatTemplate, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Deleting a format template under a parent requires the same right as creating one there.
        /// </summary>
        public static bool CanDeleteFormatTemplate(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateFormatTemplate(subject, parent, dataHelper);
        }
        /// <summary>
        /// Checks CompanyCreateContent on the category's merged ACL, or on the company when the
        /// parent is null. CanViewContent also passes a null parent here when a content item's
        /// parent is not a ContentCategory.
        /// </summary>
        public static bool CanCreateContent(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;
            ExternallyReferencedLevel refLevel = parent == null ? dataHelper.Company : parent;
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, refLevel, Operation.CompanyCreateContent, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Creating a subcategory is checked with LevelCreateContentCategory on the parent's merged
        /// ACL, or on the company's when there is no parent.
        /// </summary>
        public static bool CanCreateContentCategory(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;
            ExternallyReferencedLevel refLevel = parent == null ? dataHelper.Company : parent;
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, refLevel, Operation.LevelCreateContentCategory, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Checks LevelCreateAppCategory on the parent app category's merged ACL, or on the
        /// company's when the parent is null.
        /// </summary>
        public static bool CanCreateAppCategory(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;
            ExternallyReferencedLevel refLevel = parent == null ? dataHelper.Company : parent;
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, refLevel, Operation.LevelCreateAppCategory, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Deleting an app category requires the same right as creating one under the same parent.
        /// </summary>
        public static bool CanDeleteAppCategory(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateAppCategory(subject, parent, dataHelper);
        }

        /// <summary>
        /// Checks LevelCreateTemplateCategory on the parent template category's merged ACL, or on
        /// the company's when the parent is null.
        /// </summary>
        public static bool CanCreateTemplateCategory(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;
            ExternallyReferencedLevel refLevel = parent == null ? dataHelper.Company : parent;
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, refLevel, Operation.LevelCreateTemplateCategory, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        public static bool CanDeleteTemplateCategory(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateTemplateCategory(subject, parent, dataHelper);
        }

        /// <summary>
        /// Deleting content requires the create-content right on its parent category, or on the
        /// company when the parent is null.
        /// </summary>
        public static bool CanDeleteContent(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateContent(subject, parent, dataHelper);
        }

        /// <summary>
        /// Deleting a content category requires the right to create content categories under the
        /// same parent.
        /// </summary>
        public static bool CanDeleteContentCategory(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateContentCategory(subject, parent, dataHelper);
        }
        #endregion
        #region Level Methods
        /// <summary>
        /// The company is checked with a direct read of its own ACL only. A Location parent uses
        /// the nearest-ancestor walk, which can still end at the company. For non-administrators,
        /// any other parent type, such as a channel or playlist, returns false.
        /// </summary>
        public static bool CanCreateLocation(Subject subject, ILevel parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            bool result = false;
            Company c = dataHelper.Company;
            // The company is matched by reference here, so only the helper's own Company instance
            // takes this branch.
            if (parent == c)
            {
                result = OperationAccess.Allow.Equals(Access(subject, c, Operation.LevelCreateLocation, dataHelper));
            }
            else
            {
                Location l = parent as Location;
                if (l != null)
                {
                    result = OperationAccess.Allow.Equals(NearestAccessForLocation(subject, l, Operation.LevelCreateLocation, dataHelper));
                }
            }
            return result;
        }

        /// <summary>
        /// Deleting a location requires the same right as creating one under the same parent.
        /// </summary>
        public static bool CanDeleteLocation(Subject subject, ILevel parent, IDataLookupHelper dataHelper)
        {
            return CanCreateLocation(subject, parent, dataHelper);
        }

        /// <summary>
        /// Administrators always pass. Everyone else needs LevelCreatePlayer from the nearest
        /// location in the chain that answers, or from the company.
        /// </summary>
        public static bool CanCreatePlayer(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            bool result = !dataHelper.IsAdministrator
                        ? OperationAccess.Allow.Equals(NearestAccessForLocation(subject, location,
                                                                     Operation.LevelCreatePlayer, dataHelper))
                        : true;
            return result;
        }

        /// <summary>
        /// Deleting a player requires the same right as creating one at that location.
        /// CanViewChannel and CanViewPlaylist also use this right as a visibility test.
        /// </summary>
        public static bool CanDeletePlayer(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            return CanCreatePlayer(subject, location, dataHelper);
        }

        /// <summary>
        /// There is no administrator shortcut here. The player goes through the channel walk, so
        /// its own ACL decides first, then its parent location chain, then the company. Only an
        /// Allow for SignAccess returns true.
        /// </summary>
        public static bool CanAccessSign(Subject subject, Machine player, IDataLookupHelper dataHelper)
        {
            //Check if we do have access to sign.
            OperationAccess access = NearestAccessForChannel(subject, player, Operation.SignAccess, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Scans every ACL in the helper for one bound to this level (matched by UniqueId) that
        /// holds any SignAccess entry, Allow or Deny and for any subject, then repeats for each
        /// ancestor. It returns true at the first hit and false after the root. Each level costs a
        /// full pass over AccessControlLists.
        /// </summary>
        public static bool HasSignAccessPermission(ILevel level, IDataLookupHelper dataHelper)
        {
            foreach (var acl in dataHelper.AccessControlLists)
            {
                //Do not check ACEs for users or roles, just check for the presence of a SignAccess ACE.
                if (acl.LevelId == level.UniqueId)
                {
                    foreach (var ace in acl.Entries)
                    {
                        if (ace.Operation == Operation.SignAccess)
                        {
                            return true;
                        }
                    }
                }
            }

            // Recursion stops at the root, whose Parent is null.
            if (level.Parent != null)
            {
                return HasSignAccessPermission(level.Parent, dataHelper);
            }

            return false;
        }

        /// <summary>
        /// Uses the same walk as CanAccessSign but tests for Deny. When nothing up to the company
        /// mentions SignAccess, the result is None, and both methods then return false, so the two
        /// are not complements of each other.
        /// </summary>
        public static bool SignAccessExplicitlyDenied(Subject subject, Machine player, IDataLookupHelper dataHelper)
        {
            //Check if we do have access to sign.
            OperationAccess access = NearestAccessForChannel(subject, player, Operation.SignAccess, dataHelper);
            return OperationAccess.Deny.Equals(access);
        }
        #region View Predicates

        /// <summary>
        /// A subject can view an app if it can edit it, schedule it, or approve or self-approve
        /// items. The approval rights only count when workflow is enabled, because CanApprove and
        /// CanSelfApprove return false otherwise.
        /// </summary>
        private static bool CanViewApp(Subject subject, SignApp app, IDataLookupHelper dataHelper)
        {
            return CanEditAppProperties(subject, app, dataHelper)
                || CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper)
                || CanScheduleApp(subject, app, dataHelper);
        }

        /// <summary>
        /// A template is visible to anyone who can edit it, schedule it, add regions to it, or
        /// schedule content into it. The last check resolves through the CanScheduleContent
        /// overload that takes a Content argument, which tests ContentSchedule on the template's
        /// merged ACL.
        /// </summary>
        private static bool CanViewTemplate(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            return CanEditFormatTemplateProperties(subject, template, dataHelper)
                || CanScheduleFormatTemplate(subject, template, dataHelper)
                || CanAddFormatTemplateRegion(subject, template, dataHelper)
                || CanScheduleContent(subject, template, dataHelper);
        }

        /// <summary>
        /// Decides in three stages: direct rights on the item, then create rights in the container,
        /// then, for categories only, whether any child is visible. Example: a category on which
        /// the subject has no rights, holding one item the subject may edit, is still shown because
        /// the child check finds that item.
        /// </summary>
        public static bool CanViewContent(Subject subject, Content content, IDataLookupHelper dataHelper)
        {
            bool result = dataHelper.IsAdministrator
                || CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper)
                || CanEditContentProperties(subject, content,  dataHelper)
                || CanScheduleContent(subject, content, dataHelper);

            if (!result)
            {
                // For a category, create rights inside the category itself make it visible. For a
                // plain item, the create-content right of its parent decides.
                var cat = content as ContentCategory;
                if (cat != null)
                {
                    result = CanCreateContentCategory(subject, cat, dataHelper)
                        || CanCreateContent(subject, cat, dataHelper);
                }
                else
                {
                    // If the parent is not a ContentCategory, the cast yields null and
                    // CanCreateContent falls back to the company's effective ACL.
                    result = CanCreateContent(subject, content.Parent as ContentCategory, dataHelper);
                }
            }

            if (!result && content is ContentCategory)
            {
                // Only Content children are visited, depth-first, and the loop stops at the first
                // visible one. A single visible item deep in the tree therefore makes every
                // category above it visible.
                foreach (var sub in content.Nodes.Where(x => x is Content))
                {
                    result |= CanViewContent(subject, (Content)sub, dataHelper);
                    if (result)
                    {
                        break;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Chooses the rule by the type of the item's parent. Inside a scheduled region or
        /// category, both the container and the content must be schedulable. Under a scheduled
        /// template, the container alone decides. Under a playlist, the app or template placement
        /// rules apply. Under a channel or location, that level's content-scheduling right decides.
        /// Any other parent gives false.
        /// </summary>
        public static bool CanScheduleItem(Subject subject, ILevel item, IDataLookupHelper dataHelper)
        {
            bool result = false;
            var parentScheduledRegion = item.Parent as ScheduledFormatTemplateRegion;
            if (parentScheduledRegion != null || item.Parent is ScheduledCategory)
            {
                // Both branches of the condition require the item to be a ScheduledContent and its
                // parent to be a ScheduledContent container, or the casts throw
                // InvalidCastException.
                Content c = ((ScheduledContent)item).Content;
                result = CanScheduleContent(dataHelper.User, c, (ScheduledContent)item.Parent, dataHelper);
            }
            else
            {
                var parentScheduledTemplate = item.Parent as ScheduledFormatTemplate;
                if (parentScheduledTemplate != null)
                {
                    // The parent here is a ScheduledFormatTemplate, so CanScheduleContent reaches
                    // its final branch and tests LevelScheduleFormatTemplate rather than
                    // LevelScheduleContent.
                    result = CanScheduleContent(dataHelper.User, (ScheduledContent)item.Parent, dataHelper);
                }
                else if (item.Parent is Playlist)
                {
                    var scheduledSignApp = item as ScheduledSignApp;
                    if (scheduledSignApp != null)
                    {
                        result = CanScheduleApp(dataHelper.User, scheduledSignApp.App, item.Parent, dataHelper);
                    }
                    else
                    {
                        // A non-app item under a playlist must be a ScheduledFormatTemplate, or
                        // the cast throws InvalidCastException.
                        result = CanScheduleFormatTemplate(dataHelper.User, ((ScheduledFormatTemplate)item).Template, item.Parent, dataHelper);
                    }
                }
                else
                {
                    Channel channel = item.Parent as Channel;
                    if (channel != null)
                    {
                        result = CanScheduleContent(dataHelper.User, channel, dataHelper);
                    }
                    else
                    {
                        Location location = item.Parent as Location;
                        if (location != null)
                        {
                            result = CanScheduleContent(dataHelper.User, location, dataHelper);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A category is visible when the subject can edit it, create inside it or schedule apps
        /// from it, or, failing that, when any subcategory or app below it is visible.
        /// Subcategories are checked recursively before apps, and each loop stops at the first
        /// success.
        /// </summary>
        public static bool CanViewAppCategory(Subject subject, SignAppCategory category, IDataLookupHelper dataHelper)
        {
            bool result = dataHelper.IsAdministrator
                        || CanEditAppCategoryProperties(subject, category, dataHelper)
                        || CanCreateAppCategory(subject, category, dataHelper)
                        || CanCreateApp(subject, category, dataHelper)
                        || CanScheduleApps(subject, category, dataHelper);
            if (!result)
            {
                foreach (var sub in category.Categories)
                {
                    result = CanViewAppCategory(subject, sub, dataHelper);
                    if (result)
                    {
                        break;
                    }
                }
            }

            if (!result)
            {
                foreach (var sub in category.Apps)
                {
                    result = CanViewApp(subject, sub, dataHelper);
                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors CanViewAppCategory for format templates: direct rights first, then subcategories
        /// recursively, then the templates held in the category.
        /// </summary>
        public static bool CanViewTemplateCategory(Subject subject, FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            bool result = dataHelper.IsAdministrator
                        || CanEditTemplateCategoryProperties(subject, category, dataHelper)
                        || CanCreateTemplateCategory(subject, category, dataHelper)
                        || CanCreateFormatTemplate(subject, category, dataHelper)
                        || CanScheduleFormatTemplates(subject, category, dataHelper);
            if (!result)
            {
                foreach (var sub in category.Categories)
                {
                    result = CanViewTemplateCategory(subject, sub, dataHelper);
                    if (result)
                    {
                        break;
                    }
                }
            }

            if (!result)
            {
                foreach (var sub in category.Templates)
                {
                    result = CanViewTemplate(subject, sub, dataHelper);
                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies FormatTemplateSchedule to the category's merged ACL. There is no administrator
        /// shortcut, although CanViewTemplateCategory tests IsAdministrator before it gets here.
        /// </summary>
        public static bool CanScheduleFormatTemplates(Subject subject, FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(AccessUsingEffectiveAccessControlList(subject, category,
                                                                  Operation.FormatTemplateSchedule, dataHelper));
        }

        /// <summary>
        /// Applies AppSchedule to the app category's merged ACL, with no administrator shortcut.
        /// </summary>
        public static bool CanScheduleApps(Subject subject, SignAppCategory category, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(AccessUsingEffectiveAccessControlList(subject, category,
                                                                  Operation.AppSchedule, dataHelper));
        }
        /// <summary>
        /// Administrators see everything. For anyone else the checks run in order: type-specific
        /// rights, then scheduled items take the visibility of their nearest Location ancestor,
        /// then locations and categories become visible through any visible child, then approvers
        /// see playlists and channels that hold a scheduled app. Subscriptions are always visible.
        /// Each later stage runs only while the result is still false.
        /// </summary>
        public static bool CanViewLevel(Subject subject, ILevel level, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (!dataHelper.IsAdministrator)
            {
                result = CanCreateLocation(subject, level, dataHelper)
                    || CanEditLevelProperties(subject, level, dataHelper)
                    || CanDeploy(subject, level, dataHelper)
                    || (level is Location && CanViewLocation(subject, (Location)level, dataHelper))
                    || (level is Channel && CanViewChannel(subject, (Channel)level, dataHelper))
                    || (level is Playlist && CanViewPlaylist(subject, (Playlist)level, dataHelper))
                    || (level is SignApp && CanViewApp(subject, (SignApp)level, dataHelper))
                    || (level is FormatTemplate && CanViewTemplate(subject, (FormatTemplate)level, dataHelper))
                    || (level is Content && CanViewContent(subject, (Content)level, dataHelper))
                    || (level is FormatTemplateCategory && CanViewTemplateCategory(subject, (FormatTemplateCategory)level, dataHelper))
                    || (level is SignAppCategory && CanViewAppCategory(subject, (SignAppCategory)level, dataHelper))
                    || level is Subscription;
            }
            else
            {
                result = true;
            }

            // Computed once, even for administrators, and reused by the scheduled-item stage and
            // the playlist/channel stage below.
            bool approveFlag = CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper);

            var schContainer = level as IScheduled;
            if (!result && schContainer != null)
            {
                // Scheduled items carry no ACL of their own in this check, so the first Location
                // above them decides. An approver can additionally see a ScheduledSignApp even
                // when that location is hidden.
                var p = level.FindFirstAncestor<Location>();
                result = CanViewLevel(subject, p, dataHelper) || (level is ScheduledSignApp && approveFlag);
            }

            if (!result)
            {
                // Only locations and categories gain visibility from their children. The recursion
                // is depth-first and stops at the first visible child.
                if (level is Location || level is CategoryBase)
                {
                    foreach (var child in level.Nodes)
                    {
                        result |= CanViewLevel(subject, child, dataHelper);
                        if (result) break;
                    }
                }
            }

            // Lets approvers reach any playlist or channel that holds at least one scheduled app,
            // even without other rights there. A channel is examined through its Playlist.
            if (!result && approveFlag && (level is Playlist || level is Channel))
            {
                //Check scheduled sign app one more time (inefficient!!!)
                var pl = level as Playlist;
                if (pl == null)
                {
                    pl = ((Channel)level).Playlist;
                }

                bool hasSch = false;
                // keepGoing is an out parameter, so it must be assigned on every call. Setting it
                // to false at the first ScheduledSignApp lets the iteration end there.
                pl.IterateScheduledContent((ScheduledContent sc, out bool keepGoing) =>
                {
                    keepGoing = true;
                    if (sc is ScheduledSignApp)
                    {
                        hasSch = true;
                        keepGoing = false;
                    }
                });

                if (hasSch)
                {
                    result = true;
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// True when the subject may create apps in this category or in any subcategory at any
        /// depth. Any() stops at the first subtree that allows it.
        /// </summary>
        public static bool CanCreateAppRecursive(Subject subject, SignAppCategory category, IDataLookupHelper dataHelper)
        {
            bool result = CanCreateApp(subject, category, dataHelper);

            if (!result)
            {
                //Recursive through subcateogires
                result = category.Categories.Any(x => CanCreateAppRecursive(subject, x, dataHelper));
            }

            return result;
        }

        /// <summary>
        /// Same recursive search as CanCreateAppRecursive, applied to format template categories.
        /// </summary>
        public static bool CanCreateFormatTemplateRecursive(Subject subject, FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            bool result = CanCreateFormatTemplate(subject, category, dataHelper);

            if (!result)
            {
                result = category.Categories.Any(
                    x => CanCreateFormatTemplateRecursive(subject, x, dataHelper));
            }

            return result;
        }
        #region CanView Helper Methods

        /// <summary>
        /// The company is always visible. Any other location is visible to anyone who can create
        /// locations or players there, deploy to it, or schedule templates, content or apps at it.
        /// The schedule calls use the Location overloads, so each right is resolved by the
        /// nearest-ancestor walk.
        /// </summary>
        private static bool CanViewLocation(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            return location is Company || CanCreateLocation(subject, location, dataHelper) || CanCreatePlayer(subject, location, dataHelper)
                || CanDeploy(subject, location, dataHelper) || CanScheduleFormatTemplates(subject, location, dataHelper)
                || CanScheduleContent(subject, location, dataHelper) || CanScheduleApps(subject, location, dataHelper);
        }

        /// <summary>
        /// A channel is visible to anyone who can deploy to it, schedule on it, or manage players
        /// at its location. The approval rights make every channel visible to approvers while
        /// workflow is enabled.
        /// </summary>
        public static bool CanViewChannel(Subject subject, Channel channel, IDataLookupHelper dataHelper)
        {
            return CanDeploy(subject, channel, dataHelper)
                || CanScheduleFormatTemplates(subject, channel, dataHelper)
                || CanScheduleContent(subject, channel, dataHelper)
                || CanScheduleApps(subject, channel, dataHelper)
                || CanDeletePlayer(subject, channel.Location, dataHelper)
                || CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper);
        }

        /// <summary>
        /// Unlike channels, playlists have no approval or deploy rule here. Scheduling rights on
        /// the playlist, or player rights at its location, decide.
        /// </summary>
        public static bool CanViewPlaylist(Subject subject, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return CanScheduleFormatTemplates(subject, playlist, dataHelper)
                || CanScheduleContent(subject, playlist, dataHelper)
                || CanScheduleApps(subject, playlist, dataHelper)
                || CanDeletePlayer(subject, playlist.Location, dataHelper);
        }
        #endregion
        /// <summary>
        /// Dispatches on the level's type, and the first type that matches in this order wins:
        /// company, location, channel, playlist, template region, template, template category,
        /// content, app category. Location-tree levels use the nearest-ACL walk, while repository
        /// items use their own edit predicates. Any other level type gives false for
        /// non-administrators.
        /// </summary>
        public static bool CanEditLevelProperties(Subject subject, ILevel level, IDataLookupHelper dataHelper)
        {
            bool result = dataHelper.IsAdministrator;
            if (!result)
            {
                Company c = dataHelper.Company;
                if (level == c)
                {
                    result = OperationAccess.Allow.Equals(Access(subject, c, Operation.LevelEditProperties, dataHelper));
                }
                else
                {
                    Location l = level as Location;
                    if (l != null)
                    {
                        result = OperationAccess.Allow.Equals(NearestAccessForLocation(subject, l, Operation.LevelEditProperties, dataHelper));
                    }
                    else
                    {
                        Channel c2 = level as Channel;
                        if (c2 != null)
                        {
                            result = OperationAccess.Allow.Equals(NearestAccessForChannel(subject, c2, Operation.LevelEditProperties, dataHelper));
                        }
                        else
                        {
                            Playlist pl = level as Playlist;
                            if (pl != null)
                            {
                                result = OperationAccess.Allow.Equals(NearestAccessForPlaylist(subject, pl, Operation.LevelEditProperties, dataHelper));
                            }
                            else
                            {
                                FormatTemplateRegion r = level as FormatTemplateRegion;
                                if (r != null)
                                {
                                    result = CanEditFormatTemplateRegionProperties(subject, r, dataHelper);
                                }
                                else
                                {
                                    FormatTemplate t = level as FormatTemplate;
                                    if (t != null)
                                    {
                                        result = CanEditFormatTemplateProperties(subject, t, dataHelper);
                                    }
                                    else
                                    {
                                        FormatTemplateCategory tc = level as FormatTemplateCategory;
                                        if (tc != null)
                                        {
                                            result = CanEditTemplateCategoryProperties(subject, tc, dataHelper);
                                        }
                                        else
                                        {
                                            // Content items, including SignApp, which
                                            // CanEditContentProperties routes to the app rule, all
                                            // take this branch.
                                            Content content = level as Content;
                                            if (content != null)
                                            {
                                                result = CanEditContentProperties(subject, content, dataHelper);
                                            }
                                            else
                                            {
                                                SignAppCategory ac = level as SignAppCategory;
                                                if (ac != null)
                                                {
                                                    result = CanEditAppCategoryProperties(subject, ac, dataHelper);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Unlike the category variant, this check has no administrator shortcut. The app's merged
        /// ACL must allow AppEditProperties.
        /// </summary>
        public static bool CanEditAppProperties(Subject subject, SignApp app,
            IDataLookupHelper dataHelper)
        {
            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, app,
                                                                  Operation.AppEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// App categories are gated by the same AppEditProperties operation as the apps themselves.
        /// </summary>
        public static bool CanEditAppCategoryProperties(Subject subject, SignAppCategory category, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, category,
                                                                  Operation.AppEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Template categories share FormatTemplateEditProperties with the templates they hold.
        /// </summary>
        public static bool CanEditTemplateCategoryProperties(Subject subject, FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, category,
                                                                  Operation.FormatTemplateEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        public static bool CanEditFormatTemplateProperties(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, template,
                                                                  Operation.FormatTemplateEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Adding a region needs FormatTemplateAddRegion on the template's merged ACL, so a grant
        /// on an ancestor category also counts.
        /// </summary>
        public static bool CanAddFormatTemplateRegion(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, template,
                                                                  Operation.FormatTemplateAddRegion, dataHelper);

            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Removing a region requires the same right as adding one.
        /// </summary>
        public static bool CanRemoveFormatTemplateRegion(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            return CanAddFormatTemplateRegion(subject, template, dataHelper);
        }

        /// <summary>
        /// Administrators pass. Otherwise the region's merged ACL must allow
        /// FormatTemplateRegionSchedule.
        /// </summary>
        public static bool CanScheduleFormatTemplateRegion(Subject subject, FormatTemplateRegion templateRegion, IDataLookupHelper dataHelper)
        {
            return !dataHelper.IsAdministrator
                    ? OperationAccess.Allow.Equals(
                        AccessUsingEffectiveAccessControlList(subject, templateRegion,
                                            Operation.FormatTemplateRegionSchedule, dataHelper))
                    : true;
        }

        /// <summary>
        /// This check looks only at the app itself, with no administrator shortcut. The placement
        /// overloads further down combine it with a right on the target channel or playlist.
        /// </summary>
        public static bool CanScheduleApp(Subject subject, SignApp app, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(
                AccessUsingEffectiveAccessControlList(subject, app,
                                    Operation.AppSchedule, dataHelper));
        }

        /// <summary>
        /// Administrators pass. Otherwise FormatTemplateSchedule must be allowed on the template's
        /// merged ACL, without regard to where it is placed.
        /// </summary>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            return !dataHelper.IsAdministrator
                    ? OperationAccess.Allow.Equals(
                        AccessUsingEffectiveAccessControlList(subject, template,
                                            Operation.FormatTemplateSchedule, dataHelper))
                    : true;
        }

        /// <summary>
        /// Needs two grants for non-administrators: LevelScheduleFormatTemplate at the location,
        /// found by the nearest-ancestor walk, and FormatTemplateSchedule on the template's merged
        /// ACL. Example: a location allowed at the company but with the template denied in its
        /// category gives false.
        /// </summary>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, Location location, IDataLookupHelper dataHelper)
        {
            if (!dataHelper.IsAdministrator)
            {
                return CanScheduleFormatTemplates(subject, location, dataHelper)
                        ? OperationAccess.Allow.Equals(
                            AccessUsingEffectiveAccessControlList(subject, template,
                                                Operation.FormatTemplateSchedule, dataHelper))
                        : false;
            }

            return true;
        }

        /// <summary>
        /// Administrators pass. Otherwise the nearest location, or the company, must allow
        /// LevelScheduleFormatTemplate.
        /// </summary>
        public static bool CanScheduleFormatTemplates(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator
                    ? true
                    : OperationAccess.Allow.Equals(
                        NearestAccessForLocation(subject, location, Operation.LevelScheduleFormatTemplate, dataHelper));
        }

        /// <summary>
        /// Dispatches on the runtime type: a Machine goes to the machine rule, and a Playlist is
        /// checked against the location it belongs to. Anything else gives false.
        /// </summary>
        public static bool CanSubscribe(Subject subject, Channel channel, ILevel machineOrPlaylist, IDataLookupHelper dataHelper)
        {
            bool result = false;
            Machine m = machineOrPlaylist as Machine;
            if (m != null)
            {
                result = CanSubscribe(dataHelper.User, channel, m, dataHelper);
            }
            else
            {
                Playlist p = machineOrPlaylist as Playlist;
                if (p != null)
                {
                    result = CanSubscribe(dataHelper.User, channel, p.Location, dataHelper);
                }
            }
            return result;
        }

        /// <summary>
        /// The subject must first be able to schedule templates on the machine. After that, only an
        /// explicit Deny on the channel's own ACL blocks, so a channel with no ACL, or no matching
        /// entry, yields None and the subscription is allowed.
        /// </summary>
        public static bool CanSubscribe(Subject subject, Channel channel, Machine machine, IDataLookupHelper dataHelper)
        {
            if (!dataHelper.IsAdministrator)
            {
                if (CanScheduleFormatTemplates(subject, machine, dataHelper))
                {
                    OperationAccess access = Access(subject, channel, Operation.LevelScheduleFormatTemplate, dataHelper);
                    return !OperationAccess.Deny.Equals(access);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same two-step rule as the machine variant: the location must grant template scheduling
        /// through its nearest ancestor, and the channel's own ACL must not deny it.
        /// </summary>
        public static bool CanSubscribe(Subject subject, Channel channel, Location location, IDataLookupHelper dataHelper)
        {
            if (!dataHelper.IsAdministrator)
            {
                if (CanScheduleFormatTemplates(subject, location, dataHelper))
                {
                    OperationAccess access = Access(subject, channel, Operation.LevelScheduleFormatTemplate, dataHelper);
                    return !OperationAccess.Deny.Equals(access);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Administrators pass. Otherwise LevelScheduleContent is resolved by the walk from this
        /// location up to the company.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            return !dataHelper.IsAdministrator
                    ? OperationAccess.Allow.Equals(NearestAccessForLocation(subject, location,
                        Operation.LevelScheduleContent, dataHelper))
                    : true;
        }

        /// <summary>
        /// Administrators pass. Otherwise the channel's ACL decides first, then its parent location
        /// chain.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, Channel channel, IDataLookupHelper dataHelper)
        {
            return !dataHelper.IsAdministrator
                    ? OperationAccess.Allow.Equals(NearestAccessForChannel(subject, channel,
                        Operation.LevelScheduleContent, dataHelper))
                    : true;
        }

        /// <summary>
        /// This variant has no administrator shortcut. The playlist, then its channel or location
        /// chain, must allow LevelScheduleContent.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(NearestAccessForPlaylist(subject, playlist,
                        Operation.LevelScheduleContent, dataHelper));
        }

        /// <summary>
        /// Unscheduling a template from a location requires the same two grants as scheduling it.
        /// </summary>
        public static bool CanUnscheduleFormatTemplate(Subject subject, FormatTemplate template, Location location, IDataLookupHelper dataHelper)
        {
            return CanScheduleFormatTemplate(subject, template, location, dataHelper);
        }

        /// <summary>
        /// Unscheduling an app from a playlist requires the same rights as scheduling it there.
        /// </summary>
        public static bool CanUnscheduleApp(Subject subject, SignApp app, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return CanScheduleApp(subject, app, playlist, dataHelper);
        }

        /// <summary>
        /// Both the channel's LevelScheduleApp, found by the nearest walk, and the app's
        /// AppSchedule, from its merged ACL, must be Allow. There is no administrator shortcut.
        /// </summary>
        public static bool CanScheduleApp(Subject subject, SignApp app, Channel channel, IDataLookupHelper dataHelper)
        {
            if (CanScheduleApps(subject, channel, dataHelper))
            {
                return OperationAccess.Allow.Equals(
                AccessUsingEffectiveAccessControlList(subject, app,
                                    Operation.AppSchedule, dataHelper));
            }

            return false;
        }

        /// <summary>
        /// For non-administrators, the channel must allow template scheduling and the template
        /// itself must allow FormatTemplateSchedule.
        /// </summary>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, Channel channel, IDataLookupHelper dataHelper)
        {
            if (!dataHelper.IsAdministrator)
            {
                if (CanScheduleFormatTemplates(subject, channel, dataHelper))
                {
                    return OperationAccess.Allow.Equals(
                        AccessUsingEffectiveAccessControlList(subject, template,
                                            Operation.FormatTemplateSchedule, dataHelper));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same two-grant rule as the channel variant, with the playlist's nearest-ancestor walk in
        /// place of the channel's.
        /// </summary>
        public static bool CanScheduleApp(Subject subject, SignApp app, Playlist playlist, IDataLookupHelper dataHelper)
        {
            if (CanScheduleApps(subject, playlist, dataHelper))
            {
                return OperationAccess.Allow.Equals(
                    AccessUsingEffectiveAccessControlList(subject, app,
                                        Operation.AppSchedule, dataHelper));
            }

            return false;
        }

        /// <summary>
        /// Playlist variant of the template placement rule: the playlist chain must allow template
        /// scheduling and the template's merged ACL must allow FormatTemplateSchedule.
        /// </summary>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, Playlist playlist, IDataLookupHelper dataHelper)
        {
            if (!dataHelper.IsAdministrator)
            {
                if (CanScheduleFormatTemplates(subject, playlist, dataHelper))
                {
                    return OperationAccess.Allow.Equals(
                        AccessUsingEffectiveAccessControlList(subject, template,
                                            Operation.FormatTemplateSchedule, dataHelper));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// A Playlist walks from the playlist. Anything else is cast to Channel, so the argument
        /// must be a playlist or a channel or the cast throws InvalidCastException.
        /// </summary>
        public static bool CanScheduleApps(Subject subject, ExternallyReferencedLevel player, IDataLookupHelper dataHelper)
        {
            Playlist p = player as Playlist;
            return OperationAccess.Allow.Equals(p != null
                ? NearestAccessForPlaylist(subject, p, Operation.LevelScheduleApp, dataHelper)
                : NearestAccessForChannel(subject, (Channel)player,
                                                    Operation.LevelScheduleApp, dataHelper));
        }

        /// <summary>
        /// Resolves LevelScheduleApp by the location walk, ending at the company, with no
        /// administrator shortcut.
        /// </summary>
        public static bool CanScheduleApps(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(NearestAccessForLocation(subject, location,
                                                Operation.LevelScheduleApp, dataHelper));
        }

        /// <summary>
        /// Administrators pass. Otherwise a playlist walks from the playlist and any other argument
        /// is cast to Channel, with the same precondition as CanScheduleApps.
        /// </summary>
        public static bool CanScheduleFormatTemplates(Subject subject, ExternallyReferencedLevel player, IDataLookupHelper dataHelper)
        {
            if (!dataHelper.IsAdministrator)
            {
                Playlist p = player as Playlist;
                return OperationAccess.Allow.Equals(p != null
                    ? NearestAccessForPlaylist(subject, p,
                        Operation.LevelScheduleFormatTemplate, dataHelper) : NearestAccessForChannel(subject, (Channel)player,
                                                                        Operation.LevelScheduleFormatTemplate, dataHelper));
            }

            return true;
        }

        /// <summary>
        /// Unscheduling a template from a playlist requires the same rights as scheduling it there.
        /// </summary>
        public static bool CanUnscheduleFormatTemplate(Subject subject, FormatTemplate template, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator ? true : CanScheduleFormatTemplate(subject, template, playlist, dataHelper);
        }

        public static bool CanUnscheduleFormatTemplate(Subject subject, FormatTemplate template, Channel channel, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator ? true : CanScheduleFormatTemplate(subject, template, channel, dataHelper);
        }

        /// <summary>
        /// Dispatches on the level's type: channel, playlist, or a scheduled item whose parent
        /// region is found by FindParentRegion. For scheduled items only the region's
        /// LevelScheduleApp walk decides, not the app's own ACL. Any other level, or a scheduled
        /// item with no region, gives false.
        /// </summary>
        public static bool CanScheduleApp(Subject subject, SignApp app, ILevel level, IDataLookupHelper dataHelper)
        {
            bool result = false;
            Channel channel = level as Channel;
            if (channel != null)
            {
                result = CanScheduleApp(dataHelper.User, app, channel, dataHelper);
            }
            else
            {
                Playlist playlist = level as Playlist;
                if (playlist != null)
                {
                    return CanScheduleApp(subject, app, playlist, dataHelper);
                }
                else
                {
                    ScheduledContent scheduledContent = level as ScheduledContent;
                    if (scheduledContent != null)
                    {
                        var region = scheduledContent.FindParentRegion();
                        if (region != null)
                        {
                            return CanScheduleApp(subject, region, dataHelper);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts only a channel or a playlist. Any other level gives false.
        /// </summary>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, ILevel channelOrPlaylist, IDataLookupHelper dataHelper)
        {
            bool result = false;
            Channel channel = channelOrPlaylist as Channel;
            if (channel != null)
            {
                result = CanScheduleFormatTemplate(dataHelper.User, template, channel, dataHelper);
            }
            else
            {
                Playlist playlist = channelOrPlaylist as Playlist;
                if (playlist != null)
                {
                    return CanScheduleFormatTemplate(subject, template, playlist, dataHelper);
                }
            }
            return result;
        }

        /// <summary>
        /// Routes apps to the app edit rule and categories to the category rule, which uses the
        /// same ContentEditProperties operation. Other content is checked directly against its
        /// merged ACL.
        /// </summary>
        public static bool CanEditContentProperties(Subject subject, Content content, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            bool result = false;

            SignApp app = content as SignApp;
            if (app != null)
            {
                result = CanEditAppProperties(subject, app, dataHelper);
            }
            else
            {
                ContentCategory category = content as ContentCategory;
                if (category != null)
                {
                    result = CanEditContentCategoryProperties(subject, category, dataHelper);
                }
                else
                {
                    OperationAccess access = AccessUsingEffectiveAccessControlList(subject, content, Operation.ContentEditProperties, dataHelper);
                    result = OperationAccess.Allow.Equals(access);
                }

            }

            return result;
        }

        public static bool CanEditContentCategoryProperties(Subject subject, ContentCategory category, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, category, Operation.ContentEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }

        /// <summary>
        /// Both the container and the content must allow scheduling. Apps use the app operations
        /// instead: the container must be a scheduled region that allows LevelScheduleApp. Example:
        /// content allowed but placed in a region whose chain denies LevelScheduleContent gives
        /// false.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, Content content, ScheduledContent schContainer,
            IDataLookupHelper dataHelper)
        {
            SignApp app = content as SignApp;
            if (app != null)
            {
                return dataHelper.IsAdministrator || (CanScheduleApp(subject, schContainer, dataHelper)
                       && CanScheduleApp(subject, app, dataHelper));
            }

            return dataHelper.IsAdministrator || (CanScheduleContent(subject, schContainer, dataHelper)
                       && CanScheduleContent(subject, content, dataHelper));
        }

        /// <summary>
        /// Apps go to CanScheduleApp. Other content needs ContentSchedule on its merged ACL, and a
        /// category additionally requires every child to be schedulable, recursively. An empty
        /// category that is itself allowed passes.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, Content content, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            bool result = false;
            SignApp app = content as SignApp;
            if (app != null)
            {
                return CanScheduleApp(subject, app, dataHelper);
            }

            OperationAccess access = AccessUsingEffectiveAccessControlList(subject, content,
                                                                  Operation.ContentSchedule, dataHelper);

            result = OperationAccess.Allow.Equals(access);
            if (result && content is ContentCategory)
            {
                // The category stores child ids, which are resolved through the helper. An id that
                // FindContent cannot resolve makes the whole category unschedulable. Example: of
                // three children, the second denied stops the loop after two lookups with false.
                foreach (var subId in content.Contents.Values)
                {

                    Content sub = dataHelper.FindContent(subId);
                    result = sub != null && CanScheduleContent(subject, sub, dataHelper);
                    if (!result)
                    {
                        break;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// A direct child of the category uses the normal content rule. For anything else, a direct
        /// LevelScheduleContent Allow on the item's own ACL is enough. Failing that, the category's
        /// own scheduling check decides.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, Content content, ContentCategory category,
            IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (content.Parent == category)
            {
                result = CanScheduleContent(subject, content, dataHelper);
            }
            else
            {
                OperationAccess access = Access(subject, content, Operation.LevelScheduleContent, dataHelper);
                result = OperationAccess.Allow.Equals(access);
                if (!result)
                {
                    result = CanScheduleContent(subject, category, dataHelper);
                }
            }

            return result;
        }

        /// <summary>
        /// Only a scheduled region can take an app. For non-administrators, any other container
        /// type gives false.
        /// </summary>
        public static bool CanScheduleApp(Subject subject, ScheduledContent schContainer, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            ScheduledFormatTemplateRegion region = schContainer as ScheduledFormatTemplateRegion;
            return region != null && CanScheduleApp(subject, region, dataHelper);
        }

        /// <summary>
        /// Climbs from the region through the template, playlist and channel or location chain to
        /// the company, looking for LevelScheduleApp.
        /// </summary>
        public static bool CanScheduleApp(Subject subject, ScheduledFormatTemplateRegion schRegion, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(NearestAccessForScheduledRegion(subject, schRegion,
                            Operation.LevelScheduleApp, dataHelper));
        }

        /// <summary>
        /// A scheduled category or region is checked for LevelScheduleContent through its own
        /// chain. Any other container is cast to ScheduledFormatTemplate and checked for
        /// LevelScheduleFormatTemplate, so the container must be one of those three types or the
        /// cast throws InvalidCastException.
        /// </summary>
        public static bool CanScheduleContent(Subject subject, ScheduledContent schContainer, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            ScheduledCategory category = schContainer as ScheduledCategory;
            if (category != null)
            {
                return OperationAccess.Allow.Equals(NearestAccessForScheduledCategory(subject, category,
                                        Operation.LevelScheduleContent, dataHelper));
            }

            ScheduledFormatTemplateRegion region = schContainer as ScheduledFormatTemplateRegion;
            if (region != null)
            {
                return OperationAccess.Allow.Equals(NearestAccessForScheduledRegion(subject, region,
                                                Operation.LevelScheduleContent, dataHelper));
            }

            return OperationAccess.Allow.Equals(NearestAccessForScheduledFormatTemplate(subject,
                            (ScheduledFormatTemplate)schContainer, Operation.LevelScheduleFormatTemplate, dataHelper));
        }

        /// <summary>
        /// Unscheduling content from a container requires the same rights as scheduling it there.
        /// </summary>
        public static bool CanUnscheduleContent(Subject subject, Content content, ScheduledContent schContainer,
            IDataLookupHelper dataHelper)
        {
            return CanScheduleContent(subject, content, schContainer, dataHelper);
        }

        /// <summary>
        /// The region's own ACL decides when it answers, so an explicit Deny returns false without
        /// consulting the template. Only None falls back to the parent template's edit rule. A
        /// region whose parent is not a FormatTemplate then stays false.
        /// </summary>
        public static bool CanEditFormatTemplateRegionProperties(Subject subject, FormatTemplateRegion region, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            OperationAccess access = Access(subject, region, Operation.FormatTemplateRegionEditProperties, dataHelper);
            bool result = OperationAccess.Allow.Equals(access);
            if (access == OperationAccess.None)
            {
                //Check on the parent.
                FormatTemplate template = region.Parent as FormatTemplate;
                if (template != null)
                {
                    result = CanEditFormatTemplateProperties(subject, template, dataHelper);
                }
            }
            return result;
        }

        /// <summary>
        /// Deploy rights are checked on the company directly, on a location through the nearest
        /// walk, and on a channel through the channel walk. For non-administrators, any other level
        /// gives false.
        /// </summary>
        public static bool CanDeploy(Subject subject, ILevel level, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator) return true;

            bool result = false;
            Company c = dataHelper.Company;
            if (level == c)
            {
                result = OperationAccess.Allow.Equals(Access(subject, c, Operation.LevelDeploy, dataHelper));
            }
            else
            {
                Location l = level as Location;
                if (l != null)
                {
                    result = OperationAccess.Allow.Equals(NearestAccessForLocation(subject, l, Operation.LevelDeploy, dataHelper));
                }
                else
                {
                    Channel ch = level as Channel;
                    if (ch != null)
                    {
                        result = OperationAccess.Allow.Equals(NearestAccessForChannel(subject, ch, Operation.LevelDeploy, dataHelper));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scans every ACL in the helper, whatever level it belongs to, and returns true as soon as
        /// one allows any of the listed template operations. There is no administrator shortcut,
        /// and an empty ACL collection gives false.
        /// </summary>
        public static bool CanUseTemplates(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;

            foreach (var acl in dataHelper.AccessControlLists)
            {
                if (acl.Access(subject, Operation.CompanyCreateFormatTemplate, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateAddRegion, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateEditProperties, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateRegionEditProperties, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateRegionSchedule, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateSchedule, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.LevelCreateTemplateCategory, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.LevelScheduleFormatTemplate, dataHelper) == OperationAccess.Allow
                    )
                {
                    //Operation to access template
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Approvers qualify immediately. Anyone else needs an Allow for any app operation in any
        /// ACL held by the helper.
        /// </summary>
        public static bool CanUseApps(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper);

            if (!result)
            {
                foreach (var acl in dataHelper.AccessControlLists)
                {
                    if (acl.Access(subject, Operation.CompanyCreateApp, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.AppEditProperties, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.AppSchedule, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.LevelScheduleApp, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.LevelCreateAppCategory, dataHelper) == OperationAccess.Allow
                        )
                    {
                        //Operation to access apps
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same scan as CanUseApps but for the content operations, again letting approvers through
        /// first.
        /// </summary>
        public static bool CanUseContent(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper);

            if (!result)
            {
                foreach (var acl in dataHelper.AccessControlLists)
                {
                    if (acl.Access(subject, Operation.CompanyCreateContent, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.ContentEditProperties, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.ContentSchedule, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.LevelCreateContentCategory, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.LevelScheduleContent, dataHelper) == OperationAccess.Allow
                        )
                    {
                        //Operation to access content
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Approval only exists while workflow is enabled. Missing settings, or workflow switched
        /// off, give false without reading any ACL. Only the company's own ACL is consulted.
        /// </summary>
        public static bool CanApprove(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (dataHelper.Settings != null && dataHelper.Settings.WorkflowEnabled)
            {
                result = Access(subject, dataHelper.Company, Operation.ApproveItem, dataHelper) == OperationAccess.Allow;
            }
            return result;
        }

        /// <summary>
        /// Reads the company ACL for ApproveItem without checking Settings, so the result ignores
        /// whether workflow is enabled.
        /// </summary>
        public static bool CanApproveWorkflowEnabled(Subject subject, IDataLookupHelper dataHelper)
        {
            return Access(subject, dataHelper.Company, Operation.ApproveItem, dataHelper) == OperationAccess.Allow;
        }

        /// <summary>
        /// Same workflow gate as CanApprove, with the SelfApprove operation read from the company
        /// ACL.
        /// </summary>
        public static bool CanSelfApprove(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (dataHelper.Settings != null && dataHelper.Settings.WorkflowEnabled)
            {
                result = Access(subject, dataHelper.Company, Operation.SelfApprove, dataHelper) == OperationAccess.Allow;
            }
            return result;
        }
        #endregion
        #region Calculation methods

        /// <summary>
        /// Includes the level's own ACL entries together with the inherited ones.
        /// </summary>
        public static AccessControlList EffectiveAccessControlList(ILevel level, IDataLookupHelper dataHelper)
        {
            return EffectiveAccessControlListImpl(level, dataHelper, false);
        }

        /// <summary>
        /// Leaves out the level's own ACL, so the result shows only what ancestors, and for
        /// repository items the company, pass down.
        /// </summary>
        public static AccessControlList EffectiveInheritedAccessControlList(ILevel level, IDataLookupHelper dataHelper)
        {
            return EffectiveAccessControlListImpl(level, dataHelper, true);
        }

        /// <summary>
        /// Location-tree levels merge their ancestors' ACLs. Content and categories do the same and
        /// then layer the company ACL on top. Any other externally referenced level returns just
        /// its own ACL, whatever inheritedAclOnly says. A level that is not an
        /// ExternallyReferencedLevel gives null.
        /// </summary>
        private static AccessControlList EffectiveAccessControlListImpl(ILevel level, IDataLookupHelper dataHelper,
            bool inheritedAclOnly)
        {
            AccessControlList result = null;

            var entity = level as ExternallyReferencedLevel;
            if (entity != null)
            {
                if (entity is Location || entity is Channel || entity is Playlist)
                {
                    result = EffectiveAccessControlListForTreeItem(dataHelper, entity, inheritedAclOnly);
                }
                else if (entity is Content || entity is CategoryBase)
                {
                    result = EffectiveAccessControlListForRepositoryItem(entity, dataHelper, inheritedAclOnly);
                }
                else
                {
                    result = dataHelper.FindAclForLevel(entity);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a fresh ACL by walking from the level up through Parent. The level's own entries
        /// keep their operation, while each ancestor entry is expanded by
        /// OperationDescriptor.ChildOperationsFromParentOperation. Every result is filtered to the
        /// operations valid for this entity type. The nearest level wins for a given subject and
        /// operation, because later levels skip pairs already collected. Every ancestor must be an
        /// ExternallyReferencedLevel for the cast below.
        /// </summary>
        private static AccessControlList EffectiveAccessControlListForTreeItem(IDataLookupHelper dataHelper,
            ExternallyReferencedLevel extLevel, bool inheritedAclOnly)
        {
            AccessControlList result = new AccessControlList(extLevel);
            Operation[] operationsList = OperationDescriptor.OperationsForEntity(extLevel);

            List<AccessControlEntry> resultEntries = new List<AccessControlEntry>();
            ILevel level = extLevel;
            bool inheritedAcl = false;

            while (level != null)
            {
                // we only want the parent's ACLs while working our way up, not the target entity
                AccessControlList acl = null;
                if (!inheritedAclOnly || level.UniqueId != extLevel.UniqueId)
                {
                    acl = dataHelper.FindAclForLevel((ExternallyReferencedLevel)level);
                }

                if (acl != null)
                {
                    ApplyAcesFromAcl(operationsList, resultEntries, inheritedAcl, acl);
                }

                level = level.Parent;
                // Only the starting level counts as not inherited. Every ancestor's entries are
                // expanded and marked Inherited.
                inheritedAcl = true;
            }

            result.Entries = resultEntries;
            return result;
        }

        /// <summary>
        /// Adds each entry of one ACL, expanded as needed, to resultEntries. An expanded operation
        /// is skipped when it is not valid for the target entity, when another entry of the same
        /// ACL names that operation for the same subject directly, or when resultEntries already
        /// holds that subject and operation from a nearer level or an earlier entry. The Allow or
        /// Deny value is copied unchanged.
        /// </summary>
        private static void ApplyAcesFromAcl(
            Operation[] operationsList, List<AccessControlEntry> resultEntries, bool inherited, AccessControlList acl)
        {
            foreach (var ace in acl.Entries)
            {
                var opList = inherited ? OperationDescriptor.ChildOperationsFromParentOperation(ace.Operation) :
                    new [] { ace.Operation };
                for (int i = 0; i < opList.Length; i++)
                {
                    Operation childOp = opList[i];
                    // Compares against other entries of the same ACL only; Equals excludes the
                    // entry being expanded.
                    var containsHigher = acl.Entries
                        .Any(s => !s.Equals(ace) && (s.Operation == childOp && s.SubjectId == ace.SubjectId));
                    // resultEntries grows during this loop, so the first entry to produce a given
                    // subject and operation keeps it.
                    var containsLower = resultEntries
                        .Any(s => s.Operation == childOp && s.SubjectId == ace.SubjectId);
                    if (operationsList.Contains(childOp) && !containsHigher && !containsLower)
                    {
                        AccessControlEntry aceResult = new AccessControlEntry
                                                           {
                                                               SubjectId = ace.SubjectId,
                                                               Operation = childOp,
                                                               Access = ace.Access,
                                                               Inherited = inherited
                                                           };
                        resultEntries.Add(aceResult);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the tree walk first and then applies the company ACL as inherited entries,
        /// skipping any subject and operation already present. Example: a category that denies
        /// ContentSchedule to a role keeps that Deny even if the company allows it. Without a
        /// company, or without a company ACL, the tree result is returned unchanged.
        /// </summary>
        private static AccessControlList EffectiveAccessControlListForRepositoryItem(
            ExternallyReferencedLevel level, IDataLookupHelper dataHelper, bool inheritedAclOnly)
        {
            AccessControlList result = EffectiveAccessControlListForTreeItem(dataHelper, level, inheritedAclOnly);

            var resultAcl = result;

            if (dataHelper.Company != null)
            {
                //Apply inheritance from company.
                AccessControlList companyAcl = dataHelper.FindAclForLevel(dataHelper.Company);
                if (companyAcl != null)
                {
                    // The tree result's entries are copied into a new list, so the list held by
                    // the tree result is not modified while the company entries are layered on.
                    result = new AccessControlList(level);
                    // Since we are layering one onto another, skip if we already have an ace with the same subject and operation
                    List<AccessControlEntry> resultEntries = resultAcl != null
                                                                 ? new List<AccessControlEntry>(resultAcl.Entries)
                                                                 : new List<AccessControlEntry>();
                    var dstOpsList = OperationDescriptor.OperationsForEntity(level);
                    ApplyAcesFromAcl(dstOpsList, resultEntries, true, companyAcl);

                    result.Entries = resultEntries;
                }
            }
            return result;
        }

        #endregion

        #endregion
    }
}
