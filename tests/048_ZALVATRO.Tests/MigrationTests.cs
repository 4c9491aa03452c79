using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudApi;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.Services.DataAccess;
using ContentManager.UI;
using ContentManager.UI.Common;
using ContentManager.UI.Shared;
using Xunit;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

// The view model registers the cloud clients' factory process-wide and the XML store keeps locks: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVATRO.CloudDatabaseMigrationUtility.Tests
{
    /// <summary>
    /// The utility's job against the cloud stand-in and a repository in an XML folder. Both sign-ins stay in force and
    /// the tests begin behind them: the repository admits its Active Directory administrator (the Windows user the
    /// test runs as, "TESTDOM\admin"; Mono's own user carries no domain), and the cloud sign-in left its tokens.
    /// </summary>
    public sealed class MigrationTests : IDisposable
    {
        private const string ClientId = "migration-utility";
        private const string RedirectUri = "http://127.0.0.1/signed-in";
        private const string Verifier = "a-pkce-code-verifier-of-enough-length-0123456789";
        private readonly Guid _companyId = Guid.NewGuid();
        private readonly CloudApiServer _server = new CloudApiServer();
        private readonly string _path = Path.Combine(Path.GetTempPath(), "cms-" + Guid.NewGuid().ToString("N"));
        private readonly Form _owner;
        private readonly List<ShowMessageBoxEventArgs> _messages = new List<ShowMessageBoxEventArgs>();
        private readonly List<string> _status = new List<string>();

        public MigrationTests()
        {
            // The owner form would put a WinForms context, which no message loop runs here, under the awaits.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            _owner = new Form();
            _server.Start();
            Directory.CreateDirectory(_path);
            // what the cloud sign-in writes: the cloud's address
            new SettingsWriter().WriteZalvatroCloudSettings(new SsoUserSettings("cm", ClientId, _server.BaseUrl, _server.BaseUrl, new List<string>()));
        }

        public void Dispose()
        {
            _server.Stop();
            _owner.Dispose();
            Directory.Delete(_path, true);
        }

        /// <summary>A repository with its administrator, two users, a group and the company's permissions for them.</summary>
        private (User Ann, User Bob, Group Editors) MakeRepository(Action<DataProvider, User> more = null)
        {
            var ci = new ConnectionInfo(_path);
            new XmlDataAccess().CreateRepository(ci);
            var admin = new User { Name = "admin", IsAdministrator = true, IsActiveDirectoryObject = true, AdsPath = "WinNT://TESTDOM/admin" };
            var ann = new User { Name = "ann", LegacyFullName = "Ann Smith", EmailAddress = "ann@example.com" };
            var bob = new User { Name = "bob", EmailAddress = "bob@example.com" };
            var editors = new Group { Name = "Editors", Description = "They edit" };
            editors.AddUser(ann);
            using (var dp = new DataProvider(ci, null, null))
            {
                dp.Open(admin, ci, null);
                dp.Company.Name = "Acme";
                dp.AddUser(admin);
                dp.AddUser(ann);
                dp.AddUser(bob);
                dp.AddGroup(editors);
                var acl = new AccessControlList(dp.Company)
                {
                    Entries = new[]
                    {
                        new AccessControlEntry(ann, Operation.CompanyCreateContent, OperationAccess.Allow),
                        new AccessControlEntry(editors, Operation.CompanyCreateContent, OperationAccess.Allow),
                    }
                };
                dp.AddAcl(acl);
                more?.Invoke(dp, ann);
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            return (ann, bob, editors);
        }

        private async Task<string> CloudAccessTokenAsync(Guid companyId)
        {
            CloudClientFactory.RegisterHttpClientFactory(new HttpClientFactory());
            string code = _server.SignIn(companyId, "it@example.com", ClientId, RedirectUri, CloudApiServer.CodeChallengeOf(Verifier));
            var tokens = await CloudClientFactory.CreateAuthenticationClient(_server.BaseUrl)
                .GetTokensForAuthCodeAsync(code, RedirectUri, ClientId, Verifier, "openid", CancellationToken.None);
            return tokens.AccessToken;
        }

        /// <summary>The main form's view model, behind both sign-ins (the cloud's token was issued for tokenCompany).</summary>
        private async Task<MainFormViewModel> SignedInViewModelAsync(Guid tokenCompany)
        {
            string accessToken = await CloudAccessTokenAsync(tokenCompany);
            var vm = new MainFormViewModel(_owner, (s, e) => _messages.Add(e), _status.Add, () => { }, () => { });
            var userInfo = new CurrentUserInfo(new GenericPrincipal(new GenericIdentity(@"TESTDOM\admin"), new string[0]));
            userInfo.UpdateOidcUserInfo(new OidcUser(accessToken, null, DateTime.UtcNow.AddHours(1)));
            typeof(MainFormViewModel).GetProperty(nameof(MainFormViewModel.UserInfo)).SetValue(vm, userInfo);
            vm.ZalvatroCloudCompanyId = _companyId.ToString();
            vm.ZalvatroCloudUserName = "it@example.com";
            vm.SetConnection(_path);
            return vm;
        }

        /// <summary>Workflow on, with the given approver.</summary>
        private static void Approver(DataProvider dp, User user)
        {
            dp.Settings.WorkflowEnabled = true;
            var settings = (WorkflowSettings)dp.Settings.WorkflowSettingsConfig.Clone();
            settings.Configurations = new[] { new WorkflowConfiguration { Name = "Default", WorkflowApprovers = new[] { new WorkflowUser { UniqueId = user.UniqueId, Name = user.Name } } } };
            dp.Settings.WorkflowSettingsConfig = settings;
        }

        private static WorkingDataSet Reopen(string path) => new XmlDataAccess().Open(new ConnectionInfo(path), Guid.Empty);

        private IAdminCenterClient Cloud(string accessToken) =>
            CloudClientFactory.CreateAdminCenterClient(_server.BaseUrl, new TokenContainer { AccessToken = accessToken }, _companyId);

        private class TokenContainer : IAccessTokenContainer
        {
            public string AccessToken { get; set; }
        }

        [Fact]
        public async Task SelectedUsersAndGroupsReachTheCloud_AndTheRepositoryPointsAtTheirCloudIds()
        {
            var (ann, bob, editors) = MakeRepository();
            var vm = await SignedInViewModelAsync(_companyId);

            await vm.AnalyzeAsync();
            Assert.Empty(_messages);
            Assert.True(vm.CanMigrate);
            Assert.Equal(new[] { "admin", "ann", "bob" }, vm.Users.Select(u => u.Username).OrderBy(n => n));
            foreach (var row in vm.Users.Where(u => u.CanMigrate)) row.Migrate = true;
            vm.Groups.Single().Migrate = true;

            Assert.Equal(3, await vm.MigrateAsync(CancellationToken.None));
            await vm.FinalizeDatabase();
            Assert.Equal("Changes have been finalized.", Assert.Single(_messages).Message);

            var cloud = Cloud(await CloudAccessTokenAsync(_companyId));
            var cloudUsers = (await cloud.GetUsers(CancellationToken.None)).Items.Select(i => i.Item).ToList();
            var cloudAnn = cloudUsers.Single(u => u.Email == "ann@example.com");
            var cloudBob = cloudUsers.Single(u => u.Email == "bob@example.com");
            Assert.Equal(("Ann", "Smith"), (cloudAnn.FirstName, cloudAnn.LastName));
            var cloudEditors = (await cloud.GetGroups(CancellationToken.None)).Items.Select(i => i.Item).Single();
            Assert.Equal("Editors", cloudEditors.Name);
            Assert.Equal(new[] { cloudAnn.Id }, cloudEditors.UserIds);

            var repository = Reopen(_path);
            Assert.Equal(_companyId, repository.Settings.ZalvatroCloudCompanyId);
            Assert.Empty(repository.Users);
            Assert.Empty(repository.Groups);
            Assert.Equal(new[] { new Guid(cloudAnn.Id), new Guid(cloudEditors.Id) },
                repository.AccessControlLists.Single().Entries.Select(e => e.SubjectId));
        }

        [Fact]
        public async Task ACloudThatRefusesTheSignInStopsTheAnalysisWithTheMessage()
        {
            MakeRepository();
            // the token the sign-in left is another company's: the admin centre answers 403
            var vm = await SignedInViewModelAsync(Guid.NewGuid());

            await vm.AnalyzeAsync();

            Assert.Equal("Unable to get cloud user license count.", Assert.Single(_messages).Message);
            Assert.Equal("Error retrieving user license count.", _status.Last());
            Assert.Empty(vm.Users);
            Assert.False(vm.CanMigrate && vm.MigrationCount > 0);
        }
    
        [Fact]
        public async Task AnAppAwaitingApprovalBlocksTheMigration()
        {
            MakeRepository((dp, ann) =>
            {
                Approver(dp, ann);
                dp.RequestApproval(dp.AddApp(new SignApp { Name = "Menu" }).Configuration, "please");
            });
            var vm = await SignedInViewModelAsync(_companyId);

            await vm.AnalyzeAsync();

            Assert.Equal("Unable to migrate. Database has workflow items in progress.", _status.Last());
            Assert.False(vm.CanMigrate);
        }

        [Fact]
        public async Task TooFewAuthorLicencesRefuseTheMigration()
        {
            MakeRepository();
            _server.SetQuota(_companyId, "AUTHOR", 2); // the signed-in administrator holds one
            var vm = await SignedInViewModelAsync(_companyId);
            await vm.AnalyzeAsync();
            foreach (var row in vm.Users.Where(u => u.CanMigrate)) row.Migrate = true;

            Assert.Equal(0, await vm.MigrateAsync(CancellationToken.None));

            Assert.Equal("There are not enough author licenses available to migrate the selected users.", Assert.Single(_messages).Message);
            var cloud = Cloud(await CloudAccessTokenAsync(_companyId));
            Assert.Equal("it@example.com", (await cloud.GetUsers(CancellationToken.None)).Items.Single().Item.Email);
        }

        [Fact]
        public async Task FinalizingWithAnApproverLeftBehindAsksFirst_AndCancelLeavesTheRepository()
        {
            var (ann, bob, _) = MakeRepository((dp, ann) => Approver(dp, dp.Users.Single(u => u.Name == "bob")));
            var vm = await SignedInViewModelAsync(_companyId);
            await vm.AnalyzeAsync();
            vm.Users.Single(u => u.Username == "ann").Migrate = true;
            Assert.Equal(1, await vm.MigrateAsync(CancellationToken.None));

            await vm.FinalizeDatabase(); // the question is answered Cancel (MessageBoxResult stays false)

            var question = Assert.Single(_messages);
            Assert.Equal("Workflow Error", question.Caption);
            Assert.Equal(MessageBoxButtons.OKCancel, question.MessageBoxButtons);
            var repository = Reopen(_path);
            Assert.Equal(Guid.Empty, repository.Settings.ZalvatroCloudCompanyId);
            Assert.Equal(3, repository.Users.Count());
            Assert.Contains(ann.UniqueId, repository.AccessControlLists.Single().Entries.Select(e => e.SubjectId));
        }

        [Fact]
        public async Task AUserTheCloudHoldsIsNotPostedAgain_ButItsPermissionsAndApprovalMoveToItsCloudId()
        {
            MakeRepository(Approver);
            var cloud = Cloud(await CloudAccessTokenAsync(_companyId));
            var cloudAnn = await cloud.PostUser(new AdminCenterEditUser { Email = "ann@example.com", FirstName = "Ann", LastName = "S", LicenseType = "VIEWER" }, CancellationToken.None);
            var vm = await SignedInViewModelAsync(_companyId);

            await vm.AnalyzeAsync();
            Assert.True(vm.Users.Single(u => u.Username == "ann").AlreadyExists);
            await vm.FinalizeDatabase();

            Assert.Equal("Changes have been finalized.", Assert.Single(_messages).Message);
            Assert.Equal(2, (await cloud.GetUsers(CancellationToken.None)).Items.Count());
            var repository = Reopen(_path);
            // the group never reached the cloud: its entry goes
            Assert.Equal(new Guid(cloudAnn.Id), repository.AccessControlLists.Single().Entries.Single().SubjectId);
            Assert.Equal(new Guid(cloudAnn.Id), repository.Settings.WorkflowSettingsConfig.Configurations.Single().WorkflowApprovers.Single().UniqueId);
        }
    }
}
