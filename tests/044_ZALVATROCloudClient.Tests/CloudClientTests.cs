using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudApi;
using ContentManager.Util;
using Xunit;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZALVATRO.CloudClient.Deployment;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.CloudClient.Tests
{
    public class CloudClientTests : IDisposable
    {
        private const string ClientId = "content-manager";
        private const string RedirectUri = "http://127.0.0.1/signed-in";
        private const string Verifier = "a-pkce-code-verifier-of-enough-length-0123456789";
        private static readonly Guid CompanyId = Guid.NewGuid();
        private readonly CloudApiServer _server = new CloudApiServer();

        public CloudClientTests()
        {
            CloudClientFactory.RegisterHttpClientFactory(new HttpClientFactory());
            _server.Start();
        }

        public void Dispose() => _server.Stop();

        private class TokenContainer : IAccessTokenContainer
        {
            public string? AccessToken { get; set; }
        }

        private async Task<AuthTokensResponse> SignInAsync(string verifier = Verifier)
        {
            string code = _server.SignIn(CompanyId, "admin@example.com", ClientId, RedirectUri, CloudApiServer.CodeChallengeOf(Verifier));
            return await CloudClientFactory.CreateAuthenticationClient(_server.BaseUrl)
                .GetTokensForAuthCodeAsync(code, RedirectUri, ClientId, verifier, "openid", CancellationToken.None);
        }

        private async Task<IAccessTokenContainer> SignedInAsync() => new TokenContainer { AccessToken = (await SignInAsync()).AccessToken };

        [Fact]
        public async Task SignIn_ExchangesTheCodeForTokens_AndRefreshReplacesTheAccessToken()
        {
            _server.AddIdentityProvider("example.com", "idp-1", "OIDC");
            Assert.Equal("idp-1", await CloudClientFactory.CreateAuthenticationClient(_server.BaseUrl).GetIdpIdForUserNameAsync("admin@example.com", CancellationToken.None));

            var tokens = await SignInAsync();
            Assert.Equal(3600, tokens.ExpiresIn);
            Assert.Equal(3, tokens.IdToken!.Split('.').Length);
            var container = new TokenContainer { AccessToken = tokens.AccessToken };
            var admin = CloudClientFactory.CreateAdminCenterClient(_server.BaseUrl, container, CompanyId);
            Assert.Equal("admin@example.com", (await admin.GetCurrentUser(CancellationToken.None)).Email);

            string refreshed = await CloudClientFactory.CreateAuthenticationClient(_server.BaseUrl, container).GetRefreshedAccessTokenAsync(CancellationToken.None);
            Assert.NotEqual(tokens.AccessToken, refreshed);
            var stale = await Assert.ThrowsAsync<BasicHttpResponseException>(() => admin.GetCurrentUser(CancellationToken.None));
            Assert.Equal(HttpStatusCode.Unauthorized, stale.StatusCode);
            container.AccessToken = refreshed;
            Assert.True((await admin.GetCurrentUser(CancellationToken.None)).IsContentAuthor);
        }

        [Fact]
        public async Task SignIn_WithAnotherCodeVerifier_IsRefused()
        {
            var e = await Assert.ThrowsAsync<BasicHttpResponseException>(() => SignInAsync("not-the-verifier"));
            Assert.Equal(HttpStatusCode.BadRequest, e.StatusCode);
        }

        [Fact]
        public async Task AdminCenter_CreatesListsAndEditsUsersAndGroups()
        {
            var admin = CloudClientFactory.CreateAdminCenterClient(_server.BaseUrl, await SignedInAsync(), CompanyId);
            var ct = CancellationToken.None;

            var group = await admin.PostGroup(new AdminCenterEditGroup { Name = "Editors", Description = "edit" }, ct);
            var user = await admin.PostUser(new AdminCenterEditUser
            {
                FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", LicenseType = "CONTRIBUTOR", Groups = new[] { group.Id! }
            }, ct);
            Assert.True(user.IsContentContributor);
            Assert.Equal(new[] { group.Id }, user.GroupIds);

            var users = await admin.GetUsers(ct);
            Assert.Equal(2, users.ItemsCount);
            Assert.Contains(users.Items!, e => e.Item?.Email == "ann@example.com" && e.Item.Links?.Self?.Href != null);

            // Updates go to the item's self link; an empty group list takes the user out of its group.
            var edited = await admin.PutUser(user.Links!.Self!.Href!, new AdminCenterEditUser
            {
                FirstName = "Ann", LastName = "Smith", Email = "ann@example.com", LicenseType = "VIEWER", Groups = new string[0]
            }, ct);
            Assert.Equal("Smith", edited.LastName);
            Assert.True(edited.IsViewer);
            Assert.Empty((await admin.GetGroups(ct)).Items!.Single().Item!.UserIds!);

            var renamed = await admin.PutGroup(group.Links!.Self!.Href!, new AdminCenterEditGroup { Name = "Reviewers", Users = new[] { user.Id! } }, ct);
            Assert.Equal("Reviewers", renamed.Name);
            Assert.Equal(new[] { group.Id }, (await admin.GetUser(user.Id!, ct)).GroupIds);

            var quotas = await admin.GetQuotas(ct);
            Assert.Equal(1, quotas.Viewer!.Used);
            Assert.Equal(0, quotas.Contributor!.Used);

            await admin.UserResendActivationLink(user.Links.Self.Href!, ct);
            await admin.DeleteItem(user.Links.Self.Href!, ct);
            var gone = await Assert.ThrowsAsync<BasicHttpResponseException>(() => admin.GetUser(user.Id!, ct));
            Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
        }

        [Fact]
        public async Task AdminCenter_CancelledBeforeTheCall_ReturnsNull()
        {
            var admin = CloudClientFactory.CreateAdminCenterClient(_server.BaseUrl, await SignedInAsync(), CompanyId);
            Assert.Null(await admin.GetUsers(new CancellationToken(true)));
        }

        private IAccessTokenContainer SeedDevices(IAccessTokenContainer container)
        {
            string root = _server.AddDeviceFolder(CompanyId, "All", null);
            string lobby = _server.AddDeviceFolder(CompanyId, "Lobby", root);
            _server.AddLabel(CompanyId, "Floor Level", false, "1", "2");
            _server.AddLabel(CompanyId, "internal", true, "x");
            _server.AddDevice(CompanyId, "dev-b", "Beta", "activated", lobby, new Dictionary<string, string> { ["Floor Level"] = "2" });
            _server.AddDevice(CompanyId, "dev-a", "Alpha", "activated", root, new Dictionary<string, string> { ["Floor Level"] = "1", ["internal"] = "x" });
            _server.AddDevice(CompanyId, "dev-c", "Gamma", "pending", root, new Dictionary<string, string>());
            return container;
        }

        [Fact]
        public async Task DeviceManagement_ListsFoldersAndSearchesActivatedDevices()
        {
            var devices = CloudClientFactory.CreateDeviceManagementClient(_server.BaseUrl, SeedDevices(await SignedInAsync()), CompanyId);
            var ct = CancellationToken.None;

            var folders = (await devices.GetFolders(ct)).ToList();
            Assert.Equal(new[] { true, false }, folders.Select(f => f.IsRoot));

            var all = await devices.GetDevicesAsync(null!, null!, null!, ct);
            Assert.Equal(new[] { "Alpha", "Beta" }, all.Items!.Select(d => d.Name));
            Assert.Equal("Floor_Level", all.Items![0].Labels![0].Name);

            Assert.Equal("dev-b", (await devices.GetDevicesAsync("", folders[1].FolderId!, null!, ct)).Items!.Single().DeviceId);
            Assert.Equal("Alpha", (await devices.GetDevicesAsync("alp", "", null!, ct)).Items!.Single().Name);
            var byLabel = await devices.GetDevicesAsync("", "", new Dictionary<string, List<string>> { ["Floor_Level"] = new List<string> { "2" } }, ct);
            Assert.Equal("Beta", byLabel.Items!.Single().Name);
        }

        [Theory]
        [InlineData(false, new[] { "Floor_Level" })]
        [InlineData(true, new[] { "Floor_Level", "internal" })]
        public async Task Labels_DefinitionsLeaveOutDefaultLabelsUnlessAsked(bool includeDefault, string[] expected)
        {
            var labels = CloudClientFactory.CreateLabelsClient(_server.BaseUrl, SeedDevices(await SignedInAsync()), CompanyId);
            var definitions = await labels.GetLabelDefinitions(includeDefault, CancellationToken.None);
            Assert.Equal(expected, definitions.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "1", "2" }, definitions["Floor_Level"]);
        }

        [Fact]
        public async Task Labels_ForOneDevice()
        {
            var labels = CloudClientFactory.CreateLabelsClient(_server.BaseUrl, SeedDevices(await SignedInAsync()), CompanyId);
            var deviceLabels = await labels.GetLabelsForDevice("dev-a", CancellationToken.None);
            Assert.Equal("1", deviceLabels["Floor Level"]);
            Assert.Equal(2, deviceLabels.Count);
        }

        [Fact]
        public async Task Discovery_ReturnsTheServiceEndpointsWithoutSignIn()
        {
            _server.Endpoints["hub-1"] = "token-1";
            var info = await CloudClientFactory.CreateDiscoveryClient(_server.BaseUrl).GetIotInfoAsync(CancellationToken.None);
            Assert.Equal("token-1", info["hub-1"]);
        }

        public static IEnumerable<object[]> SignedInCalls() => new[]
        {
            new object[] { (Func<IAccessTokenContainer, Guid, string, Task>)((c, company, url) => CloudClientFactory.CreateAdminCenterClient(url, c, company).GetUsers(CancellationToken.None)) },
            new object[] { (Func<IAccessTokenContainer, Guid, string, Task>)((c, company, url) => CloudClientFactory.CreateDeviceManagementClient(url, c, company).GetDevicesAsync("", "", null!, CancellationToken.None)) },
            new object[] { (Func<IAccessTokenContainer, Guid, string, Task>)((c, company, url) => CloudClientFactory.CreateLabelsClient(url, c, company).GetAllLabelDefinitions(CancellationToken.None)) },
            new object[] { (Func<IAccessTokenContainer, Guid, string, Task>)((c, company, url) => CloudClientFactory.CreateDeploymentClient(url, c, company).GetFolders(CancellationToken.None)) },
        };

        [Theory]
        [MemberData(nameof(SignedInCalls))]
        public async Task SignedInCalls_WithABadTokenOrAnotherCompany_ThrowHttpErrors(Func<IAccessTokenContainer, Guid, string, Task> call)
        {
            var signedIn = await SignedInAsync();
            var badToken = await Assert.ThrowsAsync<BasicHttpResponseException>(() => call(new TokenContainer { AccessToken = "bad" }, CompanyId, _server.BaseUrl));
            Assert.Equal(HttpStatusCode.Unauthorized, badToken.StatusCode);
            var otherCompany = await Assert.ThrowsAsync<BasicHttpResponseException>(() => call(signedIn, Guid.NewGuid(), _server.BaseUrl));
            Assert.Equal(HttpStatusCode.Forbidden, otherCompany.StatusCode);
        }

        [Fact]
        public async Task Deployment_UploadsAZippedDeployment_AndTheDownloaderFetchesOnlyANewVersion()
        {
            var container = await SignedInAsync();
            string folder = _server.AddChannelFolder(CompanyId, "Shows", null);
            var client = CloudClientFactory.CreateDeploymentClient(_server.BaseUrl, container, CompanyId);
            using (var xml = new MemoryStream(Encoding.UTF8.GetBytes("<Deployment />")))
            {
                await client.UploadDeployment(new UploadDeploymentRequest(xml, "Lobby show", folder), "http://127.0.0.1/sign", CancellationToken.None);
            }
            string channelId = _server.FindChannel(CompanyId, "Lobby show")!;

            var downloader = new DeploymentDownloader(_server.BaseUrl, CloudClientFactory.ClientFactory);
            var result = await downloader.ExecuteAsync(channelId, "0", CompanyId.ToString(), container.AccessToken!, "dev-a");
            Assert.Equal("1", result.Version);
            Assert.Equal("Lobby show", result.ChannelName);
            using (var zip = ZipFile.OpenRead(result.DownloadPath))
            using (var reader = new StreamReader(zip.GetEntry("Deployment.xml")!.Open()))
            {
                Assert.Equal("<Deployment />", reader.ReadToEnd());
            }
            File.Delete(result.DownloadPath);

            Assert.Null((await downloader.ExecuteAsync(channelId, "1", CompanyId.ToString(), container.AccessToken!, "dev-a")).DownloadPath);
        }

        [Fact]
        public async Task DeploymentInfo_WithABadToken_ThrowsCloudExceptionFromTheErrorBody()
        {
            var downloader = new DeploymentDownloader(_server.BaseUrl, CloudClientFactory.ClientFactory);
            var e = await Assert.ThrowsAsync<CloudException>(() => downloader.GetDeploymentInfo("channel", "1", CompanyId.ToString(), "bad", "dev-a"));
            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
            Assert.Equal("Unauthorized", e.ErrorType);
        }
    }
}
