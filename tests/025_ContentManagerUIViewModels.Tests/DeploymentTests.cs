using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Preview;
using Xunit;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Layers;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.ViewModels.Tests;

/// <summary>
/// A repository on the XML folder back end holding a company with a player in the lobby, whose
/// playlist schedules a template showing two library contents (an image and a video).
/// </summary>
public sealed class SignageStore : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
    public DataProvider Provider { get; }
    public Machine Player { get; }

    public SignageStore(Action<Machine, string> deployTo, bool withVideoFile = true, string? contentBaseUrl = null)
    {
        var store = Path.Combine(Folder, "store");
        Directory.CreateDirectory(store);
        File.WriteAllText(Path.Combine(Folder, "logo.png"), "png bytes");
        if (withVideoFile)
            File.WriteAllText(Path.Combine(Folder, "clip.mp4"), "mp4 bytes");

        var ci = new ConnectionInfo(store);
        new ContentManager.Services.DataAccess.XmlDataAccess().CreateRepository(ci);
        var admin = new User { Name = "admin", IsAdministrator = true };
        using (var dp = new DataProvider(ci, null, null))
        {
            dp.Open(admin, ci, null);
            dp.Company.Name = "Acme";
            var lobby = new Location { Name = "Lobby", Parent = dp.Company };
            dp.AddLevel(lobby);
            // The contents are these files, or the same names on a web server.
            DynamicUrl At(string name) => new DynamicUrl(contentBaseUrl == null ? Path.Combine(Folder, name) : contentBaseUrl + name);
            var logo = dp.AddContent(new ImageContent { Name = "logo", DynamicUrl = At("logo.png") });
            var clip = dp.AddContent(new VideoContent { Name = "clip", DynamicUrl = At("clip.mp4") });
            var template = new FormatTemplate { Name = "Full screen", Size = new Size(1920, 1080) };
            var region = new FormatTemplateRegion { Name = "Main", Size = template.Size };
            template.AddRegion(region);
            template.SequenceRegionId = region.UniqueId;
            dp.AddTemplate(template);

            var player = new Machine { Name = "Player1", Parent = lobby };
            deployTo(player, Folder);
            var scheduledTemplate = new ScheduledFormatTemplate { Content = template };
            scheduledTemplate.AddRecurrence(Recurrence.CreatePlayAlways());
            var scheduledRegion = (ScheduledFormatTemplateRegion)scheduledTemplate.ScheduledContents.Single();
            foreach (var content in new[] { logo, clip })
            {
                var scheduled = new ScheduledContent { Content = content };
                scheduled.AddRecurrence(Recurrence.CreatePlayAlways());
                scheduledRegion.AddContent(scheduled);
            }
            player.Playlist.AddScheduledTemplate(scheduledTemplate);
            dp.AddLevel(player);
            Assert.Equal(Result.Succeeded, dp.Save());
        }

        // The authoring program opens the saved store as it does on start.
        Provider = new DataProvider(ci, null, null);
        Provider.Open(admin, ci, null);
        Player = Provider.Company.Locations.Single().Machines.Single();
    }

    public void Dispose()
    {
        Provider.Dispose();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

public class DeploymentTests
{
    static DeploymentTests()
    {
        // As the authoring program's main form registers it: the real layers behind the download service.
        Signage.Settings.RegisterDownloadService(10, Path.Combine(Path.GetTempPath(), "deploy-cache"),
            new ContentManager.Util.DefaultFilePermissionsHandler(), new LayerFactory(), null, null);
    }

    /// <summary>
    /// Runs a deployment of the player through DeploymentPublisher, made as DeploymentDialogViewModel makes
    /// it; returns the problems reported and the players completed.
    /// </summary>
    static (List<Type> problems, List<string> completed) Deploy(SignageStore store, DeploymentOptions? options = null)
    {
        options ??= new DeploymentOptions();
        using var publisher = new DeploymentPublisher(store.Provider, "lobby1", store.Player, Signage.Settings.DownloadService, options,
            null, new[] { store.Player.DeploymentType }, DeploymentMode.Default)
        {
            Builder = new DeploymentDataBuilder(store.Provider),
            ContentChecker = new UnsupportedContentChecker()
        };
        var done = new ManualResetEventSlim();
        var problems = new List<Type>();
        var completed = new List<string>();
        publisher.Completed += (s, e) => done.Set();
        publisher.Error += (s, e) => { completed.Add("error " + e.Message); done.Set(); };
        publisher.ProblemsFound += (s, e) =>
        {
            problems.AddRange(e.DeploymentProblems.Select(p => p.ProblemType));
            if (e.FatalError || e.UserInterventionRequired) done.Set();
        };
        publisher.DeploymentComplete += (s, e) => completed.Add(e.Machine.Name + " " + e.Error?.Message);

        publisher.Deploy();

        Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "The deployment neither completed nor reported a problem.");
        return (problems, completed);
    }

    /// <summary>Reads the deployment as the player reads it from its server folder: the player and the two contents.</summary>
    static void AssertPlayerFindsTheDeployment(string serverFolder)
    {
        SftpDeploymentData read;
        using (var stream = File.OpenRead(Path.Combine(serverFolder, "deployment", "Deploymentlobby1.xml")))
            read = DeploymentValidator.ValidateDeploymentFromStream<SftpDeploymentData>(stream);
        Assert.Equal("Player1", read.Deployment.FindMachine().Name);
        Assert.Equal(new[] { "clip", "logo" }, read.Deployment.AvailableContent.Select(c => c.Name).OrderBy(n => n));
        var files = read.ContentManifest.Entries.ToDictionary(e => Path.GetFileName(e.OriginalLocation.Path), e => File.ReadAllText(Path.Combine(serverFolder, "content", e.HashValue)));
        Assert.Equal("png bytes", files["logo.png"]);
        Assert.Equal("mp4 bytes", files["clip.mp4"]);
    }

    /// <summary>Points the player at a deployment server (a share folder or an FTP server).</summary>
    static void ToServer(Machine player, SftpConnectionProperties server)
    {
        player.DeploymentType = MachineDeploymentType.Sftp;
        player.DeploymentId = "lobby1";
        player.SftpConnectionProperties = server;
    }

    static SftpConnectionProperties Share(string folder) =>
        new SftpConnectionProperties { Protocol = Protocol.Lan, Path = Directory.CreateDirectory(Path.Combine(folder, "share")).FullName };

    [Fact]
    public void Deploy_ToAShareFolder_IsFoundThereByThePlayer()
    {
        using var store = new SignageStore((player, folder) => ToServer(player, Share(folder)));

        var (problems, completed) = Deploy(store);

        Assert.Empty(problems);
        Assert.Equal(new[] { "Player1 " }, completed);
        AssertPlayerFindsTheDeployment(Path.Combine(store.Folder, "share"));
    }

    [Fact]
    public void Deploy_ToAnFtpServer_IsFoundThereByThePlayer()
    {
        using var server = new TestFtpServer();
        using var store = new SignageStore((player, folder) => ToServer(player, new SftpConnectionProperties
        {
            Protocol = Protocol.Ftp, Hostname = "127.0.0.1", Port = server.Port, Username = "tester", Password = "secret"
        }));

        var (problems, completed) = Deploy(store);

        Assert.Empty(problems);
        Assert.Equal(new[] { "Player1 " }, completed);
        AssertPlayerFindsTheDeployment(server.Root);
    }

    sealed class Tokens : ZalvaTro.Base.IAccessTokenContainer
    {
        public string? AccessToken { get; set; }
    }

    [Fact]
    public void Deploy_ToTheCloud_IsFoundThereByThePlayer()
    {
        using var server = new CloudApi.CloudApiServer();
        server.Start();
        var http = new ZALVATRO.UtilWebApiClient.HttpClientFactory();
        ZALVATRO.CloudClient.CloudClientFactory.RegisterHttpClientFactory(http);
        var companyId = Guid.NewGuid();
        const string verifier = "a-pkce-code-verifier-of-enough-length-0123456789";
        string code = server.SignIn(companyId, "author@example.com", "content-manager", "http://127.0.0.1/in", CloudApi.CloudApiServer.CodeChallengeOf(verifier));
        var tokens = new Tokens
        {
            AccessToken = ZALVATRO.CloudClient.CloudClientFactory.CreateAuthenticationClient(server.BaseUrl)
                .GetTokensForAuthCodeAsync(code, "http://127.0.0.1/in", "content-manager", verifier, "openid", CancellationToken.None).Result.AccessToken
        };
        using var store = new SignageStore((player, folder) =>
        {
            player.DeploymentType = MachineDeploymentType.Cloud;
            player.DeploymentId = "lobby1";
        }, contentBaseUrl: server.BaseUrl + "media/");

        var (problems, completed) = Deploy(store, new DeploymentOptions
        {
            ZalvatroCloudBaseUrl = server.BaseUrl, ZalvatroCompanyId = companyId, AccessTokenContainer = tokens
        });

        Assert.Empty(problems);
        Assert.Equal(new[] { "Player1 " }, completed);
        var channelId = server.FindChannel(companyId, "lobby1");
        var xml = new ZALVATRO.CloudClient.Deployment.DeploymentDownloader(server.BaseUrl, http)
            .DownloadPreviewDeploymentAsync(companyId.ToString(), channelId, tokens.AccessToken).Result;
        var read = new ContentManager.Util.XmlSerializer<DeploymentData>().FromString(xml);
        Assert.Equal("Player1", read.FindMachine().Name);
        Assert.Equal(new[] { "clip", "logo" }, read.AvailableContent.Select(c => c.Name).OrderBy(n => n));
    }

    [Fact]
    public void Deploy_WithAMissingContentFile_IsRefusedWithThatProblem()
    {
        using var store = new SignageStore((player, folder) => ToServer(player, Share(folder)), withVideoFile: false);

        var (problems, completed) = Deploy(store);

        Assert.Equal(typeof(ZalvaTro.Deploy.DeploymentProblems.DeploymentProblemSourceNotFoundRemoteDeployment), Assert.Single(problems));
        Assert.Empty(completed);
        Assert.False(Directory.Exists(Path.Combine(store.Folder, "share", "deployment")));
    }

    [Fact]
    public void CanDeploy_OnlyAChannelWithSomethingScheduled()
    {
        using var store = new SignageStore((player, folder) => ToServer(player, Share(folder)));
        var empty = new Machine { Name = "Player2", Parent = store.Player.Parent };

        Assert.True(DeploymentDataBuilder.CanDeploy(store.Player, true));
        Assert.False(DeploymentDataBuilder.CanDeploy(empty, true));
    }

    [Fact]
    public void PreviewOfTheChannel_PlaysItsTwoContents()
    {
        using var store = new SignageStore((player, folder) => ToServer(player, Share(folder)));

        var preview = PreviewUtil.PlaylistAndContextForPreview(store.Player, store.Provider, out var persistentId);

        Assert.Equal(store.Player.UniqueId, persistentId);
        var names = new List<string>();
        preview.PreviewPlaylist.IterateScheduledContent((ScheduledContent sc, out bool keepGoing) =>
        {
            keepGoing = true;
            if (sc.Content is ImageContent || sc.Content is VideoContent) names.Add(sc.Content.Name);
        });
        Assert.Equal(new[] { "logo", "clip" }, names);
        Assert.Equal("Player1", preview.Context.Channel.Name);
    }
}
