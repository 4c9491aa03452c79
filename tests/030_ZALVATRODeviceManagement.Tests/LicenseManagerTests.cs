using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CloudApi;
using Xunit;
using ZALVATRO.UtilWebApiClient;

// Settings.BaseUrl is static: the test classes point it at their own CloudApi stand-in one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVATRO.DeviceManagement.Tests
{
    public class LicenseManagerTests : IDisposable
    {
        private readonly CloudApiServer _server = new CloudApiServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lm-tests-" + Guid.NewGuid());
        private readonly DeviceManagementTests.FakeMqtt _mqtt = new DeviceManagementTests.FakeMqtt();
        private readonly List<(LicenseManagerLicenseState Old, LicenseManagerLicenseState New)> _changes = new List<(LicenseManagerLicenseState, LicenseManagerLicenseState)>();

        public LicenseManagerTests()
        {
            _server.Start();
            Settings.BaseUrl = _server.BaseUrl + "device-management";
        }

        public void Dispose()
        {
            _server.Stop();
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private LicenseManager NewManager()
        {
            var manager = new LicenseManager(_folder, new DeviceManagementTests.Protector(), new DeviceManagementTests.PfxRepository(), _mqtt, _mqtt, new HttpClientFactory(), "6.5.0");
            manager.LicenseStateChanged += (s, e) => { lock (_changes) _changes.Add((e.OldValue, e.NewValue)); };
            return manager;
        }

        [Theory]
        [InlineData(false, "ABCDE-12345", "No device registration matches the request.")]
        [InlineData(true, "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z", "Legacy license keys cannot be validated. Activate with an invite code instead.")]
        public async Task RefusedActivation_LeavesTheDeviceUnlicensed(bool legacy, string key, string message)
        {
            // The cloud stand-in, a licence server, refuses every invite code; the code itself refuses legacy keys.
            using var manager = NewManager();
            await manager.Initialize();

            var op = legacy ? LicenseActivationOperation.CreateLegacy(key) : LicenseActivationOperation.CreateCloud(key);
            manager.Activate(op);
            var error = await Assert.ThrowsAnyAsync<Exception>(() => op.Task);

            Assert.Equal(message, error.Message);
            Assert.Equal(LicenseManagerLicenseState.Unlicensed, manager.LicenseState);
            Assert.DoesNotContain(_changes, c => c.New != LicenseManagerLicenseState.Unlicensed);
            Assert.False(File.Exists(Path.Combine(_folder, "CloudLicense.json")));
        }

        [Theory]
        [InlineData(LicenseManagerLicenseState.Unlicensed, -1, "License expired or invalid")]
        [InlineData(LicenseManagerLicenseState.Demo, 5, "Demo license (5 days remaining)")]
        [InlineData(LicenseManagerLicenseState.Demo, -1, "Demo license")]
        [InlineData(LicenseManagerLicenseState.LegacyLicensed, -1, "Application licensed (legacy)")]
        [InlineData(LicenseManagerLicenseState.Licensed, 3, "Application licensed")]
        public void StateDescription_NamesTheState(LicenseManagerLicenseState state, int demoDaysRemaining, string description)
        {
            Assert.Equal(description, LicenseManager.LicenseStateDescription(state, demoDaysRemaining));
        }
    }
}
