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
        Assert.False(File.Exists(Path.Combine(Paths.LocalPushDeploymentPath, "push_Command-1.xml")));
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
}
