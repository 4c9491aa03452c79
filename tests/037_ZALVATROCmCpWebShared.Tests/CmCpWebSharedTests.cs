using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CloudApi;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using Moq;
using Xunit;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZALVATRO.CmCpWebShared.ZalvatroCloud;
using ZALVATRO.UtilWebApiClient;
using LicenseType = ZALVATRO.CmCpWebShared.ZalvatroCloud.AdministrationClientHelper.LicenseType;

namespace ZALVATRO.CmCpWebShared.Tests
{
    public class ConnectionInfoTests
    {
        [Fact]
        public void SqlServerString_IsDatabaseStorage_GetsEncryptOff_AndANameWithoutThePassword()
        {
            var ci = new ConnectionInfo("Server=db1;Database=cm;User Id=sa;Password=secret");
            Assert.Equal(StorageType.Database, ci.StorageType);
            Assert.Equal(Vendor.MsSql, ci.Vendor);
            Assert.Contains("encrypt=false", ci.ConnectionString.ToLowerInvariant().Replace(" ", ""));
            Assert.Equal("cm on db1", ci.ToString());
            // Strings that already say how to encrypt are kept as they are.
            Assert.Equal("Server=db1;Encrypt=True", new ConnectionInfo("Server=db1;Encrypt=True").ConnectionString);
            // Database connections differing only in credentials are the same connection.
            Assert.Equal(ci, new ConnectionInfo("Server=db1;Database=cm;User Id=cm;Password=other"));
            Assert.NotEqual(ci, new ConnectionInfo("Server=db1;Database=other;Password=secret"));
        }

        [Theory, InlineData("Provider=PostgreSQL;Server=h;Database=d", Vendor.PostgreSql), InlineData("Provider=MySql;Server=h;Database=d", Vendor.MySql)]
        public void ProviderKey_PicksTheVendor_AndIsStrippedFromTheConnectionString(string path, Vendor vendor)
        {
            var ci = new ConnectionInfo(path);
            Assert.Equal(vendor, ci.Vendor);
            Assert.Equal("Server=h;Database=d", ci.ConnectionString);
            Assert.Equal(path, ci.FullPath);
        }

        [Fact]
        public void HostedUrl_CarriesTheClientName_InItsQuery()
        {
            var ci = new ConnectionInfo(StorageType.Hosted, "https://127.0.0.1/cm", "Acme Corp");
            Assert.Equal("https://127.0.0.1/cm/?client=Acme%20Corp", ci.FullPath);

            var parsed = new ConnectionInfo(ci.FullPath);
            Assert.Equal(StorageType.Hosted, parsed.StorageType);
            Assert.Equal("Acme Corp", parsed.RemoteConnectionName);
            Assert.EndsWith("(Acme Corp)", parsed.ToString());
        }

        [Fact]
        public void HostedUrl_WithoutAClientName_IsKeptAsGiven()
        {
            var ci = new ConnectionInfo("https://127.0.0.1/cm");
            Assert.Equal(StorageType.Hosted, ci.StorageType);
            Assert.Equal("https://127.0.0.1/cm", ci.FullPath);
        }

        [Fact]
        public void XmlRoundTrip_KeepsThePathEncrypted_AndRestoresIt()
        {
            var ci = new ConnectionInfo("Provider=PostgreSQL;Server=h;Database=d;Password=secret");
            var serializer = new XmlSerializer(typeof(ConnectionInfo));
            var writer = new StringWriter();
            serializer.Serialize(writer, ci);
            Assert.DoesNotContain("secret", writer.ToString());

            var back = (ConnectionInfo)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(ci.FullPath, back.FullPath);
            Assert.Equal(Vendor.PostgreSql, back.Vendor);
            Assert.Equal(StorageType.Database, back.StorageType);
            // Values stored before the versioned format still load.
            Assert.Equal("C:\\Data", ConnectionInfo.PathInfoToPath(ConnectionInfo.PathToPathInfoLegacy("C:\\Data")));
        }
    }

    public class AdsPathInfoTests
    {
        [Theory, InlineData("WinNT://CORP/ann", "CORP", null, "CORP\\ann", "WinNT://CORP/")]
        [InlineData("winnt://CORP/PC1/ann,user", "CORP", "PC1", "PC1\\ann", "WinNT://CORP/PC1/")]
        public void WinNtPaths_AreSplitIntoDomainServerAndObject(string path, string domain, string server, string identity, string parent)
        {
            var info = new AdsPathInfo(path);
            Assert.Equal(domain, info.DomainName);
            Assert.Equal(server, info.ServerName);
            Assert.Equal(identity, info.WindowsIdentityName);
            Assert.Equal(parent, info.ParentPath);
        }

        [Theory, InlineData("LDAP://CN=ann"), InlineData("WinNT://ann"), InlineData("WinNT://CORP/ann,user,x")]
        public void OtherPaths_AreRefused(string path) => Assert.Throws<InvalidOperationException>(() => new AdsPathInfo(path));
    }

    public class SecurityTests
    {
        private static User LocalUser(string name, string password)
        {
            var user = new User { Name = name };
            Security.SetUserPassword(user, password);
            return user;
        }

        [Fact]
        public void AuthenticatedUser_ChecksTheStoredPassword_OfTheNamedUser()
        {
            var users = new[] { LocalUser("Ann", "pw-ann"), LocalUser("Bob", "pw-bob") };
            var groups = new Group[0];
            Assert.Same(users[0], Security.AuthenticatedUser("ANN", "pw-ann", users, groups, out _));
            Assert.Null(Security.AuthenticatedUser("Ann", "pw-bob", users, groups, out _));
            Assert.Null(Security.AuthenticatedUser("Nobody", "pw-ann", users, groups, out _));
            Assert.Null(Security.AuthenticatedUser("", "pw-ann", users, groups, out _));
        }

        [Fact]
        public void FederatedUser_UnknownByName_IsMadeFromTheListedGroups()
        {
            var editors = new Group { Name = "Editors" };
            var ad = new Group { Name = "Viewers", IsActiveDirectoryObject = true };
            var groups = new[] { editors, ad, new Group { Name = "Others" } };

            var user = Assert.IsType<FederatedUser>(Security.AuthorizeFederatedUser("ann@example.com", "editors|Viewers|Missing", new User[0], groups, out _));
            Assert.Equal(new[] { editors.UniqueId }, user.FederatedGroupIds);
            Assert.Null(Security.AuthorizeFederatedUser("ann@example.com", "Viewers", new User[0], groups, out _));
            Assert.Throws<ArgumentException>(() => Security.AuthorizeFederatedUser(" ", "Editors", new User[0], groups, out _));
        }

        [Fact]
        public void IsSsoRequired_LooksThroughNestedAggregateExceptions()
        {
            Exception sso = new BasicHttpResponseException(HttpStatusCode.Unauthorized, true, "sso"), plain = new BasicHttpResponseException(HttpStatusCode.Unauthorized, "denied");
            Assert.True(Security.IsSsoRequired(new AggregateException(plain, new AggregateException(sso))));
            Assert.False(Security.IsSsoRequired(new AggregateException(plain, new InvalidOperationException())));
        }

        [Fact]
        public void CsrfToken_IsTheExpiryAndVersion_EncryptedWithTheVersion()
        {
            var parts = CryptNew.Decrypt(Security.GetCsrfToken(), Security.MajorMinorVersion).Split(';');
            Assert.Equal(Security.MajorMinorVersion, parts[1]);
            var expiry = new DateTime(long.Parse(parts[0]));
            Assert.InRange(expiry, DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30));
        }
    }

    public class ZalvatroCloudTests : IDisposable
    {
        private const string ClientId = "content-manager";
        private const string RedirectUri = "http://127.0.0.1/signed-in?x=1";
        private const string Verifier = "a-pkce-code-verifier-of-enough-length-0123456789";
        private static readonly Guid CompanyId = Guid.NewGuid();
        private readonly CloudApiServer _server = new CloudApiServer();

        public ZalvatroCloudTests()
        {
            CloudClientFactory.RegisterHttpClientFactory(new HttpClientFactory());
            _server.Start();
        }
        public void Dispose() => _server.Stop();
        private class TokenContainer : IAccessTokenContainer { public string? AccessToken { get; set; } }

        private Task<ZALVATRO.OpenIdConnect.TokenRetrievalResponse> RedeemAsync(string verifier) =>
            new ZalvatroCloudTokenRetriever(_server.BaseUrl, ClientId).RedeemCodeAsync(
                _server.SignIn(CompanyId, "admin@example.com", ClientId, RedirectUri, CloudApiServer.CodeChallengeOf(Verifier)),
                RedirectUri, verifier, "openid");

        [Fact]
        public async Task TokenRetriever_RedeemsTheCode_AndRefreshesTheAccessToken()
        {
            var tokens = await RedeemAsync(Verifier);
            Assert.False(tokens.IsError);
            Assert.Equal(3600, tokens.ExpiresIn);
            Assert.Equal(3, tokens.IdToken.Split('.').Length);

            var retriever = new ZalvatroCloudTokenRetriever(_server.BaseUrl, ClientId);
            var refreshed = await retriever.ExchangeRefreshTokenAsync(new TokenContainer { AccessToken = tokens.AccessToken }, null);
            Assert.False(refreshed.IsError);
            Assert.NotEqual(tokens.AccessToken, refreshed.AccessToken);
        }

        [Fact]
        public async Task TokenRetriever_ReportsRefusals_InTheResponse()
        {
            var refused = await RedeemAsync("not-the-verifier");
            Assert.Equal(HttpStatusCode.BadRequest, Assert.IsType<BasicHttpResponseException>(refused.Exception).StatusCode);

            var noSession = await new ZalvatroCloudTokenRetriever(_server.BaseUrl, ClientId).ExchangeRefreshTokenAsync(new TokenContainer(), null);
            Assert.True(noSession.IsError);
        }

        [Fact]
        public async Task AdminCenterUsers_BecomeUsersAndGroups_FilteredByLicence()
        {
            var container = new TokenContainer { AccessToken = (await RedeemAsync(Verifier)).AccessToken };
            var ct = CancellationToken.None;
            var admin = CloudClientFactory.CreateAdminCenterClient(_server.BaseUrl, container, CompanyId);
            var group = await admin.PostGroup(new AdminCenterEditGroup { Name = "Editors" }, ct);
            var viewer = await admin.PostUser(new AdminCenterEditUser { FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", LicenseType = "VIEWER", Groups = new[] { group.Id! } }, ct);

            var helper = new AdministrationClientHelper(_server.BaseUrl);
            var user = await helper.GetUserAsync(Guid.Parse(viewer.Id!), CompanyId, container, LicenseType.Author | LicenseType.Viewer);
            Assert.Equal("Ann Lee", user.Name);
            Assert.Equal(viewer.Id, user.SsoId);
            Assert.Equal(new[] { Guid.Parse(group.Id!) }, user.GroupIds);
            Assert.Null(await helper.GetUserAsync(Guid.Parse(viewer.Id!), CompanyId, container, LicenseType.Author | LicenseType.Contributor));
            Assert.Null(await helper.GetUserAsync(Guid.NewGuid(), CompanyId, container, LicenseType.Viewer));
            Assert.Null(await helper.GetUserAsync(Guid.Parse(viewer.Id!), Guid.NewGuid(), container, LicenseType.Viewer));

            var result = await helper.RefreshZalvatroCloudUserDataAsync(CompanyId, Mock.Of<IDataLookupHelper>(), container);
            Assert.Equal(new[] { "admin@example.com", "ann@example.com" }, result.Users.Select(u => u.EmailAddress).OrderBy(e => e));
            Assert.Equal(Guid.Parse(viewer.Id!), result.Groups.Single().Users.Single().UniqueId);

            _server.AddIdentityProvider("example.com", "idp-1", "OIDC");
            Assert.Equal("idp-1", await new AuthenticationClientHelper(_server.BaseUrl).GetIdpIdForUsernameAsync("ann@example.com"));
        }
    }
}
