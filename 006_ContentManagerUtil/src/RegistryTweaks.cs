using System;
using Microsoft.Win32;

using static Logging;

namespace ContentManager.Util;

/// <summary>
/// Reads the installation values under HKLM\SOFTWARE\DrateNia and adjusts a few Windows and Office
/// settings. Where a key or value is missing (as always under Mono), readers give null or false.
/// </summary>
public static class RegistryTweaks
{
    public static readonly string POWERPOINT_STRING = "PowerPoint.Application";

    private const string WordProgId = "Word.Application";
    private const string ExcelProgId = "Excel.Application";

    /// <summary>
    /// The custom common data folder chosen at installation, or null when none is set.
    /// </summary>
    public static string ReadZalvatroCommonDataPath()
    {
        return ReadLocalMachineString(ContentPlayerConstants.ZalvatroRegistryKeyPath, ContentPlayerConstants.RegistryZalvatroCommonDataPath);
    }

    /// <summary>
    /// Moves <see cref="Paths"/> to the custom common data folder when the registry names one; a
    /// missing value or a read error leaves the current folder in place.
    /// </summary>
    public static void CheckForCustomZalvatroCommonDataPath()
    {
        var path = ReadZalvatroCommonDataPath();
        if (!string.IsNullOrWhiteSpace(path))
            Paths.SetZalvatroCommonDataPath(path);
    }

    public static string ReadZalvatroContentPlayerInstallPath()
    {
        return ReadLocalMachineString(ContentPlayerConstants.ZalvatroRegistryKeyPath, ContentPlayerConstants.RegistryZalvatroContentPlayerInstallPath);
    }

    public static string ReadInstallerHasMigratedArgument()
    {
        return ReadLocalMachineString(ContentPlayerConstants.ZalvatroRegistryKeyPath, ContentPlayerConstants.RegistryInstallerHasMigrated53Argument);
    }

    public static void ClearInstallerHasMigratedArgument()
    {
        DeleteLocalMachineValue(ContentPlayerConstants.ZalvatroRegistryKeyPath, ContentPlayerConstants.RegistryInstallerHasMigrated53Argument);
    }

    /// <summary>
    /// "true" when the installer asks for the first (welcome) deployment to be written.
    /// </summary>
    public static string ReadInstallerNeedsDeployment()
    {
        return ReadLocalMachineString(ContentPlayerConstants.ZalvatroRegistryKeyPath, ContentPlayerConstants.RegistryInstallerNeedsDeployment);
    }

    public static void ClearInstallerDeploymentValues()
    {
        DeleteLocalMachineValue(ContentPlayerConstants.ZalvatroRegistryKeyPath, ContentPlayerConstants.RegistryInstallerNeedsDeployment);
    }

    /// <summary>
    /// The VLC folder its installer recorded, looking at the 64-bit view first; null when not installed.
    /// </summary>
    public static string VlcInstallationPath()
    {
        const string vlcKeyPath = @"SOFTWARE\VideoLAN\VLC";
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            var path = ReadString(RegistryHive.LocalMachine, view, vlcKeyPath, "InstallDir");
            if (!string.IsNullOrWhiteSpace(path))
                return path;
        }
        return null;
    }

    /// <summary>
    /// Stops Windows Error Reporting from showing its dialog for the current user, so a crashed
    /// player can be restarted without anyone at the screen.
    /// </summary>
    public static void SuppressWindowsErrorReportingUI()
    {
        using var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\Windows Error Reporting");
        key?.SetValue("DontShowUI", 1, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Turns off PowerPoint's closing black slide for the current user, so a show ends on its last
    /// slide. Does nothing when PowerPoint is not registered. The value name under PowerPoint's
    /// Options key is not confirmed by any file of the project.
    /// </summary>
    public static void DisablePowerPointEndOnBlankSlide()
    {
        var version = PowerPointAppVersion(POWERPOINT_STRING);
        if (string.IsNullOrEmpty(version))
            return;
        using var key = Registry.CurrentUser.CreateSubKey($@"Software\Microsoft\Office\{version}.0\PowerPoint\Options");
        key?.SetValue("EndWithBlackSlide", 0, RegistryValueKind.DWord);
    }

    public static bool IsWordInstalled() => IsProgIdRegistered(WordProgId);

    public static bool IsExcelInstalled() => IsProgIdRegistered(ExcelProgId);

    /// <summary>
    /// The major version of the registered application, e.g. "16" for "PowerPoint.Application.16";
    /// null when the application is not registered.
    /// </summary>
    public static string PowerPointAppVersion(string progId)
    {
        using var key = Registry.ClassesRoot.OpenSubKey(progId + @"\CurVer");
        var currentVersion = key?.GetValue(null) as string;
        if (string.IsNullOrEmpty(currentVersion) || !currentVersion.StartsWith(progId + ".", StringComparison.OrdinalIgnoreCase))
            return null;
        return currentVersion.Substring(progId.Length + 1);
    }

    private static bool IsProgIdRegistered(string progId)
    {
        using var key = Registry.ClassesRoot.OpenSubKey(progId);
        return key != null;
    }

    private static string ReadLocalMachineString(string keyPath, string valueName)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(keyPath);
            return key?.GetValue(valueName) as string;
        }
        catch (Exception ex)
        {
            // Read before logging may be set up, so a failure only counts as "no value".
            Logger.Debug($"Unable to read registry value \"{valueName}\" under \"{keyPath}\".", ex);
            return null;
        }
    }

    private static void DeleteLocalMachineValue(string keyPath, string valueName)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(keyPath, writable: true);
            key?.DeleteValue(valueName, throwOnMissingValue: false);
        }
        catch (Exception ex)
        {
            Logger.Debug($"Unable to delete registry value \"{valueName}\" under \"{keyPath}\".", ex);
        }
    }

    private static string ReadString(RegistryHive hive, RegistryView view, string keyPath, string valueName)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            using var key = baseKey.OpenSubKey(keyPath);
            return key?.GetValue(valueName) as string;
        }
        catch (Exception ex)
        {
            Logger.Debug($"Unable to read registry value \"{valueName}\" under \"{keyPath}\".", ex);
            return null;
        }
    }
}
