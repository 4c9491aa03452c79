using System;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using Xunit;
using ZALVATRO.CmCpWebShared;

// The data-access classes keep process-wide state (session factories, locks): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentManager.Services.DbTests
{
    /// <summary>
    /// The servers the tests run on: each a connection string in an environment variable
    /// (.ci/db-servers start writes them). A missing variable fails the test with why.
    /// </summary>
    public static class Servers
    {
        public const string MySqlVariable = "CM_TEST_MYSQL";
        public const string PostgreSqlVariable = "CM_TEST_POSTGRESQL";

        public static ConnectionInfo Connect(string vendor)
        {
            var variable = vendor == "MySql" ? MySqlVariable : PostgreSqlVariable;
            var cs = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(cs))
                throw new InvalidOperationException($"No {vendor} server: set {variable} to its connection string (.ci/db-servers start writes it).");
            // The Provider clause is how the program's connections name their vendor.
            var ci = new ConnectionInfo(StorageType.Database, $"Provider={(vendor == "MySql" ? "MySql" : "PostgreSQL")};{cs}", null);
            Assert.Equal(vendor == "MySql" ? Vendor.MySql : Vendor.PostgreSql, ci.Vendor);
            return ci;
        }
    }

    /// <summary>Runs a test once on MariaDB and once on PostgreSQL.</summary>
    public sealed class OnBothServersAttribute : Xunit.Sdk.DataAttribute
    {
        public override System.Collections.Generic.IEnumerable<object[]> GetData(System.Reflection.MethodInfo testMethod)
        {
            yield return new object[] { "MySql" };
            yield return new object[] { "PostgreSql" };
        }
    }

    public class DbTests
    {
        private static readonly User Admin = new User { Name = "admin", IsAdministrator = true };

        private static readonly System.Collections.Generic.Dictionary<string, ConnectionInfo> Repositories = new System.Collections.Generic.Dictionary<string, ConnectionInfo>();

        /// <summary>
        /// A new saved company, "Acme", in the server's repository. The repository is created once
        /// a run (on MariaDB that takes seconds); each test works in a company of its own.
        /// </summary>
        private static ConnectionInfo RepositoryWithNewCompany(string vendor, out CompanyInfo acme)
        {
            if (!Repositories.TryGetValue(vendor, out var ci))
            {
                ci = Servers.Connect(vendor);
                using (var dp = new DataProvider(ci, null, null))
                    Assert.True(dp.CreateRepository(ci));
                Repositories[vendor] = ci;
            }
            using (var dp = new DataProvider(ci, null, null))
            {
                Assert.True(dp.NewCompany(Admin, ci));
                dp.Company.Name = "Acme";
                Assert.Equal(Result.Succeeded, dp.Save());
                acme = new CompanyInfo(dp.Company.UniqueId, dp.Company.Name);
            }
            var id = acme.Id;
            Assert.Contains(new DataProvider(ci, null, null).ConnectionCompanies(ci), c => c.Id == id && c.Name == "Acme");
            return ci;
        }

        private static DataProvider OpenCompany(ConnectionInfo ci, CompanyInfo company)
        {
            var dp = new DataProvider(ci, null, null);
            dp.Open(Admin, ci, company);
            return dp;
        }

        [Theory, OnBothServers]
        public void CompanyTreeIsSavedAndFoundByANewProvider(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            Guid lobbyId, machineId, channelId, playlistId, contentId;
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.Equal(Schema.Latest, dp.CheckDatabaseSchema(ci).ConnectionSchema);
                var lobby = new Location { Name = "Lobby", City = "Springfield" };
                dp.Company.AddChildLevel(lobby, 0);
                var machine = new Machine { Name = "Kiosk" };
                lobby.AddChildLevel(machine, 0);
                var channel = new Channel { Name = "News" };
                lobby.AddChildLevel(channel, 0);
                var playlist = new Playlist { Name = "Morning" };
                lobby.AddChildLevel(playlist, 0);
                var content = dp.AddContent(new TextContent { Name = "Welcome", Text = "Hello" });
                var template = dp.AddTemplate(new FormatTemplate { Name = "Full screen" });
                channel.Playlist.AddScheduledItem(new ScheduledFormatTemplate { Content = template });
                (lobbyId, machineId, channelId, playlistId, contentId) = (lobby.UniqueId, machine.UniqueId, channel.UniqueId, playlist.UniqueId, content.UniqueId);
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.Equal("Acme", dp.Company.Name);
                var lobby = dp.FindLocation(lobbyId);
                Assert.Equal("Springfield", lobby.City);
                Assert.Equal("Kiosk", dp.FindMachine(machineId).Name);
                var news = dp.FindChannel(channelId);
                Assert.Equal("News", news.Name);
                Assert.Equal("Full screen", Assert.Single(news.Playlist.ScheduledItems).Content.Name);
                Assert.Equal("Morning", dp.FindPlaylist(playlistId).Name);
                Assert.Equal("Hello", Assert.IsType<TextContent>(dp.FindContent(contentId)).Text);
            }
        }

        [Theory, OnBothServers]
        public void AChangeIsInTheItemsHistory(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            Guid id;
            using (var dp = OpenCompany(ci, acme))
            {
                var content = dp.AddContent(new TextContent { Name = "Welcome", Text = "Hello" });
                id = content.UniqueId;
                Assert.Equal(Result.Succeeded, dp.Save());
                content.Name = "Greeting";
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.Equal("Greeting", dp.FindContent(id).Name);
                var history = dp.FindAllHistory(id);
                Assert.Equal(2, history.Count);
                Assert.All(history, e => Assert.Equal(Admin.UniqueId, e.UserId));
                Assert.Equal(typeof(TextContent), history[0].LevelType);
            }
        }

        [Theory, OnBothServers]
        public void SecondWriterOfAChangedItemGetsASaveConflict(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            using (var first = OpenCompany(ci, acme))
            using (var second = OpenCompany(ci, acme))
            {
                first.Company.Name = "First";
                Assert.Equal(Result.Succeeded, first.Save());

                Assert.True(second.StorageHasUpdates());
                second.Company.Name = "Second";
                var ex = Assert.Throws<SaveConflicts.SaveConflictException>(() => second.Save());
                Assert.True(ex.Conflicts.HasConflicts);
            }
            using (var dp = new DataProvider(ci, null, null))
                Assert.Equal("First", dp.ConnectionCompanies(ci).Single(c => c.Id == acme.Id).Name);
        }
    
        [Theory, OnBothServers]
        public void SaveAfterAnotherUsersSaveTakesTheirChangesIn(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            var lobby = new Location { Name = "Lobby" };
            using (var dp = OpenCompany(ci, acme))
            {
                dp.Company.AddChildLevel(lobby, 0);
                lobby.AddChildLevel(new Channel { Name = "News" }, 0);
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var first = OpenCompany(ci, acme))
            using (var second = OpenCompany(ci, acme))
            {
                first.AddContent(new TextContent { Name = "Added by first", Text = "x" });
                Assert.Equal(Result.Succeeded, first.Save());

                var channel = second.FindLocation(lobby.UniqueId).Channels.Single();
                channel.Name = "Headlines";
                Assert.Equal(Result.Succeeded, second.Save(out var refreshed));
                Assert.True(refreshed);
                Assert.NotNull(second.FindContentByName("Added by first"));
                Assert.True(first.StorageHasUpdates());
            }
            using (var dp = OpenCompany(ci, acme))
                Assert.Equal("Headlines", dp.FindLocation(lobby.UniqueId).Channels.Single().Name);
        }

        [Theory, OnBothServers]
        public void ApprovalOfAContentIsRecorded(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            Guid id;
            using (var dp = OpenCompany(ci, acme))
            {
                dp.Settings.WorkflowEnabled = true;
                dp.Settings.WorkflowSettingsConfig.Configurations = new[] { new WorkflowConfiguration { Name = "Default" } };
                var promo = dp.AddContent(new TextContent { Name = "Promo", Text = "Sale" });
                id = promo.UniqueId;
                dp.RequestApproval(promo, "please");
                Assert.True(dp.ApproveItem(promo, "ok"));
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.True(dp.Settings.WorkflowEnabled);
                Assert.Equal(ApprovalStatus.Approved, dp.FindContent(id).WorkflowStatus);
                var events = dp.FindAllWorkflowHistory(id);
                Assert.Equal(new[] { "ok", "please" }, events.Select(e => e.Event.Comments));
                // The setting is the repository's, which the other tests share.
                dp.Settings.WorkflowEnabled = false;
                Assert.Equal(Result.Succeeded, dp.Save());
            }
        }

        [Theory, OnBothServers]
        public void WebSignAndPublishedDeploymentOfAPlayerAreKept(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            using (var dp = OpenCompany(ci, acme))
            {
                var player = new Machine { Name = "Kiosk" };
                dp.Company.AddChildLevel(player, 0);
                Assert.Equal(Result.Succeeded, dp.Save());
                dp.SetPublishedSign(player, "<Deployment/>", dp.StorageVersion);
                Assert.Equal("<Deployment/>", dp.GetPublishedSignData(player.UniqueId));
                Assert.Null(dp.GetPublishedSignData(Guid.NewGuid()));
                dp.Company.AddWebSign(new WebSign { Alias = "kiosk-" + player.UniqueId, PlayerId = player.UniqueId });
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                var sign = Assert.Single(dp.Company.WebSigns);
                Assert.Equal(dp.FindMachineByName("Kiosk").UniqueId, sign.PlayerId);
                Assert.Contains(dp.FindAllWebSigns(), s => s.Alias == sign.Alias);
            }
        }

        [Theory, OnBothServers]
        public void SchemaIsExportedAsDdl(string vendor)
        {
            var ci = Servers.Connect(vendor);
            using (var dp = new DataProvider(ci, null, null))
                Assert.Contains("create table", dp.GetSchema(ci));
        }

        [Theory, OnBothServers]
        public void CategoriesAndFontsAreKept(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            var layouts = new FormatTemplateCategory { Name = "Layouts" };
            var split = new FormatTemplate { Name = "Split" };
            var folder = new ContentCategory { Name = "Folder" };
            var text = new TextContent { Name = "In folder", Text = "x" };
            var lobby = new Location { Name = "Lobby" };
            using (var dp = OpenCompany(ci, acme))
            {
                dp.AddTemplateCategory(layouts);
                layouts.AddTemplate(split);
                dp.AddTemplate(split);
                dp.AddContent(folder);
                dp.AddContent(text);
                folder.AddContent(text);
                dp.Company.AddChildLevel(lobby, 0);
                lobby.Fonts = new[] { new CustomFont { Name = "Font", Family = "Sans" } };
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.Equal(split.UniqueId, Assert.Single(dp.FindTemplateCategory(layouts.UniqueId).Templates).UniqueId);
                // Templates are no contents.
                Assert.DoesNotContain(dp.FindContentItems(), c => c.UniqueId == split.UniqueId);
                Assert.Equal(new[] { text.UniqueId }, ((ContentCategory)dp.FindContent(folder.UniqueId)).ChildContentIds);
                Assert.Equal("Sans", Assert.Single(dp.FindLocation(lobby.UniqueId).Fonts).Family);
            }
        }

        [Theory, OnBothServers]
        public void ValuesKeptAsXmlColumnsAreReadBack(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            var video = new VideoContent { Name = "Clip" };
            video.SubtitleFiles = new System.Collections.Generic.Dictionary<string, DynamicUrl> { ["en"] = new DynamicUrl("subs/en.srt") };
            var floor = new FloorData { Name = "Ground", SerializableTopologies = new[] { new DataModel.Wayfinding.TopologyRef { AreaAttributeNames = new[] { "Zone" } } } };
            var map = new MapContent { Name = "Map", FloorData = floor };
            var app = new CloudApp { Name = "Menu app", Groups = new[] { new CloudAppGroupInfo { Name = "Colors", Description = "Palette" } } };
            var rule = new EventListFilterRule { FieldName = "Price", Value = new FilterRuleLiteralValue { LiteralValue = "15" } };
            var filtered = new TextContent { Name = "Filtered", Text = "x", Condition = rule };
            using (var dp = OpenCompany(ci, acme))
            {
                dp.AddContent(video);
                dp.AddContent(map);
                dp.AddContent(filtered);
                dp.Company.AddChildLevel(app, 0);
                dp.Settings.DisplayInfoItems = new[] { new DisplayConfigurationInfo { DisplayConfigurationName = "Wall", DisplayConfigurationUrl = new DynamicUrl("wall.xml") } };
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.Equal("subs/en.srt", ((VideoContent)dp.FindContent(video.UniqueId)).SubtitleFiles["en"].Path);
                Assert.Equal("Zone", Assert.Single(Assert.Single(((MapContent)dp.FindContent(map.UniqueId)).FloorData.Topologies).AreaAttributeNames));
                Assert.Equal("Palette", Assert.Single(((CloudApp)dp.FindMachine(app.UniqueId)).Groups).Description);
                var literal = (FilterRuleLiteralValue)((EventListFilterRule)dp.FindContent(filtered.UniqueId).Condition).Value;
                Assert.Equal("15", literal.LiteralValue);
                Assert.Equal("wall.xml", Assert.Single(dp.Settings.DisplayInfoItems).DisplayConfigurationUrl.Path);
            }
        }

        [Theory, OnBothServers]
        public void UsersAndTheirGroupAreKept(string vendor)
        {
            var ci = RepositoryWithNewCompany(vendor, out var acme);
            var bob = new User { Name = "bob", Description = "Bob Builder" };
            var editors = new Group { Name = "Editors" };
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.True(dp.AddUser(bob));
                editors.AddUser(bob);
                Assert.True(dp.AddGroup(editors));
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = OpenCompany(ci, acme))
            {
                Assert.True(dp.IsSecured);
                Assert.Equal("Bob Builder", dp.FindUser(bob.UniqueId).Description);
                Assert.Equal(new[] { bob.UniqueId }, dp.FindGroup(editors.UniqueId).UserIds);
                Assert.Equal("Editors", Assert.Single(dp.FindGroupsForUser(dp.FindUser(bob.UniqueId))).Name);
                // The users are the repository's, which the other tests share.
                Assert.True(dp.DeleteItem(dp.FindGroup(editors.UniqueId)));
                Assert.True(dp.DeleteItem(dp.FindUser(bob.UniqueId)));
                Assert.Equal(Result.Succeeded, dp.Save());
                Assert.False(dp.IsSecured);
            }
        }

        [Fact]
        public void CompanyIsCopiedFromMariaDbToPostgreSql()
        {
            var source = RepositoryWithNewCompany("MySql", out var acme);
            var target = RepositoryWithNewCompany("PostgreSql", out _);
            using (var dp = OpenCompany(source, acme))
            {
                dp.Company.Name = "Acme copied";
                dp.Company.AddChildLevel(new Location { Name = "Lobby" }, 0);
                Assert.Equal(Result.Succeeded, dp.Save());
                Assert.Equal(Result.Succeeded, dp.SaveTo(Admin, target, true, true));
            }
            var copy = new DataProvider(target, null, null).ConnectionCompanies(target).Single(c => c.Name == "Acme copied");
            Assert.NotEqual(acme.Id, copy.Id);
            using (var dp = OpenCompany(target, copy))
                Assert.Equal("Lobby", Assert.Single(dp.Company.Locations).Name);
        }
    }
}
