/*
 * Converts server user and group lists into view models and returns a new list on each call. A
 * null list or one with no items gives an empty result. Entries whose Item is null are skipped, so
 * the result can be shorter than the input.
 */
using ZALVATRO.CloudClient.Admin;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
    public class Util
    {
        /// <summary>
        /// Example: three entries, one of them with a null Item, yield two user view models.
        /// </summary>
        public static IEnumerable<UserViewModel> AdminCenterUsersToViewModels(AdminCenterUserList? userList)
        {
            var returnList = new List<UserViewModel>();
            if (userList != null && userList.Items.Any())
            {
                foreach (var aclElement in userList.Items)
                {
                    if (aclElement.Item != null)
                    {
                        var childVM = new UserViewModel(aclElement.Item);
                        returnList.Add(childVM);
                    }
                }
            }
            return returnList;
        }

        public static IEnumerable<GroupViewModel> AdminCenterGroupsToViewModels(AdminCenterGroupList groupList)
        {
            var returnList = new List<GroupViewModel>();
            if (groupList != null && groupList.Items.Any())
            {
                foreach (var aclElement in groupList.Items)
                {
                    if (aclElement.Item != null)
                    {
                        var childVM = new GroupViewModel(aclElement.Item);
                        returnList.Add(childVM);
                    }
                }
            }
            return returnList;
        }

    }
}
