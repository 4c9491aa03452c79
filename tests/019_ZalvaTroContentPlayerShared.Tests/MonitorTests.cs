using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ContentManager.DataModel;
using Xunit;
using ZalvaTro.ContentPlayerMonitor;
using ZalvaTro.ContentPlayerShared;

public class MonitorTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public MonitorTests() { Directory.CreateDirectory(_dir); }
    public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

    // The monitor program's core, with the player program (Signage.exe) looked for in a scratch folder.
    class ScratchMonitorCore : MonitorCore
    {
        readonly string _startupPath;
        public ScratchMonitorCore(string startupPath) { _startupPath = startupPath; }
        protected override string ApplicationStartupPath => _startupPath;
    }

    [Fact]
    public void Monitor_RestartsAPlayerThatStoppedBeating()
    {
        // The "player" is a small process that records its arguments and exits.
        string started = Path.Combine(_dir, "started.txt");
        string player = Path.Combine(_dir, "Signage.exe");
        File.WriteAllText(player, "#!/bin/sh\necho \"$@\" >> '" + started + "'\n");
        Process.Start("chmod", "+x '" + player + "'").WaitForExit();
        Process.Start(player, "/profile:first").WaitForExit();

        var core = new ScratchMonitorCore(_dir);
        using (var form = new MonitorMainForm(core))
        {
            Assert.NotEqual(IntPtr.Zero, form.Handle);   // the window's handle starts monitoring (polling timer)
            core.PlayerProfiles = new Dictionary<string, PlayerProfile> { ["(default)"] = new PlayerProfile() };
            MonitoredPlayer p = core.FindOrCreatePlayer("(default)");
            p.IsRunning = true;
            p.TimeOfLastHeartbeat = DateTime.UtcNow - TimeSpan.FromMinutes(10);

            var until = DateTime.UtcNow + TimeSpan.FromSeconds(45);   // the polling timer runs every 10 s at the soonest
            while (DateTime.UtcNow < until && File.ReadAllLines(started).Length < 2)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            System.Threading.Thread.Sleep(300);

            string[] runs = File.ReadAllLines(started);
            Assert.Equal(2, runs.Length);
            Assert.StartsWith(ContentManager.Util.ContentPlayerConstants.PlayerArgInvokedFromMonitor + " ", runs[1]);
            Assert.Contains(ContentManager.Util.ContentPlayerConstants.PlayerArgProfile + "(default)", runs[1]);
            Assert.Equal("Starting", p.StatusText);
            Assert.True(p.IsWaitingForStartSignal);
            core.ExitWithoutStoppingPlayer();
        }
    }
}
