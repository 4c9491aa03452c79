using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using CloudApi;
using ContentManager.DataModel;
using ContentManager.Util;
using Xunit;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Layers;
using ZalvaTro.Download.Markup;
using ZALVATRO.CloudClient;
using ZALVATRO.ContentManagerShared.Audit;
using ZALVATRO.ContentManagerShared.Conditions;
using ZALVATRO.ContentManagerShared.Export;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using ZALVATRO.ContentManagerShared.Upload;
using ZALVATRO.Scripting.Antlr;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.ContentManagerShared.Tests
{
    public class ContentManagerSharedTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ContentManagerSharedTests() { Directory.CreateDirectory(_folder); }

        public void Dispose() { Directory.Delete(_folder, true); }

        private Machine Player(MachineDeploymentType type, string name = "Lobby")
        {
            string path = Path.Combine(_folder, name);
            Directory.CreateDirectory(path);
            return new Machine { Name = name, DeploymentType = type, CustomDeploymentPath = path };
        }

        private static string Utc(DateTime t) => XmlConvert.ToString(t, XmlDateTimeSerializationMode.Utc);

        // ---- conditions

        private static EventListFilterRule Rule(string variable, EventListFilterOperator op) =>
            new EventListFilterRule { MarkupData = new FreeFormMarkupData { Text = ConditionVariablesParser.VariableMarkupText(variable) }, Operator = op };

        [Fact]
        public void Condition_JoinsNegatedRulesWithOr_AndParsesBackToTheSameRules()
        {
            Parsing.RegisterMarkupParserFactory(new MarkupParserFactory(), null);
            var rules = new Dictionary<string, IList<EventListFilterRule>>
            {
                ["floor"] = new List<EventListFilterRule> { Rule("floor", EventListFilterOperator.Equals), Rule("floor", EventListFilterOperator.Equals) },
                ["zone"] = new List<EventListFilterRule> { Rule("zone", EventListFilterOperator.DoesNotMatch), Rule("zone", EventListFilterOperator.DoesNotMatch) },
            };

            var condition = (BinaryOperation)ConditionGenerator.Create(rules, null);
            Assert.Equal(BinaryOperator.And, ((BinaryOperation)condition.Left).Operator);
            Assert.Equal(BinaryOperator.Or, ((BinaryOperation)condition.Right).Operator);

            var parsed = new Dictionary<string, IList<EventListFilterRule>>();
            Assert.True(ConditionVariablesParser.ParseCondition(condition, parsed));
            Assert.Equal(new[] { "floor", "zone" }, parsed.Keys.OrderBy(k => k));
            Assert.Equal(2, parsed["zone"].Count);

            // a negated group, and an OR over two variables, cannot be split into per-variable rules
            condition.Not = true;
            Assert.False(ConditionVariablesParser.ParseCondition(condition, new Dictionary<string, IList<EventListFilterRule>>()));
            var mixed = new BinaryOperation { Operator = BinaryOperator.Or, Left = Rule("floor", EventListFilterOperator.Equals), Right = Rule("zone", EventListFilterOperator.Equals) };
            Assert.False(ConditionVariablesParser.ParseCondition(mixed, new Dictionary<string, IList<EventListFilterRule>>()));
        }

        // ---- player status

        [Theory]
        [InlineData(30, true)]      // reported within three send intervals
        [InlineData(600, false)]    // silent for longer
        public void PlayerStatus_WithoutIsRunning_InfersItFromTheLastReport(int secondsAgo, bool running)
        {
            var status = XElement.Parse($"<PlayerStatus><SendStatusIntervalTicks>{TimeSpan.FromSeconds(60).Ticks}</SendStatusIntervalTicks>" +
                                        $"<WhenReceived>{Utc(DateTime.UtcNow.AddSeconds(-secondsAgo))}</WhenReceived></PlayerStatus>");
            Assert.Equal(running, new PlayerStatusData(status).IsRunning);
        }

        [Fact]
        public void PlayerStatus_ReadsLegacyElementNamesOnlyForVersion46AndEarlier()
        {
            Assert.True(new PlayerStatusData(XElement.Parse("<PlayerStatus><Version>4.6.1</Version><PlayerRunning>true</PlayerRunning></PlayerStatus>")).IsRunning);
            Assert.Null(new PlayerStatusData(XElement.Parse("<PlayerStatus><Version>5.0</Version><PlayerRunning>true</PlayerRunning></PlayerStatus>")).IsRunning);
        }

        [Theory]
        [InlineData(true, 10, true)]      // services got a status lately
        [InlineData(true, 3600, false)]   // it should send but went quiet
        [InlineData(false, 3600, null)]   // not sending status: unknown
        public void PlayerStatus_OnServices_JudgesTheDeviceByWhenItsStatusWasStored(bool wantSendStatus, int secondsAgo, bool? expected)
        {
            var status = XElement.Parse($"<PlayerStatus><UseZalvatroServices>true</UseZalvatroServices><WantSendStatus>{(wantSendStatus ? "true" : "false")}</WantSendStatus>" +
                                        $"<SendStatusIntervalTicks>{TimeSpan.FromSeconds(60).Ticks}</SendStatusIntervalTicks></PlayerStatus>");
            Assert.Equal(expected, new PlayerStatusData(status, null, DateTime.UtcNow.AddSeconds(-secondsAgo)).DeviceStatus);
        }

        [Fact]
        public void PlayerStatus_KeepsAccentedNamesInUnsupportedContent()
        {
            var status = XElement.Parse("<PlayerStatus><UnsupportedContent><SignageStatusUnsupportedContent><ContentType>Vid\u00e9o</ContentType>" +
                                        "</SignageStatusUnsupportedContent></UnsupportedContent></PlayerStatus>");
            Assert.Equal("Vid\u00e9o", new PlayerStatusData(status).UnsupportedContent.Single().ContentType);
        }

        [Fact]
        public void MachineStatus_ScreenshotReadsFromTheStart_AlsoInAClone()
        {
            var data = new MachineStatusData(null) { Screenshot = new MemoryStream(new byte[] { 1, 2, 3 }) };
            var clone = (MachineStatusData)data.Clone();

            foreach (var screenshot in new[] { clone.Screenshot, data.Screenshot })
            {
                var read = new MemoryStream();
                screenshot.CopyTo(read);
                Assert.Equal(new byte[] { 1, 2, 3 }, read.ToArray());
            }
        }

        [Fact]
        public void StatusRetriever_ReadsALocalPlayersProfileAndDeviceFilesFromItsFolder()
        {
            Machine machine = Player(MachineDeploymentType.Custom);
            string profile = Path.Combine(machine.CustomDeploymentPath, "Profiles", "(default)");
            Directory.CreateDirectory(profile);
            File.WriteAllText(Path.Combine(profile, "ProfileStatus.xml"), "<PlayerStatus><HostName>lobby-pc</HostName></PlayerStatus>");
            File.WriteAllText(Path.Combine(machine.CustomDeploymentPath, "DeviceStatus.xml"), "<DeviceStatus><IsDisplayConnected>true</IsDisplayConnected></DeviceStatus>");

            var received = new TaskCompletionSource<MachineStatusData>();
            using (var retriever = new MachineStatusRetriever(null, null))
            {
                retriever.StatusReceived += (s, e) => received.TrySetResult(e.MachineWithStatus);
                retriever.StatusError += (s, e) => received.TrySetException(e.Error);
                retriever.BeginGetMachineStatus(StatusDataItems.Status, new[] { machine });
                Assert.True(received.Task.Wait(TimeSpan.FromSeconds(20)));
            }

            var status = new PlayerStatusData(received.Task.Result);
            Assert.Equal(("lobby-pc", true, "Lobby"), (status.HostName, status.IsDisplayConnected, status.MachineName));
        }

        [Fact]
        public void StatusRetriever_ReportsARemotePlayerWithoutConnectionAsAnError_AndACloudAppAsEmpty()
        {
            var errors = new TaskCompletionSource<Exception>();
            var received = new List<MachineStatusData>();
            using (var retriever = new MachineStatusRetriever(null, null))
            {
                retriever.StatusError += (s, e) => errors.TrySetResult(e.Error);
                retriever.StatusReceived += (s, e) => received.Add(e.MachineWithStatus);
                retriever.BeginGetMachineStatus(StatusDataItems.Status, new[] { Player(MachineDeploymentType.Sftp, "Remote"), Player(MachineDeploymentType.CloudApp, "App") });
                Assert.True(errors.Task.Wait(TimeSpan.FromSeconds(20)));
            }
            Assert.Contains("connection properties are invalid", errors.Task.Result.Message);
            Assert.Null(received.Single().StatusElement);
        }

        private class WaitingRetriever : IStatusDataRetrieverFactory, IStatusDataRetriever
        {
            public readonly ManualResetEventSlim Go = new ManualResetEventSlim();
            public IStatusDataRetriever GetStatusAndScreenshotRetriever(bool isZalvatroServices, MachineDeploymentType deploymentType) => this;
            public IEnumerable<MachineStatusData> FetchStatusData(StatusDataItems items, SftpConnectionProperties connProps, IEnumerable<MachineStatusDataRequest> requests)
            {
                Go.Wait();
                return requests.Select(r => new MachineStatusData(r) { StatusElement = new XElement("PlayerStatus") }).ToList();
            }
        }

        [Fact]
        public void StatusRetriever_ServesAPlayerAgainAfterItsQueuedRequestWasCancelled()
        {
            var fetcher = new WaitingRetriever();
            var received = new TaskCompletionSource<bool>();
            Machine lobby = Player(MachineDeploymentType.Custom);
            using (var retriever = new MachineStatusRetriever(fetcher, null))
            {
                // five running requests take every worker, so the lobby's request waits in the queue
                retriever.BeginGetMachineStatus(StatusDataItems.Status, Enumerable.Range(0, 5).Select(i => Player(MachineDeploymentType.Custom, "Busy" + i)).ToList());
                retriever.BeginGetMachineStatus(StatusDataItems.Status, new[] { lobby });
                Assert.True(retriever.HasQueuedStatusRequest(lobby));
                retriever.KillMachineStatusRequest(new DeploymentIdentifier(lobby));
                fetcher.Go.Set();

                Assert.True(SpinWait.SpinUntil(() => !retriever.HasQueuedStatusRequest(lobby), TimeSpan.FromSeconds(10)));
                retriever.StatusReceived += (s, e) => { if (e.MachineWithStatus.StatusRequest.DeploymentIdentifier.UniqueId == lobby.UniqueId) received.TrySetResult(true); };
                retriever.BeginGetMachineStatus(StatusDataItems.Status, new[] { lobby });
                Assert.True(received.Task.Wait(TimeSpan.FromSeconds(20)));
            }
        }


        // ---- play log synchronization

        [Fact]
        public void Synchronize_CopiesALocalPlayersPlayLogs_AndFailsARemoteOneWithoutConnection()
        {
            Machine local = Player(MachineDeploymentType.Custom), remote = Player(MachineDeploymentType.Sftp, "Remote");
            string logs = Path.Combine(local.CustomDeploymentPath, "Logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "Plays20260101.xml"), "<PlayLogItem/>");
            File.WriteAllText(Path.Combine(logs, "Player.log"), "not a play log");
            string target = Path.Combine(_folder, "collected");

            SynchronizationEventArgs result = null;
            var sync = new Synchronization();
            sync.AllPlayLogsSynchronized += (s, e) => result = e;
            sync.Synchronize(target, new[] { local, remote }, DateTime.Today.AddDays(-7), DateTime.Today);

            Assert.Equal(new[] { "Plays20260101.xml" }, Directory.GetFiles(Path.Combine(target, local.UniqueId.ToString())).Select(Path.GetFileName));
            Assert.Equal(new[] { remote }, result.FailedMachines);
        }


        // ---- content library export

        [Theory]
        [InlineData(ResolutionType.Copy, false, new[] { "a", "b" })]   // auto-named copy is extracted too
        [InlineData(ResolutionType.Ignore, false, new[] { "a" })]      // the conflicting item is left out
        [InlineData(ResolutionType.Copy, true, new[] { "a" })]         // the user aborted
        public void DetermineItemsToExtract_FollowsTheNameConflictResolution(ResolutionType choice, bool abort, string[] expected)
        {
            var items = new[] { new ImageContent { Name = "a" }, new ImageContent { Name = "b" } };
            ICollection<ImageContent> extracted = ContentLibrary.DetermineItemsToExtract(items, name => name == "b" ? items[1] : null, conflicts =>
            {
                Assert.Equal(ResolutionType.Ignore, conflicts.Single().Resolution);
                conflicts.Single().Resolution = choice;
                return abort;
            }, out bool aborted);
            Assert.Equal(abort, aborted);
            Assert.Equal(expected, extracted.Select(c => c.Name));
        }

        [Fact]
        public void TemplateLibrary_WhenTwoSupportingFilesShareAName_EachTemplateGetsItsOwnFileBack()
        {
            var templates = new List<FormatTemplate>();
            foreach (string name in new[] { "a", "b" })
            {
                string file = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, name)).FullName, "back.png");
                File.WriteAllText(file, name);
                templates.Add(new FormatTemplate { Name = name, BackgroundUrl = new DynamicUrl(file) });
            }
            string library = Path.Combine(_folder, "templates" + FormatTemplateLibrary.DefaultExtension), output = Directory.CreateDirectory(Path.Combine(_folder, "imported")).FullName;
            var helper = Moq.Mock.Of<ContentManager.Services.IDataProviderHelper>();
            FormatTemplateLibrary.Save(library, templates, helper);

            using (var ftl = new FormatTemplateLibrary(library))
            {
                var imported = ftl.FormatTemplates.Select(t => ftl.ExtractFormatTemplate(t, output, helper).Item1).ToList();
                Assert.Equal(new[] { "a", "b" }, imported.Select(t => File.ReadAllText(t.BackgroundUrl.Path)));
            }
        }

        // ---- cloud upload

        private class CloudContext : IDownloadContext
        {
            public string? AccessToken { get; set; }
            public IEnumerable<(string key, string value)> Headers => Enumerable.Empty<(string, string)>();
            public ILayerFactory LayerFactory => null;
            public IDbConnectionFactory DatabaseConnectionFactory => null;
            public IHttpClientFactory HttpClientFactory { get; } = new HttpClientFactory();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CloudUploader_PutsTheFileInTheFolderUnderItsName_OrReportsTheRefusal(bool signedIn)
        {
            var server = new CloudApiServer();
            CloudClientFactory.RegisterHttpClientFactory(new HttpClientFactory());
            server.Start();
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", server.BaseUrl);
            try
            {
                Guid companyId = Guid.NewGuid();
                const string verifier = "a-pkce-code-verifier-of-enough-length-0123456789";
                string code = server.SignIn(companyId, "author@example.com", "content-manager", "http://127.0.0.1/in", CloudApiServer.CodeChallengeOf(verifier));
                var context = new CloudContext { AccessToken = signedIn
                    ? CloudClientFactory.CreateAuthenticationClient(server.BaseUrl).GetTokensForAuthCodeAsync(code, "http://127.0.0.1/in", "content-manager", verifier, "openid", CancellationToken.None).Result.AccessToken
                    : "not-a-token" };
                string folderId = server.AddLibraryItem(companyId, "folder", "Media");
                string file = Path.Combine(_folder, "clip.mp4");
                File.WriteAllBytes(file, new byte[2048]);
                var target = new SftpConnectionProperties { Protocol = Protocol.ZalvatroCloud, Hostname = server.BaseUrl, Path = folderId };

                var done = new TaskCompletionSource<bool>();
                using (var upload = new LocalFile(file))
                {
                    FileUploader uploader = UploaderFactory.CreateUploader(target, "1", upload, "Intro", null, companyId, context);
                    uploader.Complete += (s, e) => done.TrySetResult(true);
                    uploader.Error += (s, e) => done.TrySetResult(false);
                    uploader.UploadAsync();
                    Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)));
                    Assert.Equal(signedIn, done.Task.Result);
                    Assert.Equal(signedIn ? FileUploader.UploadState.Complete : FileUploader.UploadState.Error, uploader.State);
                    if (!signedIn)
                        return;
                    Assert.StartsWith(server.BaseUrl.TrimEnd('/'), uploader.Location.Path);
                }
                var library = ZALVATRO.CloudClient.ContentLibrary.ContentLibraryClientFactory.CreateContentLibraryClient(server.BaseUrl, context, companyId);
                var items = library.GetItemsAsync(new ZALVATRO.CloudClient.ContentLibrary.ItemsRequest { ParentFolderId = folderId, StartIndex = 0, PageSize = 10 }, CancellationToken.None).Result;
                Assert.Equal("Intro.mp4", items.Items.Single().Name);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
