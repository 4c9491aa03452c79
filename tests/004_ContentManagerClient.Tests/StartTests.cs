using System;
using System.Reflection;
using ContentManager.UI.Opening;
using ContentManager.UI.Settings;
using Xunit;
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;
using UserSettings = ContentManager.UI.Properties.Settings;

namespace ContentManagerClient.Tests;

public class StartTests
{
    /// <summary>Program.StartApplication's settings steps: the app settings, then Program's own InitializeSettings.</summary>
    private static void RunSettingsBootstrap()
    {
        SettingsInitializer.LoadAppSettings();
        typeof(ChartPreviewFactory).Assembly.GetType("ContentManagerClient.Program")!
            .GetMethod("InitializeSettings", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, null);
    }

    [Fact]
    public void InitializeSettings_MakesTheAppConfigConnectionTheDefault()
    {
        RunSettingsBootstrap();

        var connection = ConnectionManager.RecentConnections![0];
        Assert.Equal("/tmp/cm-default-store", connection.FullPath);
        Assert.Equal(StorageType.Filesystem, connection.StorageType);
        Assert.Equal(new Guid("5d0c5a6e-8f7b-4c1e-9a3d-2b6f4e1c7a90"), Assert.Single(connection.RecentCompanyIds));
        Assert.False(UserSettings.Default.ApplyDefaultConnection);
        Assert.False(UserSettings.Default.CallUpgrade);

        // Closing the main form hands the list to the user settings; the next start reads it back from there.
        ConnectionManager.UpdateConnectionsInSettings();
        ConnectionManager.Reset();
        Assert.Equal("/tmp/cm-default-store", ConnectionManager.RecentConnections![0].FullPath);
    }

    [Fact]
    public void SetDefaultConnectionFromAppSettings_UnknownStorageType_AppliesNothingAndIsNotTriedAgain()
    {
        var applyDefaultConnection = UserSettings.Default.ApplyDefaultConnection;
        try
        {
            SettingsInitializer.LoadAppSettings();
            ApplicationSettings.AddSetting("ConnectionStorageType", "Share");
            UserSettings.Default.ApplyDefaultConnection = true;
            ConnectionManager.Reset();
            var connections = ConnectionManager.RecentConnections?.Count ?? 0;

            SettingsInitializer.SetDefaultConnectionFromAppSettings();

            Assert.Equal(connections, ConnectionManager.RecentConnections?.Count ?? 0);
            Assert.False(UserSettings.Default.ApplyDefaultConnection);
        }
        finally
        {
            UserSettings.Default.ApplyDefaultConnection = applyDefaultConnection;
            ConnectionManager.Reset();
        }
    }

    [Fact]
    public void InitializePreviewControllerFactories_HostsThePreviewFactory()
    {
        typeof(ChartPreviewFactory).Assembly.GetType("ContentManagerClient.Program")!
            .GetMethod("InitializePreviewControllerFactories", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, null);

        Assert.NotNull(ContentManager.UI.Preview.PreviewControllerFactoryHost.HostedFactory);
    }
}
