/*
 * Wraps the administration REST API for one company: it reads the current user, lists users,
 * groups and quotas, fetches one user, creates and updates users and groups, deletes items and
 * resends activation links. Each public method first returns null, or simply returns, when the
 * token is already cancelled. Otherwise it builds a relative endpoint and hands it to the GET,
 * POST, PUT or DELETE helpers of CloudClientBase. Company-scoped paths come from templates filled
 * with the company id given at construction. Updates, deletes and resends instead append a
 * caller-supplied link to the v1 base path.
 */
using ContentManager;
using static Logging;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.CloudClient.Admin
{
    public class AdminCenterClient : CloudClientBase, IAdminCenterClient
    {
        /// <summary>
        /// The company id is fixed for the client's lifetime; the base URL, port, token container
        /// and HTTP client factory go straight to the base class.
        /// </summary>
        public AdminCenterClient(string baseUrlString,
                                 int? port,
                                 ZalvaTro.Base.IAccessTokenContainer accessTokenContainer,
                                 Guid companyId,
                                 IHttpClientFactory httpClientFactory)
            : base(baseUrlString, accessTokenContainer, port, httpClientFactory)
        {
            CompanyId = companyId;
        }

        /// <summary>
        /// Uses the v2 auth path, which is not scoped to the company, and sends no query string.
        /// </summary>
        public async Task<AdminCenterUser> GetCurrentUser(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            return await this.GetObjectJsonAsync<AdminCenterUser>(AuthAdminAuthEndpoint, null, cancelToken);
        }

        /// <summary>
        /// Asks for both item and metadata expansion, unlike GetGroups, which expands items only.
        /// </summary>
        public async Task<AdminCenterUserList> GetUsers(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            return await this.GetObjectJsonAsync<AdminCenterUserList>(CompanyUsersEndpoint, AuthAdminExpandItemMetadataQuery, cancelToken);
        }

        public async Task<AdminCenterGroupList> GetGroups(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            return await this.GetObjectJsonAsync<AdminCenterGroupList>(CompanyGroupsEndpoint, AuthAdminExpandItemQuery, cancelToken);
        }

        public async Task<AdminCenterQuotas> GetQuotas(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            return await this.GetObjectJsonAsync<AdminCenterQuotas>(CompanyQuotasEndpoint, null, cancelToken);
        }

        /// <summary>
        /// The userId is appended verbatim after a slash, so userId 42 gives
        /// administration/v1/companies/{company id}/users/42 with metadata expanded.
        /// </summary>
        public async Task<AdminCenterUser> GetUser(string userId, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            string endpoint = CompanyUsersEndpoint + "/" + userId;
            return await this.GetObjectJsonAsync<AdminCenterUser>(endpoint, AuthAdminExpandMetadataQuery, cancelToken);
        }

        public async Task<AdminCenterGroup> PostGroup(AdminCenterEditGroup group, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            return await this.PostObjectAsync<AdminCenterEditGroup, AdminCenterGroup>(CompanyGroupsEndpoint, group, cancelToken);
        }

        public async Task<AdminCenterUser> PostUser(AdminCenterEditUser user, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            return await this.PostObjectAsync<AdminCenterEditUser, AdminCenterUser>(CompanyUsersEndpoint, user, cancelToken);
        }

        /// <summary>
        /// No separator is added between the base and the link, so the link must begin with a
        /// slash: a link of /companies/c/groups/g gives administration/v1/companies/c/groups/g.
        /// </summary>
        public async Task<AdminCenterGroup> PutGroup(string link, AdminCenterEditGroup group, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            string endpoint = AuthAdminBaseEndpoint + link;
            return await this.PutObjectAsync<AdminCenterEditGroup, AdminCenterGroup>(endpoint, group, cancelToken);
        }

        public async Task<AdminCenterUser> PutUser(string link, AdminCenterEditUser user, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            string endpoint = AuthAdminBaseEndpoint + link;
            return await this.PutObjectAsync<AdminCenterEditUser, AdminCenterUser>(endpoint, user, cancelToken);
        }

        /// <summary>
        /// Builds the path the same way as PutGroup; the call is only awaited and nothing is
        /// returned.
        /// </summary>
        public async Task DeleteItem(string link, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return;
            string endpoint = AuthAdminBaseEndpoint + link;
            await DeleteObjectAsync(endpoint, string.Empty, cancelToken);
        }

        /// <summary>
        /// Posts an empty string to the link plus /resend-activation-link, so /companies/c/users/u
        /// targets administration/v1/companies/c/users/u/resend-activation-link.
        /// </summary>
        public async Task UserResendActivationLink(string link, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }

            var endpoint = AuthAdminBaseEndpoint + link + "/resend-activation-link";
            await PostAsync(endpoint, string.Empty, cancelToken);
        }

        /// <summary>
        /// Set once in the constructor and formatted into every company-scoped endpoint below.
        /// </summary>
        private Guid CompanyId { get; }

        /// <summary>
        /// Rebuilt on each access; string.Format renders the Guid in its default hyphenated form
        /// inside the path.
        /// </summary>
        private string CompanyUsersEndpoint
        {
            get
            {
                return string.Format(AuthAdminUsersEndpointTemplate, CompanyId);
            }
        }

        private string CompanyGroupsEndpoint
        {
            get
            {
                return string.Format(AuthAdminGroupsEndpointTemplate, CompanyId);
            }
        }

        private string CompanyQuotasEndpoint
        {
            get
            {
                return string.Format(AuthAdminQuotasEndpointTemplate, CompanyId);
            }
        }

        /// <summary>
        /// The v1 base is the prefix that caller links are appended to in the update, delete and
        /// resend methods.
        /// </summary>
        private const string AuthAdminBaseEndpoint = "administration/v1";
        private const string AuthAdminV2BaseEndpoint = "administration/v2";
        private const string AuthAdminAuthEndpoint = "administration/v2/auth";
        private const string AuthAdminBaseEndpointTemplate = "administration/v1/companies/{0}";
        private const string AuthAdminUsersEndpointTemplate = "administration/v1/companies/{0}/users";
        private const string AuthAdminGroupsEndpointTemplate = "administration/v1/companies/{0}/groups";
        private const string AuthAdminQuotasEndpointTemplate = "administration/v1/companies/{0}/quotas";
        /// <summary>
        /// Query strings selecting which related data is expanded in the list and single-user
        /// responses.
        /// </summary>
        private const string AuthAdminExpandItemQuery = "expand=item";
        private const string AuthAdminExpandItemMetadataQuery = "expand=item,metadata";
        private const string AuthAdminExpandMetadataQuery = "expand=metadata";
    }
}
