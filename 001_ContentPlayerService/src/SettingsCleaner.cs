/*
 * Writes device settings, device status and player profiles that are marked dirty to disk, and
 * reports what was dirty. A caller sets up an instance with SetDevice, SetProfile or both, then
 * calls Execute once; any part not set up is skipped and its result is null. Execute cleans the
 * device first. If the device had changes and profiles are set up, it stamps every profile's
 * WhenUpdated, and then cleans profiles, telling the profile manager not to stamp them a second
 * time. Static write helpers save settings or status without an instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ContentManager;
using ContentManager.DataModel;
using ContentManager.Util;
using static ContentManager.Util.Paths;

namespace ContentPlayerService
{
    /// <summary>
    /// Used by ContentPlayerService to clean device, player profile, cloud settings/statuses.
    ///
    /// Modifying settings or statuses may create a dirty state.
    /// This class makes it easy to clean them up while also returning a result indicating
    /// what settings were changed/what was dirty.
    /// </summary>
    internal class SettingsCleaner
    {
        DeviceSettings _deviceSettings;
        DeviceStatus _deviceStatus;
        PlayerProfileManager _profileManager;
        /// <summary>
        /// Either one profile name or AllProfilesIndicator. It is not checked, so null reaches the
        /// profile manager unchanged.
        /// </summary>
        string _profileName;

        /// <summary>
        /// Profile name that makes Execute clean every profile through CleanAll instead of cleaning
        /// one.
        /// </summary>
        public const string AllProfilesIndicator = "*";

        /// <summary>
        /// True only after SetDevice, which throws on either null argument, so both fields are
        /// always set together.
        /// </summary>
        bool WantDeviceCleaned => _deviceSettings != null && _deviceStatus != null;
        bool WantProfileCleaned => _profileManager != null;
        bool WantAllProfilesCleaned => WantProfileCleaned && string.Equals(_profileName, AllProfilesIndicator);
        /// <summary>
        /// Time written to profiles when device changes were saved. When it is null, UtcNow at
        /// execution time is used.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        public SettingsCleaner()
        {
        }

        public void SetDevice(DeviceSettings deviceSettings, DeviceStatus deviceStatus)
        {
            _deviceSettings = deviceSettings ?? throw new ArgumentNullException(nameof(deviceSettings));
            _deviceStatus = deviceStatus ?? throw new ArgumentNullException(nameof(deviceStatus));
        }

        public void SetProfile(PlayerProfileManager profileManager, string profileName)
        {
            _profileManager = profileManager ?? throw new ArgumentNullException(nameof(profileManager));
            _profileName = profileName;
        }

        public bool DidExecute { get; private set; } = false;
        private void AssertExecuted()
        {
            if(!DidExecute)
            {
                throw new InvalidOperationException("SettingsCleaner: Not executed yet.");
            }
        }

        private void AssertNotExecuted()
        {
            if(DidExecute)
            {
                throw new InvalidOperationException("SettingsCleaner: Already executed.");
            }
        }

        public SettingsCleanResult Execute()
        {
            // Execute is guarded as single use.
            AssertNotExecuted();
            // The flag is set before any work, so a run that throws partway still blocks a second
            // Execute.
            DidExecute = true;
            DeviceCleanResult deviceResult = ExecuteDevice();
            // The order matters. The timestamp step needs the device result, and profile cleaning
            // needs to know whether stamps were already applied.
            bool timestampApplied = ExecuteTimestamp(deviceResult);
            IEnumerable<PlayerProfileCleanResult> profileResult = ExecuteProfile(timestampApplied);

            return new SettingsCleanResult(deviceResult, profileResult);
        }

        private DeviceCleanResult ExecuteDevice()
        {
            if (!WantDeviceCleaned)
            {
                return null;
            }

            // Dirty state is captured before writing, because writing clears it. The result
            // therefore reports what was dirty even if a write failed and was only logged.
            DeviceCleanResult deviceResult = new DeviceCleanResult(
                dirtySettings: _deviceSettings.DirtyState(),
                wasStatusDirty: _deviceStatus.IsDirty);

            if (deviceResult.DirtySettings.Any())
            {
                WriteDeviceSettings();
            }
            if(deviceResult.WasStatusDirty)
            {
                WriteDeviceStatus();
            }

            return deviceResult;
        }

        private void WriteDeviceSettings()
        {
            WriteDeviceSettings(_deviceSettings);
        }

        public static void WriteDeviceSettings(DeviceSettings deviceSettings)
        {
            // The backup directory is created before ToFile receives a backup path. A failure is
            // logged, and the write is still attempted.
            EnsureBackupDirectoryExists();
            try
            {
                new XmlSerializer<DeviceSettings>().ToFile(
                    deviceSettings,
                    DeviceSettingsPath,
                    DeviceSettingsBackupPath);
                // Clean runs only if ToFile did not throw, so a failed write leaves the settings
                // dirty. Errors are logged and not rethrown.
                deviceSettings.Clean();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Failed to write device settings file.", ex);
            }
        }

        static private void EnsureBackupDirectoryExists()
        {
            try
            {
                Directory.CreateDirectory(BackupPath);
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Error creating settings backup directory.", ex);
            }
        }

        private void WriteDeviceStatus()
        {
            WriteDeviceStatus(_deviceStatus);
        }

        public static void WriteDeviceStatus(DeviceStatus deviceStatus)
        {
            try
            {
                // Passes null as the backup path, so status is written to DeviceStatusPath alone.
                new XmlSerializer<DeviceStatus>().ToFile(
                    deviceStatus,
                    DeviceStatusPath,
                    null);
                deviceStatus.MarkClean();
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Failed to write device status file.", ex);
            }
        }

        private bool ExecuteTimestamp(DeviceCleanResult deviceResult)
        {
            // Stamps profiles only when profile cleaning is set up and the device step ran and
            // found changes. For example, dirty settings with no profile manager set return false
            // and stamp nothing.
            bool result = WantProfileCleaned && deviceResult != null && (deviceResult.DirtySettings.Any() || deviceResult.WasStatusDirty);
            if(result)
            {
                DateTime currentTimestamp = Timestamp ?? DateTime.UtcNow;
                foreach(var kvp in _profileManager.AllProfiles)
                {
                    kvp.Value.Status.WhenUpdated = currentTimestamp;
                }
            }
            return result;
        }

        private IEnumerable<PlayerProfileCleanResult> ExecuteProfile(bool alreadyAppliedTimestamp)
        {
            if(!WantProfileCleaned)
            {
                return null;
            }

            // When the device step already stamped every profile, the manager is told not to stamp
            // again.
            bool updateTimestamp = !alreadyAppliedTimestamp;
            if (WantAllProfilesCleaned)
            {
                return _profileManager.CleanAll(updateTimestamp);
            }
            else
            {
                // A null result from Clean becomes an empty sequence, so callers that set up
                // profiles always get a non-null sequence.
                var singleClean = _profileManager.Clean(_profileName, updateTimestamp);
                if(singleClean != null)
                {
                    return Enumerable.Repeat(singleClean, 1);
                }
                else
                {
                    return Enumerable.Empty<PlayerProfileCleanResult>();
                }
            }
        }
    }

    /// <summary>
    /// Either property can be null when the matching part of the cleaner was not set up.
    /// </summary>
    internal class SettingsCleanResult
    {
        public SettingsCleanResult(DeviceCleanResult deviceResult, IEnumerable<PlayerProfileCleanResult> profileResult)
        {
            DeviceResult = deviceResult;
            ProfileResult = profileResult;
        }

        public DeviceCleanResult DeviceResult { get; }
        public IEnumerable<PlayerProfileCleanResult> ProfileResult { get; }
    }
}
