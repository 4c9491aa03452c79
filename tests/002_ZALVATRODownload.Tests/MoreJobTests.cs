using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Commands;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZalvaTro.Download.Parsers;
using ZalvaTro.Download.Sync;
using Asset = ContentManager.DataModel.Wayfinding.Asset;
using Xunit;

/// <summary>
/// The map feed parser, player commands sent through the remote deploy server and fetched by the
/// remote deploy client (FTP on 127.0.0.1), and sync packets.
/// </summary>
public class MoreJobTests
{
    private static async Task<T> Next<T>(Action<TaskCompletionSource<T>> hook)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        hook(tcs);
        Assert.Same(tcs.Task, await Task.WhenAny(tcs.Task, Task.Delay(15000)));
        return await tcs.Task;
    }

    [Fact]
    public async Task Map_AssetsBecomeRowsWithLocationAndAttributes()
    {
        var map = new MapContent { UniqueId = Guid.NewGuid() };
        map.FloorData.AddAssetAttribute("Name");
        map.FloorData.AddAsset(new Asset { Location = new MapLocation(3, 4, 1, "North"), Attributes = new[] { "Cafe" } });
        map.FloorData.AddAsset(new Asset { Attributes = new[] { "Kiosk" } });
        var context = new BasicContext(new Channel(), new DeploymentData { AvailableContent = new Content[] { map } });

        var rows = await new DataParserFactory().Create(new MapDataFormat { ContentId = map.UniqueId }, context, null)
            .ParsedDataFromStreamAsync(Stream.Null);

        Assert.Equal(new[] { "Cafe", "Kiosk" }, rows.Select(r => r.Value("Name")));
        Assert.Equal(new[] { "3", "4", "1", "North" }, new[] { "X", "Y", "Floor", "Zone" }.Select(f => rows[0].Value(f)));
        Assert.Equal(string.Empty, rows[1].Value("X")); // an asset without a location
        await Assert.ThrowsAsync<InvalidOperationException>(() => new DataParserFactory()
            .Create(new MapDataFormat { ContentId = Guid.NewGuid() }, context, null).ParsedDataFromStreamAsync(Stream.Null));
    }

    [Fact]
    public async Task PlayerCommand_SentThroughServerIsFetchedByTheClient()
    {
        string dataRoot = Path.Combine(Path.GetTempPath(), "dl-data-" + Guid.NewGuid().ToString("N"));
        Paths.SetZalvatroCommonDataPath(dataRoot);
        try
        {
            using (var server = new TestFtpServer())
            {
                SftpConnectionProperties Props() => new SftpConnectionProperties
                {
                    Protocol = Protocol.Ftp, Hostname = "127.0.0.1", Port = server.Port, Username = "tester", Password = "secret"
                };
                var machine = new Machine { DeploymentType = MachineDeploymentType.Sftp, DeploymentId = "42", SftpConnectionProperties = Props() };
                var factory = new LayerFactory();

                // Upload to uploading/, then commit by renaming into commands/.
                using (var sender = new CommandSender(new[] { machine }, new[] { PlayerCommand.CreatePlayerCommand("Reboot", TimeSpan.FromHours(1), true) }, factory))
                {
                    sender.UploadSynchronously(TimeSpan.FromSeconds(20));
                    Assert.Null(sender.ProblemFor(machine));
                }
                string remote = Assert.Single(Directory.GetFiles(Path.Combine(server.Root, "commands")));
                Assert.StartsWith("42_Command-", Path.GetFileName(remote));
                Assert.Empty(Directory.GetFiles(Path.Combine(server.Root, "uploading")));

                using (var client = new RemoteDeployClient(factory) { ConnectionProperties = Props() })
                {
                    await Next<bool>(t => { client.Ready += (s, e) => t.TrySetResult(true); client.Connect(); });
                    await Next<bool>(t => { client.DeploymentChecked += (s, e) => t.TrySetResult(true); client.CheckNewCommands("42"); });

                    Assert.True(client.DidDownloadCommands);
                    string local = Path.Combine(Paths.LocalPushDeploymentPath, Path.GetFileName(remote).Substring(3));
                    Assert.Contains("PlayerCommandReboot", File.ReadAllText(local));
                    Assert.True(File.Exists(remote)); // unexpired commands stay on the server
                }
            }
        }
        finally
        {
            Paths.SetZalvatroCommonDataPath(null);
        }
    }

    [Fact]
    public void RemoteDeployServer_MissingFtpAccountIsAProblemForTheMachine()
    {
        using (var server = new TestFtpServer())
        {
            var machine = new Machine
            {
                DeploymentType = MachineDeploymentType.Sftp, DeploymentId = "7",
                SftpConnectionProperties = new SftpConnectionProperties { Protocol = Protocol.Ftp, Hostname = "127.0.0.1", Port = server.Port, Username = "tester", Password = "wrong" }
            };
            using (var sender = new CommandSender(new[] { machine }, new[] { PlayerCommand.CreatePlayerCommand("Reboot", TimeSpan.FromHours(1), true) }, new LayerFactory()))
            {
                sender.UploadSynchronously(TimeSpan.FromSeconds(20));
                Assert.IsType<CommandExceptionProblem>(sender.ProblemFor(machine));
            }
        }
    }

    [Fact]
    public void SyncPacket_RoundTripsEachMessageType()
    {
        var behavior = new PlayerCommandBehavior { CommandClassName = "Reboot" };
        behavior.Arguments.Pairs["delay"] = "5";
        var packet = SyncPacket.FromSerialized(new SyncPacket(PlayerCommandMessage.FromBehavior(behavior)).ToSerialized());
        var back = ((PlayerCommandMessage)packet.MessageData).ToBehavior();
        Assert.Equal("Reboot", back.CommandClassName);
        Assert.Equal("5", back.Arguments.Pairs["delay"]);

        // The type is matched without case; only the first ':' splits type from data.
        var sync = (ContentSyncMessage)SyncPacket.FromSerialized("contentsync:{\"GroupName\":\"a:b\",\"Index\":2}").MessageData;
        Assert.Equal("a:b", sync.GroupName);
        Assert.Equal(2, sync.Index);

        var script = new SyncPacket(new ExecuteScriptMessage { Script = "x=1" }).ToSerialized();
        Assert.StartsWith("ExecuteScript:", script);
        Assert.Equal("x=1", ((ExecuteScriptMessage)SyncPacket.FromSerialized(script).MessageData).Script);
    }

    [Theory]
    [InlineData("no delimiter")]
    [InlineData("Other:{}")]
    public void SyncPacket_MissingDelimiterOrUnknownTypeIsRejected(string data)
    {
        Assert.Throws<ArgumentException>(() => SyncPacket.FromSerialized(data));
    }
}
