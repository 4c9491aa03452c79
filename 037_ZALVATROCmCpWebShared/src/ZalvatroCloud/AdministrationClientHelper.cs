/*
 * Maps Admin Center users and groups into the content manager's User and Group objects. It can
 * fetch one user, filtered by license type, or the full user and group lists for a refresh. An
 * injected client is used for every call when one is given. Otherwise a client is built per call
 * from the stored URL, the company id and the caller's access tokens.
 */
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;

namespace ZALVATRO.CmCpWebShared.ZalvatroCloud
{
    public class AdministrationClientHelper
    {
        #region ***  constructors & destructor ***
        /// <summary>
        /// adminCenterUrl is required even when a client is injected. acClient is optional and
        /// takes precedence over the factory.
        /// </summary>
        public AdministrationClientHelper(string adminCenterUrl, IAdminCenterClient acClient = null)
        {
            AcClient = acClient;
            AdminCenterUrl = adminCenterUrl ?? throw new ArgumentNullException(nameof(adminCenterUrl));
        }
        #endregion

        #region ***  functions                ***
        /// <summary>
        /// Returns null when the user doesn't exist or holds none of the accepted licenses. A 404
        /// or 403 is logged as a warning and also gives null, while other HTTP errors are rethrown.
        /// Group ids that don't parse as Guids are dropped from the result.
        /// </summary>
        public async Task<User> GetUserAsync(Guid userId, Guid companyId, IAccessTokenContainer accessTokenContainer, LicenseType acceptedLicenseTypes, CancellationToken cancelToken = default)
        {
            User user = null;
            List<Guid> groupIdList = new List<Guid>();

            IAdminCenterClient acClient = CreateAdminCenterClient(companyId, accessTokenContainer);
            try
            {
                AdminCenterUser acUser = await acClient.GetUser(userId.ToString(), cancelToken);
                if (acUser != null && IsValidLicenseType(acceptedLicenseTypes, acUser))
                {
                    user = UserFromAdminCenterUser(acUser, userId);
                    foreach (var groupId in acUser.GroupIds)
                    {
                        if (Guid.TryParse(groupId, out var uGroupId))
                        {
                            groupIdList.Add(uGroupId);
                        }
                    }
                    user.GroupIds = groupIdList;
                }
            }
            catch (BasicHttpResponseException webEx)
            {
                if (webEx.StatusCode != HttpStatusCode.NotFound && webEx.StatusCode != HttpStatusCode.Forbidden)
                {
                    throw;
                }
                // do not propagate error up the stack  - user will receive and this shows up in the log anyway
                Logging.Logger.Warn(
                    $"Unable to authorize user with ZALVATRO Cloud Admin Center (userId={userId}, companyId={companyId}).",
                    webEx);
            }

            return user;
        }

        /// <summary>
        /// Builds User and Group objects from the full Admin Center lists and returns them together
        /// with the raw lists. Users with a null item or an id that isn't a Guid are logged and
        /// skipped, and the same applies to groups with bad ids.
        /// </summary>
        public async Task<RefreshUserDataResult> RefreshZalvatroCloudUserDataAsync(Guid companyId, IDataLookupHelper dataHelper, IAccessTokenContainer accessTokenContainer, CancellationToken cancelToken = default)
        {
            var databaseSettings = dataHelper.Settings ?? new DatabaseSettings();

            AdminCenterGroupList adUserGroupList = null;

            IAdminCenterClient acClient = CreateAdminCenterClient(companyId, accessTokenContainer);
            AdminCenterUserList acUserList = await acClient.GetUsers(cancelToken);
            adUserGroupList = await acClient.GetGroups(cancelToken);

            //
            //  populate list of users
            //
            var externalUsers = new List<User>();
            foreach (var element in acUserList.Items)
            {
                var acUser = element.Item;
                if (acUser == null)
                {
                    Logging.Logger.Warn("AdminCenterListElement has null AdminCenterUser.");
                    continue;
                }

                if (Guid.TryParse(acUser.Id, out var uUserId))
                {
                    User user = UserFromAdminCenterUser(acUser, uUserId);
                    externalUsers.Add(user);
                }
                else
                {
                    Logging.Logger.WarnFormat("Unable to parse Admin Center user id {0}.", acUser.Id);
                }
            }

            //
            //  populate list of groups
            //
            var groups = new List<Group>();
            foreach (var element in adUserGroupList.Items)
            {
                var acGroup = element.Item;

                if (Guid.TryParse(acGroup.Id, out var uGroupId))
                {
                    Group group = GroupFromAdminCenterGroup(acGroup, uGroupId);
                    groups.Add(group);
                }
                else
                {
                    Logging.Logger.WarnFormat("Unable to parse Admin Center group id {0}.", acGroup.Id);
                }
            }

            return new RefreshUserDataResult(externalUsers, groups, acUserList, adUserGroupList);
        }

        /// <summary>
        /// The injected client wins. Otherwise each call creates a new client bound to this company
        /// and token container.
        /// </summary>
        private IAdminCenterClient CreateAdminCenterClient(Guid companyId, IAccessTokenContainer accessTokenContainer)
        {
            return AcClient ?? CloudClientFactory.CreateAdminCenterClient(AdminCenterUrl, accessTokenContainer, companyId);
        }

        /// <summary>
        /// Name is "First Last", so "Ada" and "Lovelace" give "Ada Lovelace". An empty Guid leaves
        /// UniqueId at the default of User.
        /// </summary>
        private static User UserFromAdminCenterUser(AdminCenterUser acUser, Guid userId)
        {
            User user = new User()
            {
                SsoId = acUser.Id,
                EmailAddress = acUser.Email,
                Name = acUser.FirstName + " " + acUser.LastName,
                Description = acUser.Description,
                IsAdministrator = acUser.IsAdministrator,
            };

            if (userId != Guid.Empty)
            {
                user.UniqueId = userId;
            }

            return user;
        }

        /// <summary>
        /// Group members are added as User objects that carry only a UniqueId. Member ids that
        /// aren't Guids are skipped.
        /// </summary>
        private static Group GroupFromAdminCenterGroup(AdminCenterGroup acGroup, Guid groupId)
        {
            Group group = new Group()
            {
                SsoId = acGroup.Id,
                Name = acGroup.Name,
            };

            if (groupId != Guid.Empty)
            {
                group.UniqueId = groupId;
            }

            if (acGroup.UserIds != null)
            {
                foreach (var userId in acGroup.UserIds)
                {
                    if (Guid.TryParse(userId, out var uUserId))
                    {
                        var user = new User()
                        {
                            UniqueId = uUserId,
                        };
                        group.AddUser(user);
                    }
                }
            }
            return group;
        }

        /// <summary>
        /// Flags can be combined: Author | Viewer is 0x05 and accepts either license.
        /// </summary>
        [Flags]
        public enum LicenseType
        {
            Author = 0x01,
            Contributor = 0x02,
            Viewer = 0x04
        }

        /// <summary>
        /// True if any accepted flag matches a license the user holds. For example, accepting
        /// Author | Viewer rejects a user who is only a contributor, and accepting no flags rejects
        /// everyone.
        /// </summary>
        private bool IsValidLicenseType(LicenseType acceptedLicenseTypes, AdminCenterUser acUser)
        {

            if (acceptedLicenseTypes.HasFlag(LicenseType.Author) && acUser.IsContentAuthor)
            {
                return true;
            }

            if (acceptedLicenseTypes.HasFlag(LicenseType.Contributor) && acUser.IsContentContributor)
            {
                return true;
            }

            if (acceptedLicenseTypes.HasFlag(LicenseType.Viewer) && acUser.IsViewer)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region ***  properties               ***

        private IAdminCenterClient AcClient { get; }
        private string AdminCenterUrl { get; }
        #endregion
    }
}
