/*
 * Keeps stored users and groups in step with the cloud admin view models, and guards user and
 * administrator changes. The Can... checks require some other user to remain an administrator and
 * block changes to workflow approvers, optionally showing a message box. The Apply... methods
 * compare SsoId sets between the stored model and a view model, remove stale links before adding
 * new ones, and report whether anything differed. Other helpers look up subjects by SsoId, build a
 * SubjectContainer for admin calls, check pending changes and turn admin operation errors into
 * messages.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.Cloud;
using ContentManager.UI.ViewModels.Cloud.Admin;
using ContentManager.Services;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVATRO.CloudClient;
using ZalvaTro.Base;
using System.Windows.Forms;

namespace ContentManager.UI.Subjects
{
    public class UserGroupUtils
    {
        /// <summary>
        /// The admin check runs first, and the approver check runs only if it passed and workflow
        /// is enabled, so at most one message box appears. Example: with users [A (admin), B],
        /// deleting A fails because no other admin remains, and deleting B passes because A counts.
        /// </summary>
        public static bool CanDeleteUser(
            User user, 
            IEnumerable<User> users,
            IDataLookupHelper dataHelper,
            bool showErrorMessage = true)
        {
            bool retVal = AtLeastOneAdminExists(user, users, showErrorMessage);

            if (retVal && dataHelper.Settings.WorkflowEnabled)
            {
                retVal = !WorkflowUtils.IsApprover(user, dataHelper);

                if (!retVal && showErrorMessage)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "This user is an approver in Workflow Configuration. Please remove the user from there first.",
                        "Users",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return retVal;
        }

        private static bool AtLeastOneAdminExists(
            User user,
            IEnumerable<User> users,
            bool showErrorMessage)
        {
            // The user being checked is excluded through EqualsHelpers.ObjectEquals, so it never
            // counts toward the requirement. An empty users sequence gives false.
            bool retVal = users.Any(x => x.IsAdministrator && !EqualsHelpers.ObjectEquals(x, user));

            if (!retVal && showErrorMessage)
            {
                System.Windows.Forms.MessageBox.Show(
                    "At least one user must have Administrator privileges.",
                    "Users",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same admin check as deletion. The approver check runs only when workflow is
        /// enabled and PermissionsManager.CanApproveWorkflowEnabled returns false for this user.
        /// When that call returns true, removing admin rights is allowed even for an approver.
        /// </summary>
        public static bool CanRemoveAdministratorRights(
            User user,
            IEnumerable<User> users,
            IDataLookupHelper dataHelper,
            bool showErrorMessage = true)
        {
            bool retVal = AtLeastOneAdminExists(user, users, showErrorMessage);

            if (retVal && dataHelper.Settings.WorkflowEnabled && 
                !PermissionsManager.CanApproveWorkflowEnabled(user, dataHelper))
            {
                retVal = !WorkflowUtils.IsApprover(user, dataHelper);

                if (!retVal && showErrorMessage)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "This Administrator user is an approver in Workflow Configuration. Please remove the user from there first.",
                        "Users",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the first group whose SsoId matches ssoId by case-sensitive ordinal comparison,
        /// or null when none does. A group with a null SsoId never matches.
        /// </summary>
        public static Group GetGroupForSsoId(
            string ssoId,
            IDataLookupHelper dataHelper)
        {
            if (ssoId == null)
            {
                throw new ArgumentNullException("ssoId");
            }

            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            return dataHelper.Groups.FirstOrDefault(x =>
            {
                return ssoId.Equals(x.SsoId, StringComparison.Ordinal);
            });
        }

        /// <summary>
        /// Same matching rule as the group lookup, applied to dataHelper.Users.
        /// </summary>
        public static User GetUserForSsoId(
            string ssoId,
            IDataLookupHelper dataHelper)
        {
            if (ssoId == null)
            {
                throw new ArgumentNullException("ssoId");
            }

            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            return dataHelper.Users.FirstOrDefault(x =>
            {
                return ssoId.Equals(x.SsoId, StringComparison.Ordinal);
            });
        }

        /// <summary>
        /// Group UserIds that FindUser cannot resolve are left out of both the comparison and the
        /// removals. The result is true whenever the SsoId sets differ, even if no added id is
        /// later found. Example: the group has a and b, the view model has b and c; a is removed, c
        /// is looked up and added, and the method returns true.
        /// </summary>
        public static bool ApplyUsersFromViewModel(Group cmGroup, GroupViewModel groupViewModel, 
            IDataLookupHelper dataHelper)
        {
            if (cmGroup == null)
            {
                throw new ArgumentNullException("cmGroup");
            }

            if (groupViewModel == null)
            {
                throw new ArgumentNullException("groupViewModel");
            }

            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            bool modified = false;

            var existingUsers = new List<User>();
            var existingUserSsoIds = new HashSet<string>();
            foreach (Guid uniqueId in cmGroup.UserIds)
            {
                User user = dataHelper.FindUser(uniqueId);
                if (user != null)
                {
                    existingUsers.Add(user);
                    existingUserSsoIds.Add(user.SsoId);
                }
            }

            // Duplicate ids in the view model collapse here, and a null UserIds throws from the
            // HashSet constructor.
            var newUserSsoIds = new HashSet<string>(groupViewModel.UserIds);

            // if the two sets are the same, do nothing
            if (!existingUserSsoIds.SetEquals(newUserSsoIds))
            {
                modified = true;

                // Remove users that are no longer a member of the group
                // Members are matched directly, so a member whose SsoId is null is removed too.
                // Removals run before additions. ToList builds a full list first, so the lazy
                // Where is not evaluated while the group is being changed.
                IEnumerable<User> usersToRemove = existingUsers
                    .Where(u => !newUserSsoIds.Contains(u.SsoId)).ToList();
                foreach (User remUser in usersToRemove)
                {
                    cmGroup.DeleteUser(remUser);
                }

                // Add users that used to not be a member of the group
                var usersToAdd = newUserSsoIds.Where(s => !existingUserSsoIds.Contains(s));
                foreach (User addUser in GetUsersForSsoIds(usersToAdd, dataHelper))
                {
                    cmGroup.AddUser(addUser);
                }
            }

            return modified;
        }

        /// <summary>
        /// Works like ApplyUsersFromViewModel seen from the user's side: each change is made on a
        /// Group object, not on the user. A current group with a null SsoId puts null in the
        /// existing set, so unless the view model also lists null, the sets differ and that group
        /// is removed.
        /// </summary>
        public static bool ApplyGroupsFromViewModel(User cmUser, UserViewModel userViewModel, 
            IDataLookupHelper dataHelper)
        {
            if (cmUser == null)
            {
                throw new ArgumentNullException("cmUser");
            }

            if (userViewModel == null)
            {
                throw new ArgumentNullException("userViewModel");
            }

            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            bool modified = false;

            IList<Group> existingGroups = dataHelper.FindGroupsForUser(cmUser);
            var existingGroupSsoIds = new HashSet<string>(existingGroups.Select(g => g.SsoId));

            var newGroupSsoIds = new HashSet<string>(userViewModel.GroupIds);

            // if the two sets are the same, do nothing
            if (!existingGroupSsoIds.SetEquals(newGroupSsoIds))
            {
                modified = true;

                // Remove groups that are no longer assigned to the user
                IEnumerable<Group> groupsToRemove = existingGroups
                    .Where(g => !newGroupSsoIds.Contains(g.SsoId)).ToList();
                foreach (Group remGroup in groupsToRemove)
                {
                    remGroup.DeleteUser(cmUser);
                }

                // Add groups that used to not be assigned to the user
                var groupsToAdd = newGroupSsoIds.Where(s => !existingGroupSsoIds.Contains(s));
                foreach (Group addGroup in GetGroupsForSsoIds(groupsToAdd, dataHelper))
                {
                    addGroup.AddUser(cmUser);
                }
            }

            return modified;
        }

        /// <summary>
        /// Reads the cloud URL from settings loaded anew through CmSettingsFactory and pairs it
        /// with the company ID stored in dbSettings. The resulting AdminCenterHelper is wrapped in
        /// a SubjectContainer. accessTokenContainer is not null-checked and is passed straight
        /// through.
        /// </summary>
        public static SubjectContainer CreateSubjectContainer(DatabaseSettings dbSettings,
            IAccessTokenContainer accessTokenContainer)
        {
            if (dbSettings == null)
            {
                throw new ArgumentNullException("dbSettings");
            }

            ISsoSettings ssoSettings =
                new Settings.CmSettingsFactory().CreateCloudAuthSettings();

            Guid cloudCompanyId = dbSettings.ZalvatroCloudCompanyId;

            IAdminCenterHelper adminHelper = new AdminCenterHelper(ssoSettings.ZalvatroCloudUrl, cloudCompanyId,
                accessTokenContainer, null);

            return new SubjectContainer(adminHelper);
        }

        /// <summary>
        /// Each listed create, edit or delete category logs its message at Info and shows the same
        /// text in a warning box. Unknown logs e.Error at Warn and sends the user to the log file.
        /// A category with no case shows nothing. Example: PostConflict with entity "user" and
        /// EntityName "jdoe" gives "Failed to create the user 'jdoe'. This user already exists in
        /// the system." assocEntities is used only by the two BadRequest messages.
        /// </summary>
        public static void ShowErrorMessageForException(IWin32Window owner, OperationErrorEventArgs e,
            string entity, string assocEntities)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            switch (e.ErrorCategory)
            {
                    case OperationError.PostConflict:
                    {
                        var msg = String.Format("Failed to create the {0} '{1}'. " +
                        "This {0} already exists in the system.", entity, e.EntityName);

                        Logger.Info(msg);
                        MessageBox.Show(owner, msg, "Warning", 
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    case OperationError.PostQuota:
                    {
                        var msg = String.Format("Failed to create the {0} '{1}'. " +
                        "The AUTHOR user quota has been reached.",
                            entity, e.EntityName);

                        Logger.Info(msg);
                        MessageBox.Show(owner, msg, "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    case OperationError.PostBadRequest:
                    {
                        var msg = String.Format("Failed to create the {0} '{1}'. " +
                        "One or more associated {2} may not exist.",
                            entity, e.EntityName, assocEntities);

                        Logger.Info(msg);
                        MessageBox.Show(owner, msg, "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    case OperationError.PutNotFound:
                    {
                        var msg = String.Format("Failed to edit the {0} '{1}'. " +
                        "Failed to find this {0} in the system.",
                            entity, e.EntityName);

                        Logger.Info(msg);
                        MessageBox.Show(owner, msg, "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    case OperationError.PutBadRequest:
                    {
                        var msg = String.Format("Failed to edit the {0} '{1}'. " +
                        "One or more associated {2} may not exist.",
                            entity, e.EntityName, assocEntities);

                        Logger.Info(msg);
                        MessageBox.Show(owner, msg, "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    case OperationError.DeleteNotFound:
                    {
                        var msg = String.Format("Failed to delete the {0} '{1}'. " +
                        "Failed to find this {0} in the system.",
                            entity, e.EntityName);

                        Logger.Info(msg);
                        MessageBox.Show(owner, msg, "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    case OperationError.Unknown:
                    {
                        Logger.Warn("Unexpected error in Admin Center operation.", e.Error);

                        MessageBox.Show(owner,
                            "Unexpected error in Admin Center operation - see log file for details.", "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                }
        }

        /// <summary>
        /// The view model Id must parse as a Guid. It becomes UniqueId, and the original string is
        /// kept as SsoId. When parsing fails, nothing is added and only a warning is logged. Name
        /// joins first and last name with a space, so "Ann" and null give "Ann ". The user is
        /// stored first, then its groups are applied, and that call's modified flag is discarded.
        /// </summary>
        public static void AddNewUserViewModel(UserViewModel uvm, IDataProviderHelper dataHelper)
        {
            Guid uniqueIdGuid;
            if (Guid.TryParse(uvm.Id, out uniqueIdGuid))
            {
                User cmUser = new User()
                {
                    UniqueId = uniqueIdGuid,
                    SsoId = uvm.Id,
                    EmailAddress = uvm.Email,
                    Name = uvm.FirstName + " " + uvm.LastName,
                    Description = uvm.Description,
                    IsAdministrator = uvm.IsAdministrator
                };

                dataHelper.AddUser(cmUser);

                ApplyGroupsFromViewModel(cmUser, uvm, dataHelper);
            }
            else
            {
                Logger.WarnFormat("Unable to add user with invalid id {0}", uvm.Id);
            }
        }

        /// <summary>
        /// Uses the same Guid rule as for users. Only Id and Name are copied; the view model's
        /// members are not applied here.
        /// </summary>
        public static void AddNewGroupViewModel(GroupViewModel gvm, IDataProviderHelper dataHelper)
        {
            Guid uniqueIdGuid;
            if (Guid.TryParse(gvm.Id, out uniqueIdGuid))
            {
                Group cmGroup = new Group()
                {
                    UniqueId = uniqueIdGuid,
                    SsoId = gvm.Id,
                    Name = gvm.Name
                };

                dataHelper.AddGroup(cmGroup);
            }
            else
            {
                Logger.WarnFormat("Unable to add group with invalid id {0}", gvm.Id);
            }
        }

        /// <summary>
        /// When the subject appears in no access control list, pending changes are not read and the
        /// result is true. Otherwise the result is true only if PendingChanges is null or empty.
        /// Any exception is logged and shown to the user in a message box.
        /// </summary>
        public static bool CheckPendingChanges(IDataProviderHelper dataHelper, Subject subject)
        {
            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            if (subject == null)
            {
                throw new ArgumentNullException("subject");
            }

            bool res = true;
            IList<AuditEntry> changesEntries = new List<AuditEntry>();
            try
            {
                if (HasPermissions(dataHelper, subject))
                {
                    changesEntries = dataHelper.PendingChanges;
                    res = !(changesEntries != null && changesEntries.Any());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while gathering pending changes.", ex);
                MessageBox.Show("An unexpected problem occurred while gathering pending changes." + Environment.NewLine +
                    "See the log file for details.", "Get Pending Changes Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return res;
        }

        /// <summary>
        /// True when any access control list has an entry whose SubjectId equals the subject's
        /// UniqueId. Lists with null Entries are skipped. The arguments are not null-checked here.
        /// </summary>
        public static bool HasPermissions(IDataLookupHelper dataHelper, Subject subject)
        {
            return dataHelper.AccessControlLists.Any(x => x.Entries != null && 
                x.Entries.Any(y => y.SubjectId == subject.UniqueId));
        }

        /// <summary>
        /// operation is inserted right after "before", so it reads best as an -ing verb: "deleting"
        /// and "user" give "Please save or discard before deleting a user."
        /// </summary>
        public static void ShowPendingChangesMessage(System.Windows.Forms.IWin32Window owner, string operation, string entity)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            string message = "You currently have pending changes." + Environment.NewLine +
                $"Please save or discard before {operation} a {entity}.";

            MessageBox.Show(owner, message, "Pending Changes Found",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Resolves each SsoId in input order, logging and skipping ids that have no match. It
        /// returns a filled list, so the caller's lazy query is enumerated once. A null id in the
        /// input throws ArgumentNullException from GetGroupForSsoId.
        /// </summary>
        private static IEnumerable<Group> GetGroupsForSsoIds(
            IEnumerable<string> ssoIds, 
            IDataLookupHelper dataHelper)
        {
            var list = new List<Group>();

            foreach (string ssoId in ssoIds)
            {
                Group g = GetGroupForSsoId(ssoId, dataHelper);
                if (g != null)
                {
                    list.Add(g);
                }
                else
                {
                    Logger.WarnFormat("Cound not find group for id={0}.", ssoId);
                }
            }

            return list;
        }

        /// <summary>
        /// Same as GetGroupsForSsoIds, resolving users through GetUserForSsoId instead.
        /// </summary>
        private static IEnumerable<User> GetUsersForSsoIds(
            IEnumerable<string> ssoIds, 
            IDataLookupHelper dataHelper)
        {
            var list = new List<User>();

            foreach (string ssoId in ssoIds)
            {
                User u = GetUserForSsoId(ssoId, dataHelper);
                if (u != null)
                {
                    list.Add(u);
                }
                else
                {
                    Logger.WarnFormat("Cound not find user for id={0}.", ssoId);
                }
            }

            return list;
        }
    }
}
