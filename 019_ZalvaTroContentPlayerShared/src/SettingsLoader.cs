/*
 * Loads device and per-profile settings and status from XML files, filling gaps from
 * SignageServerSettings.xml and Status.xml. Those two are read lazily through properties and
 * cached for each instance. LoadDeviceSettings and LoadProfiles each prefer a saved file. When it
 * is missing or FromFile yields null, they build a new object seeded from those two sources and
 * mark status objects dirty; objects read from disk are marked clean. LoadDeviceSettings also
 * stamps the version, host name and MAC address onto the device status.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalvaTro.ContentPlayerShared
{
    public class SettingsLoader
    {
        public SettingsLoader()
        {
        }

        // SignageServerSettings.xml

        private bool _triedSignageServerSettings;
        /// <summary>
        /// Loaded at most once: the flag is set before reading, so a missing file or a failed parse
        /// leaves null for every later read on this instance, with no retry.
        /// </summary>
        private SignageServerSettings _signageServerSettings;
        public SignageServerSettings SignageServerSettings
        {
            get
            {
                if (!_triedSignageServerSettings)
                {
                    _triedSignageServerSettings = true;

                    try
                    {
                        var path = Path.Combine(Paths.LocalSettingsPath, "SignageServerSettings.xml");
                        if (File.Exists(path))
                        {
                            using (var stream = File.OpenRead(path))
                                _signageServerSettings = new XmlSerializer<SignageServerSettings>().FromStream(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error loading SignageServerSettings.", ex);
                    }
                }

                return _signageServerSettings;
            }
        }

        // Status.xml

        private bool _triedSignageStatus;
        private SignageStatus _signageStatus;
        /// <summary>
        /// Follows the same load-once rule as SignageServerSettings but reads Status.xml from the
        /// content player root instead of the settings folder.
        /// </summary>
        public SignageStatus SignageStatus
        {
            get
            {
                if (!_triedSignageStatus)
                {
                    _triedSignageStatus = true;

                    try
                    {
                        var path = Path.Combine(Paths.LocalContentPlayerRoot, "Status.xml");
                        if (File.Exists(path))
                        {
                            using (var stream = File.OpenRead(path))
                                _signageStatus = new XmlSerializer<SignageStatus>().FromStream(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error loading SignageStatus.", ex);
                    }
                }

                return _signageStatus;
            }
        }

        /// <summary>
        /// On normal return both out parameters are set, and neither is null.
        /// </summary>
        public void LoadDeviceSettings(out DeviceSettings deviceSettings, out DeviceStatus deviceStatus)
        {
            string deviceSettingsPath = Path.Combine(Paths.LocalContentPlayerRoot, "DeviceSettings.xml");
            deviceSettings = null;
            if (File.Exists(deviceSettingsPath))
            {
                // Empty settings xml files can be produced at startup.
                // Creating a backup of this file when we notice problems was the logical solution.
                string backupPath = Path.Combine(Paths.BackupPath, "DeviceSettings.xml");
                // A null result from FromFile falls through to building new settings below, the
                // same as a missing file.
                deviceSettings = new XmlSerializer<DeviceSettings>().FromFile(deviceSettingsPath, backupPath);
            }
            if (deviceSettings == null)
            {
                deviceSettings = new DeviceSettings();
                // Both sources are optional; each one that is present is copied onto the new
                // settings, server settings first and then status.
                SignageServerSettings?.AssignTo(deviceSettings);

                SignageStatus?.AssignTo(deviceSettings);
            }
            else
            {
                // Only settings read from disk are marked clean; newly built ones keep whatever
                // state the constructor gives them.
                deviceSettings.Clean();
            }

            var deviceStatusPath = Path.Combine(Paths.LocalContentPlayerRoot, "DeviceStatus.xml");
            deviceStatus = null;
            if (File.Exists(deviceStatusPath))
            {
                // Unlike the settings, no backup path is passed for the status file.
                deviceStatus = new XmlSerializer<DeviceStatus>().FromFile(deviceStatusPath, null);
            }

            if (deviceStatus == null)
            {
                deviceStatus = new DeviceStatus();
                var signageServerSettings = SignageServerSettings;
                if (signageServerSettings != null)
                    deviceStatus.Assign(signageServerSettings);
                var signageStatus = SignageStatus;
                if (signageStatus != null)
                    deviceStatus.Assign(signageStatus);
                deviceStatus.MarkDirty();
            }
            else
            {
                deviceStatus.MarkClean();
            }

            try // networking might not be loaded/enabled
            {
                deviceStatus.Version = "6.4.2.15238";

                deviceStatus.HostName = System.Net.Dns.GetHostName();
                // The resolved entry is discarded; the lookup only serves to throw when the host
                // name cannot be resolved, which skips the MAC address but keeps the Version and
                // HostName already set.
                System.Net.Dns.GetHostEntry(deviceStatus.HostName);

                deviceStatus.MacAddress = Net.GetMacAddress();
            }
            catch (Exception ex)
            {
            	Logger.Error("Error getting network information.", ex);
            }
        }

        private string LocalProfilePath(string profileName)
        {
            // Paths are built from the massaged profile name, so they can differ from the
            // directory that LoadProfiles enumerated, while the dictionary key stays the raw name.
            return Path.Combine(Paths.LocalProfileRoot, Paths.MassageProfileName(profileName));
        }

        private string ProfileSettingsPath(string profileName)
        {
            return Path.Combine(LocalProfilePath(profileName), "ProfileSettings.xml");
        }

        private string ProfileStatusPath(string profileName)
        {
            return Path.Combine(LocalProfilePath(profileName), "ProfileStatus.xml");
        }

        // only called at startup, not thread safe
        public Dictionary<string, PlayerProfile> LoadProfiles()
        {
            var result = new Dictionary<string, PlayerProfile>();
            // Each subdirectory of the profile root becomes one profile, keyed by its directory
            // name.
            var playerProfileDirs = Directory.GetDirectories(Paths.LocalProfileRoot);

            foreach (var dir in playerProfileDirs)
            {
                var profileName = Path.GetFileName(dir);
                var isDefaultProfile = Paths.IsDefaultProfile(profileName);
                var profile = new PlayerProfile();
                
                // PROFILE SETTINGS

                var settingsPath = ProfileSettingsPath(profileName);
                var loadedProfileSettings = false;
                if (File.Exists(settingsPath))
                {
                    // The backup name is the bare file name "ProfileSettings.bak", with no
                    // directory part.
                    string settingsPathForBackup = Path.GetFileNameWithoutExtension(settingsPath) + ".bak";
                    ProfileSettings settingsFromXml = new XmlSerializer<ProfileSettings>().FromFile(settingsPath, settingsPathForBackup);
                    if (settingsFromXml != null)
                    {
                        profile.Settings.Assign(settingsFromXml);
                        loadedProfileSettings = true;
                    }
                }

                // Reached when the file is missing or FromFile returns null; only the default
                // profile is seeded, from Status first and then server settings, and other
                // profiles keep the PlayerProfile defaults.
                if (!loadedProfileSettings)
                {
                    Logger.Warn("No profile settings file for profile \"" + profileName + "\". Creating default.");
                    if (isDefaultProfile)
                    {
                        // Make "Default" behave like the former default hard-coded profile
                        SignageStatus?.AssignTo(profile.Settings);
                        SignageServerSettings?.AssignTo(profile.Settings);
                    }
                }
                else
                {
                    profile.Settings.Clean();
                }

                // The default profile is stored with a null ProfileName; all others keep their
                // directory name.
                profile.Settings.ProfileName = isDefaultProfile ? null : profileName;

                // PROFILE STATUS

                var statusPath = ProfileStatusPath(profileName);
                var loadedProfileStatus = false;
                if (File.Exists(statusPath))
                {
                    ProfileStatus statusFromXml = new XmlSerializer<ProfileStatus>().FromFile(statusPath, null);
                    if (statusFromXml != null)
                    {
                        profile.Status.Assign(statusFromXml);
                        loadedProfileStatus = true;
                    }
                }

                // Missing status is seeded only for the default profile but is marked dirty in
                // every case; status read from disk is marked clean.
                if (!loadedProfileStatus)
                {
                    Logger.Warn("No profile status file for profile \"" + profileName + "\". Creating default.");
                    if (isDefaultProfile)
                    {
                        // Initial status for "Default" profile is whatever the player process was asked for before
                        var signageStatus = SignageStatus;
                        if (signageStatus != null)
                            profile.Status.Assign(signageStatus);
                    }
                    profile.Status.MarkDirty();
                } else {
                    profile.Status.MarkClean();
                }

                result[profileName] = profile;
            }

            return result;
        }

    }
}
