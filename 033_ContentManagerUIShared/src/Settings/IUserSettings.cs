/*
 * User settings shared across dialogs: custom colors, layout and cloud app settings keyed by Guid,
 * dialog sizes and bounds. Most members are read-write; ShowAllContentStorageOptions and the cloud
 * server URL can only be read through this interface.
 */
using ZalvaTro.Download.Context;
using System.Drawing;

namespace ContentManager.UI.Shared.Settings;

public interface IUserSettings
{
    uint[]? CustomColors46 { get; set; }

    LayoutContentUserSettings? LiveDataLayout { get; set; }

    CloudAppContentUserSettings? CloudAppSettings { get; set; }

    double AppConfigurationDialogWpfWidth { get; set; }

    double AppConfigurationDialogWpfHeight { get; set; }

    double AppConfigurationDialogWpfPropertiesStarWidth { get; set; }

    double AppConfigurationDialogWpfPreviewStarWidth { get; set; }

    Size VariablesDialogSize { get; set; }

    /// <summary>
    /// Get-only here, so callers cannot change it through this interface.
    /// </summary>
    bool ShowAllContentStorageOptions { get; }

    string? ZalvatroCloudServerUrl { get; }

    /// <summary>
    /// Gets or sets bounds of deployment dialog
    /// </summary>
    Rectangle DeploymentDialogBounds { get; set; }
};
