using System.Drawing;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.ViewModels.Tests;

/// <summary>The user settings the dialogs read, kept in memory.</summary>
public sealed class UserSettings : IUserSettings
{
    public uint[] CustomColors46 { get; set; }
    public LayoutContentUserSettings LiveDataLayout { get; set; }
    public CloudAppContentUserSettings CloudAppSettings { get; set; }
    public double AppConfigurationDialogWpfWidth { get; set; }
    public double AppConfigurationDialogWpfHeight { get; set; }
    public double AppConfigurationDialogWpfPropertiesStarWidth { get; set; }
    public double AppConfigurationDialogWpfPreviewStarWidth { get; set; }
    public Size VariablesDialogSize { get; set; }
    public bool ShowAllContentStorageOptions => false;
    public string ZalvatroCloudServerUrl => null;
    public Rectangle DeploymentDialogBounds { get; set; }
}
