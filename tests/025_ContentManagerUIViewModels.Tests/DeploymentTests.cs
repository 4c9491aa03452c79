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

public class DeploymentTests
{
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

    [Fact]
    public void Deploy_ToAShareFolder_IsFoundThereByThePlayer()
    {
        using var store = new SignageStore((player, folder) => SignageStore.ToServer(player, SignageStore.Share(folder)));

        var (problems, completed) = Deploy(store);

        Assert.Empty(problems);
        Assert.Equal(new[] { "Player1 " }, completed);
        AssertPlayerFindsTheDeployment(Path.Combine(store.Folder, "share"));
    }

    [Fact]
    public void Deploy_ToAnFtpServer_IsFoundThereByThePlayer()
    {
        using var server = new TestFtpServer();
        using var store = new SignageStore((player, folder) => SignageStore.ToServer(player, new SftpConnectionProperties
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
        using var store = new SignageStore((player, folder) => SignageStore.ToServer(player, SignageStore.Share(folder)), withVideoFile: false);

        var (problems, completed) = Deploy(store);

        Assert.Equal(typeof(ZalvaTro.Deploy.DeploymentProblems.DeploymentProblemSourceNotFoundRemoteDeployment), Assert.Single(problems));
        Assert.Empty(completed);
        Assert.False(Directory.Exists(Path.Combine(store.Folder, "share", "deployment")));
    }

    [Fact]
    public void CanDeploy_OnlyAChannelWithSomethingScheduled()
    {
        using var store = new SignageStore((player, folder) => SignageStore.ToServer(player, SignageStore.Share(folder)));
        var empty = new Machine { Name = "Player2", Parent = store.Player.Parent };

        Assert.True(DeploymentDataBuilder.CanDeploy(store.Player, true));
        Assert.False(DeploymentDataBuilder.CanDeploy(empty, true));
    }

    [Fact]
    public void PreviewOfTheChannel_PlaysItsTwoContents()
    {
        using var store = new SignageStore((player, folder) => SignageStore.ToServer(player, SignageStore.Share(folder)));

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
