using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Services;
using Moq;
using Xunit;
using ZalvaTro.Deploy;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Deployment;

namespace ZalvaTro.Deploy.Tests
{
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
        public TempFolder() { Directory.CreateDirectory(Path); }
        public void Dispose() { try { Directory.Delete(Path, true); } catch (IOException) { } }
    }

    /// <summary>Hands out the file-share layer for LAN connections, as the manager's layer factory does.</summary>
    sealed class LanLayerFactory : ILayerFactory
    {
        public ZALVATRO.UtilWebApiClient.IHttpClientFactory ClientFactory => null;
        public ILayer LayerForConnectionProperties(SftpConnectionProperties p) => p.Protocol == Protocol.Lan ? new LanLayer(p.Path) : null;
        public TimeSpan Timeout { get; set; }
        public bool DestroySocketsOnTimeout { get; set; }
        public TimeSpan PreferredChunkTransferDuration { get; set; }
        public int InitialChunkSize { get; set; }
        public int ChunkSizeSampleInterval { get; set; }
    }

    public class DeployTests
    {
        /// <summary>A company holding one player with a custom folder; each path is a data file the player uses.</summary>
        static DeploymentData MakeDeployment(string playerFolder, params string[] resourcePaths)
        {
            var data = new DeploymentData { Company = new Company { Name = "Acme" } };
            var player = new Machine { Name = "Player1", DeploymentType = MachineDeploymentType.Custom, CustomDeploymentPath = playerFolder };
            player.Resources = resourcePaths.Select(p => new ResourceDataSource { Name = System.IO.Path.GetFileName(p), DynamicUrl = new DynamicUrl(p) { DeploymentBehavior = DeploymentBehavior.Download } }).ToList();
            data.Company.AddPlayer(player);
            return data;
        }

        static IDownloadService Service(ILayerFactory layers)
        {
            var context = new Mock<IDownloadContext>();
            context.Setup(c => c.LayerFactory).Returns(layers ?? Mock.Of<ILayerFactory>());
            return Mock.Of<IDownloadService>(s => s.DownloadContext == context.Object);
        }

        [Fact]
        public void Check_FindsTheMissingFileAndQueuesACopyOfThePresentOne()
        {
            using var temp = new TempFolder();
            var present = System.IO.Path.Combine(temp.Path, "logo.png");
            File.WriteAllText(present, "png");
            var missing = System.IO.Path.Combine(temp.Path, "gone.png");
            var data = MakeDeployment(System.IO.Path.Combine(temp.Path, "player"), present, missing);
            using var container = new DeploymentContainer(new[] { data }, null, Service(null), null, DeploymentMode.Default, null);
            var factory = container.Factories[data];
            var context = new PlayerContext((Channel)data.FindMachine(), data, null, null);

            var problems = factory.Check(context, data.Company, container);

            var problem = Assert.IsType<DeploymentProblemSourceNotFound>(Assert.Single(problems));
            Assert.Equal(10, problem.Severity);
            var copy = Assert.IsType<DeploymentResolutionCopySource>(Assert.Single(factory.QueuedResolutions));
            Assert.Equal(present, copy.SourceInfo.FullName);
        }

        [Theory]
        [InlineData(DeploymentBehavior.DeployThenUse, true)]
        [InlineData(DeploymentBehavior.UseOnly, false)]
        public void Check_AFileThePlayerUsesIsChecked_AUrlItUsesIsLeftAsItIs(DeploymentBehavior behavior, bool isFile)
        {
            using var temp = new TempFolder();
            var path = isFile ? System.IO.Path.Combine(temp.Path, "gone.png") : "http://127.0.0.1:9/gone.png";
            var data = MakeDeployment(System.IO.Path.Combine(temp.Path, "player"), path);
            var url = data.FindMachine().Resources.Single().DynamicUrl;
            url.DeploymentBehavior = behavior;
            using var container = new DeploymentContainer(new[] { data }, null, Service(null), null, DeploymentMode.Default, null);

            var problems = container.Factories[data].Check(new PlayerContext((Channel)data.FindMachine(), data, null, null), data.Company, container);

            if (isFile)
                Assert.IsType<DeploymentProblemSourceNotFound>(Assert.Single(problems));
            else
                Assert.Empty(problems);
            Assert.Equal(path, url.Path);
        }

        [Fact]
        public void Publish_ToThePlayersFolder_IsReadBackAsThePlayerReadsIt()
        {
            using var temp = new TempFolder();
            var media = System.IO.Path.Combine(temp.Path, "menu.csv");
            File.WriteAllText(media, "soup;3");
            var playerFolder = System.IO.Path.Combine(temp.Path, "player");
            var data = MakeDeployment(playerFolder, media);
            // The manager makes the player's folders before it deploys to a folder.
            IO.EnsureDirectoryExists(Deployment.NewDeploymentContentPath(data.FindMachine()));
            var helper = new Mock<IDataLookupHelper>();
            using var container = new DeploymentContainer(new[] { data }, null, Service(null), null, DeploymentMode.Default, null);
            // The machine check connects to the player's folder through mpr.dll, which only Windows has;
            // the finder is the one an export uses, which skips that check.
            var finder = new ProblemFinder(helper.Object, container, true);
            var options = new DeploymentOptions { InterruptionBehavior = DeploymentData.RestartBehavior.WhenTemplateEnds };
            using var publisher = new PushDeploymentPublisher(helper.Object, IntPtr.Zero, false, container, options, finder, null, null);
            var done = new ManualResetEventSlim();
            var events = new List<string>();
            publisher.Completed += (s, e) => done.Set();
            publisher.Error += (s, e) => { lock (events) events.Add("error " + e.Message); done.Set(); };
            publisher.DeploymentComplete += (s, e) => { lock (events) events.Add("complete " + e.Machine.Name + " " + e.Error?.Message); };

            publisher.DeployToLocalMachines(new[] { data }, new Dictionary<Guid, DeploymentProblem>());

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // The metadata publisher's BackgroundWorker reports each machine and its end through the synchronization
            // context: the dialog's UI thread keeps them in order, a test thread has none, so the machine's own report
            // may come after Completed or not at all: what counts here is that no error came and the files are there.
            lock (events) Assert.DoesNotContain(events, e => e.StartsWith("error"));
            var newDeployment = System.IO.Path.Combine(playerFolder, "NewDeployment");
            Assert.Equal("soup;3", File.ReadAllText(System.IO.Path.Combine(newDeployment, "Content", "menu.csv")));
            var read = new XmlSerializer<DeploymentData>().FromFile(System.IO.Path.Combine(newDeployment, "NewDeployment.xml"));
            read.UpdateReferences();
            var player = read.FindMachine();
            Assert.Equal("Player1", player.Name);
            Assert.Equal("menu.csv", Assert.Single(player.Resources).DynamicUrl.Path);
            Assert.Equal(DeploymentData.RestartBehavior.WhenTemplateEnds, read.InterruptionBehavior);
        }

        [Fact]
        public void Publish_ToAShareFolder_IsReadBackAsThePlayerReadsIt()
        {
            using var temp = new TempFolder();
            var share = System.IO.Path.Combine(temp.Path, "share");
            Directory.CreateDirectory(share);
            var media = System.IO.Path.Combine(temp.Path, "menu.csv");
            File.WriteAllText(media, "soup;3");
            var data = ServerDeployment(temp.Path, new SftpConnectionProperties { Protocol = Protocol.Lan, Path = share }, media);
            var (problems, completed) = PublishToServer(data, new LanLayerFactory());

            Assert.Empty(problems);
            Assert.Equal(new[] { "Player1 " }, completed);
            SftpDeploymentData read;
            using (var stream = File.OpenRead(System.IO.Path.Combine(share, "deployment", "Deploymentlobby1.xml")))
                read = DeploymentValidator.ValidateDeploymentFromStream<SftpDeploymentData>(stream);
            Assert.Equal("Player1", read.Deployment.FindMachine().Name);
            var entry = Assert.Single(read.ContentManifest.Entries);
            Assert.Equal(media, entry.OriginalLocation.Path);
            Assert.Equal("soup;3", File.ReadAllText(System.IO.Path.Combine(share, "content", entry.HashValue)));
        }

        [Fact]
        public void Publish_OneFileToTwoShareFolders_ListsItInBothManifests()
        {
            using var temp = new TempFolder();
            var media = System.IO.Path.Combine(temp.Path, "menu.csv");
            File.WriteAllText(media, "soup;3");
            var shares = new[] { "share1", "share2" }.Select(n => Directory.CreateDirectory(System.IO.Path.Combine(temp.Path, n)).FullName).ToArray();
            var first = ServerDeployment(temp.Path, new SftpConnectionProperties { Protocol = Protocol.Lan, Path = shares[0] }, media);
            var second = ServerDeployment(temp.Path, new SftpConnectionProperties { Protocol = Protocol.Lan, Path = shares[1] }, media);
            second.FindMachine().DeploymentId = "lobby2";

            var (problems, completed) = PublishToServer(first, new LanLayerFactory(), second);

            Assert.Empty(problems);
            Assert.Equal(2, completed.Count);
            foreach (var (share, id) in new[] { (shares[0], "lobby1"), (shares[1], "lobby2") })
            {
                using var stream = File.OpenRead(System.IO.Path.Combine(share, "deployment", "Deployment" + id + ".xml"));
                var entry = Assert.Single(DeploymentValidator.ValidateDeploymentFromStream<SftpDeploymentData>(stream).ContentManifest.Entries);
                Assert.Equal("soup;3", File.ReadAllText(System.IO.Path.Combine(share, "content", entry.HashValue)));
            }
        }

        [Theory]
        [InlineData(null, typeof(DeploymentProblemInvalidRemoteConnection))]
        [InlineData(Protocol.Sftp, typeof(DeploymentProblemSftpNotSupported))]
        public void Publish_ToAServerItCannotReach_IsAFatalProblem(Protocol? protocol, Type expected)
        {
            using var temp = new TempFolder();
            var props = protocol == null ? null : new SftpConnectionProperties { Protocol = protocol.Value, Hostname = "127.0.0.1", Username = "u", Path = "/" };
            var data = ServerDeployment(temp.Path, props);
            var (problems, completed) = PublishToServer(data, new LanLayerFactory());

            Assert.Equal(expected, Assert.Single(problems));
            Assert.Empty(completed);
        }

        [Fact]
        public void PublishWebSign_StoresTheSignAsTheWebPlayerReadsIt()
        {
            using var temp = new TempFolder();
            var data = MakeDeployment(System.IO.Path.Combine(temp.Path, "player"));
            var machine = data.FindMachine();
            var helper = new Mock<IDataProviderHelper>();
            helper.Setup(h => h.IsAdministrator).Returns(true);
            string stored = null;
            helper.Setup(h => h.SetPublishedSign(machine, It.IsAny<string>(), It.IsAny<StorageVersionInfo>())).Callback<Channel, string, StorageVersionInfo>((c, xml, v) => stored = xml);
            var publisher = new WebSignPublisher(helper.Object, new DeploymentOptions(), null);
            var completed = new List<DeploymentCompleteEventArgs>();
            publisher.DeploymentComplete += (s, e) => completed.Add(e);

            publisher.Publish(new[] { data });

            Assert.True(Assert.Single(completed).IsWebSign);
            Assert.Equal(machine.UniqueId, new XmlSerializer<DeploymentData>().FromString(stored).FindMachine().UniqueId);
        }

        [Theory]
        [InlineData("same", true)]
        [InlineData("other", false)]
        public void Container_DropsASecondPlayerWithTheSameFolder(string secondFolder, bool dropped)
        {
            var first = MakeDeployment("same");
            var second = MakeDeployment(secondFolder);
            first.FindMachine().ComputerName = second.FindMachine().ComputerName = "KIOSK";

            using var container = new DeploymentContainer(new[] { first, second }, null, Service(null), null, DeploymentMode.Default, null);

            Assert.Equal(dropped ? 1 : 2, container.DeploymentDataList.Count);
        }

        [Fact]
        public void Export_WithoutAnExportFile_IsRefusedBeforeAnythingIsWritten()
        {
            var machine = new Machine { Name = "Player1", CustomDeploymentPath = System.IO.Path.GetTempPath() };
            var exporter = new DeploymentExporter(machine, new DeploymentOptions(), DeploymentMode.Export);

            Assert.Throws<InvalidOperationException>(() => exporter.Start());
        }

        static DeploymentData CloudDeployment(string deploymentId)
        {
            var data = MakeDeployment("cloud");
            data.FindMachine().DeploymentType = MachineDeploymentType.Cloud;
            data.FindMachine().DeploymentId = deploymentId;
            return data;
        }

        static CloudDeploymentPublisher CloudPublisher(List<string> uploaded)
        {
            var client = new Mock<IDeploymentClient>();
            client.Setup(c => c.UploadDeployment(It.IsAny<UploadDeploymentRequest>(), It.IsAny<string>(), It.IsAny<CancellationToken>()))
                .Callback<UploadDeploymentRequest, string, CancellationToken>((r, u, t) => { lock (uploaded) uploaded.Add(r.DeploymentName); })
                .Returns(Task.CompletedTask);
            return new CloudDeploymentPublisher(Mock.Of<IDataLookupHelper>(h => h.IsAdministrator), new DeploymentOptions(), null, client.Object);
        }

        [Fact]
        public void CloudDeploy_ADeclinedRunThenACancelledOne_ReportsOnlyTheNewPlayerAsNotDeployed()
        {
            var uploaded = new List<string>();
            var publisher = CloudPublisher(uploaded);
            var done = new ManualResetEventSlim();
            var completed = new List<DeploymentCompleteEventArgs>();
            publisher.Completed += (s, e) => done.Set();
            publisher.DeploymentComplete += (s, e) => { lock (completed) completed.Add(e); };
            Dictionary<Guid, DeploymentProblem> Problem(DeploymentData d) => new Dictionary<Guid, DeploymentProblem> { [d.FindMachine().UniqueId] = new DeploymentProblemMissingWebPlayerUrl(d) };
            var declined = CloudDeployment("lobby1");
            var cancelled = CloudDeployment("lobby2");

            publisher.Deploy(new[] { declined }, Problem(declined));
            publisher.Deploy(new[] { cancelled }, Problem(cancelled));
            publisher.Cancel();
            publisher.ContinueDeploy();

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(uploaded);
            var report = Assert.Single(completed);
            Assert.Equal(cancelled.FindMachine(), report.Machine);
            Assert.NotNull(report.Error);
        }

        [Fact]
        public void CloudDeploy_EndsEvenWhenAPlayerListenerThrows()
        {
            var uploaded = new List<string>();
            var publisher = CloudPublisher(uploaded);
            var done = new ManualResetEventSlim();
            publisher.Completed += (s, e) => done.Set();
            publisher.DeploymentComplete += (s, e) => throw new InvalidOperationException("listener");

            publisher.Deploy(new[] { CloudDeployment("lobby1") }, new Dictionary<Guid, DeploymentProblem>());

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(new[] { "lobby1" }, uploaded);
        }

        static DeploymentData ServerDeployment(string folder, SftpConnectionProperties connection, params string[] resourcePaths)
        {
            var data = MakeDeployment(System.IO.Path.Combine(folder, "player"), resourcePaths);
            var machine = data.FindMachine();
            machine.DeploymentType = MachineDeploymentType.Sftp;
            machine.DeploymentId = "lobby1";
            machine.SftpConnectionProperties = connection;
            return data;
        }

        /// <summary>Runs the server route to its end; returns the problems reported and the players completed.</summary>
        static (List<Type> problems, List<string> completed) PublishToServer(DeploymentData data, ILayerFactory layers, params DeploymentData[] more)
        {
            var all = new[] { data }.Concat(more).ToArray();
            var helper = new Mock<IDataLookupHelper>();
            helper.Setup(h => h.IsAdministrator).Returns(true);
            foreach (var machine in all.Select(d => d.FindMachine()))
                helper.Setup(h => h.FindMachine(machine.UniqueId)).Returns(machine);
            using var container = new DeploymentContainer(all, null, Service(layers), null, DeploymentMode.Default, null);
            using var publisher = new ServerDeploymentPublisher(helper.Object, container, new DeploymentOptions());
            var done = new ManualResetEventSlim();
            var problems = new List<Type>();
            var completed = new List<string>();
            publisher.Completed += (s, e) => done.Set();
            publisher.ProblemsFound += (s, e) =>
            {
                problems.AddRange(e.DeploymentProblems.Select(p => p.ProblemType));
                if (e.FatalError) done.Set();
            };
            publisher.DeploymentComplete += (s, e) => { lock (completed) completed.Add(e.Machine.Name + " " + e.Error?.Message); };

            publisher.DeployToRemoteMachines(all, new Dictionary<Guid, DeploymentProblem>());

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "The publisher neither completed nor reported a fatal problem.");
            return (problems, completed);
        }
    }
}
