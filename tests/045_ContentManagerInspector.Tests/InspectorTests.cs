using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.Services.DataAccess;
using Xunit;
using ZALVATRO.CmCpWebShared;

// The data-access classes keep process-wide state (open stores): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentManager.Inspector.Tests
{
    /// <summary>A provider opened on an empty XML store under the temp folder; the database declares Zone = B.</summary>
    public sealed class TempProvider : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "cmi-" + Guid.NewGuid().ToString("N"));
        public DataProvider Provider { get; }

        public TempProvider()
        {
            Directory.CreateDirectory(_path);
            var ci = new ConnectionInfo(_path);
            new XmlDataAccess().CreateRepository(ci);
            Provider = new DataProvider(ci, null, null);
            Provider.Open(new User { Name = "admin", IsAdministrator = true }, ci, null);
            Provider.Settings.Variables["Zone"] = "B";
        }

        public void Dispose() { Provider.Dispose(); Directory.Delete(_path, true); }
    }

    public class InspectorTests
    {
        /// <summary>Player "Player1" in a location (declares Zone = A); its menu plays "Layout" holding "Logo" and "Banner".</summary>
        internal static Machine MakePlayer(string location, string script, string logoUrl = "http://127.0.0.1/media/logo.png",
            DeploymentBehavior behavior = DeploymentBehavior.DownloadSource, bool cache = true, bool banner = true)
        {
            var lobby = new Location { Name = location };
            lobby.Variables["Zone"] = "A";
            var player = new Machine { Name = "Player1", Playlist = new Playlist { Name = "Menu" } };
            lobby.AddChildLevel(player, 0);
            var layout = new ScheduledFormatTemplate { Content = new FormatTemplate { Name = "Layout" } };
            player.Playlist.AddChildLevel(layout, 0);

            var logo = new ScheduledContent
            {
                Content = new ImageContent { Name = "Logo", DynamicUrl = new DynamicUrl(logoUrl) { DeploymentBehavior = behavior, CacheData = cache } },
                Condition = new EventListFilterRule { FieldName = "Day", Value = new FilterRuleMachineVariableValue("Zone") }
            };
            logo.ClickBehaviors = new List<InteractiveClickBehavior> { new ExecuteScriptBehavior { Script = script }, new KeyboardEventBehavior() };
            layout.AddChildLevel(logo, 0);
            if (banner)
                layout.AddChildLevel(new ScheduledContent { Content = new ImageContent { Name = "Banner", DynamicUrl = new DynamicUrl("http://127.0.0.1/media/banner.png") } }, 1);
            return player;
        }

        private const string LogoPath = "Lobby --> Player1 --> Menu --> Layout --> Logo";

        private static List<ComponentReference> References(ReportCategory category) =>
            category.Components.SelectMany(c => c.AggregateReferences()).ToList();

        [Fact]
        public void ContentInspector_FindsScriptsDeploymentsAndConditionsWhereTheyArePlanted()
        {
            var report = new Report(MakePlayer("Lobby", "Player.SetVariable(Zone, 1) &exp:now"), null);

            var refs = References(report.Data(ReportType.ContentInspector));

            var script = refs.Single(r => r.ReferenceContext == "Behavior: Interactivity" && r.PrimaryLocationContext == ContextType.Script);
            Assert.Equal(LogoPath, script.Location);
            Assert.Contains(refs, r => r.ReferenceContext == "Behavior: Interactivity" && r.PrimaryLocationContext == ContextType.Keyboard);
            Assert.Contains(refs, r => r.ReferenceContext == "Expression" && r.ContextDetails.Contains("&exp:now"));
            Assert.Equal("Day ExactlyMatches Machine[Zone]", refs.Single(r => r.ReferenceContext == "Condition").ContextDetails.Trim());
            Assert.Equal(LogoPath, refs.Single(r => r.ReferenceContext == "DeploymentDownload").Location);
            Assert.EndsWith("Banner", refs.Single(r => r.ReferenceContext == "DeploymentCopy").Location);
            Assert.Contains("<h4>Condition</h4>", report.ToHtml());
        }

        [Fact]
        public void ScriptsOnly_DropsEveryBehaviorThatIsNotAScript()
        {
            var report = new Report(MakePlayer("Lobby", "x = 1"), null);
            report.ReportOptions.LimitBehaviorsToScriptsOnly = true;

            var behaviors = References(report.Data(ReportType.ContentInspector)).Where(r => r.ReferenceContext.StartsWith("Behavior")).ToList();

            Assert.Equal(ContextType.Script, Assert.Single(behaviors).PrimaryLocationContext);
        }

        [Theory]
        [InlineData(DeploymentBehavior.UseCurrentLocation, false, "DeploymentNetwork (No Cache)")]
        [InlineData(DeploymentBehavior.UseCurrentLocation, true, "")]
        [InlineData(DeploymentBehavior.DownloadSource, true, "")]
        public void NoCacheOption_ReportsOnlyUncachedNetworkUrls(DeploymentBehavior behavior, bool cache, string expected)
        {
            var report = new Report(MakePlayer("Lobby", "x = 1", behavior: behavior, cache: cache), null);
            report.ReportOptions = new ReportOptions { IncludeNetworkNoCacheDeploymentBehaviors = true };

            var refs = References(report.Data(ReportType.ContentInspector));

            Assert.Equal(expected, refs.SingleOrDefault()?.ReferenceContext ?? "");
        }

        [Fact]
        public void OptionsClone_EditsItsOwnVariableList()
        {
            var options = ReportOptions.DefaultOptions();
            options.Variables.Add("Zone");

            var clone = options.Clone();
            clone.Variables.Add("Day");
            clone.Variables.Remove("Zone");

            Assert.Equal(new[] { "Zone" }, options.Variables);
            Assert.Equal(new[] { "Day" }, clone.Variables);
        }

        [Fact]
        public void ResourceListing_GroupsUrlsByFolderThenFile()
        {
            var report = new Report(MakePlayer("Lobby", "x = 1"), null);

            var folder = Assert.Single(report.Data(ReportType.ResourceListing).Components);

            Assert.Equal("http://127.0.0.1/media/", folder.Name);
            Assert.Equal(new[] { "banner.png", "logo.png" }, folder.Components.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(LogoPath, folder.Components.Single(c => c.Name == "logo.png").References.Single().Location);
        }

        [Fact]
        public void ResourceListing_KeepsTheSubfolderOfAnAddressUnderAnEarlierFolder()
        {
            var report = new Report(MakePlayer("Lobby", "x = 1", logoUrl: "http://127.0.0.1/media/sub/logo.png"), null);

            var folder = Assert.Single(report.Data(ReportType.ResourceListing).Components);

            Assert.Equal(new[] { "banner.png", "sub/logo.png" }, folder.Components.Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void VariableInspector_ClockReportsOnlyItemsOfTheSelectedVariable()
        {
            var clock = new ClockContent { Name = "Clock" };
            clock.Layout.ItemData = new List<FreeFormItemData>
            {
                new ClockFieldData { TextFormat = new TextFormat { VariableName = "Zone" } },
                new ClockFieldData { TextFormat = new TextFormat { VariableName = "Other" } },
                new ClockFieldData()
            };

            var refs = new VariableInspector(new List<string> { "Zone" }).Inspect(new ScheduledContent { Content = clock });

            Assert.Equal("Zone", Assert.Single(refs).ReferenceContext);
        }

        [Fact]
        public void VariableListing_ShowsDeclarationDatabaseValueAndUses()
        {
            using (var temp = new TempProvider())
            {
                var report = new Report(MakePlayer("Lobby", "Player.SetVariable(Zone, 2)"), temp.Provider);

                var zone = Assert.Single(report.Data(ReportType.VariableListing).Components, c => c.Name == "Zone");

                Assert.Equal("Value:  A", zone.Description);
                Assert.Equal(new[] { "DatabaseSettings|Value:  B", "Declaration|Value:  A", "Reference|Day ExactlyMatches Machine[Zone]", "Reference|Player.SetVariable(Zone, 2)" },
                    zone.References.Select(r => r.ReferenceContext + "|" + r.ContextDetails).OrderBy(c => c, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void VariableListing_OfALocation_ListsItsPlaylistsDeclarationsOnce()
        {
            using (var temp = new TempProvider())
            {
                var lobby = new Location { Name = "Lobby" };
                var menu = new Playlist { Name = "Menu" };
                lobby.AddChildLevel(menu, 0);
                var layout = new ScheduledFormatTemplate { Content = new FormatTemplate { Name = "Layout" } };
                layout.Variables["Color"] = "red";
                menu.AddChildLevel(layout, 0);

                var color = Assert.Single(new Report(lobby, temp.Provider).Data(ReportType.VariableListing).Components, c => c.Name == "Color");

                Assert.Equal("Declaration", Assert.Single(color.References).ReferenceContext);
            }
        }

        [Fact]
        public void Comparison_SortsReferencesIntoFirstOnlySecondOnlyAndDifferent()
        {
            using (var temp = new TempProvider())
            {
                var first = new Report(MakePlayer("LobbyA", "a = 1"), temp.Provider);
                var second = new Report(MakePlayer("LobbyB", "a = 2", behavior: DeploymentBehavior.UseCurrentLocation, banner: false), temp.Provider);

                var comparison = new ComparisonReport(first, second, false);
                var once = comparison.Data(ReportType.ComparisonReport).Components.Select(b => b.References.Count).ToList();
                // Each call compares afresh: asking again gives the same buckets, not doubled ones.
                var buckets = comparison.Data(ReportType.ComparisonReport).Components;
                Assert.Equal(once, buckets.Select(b => b.References.Count));

                Assert.Equal(new[] { "Exists only in first player", "Exists only in second player", "Different in each player" }, buckets.Select(b => b.Name));
                Assert.Contains(buckets[0].References, r => r.ReferenceContext == "DeploymentDownload");
                Assert.Contains(buckets[0].References, r => r.ReferenceContext == "Resource" && r.Location.EndsWith("Banner"));
                Assert.Contains(buckets[1].References, r => r.ReferenceContext == "DeploymentNetwork");
                Assert.Equal(new[] { "Logo (First Player)", "Logo (Second Player)" },
                    buckets[2].References.Where(r => r.PrimaryLocationContext == ContextType.Script).Select(r => r.ComparisonDetails));
            }
        }

        [Fact]
        public void ErrorPaths_UnknownTypes_AndHtmlBeforeInspectionStillRenders()
        {
            var report = new Report(MakePlayer("Lobby", "x = 1"), null);

            Assert.Contains("<h4>Condition</h4>", report.ToHtml());
            Assert.Throws<KeyNotFoundException>(() => report.Data(ReportType.Unknown));
            Assert.Throws<ArgumentException>(() => new ComparisonReport(report, report, true).Data(ReportType.VariableListing));
        }
    }
}
