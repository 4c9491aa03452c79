/*
 * Sends admin-center requests for users, groups, quotas, deletion and activation links, and wraps
 * the results in view models. Every public method gets its client from CreateAdminCenterClient and
 * awaits a single call on it. Edit view models are turned into post data first, and PUT requests
 * are sent to the edited item's SelfLink. The company id, URL and token container are fixed at
 * construction, so every request made by one helper targets the same company.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class AdminCenterHelper : IAdminCenterHelper
{
    /// <summary>
    /// acClient is optional. When it is null, a client is built from the other three arguments on
    /// each call.
    /// </summary>
    public AdminCenterHelper(string adminCenterUrl, Guid companyId, IAccessTokenContainer accessTokenContainer, IAdminCenterClient? acClient = null)
    {
        AdminCenterUrl = adminCenterUrl;
        CompanyId = companyId;
        AdministrationClient = acClient;
        AccessTokenContainer = accessTokenContainer;
    }

    public Guid CompanyId { get; }

    public async Task<bool> CheckAuthorQuota(int amount, CancellationToken cancelToken)
    {
        // A missing quota, a missing Author entry or a null Remaining each become 0. For example,
        // with Remaining 3, an amount of 5 gives false and 3 gives true. With no quota data, only
        // an amount of 0 or less passes.
        int? remaining = (await CreateAdminCenterClient().GetQuotas(cancelToken))?.Author?.Remaining;
        return remaining.GetValueOrDefault() >= amount;
    }

    public async Task<GroupViewModel> PostGroup(EditGroupViewModel gvm, CancellationToken cancelToken)
    {
        AdminCenterEditGroup postData = gvm.AsAdminCenterEditGroup();
        return new GroupViewModel(await CreateAdminCenterClient().PostGroup(postData, cancelToken));
    }

    public async Task<UserViewModel> PostUser(EditUserViewModel uvm, CancellationToken cancelToken)
    {
        AdminCenterEditUser postData = uvm.AsAdminCenterEditUser();
        return new UserViewModel(await CreateAdminCenterClient().PostUser(postData, cancelToken));
    }

    public async Task<GroupViewModel> PutGroup(EditGroupViewModel gvm, CancellationToken cancelToken)
    {
        AdminCenterEditGroup postData = gvm.AsAdminCenterEditGroup();
        // The target is the group's SelfLink, not a URL built from an id, so gvm must come from an
        // item the server already returned.
        return new GroupViewModel(await CreateAdminCenterClient().PutGroup(gvm.SelfLink, postData, cancelToken));
    }

    public async Task<UserViewModel> PutUser(EditUserViewModel uvm, CancellationToken cancelToken)
    {
        AdminCenterEditUser postData = uvm.AsAdminCenterEditUser();
        return new UserViewModel(await CreateAdminCenterClient().PutUser(uvm.SelfLink, postData, cancelToken));
    }

    public async Task DeleteItem(string link, CancellationToken cancelToken)
    {
        await CreateAdminCenterClient().DeleteItem(link, cancelToken);
    }

    public async Task UserResendActivationLink(string link, CancellationToken cancelToken)
    {
        await CreateAdminCenterClient().UserResendActivationLink(link, cancelToken);
    }

    /// <summary>
    /// Nothing is cached. Without an injected client, each call creates a new client from the URL,
    /// token container and company id.
    /// </summary>
    private IAdminCenterClient CreateAdminCenterClient()
    {
        return AdministrationClient ?? CloudClientFactory.CreateAdminCenterClient(AdminCenterUrl, AccessTokenContainer, CompanyId);
    }

    private string AdminCenterUrl { get; }

    private IAdminCenterClient? AdministrationClient { get; }

    private IAccessTokenContainer AccessTokenContainer { get; }
}
