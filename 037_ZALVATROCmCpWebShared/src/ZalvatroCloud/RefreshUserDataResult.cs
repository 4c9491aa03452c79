/*
 * Immutable bundle of local users and groups alongside admin-center user and group lists, set once
 * through the constructor and exposed read-only.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZALVATRO.CloudClient.Admin;
using System.Collections.Generic;

namespace ZALVATRO.CmCpWebShared.ZalvatroCloud
{
    public class RefreshUserDataResult
    {
        public RefreshUserDataResult(
            IEnumerable<User> users, 
            IEnumerable<Group> groups,
            AdminCenterUserList acUsers,
            AdminCenterGroupList acGroups)
        {
            // Null local collections become empty lists so callers can enumerate them without
            // checks; the admin-center lists stay null if passed null.
            Users = users ?? new List<User>();
            Groups = groups ?? new List<Group>();
            AcUsers = acUsers;
            AcGroups = acGroups;
        }

        public IEnumerable<User> Users { get; }

        public IEnumerable<Group> Groups { get; }

        public AdminCenterUserList AcUsers { get; }

        public AdminCenterGroupList AcGroups { get; }
    }
}
