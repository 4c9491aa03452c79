using ContentManager.DataModel;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks;

/// <summary>
/// Performs a clean of the device settings, device status, and player profiles.
/// To get accurate DirtyState values, use this object instead of calling Clean()
/// directly on the objects that implement IDirty.
/// </summary>
/// <remarks>
/// This object is not multi-thread safe.
/// </remarks>
internal class SettingsCleaner
{
    /// <summary>
    /// A SettingsCleaner is single use: configure it, call Execute once, then read the result.
    /// </summary>
    private DeviceSettings _deviceSettings;
    private DeviceStatus _deviceStatus;
    private PlayerProfileManager _profileManager;
    private string _profileName;

    /// <summary>
    /// Contains the timestamp to use for WhenUpdated for all dirty profiles.
    /// If not set, UtcNow will be used.
    /// </summary>
    public DateTime? Timestamp { get; set; }

    public SettingsCleaner() { }

    /// <summary>
    /// Sets the device to be cleaned.
    /// If you do not call SetDevice(), the device will not be cleaned.
    /// </summary>
    public void SetDevice(DeviceSettings deviceSettings, DeviceStatus deviceStatus)
    {
        _deviceSettings = deviceSettings;
        _deviceStatus = deviceStatus;
    }

    /// <summary>
    /// Sets the player profiles to be cleaned.
    /// If you do not call SetProfile(), the players will not be cleaned.
    /// </summary>
    public void SetProfile(PlayerProfileManager profileManager, string profileName)
    {
        _profileManager = profileManager;
        _profileName = profileName;
    }
    /// <summary>
    /// Returns true if Execute() has been called.
    /// </summary>
    public bool DidExecute { get; private set; }

    /// <summary>
    /// Throws InvalidOperationException if Execute() has not been called, otherwise does nothing.
    /// </summary>
    private void AssertExecuted()
    {
        if (!this.DidExecute)
        {
            throw new InvalidOperationException("SettingsCleaner: Not executed yet.");
        }
    }
    /// <summary>
    /// Throws InvalidOperationException if Execute() *has* been called, otherwise does nothing.
    /// </summary>
    private void AssertNotExecuted()
    {
        if (DidExecute)
        {
            throw new InvalidOperationException("SettingsCleaner: Already executed.");
        }
    }
    /// <summary>
    /// Do the clean of the specified device and profile, and collect
    /// the dirty states of things before they are cleaned.
    /// </summary>
    public SettingsCleanResult Execute()
    {
        // A second Execute throws, because the first run has already cleaned the objects and their
        // dirty state is gone.
        AssertNotExecuted();
        this.DidExecute = true;

        // The device runs first because its dirty result decides whether every profile's timestamp
        // is bumped, and the profile clean must know that before it runs.
        DeviceCleanResult deviceResult = this.ExecuteDevice();
        bool didUpdateTimestamp = this.ExecuteTimestamp(deviceResult);
        var profileResult = this.ExecuteProfile(didUpdateTimestamp);
        return new SettingsCleanResult(deviceResult, profileResult);
    }

    private DeviceCleanResult ExecuteDevice()
    {
        DeviceCleanResult deviceResult;
        // Both the settings and the status must be set. If either is missing, the device is
        // skipped and the result is null.
        if (_deviceSettings != null && _deviceStatus != null)
        {
            // Dirty states are captured before the writes, since a successful write clears them.
            deviceResult = new DeviceCleanResult(_deviceSettings.DirtyState(), _deviceStatus.IsDirty);
            if (deviceResult.DirtySettings.Any())
            {
                WriteDeviceSettings(_deviceSettings);
            }
            if (deviceResult.WasStatusDirty)
            {
                WriteDeviceStatus(_deviceStatus);
            }
        }
        else
        {
            deviceResult = null;
        }
        return deviceResult;
    }

    /// <summary>
    /// Writes the deviceSettings argument to the "XML" file, and to a backup file.
    /// </summary>
    public static void WriteDeviceSettings(DeviceSettings deviceSettings)
    {
        // A failure here is only logged; the write below still runs and reports its own error.
        EnsureBackupDirectoryExists();

        try
        {
            var io = new ContentManager.Util.XmlSerializer<DeviceSettings>();
            io.ToFile(deviceSettings, ContentManager.Util.Paths.DeviceSettingsPath, ContentManager.Util.Paths.DeviceSettingsBackupPath);
            // Clean runs only after ToFile succeeds. A failed write leaves the settings dirty, so
            // a later clean tries again.
            deviceSettings.Clean();
        }
        catch (Exception e)
        {
            Logging.Logger.Error("Failed to write device settings file.", e);
        }
    }
    private static void EnsureBackupDirectoryExists()
    {
        try
        {
            Directory.CreateDirectory(ContentManager.Util.Paths.BackupPath);
        }
        catch (Exception e)
        {
            Logging.Logger.Error("Error creating settings backup directory.", e);
        }
    }

    /// <summary>
    /// Writes the deviceStatus argument to the "XML" file.
    /// </summary>
    public static void WriteDeviceStatus(DeviceStatus deviceStatus)
    {
        try
        {
            var io = new ContentManager.Util.XmlSerializer<DeviceStatus>();
            // The status gets no backup file, unlike the settings.
            io.ToFile(deviceStatus, ContentManager.Util.Paths.DeviceStatusPath, null);
            // Same as for the settings: a failed write keeps the status dirty.
            deviceStatus.MarkClean();
        }
        catch (Exception e)
        {
            Logging.Logger.Error("Failed to write device status file.", e);
        }
    }
    /// <summary>
    /// If we are updating any settings or statuses, then update the time-stamps
    /// for each profile to record that their varying data has been updated.
    /// </summary>
    /// <param name="deviceResult">Determines whether there were any changes to the settings or statuses.</param>
    /// <returns>Returns true if the time-stamps of the profiles were updated.</returns>
    private bool ExecuteTimestamp(DeviceCleanResult deviceResult)
    {
        // Timestamps are updated only when both a device result and a profile manager exist.
        if (_profileManager != null && deviceResult != null)
        {
            if (deviceResult.DirtySettings.Any() || deviceResult.WasStatusDirty)
            {
                DateTime now = this.Timestamp ?? DateTime.UtcNow;
                foreach (var kv in _profileManager.AllProfiles)
                {
                    // All profiles are stamped, not just _profileName, because device data counts
                    // as part of every profile's varying data.
                    kv.Value.Status.WhenUpdated = now;
                }
                return true;
            }
        }
        return false;
    }
    private IEnumerable<PlayerProfileCleanResult> ExecuteProfile(bool alreadyAppliedTimestamp)
    {
        IEnumerable<PlayerProfileCleanResult> profileResult;
        if (_profileManager != null)
        {
            // When the timestamps were just applied, the profile clean is told not to set them
            // again, so all profiles keep the same value.
            bool updateTimestamp = !alreadyAppliedTimestamp;
            if (_profileName == AllProfilesIndicator)
                profileResult = _profileManager.CleanAll(updateTimestamp);
            else
            {
                PlayerProfileCleanResult ppcr = _profileManager.Clean(_profileName, updateTimestamp);
                // An unknown profile name gives an empty sequence rather than null. Null means no
                // profile manager was set.
                profileResult = ppcr != null ? new PlayerProfileCleanResult[1] { ppcr } : Array.Empty<PlayerProfileCleanResult>();
            }
        }
        else
            profileResult = null;
        return profileResult;
    }

    /// <summary>
    /// Passing this as the profile name to SetProfile cleans every profile.
    /// </summary>
    public const string AllProfilesIndicator = "*";
}

/// <summary>
/// The result of a SettingsCleaner execute is that the device settings, device status,
/// and/or player profiles were cleaned, and we provide here two read-only collections
/// showing what the dirty states was at the time of each clean.
/// </summary>
internal class SettingsCleanResult
{
    /// <summary>
    /// The settings for the device.
    /// </summary>
    public DeviceCleanResult DeviceResult { get; }

    /// <summary>
    /// The settings for the player profiles.
    /// </summary>
    public System.Collections.Generic.IEnumerable<PlayerProfileCleanResult> ProfileResult { get; }

    public SettingsCleanResult(DeviceCleanResult deviceResult, System.Collections.Generic.IEnumerable<PlayerProfileCleanResult> profileResult)
    {
        DeviceResult = deviceResult;
        ProfileResult = profileResult;
    }
}
