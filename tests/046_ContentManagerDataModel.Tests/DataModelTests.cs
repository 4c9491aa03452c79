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
    }
}
