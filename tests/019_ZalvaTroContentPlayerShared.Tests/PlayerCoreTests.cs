using System;
using System.IO;
using System.Linq;
using ContentManager.Util;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVATRO.DeviceManagement;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.CloudPlayLog;
using ZalvaTro.ContentPlayerShared.IPC;

// The player's core with its window left out (the player's window is WPF, which has no runtime here): requests from the
// service reach it as its pipe receiver hands them on.
class WindowlessPlayerCore : ContentPlayerCore
{
    protected override ISplashScreen CreateSplashScreen() => null;
    protected override void ShowStatusForm(string caption) { }
    protected override void ShowContentPlayerConfigurationError(string message) { }
    protected override void ShowConfigurationDialogAsMainForm() { }
    protected override void RunApplication() { }
    protected override void HandleApplicationExit() { }
    protected override void HandleApplicationRestart() { }
    protected override void HandleApplicationGracefullyRestart() { }
    protected override bool WaitForDeploymentFile(string message) => false;
    public override void HideCursor() { }
    protected override IDeviceActivationControl CreateDeviceActivationControl() => null;
    protected override string ApplicationExecutablePath => "Signage.exe";
    protected override string ApplicationStartupPath => AppDomain.CurrentDomain.BaseDirectory;
    protected override string ApplicationProductName => "Signage";
    public override string ContentPlayerProcessName => ContentPlayerConstants.ContentPlayerProcessName;
    public override string ContentPlayerExeFileName => ContentPlayerConstants.ContentPlayerExeFileName;
    public override string ContentPlayerWindowClassPrefix => ContentPlayerUtil.WpfWindowClassNamePrefix;
    public override string ContentPlayerMonitorWindowClassPrefix => "WindowsForms";

    public PlayerResponse Receive(PlayerRequest request, out Action<object> callback) => HandlePlayerRequest(request, out callback, out _);
}

public class PlayerLicenceTests
{
    [Fact]
    public void RefusedActivation_FailsTheOperation_AndThePlayerStaysUnlicensed()
    {
        var core = new WindowlessPlayerCore();
        Assert.Equal(LicenseManagerLicenseState.Unlicensed, core.LicenseState);

        var op = LicenseActivationOperation.CreateCloud("ABCD-1234");
        core.LicenseActivator.Activate(op);   // sent to the service as its ActivateCloudLicense command
        Assert.False(op.Task.IsCompleted);

        core.Receive(new PlayerRequestLicenseActivationResult { Success = false, ErrorMessage = "No device registration matches the request." }, out _);

        Assert.True(op.Task.IsFaulted);
        Assert.Equal("No device registration matches the request.", op.Task.Exception.InnerException.Message);
        Assert.Equal(LicenseManagerLicenseState.Unlicensed, core.LicenseState);
    }

    [Fact]
    public void LegacyKeys_AreRefused_AndOnlyASuccessWithNoneAskedCountsAsActivatedWithoutOperation()
    {
        var core = new WindowlessPlayerCore();
        var legacy = LicenseActivationOperation.CreateLegacy("LEGACY-KEY");
        core.LicenseActivator.Activate(legacy);
        Assert.True(legacy.Task.IsFaulted);

        int activatedWithoutOperation = 0;
        core.LicenseActivator.ActivatedWithoutOperation += (s, e) => activatedWithoutOperation++;
        core.Receive(new PlayerRequestLicenseActivationResult { Success = false, ErrorMessage = "refused" }, out _);
        Assert.Equal(0, activatedWithoutOperation);
        core.Receive(new PlayerRequestLicenseActivationResult { Success = true }, out _);
        Assert.Equal(1, activatedWithoutOperation);
    }

    [Fact]
    public void LosingTheLicence_RestartsThePlayerBehindTheGate_OnlyOnTheMoveIntoUnlicensed()
    {
        var core = new WindowlessPlayerCore();
        core.Receive(new PlayerRequestLicenseStateChanged { OldState = "Licensed", NewState = "Unlicensed" }, out var restart);
        Assert.Equal(LicenseManagerLicenseState.Unlicensed, core.LicenseState);
        Assert.NotNull(restart);

        core.Receive(new PlayerRequestLicenseStateChanged { OldState = "Unlicensed", NewState = "Unlicensed" }, out restart);
        Assert.Null(restart);
        core.Receive(new PlayerRequestLicenseStateChanged { OldState = "Unlicensed", NewState = "Licensed" }, out restart);
        Assert.Null(restart);
        Assert.Equal(LicenseManagerLicenseState.Licensed, core.LicenseState);
    }
}

public class CloudPlayLogTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public CloudPlayLogTests() { Paths.SetZalvatroCommonDataPath(_dir); }
    public void Dispose() { Paths.SetZalvatroCommonDataPath(null); try { Directory.Delete(_dir, true); } catch { } }

    [Fact]
    public void PlayedItems_AreLoggedWhileEnabled_AndRollMovesTheFilesForUpload()
    {
        string logDir = Paths.LocalContentPlayerProfileLogPath("(default)");
        string uploadDir = Path.Combine(_dir, "upload");
        Directory.CreateDirectory(uploadDir);
        var t0 = new DateTime(2026, 3, 1, 10, 0, 0);
        Guid played = Guid.NewGuid(), unseen = Guid.NewGuid();

        using (var log = new CloudPlayLogManager("(default)"))
        {
            log.LogChannelStart("CH1", t0);          // not enabled: nothing written
            Assert.False(Directory.Exists(logDir) && Directory.GetFiles(logDir).Any());

            log.Enabled = true;
            log.LogChannelStart("CH1", t0);
            log.LogPlayItem(null, played, t0);
            log.LogPlayItemEnd(played, t0.AddSeconds(12), isPartial: true);
            log.LogPlayItemEnd(unseen, t0.AddSeconds(13), isPartial: false);   // never started: not logged
            log.Roll(uploadDir);
        }

        Assert.Empty(Directory.GetFiles(logDir));
        string file = Assert.Single(Directory.GetFiles(uploadDir, "CloudPlaylog*.json"));
        var entries = File.ReadAllLines(file).Select(JObject.Parse).ToList();
        Assert.Equal(new[] { "ChannelStart", "PlayItemStart", "PlayItemEnd" }, entries.Select(e => (string)e["event"]));
        Assert.Equal("CH1", (string)entries[0]["channelId"]);
        Assert.Equal(12.0, (double)entries[2]["durationSeconds"]);
        Assert.True((bool)entries[2]["isPartial"]);
        Assert.Equal(played, (Guid)entries[2]["transaction"]);
    }
}
