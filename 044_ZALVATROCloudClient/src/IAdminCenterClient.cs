using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.CloudClient.Admin;

namespace ZALVATRO.CloudClient;

/// <summary>
/// Client for the admin center: users, groups and quotas. Updates and deletes address an item by
/// the HREF link the service returned for it, not by a bare ID. Every call takes a cancellation
/// token so a caller can abandon a slow request.
/// </summary>
public interface IAdminCenterClient
{
    /// <summary>
    /// Deletes the item using the HREF link
    /// </summary>
    /// <param name="link"></param>
    Task DeleteItem(string link, CancellationToken cancelToken);
    /// <summary>
    /// Gets the user quotas
    /// </summary>
    Task<AdminCenterQuotas> GetQuotas(CancellationToken cancelToken);
    /// <summary>
    /// Looks up annd returns a user
    /// </summary>
    /// <param name="userId">The ID of the user.</param>
    Task<AdminCenterUser> GetUser(string userId, CancellationToken cancelToken);
    /// <summary>
    /// Gets the current user.
    /// </summary>
    Task<AdminCenterUser> GetCurrentUser(CancellationToken cancelToken);
    /// <summary>
    /// Gets a list of all users.
    /// </summary>
    Task<AdminCenterUserList> GetUsers(CancellationToken cancelToken);
    /// <summary>
    /// Performs a look up and returns the list of groups.
    /// </summary>
    Task<AdminCenterGroupList> GetGroups(CancellationToken cancelToken);
    /// <summary>
    /// Update an existing user.
    /// </summary>
    /// <param name="link"></param>
    /// <param name="user"></param>
    Task<AdminCenterUser> PutUser(string link, AdminCenterEditUser user, CancellationToken cancelToken);
    /// <summary>
    /// Creates a new user.
    /// </summary>
    /// <param name="user"></param>
    Task<AdminCenterUser> PostUser(AdminCenterEditUser user, CancellationToken cancelToken);
    /// <summary>
    /// Resends an activation link.
    /// </summary>
    Task UserResendActivationLink(string link, CancellationToken cancelToken);
    /// <summary>
    /// Creates a new group.
    /// </summary>
    /// <param name="group"></param>
    Task<AdminCenterGroup> PostGroup(AdminCenterEditGroup group, CancellationToken cancelToken);
    /// <summary>
    /// Updates an exiting group.
    /// </summary>
    /// <param name="link"></param>
    /// <param name="group"></param>
    Task<AdminCenterGroup> PutGroup(string link, AdminCenterEditGroup group, CancellationToken cancelToken);
}
