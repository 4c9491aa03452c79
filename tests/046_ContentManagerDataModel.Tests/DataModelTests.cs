using System;
using System.IO;
using System.Linq;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using Xunit;
using ZalvaTro.Serialization;

namespace ContentManager.DataModel.Tests
{
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cmdm-" + Guid.NewGuid().ToString("N"));
        public TempFolder() { Directory.CreateDirectory(Path); }
        public void Dispose() { Directory.Delete(Path, true); }
    }

    public class DeploymentFileTests
    {
        /// <summary>A company with one location holding one player, two content items and one user.</summary>
        internal static DeploymentData MakeDeployment(out Machine player, out TextContent welcome)
        {
            var data = new DeploymentData();
            data.Company = new Company { Name = "Acme" };
            var lobby = new Location { Name = "Lobby" };
            data.Company.AddChildLevel(lobby, 0);
            player = new Machine { Name = "Player1" };
            lobby.AddChildLevel(player, 0);

            welcome = new TextContent { Name = "Welcome", Text = "Hello" };
            data.AddItemToRepository(welcome);
            data.AddItemToRepository(new TextContent { Name = "Menu", Text = "Soup" });
            data.AddUser(new User { Name = "alice" });
            data.InterruptionBehavior = DeploymentData.RestartBehavior.Immediate;
            data.TargetProfileName = "Main";
            return data;
        }

        [Fact]
        public void DeploymentXml_IsReadBackAsThePlayerReadsIt()
        {
            var data = MakeDeployment(out var player, out var welcome);
            using var temp = new TempFolder();
            var path = Path.Combine(temp.Path, "Deployment.xml");

            new XmlSerializer<DeploymentData>().ToFile(data, path);
            var read = new XmlSerializer<DeploymentData>().FromFile(path);
            read.UpdateReferences();

            Assert.Equal("Acme", read.Company.Name);
            var readPlayer = Assert.Single(read.Company.DescendantMachines);
            Assert.Equal(player.UniqueId, readPlayer.UniqueId);
            Assert.Equal("Lobby", readPlayer.Parent.Name);
            Assert.Equal(new[] { "Menu", "Welcome" }, read.AvailableContent.Select(c => c.Name).OrderBy(n => n));
            var readWelcome = Assert.IsType<TextContent>(read.AvailableContent.Single(c => c.UniqueId == welcome.UniqueId));
            Assert.Equal("Hello", readWelcome.Text);
            Assert.Equal("alice", Assert.Single(read.SerializableUsers).Name);
            Assert.Equal(DeploymentData.RestartBehavior.Immediate, read.InterruptionBehavior);
            Assert.Equal("Main", read.TargetProfileName);
        }

        [Fact]
        public void LiteDeployment_LeavesTheRepositoriesOut()
        {
            var data = MakeDeployment(out _, out _);
            data.IsLite = true;

            var xml = new XmlSerializer<DeploymentData>().ToString(data);
            var read = new XmlSerializer<DeploymentData>().FromString(xml);

            Assert.DoesNotContain("<AvailableContent", xml);
            Assert.Empty(read.AvailableContent);
            Assert.Equal("Acme", read.Company.Name);
        }

        [Fact]
        public void ManifestXml_IsReadBackAndSearchedAsThePlayerDoes()
        {
            var logo = new ContentManifestEntry
            {
                HashValue = "ABCDEF01", HashByteCount = 2048, Path = "Content/logo.png",
                HashMethod = ContentManifestEntry.HashValueMethod.EntireFile,
                OriginalLocation = new DynamicUrl("http://127.0.0.1/logo.png"),
            };
            logo.AddRelativeDir("img");
            var manifest = new ContentManifest();
            manifest.Entries.Add(logo);
            manifest.Entries.Add(new ContentManifestEntry { HashValue = "99", Path = "menu.xml" });
            using var temp = new TempFolder();
            var path = Path.Combine(temp.Path, "Manifest.xml");

            new XmlSerializer<ContentManifest>().ToFile(manifest, path);
            var read = new XmlSerializer<ContentManifest>().FromFile(path);

            Assert.Equal(2, read.Entries.Count);
            var found = read.FindByHashValue("abcdef01");
            Assert.Equal("Content/logo.png", found.Path);
            Assert.Equal(2048, found.HashByteCount);
            Assert.Equal("http://127.0.0.1/logo.png", found.OriginalLocation.Path);
            Assert.Same(found, read.FindByNameAndRelativeDir("logo.png", "img"));
            Assert.Same(found, read.FindByNameAndRelativeDir("logo.png", ""));
            Assert.Null(read.FindByNameAndRelativeDir("logo.png", "other"));
            Assert.Equal("menu.xml", read.FindByNameAndRelativeDir("menu.xml", null).Path);
            Assert.Null(read.FindByHashValueAndPath("ABCDEF01", "menu.xml"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Validator_DropsContentOfAnUnknownType_AndKeepsTheRest(bool fromStream)
        {
            var data = MakeDeployment(out _, out var welcome);
            var xml = new XmlSerializer<DeploymentData>().ToString(data);
            // Plant a content type this version does not know, as a newer manager would write it.
            var menuType = new Regex("type=\"TextContent\"(?=(?:(?!</Content>).)*?<Name>Menu</Name>)", RegexOptions.Singleline);
            var planted = menuType.Replace(xml, "type=\"HologramContent\"", 1);
            Assert.NotEqual(xml, planted);
            Assert.ThrowsAny<InvalidOperationException>(() => new XmlSerializer<DeploymentData>().FromString(planted));

            var repaired = fromStream
                ? DeploymentValidator.ValidateDeploymentFromStream<DeploymentData>(new MemoryStream(System.Text.Encoding.Unicode.GetPreamble().Concat(System.Text.Encoding.Unicode.GetBytes(planted)).ToArray()))
                : DeploymentValidator.ValidateDeploymentFromString<DeploymentData>(planted);

            var kept = Assert.Single(repaired.AvailableContent);
            Assert.Equal(welcome.UniqueId, kept.UniqueId);
            Assert.Equal("Acme", repaired.Company.Name);
        }
    }

    public class PermissionsTests
    {
        [Theory]
        [InlineData("alice", true)]   // a member of the group the location allows
        [InlineData("bob", false)]    // in no group: the company's Deny applies
        [InlineData("carol", false)]  // a member, but denied by name: the user's own entry wins
        public void CreatingAPlayer_FollowsTheNearestAccessControlList(string who, bool allowed)
        {
            var data = new DeploymentData { Company = new Company { Name = "Acme" } };
            var lobby = new Location { Name = "Lobby" };
            data.Company.AddChildLevel(lobby, 0);
            var alice = new User { Name = "alice" };
            var bob = new User { Name = "bob" };
            var carol = new User { Name = "carol" };
            var editors = new Group { Name = "Editors" };
            editors.AddUser(alice);
            editors.AddUser(carol);
            foreach (var user in new[] { alice, bob, carol }) { data.AddUser(user); }
            data.AddGroup(editors);

            var companyAcl = new AccessControlList(data.Company) { SerializableEntries = new[] {
                new AccessControlEntry(bob, Operation.LevelCreatePlayer, OperationAccess.Deny) } };
            var lobbyAcl = new AccessControlList(lobby) { SerializableEntries = new[] {
                new AccessControlEntry(carol, Operation.LevelCreatePlayer, OperationAccess.Deny),
                new AccessControlEntry(editors, Operation.LevelCreatePlayer, OperationAccess.Allow) } };
            data.SerializableAccessControlLists = new[] { companyAcl, lobbyAcl };

            var subject = new[] { alice, bob, carol }.Single(u => u.Name == who);
            data.User = subject;

            Assert.False(data.IsAdministrator);
            Assert.Equal(allowed, PermissionsManager.CanCreatePlayer(subject, lobby, data));
        }

        [Fact]
        public void Administrator_IsNeverRefused()
        {
            var data = new DeploymentData { Company = new Company { Name = "Acme" } };
            var lobby = new Location { Name = "Lobby" };
            data.Company.AddChildLevel(lobby, 0);
            var admin = new User { Name = "root", IsAdministrator = true };
            data.AddUser(admin);
            data.SerializableAccessControlLists = new[] { new AccessControlList(lobby) { SerializableEntries = new[] {
                new AccessControlEntry(admin, Operation.LevelCreatePlayer, OperationAccess.Deny) } } };
            data.User = admin;

            Assert.True(PermissionsManager.CanCreatePlayer(admin, lobby, data));
        }

        [Fact]
        public void AnyOneWorkflow_IsApprovedOnlyByAListedApprover()
        {
            var approver = new User { Name = "alice" };
            var outsider = new User { Name = "bob" };
            var workflow = new Workflow(new WorkflowConfiguration
            {
                ApprovalType = WorkflowApprovalType.Any,
                WorkflowApprovers = new[] { new WorkflowUser { UniqueId = approver.UniqueId } },
            });
            workflow.RequestApproval(outsider, "please");

            Assert.False(workflow.Approve(outsider, "ok"));
            Assert.True(workflow.IsApprovalRequested);
            Assert.True(workflow.Approve(approver, "ok"));
            Assert.False(workflow.IsApprovalRequested);
        }
    }

    public class JsonTests
    {
        [Fact]
        public void ContentLocation_RoundTripsThroughTheJsonModel()
        {
            var url = new DynamicUrl("http://127.0.0.1/feed.xml")
            {
                DeploymentBehavior = DeploymentBehavior.DownloadSource,
                CacheData = false,
            };
            url.Query["city"] = new DynamicUrlLiteral("Paris");
            url.Headers["Accept"] = "text/xml";

            var json = System.Text.Json.JsonSerializer.Serialize(new DynamicLocationModel(url), JsonUtil.SerializerOptions);
            Assert.True(JsonSerializer.TryParseJsonString(json, out DynamicUrl read));

            Assert.Equal("http://127.0.0.1/feed.xml", read.Path);
            Assert.Equal("Paris", read.Query["city"].Value());
            Assert.Equal("text/xml", read.Headers["Accept"]);
            Assert.Equal(DeploymentBehavior.DownloadSource, read.DeploymentBehavior);
            Assert.False(read.CacheData);
        }

        [Theory]
        [InlineData("")]
        [InlineData("not json")]
        [InlineData("null")]
        public void UnreadableLocation_IsRefused(string json)
        {
            Assert.False(JsonSerializer.TryParseJsonString(json, out DynamicUrl read));
            Assert.Null(read);
        }

        [Fact]
        public void TextFormatLeading_SurvivesThePropertyString()
        {
            var format = new TextFormat { FamilyName = "Arial", SizeInPoints = 36, HasLeading = true, Leading = 1.5 };

            Assert.True(JsonSerializer.TryParseJsonString(format.ToPropertyString(), out TextFormat read));

            Assert.True(read.HasLeading);
            Assert.Equal(1.5, read.Leading);
        }
    }

    public class HtmlStripperTests
    {
        [Fact]
        public void FeedDescription_KeepsXhtmlBreaksAndEmojiEntities()
        {
            // The default stripper, as the RSS parser uses it; "&#55357;&#56832;" is an emoji
            // written as two surrogate entities.
            var text = new HtmlStripper().Process("Line one<br />Line two &#55357;&#56832;");

            Assert.Equal("Line one\rLine two \uD83D\uDE00", text);
        }

        [Fact]
        public void RemoveScripts_KeepsTheTextBetweenTwoScripts()
        {
            var stripper = new HtmlStripper { RemoveScripts = true };

            var text = stripper.Process("<script>var a;</script>Welcome<script>var b;</script>");

            Assert.Equal("Welcome", text);
        }
    }

    public class BidiMapTests
    {
        [Fact]
        public void RepointingAKey_KeepsBothDirectionsInStep()
        {
            var map = new BidiMap<string, int> { { "a", 1 }, { "b", 2 } };

            map["a"] = 3;
            map["b"] = 3;

            Assert.Equal(3, map["b"]);
            Assert.False(map.ContainsKey("a"));
            Assert.False(map.TryGetKey(1, out _));
            Assert.True(map.TryGetKey(3, out var key));
            Assert.Equal("b", key);
            Assert.False(map.Remove("a"));
        }
    }

    public class ChannelTests
    {
        [Fact]
        public void AppConfigurationTakenFromAnotherChannel_IsStoredForThisChannel()
        {
            var scheduledAppId = Guid.NewGuid();
            var lobby = new Channel { Name = "Lobby" };
            var bar = new Channel { Name = "Bar" };
            lobby.SetScheduledAppConfiguration(scheduledAppId, new Apps.ChannelSignAppConfiguration { Name = "Clock" });
            var barConfig = new Apps.ChannelSignAppConfiguration { Name = "Clock (Bar)" };
            bar.SetScheduledAppConfiguration(scheduledAppId, barConfig);

            lobby.SetScheduledAppConfiguration(scheduledAppId, barConfig);

            var stored = lobby.ScheduledAppConfigurations[scheduledAppId];
            Assert.Equal("Clock (Bar)", stored.Name);
            Assert.Equal(lobby.UniqueId, stored.ChannelId);
            Assert.Equal(bar.UniqueId, barConfig.ChannelId);
        }
    }

    public class ScheduleTests
    {
        [Fact]
        public void EndDateRange_EndsTheRecurrence_AndKeepsTheEndDayUpToItsEndTime()
        {
            var monthly = new Recurrence
            {
                Pattern = new MonthlyRecurrencePattern { SpecificDay = 15 },
                Range = new EndDateRange { StartDate = new DateTime(2024, 1, 1), EndDate = new DateTime(2024, 3, 1) },
            };
            var daily = new Recurrence
            {
                Range = new EndDateRange { StartDate = new DateTime(2024, 3, 1), EndDate = new DateTime(2024, 3, 15), EndTime = TimeSpan.FromHours(12) },
            };
            daily.SetStartTimeAndDuration(TimeSpan.FromHours(9), TimeSpan.FromHours(8));

            Assert.False(monthly.OccursOn(new DateTime(2024, 5, 15, 12, 0, 0)));
            Assert.True(daily.OccursOn(new DateTime(2024, 3, 15, 10, 0, 0)));
        }

        [Fact]
        public void HourlyWrappingInterval_AtItsStart_RunsTheWholeWindow()
        {
            var interval = new ScheduledInterval { IsHourly = true, Start = TimeSpan.FromMinutes(50), End = TimeSpan.FromMinutes(10) };

            Assert.Equal(TimeSpan.FromMinutes(20), interval.ComputeDuration(new TimeSpan(14, 50, 0)));
        }
    }

    public class MonitorVideoInputTests
    {
        [Fact]
        public void FifthHdmiInput_IsNamedAndFoundByItsName()
        {
            Assert.Equal("HDMI5", MonitorVideoInputInfo.NameFromInput(MonitorVideoInput.HDMI05));
            Assert.Equal(MonitorVideoInput.HDMI05, MonitorVideoInputInfo.InputFromValueOrName("hdmi5"));
        }
    }

    public class WorkingDataSetTests
    {
        [Fact]
        public void ContentDeletedAndAddedAgain_KeepsItsStoredRowVersions()
        {
            var data = new WorkingDataSet();
            var clock = new ClockContent { Name = "Clock" };
            clock.IsNew = false;
            clock.RowVersion = 3;
            clock.Layout.RowVersion = 7;
            data.AddItemToRepository(clock);
            Assert.True(data.DeleteItem(clock));

            Assert.True(data.AddContent(new ClockContent { Name = "Clock", UniqueId = clock.UniqueId }));

            var revived = (ClockContent)data.FindContent(clock.UniqueId);
            Assert.False(revived.IsNew);
            Assert.Equal(3, revived.RowVersion);
            Assert.Equal(7, revived.Layout.RowVersion);
        }
    }

    public class AddressTests
    {
        [Fact]
        public void SftpUrl_GivesItsHostAndPath()
        {
            Assert.True(SftpConnectionProperties.TryParse("sftp://files.example.com/incoming/new%20menus", out var props));

            Assert.Equal(Protocol.Sftp, props.Protocol);
            Assert.Equal("files.example.com", props.Hostname);
            Assert.Equal("/incoming/new menus", props.Path);
            Assert.Equal(22, props.Port);
        }

        [Fact]
        public void QueryWithARepeatedName_KeepsTheLastValue()
        {
            var query = QueryContainer.FromString("?floor=1&zone=A&floor=2");

            Assert.Equal("2", query.Pairs["floor"]);
            Assert.Equal("A", query.Pairs["zone"]);
        }
    }
}
