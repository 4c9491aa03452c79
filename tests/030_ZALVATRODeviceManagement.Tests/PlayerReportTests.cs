using System;
using System.IO;
using System.Threading.Tasks;
using CloudApi;
using Xunit;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.DeviceManagement.Tests
{
    /// <summary>What a cloud-licensed player reports about itself: its attributes and its stop.</summary>
    public class PlayerReportTests : IDisposable
    {
        private static readonly Guid CompanyId = Guid.NewGuid();
        private readonly CloudApiServer _server = new CloudApiServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pr-tests-" + Guid.NewGuid());
        private readonly DeviceManagementTests.FakeMqtt _mqtt = new DeviceManagementTests.FakeMqtt();

        public PlayerReportTests() { _server.Start(); Settings.BaseUrl = _server.BaseUrl + "device-management"; }

        public void Dispose() { _server.Stop(); if (Directory.Exists(_folder)) Directory.Delete(_folder, true); }

        private async Task<LicenseManager> ConnectedManagerAsync()
        {
            string code = Guid.NewGuid().ToString("N");
            _server.AddInviteCode(CompanyId, code);
            var manager = new LicenseManager(_folder, new DeviceManagementTests.Protector(), new DeviceManagementTests.PfxRepository(), _mqtt, _mqtt, new HttpClientFactory(), "6.7.1");
            bool connected = false;
            manager.CloudConnected += (s, e) => connected = true;
            await manager.Initialize();
            var op = LicenseActivationOperation.CreateCloud(code);
            manager.Activate(op);
            await op.Task;
            for (int i = 0; i < 100 && !connected; i++) await Task.Delay(50);
            Assert.True(connected);
            return manager;
        }

        [Fact]
        public async Task AttributesUpdate_StoresThePlayersOwnVersion()
        {
            using var manager = await ConnectedManagerAsync();

            manager.TriggerAttributesUpdate();

            var stored = new CloudLicense(new CloudLicenseRepository(_folder, new DeviceManagementTests.Protector(), new DeviceManagementTests.PfxRepository()));
            Assert.False(stored.UpdatePlayerAttributes(new PlayerAttributes("6.7.1")));
        }

        [Fact]
        public async Task PlayerStopped_IsReportedAsNotConnected()
        {
            using var manager = await ConnectedManagerAsync();

            manager.NotifyPlayerStopped(3);

            string[] states = _mqtt.PublishedTo("/devicestate");
            for (int i = 0; i < 100 && states.Length == 0; i++) { await Task.Delay(50); states = _mqtt.PublishedTo("/devicestate"); }
            var stopped = Assert.Single(states);
            Assert.Contains("\"Status\":\"disconnected\"", stopped);
            Assert.Contains("\"Connected\":false", stopped);
        }
    }
}
