/*
 * Holds the shared user and group view model collections and keeps both sides of their membership
 * in step. SetUsersAndGroups rebuilds both collections from server lists. AddUser, AddGroup,
 * DeleteSubject and the two Edit methods then patch them in place, so a change on a user is
 * mirrored on the affected groups and the reverse. The logged-in user id is stored here and pushed
 * down to each user view model, which uses it to decide whether that user may be deleted.
 */
using ZALVATRO.CloudClient.Admin;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#nullable enable
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
    public class SubjectContainer
    {
        public SubjectContainer(IAdminCenterHelper acHelper)
        {
            Helper = acHelper;
        }

        private string _loggedInUserId;
        private ObservableCollection<UserViewModel> _users = new ObservableCollection<UserViewModel>();
        private ObservableCollection<GroupViewModel> _groups = new ObservableCollection<GroupViewModel>();

        public ObservableCollection<UserViewModel> Users => _users;
        public ObservableCollection<GroupViewModel> Groups => _groups;
        public IAdminCenterHelper Helper { get; }

        /// <summary>
        /// The setter pushes the id to every user currently loaded, so users loaded by
        /// SetUsersAndGroups receive it only if this setter runs after that load; users added later
        /// through AddUser copy it there instead.
        /// </summary>
        public string LoggedInUserId
        {
            get => _loggedInUserId;
            set
            {
                _loggedInUserId = value;
                foreach (var uservm in Users)
                {
                    uservm.LoggedInUserId = value;
                }
            }
        }

        /// <summary>
        /// Both collections are emptied and refilled, so any selection or expanded group list on
        /// the old view models is dropped; null or item-less server lists yield empty collections.
        /// </summary>
        public void SetUsersAndGroups(AdminCenterUserList acUserList, AdminCenterGroupList acGroupList)
        {
            _users.Clear();
            _groups.Clear();

            var users = Util.AdminCenterUsersToViewModels(acUserList);
            LoadUsers(users);

            var groups = Util.AdminCenterGroupsToViewModels(acGroupList);
            LoadGroups(groups);
        }

        private void LoadGroups(IEnumerable<GroupViewModel> groupList)
        {
            foreach (var g in groupList)
                _groups.Add(g);
        }

        private void LoadUsers(IEnumerable<UserViewModel> userList)
        {
            foreach (var u in userList) 
                _users.Add(u);
        }

        /// <summary>
        /// Applies a group's membership change to the user side. Example: origUsers {a, b} and
        /// newUsers {b, c} remove the group from a, add it to c and leave b untouched. Ids with no
        /// matching user are skipped. A name change first collapses every user's expanded group
        /// list, so that list is rebuilt with the new name.
        /// </summary>
        public void EditGroupUsers(ISet<string> origUsers, ISet<string> newUsers, bool nameChanged, string groupId)
        {
            if (nameChanged)
            {
                foreach (var uvm in Users)
                {
                    uvm.ClearUserGroups();
                }
            }

            if (!origUsers.SetEquals(newUsers))
            {
                foreach (var deletedUserId in origUsers.Where(s => !newUsers.Contains(s)))
                {
                    var uvm = Users.FirstOrDefault(x => x.Id == deletedUserId);
                    uvm?.RemoveGroup(groupId);
                }

                foreach (var addedUserId in newUsers.Where(s => !origUsers.Contains(s)))
                {
                    var uvm = Users.FirstOrDefault(x => x.Id == addedUserId);
                    uvm?.AddGroup(groupId, true);
                }
            }
        }

        /// <summary>
        /// Mirror of EditGroupUsers for a user's membership change: groups dropped from the set
        /// lose the user and added groups gain it. A changed email first calls ClearGroupUsers on
        /// every group.
        /// </summary>
        public void EditUserGroups(ISet<string> origGroups, ISet<string> newGroups, bool nameChanged, string userId)
        {
            if (nameChanged)
            {
                foreach (var gvm in Groups)
                {
                    gvm.ClearGroupUsers();
                }
            }

            if (!origGroups.SetEquals(newGroups))
            {
                foreach (var deletedGroupId in origGroups.Where(s => !newGroups.Contains(s)))
                {
                    var gvm = Groups.FirstOrDefault(x => x.Id == deletedGroupId);
                    gvm?.RemoveUser(userId);
                }

                foreach (var addedGroupId in newGroups.Where(s => !origGroups.Contains(s)))
                {
                    var gvm = Groups.FirstOrDefault(x => x.Id == addedGroupId);
                    gvm?.AddUser(userId, true);
                }
            }
        }

        /// <summary>
        /// Every user is notified, not only members. UserViewModel.AddGroup collapses the user's
        /// expanded group list even when selected is false, so the next LoadUserGroups shows the
        /// new group.
        /// </summary>
        public void AddGroup(GroupViewModel gvm)
        {
            _groups.Add(gvm);
            foreach (var uvm in Users)
            {
                var usesGroup = gvm.UserIds.Any(x => x == uvm.Id);
                uvm.AddGroup(gvm.Id, usesGroup);
            }
        }

        public void AddUser(UserViewModel uvm)
        {
            // Set before adding so that CanBeDeleted is already correct when the view first sees
            // this user.
            uvm.LoggedInUserId = LoggedInUserId;
            _users.Add(uvm);
            foreach (var gvm in Groups)
            {
                var userUsesGroup = uvm.GroupIds.Any(x => x == gvm.Id);
                gvm.AddUser(uvm.Id, userUsesGroup);
            }
        }

        /// <summary>
        /// Removes the subject from its own collection, then strips its id from every counterpart;
        /// a SubjectViewModel that is neither a user nor a group is ignored.
        /// </summary>
        public void DeleteSubject(SubjectViewModel vm)
        {
            if (vm is UserViewModel uvm)
            {
                _users.Remove(uvm);
                foreach (var gvm in Groups)
                {
                    gvm.RemoveUser(uvm.Id);
                }
            }
            else if (vm is GroupViewModel gvm)
            {
                _groups.Remove(gvm);
                foreach (var user in Users)
                {
                    user.RemoveGroup(gvm.Id);
                }
            }
        }
    }
}
