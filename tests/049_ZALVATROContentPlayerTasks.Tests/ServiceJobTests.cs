using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using Xunit;

[Collection("service")]
public class ServiceJobTests
{
    [Fact]
    public void Service_StartsWithTheWrittenDeviceSettings_AndSavesThemOnStop()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings { NetworkUnavailabilityAction = "Reboot" });

        host.Start();
        Assert.Equal("Reboot", host.MainTask.DeviceSettings.NetworkUnavailabilityAction);
        host.MainTask.DeviceSettings.NetworkUnavailabilityAction = "Restart Service";

        host.Service.StopTask();
        Assert.Null(host.Service.MainTask);
        var saved = new XmlSerializer<DeviceSettings>().FromFile(Paths.DeviceSettingsPath);
        Assert.Equal("Restart Service", saved.NetworkUnavailabilityAction);
    }

    [Fact]
    public void CommandFile_PushedToTheService_IsExecutedAndItsSettingSaved()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings { WantSendStatus = false });
        host.Start();

        var command = PlayerCommand.CreatePlayerCommand("SetStatusUploadInterval", TimeSpan.FromHours(1),
            new System.Collections.Generic.Dictionary<string, string> { ["Enabled"] = "true" }, checkOldStylePrefix: true);
        new XmlSerializer<System.Collections.Generic.List<PlayerCommand>>().ToFile(
            new System.Collections.Generic.List<PlayerCommand> { command },
            Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-1.xml"));

        Assert.True(ServiceTestHost.WaitFor(() => host.MainTask.DeviceSettings.WantSendStatus, TimeSpan.FromSeconds(20)));
        Assert.True(ServiceTestHost.WaitFor(
            () => new XmlSerializer<DeviceSettings>().FromFile(Paths.DeviceSettingsPath).WantSendStatus, TimeSpan.FromSeconds(10)));
        Assert.True(ServiceTestHost.WaitFor(
            () => !File.Exists(Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-1.xml")), TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void SaveSettingsRequest_AsThePipeHandsItOn_ChangesTheSettingsFile()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings { NetworkUnavailabilityAction = "Reboot" });
        host.Start();

        var changed = new DeviceSettings();
        changed.Assign(host.MainTask.DeviceSettings);
        changed.NetworkUnavailabilityAction = "Restart Service";
        // 019's named pipes call kernel32 and do not open under Mono: the request goes to the
        // processor the pipe's receiver hands requests to.
        var response = new ZALVATRO.ContentPlayerTasks.ServiceRequestProcessor(host.MainTask).ProcessServiceRequest(
            new ZalvaTro.ContentPlayerShared.IPC.ServiceRequestSaveSettings { DeviceSettings = changed });

        Assert.IsType<ZalvaTro.ContentPlayerShared.IPC.ServiceResponseSuccess>(response);
        var saved = new XmlSerializer<DeviceSettings>().FromFile(Paths.DeviceSettingsPath);
        Assert.Equal("Restart Service", saved.NetworkUnavailabilityAction);
    }

    /// <summary>
    /// An LG display at the end of the serial link: "k" commands ("ka 01 01" powers on) answered
    /// "a 01 OKxx". It records what it was sent.
    /// </summary>
    private sealed class LgDisplay : ZalvaTro.MonitorControl.ISerialPortAdapter
    {
        private readonly System.Collections.Generic.Queue<byte> _input = new System.Collections.Generic.Queue<byte>();
        private readonly System.Collections.Generic.Dictionary<char, string> _state =
            new System.Collections.Generic.Dictionary<char, string> { ['a'] = "00", ['f'] = "1E", ['l'] = "00", ['b'] = "90" };
        private readonly System.Collections.Generic.List<string> _sent = new System.Collections.Generic.List<string>();
        public bool HasSent(string frame) { lock (_input) return _sent.Contains(frame); }
        public bool IsOpen { get; private set; }
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
        public void DiscardInBuffer() { lock (_input) _input.Clear(); }

        public void Write(byte[] data, int offset, int count)
        {
            var text = System.Text.Encoding.ASCII.GetString(data, offset, count);
            lock (_input)
            {
                _sent.Add(text);
                var value = text.Substring(6, 2);
                if (value != "FF") _state[text[1]] = value;
                foreach (var b in System.Text.Encoding.ASCII.GetBytes($"{text[1]} 01 OK{_state[text[1]]}x")) _input.Enqueue(b);
            }
        }

        public int Read(byte[] data, int offset, int count)
        {
            lock (_input)
            {
                if (_input.Count == 0) throw new TimeoutException();
                int n = 0;
                while (n < count && _input.Count > 0) data[offset + n++] = _input.Dequeue();
                return n;
            }
        }
    }

    [Fact]
    public void DisplayOnCommand_ReachesTheSerialDisplayInItsProtocol()
    {
        var display = new LgDisplay();
        ZalvaTro.MonitorControl.MonitorSerialPort.AdapterFactory = port => display;
        try
        {
            using var host = new ServiceTestHost();
            host.WriteDeviceSettings(new DeviceSettings());
            host.Start();

            var command = new PlayerCommandDisplayOn
            {
                DisplayType = MachineDisplayType.Lg,
                DisplayPort = "COM7",
                DisplayIds = new System.Collections.Generic.List<uint> { 1 },
                ExpirationDate = DateTime.UtcNow.AddHours(1),
                HasExpirationDate = true,
            };
            new XmlSerializer<System.Collections.Generic.List<PlayerCommand>>().ToFile(
                new System.Collections.Generic.List<PlayerCommand> { command },
                Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-2.xml"));

            Assert.True(ServiceTestHost.WaitFor(() => display.HasSent("ka 01 01\r"), TimeSpan.FromSeconds(30)));
        }
        finally
        {
            ZalvaTro.MonitorControl.MonitorSerialPort.AdapterFactory = null;
        }
    }

    [Fact]
    public void DeploymentPushedToTheService_IsCommittedToItsChannel()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings());
        host.Start();

        // as the authoring program pushes it: the deployment file into the player's push folder
        var published = new DeploymentData { Company = new Company { Name = "Acme" } };
        published.Company.AddChildLevel(new Machine { Name = "Player1" }, 0);
        new XmlSerializer<DeploymentData>().ToFile(published, Paths.PushDeploymentNewDeploymentPath);

        // the service takes the pushed files into its deployment manager; the channel gets them
        // when the player next asks for its deployment configurations
        Assert.True(ServiceTestHost.WaitFor(() => !File.Exists(Paths.PushDeploymentNewDeploymentPath), TimeSpan.FromSeconds(30)));
        var processor = new ZALVATRO.ContentPlayerTasks.ServiceRequestProcessor(host.MainTask);
        Assert.True(ServiceTestHost.WaitFor(() =>
        {
            processor.ProcessServiceRequest(new ZalvaTro.ContentPlayerShared.IPC.ServiceRequestSendSettings { WantDeploymentConfigurations = true });
            return host.MainTask.DeploymentConfigurationManager.FindConfiguration(null)?.Data?.Company?.Name == "Acme";
        }, TimeSpan.FromSeconds(30)));
        Assert.True(File.Exists(Paths.DeploymentEncryptedPath(null)));
    }

    [Fact]
    public void StatusUploadCommand_PostsEachProfilesStatusToTheServices()
    {
        using var services = new ServicesApi.ServicesApiServer();
        services.Start();
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings
        {
            UseZalvatroServices = true,
            ZalvatroServicesConnectionProperties = new SftpConnectionProperties { Hostname = services.BaseUrl, Username = "player", Password = "secret" },
        });
        host.Start();

        var command = PlayerCommand.CreatePlayerCommand("UploadStatus", TimeSpan.FromHours(1), (System.Collections.Generic.IDictionary<string, string>)null, checkOldStylePrefix: true);
        new XmlSerializer<System.Collections.Generic.List<PlayerCommand>>().ToFile(
            new System.Collections.Generic.List<PlayerCommand> { command },
            Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-3.xml"));

        Assert.True(ServiceTestHost.WaitFor(() => services.PlayerNames.Count == 1, TimeSpan.FromSeconds(20)));
        string player = services.PlayerNames[0];
        Assert.Equal(System.Net.Dns.GetHostName(), player);
        Assert.True(ServiceTestHost.WaitFor(() => services.StatusFor(player) != null, TimeSpan.FromSeconds(20)));
        Assert.Equal("SignageStatus", services.StatusFor(player).DocumentElement.Name);
    }

    [Fact]
    public async System.Threading.Tasks.Task ActivationRefusedByTheCloud_LeavesTheCloudFeaturesShut()
    {
        using var cloud = new CloudApi.CloudApiServer();
        cloud.Start();
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings
        {
            UseZalvatroCloud = true,
            ZalvatroCloudApiBaseUrl = cloud.BaseUrl + "device-management",
            ZalvatroCloudChannelId = "lobby",
        });
        host.Start();

        var result = await (System.Threading.Tasks.Task<ZALVATRO.ContentPlayerTasks.LicenseActivationResult>)
            host.MainTask.ActivateCloudLicense("CODE-NOBODY-ISSUED");

        // the stand-in answered (an unreachable cloud would give Error) and refused
        Assert.Equal(ZALVATRO.DeviceManagement.Interface.LicenseActivationResultKind.Fail, result.Kind);
        Assert.NotEqual("Licensed", host.MainTask.DeviceStatus.LicenseState);
        Assert.Null(host.MainTask.DeviceStatus.CloudDeviceId);
    }

    [Fact]
    public void LogUploadCommand_SendsTheLogsWaitingForUploadToTheServices()
    {
        using var services = new ServicesApi.ServicesApiServer();
        services.Start();
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings
        {
            UseZalvatroServices = true,
            ZalvatroServicesConnectionProperties = new SftpConnectionProperties { Hostname = services.BaseUrl, Username = "player", Password = "secret" },
        });
        host.Start();
        Directory.CreateDirectory(Paths.LocalContentPlayerServiceLogUploadPath);
        File.WriteAllText(Path.Combine(Paths.LocalContentPlayerServiceLogUploadPath, "ServiceLog.txt"), "service started");

        var command = new PlayerCommandSendLogs { ExpirationDate = DateTime.UtcNow.AddHours(1), HasExpirationDate = true };
        new XmlSerializer<System.Collections.Generic.List<PlayerCommand>>().ToFile(
            new System.Collections.Generic.List<PlayerCommand> { command },
            Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-4.xml"));

        Assert.True(ServiceTestHost.WaitFor(() => services.ProcessedLogArchives.Count == 1, TimeSpan.FromSeconds(30)));
        using var archive = new System.IO.Compression.ZipArchive(new MemoryStream(services.ProcessedLogArchives[0].Bytes));
        var entry = Assert.Single(archive.Entries, e => e.Name == "ServiceLog.txt");
        using var reader = new StreamReader(entry.Open());
        Assert.Equal("service started", reader.ReadToEnd());
    }

    [Fact]
    public void DeploymentOnADrive_IsCopiedInAndCommittedToItsChannel()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings());
        host.Start();

        // a removable drive as the authoring program writes it for deploy to disk
        var drive = Path.Combine(host.Root, "usb");
        var staged = Path.Combine(drive, "iDSDeployment", "NewDeployment");
        Directory.CreateDirectory(staged);
        var published = new DeploymentData { Company = new Company { Name = "Acme" } };
        published.Company.AddChildLevel(new Machine { Name = "Player1" }, 0);
        new XmlSerializer<DeploymentData>().ToFile(published, Path.Combine(staged, "NewDeployment.xml"));

        // what the drive detector's arrival hands on
        host.MainTask.DeploymentManager.StartDeployToDiskCheck(drive);

        var processor = new ZALVATRO.ContentPlayerTasks.ServiceRequestProcessor(host.MainTask);
        Assert.True(ServiceTestHost.WaitFor(() =>
        {
            processor.ProcessServiceRequest(new ZalvaTro.ContentPlayerShared.IPC.ServiceRequestSendSettings { WantDeploymentConfigurations = true });
            return host.MainTask.DeploymentConfigurationManager.FindConfiguration(null)?.Data?.Company?.Name == "Acme";
        }, TimeSpan.FromSeconds(30)));
        Assert.True(File.Exists(Path.Combine(staged, "NewDeployment.xml"))); // the drive is only read
    }

    private sealed class ArrivingDrives : ZALVATRO.ContentPlayerTasks.DriveDetector
    {
        public ArrivingDrives() : base(TimeSpan.Zero) { }
        public void Arrive(string drive) => OnDeviceArrived(new ZALVATRO.ContentPlayerTasks.DeviceArrivedEventArgs(drive));
    }

    private sealed class DriveHelper : ZALVATRO.ContentPlayerTasks.IMainTaskHelper
    {
        public readonly ArrivingDrives Drives = new ArrivingDrives();
        public ZALVATRO.ContentPlayerTasks.DriveDetector CreateDriveDetector() => Drives;
        public void Reboot() { }
        public void RestartService() { }
        public ZALVATRO.DeviceManagement.ICloudLicenseCertificateRepository CreateCertRepo() => new ZALVATRO.DeviceManagement.CloudLicenseCertificateStoreRepository();
    }

    [Fact]
    public void DeploymentOnAnArrivingDrive_LeavesTheDeploymentManagerFreeForOtherThreads()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings());
        var helper = new DriveHelper();
        using var mainTask = new ZALVATRO.ContentPlayerTasks.MainTask(helper);
        mainTask.Start();
        var drive = Path.Combine(host.Root, "usb");
        var staged = Path.Combine(drive, "iDSDeployment", "NewDeployment");
        Directory.CreateDirectory(staged);
        new XmlSerializer<DeploymentData>().ToFile(new DeploymentData { Company = new Company { Name = "Acme" } }, Path.Combine(staged, "NewDeployment.xml"));

        // while the drive's deployment is taken in, another thread (the tick, a callback) still gets the manager
        bool? answered = null;
        mainTask.DeploymentManager.CheckCompleted += (s, e) =>
            answered = System.Threading.Tasks.Task.Run(() => mainTask.DeploymentManager.IsCheckingDeployment).Wait(TimeSpan.FromSeconds(5));
        helper.Drives.Arrive(drive);

        Assert.True(ServiceTestHost.WaitFor(() => answered != null, TimeSpan.FromSeconds(30)));
        Assert.True(answered);
    }

    [Fact]
    public void ExpiredCommand_IsDroppedWithoutRunning()
    {
        using var host = new ServiceTestHost();
        host.WriteDeviceSettings(new DeviceSettings { WantSendStatus = false });
        host.Start();

        var command = PlayerCommand.CreatePlayerCommand("SetStatusUploadInterval", TimeSpan.FromHours(1),
            new System.Collections.Generic.Dictionary<string, string> { ["Enabled"] = "true" }, checkOldStylePrefix: true);
        command.ExpirationDate = DateTime.UtcNow.AddMinutes(-1);
        var path = Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-5.xml");
        new XmlSerializer<System.Collections.Generic.List<PlayerCommand>>().ToFile(new System.Collections.Generic.List<PlayerCommand> { command }, path);

        Assert.True(ServiceTestHost.WaitFor(() => !File.Exists(path), TimeSpan.FromSeconds(20)));
        System.Threading.Thread.Sleep(1000);
        Assert.False(host.MainTask.DeviceSettings.WantSendStatus);
    }
}
