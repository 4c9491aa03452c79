/*
 * Prepares the per-user configuration files and Settings.Default. EnsureValidConfigurationFile
 * renames unreadable or mismatched user.config files to timestamped .bak copies so later opens
 * load defaults; the migration methods copy a user.config from an older version folder or from
 * earlier settings folders when the current location has none. Several methods are one-shot, each
 * guarded by a boolean setting (CallUpgrade, MigrateSettings, ApplyDefaultConnection,
 * MigrateCustomColors, ShowFeaturesInitialized) that it clears after running; these changes stay
 * in memory, since no method here calls Save. EnsureEntropy keeps one stored entropy value for the
 * encryptor.
 */
namespace ContentManager.UI.Settings
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using static Logging;
    using Opening;
    using Properties;
    using Util;
    using global::ZalvaTro.Base;

    public static class SettingsInitializer
    {
        /// <summary>
        /// Relative folder names of earlier settings locations, combined with an application-data
        /// root in CheckPreviousSettingsLocation and matched against the current roaming path in
        /// MigrateUserSettings.
        /// </summary>
        private const string Default510SettingsFolder = @"DrateNia,_L\ContentManagerClient.exe_Url_1bbrpq2qdf43cmgb40adzglhyo3baico";
        private const string Default516SettingsFolder = @"DrateNia,_L\ContentManagerClient.exe_Url_tgsnauzpjfquxzbthdq4ovqkwkjgtnmr";

        public static void EnsureValidConfigurationFile()
        {
            Configuration? roamingConfig = null;

            try
            {
                // A ConfigurationErrorsException here leaves roamingConfig null, which the check
                // below treats like a missing roaming file.
                roamingConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);
            }
            catch (ConfigurationErrorsException ex)
            {
                // The Ticks suffix gives each backup a distinct name, so repeated moves of the
                // same file do not collide.
                var filenewPath = $"{ex.Filename}.{DateTime.Now.Ticks}.bak";
                Logger.WarnFormat("Moving a corrupt roaming user.config file to {0}. Settings will be reset to default values.", filenewPath);
                File.Move(ex.Filename, filenewPath);
            }
            try
            {
                // A corrupt file met while opening at this level surfaces as
                // ConfigurationErrorsException and is moved aside by the catch below.
                Configuration? localConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                // A local file is kept only beside a readable roaming file; otherwise it is moved
                // so both levels start from defaults.
                if (localConfig.HasFile && (roamingConfig == null || !roamingConfig.HasFile))
                {
                    var filenewPath = $"{localConfig.FilePath}.{DateTime.Now.Ticks}.bak";
                    Logger.WarnFormat("Moving a mismatched local user.config file to {0}. Settings will be reset to default values.", filenewPath);
                    File.Move(localConfig.FilePath, filenewPath);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                var filenewPath = $"{ex.Filename}.{DateTime.Now.Ticks}.bak";
                Logger.WarnFormat("Moving a corrupt user.config file to {0}. Settings will be reset to default values.", filenewPath);
                File.Move(ex.Filename, filenewPath);
            }
        }

        public static void LoadAppSettings()
        {
            ApplicationSettings.LoadSettingsCollection(ConfigurationManager.AppSettings);
        }

        public static void UpgradeSettings()
        {
            var settings = CurrentSettings;
            // Upgrade runs only while CallUpgrade is set, and clears it so the earlier version's
            // values are copied once.
            if (settings.CallUpgrade)
            {
                settings.Upgrade();
                settings.CallUpgrade = false;
            }
        }

        public static void MigrateUserSettingsLocalToRoaming()
        {
            var roamingConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);
            if (roamingConfig.HasFile)
            {
                return;
            }
            var roamingConfigPath = Path.GetDirectoryName(roamingConfig.FilePath);
            var roamingFolder = Path.GetDirectoryName(roamingConfigPath); //strip the version folder
            // Migration runs only when the folder above the version folder is missing entirely; if
            // it exists at all, nothing is copied.
            if (!Directory.Exists(roamingFolder))
            {
                try
                {
                    var localConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    // The two GetDirectoryName calls strip the file name and the version folder,
                    // giving the local folder that holds one subfolder per version.
                    var localFolder = Path.GetDirectoryName(Path.GetDirectoryName(localConfig.FilePath));
                    // The current version is parsed from the roaming version folder's name; a name
                    // that is not a version throws and ends in the catch below.
                    if (Directory.Exists(localFolder))
                    {
                        //If the current installed version being run has no user.config files, we attempt to find the latest ones from a previous version and use those.
                        var currentVersion = new Version(Path.GetFileName(roamingConfigPath));

                        Version? configVersion = null;
                        string? configFolder = null;
                        foreach (var dir in Directory.GetDirectories(localFolder))
                        {
                            var name = Path.GetFileName(dir);
                            Version ver;
                            try
                            {
                                //if this is lower than the current version we're running
                                ver = new Version(name);
                                if(ver >= currentVersion) continue;
                            }
                            catch
                            {
                                continue;
                            }
                            //compare everything for the greatest version
                            if (configVersion == null || configVersion < ver)
                            {
                                configVersion = ver;
                                configFolder = dir;
                            }
                        }
                        if (configFolder == null)
                        {
                            return;
                        }

                        var localConfigPath = Path.Combine(configFolder, Path.GetFileName(localConfig.FilePath)); //input file
                        // The copy lands inside the roaming folder under the older version's
                        // folder name, not the current version, with the roaming file name.
                        var roamingConfigInput = Path.Combine(roamingFolder, Path.GetFileName(configFolder), Path.GetFileName(roamingConfig.FilePath)); //output file
                        if (!Directory.Exists(Path.GetDirectoryName(roamingConfigInput)))//maybe create the new roaming folder location
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(roamingConfigInput)!);
                        }
                        // File.Copy does not overwrite; any failure here is logged by the catch
                        // below and not rethrown.
                        File.Copy(localConfigPath, roamingConfigInput);//copy the file to the new location
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("An error occurred migrating user settings from local to roaming profiles.", ex);
                }
            }
        }

        public static void MigrateUserSettings()
        {
            try
            {
                var settings = Settings.Default;
                if (settings.MigrateSettings)
                {
                    // The flag is cleared before any file work, so a failure below still leaves
                    // migration marked as done.
                    settings.MigrateSettings = false;

                    var roamingUserSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);
                    var localUserSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                    // Skipped when the current roaming path already contains either earlier folder
                    // name.
                    if ((roamingUserSettings.FilePath.Contains(Default510SettingsFolder) == false) && (roamingUserSettings.FilePath.Contains(Default516SettingsFolder) == false))
                    {
                        // Each level is migrated separately and only when it has no file, using
                        // its matching application-data root.
                        if (!roamingUserSettings.HasFile)
                        {
                            var roamingUserPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            Migrate(roamingUserSettings, roamingUserPath);
                        }

                        if (!localUserSettings.HasFile)
                        {
                            var localUserPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            Migrate(localUserSettings, localUserPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("An error occurred migrating user settings from the x86 default folder installation.", ex);
            }
        }

        /// <summary>
        /// Returns the first existing earlier folder under basePath, preferring
        /// Default516SettingsFolder over Default510SettingsFolder when both exist, or null when
        /// neither does.
        /// </summary>
        private static string? CheckPreviousSettingsLocation(string basePath)
        {
            var path510 = Path.Combine(basePath, Default510SettingsFolder);
            var path516 = Path.Combine(basePath, Default516SettingsFolder);
            string? rtn = null;

            if (Directory.Exists(path516))
            {
                rtn = path516;
            }

            if (rtn == null && Directory.Exists(path510))
            {
                rtn = path510;
            }

            return rtn;
        }

        private static void Migrate(Configuration configuration, string basePath)
        {
            var settingsPath = CheckPreviousSettingsLocation(basePath);

            if (settingsPath != null)
            {
                Logger.Info("Migrating settings from " + settingsPath + " to " + configuration.FilePath);

                var maxVersion = Directory.GetDirectories(settingsPath, "*.*.*.*")
                    .Select(dir => dir.Remove(0, settingsPath.Length + 1))
                    .Select(d => Version.Parse(d))
                    .Max();
                var path = Path.Combine(settingsPath, maxVersion.ToString(), "user.config");

                // Copies only when the newest version folder holds a user.config; the destination
                // has no file, since MigrateUserSettings calls this only for levels whose HasFile
                // is false.
                if (File.Exists(path))
                {
                    IO.EnsureDirectoryExists(Path.GetDirectoryName(configuration.FilePath));
                    File.Copy(path, configuration.FilePath);
                }
            }
        }

        public static void SetDefaultConnectionFromAppSettings()
        {
            var settings = CurrentSettings;
            Logger.DebugFormat("SetDefaultConnectionFromAppSettings ApplyDefaultConnection={0}", settings.ApplyDefaultConnection);
            // Runs once: ApplyDefaultConnection is cleared at the end whether or not a connection
            // was applied.
            if (settings.ApplyDefaultConnection)
            {
                var connectionPathInfo = ApplicationSettings.RetrieveSetting("ConnectionPathInfo");
                var connectionPath = ApplicationSettings.RetrieveSetting("ConnectionPath");
                var connectionStorageType = ApplicationSettings.RetrieveSetting("ConnectionStorageType");
                var remoteConnectionName = ApplicationSettings.RetrieveSetting("RemoteConnectionName");
                var connectionCompany = ApplicationSettings.RetrieveSetting("ConnectionCompanyId");
                Guid companyId = Guid.Empty;

                //If they don't specify the pathInfo, but do specify the full connection path, create a local connection
                if (string.IsNullOrWhiteSpace(connectionPathInfo) && !string.IsNullOrWhiteSpace(connectionPath))
                {
                    // A full ConnectionPath is used only when ConnectionPathInfo is blank, and is
                    // converted to a path info value.
                    connectionPathInfo = global::ZALVATRO.CmCpWebShared.ConnectionInfo.PathToPathInfo(connectionPath);
                }

                if (!string.IsNullOrWhiteSpace(connectionPathInfo))
                {
                    // Storage defaults to Filesystem and is replaced only by a successfully parsed
                    // ConnectionStorageType.
                    var connection = new global::ZALVATRO.CmCpWebShared.ConnectionInfo
                    {
                        PathInfo = connectionPathInfo,
                        RemoteConnectionName = remoteConnectionName,
                        StorageType = global::ZALVATRO.CmCpWebShared.StorageType.Filesystem
                    };
                    var validateSettings = true;
                    // An unparseable company id only logs; TryParse leaves companyId as
                    // Guid.Empty, so the connection is still applied with no company.
                    if (!string.IsNullOrWhiteSpace(connectionCompany) && !Guid.TryParse(connectionCompany, out companyId))
                    {
                        Logger.WarnFormat("Unable to parse ConnectionCompanyId value '{0}' from appSettings - using blank company.", connectionCompany);
                    }
                    if (!string.IsNullOrWhiteSpace(connectionStorageType))
                    {
                        global::ZALVATRO.CmCpWebShared.StorageType storageType;
                        if (Enum.TryParse(connectionStorageType, out storageType))
                        {
                            connection.StorageType = storageType;
                        }
                        else
                        {
                            Logger.WarnFormat("Unable to parse ConnectionStorageType value '{0}' from appSettings.", connectionStorageType);
                            // Unlike a bad company id, a bad storage type stops the default
                            // connection from being set.
                            validateSettings = false;
                        }
                    }
                    if (validateSettings)
                    {
                        Logger.InfoFormat("Using default connection '{0}' and companyId '{1}' from appSettings", connection, companyId);
                        // Guid.Empty is never added to RecentCompanyIds.
                        if (companyId != Guid.Empty)
                        {
                            connection.RecentCompanyIds.Add(companyId);
                        }
                        ConnectionManager.SetDefaultConnection(connection, companyId);
                    }
                }
                settings.ApplyDefaultConnection = false;
            }
        }

        public static void MigrateCustomColors()
        {
            var settings = CurrentSettings;
            Logger.DebugFormat("SetDefaultConnectionFromAppSettings MigrateCustomColors={0}", settings.MigrateCustomColors);
            // Runs only when old CustomColors exist; if CustomColors is null the flag stays set.
            if (settings.MigrateCustomColors && settings.CustomColors != null)
            {
                var colors = new System.Collections.Generic.List<uint>();
                foreach (int oldColor in settings.CustomColors)
                {
                    // Entries equal to 0xffffff are dropped, and the others get their top byte set
                    // to 0xff: 0x00123456 becomes 0xFF123456.
                    if (oldColor != 0xffffff)
                    {
                        uint color = (uint) (0xff000000 | oldColor);
                        colors.Add(color);
                    }
                }
                // CustomColors46 is replaced wholesale; the old CustomColors values are left as
                // they are.
                settings.CustomColors46 = colors.ToArray();
                settings.MigrateCustomColors = false;
            }
        }

        public static void InitializeShowFeatures()
        {
            var settings = CurrentSettings;
            if (!settings.ShowFeaturesInitialized)
            {
                var roamingConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);
                settings.ShowFeaturesInitialized = true;
                // ShowNetworkMonitor reflects only whether a roaming user.config existed at this
                // moment; later changes to that file do not re-run this.
                settings.ShowNetworkMonitor = roamingConfig?.HasFile ?? false;
                // Connection options are shown only when some connection is not Filesystem; with
                // null or no connections they are hidden.
                settings.ShowAllConnectionOptions = settings.Connections != null &&
                                                    settings.Connections.Any(x => x.StorageType != global::ZALVATRO.CmCpWebShared.StorageType.Filesystem);
            }
        }

        /// <summary>
        /// Returns the same bytes on every call once stored: a blank or whitespace Entropy gets 16
        /// bytes from encryptor.CreateEntropy, stored as Base64, and later calls decode that
        /// string.
        /// </summary>
        public static byte[] EnsureEntropy(Utilities.DpapiEncryptor encryptor)
        {
            var str = Settings.Default.Entropy;
            byte[] entropy;
            if (string.IsNullOrWhiteSpace(str))
            {
                entropy = encryptor.CreateEntropy(16);
                Settings.Default.Entropy = Convert.ToBase64String(entropy);
            }
            else
            {
                // A stored value that is not valid Base64 makes FromBase64String throw
                // FormatException.
                entropy = Convert.FromBase64String(str);
            }
            return entropy;
        }

        private static Settings CurrentSettings
        {
            get { return Settings.Default; }
        }
    }
}
