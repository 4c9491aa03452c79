/*
 * Runs the background side of a content player. The constructor loads the saved device settings
 * and status into the shared DeviceSettings and DeviceStatus objects and builds the download,
 * deployment, license, profile and upload managers. Start then applies those settings, wires
 * events, opens the named-pipe channels and starts a one-second coarse timer whose tick drives
 * scheduled reboots, override expiry, deployment checks, display power, update checks and uploads.
 * Changes to settings and status go through CleanSettings, which persists dirty values and
 * notifies the player listeners and the cloud shadow. Start must follow construction, and Dispose
 * ends with a final save of device and profile state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ContentManager.DataModel;
using ContentManager.DataModel.Progressive;
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZALVATRO.MQTTnet;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.Download;
using ZalvaTro.GenericMonitorControl;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Owns one DeviceSettings and one DeviceStatus instance, which are never replaced: loaded
    /// values are assigned into them, and every manager gets the same references. They are changed
    /// from event handlers, the timer callback and background tasks. Only _listeners and
    /// _progressiveData are guarded by locks.
    /// </summary>
    public class MainTask : IListenerRequestor, IDisposable
    {
        /// <summary>
        /// Field and auto-property initializers run before this body. As a result, DeviceSettings,
        /// DeviceStatus, DeploymentConfigurationManager, DeploymentStatusManager and
        /// ServiceStartUtcTime already exist when the managers below are built from them. The
        /// managers are built here, but nothing is subscribed or started until Start runs.
        /// </summary>
        public MainTask(IMainTaskHelper helper)
        {
            _helper = helper;
            Logging.LogAdmin("Starting service, version " + PlayerVersion + " at " + DateTime.Now + " using " + System.Globalization.CultureInfo.CurrentCulture.EnglishName + ".");
            // The result is kept until after the saved settings are loaded.
            // InitializeHasMigrated53 therefore runs against the persisted values rather than the
            // defaults.
            bool hasInitializedCustomSettings = InstallationUtilities.InitializeCustomSettings();
            _settingsLoader = new SettingsLoader();
            _settingsLoader.LoadDeviceSettings(out DeviceSettings loadedSettings, out DeviceStatus loadedStatus);
            // AssignAndInheritDirty copies into the existing instance rather than replacing it,
            // because the property is get-only. If nothing was loaded, the defaults from the
            // initializer stay.
            if (loadedSettings != null)
            {
                DeviceSettings.AssignAndInheritDirty(loadedSettings);
            }
            if (loadedStatus != null)
            {
                DeviceStatus.AssignAndInheritDirty(loadedStatus);
            }

            if (!hasInitializedCustomSettings)
            {
                InstallationUtilities.InitializeHasMigrated53(DeviceSettings);
            }
            // Must come after loading, because it parses DeviceSettings.LogLevel. Running it
            // earlier would apply the default level instead of the saved one.
            ConfigureLogLevel();

            _logFileProcessor = new LogFileProcessor(this);

            // A single HttpClientFactory is shared by the cloud client registry, the download
            // layers, the license manager and the upload manager.
            var httpClientFactory = new UtilWebApiClient.HttpClientFactory();
            ZALVATRO.CloudClient.CloudClientFactory.RegisterHttpClientFactory(httpClientFactory);

            _downloadService = new PlayerCache.DownloadService(
                0,
                Paths.LocalDeploymentManagerCache,
                new WindowsFilePermissionsHandler(),
                new ZalvaTro.Download.Layers.LayerFactory(httpClientFactory),
                new DbConnectionFactory(),
                httpClientFactory);

            // Receives the shared configuration and status managers and ServiceStartUtcTime, which
            // was fixed when this object was constructed.
            DeploymentManager = new ServiceDeploymentManager(DeploymentConfigurationManager, DeploymentStatusManager, _downloadService, ServiceStartUtcTime);

            _profileManager = new PlayerProfileManager();

            _licenseManager = new ServiceLicenseManager(this, helper.CreateCertRepo(), _logFileProcessor, _downloadService, ServiceStartUtcTime, httpClientFactory);
            // A fingerprint update is requested when no saved status exists, when the saved status
            // has no Version, or when its Version differs from the fixed string compared below.
            // Only a saved version equal to that string skips the update.
            if (loadedStatus == null || loadedStatus.Version == null)
            {
                _licenseManager.TriggerFingerprintUpdate();
            }
            else if (loadedStatus.Version != null && loadedStatus.Version != "6.4.2.15238")
            {
                _licenseManager.TriggerFingerprintUpdate();
            }

            // Gets the same DeviceSettings and DeviceStatus references, so uploads see every later
            // change without any copying.
            _zalvatroServicesUploadManager = new ZalvatroServicesUploadManager(DeviceSettings, DeviceStatus, _profileManager, DeploymentConfigurationManager, _logFileProcessor, httpClientFactory);

            // The display control is created here, but its events are only hooked in Start, and
            // its first settings update runs there too.
            DisplayControl = new Rs232DisplayControl();
        }

        internal ServiceDeploymentManager DeploymentManager { get; }
        /// <summary>
        /// These profile accessors all pass straight through to _profileManager. They are the way
        /// other service classes reach profile state.
        /// </summary>
        internal PlayerProfile ProfileFor(string profileName) => _profileManager.ProfileFor(profileName);
        internal ProfileSettings ProfileSettingsFor(string profileName) => _profileManager.SettingsFor(profileName);
        internal ProfileStatus ProfileStatusFor(string profileName) => _profileManager.StatusFor(profileName);
        internal PlayerProfile DefaultProfile => _profileManager.DefaultProfile;
        internal ProfileSettings DefaultProfileSettings => _profileManager.DefaultSettings;
        internal ProfileStatus DefaultProfileStatus => _profileManager.DefaultStatus;
        internal IEnumerable<KeyValuePair<string, PlayerProfile>> AllProfiles => _profileManager.AllProfiles;
        internal IEnumerable<KeyValuePair<string, PlayerProfile>> MatchProfile(string expr) => _profileManager.MatchProfile(expr);
        internal void SetProfile(string profileName, ProfileSettings newSettings, ProfileStatus newStatus,
            bool inheritDirty, out bool didOverride) => _profileManager.SetProfile(
                profileName, newSettings, newStatus, inheritDirty, out didOverride);


        /// <summary>
        /// The order of steps matters. The IP list is filled and the update working directory
        /// cleared before WriteDeviceStatus, so the first write includes both. Proxy and
        /// device-management settings are applied before any manager goes online. The migration and
        /// hardware checks may write settings again. The timer starts only after the deployment,
        /// profile and license managers are ready.
        /// </summary>
        public void Start()
        {
            DeviceStatus.IpAddress = Net.GetIpAddressList();
            // NetworkAddressChanged is a static event, so it must be removed again in Dispose, or
            // this instance stays reachable.
            NetworkChange.NetworkAddressChanged += NetworkAddressChangedCallback;

            CleanUpSoftwareUpdateWorkingDirectory();

            WriteDeviceSettings();
            WriteDeviceStatus();
            ZalvatroCloudUtils.RegisterWhitelist(DeviceSettings);
            ConfigureProxy();
            ConfigureDeviceManagementSettings();
            PermissionsManager.EnsurePlayerDirectoriesExist();
            Check53Migration();
            CheckForProblematicHardware();

            // Hooked before InitializeDeploymentManager. Any progress or error raised that early
            // is sent to an empty listener list, because the pipes are only created further down.
            DeploymentStatusManager.Progress += DeploymentStatusManager_Progress;
            DeploymentStatusManager.Error += DeploymentStatusManager_Error;
            InitializeDeploymentManager();

            InitializeProfileManager();

            _zalvatroServicesUploadManager.CleanDeviceRequested += ZalvatroSvcsUploader_CleanDeviceRequested;
            _zalvatroServicesUploadManager.MessageBroadcastRequested += ZalvatroSvcsUploader_MessageBroadcastRequested;

            _licenseManager.Initialize();

            // From this point Timer_Elapsed can fire, and it may reboot the machine on its first
            // tick if the reboot time falls in it.
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();

            ConfigureProcessMemoryMonitor();

            ConfigurePlayerRestarter();

            // A pipe setup failure is logged and start-up continues. The service then runs without
            // the player channel.
            try
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Starting server pipe listener.");
                }
                _ipcMessageReceiver.RequestReceived += IpcMessageReceiver_RequestReceived;
                _ipcMessageReceiver.Open();
                // Creates the two permanent outgoing listeners. IsAlwaysListening stops
                // RemoveListener from ever dropping them. The returned senders are not needed
                // here.
                _ = FindOrCreateListener(PipeNames.ContentPlayerServerPipeName(null));
                _ = FindOrCreateListener(PipeNames.ContentPlayerMonitorServerPipeName);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error initializing server pipe. Service will continue anyway.", e);
            }

            // The events are subscribed before InitializeMonitorControl. A DisplayInfoChanged
            // raised by the first display update is therefore copied into the settings.
            DisplayControl.MonitorOpened += DisplayControl_MonitorOpened;
            DisplayControl.DisplayInfoChanged += DisplayControl_DisplayInfoChanged;
            try
            {
                // Only scheduling errors could reach this catch. Failures inside the task are
                // caught and logged within the task's own lambda.
                _ = InitializeMonitorControl();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error initializing monitor control during startup.", e);
            }

            try
            {
                new RelauncherNotifier().Run();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error notifying relauncher.", e);
            }
        }

        /// <summary>
        /// Sets the saved volume and video input on a thread-pool task, so a slow serial exchange
        /// with the display does not hold up Start. The task is not awaited, and any exception
        /// inside it is logged there.
        /// </summary>
        private Task InitializeMonitorControl()
        {
            return Task.Run(() =>
            {
                try
                {
                    UpdateDisplaySettings(updateVolume: true, updateMonitorVideoInput: true);
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error updating display settings during startup.", e);
                }
            });
        }

        /// <summary>
        /// Returns the executing assembly's version as text, or an empty string when the assembly
        /// has no version.
        /// </summary>
        internal static string PlayerVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";

        /// <summary>
        /// The field is cleared before the delete is tried. A directory that cannot be deleted is
        /// therefore not retried on the next start. Delete errors are ignored. Start writes the
        /// cleared status right after this call.
        /// </summary>
        private void CleanUpSoftwareUpdateWorkingDirectory()
        {
            string workingDir = DeviceStatus.SoftwareUpdateWorkingDirectory;
            if (!string.IsNullOrEmpty(workingDir))
            {
                DeviceStatus.SoftwareUpdateWorkingDirectory = null;
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Deleting software update working directory " + workingDir);
                }
                try
                {
                    Directory.Delete(workingDir, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a cleaner for the device part, for one profile, or for both, then runs it and
        /// sends the notifications that were asked for. For example, (false, true, "X", false,
        /// false) only persists profile X and notifies no one.
        /// </summary>
        internal SettingsCleanResult CleanSettings(bool wantCleanDevice, bool wantCleanProfile, string profileName, bool notifyCloud, bool notifyPlayer)
        {
            var cleaner = CreateSettingsCleaner(wantCleanDevice, wantCleanProfile, profileName);
            return ExecuteSettingsCleaner(cleaner, notifyCloud, notifyPlayer);
        }

        /// <summary>
        /// Each part is set only when asked for. A cleaner with neither part still runs, and its
        /// results are then null.
        /// </summary>
        private SettingsCleaner CreateSettingsCleaner(bool wantCleanDevice, bool wantCleanProfile, string profileName)
        {
            var cleaner = new SettingsCleaner();
            if (wantCleanDevice)
            {
                cleaner.SetDevice(DeviceSettings, DeviceStatus);
            }
            if (wantCleanProfile)
            {
                cleaner.SetProfile(_profileManager, profileName);
            }
            return cleaner;
        }

        /// <summary>
        /// Runs the cleaner, then reports what changed. The player gets one
        /// PlayerRequestUpdateSettings holding the whole DeviceSettings only if a device setting
        /// was dirty, the whole DeviceStatus only if the status was dirty, and one ProfileUpdate
        /// for each profile result. The cloud shadow gets the dirty device settings plus the
        /// default profile's dirty settings.
        /// </summary>
        private SettingsCleanResult ExecuteSettingsCleaner(SettingsCleaner cleaner, bool notifyCloud, bool notifyPlayer)
        {
            SettingsCleanResult result = cleaner.Execute();
            // With no device result, this is an empty sequence, so the Any check and the Concat
            // below still work.
            IEnumerable<KeyValuePair<string, object>> allDirty = result.DeviceResult?.DirtySettings ?? Enumerable.Empty<KeyValuePair<string, object>>();
            if (notifyPlayer)
            {
                var deviceSettings = allDirty.Any() ? DeviceSettings : null;
                var deviceStatus = (result.DeviceResult?.WasStatusDirty ?? false) ? DeviceStatus : null;

                // When no profile was cleaned, Profiles stays null. The request is sent even when
                // all three parts are null.
                var profileUpdates = result.ProfileResult?.Select(pr => ProfileUpdateFromProfileCleanResult(pr)).ToArray();
                SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestUpdateSettings
                {
                    DeviceSettings = deviceSettings,
                    DeviceStatus = deviceStatus,
                    Profiles = profileUpdates
                });
            }
            if (notifyCloud)
            {
                IEnumerable<KeyValuePair<string, object>> allUpdatedFields = allDirty;
                // Only the default profile's changes reach the cloud shadow. Dirty settings of any
                // other profile are sent to the player only.
                IEnumerable<KeyValuePair<string, object>> defaultProfileChanges = result.ProfileResult?.FirstOrDefault(
                    (pr) => ContentManager.Util.Paths.IsDefaultProfile(pr.ProfileName))?.DirtySettings;
                if (defaultProfileChanges != null && defaultProfileChanges.Any())
                {
                    allUpdatedFields = allUpdatedFields.Concat(defaultProfileChanges);
                }
                _licenseManager.UpdateShadowIfDirty(allUpdatedFields);
            }
            return result;
        }

        /// <summary>
        /// The profile name is always set. Settings and Status are filled from the profile manager
        /// only when that part was dirty, so the player can tell "unchanged" (null) from "changed".
        /// </summary>
        private ProfileUpdate ProfileUpdateFromProfileCleanResult(PlayerProfileCleanResult pr)
        {
            var profileUpdate = new ProfileUpdate() { ProfileName = pr.ProfileName };
            if (pr.DirtySettings.Any())
            {
                profileUpdate.Settings = _profileManager.SettingsFor(pr.ProfileName);
            }
            if (pr.WasStatusDirty)
            {
                profileUpdate.Status = _profileManager.StatusFor(pr.ProfileName);
            }
            return profileUpdate;
        }

        /// <summary>
        /// Cleans only the device part and always notifies the cloud. Whether the player is told
        /// depends on the argument.
        /// </summary>
        internal void CleanDevice(bool notifyPlayer) => CleanSettings(true, false, null, true, notifyPlayer);

        /// <summary>
        /// Reads the machine's make and model and checks, ignoring case, whether the model contains
        /// the fixed marker text. If reading fails, it logs a warning and reports false, so an
        /// unreadable model never turns the workaround on.
        /// </summary>
        private static bool IsRunningOnNuc11
        {
            get
            {
                try
                {
                    Tuple<string, string> makeAndModel = DeviceManagement.Settings.GetMakeModel();
                    string make = makeAndModel.Item1;
                    string model = makeAndModel.Item2;
                    return model.IndexOf("11th Gen Intel", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                catch (Exception e)
                {
                    Logging.Logger.Warn("Error retrieving make/model.", e);
                    return false;                    
                }
            }
        }

        internal bool IsRunningOnProblematicHardware => _isRunningOnProblematicHardware.Value;

        /// <summary>
        /// The hardware lookup runs at most once per instance, on first read, and the answer is
        /// then cached.
        /// </summary>
        private readonly Lazy<bool> _isRunningOnProblematicHardware = new Lazy<bool>(() => IsRunningOnNuc11);

        /// <summary>
        /// Parses the saved level name ignoring case, so "debug" and "DEBUG" both match. A null or
        /// unknown name throws inside the try, so the previous root level stays.
        /// </summary>
        internal void ConfigureLogLevel()
        {
            try
            {
                Logging.RootLevel = (ZalvaTro.Base.LogLevel)Enum.Parse(typeof(ZalvaTro.Base.LogLevel), DeviceSettings.LogLevel, ignoreCase: true);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error setting log level from device settings.", e);
            }
        }

        /// <summary>
        /// Always passes the settings to ProxySettings. The MQTT client is handled separately: it
        /// gets the proxy address, the split domain and user, the password and a scrubbed bypass
        /// list, or has its proxy cleared when UseProxy is off.
        /// </summary>
        internal void ConfigureProxy()
        {
            ProxySettings.Configure(DeviceSettings);
            if (DeviceSettings.UseProxy)
            {
                var proxyProps = DeviceSettings.ProxyConnectionProperties;
                proxyProps.GetDomainAndUser(out string proxyDomain, out string proxyUsername);
                MqttNetClient.ConfigureProxy(
                    ProxySettings.Address(proxyProps), proxyUsername, proxyProps.Password, proxyDomain,
                    ProxySettings.ScrubbedBypassList(DeviceSettings.ProxyBypassList));
            }
            else
            {
                MqttNetClient.ClearProxy();
            }
        }

        /// <summary>
        /// Copies device settings into the static DeviceManagement settings. A blank software
        /// update URL leaves the current factory as it is rather than resetting it.
        /// </summary>
        internal void ConfigureDeviceManagementSettings()
        {
            string softwareUpdateUrl = DeviceSettings.ZalvatroCloudSoftwareUpdateUrl;
            if (!string.IsNullOrWhiteSpace(softwareUpdateUrl))
            {
                DeviceManagement.Settings.SoftwareUpdateServiceFactory = () => new CustomSoftwareUpdateService(softwareUpdateUrl);
            }

            try
            {
                // TimeSpan.FromSeconds throws for values out of range or NaN. In that case the
                // keep-alive keeps its earlier value and only an error is logged.
                DeviceManagement.Settings.IotKeepAlive = TimeSpan.FromSeconds(DeviceSettings.IotKeepAliveSeconds);
            }
            catch (Exception e)
            {
                Logging.Logger.Error($"Unable to convert {nameof(DeviceSettings.IotKeepAliveSeconds)} to {nameof(TimeSpan)}.", e);
            }
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"MQTT Keep Alive: {DeviceManagement.Settings.IotKeepAlive}");
            }

            // Zero is used when the network is not being watched. Otherwise the configured
            // unavailability threshold becomes the connection timeout.
            DeviceManagement.Settings.ConnectionTimeout = DeviceSettings.WatchNetworkAvailability ?
                DeviceSettings.NetworkUnavailabilityThreshold : TimeSpan.Zero;
        }

        /// <summary>
        /// Makes the memory monitor match the settings: it is created or updated with the current
        /// threshold when watching is on, and stopped and released when it is off.
        /// </summary>
        internal void ConfigureProcessMemoryMonitor()
        {
            if (DeviceSettings.WatchMemoryUsage)
            {
                EnsureProcessMemoryMonitorCreated(DeviceSettings.MemoryUsageThresholdBytes);
            }
            else
            {
                DisposeProcessMemoryMonitor();
            }
        }

        /// <summary>
        /// Reuses an existing monitor, so the handler is attached only once. Threshold type, value
        /// and enabling are applied on every call, so a changed threshold takes effect without
        /// making a new monitor.
        /// </summary>
        private void EnsureProcessMemoryMonitorCreated(ulong thresholdBytes)
        {
            try
            {
                // Works on a local copy of the field, so a Dispose running at the same time cannot
                // set it to null partway through.
                ProcessMemoryMonitor processMemoryMonitor = _processMemoryMonitor;
                if (processMemoryMonitor == null)
                {
                    processMemoryMonitor = _processMemoryMonitor =
                        new ProcessMemoryMonitor(ContentPlayerConstants.ContentPlayerProcessName);
                    processMemoryMonitor.ProcessesPolled += ProcessMemoryMonitor_ProcessesPolled;
                    Logging.LogAdmin("Memory monitor started.");
                }
                processMemoryMonitor.ThresholdType = ProcessMemoryMonitorThresholdType.Absolute;
                processMemoryMonitor.AbsoluteThreshold = thresholdBytes;
                processMemoryMonitor.IsEnabled = true;
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error creating process memory monitor.", e);
            }
        }

        /// <summary>
        /// Runs after each poll. Every process over the threshold has its reason logged, then the
        /// machine is restarted once. For example, two processes over the limit give two log lines
        /// and a single RestartMachine call. A failure here is logged rather than thrown to the
        /// monitor.
        /// </summary>
        private void ProcessMemoryMonitor_ProcessesPolled(object sender, ProcessPollEventArgs e)
        {
            try
            {
                // The Where query is deferred and is enumerated twice below, once by Any and once
                // by the foreach.
                var infosExceedingThreshold = e.Infos.Where(info => info.ExceedsThreshold);
                if (infosExceedingThreshold.Any())
                {
                    foreach (var info in infosExceedingThreshold)
                    {
                        string message = info.WhyExceededMessage;
                        if (!string.IsNullOrEmpty(message))
                        {
                            Logging.Logger.Error(message);
                        }
                    }
                    RestartMachine(PlayerCloseReason.RestartProcessMemoryThreshold);
                }
            }
            catch (Exception e2)
            {
                Logging.Logger.Error("ProcessMemoryMonitor_ThresholdExceeded: error.", e2);
            }
        }

        /// <summary>
        /// The field is cleared first. A later ConfigureProcessMemoryMonitor then builds a fresh
        /// monitor instead of reusing the disposed one.
        /// </summary>
        private void DisposeProcessMemoryMonitor()
        {
            ProcessMemoryMonitor processMemoryMonitor = _processMemoryMonitor;
            _processMemoryMonitor = null;
            if (processMemoryMonitor != null)
            {
                try
                {
                    processMemoryMonitor.ProcessesPolled -= ProcessMemoryMonitor_ProcessesPolled;
                    processMemoryMonitor.Dispose();
                    Logging.LogAdmin("Memory monitor stopped.");
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error disposing of process memory monitor.", e);
                }
            }
        }

        /// <summary>
        /// TimeOfDay uses only the time part of PlayerRestartTime, and Interval uses
        /// PlayerRestartInterval. An unknown recurrence type only logs an error and leaves any
        /// existing restarter running. Turning WantPlayerRestart off disposes the restarter.
        /// </summary>
        internal void ConfigurePlayerRestarter()
        {
            if (DeviceSettings.WantPlayerRestart)
            {
                switch (DeviceSettings.PlayerRestartRecurrenceType)
                {
                    case RecurringTimeType.TimeOfDay:
                        EnsurePlayerRestarterCreated(DeviceSettings.PlayerRestartTime);
                        break;
                    case RecurringTimeType.Interval:
                        EnsurePlayerRestarterCreated(DeviceSettings.PlayerRestartInterval);
                        break;
                    default:
                        Logging.Logger.ErrorFormat("ServiceMain.ConfigurePlayerRestarter: Unexpected RecurringTimeType value \"{0}\".", DeviceSettings.PlayerRestartRecurrenceType);
                        break;
                }
            }
            else
            {
                DisposePlayerRestarter();
            }
        }

        /// <summary>
        /// Raised only by RefreshWebAppBasedOnSettings, with no data. The code that subscribes
        /// decides what the refresh does.
        /// </summary>
        public event EventHandler NeedRefreshWebApp;
        internal void RefreshWebAppBasedOnSettings()
        {
            NeedRefreshWebApp?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only TimeOfDay is taken from restartTime, so its date part has no effect. For example,
        /// 2020-01-01 03:30 and 2030-06-15 03:30 schedule the same restart.
        /// </summary>
        private void EnsurePlayerRestarterCreated(DateTime restartTime)
        {
            try
            {
                PlayerRestarter playerRestarter = EnsurePlayerRestarterCreated();
                playerRestarter.RestartTimeOfDay = restartTime.TimeOfDay;
                playerRestarter.Start();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error creating player restarter.", e);
            }
        }

        private void EnsurePlayerRestarterCreated(TimeSpan restartInterval)
        {
            try
            {
                PlayerRestarter playerRestarter = EnsurePlayerRestarterCreated();
                playerRestarter.RestartInterval = restartInterval;
                playerRestarter.Start();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error creating player restarter.", e);
            }
        }

        /// <summary>
        /// Creates the shared restarter lazily and attaches Restart once. Both overloads above then
        /// set their own property and call Start on the same instance.
        /// </summary>
        private PlayerRestarter EnsurePlayerRestarterCreated()
        {
            PlayerRestarter playerRestarter = _playerRestarter;
            if (playerRestarter == null)
            {
                playerRestarter = _playerRestarter = new PlayerRestarter();
                playerRestarter.Restart += PlayerRestarter_Restart;
            }
            return playerRestarter;
        }

        /// <summary>
        /// A scheduled restart goes to the player over the pipes as a restart request. It does not
        /// reboot the machine.
        /// </summary>
        private void PlayerRestarter_Restart(object sender, EventArgs e)
        {
            SendPlayerRestartRequest("Scheduled restart from player configuration.", PlayerCloseReason.RestartRecurring);
        }

        internal void SendPlayerRestartRequest(string reasonMessage, PlayerCloseReason reason)
        {
            SendRequestToListenersAsync<PlayerResponseSuccess>(
                    new PlayerRequestRestart
                    {
                        ReasonMessage = reasonMessage,
                        Reason = reason
                    });
        }

        /// <summary>
        /// Clears the field before disposing, so a later enable creates a new restarter. Disposal
        /// errors are logged.
        /// </summary>
        private void DisposePlayerRestarter()
        {
            PlayerRestarter playerRestarter = _playerRestarter;
            _playerRestarter = null;
            if (playerRestarter != null)
            {
                try
                {
                    playerRestarter.Restart -= PlayerRestarter_Restart;
                    playerRestarter.Dispose();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error disposing of player restarter.", e);
                }
            }
        }

        /// <summary>
        /// Prepares deployment state on disk and applies optional tuning values from the app
        /// configuration. It then hooks the deployment events, loads the configurations and starts
        /// push-deploy and deploy-to-disk monitoring. On the first run without a settings file,
        /// values from the legacy SignageServerSettings are copied into the new files and
        /// configuration statuses.
        /// </summary>
        private void InitializeDeploymentManager()
        {
            string deploymentSettingsPath = Paths.DeploymentSettingsPath();
            // Recorded before the file is written below. It still marks the first run when the
            // legacy subscription times are copied after RefreshDeploymentConfigurations.
            bool hadDeploymentSettings = File.Exists(deploymentSettingsPath);
            if (!hadDeploymentSettings)
            {
                var deploymentSettings = new DeploymentSettings();
                SignageServerSettings settings = _settingsLoader.SignageServerSettings;
                if (settings != null)
                {
                    deploymentSettings.Assign(settings);
                }
                // The new settings file is written together with a backup path.
                new XmlSerializer<DeploymentSettings>().ToFile(deploymentSettings, deploymentSettingsPath, Paths.DeploymentSettingsBackupPath());
            }
            if (!File.Exists(Paths.DeploymentStatusPath()))
            {
                var serializer = new XmlSerializer<DeploymentStatus>();
                // An older status file in the local settings folder is used as the starting point
                // when present. If it cannot be read, an error is logged and a new
                // DeploymentStatus is used instead.
                string pre45Path = Path.Combine(Paths.LocalSettingsPath, "DeploymentStatus.xml");
                DeploymentStatus deploymentStatus = null;
                if (File.Exists(pre45Path))
                {
                    try
                    {
                        deploymentStatus = serializer.FromFile(pre45Path);
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("Error deserializing version 4.6 DeploymentStatus.xml.", e);
                    }
                }
                if (deploymentStatus == null)
                {
                    deploymentStatus = new DeploymentStatus();
                }
                SignageServerSettings settings = _settingsLoader.SignageServerSettings;
                if (settings != null)
                {
                    deploymentStatus.Assign(settings);
                }
                serializer.ToFile(deploymentStatus, Paths.DeploymentStatusPath());
            }
            // A missing or blank key quietly keeps the manager's default. A value that does not
            // parse logs a warning. double.TryParse uses the current culture, so "30" gives 30
            // seconds, and the decimal separator follows the machine's culture.
            string deploymentTimeout = System.Configuration.ConfigurationManager.AppSettings["DeploymentTimeoutSecs"];
            if (!string.IsNullOrWhiteSpace(deploymentTimeout))
            {
                if (double.TryParse(deploymentTimeout, out double v))
                {
                    DeploymentManager.Timeout = TimeSpan.FromSeconds(v);
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"DeploymentManager timeout: {DeploymentManager.Timeout}");
                    }
                }
                else
                {
                    Logging.Logger.Warn("Configuration error: \"DeploymentTimeoutSecs\" was not a valid duration. Using default value.");
                }
            }
            string preferredChunkTransferDuration = System.Configuration.ConfigurationManager.AppSettings["DeploymentPreferredChunkTransferDurationSecs"];
            if (!string.IsNullOrWhiteSpace(preferredChunkTransferDuration))
            {
                if (double.TryParse(preferredChunkTransferDuration, out double v))
                {
                    DeploymentManager.PreferredChunkTransferDuration = TimeSpan.FromSeconds(v);
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"DeploymentManager preferred chunk transfer duration: {DeploymentManager.PreferredChunkTransferDuration}");
                    }
                }
                else
                {
                    Logging.Logger.Warn("Configuration error: \"DeploymentPreferredChunkTransferDurationSecs\" was not a valid duration. Using default value.");
                }
            }

            // Integer keys follow the same pattern: blank means the default is kept, and an
            // unparsable value logs a warning and keeps the default.
            string initialChunkSize = System.Configuration.ConfigurationManager.AppSettings["DeploymentInitialChunkSize"];
            if (!string.IsNullOrWhiteSpace(initialChunkSize))
            {
                if (int.TryParse(initialChunkSize, out int v))
                {
                    DeploymentManager.InitialChunkSize = v;
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"DeploymentManager initial chunk size: {DeploymentManager.InitialChunkSize}");
                    }
                }
                else
                {
                    Logging.Logger.Warn("Configuration error: \"DeploymentInitialChunkSize\" was not a valid value. Using default value.");
                }
            }

            string chunkSizeSampleInterval = System.Configuration.ConfigurationManager.AppSettings["DeploymentChunkSampleInterval"];
            if (!string.IsNullOrWhiteSpace(chunkSizeSampleInterval))
            {
                if (int.TryParse(chunkSizeSampleInterval, out int v))
                {
                    DeploymentManager.ChunkSizeSampleInterval = v;
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"DeploymentManager chunk size sample interval: {DeploymentManager.ChunkSizeSampleInterval}");
                    }
                }
                else
                {
                    Logging.Logger.Warn("Configuration error: \"DeploymentChunkSampleInterval\" was not a valid value. Using default value.");
                }
            }

            // The events are hooked before RefreshDeploymentConfigurations, so any of them raised
            // during that refresh reach their handlers.
            DeploymentManager.CheckCompleted += DeploymentManager_CheckCompleted;
            DeploymentManager.StatusUploaded += DeploymentManager_StatusUploaded;
            DeploymentManager.PlayLogUploaded += DeploymentManager_PlayLogUploaded;
            DeploymentManager.NewDeploymentReceived += DeploymentManager_NewDeploymentReceived;
            DeploymentManager.PlayerCommandsReceived += DeploymentManager_PlayerCommandsReceived;
            DeploymentManager.StatusOrSettingsSaved += DeploymentManager_StatusOrSettingsSaved;
            DeploymentManager.DeploymentConfigurationsChanged += DeploymentManager_DeploymentConfigurationsChanged;
            DeploymentManager.RefreshDeploymentConfigurations();
            // Runs after the refresh, so StatusFor can find the loaded configuration for each
            // legacy subscription. Subscriptions without a matching configuration are skipped.
            if (!hadDeploymentSettings)
            {
                SignageServerSettings preVersion50Settings = _settingsLoader.SignageServerSettings;
                if (preVersion50Settings != null)
                {
                    foreach (SubscriptionState subscriptionState in preVersion50Settings.SubscriptionStates)
                    {
                        DeploymentStatus configStatus = DeploymentConfigurationManager.StatusFor(subscriptionState.Subscription.DeploymentId);
                        if (configStatus != null)
                        {
                            configStatus.AttributesTime = subscriptionState.AttributesTime;
                            configStatus.DeploymentTime = subscriptionState.DeploymentTime;
                        }
                    }
                }
                // Persists the configuration statuses that were just updated with the legacy
                // times.
                DeploymentManager.CleanAllConfigurations();
            }
            DeploymentManager.StartMonitoringPushDeploy();
            // Gets the helper's drive-detector factory as a delegate. The deployment manager calls
            // it; it is not called here.
            DeploymentManager.StartMonitoringDeployToDisk(_helper.CreateDriveDetector);
        }

        /// <summary>
        /// Returns a completed task when an activation is already running. Otherwise it activates
        /// with the invite code when one is given, or with the hardware numbers when the code is
        /// null or empty.
        /// </summary>
        internal Task ActivateCloudLicense(string optionalInviteCode)
        {
            if (_licenseManager.ActivationInProcess)
            {
                Logging.Logger.Info("ActivateCloudLicense command: activation is busy. Skipping.");
                return Task.CompletedTask;
            }
            else if (!string.IsNullOrEmpty(optionalInviteCode))
            {
                return _licenseManager.ActivateCloudLicenseUsingInviteCode(optionalInviteCode);
            }
            else
            {
                return _licenseManager.ActivateCloudLicenseUsingHardwareNumbers();
            }
        }

        /// <summary>
        /// Sends every current deployment configuration to the player as an array, not just the
        /// ones that changed.
        /// </summary>
        private void DeploymentManager_DeploymentConfigurationsChanged(object sender, EventArgs e)
        {
            SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestUpdateSettings
            {
                DeploymentConfigurations = DeploymentConfigurationManager.AllConfigurations.ToArray()
            });
        }

        private void DeploymentManager_StatusOrSettingsSaved(object sender, ContentManager.Util.FieldEventArgs<string> e)
        {
            HandleStatusOrSettingsSaved(e.Value);
        }

        /// <summary>
        /// Updates the profile timestamp for the saved channel. The null-conditional skips the call
        /// when no profile manager is set.
        /// </summary>
        internal void HandleStatusOrSettingsSaved(string channelId)
        {
            _profileManager?.UpdateTimestampForChannelId(channelId);
        }

        /// <summary>
        /// Registers each saved profile and persists it without notifying the player or the cloud.
        /// When the device-wide UseSeparateDesktop flag is set, each profile gets
        /// IsPrincipalApplicationOnDefaultDesktop set first. The device flag is then cleared and
        /// saved, so this conversion runs only once.
        /// </summary>
        private void InitializeProfileManager()
        {
            bool hasSeparateDesktop = DeviceSettings.UseSeparateDesktop;
            foreach (KeyValuePair<string, PlayerProfile> pathAndProfile in _settingsLoader.LoadProfiles())
            {
                string profileName = pathAndProfile.Key;
                PlayerProfile profile = pathAndProfile.Value;
                if (hasSeparateDesktop && !profile.Settings.IsPrincipalApplicationOnDefaultDesktop)
                {
                    profile.Settings.IsPrincipalApplicationOnDefaultDesktop = true;
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"{nameof(ProfileSettings)}.{nameof(ProfileSettings.IsPrincipalApplicationOnDefaultDesktop)} set to true for profile {profileName}.");
                    }
                }
                // inheritDirty keeps the loaded objects' dirty markers. The CleanSettings call
                // right after this then writes any values changed by loading or by the desktop
                // conversion.
                SetProfile(profileName, profile.Settings, profile.Status, inheritDirty: true, out bool didOverride);
                CleanSettings(wantCleanDevice: false, wantCleanProfile: true, profileName, notifyCloud: false, notifyPlayer: false);
            }
            // Subscribed only after all profiles are loaded. Channel overrides requested after
            // this point are checked by ProfileManager_ChannelRequested.
            _profileManager.ChannelRequested += ProfileManager_ChannelRequested;

            if (hasSeparateDesktop)
            {
                DeviceSettings.UseSeparateDesktop = false;
                WriteDeviceSettings();
                Logging.Logger.Debug($"{nameof(DeviceSettings)}.{nameof(DeviceSettings.UseSeparateDesktop)} set to false.");
            }
        }

        /// <summary>
        /// Removes both handlers before disposing, so no event reaches this object after the upload
        /// manager is gone.
        /// </summary>
        private void DisposeZalvatroServicesUploadManager()
        {
            _zalvatroServicesUploadManager.CleanDeviceRequested -= ZalvatroSvcsUploader_CleanDeviceRequested;
            _zalvatroServicesUploadManager.MessageBroadcastRequested -= ZalvatroSvcsUploader_MessageBroadcastRequested;
            _zalvatroServicesUploadManager.Dispose();
        }

        private void ZalvatroSvcsUploader_MessageBroadcastRequested(object sender, ServiceMessageEventArgs e)
        {
            BroadcastServiceMessage(e.MessageType, e.Message, e.Error, e.IsError);
        }

        private void ZalvatroSvcsUploader_CleanDeviceRequested(object sender, CleanDeviceEventArgs e)
        {
            CleanDevice(e.Notify);
        }

        /// <summary>
        /// Refreshes the stored IP list and writes the status file directly. This bypasses
        /// CleanSettings, so neither the player nor the cloud is notified of the new addresses.
        /// </summary>
        private void NetworkAddressChangedCallback(object sender, EventArgs e)
        {
            DeviceStatus.IpAddress = Net.GetIpAddressList();
            WriteDeviceStatus();
        }

        /// <summary>
        /// When HasMigrated53 is false, the share is marked unmanaged, the current share is
        /// removed, and the flag is set and saved, so this branch runs once. After that, a managed
        /// share is only checked for existence.
        /// </summary>
        private void Check53Migration()
        {
            if (!DeviceSettings.HasMigrated53)
            {
                DeviceSettings.IsShareManaged = false;
                PermissionsManager.RemoveCurrentSignageShare();
                DeviceSettings.HasMigrated53 = true;
                WriteDeviceSettings();
                Logging.LogAdmin("Migrated to 5.3 or later.");
            }
            else if (DeviceSettings.IsShareManaged)
            {
                PermissionsManager.EnsureContentPlayerShareExistsAsync();
            }
        }

        /// <summary>
        /// Checks the hardware once per device. HasCheckedHardwareForWorkaround is set and saved
        /// whatever the result, so a later change of hardware is not detected again.
        /// </summary>
        private void CheckForProblematicHardware()
        {
            if (!DeviceSettings.HasCheckedHardwareForWorkaround)
            {
                if (IsRunningOnProblematicHardware)
                {
                    DeviceSettings.IsResizeWorkaroundEnabled = true;
                    // Turns on the resize workaround with the rule "FirstVideo" only on the
                    // detected hardware. Other machines keep their current workaround settings.
                    DeviceSettings.ResizeWorkaroundRule = "FirstVideo";
                    Logging.LogAdmin("NUC11 detected; opting in to use resize workaround.");
                }

                DeviceSettings.HasCheckedHardwareForWorkaround = true;
                WriteDeviceSettings();
            }
        }

        /// <summary>
        /// Writes through SettingsCleaner without the dirty-based notification that CleanSettings
        /// performs.
        /// </summary>
        private void WriteDeviceSettings()
        {
            SettingsCleaner.WriteDeviceSettings(DeviceSettings);
        }

        private void WriteDeviceStatus()
        {
            SettingsCleaner.WriteDeviceStatus(DeviceStatus);
        }

        private void DisplayControl_MonitorOpened(object sender, EventArgs e)
        {
            try
            {
                UpdateDisplayInfo();
            }
            catch (Exception e2)
            {
                Logging.Logger.Error("Error updating display info in MonitorOpened callback.", e2);
            }
        }

        /// <summary>
        /// Builds a new request from the current settings each time, so serial-port or
        /// configuration changes are picked up without extra state.
        /// </summary>
        internal void UpdateDisplayInfo()
        {
            DisplayControl.UpdateDisplayInfo(CreateMonitorRs232Request());
        }

        private MonitorRs232Request CreateMonitorRs232Request()
        {
            return new MonitorRs232Request(DeviceSettings, DeploymentConfigurationManager);
        }

        /// <summary>
        /// Copies only the fields the event actually carries: null references and empty nullable
        /// values leave the existing settings alone. DisplayIds is copied into a new array.
        /// CleanDevice then persists the values and notifies the player and the cloud.
        /// </summary>
        private void DisplayControl_DisplayInfoChanged(object sender, MachineDisplayInfoEventArgs e)
        {
            if (e.DisplayIds != null)
            {
                DeviceSettings.DisplayIds = e.DisplayIds.ToArray();
            }
            if (e.DisplayPort != null)
            {
                DeviceSettings.DisplayPort = e.DisplayPort;
            }
            if (e.DisplayType.HasValue)
            {
                DeviceSettings.DisplayType = e.DisplayType.Value;
            }
            if (e.IsDisplayConnected.HasValue)
            {
                DeviceStatus.IsDisplayConnected = e.IsDisplayConnected.Value;
            }
            if (e.IsDisplayPoweredOn.HasValue)
            {
                DeviceStatus.IsDisplayPoweredOn = e.IsDisplayPoweredOn.Value;
            }
            if (e.MonitorSerialNumber != null)
            {
                DeviceStatus.MonitorSerialNumber = e.MonitorSerialNumber;
            }
            if (e.MonitorVideoInput != null)
            {
                DeviceSettings.MonitorVideoInput = e.MonitorVideoInput;
            }
            if (e.VolumeLevel.HasValue)
            {
                DeviceSettings.VolumeLevel = e.VolumeLevel.Value;
            }
            CleanDevice(notifyPlayer: true);
        }

        /// <summary>
        /// Uses one request for both display commands. It then refreshes the display info, which
        /// may raise DisplayInfoChanged and save the reported values.
        /// </summary>
        internal void UpdateDisplaySettings(bool updateVolume, bool updateMonitorVideoInput)
        {
            MonitorRs232Request request = CreateMonitorRs232Request();
            if (updateVolume)
            {
                DisplayControl.SetVolume(request, DeviceSettings.VolumeLevel);
            }
            if (updateMonitorVideoInput)
            {
                // The saved video input may be stored as a value or a name. InputFromValueOrName
                // turns either form into the input to set.
                DisplayControl.SetMonitorVideoInput(request, MonitorVideoInputInfo.InputFromValueOrName(DeviceSettings.MonitorVideoInput));
            }
            UpdateDisplayInfo();
        }

        /// <summary>
        /// Throws InvalidOperationException when the device has no update connection set. The
        /// update runs with a null user state, so the Completed and Failed handlers send no
        /// recipient notification.
        /// </summary>
        internal void CheckForSoftwareUpdate()
        {
            var connectionProps = SoftwareUpdateConnectionPropertiesFromDeviceSettings;
            if (connectionProps == null)
            {
                throw new InvalidOperationException("Software update connection properties are null.");
            }
            ExecuteSoftwareUpdate(connectionProps, false, null);
        }

        /// <summary>
        /// Turns the device connection into updater properties. The three remote protocols become a
        /// URL string and are not relative to the provisioned location. LOCAL uses its plain path
        /// and is marked relative. Any other protocol throws ArgumentException. Returns null when
        /// the device has no connection set.
        /// </summary>
        private PlayerSoftwareUpdate.SoftwareUpdateConnectionProperties SoftwareUpdateConnectionPropertiesFromDeviceSettings
        {
            get
            {
                var deviceProps = DeviceSettings.SoftwareUpdateConnectionProperties;
                if (deviceProps == null)
                {
                    return null;
                }
                string location;
                bool isProvisionedLocationRelative;
                switch (deviceProps.Protocol)
                {
                    case Protocol.FWICLOUD:
                    case Protocol.SFTP:
                    case Protocol.SMB:
                        location = deviceProps.ToUrlString();
                        isProvisionedLocationRelative = false;
                        break;
                    case Protocol.LOCAL:
                        location = deviceProps.Path;
                        isProvisionedLocationRelative = true;
                        break;
                    default:
                        throw new ArgumentException($"Unsupported protocol for software update location: {deviceProps.Protocol}.");
                }
                deviceProps.GetDomainAndUser(out string domain, out string username);
                return new PlayerSoftwareUpdate.SoftwareUpdateConnectionProperties(
                    location, isProvisionedLocationRelative, domain, username, deviceProps.Password);
            }
        }

        /// <summary>
        /// Starts the update and does not wait for it. Progress, completion and failure come back
        /// through the handlers attached by InitializeSoftwareUpdater.
        /// </summary>
        internal void ExecuteSoftwareUpdate(PlayerSoftwareUpdate.SoftwareUpdateConnectionProperties connectionProps, bool launchPlayerAfterEachReboot, object userState)
        {
            var updater = InitializeSoftwareUpdater();
            updater.ExecuteAsync(connectionProps, launchPlayerAfterEachReboot, userState);
        }

        /// <summary>
        /// The updater is a shared singleton. The flag makes sure this instance attaches its four
        /// handlers only once, however many updates are started.
        /// </summary>
        private PlayerSoftwareUpdate.SoftwareUpdater InitializeSoftwareUpdater()
        {
            var updater = PlayerSoftwareUpdate.SoftwareUpdater.Instance;
            if (!_hasInitializedSoftwareUpdater)
            {
                updater.ProgressChanged += SoftwareUpdater_ProgressChanged;
                updater.Completed += SoftwareUpdater_Completed;
                updater.UpdateStarting += SoftwareUpdater_UpdateStarting;
                updater.Failed += SoftwareUpdater_Failed;
                _hasInitializedSoftwareUpdater = true;
            }
            return updater;
        }

        private void SoftwareUpdater_ProgressChanged(object sender, PlayerSoftwareUpdate.SoftwareUpdateStatusEventArgs e)
        {
            BroadcastSoftwareUpdateProgress(e.Message, e.State);
        }

        /// <summary>
        /// Records when the check finished and saves the device with a player notification. Only
        /// when the user state is a non-empty recipient string does the license manager report
        /// back: progress when an update is being applied, otherwise a failure saying the player is
        /// already current.
        /// </summary>
        private void SoftwareUpdater_Completed(object sender, PlayerSoftwareUpdate.SoftwareUpdateCompletedEventArgs e)
        {
            DeviceStatus.WhenSoftwareUpdateLastChecked = e.When;
            CleanDevice(notifyPlayer: true);
            string recipient = e.UserState as string;
            if (!string.IsNullOrEmpty(recipient))
            {
                if (e.IsUpdating)
                {
                    _licenseManager.NotifySoftwareUpdateProgress("Applying software update.", recipient);
                }
                else
                {
                    _licenseManager.NotifySoftwareUpdateFailed("Update package version indicates that player is already up-to-date.", recipient);
                }
            }
        }

        /// <summary>
        /// Cancel is left at its default of false, so the update goes ahead. The player is only
        /// told that the service is shutting down.
        /// </summary>
        private void SoftwareUpdater_UpdateStarting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logging.LogAdmin("Shutting down due to a software update.");
            BroadcastSoftwareUpdateProgress("Shutting down due to a software update.", PlayerSoftwareUpdate.SoftwareUpdateState.ShuttingDown);
        }

        /// <summary>
        /// Failures are reported back only for updates started with a recipient string. The failure
        /// message of a scheduled check goes nowhere from here.
        /// </summary>
        private void SoftwareUpdater_Failed(object sender, PlayerSoftwareUpdate.SoftwareUpdateFailedEventArgs e)
        {
            string recipient = e.UserState as string;
            if (!string.IsNullOrEmpty(recipient))
            {
                _licenseManager.NotifySoftwareUpdateFailed(e.Message, recipient);
            }
        }

        private void BroadcastSoftwareUpdateProgress(string message, PlayerSoftwareUpdate.SoftwareUpdateState state)
        {
            SendRequestToListenersAsync<PlayerResponseSuccess>(
                    new PlayerRequestSoftwareUpdateProgress
                    {
                        Message = message,
                        State = state
                    });
        }

        /// <summary>
        /// Runs on each tick of the one-second coarse timer. Each scheduled action runs when
        /// e.Happened reports its configured time of day for this tick. The blocks run in order and
        /// are mostly isolated by their own catches, so one failing step does not skip the later
        /// ones.
        /// </summary>
        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            #region reboot

            if (DeviceSettings.WantReboot)
            {
                if (e.Happened(DeviceSettings.RebootTime.TimeOfDay))
                {
                    try
                    {
                        // A successful restart returns at once, so nothing else runs in this tick.
                        // If it throws, the error is logged and the remaining blocks still run.
                        RestartMachine(PlayerCloseReason.RestartRecurring);
                        return;
                    }
                    catch (Exception e2)
                    {
                        Logging.Logger.Error("Unexpected exception rebooting machine.", e2);
                    }
                }
            }

            #endregion

            #region overrides

            CheckChannelOverrides();

            #endregion

            #region deployments

            // Socket errors are logged through the network helper, and everything else as a
            // general error. Either way the tick continues.
            if (DeploymentManager != null)
            {
                try
                {
                    DeploymentManager.Check(DeviceSettings, DeviceStatus, _profileManager, _licenseManager.IsConfiguredForCloudDeployments);
                }
                catch (SocketException v)
                {
                    Net.LogSocketException("Error checking deployments.", v);
                }
                catch (Exception v)
                {
                    Logging.Logger.Error("Error checking deployments.", v);
                }
            }

            #endregion

            #region display power management

            if (DeviceSettings.IsDisplayPowerManaged)
            {
                try
                {
                    // The power-off time is checked before the power-on time. If both fall in the
                    // same tick, the display is switched off and then on again.
                    if (e.Happened(DeviceSettings.DisplayPowerOffTime.TimeOfDay))
                    {
                        MonitorRs232Request request = CreateMonitorRs232Request();
                        DisplayControl.SetPower(request, false);
                    }
                    if (e.Happened(DeviceSettings.DisplayPowerOnTime.TimeOfDay))
                    {
                        MonitorRs232Request request = CreateMonitorRs232Request();
                        DisplayControl.SetPower(request, true);
                        if (DeviceSettings.IsDisplayAdjustedOnPowerOn)
                        {
                            // Runs AutoAdjust about 10 seconds after power-on. The timer's
                            // AutoReset is left at its default, but the handler disposes it on the
                            // first firing, so the adjustment runs once per power-on.
                            var autoAdjustTimer = new System.Timers.Timer(10000);
                            autoAdjustTimer.Elapsed += AutoAdjustTimer_Elapsed;
                            autoAdjustTimer.Start();
                        }
                    }
                }
                catch (Exception e2)
                {
                    Logging.Logger.Error("Unexpected exception powering display.", e2);
                }
            }

            #endregion

            #region software update

            if (DeviceSettings.WantCheckForSoftwareUpdate)
            {
                // The check runs only at the configured time of day. Errors are logged, including
                // the InvalidOperationException thrown when no update connection is set.
                if (e.Happened(DeviceSettings.CheckForSoftwareUpdateTime.TimeOfDay))
                {
                    try
                    {
                        CheckForSoftwareUpdate();
                    }
                    catch (Exception e2)
                    {
                        Logging.Logger.Error("Error checking for software update.", e2);
                    }
                }
            }

            #endregion

            #region periodic log upload

            // This cloud log check runs on every tick, whether or not the services flag below is
            // on.
            _licenseManager.CheckUploadLogsToZalvatroCloud(e.SignalTime);

            if (DeviceSettings.UseZalvatroServices)
            {
                if (!_licenseManager.LogUploadToCloudInProgress &&
                    DeviceSettings.WantSendLogs)
                {
                    // Each window is turned into one upload time, using this instance's fixed
                    // random fraction. One upload starts if any window's time happens in this
                    // tick. It is skipped while a cloud log upload is running or when sending logs
                    // is off.
                    TimeWindow[] sendLogsWindows = DeviceSettings.SendLogsTimeWindows;
                    if (sendLogsWindows != null &&
                        sendLogsWindows.Any(w => e.Happened(LogUploadTime(w))))
                    {
                        UploadLogsAsync(false);
                    }
                }

                #endregion

                #region periodic status upload

                if (DeviceSettings.WantSendStatus)
                {
                    // The first upload after start is measured from ServiceStartUtcTime plus the
                    // random offset, and later ones from DeviceStatus.StatusUploadTime with no
                    // offset. For example, a 15-minute interval, a 300-second offset and a start
                    // at 10:00:00 UTC give the first upload once now is past 10:20:00. The flag is
                    // cleared before the upload starts, whether or not that upload succeeds.
                    DateTime utcNow = e.SignalTime.ToUniversalTime();
                    TimeSpan statusOffset = _applyRandomStatusOffset ? RandomStatusOffset : TimeSpan.Zero;
                    DateTime deviceTime = _applyRandomStatusOffset ? ServiceStartUtcTime : DeviceStatus.StatusUploadTime;
                    if (((utcNow - statusOffset) - deviceTime) > DeviceSettings.SendStatusInterval)
                    {
                        if (_applyRandomStatusOffset)
                        {
                            _applyRandomStatusOffset = false;
                        }
                        if (Logging.IsDebugEnabled)
                        {
                            Logging.Logger.DebugFormat("Uploading status offset is {0} utcNow is {1} statusUploadTime is {2}, random status offset is {3}", statusOffset, utcNow, deviceTime, RandomStatusOffset);
                        }
                        UploadStatusAsync(false);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Checks for a cloud deployment only when the license manager is set up for cloud
        /// deployments. Otherwise the task completes at once.
        /// </summary>
        public async Task CheckCloudDeployment(bool force)
        {
            if (_licenseManager.IsConfiguredForCloudDeployments)
            {
                await _licenseManager.CheckDeployment(force);
            }
        }

        /// <summary>
        /// Drawn once with bounds 0 and 600 seconds, and fixed for the life of this instance. It
        /// only delays the first status upload.
        /// </summary>
        private readonly TimeSpan RandomStatusOffset = TimeSpan.FromSeconds(ContentManager.Util.ThreadSafeRandom.Next(0, 600));
        private readonly DateTime ServiceStartUtcTime = DateTime.UtcNow;

        /// <summary>
        /// Clears each profile's channel override once its EndDateTime has passed. Both sides are
        /// compared in UTC, and an EndDateTime of Unspecified kind is treated as local by
        /// ToUniversalTime. For example, an end of 14:00 local on a UTC+2 machine expires after
        /// 12:00 UTC.
        /// </summary>
        private void CheckChannelOverrides()
        {
            PlayerProfileManager pm = _profileManager;
            if (pm == null)
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            foreach (var pathAndProfile in pm.AllProfiles)
            {
                DateTime? endDateTime = pathAndProfile.Value.Settings.ChannelOverride?.EndDateTime;
                if (endDateTime != null)
                {
                    if (now > endDateTime.Value.ToUniversalTime())
                    {
                        OverrideChannel(pm, pathAndProfile.Key, null);
                    }
                }
            }
        }

        internal void OverrideChannel(string profileName, ChannelOverride channelOverride)
        {
            PlayerProfileManager pm = _profileManager;
            if (pm != null)
            {
                OverrideChannel(pm, profileName, channelOverride);
            }
        }

        /// <summary>
        /// An accepted override that changes the active configuration is saved with a cloud update
        /// only. The player then receives an active-configuration-changed request built from the
        /// new active configuration's data. An accepted override that changes nothing active is
        /// saved and sent to both the player and the cloud. Any other result does nothing.
        /// </summary>
        private void OverrideChannel(PlayerProfileManager pm, string profileName, ChannelOverride channelOverride)
        {
            PlayerProfileManager.OverrideChannelResult result = pm.OverrideChannel(profileName, channelOverride);
            switch (result)
            {
                case PlayerProfileManager.OverrideChannelResult.AcceptedAndActiveConfigurationChanged:
                    CleanSettings(wantCleanDevice: false, wantCleanProfile: true, profileName, notifyCloud: true, notifyPlayer: false);
                    var profileSettings = pm.SettingsFor(profileName);
                    if (profileSettings != null)
                    {
                        DeploymentConfiguration deploymentConfig = DeploymentConfigurationManager.ActiveDeploymentConfiguration(profileSettings.ChannelOverride);
                        if (deploymentConfig != null)
                        {
                            SendRequestToListenersAsync<PlayerResponseSuccess>(
                                    CreateActiveConfigurationChangedRequest(deploymentConfig.Data, profileName));
                        }
                    }
                    break;
                case PlayerProfileManager.OverrideChannelResult.AcceptedButActiveConfigurationNotChanged:
                    CleanSettings(wantCleanDevice: false, wantCleanProfile: true, profileName, notifyCloud: true, notifyPlayer: true);
                    break;
            }
        }

        /// <summary>
        /// Asks the upload manager for the upload time inside a window, using the random fraction
        /// drawn once per instance. That keeps the time stable from tick to tick.
        /// </summary>
        private TimeSpan LogUploadTime(TimeWindow window)
        {
            return _zalvatroServicesUploadManager.LogUploadTime(window, _sendLogsWindowFraction);
        }

        /// <summary>
        /// Disposes the timer that raised this event before adjusting, so the adjustment happens
        /// once. Errors are logged, because this runs on a timer thread.
        /// </summary>
        private void AutoAdjustTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                var autoAdjustTimer = sender as System.Timers.Timer;
                if (autoAdjustTimer != null)
                {
                    autoAdjustTimer.Dispose();
                }
                DisplayControl.AutoAdjust(CreateMonitorRs232Request());
            }
            catch (Exception e2)
            {
                Logging.Logger.Error("Error during autoAdjustTimer callback.", e2);
            }
        }

        /// <summary>
        /// Cancels an override whose channel has no active configuration, or whose configuration
        /// has no deployment data. Any other request is left uncancelled.
        /// </summary>
        private void ProfileManager_ChannelRequested(object sender, PlayerProfileManager.ChannelRequestedEventArgs e)
        {
            var channelConfig = DeploymentConfigurationManager.ActiveDeploymentConfiguration(e.ChannelOverride);
            if (channelConfig == null)
            {
                Logging.Logger.Error($"Channel overridden to non-existent ID \"{e.ChannelOverride?.ChannelId}\". Ignoring.");
                e.Cancel = true;
            }
            else if (channelConfig.Data == null)
            {
                Logging.Logger.Error($"Channel overridden to channel with no deployment data (ID = \"{e.ChannelOverride?.ChannelId}\"). Ignoring.");
                e.Cancel = true;
            }
        }


        /// <summary>
        /// Provides the platform operations used here: the certificate repository, the drive
        /// detector, the machine reboot and the service restart.
        /// </summary>
        private readonly IMainTaskHelper _helper;

        /// <summary>
        /// Kept after construction because the deployment migration and InitializeProfileManager
        /// still read its legacy settings and saved profiles.
        /// </summary>
        private readonly SettingsLoader _settingsLoader;

        private readonly LogFileProcessor _logFileProcessor;

        private readonly PlayerCache.DownloadService _downloadService;

        private readonly ServiceLicenseManager _licenseManager;

        private readonly PlayerProfileManager _profileManager;

        private readonly ZalvatroServicesUploadManager _zalvatroServicesUploadManager;

        /// <summary>
        /// Null while memory watching is off. It is set and cleared only by the ensure and dispose
        /// helpers.
        /// </summary>
        private ProcessMemoryMonitor _processMemoryMonitor;

        private PlayerRestarter _playerRestarter;

        private bool _hasInitializedSoftwareUpdater;

        private bool _isDisposed;

        /// <summary>
        /// One-second period. Timer_Elapsed relies on a tick often enough for e.Happened to catch
        /// each scheduled time of day.
        /// </summary>
        private readonly CoarseTimer _timer = new CoarseTimer(TimeSpan.FromSeconds(1));

        /// <summary>
        /// Receives the inbound pipe requests. Each request is handled by a new
        /// ServiceRequestProcessor in IpcMessageReceiver_RequestReceived.
        /// </summary>
        private readonly MessageReceiver<ServiceRequest, ServiceResponse, ServiceResponseFailure> _ipcMessageReceiver =
            new MessageReceiver<ServiceRequest, ServiceResponse, ServiceResponseFailure>(PipeNames.ContentPlayerServiceServerPipeName);

        /// <summary>
        /// The outgoing pipe senders to the player. Every use takes a lock on the list itself, and
        /// sends work on a copy made under that lock.
        /// </summary>
        private readonly List<ContentPlayerMessageSender> _listeners = new List<ContentPlayerMessageSender>();

        private readonly XmlSerializer<PlayerRequest> _playerRequestSerializer = new XmlSerializer<PlayerRequest>();

        /// <summary>
        /// True until the first status upload is due. While set, Timer_Elapsed measures from
        /// service start plus RandomStatusOffset.
        /// </summary>
        private bool _applyRandomStatusOffset = true;

        /// <summary>
        /// Drawn once per instance and passed with every log window, so the same window always maps
        /// to the same upload time.
        /// </summary>
        private readonly double _sendLogsWindowFraction = ThreadSafeRandom.NextDouble();

        private DateTime _progressiveDataLastUpdateTime = DateTime.Now;

        /// <summary>
        /// The number of progressive snapshots kept. Once this count is exceeded, the oldest is
        /// dropped.
        /// </summary>
        private readonly int ProgressiveDataRetainDepth = 3;

        /// <summary>
        /// Snapshots in arrival order, oldest at index 0. Every access locks this list.
        /// </summary>
        private readonly List<ProgressiveJackpots> _progressiveData = new List<ProgressiveJackpots>();

        public DeviceSettings DeviceSettings { get; } = new DeviceSettings();

        public DeviceStatus DeviceStatus { get; } = new DeviceStatus();

        internal DeploymentConfigurationManager DeploymentConfigurationManager { get; } = new DeploymentConfigurationManager();

        internal DeploymentStatusManager DeploymentStatusManager { get; } = new DeploymentStatusManager();

        internal Rs232DisplayControl DisplayControl { get; }

        #region IPC

        /// <summary>
        /// The two pipes created in Start count as permanent, compared ignoring case.
        /// RemoveListener never removes them.
        /// </summary>
        private static bool IsAlwaysListening(ContentPlayerMessageSender layer)
        {
            return string.Equals(layer.ClientPipeName, PipeNames.ContentPlayerServerPipeName(null), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(layer.ClientPipeName, PipeNames.ContentPlayerMonitorServerPipeName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lookup ignores case. The lock is re-entrant, so FindOrCreateListener and RemoveListener
        /// can call this while already holding it.
        /// </summary>
        private ContentPlayerMessageSender FindListener(string pipeName)
        {
            lock (_listeners)
            {
                return _listeners.FirstOrDefault(x => string.Equals(x.ClientPipeName, pipeName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The lookup and the add share one lock. Two callers asking for the same pipe name
        /// therefore get the same sender instead of two.
        /// </summary>
        internal ContentPlayerMessageSender FindOrCreateListener(string pipeName)
        {
            lock (_listeners)
            {
                ContentPlayerMessageSender result = FindListener(pipeName);
                if (result == null)
                {
                    result = new ContentPlayerMessageSender(pipeName);
                    _listeners.Add(result);
                    Logging.Logger.Info("Added listener on pipe '" + pipeName + "'");
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the found sender even when it is permanent and was not removed. Returns null
        /// when no sender has that name. Only a removed sender is disposed.
        /// </summary>
        internal ContentPlayerMessageSender RemoveListener(string pipeName)
        {
            lock (_listeners)
            {
                ContentPlayerMessageSender layer = FindListener(pipeName);
                if (layer != null && !IsAlwaysListening(layer))
                {
                    _listeners.Remove(layer);
                    layer.Dispose();
                    Logging.Logger.Info("Removed listener on pipe '" + pipeName + "'");
                }
                return layer;
            }
        }

        /// <summary>
        /// Serializes the request once and sends the same bytes to each listener in turn, then
        /// reports success per listener. If serialization fails, every listener is marked false and
        /// nothing is sent. Listeners are sent to from a copy taken outside the lock, so a slow
        /// pipe does not block adds or removes.
        /// </summary>
        public Dictionary<ContentPlayerMessageSender, bool> SendRequestToListeners<T>(PlayerRequest request)
            where T : PlayerResponse, new()
        {
            byte[] requestBytes;
            try
            {
                requestBytes = PipeUtil.RequestToBytes(request, _playerRequestSerializer);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error converting request to bytes.", e);
                requestBytes = null;
            }

            var result = new Dictionary<ContentPlayerMessageSender, bool>();
            ContentPlayerMessageSender[] localListeners;
            lock (_listeners)
            {
                localListeners = _listeners.ToArray();
            }
            foreach (ContentPlayerMessageSender layer in localListeners)
            {
                bool success = requestBytes != null && layer.RequestWithBytes<T>(request, requestBytes);
                result[layer] = success;
            }
            return result;
        }

        internal void SendCommandToListenersAsync(PlayerCommand command)
        {
            SendRequestToListenersAsync<PlayerResponseSuccess>(
                    new PlayerRequestCommandReceived
                    {
                        PlayerCommand = command
                    });
        }

        /// <summary>
        /// Fire-and-forget form: the request is serialized once, and if that fails only an error is
        /// logged and nothing is sent. Each listener's send is started and not awaited.
        /// </summary>
        internal void SendRequestToListenersAsync<T>(PlayerRequest request)
            where T : PlayerResponse, new()
        {
            byte[] requestBytes;
            try
            {
                requestBytes = PipeUtil.RequestToBytes(request, _playerRequestSerializer);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error converting request to bytes.", e);
                return;
            }

            ContentPlayerMessageSender[] localListeners;
            lock (_listeners)
            {
                localListeners = _listeners.ToArray();
            }
            foreach (ContentPlayerMessageSender layer in localListeners)
            {
                layer.RequestWithBytesAsync<T>(request, requestBytes);
            }
        }

        /// <summary>
        /// The list is emptied under the lock and the senders are disposed after the lock is
        /// released. A send running at the same time may still hold a sender from its own copy.
        /// </summary>
        private void DisposePlayerLayer()
        {
            ContentPlayerMessageSender[] localListeners;
            lock (_listeners)
            {
                localListeners = _listeners.ToArray();
                _listeners.Clear();
            }
            foreach (ContentPlayerMessageSender layer in localListeners)
            {
                layer.Dispose();
            }
        }
        #endregion

        #region Deployments

        private void DeploymentStatusManager_Progress(object sender, ZalvaTro.ContentPlayerShared.DeploymentManagement.DeploymentProgressEventArgs e)
        {
            BroadcastDeploymentProgress(e);
        }

        /// <summary>
        /// Null event data is ignored. Otherwise the message and channel id go to the player as a
        /// progress request.
        /// </summary>
        internal void BroadcastDeploymentProgress(ZalvaTro.ContentPlayerShared.DeploymentManagement.DeploymentProgressEventArgs e)
        {
            if (e != null)
            {
                SendRequestToListenersAsync<PlayerResponseSuccess>(
                        new PlayerRequestDeploymentProgress
                        {
                            Message = e.Message,
                            ChannelId = e.ChannelId
                        });
            }
        }

        #endregion

        #region cloud

        /// <summary>
        /// Builds a summary from three facts: new data, new attributes and downloaded commands. For
        /// example, data plus commands without attributes gives "Received new deployment and
        /// commands". Data plus attributes without commands gives "Received new deployment and
        /// attributes". The message is logged only when there is new data or new attributes, but it
        /// is always sent to the player, even when nothing is new.
        /// </summary>
        private void DeploymentManager_CheckCompleted(object sender, DeploymentCheckedEventArgs e)
        {
            #region form message

            string message;
            if (e.NewData != null && e.NewAttributes != null && e.DidDownloadCommands)
            {
                message = "Received new deployment, attributes and commands";
            }
            else if (e.NewData != null)
            {
                message = "Received new deployment";
                if (e.NewAttributes != null || e.DidDownloadCommands)
                {
                    string toAppend = e.DidDownloadCommands ? " and commands" : " and attributes";
                    message += toAppend;
                }
            }
            else if (e.NewAttributes != null)
            {
                message = "Received new attributes";
                if (e.DidDownloadCommands)
                {
                    message += " and commands";
                }
            }
            else if (e.DidDownloadCommands)
            {
                message = "Received new commands";
            }
            else
            {
                message = "No new data, attributes, or commands";
            }

            #endregion

            if (e.NewData != null || e.NewAttributes != null)
            {
                string wrapper = message + " for " + DeploymentUtil.ForWhat(e.ChannelId) + ".";
                Logging.Logger.Info(wrapper);
            }

            SendRequestToListenersAsync<PlayerResponseSuccess>(
                    new PlayerRequestDeploymentProgress
                    {
                        Message = message,
                        ChannelId = e.ChannelId
                    });
        }

        /// <summary>
        /// Null upload info is ignored. Otherwise the upload time is stored and the device is
        /// cleaned with that same time as its timestamp, notifying both the player and the cloud.
        /// An error message takes priority over the file list when the text sent to the player is
        /// chosen.
        /// </summary>
        private void DeploymentManager_StatusUploaded(object sender, ContentManager.Util.FieldEventArgs<StatusUploadInfo> e)
        {
            if (e.Value == null)
            {
                return;
            }

            string messageToSend;

            DeviceStatus.StatusUploadTime = e.Value.UploadTime;

            SettingsCleaner cleaner = CreateSettingsCleaner(wantCleanDevice: true, wantCleanProfile: false, profileName: null);
            cleaner.Timestamp = DeviceStatus.StatusUploadTime;
            ExecuteSettingsCleaner(cleaner, notifyCloud: true, notifyPlayer: true);

            if (!string.IsNullOrEmpty(e.Value.ErrorMessage))
            {
                messageToSend = "Error uploading status: " + e.Value.ErrorMessage;
            }
            else if (e.Value.Files.Any())
            {
                messageToSend = "Latest status uploaded";
            }
            else
            {
                messageToSend = "No status to upload";
            }

            SendRequestToListenersAsync<PlayerResponseSuccess>(
                    new PlayerRequestDeploymentProgress
                    {
                        Message = messageToSend,
                        ChannelId = null
                    });
        }

        /// <summary>
        /// Only a successful upload, meaning no error and a local file path, updates
        /// PlayLogUploadTime and saves the device. Errors and empty uploads only send a message.
        /// </summary>
        private void DeploymentManager_PlayLogUploaded(object sender, ContentManager.Util.FieldEventArgs<PlayLogUploadInfo> e)
        {
            if (e.Value != null)
            {
                string messageToSend;

                if (!string.IsNullOrEmpty(e.Value.ErrorMessage))
                {
                    messageToSend = "Error uploading play logs: " + e.Value.ErrorMessage;
                }
                else if (string.IsNullOrEmpty(e.Value.LocalFilePath))
                {
                    messageToSend = "No play logs to upload";
                }
                else
                {
                    messageToSend = "Latest play logs uploaded";

                    DeviceStatus.PlayLogUploadTime = e.Value.UploadTime;
                    CleanDevice(notifyPlayer: true);
                }

                SendRequestToListenersAsync<PlayerResponseSuccess>(
                        new PlayerRequestDeploymentProgress
                        {
                            Message = messageToSend,
                            ChannelId = null
                        });
            }
        }

        /// <summary>
        /// Each batch of commands gets a new ServiceCommandHandler that is given this object. A
        /// failure anywhere in the batch is logged as a warning.
        /// </summary>
        private void DeploymentManager_PlayerCommandsReceived(object sender, ContentManager.Util.FieldEventArgs<IEnumerable<ContentManager.DataModel.PlayerCommand>> e)
        {
            try
            {
                var processor = new ServiceCommandHandler(this);
                processor.HandleCommands(e.Value);
            }
            catch (Exception e2)
            {
                Logging.Logger.Warn("Error executing commands from deployment.", e2);
            }
        }

        /// <summary>
        /// Socket errors go to the network logger and other exceptions are logged with their
        /// message. The error is then forwarded to the player, which happens only when it has a
        /// channel id.
        /// </summary>
        private void DeploymentStatusManager_Error(object sender, ZalvaTro.ContentPlayerShared.DeploymentManagement.DeploymentErrorEventArgs e)
        {
            if (e.Exception != null)
            {
                if (e.Exception is SocketException socketEx)
                {
                    Net.LogSocketException("Exception checking deployments.", socketEx);
                }
                else
                {
                    Logging.Logger.Error(e.Message, e.Exception);
                }
            }
            else
            {
                Logging.Logger.Error(e.Message);
            }
            BroadcastDeploymentError(e);
        }

        /// <summary>
        /// Trims the message. When it is empty after trimming, the error's message is used instead.
        /// For example, "  " with an error gives error.Message, and "  " without one gives an empty
        /// text.
        /// </summary>
        internal void BroadcastServiceMessage(string messageType, string message, Exception error, bool isError)
        {
            message = message?.Trim();
            if (string.IsNullOrEmpty(message))
            {
                if (error != null)
                {
                    message = error.Message;
                }
            }
            SendRequestToListenersAsync<PlayerResponseSuccess>(
                    new PlayerRequestServiceMessage
                    {
                        MessageType = messageType,
                        IsError = isError,
                        Text = message
                    });
        }

        /// <summary>
        /// Only errors tied to a channel reach the player. The channel id is always added as an
        /// attribute. TimeoutUntil is added only when present, as text in the current culture.
        /// </summary>
        internal void BroadcastDeploymentError(ZalvaTro.ContentPlayerShared.DeploymentManagement.DeploymentErrorEventArgs e)
        {
            if (e != null && e.HasChannelId)
            {
                var request = new PlayerRequestServiceMessage
                {
                    MessageType = "Deployment",
                    IsError = true,
                    Text = e.Message?.Trim()
                };
                if (string.IsNullOrEmpty(request.Text))
                {
                    request.Text = e.Exception?.Message;
                }
                request.Attributes["ChannelId"] = e.ChannelId;
                if (e.TimeoutUntil.HasValue)
                {
                    request.Attributes["TimeoutUntil"] = e.TimeoutUntil.Value.ToString();
                }
                SendRequestToListenersAsync<PlayerResponseSuccess>(request);
            }
        }

        private void DeploymentManager_NewDeploymentReceived(object sender, DeploymentReceivedEventArgs e)
        {
            HandleNewDeploymentReceived(e);
        }

        /// <summary>
        /// For each profile, it decides whether the new deployment changes the active
        /// configuration. If it does, the profile is saved with a cloud update only. The player
        /// then gets one combined update holding the status, the settings if they were dirty, and
        /// the active-configuration change, and a status upload with file info may start. Otherwise
        /// the profile is saved with both notifications. The display control is then told a
        /// deployment arrived.
        /// </summary>
        internal void HandleNewDeploymentReceived(DeploymentReceivedEventArgs e)
        {
            PlayerProfileManager pm = _profileManager;
            if (pm == null)
            {
                Logging.Logger.Error($"{nameof(DeploymentManager)}_{nameof(DeploymentManager.NewDeploymentReceived)}: {nameof(_profileManager)} was null. Ignoring.");
                return;
            }

            Logging.Logger.Info("New deployment received. Checking for active configuration changes.");

            foreach (var pathAndProfile in pm.AllProfiles)
            {
                string profileName = pathAndProfile.Key;
                PlayerProfile profile = pathAndProfile.Value;
                if (CausesActiveConfigurationChange(e, profileName, profile.Settings))
                {
                    Logging.Logger.Info("Active configuration changed for " + DeploymentUtil.ForWhat(e.DestChannelId));
                    // Uses local time, unlike the UTC comparisons elsewhere in this class.
                    profile.Status.WhenActiveChannelChanged = DateTime.Now;
                    profile.Status.ActiveChannelId = e.DestChannelId;
                    SettingsCleanResult result = CleanSettings(false, true, profileName, notifyCloud: true, notifyPlayer: false);
                    if (result.ProfileResult == null)
                    {
                        Logging.Logger.Error("Unexpected state: cleanResult.ProfileResult is null for " + DeploymentUtil.ForWhat(e.DestChannelId) + ". Ignoring.");
                        continue;
                    }
                    var request = new PlayerRequestUpdateSettings()
                    {
                        Profiles = new ProfileUpdate[]
                        {
                            new ProfileUpdate
                            {
                                // Single expects exactly one profile result, which holds because
                                // only this profile was cleaned. Settings are sent only when that
                                // result has dirty settings, but the status is always sent.
                                ProfileName = profileName,
                                Settings = result.ProfileResult.Single().DirtySettings.Any() ? profile.Settings : null,
                                Status = profile.Status,
                                ActiveConfigurationChangeRequest = CreateActiveConfigurationChangedRequest(e.NewData, profileName),
                            }
                        }
                    };
                    SendRequestToListenersAsync<PlayerResponseSuccess>(request);

                    if (DeviceSettings.WantSendStatus && DeviceSettings.UseZalvatroServices)
                    {
                        UploadStatusAsync(true);
                    }
                }
                else
                {
                    CleanSettings(wantCleanDevice: false, wantCleanProfile: true, profileName, notifyCloud: true, notifyPlayer: true);
                }
            }
            DisplayControl.ReceivedNewDeployment = true;
        }

        /// <summary>
        /// There are three cases. When the deployment targets this profile by name, the profile is
        /// forced onto the new channel, which changes its settings, and the answer is true. With no
        /// override, a candidate configuration that keeps the existing configuration's settings is
        /// judged by the configuration manager. With an override, the answer is true only when the
        /// override's channel is the deployment's channel.
        /// </summary>
        private bool CausesActiveConfigurationChange(DeploymentReceivedEventArgs e, string profileName, ProfileSettings profileSettings)
        {
            if (!string.IsNullOrEmpty(e.NewData.TargetProfileName) && ContentManager.Util.Paths.AreProfileNamesEqual(e.NewData.TargetProfileName, profileName))
            {
                profileSettings.ChannelOverride = new ChannelOverride
                {
                    ChannelId = e.DestChannelId,
                };
                return true;
            }
            if (profileSettings.ChannelOverride == null)
            {
                DeploymentConfiguration currentConfig = DeploymentConfigurationManager.FindConfiguration(e.DestChannelId);
                var newConfig = new DeploymentConfiguration(e.DestChannelId, e.NewData, e.NewAttributes, e.NewActivationData);
                if (currentConfig != null)
                {
                    newConfig.Settings = currentConfig.Settings;
                }
                return DeploymentConfigurationManager.CausesActiveChange(newConfig);
            }
            return ContentManager.Util.Paths.AreChannelIdsEqual(profileSettings.ChannelOverride.ChannelId, e.DestChannelId);
        }

        /// <summary>
        /// PlayWhen is null when the content should play at once. Otherwise it carries
        /// PlayContentWhen. The other fields are copied as they are.
        /// </summary>
        internal static PlayerRequestActiveConfigurationChanged CreateActiveConfigurationChangedRequest(DeploymentData configData, string profileName)
        {
            return new PlayerRequestActiveConfigurationChanged
            {
                InterruptionBehavior = configData.InterruptionBehavior,
                PlayWhen = configData.PlayContentImmediately ? (DateTime?)null : configData.PlayContentWhen,
                ProfileName = profileName,
                WakeUpPlayer = configData.WakeUpPlayer
            };
        }

        /// <summary>
        /// For each profile, it gathers every (playlist id, variable name) pair stored under the
        /// profile's own key. It tells the player which pairs were removed, then replaces the
        /// profile's whole variable store with an empty one. A profile without status sets the
        /// result to false and appends a ", "-separated failure note. The method itself calls no
        /// save.
        /// </summary>
        public bool DeletePersistedVariables(out string failureMessage)
        {
            failureMessage = string.Empty;
            bool allSuccessful = true;
            foreach (var profilePathAndSettings in _profileManager.AllProfiles)
            {
                ProfileStatus profileStatus = profilePathAndSettings.Value.Status;
                if (profileStatus == null)
                {
                    allSuccessful = false;
                    failureMessage += (string.IsNullOrEmpty(failureMessage) ? string.Empty : ", ") + $"Failed to find profile named \"{profilePathAndSettings.Value.Settings.ProfileName}\".";
                }
                else if (profileStatus.PersistedVariables != null && profileStatus.PersistedVariables.Count > 0 && profileStatus.PersistedVariables[profilePathAndSettings.Key].Keys.Count > 0)
                {
                    SerializableDictionary<Guid, SerializableDictionary<string, string>> persistentVariables = profileStatus.PersistedVariables[profilePathAndSettings.Key];

                    HashSet<KeyValuePair<Guid, string>> removedVariables = new HashSet<KeyValuePair<Guid, string>>();
                    foreach (KeyValuePair<Guid, SerializableDictionary<string, string>> kvp in persistentVariables)
                    {
                        foreach (var playlistGuidPersistentVariableName in kvp.Value.Keys)
                        {
                            removedVariables.Add(new KeyValuePair<Guid, string>(kvp.Key, playlistGuidPersistentVariableName));
                        }
                    }
                    SendRequestToListenersAsync<PlayerResponseSuccess>(
                        new PlayerRequestPersistentVariablesRemoved { RemovedVariables = removedVariables});

                    profileStatus.PersistedVariables = new SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>>();
                }
            }
            return allSuccessful;
        }

        #endregion

        /// <summary>
        /// Handled on the receiver's callback. The response is assigned before the handler returns,
        /// and each request gets a new processor.
        /// </summary>
        private void IpcMessageReceiver_RequestReceived(object sender, RequestReceivedEventArgs<ServiceRequest, ServiceResponse> e)
        {
            e.Response = new ServiceRequestProcessor(this).ProcessServiceRequest(e.Request);
        }

        /// <summary>
        /// Appends the snapshot and drops the oldest once more than three are kept. For example,
        /// adding a fourth removes the one at index 0. The update time is stamped, and the retained
        /// list is sent to the player while still under the lock, which
        /// CreateSetProgressiveDataRequest can take again.
        /// </summary>
        internal void UpdateProgressiveData(ProgressiveJackpots pj)
        {
            lock (_progressiveData)
            {
                _progressiveData.Add(pj);
                if (_progressiveData.Count > ProgressiveDataRetainDepth)
                {
                    _progressiveData.RemoveAt(0);
                }
                _progressiveDataLastUpdateTime = DateTime.Now;
                SendRequestToListenersAsync<PlayerResponseSuccess>(CreateSetProgressiveDataRequest());
            }
        }

        private PlayerRequestSetProgressiveData CreateSetProgressiveDataRequest()
        {
            lock (_progressiveData)
            {
                return new PlayerRequestSetProgressiveData
                {
                    ProgressiveData = _progressiveData.ToList(),
                    UpdateTime = _progressiveDataLastUpdateTime
                };
            }
        }

        /// <summary>
        /// Returns a copy of the retained snapshots taken under the lock, so callers never share
        /// the live list.
        /// </summary>
        internal ServiceResponseProgressiveData CreateProgressiveDataResponse()
        {
            lock (_progressiveData)
            {
                return new ServiceResponseProgressiveData
                {
                    ProgressiveData = _progressiveData.ToList(),
                    UpdateTime = _progressiveDataLastUpdateTime
                };
            }
        }

        internal ServiceResponseCloudInfo CreateCloudInfoResponse()
        {
            return new ServiceResponseCloudInfo
            {
                AccessToken = _licenseManager.AccessToken,
                DeviceId = _licenseManager.DeviceId
            };
        }

        #region actions

        /// <summary>
        /// "Reboot", in any case, reboots the machine. Every other value restarts the service, with
        /// a warning logged first when it is not "Restart Service". For example, a null action logs
        /// the warning and then restarts the service.
        /// </summary>
        internal void PerformNetworkUnavailabilityAction()
        {
            string action = DeviceSettings.NetworkUnavailabilityAction;
            Logging.LogAdmin($"Network unavailability has exceeded the threshold of {DeviceSettings.NetworkUnavailabilityThreshold}." +
                $" Performing action \"{action}\".");
            if (string.Equals(action, "Reboot", StringComparison.OrdinalIgnoreCase))
            {
                RestartMachine(PlayerCloseReason.RestartNetworkUnavailable);
            }
            else
            {
                if (!string.Equals(action, "Restart Service", StringComparison.OrdinalIgnoreCase))
                {
                    Logging.Logger.Warn($"Unexpected {nameof(DeviceSettings.NetworkUnavailabilityAction)} value \"{action}\". Defaulting to Restart Service.");
                }
                _helper.RestartService();
            }
        }

        /// <summary>
        /// The reboot is in a finally block, so it is requested even when recording the shutdown
        /// reason throws. That exception then propagates after the reboot call returns.
        /// </summary>
        internal void RestartMachine(PlayerCloseReason reason)
        {
            try
            {
                _licenseManager.RegisterShutdownReason(reason);
            }
            finally
            {
                _helper.Reboot();
            }
        }

        #endregion

        public void HandleSessionEnded()
        {
            _licenseManager.HandleShutdown();
        }

        /// <summary>
        /// A relative path is resolved under the channel's content folder. The source is copied to
        /// a new temporary file and awaited, then closed. The move into place runs on a background
        /// task, so this method returns before the file arrives. After a successful move, the
        /// player is sent the final path; a failed move is only logged.
        /// </summary>
        public async Task StoreDataAsync(string destPath, string destChannelId, Stream sourceStream)
        {
            // A relative path is taken from the channel's content folder.
            if (!Path.IsPathRooted(destPath))
            {
                destPath = Path.Combine(Paths.LocalContentPath(destChannelId), destPath);
            }

            string tempPath = Path.GetTempFileName();
            using (var tempStream = File.Create(tempPath))
            {
                await sourceStream.CopyToAsync(tempStream);
            }
            sourceStream.Close();

            _ = Task.Factory.StartNew(() =>
            {
                try
                {
                    var filePermissionsHandler = new ContentManager.Util.WindowsFilePermissionsHandler();
                    ContentManager.Util.IO.MoveFile(tempPath, destPath, true, filePermissionsHandler, 5);
                }
                catch (Exception e)
                {
                    Logging.Logger.Error($"StoreData: Couldn't save source data to path \"{destPath}\".", e);
                    return;
                }

                SendRequestToListenersAsync<PlayerResponseSuccess>(
                        new PlayerRequestUpdateFile
                        {
                            Path = destPath
                        });

                Logging.Logger.Info($"StoreData: Successfully saved source data to path \"{destPath}\".");
            });
        }

        /// <summary>
        /// Passes true for the archive upload only when the license manager is not sending logs to
        /// the cloud.
        /// </summary>
        internal void UploadLogsAsync(bool fromCommand)
        {
            bool uploadArchiveToZalvatroDiag = !_licenseManager.WantSendLogsToZalvatroCloud;
            _zalvatroServicesUploadManager.UploadLogsAsync(fromCommand, uploadArchiveToZalvatroDiag);
        }

        /// <summary>
        /// Requests a cloud log upload only with a valid cloud license. Otherwise a warning is
        /// logged and the player is sent an error message of type "LogUploadToCloud".
        /// </summary>
        internal void UploadLogsToCloudAsync()
        {
            if (_licenseManager.IsCloudValid)
            {
                _licenseManager.RequestLogUpload();
            }
            else
            {
                Logging.Logger.Warn("Error uploading logs to ZALVATRO Cloud. ZALVATRO Cloud license not activated.");
                BroadcastServiceMessage("LogUploadToCloud", "Error uploading logs: ZALVATRO Cloud license not activated", null, true);
            }
        }

        internal void ClearLogs()
        {
            _logFileProcessor.ClearLogFiles();
        }

        internal void UploadStatusAsync(bool includeFileInfo)
        {
            _zalvatroServicesUploadManager.UploadStatusAsync(includeFileInfo);
        }

        internal void NotifyPlayerStarted()
        {
            _licenseManager.NotifyPlayerStarted();
        }

        internal void NotifyPlayerStopped(PlayerCloseReason reason)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("ServiceMain.NotifyPlayerStopped 1/6 " + reason);
            }
            _licenseManager.NotifyPlayerStopped(reason);
        }

        internal async Task PublishPlayerCommand(ContentManager.DataModel.PlayerCommand command, IEnumerable<string> deviceNames)
        {
            await _licenseManager.PublishCommand(command, deviceNames);
        }

        /// <summary>
        /// Uploads when the caller wants an upload and no screenshot message is pending, or
        /// whenever screenshot sending is on in the device settings. For example, wantUpload true
        /// with a pending message uploads only when that setting is on.
        /// </summary>
        internal async Task HandleScreenshotUpdated(bool wantUpload)
        {
            bool hasPendingScreenshotMessage = _licenseManager != null;
            if (hasPendingScreenshotMessage)
            {
                hasPendingScreenshotMessage = await _licenseManager.CheckForPendingScreenshotMessage();
            }

            if ((!hasPendingScreenshotMessage && wantUpload) || (DeviceSettings.UseZalvatroServices && DeviceSettings.WantSendScreenshot))
            {
                await _zalvatroServicesUploadManager.UploadScreenshotAsync();
            }
        }

        internal ZalvaTro.WebServicesShared.ContentFileInfo[] ChannelFileInfos(IEnumerable<string> channelIds)
        {
            return _zalvatroServicesUploadManager.ChannelFileInfos(channelIds);
        }

        internal ZalvaTro.WebServicesShared.ContentFileInfo ChannelFileInfo(string channelId)
        {
            return _zalvatroServicesUploadManager.ChannelFileInfo(channelId);
        }

        #region IDisposable support

        /// <summary>
        /// The finalizer reaches Dispose(false), which releases nothing and only sets the disposed
        /// flag.
        /// </summary>
        ~MainTask()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the parts in a fixed order. Display and pipe handlers are removed first, and
        /// monitors, licensing, downloads and the timer are stopped. Then the uploader, the
        /// updater, the listeners, the receiver and the deployment manager are shut down, and
        /// device and profile state is saved last. Most later steps sit in their own try blocks, so
        /// a failure there is logged and the next step still runs. The _isDisposed flag makes
        /// repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    NetworkChange.NetworkAddressChanged -= NetworkAddressChangedCallback;

                    DisplayControl.DisplayInfoChanged -= DisplayControl_DisplayInfoChanged;
                    DisplayControl.MonitorOpened -= DisplayControl_MonitorOpened;
                    try
                    {
                        DisplayControl.Close();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: Error closing DisplayControl.", e);
                    }

                    DisposeProcessMemoryMonitor();

                    DisposePlayerRestarter();

                    _licenseManager.Dispose();

                    _downloadService.Dispose();

                    try
                    {
                        _timer.Elapsed -= Timer_Elapsed;
                        _timer.Dispose();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: DisposeTimer failed.", e);
                    }
                    try
                    {
                        DisposeZalvatroServicesUploadManager();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: DisposeZalvatroServicesUploadManager failed.", e);
                    }
                    try
                    {
                        PlayerSoftwareUpdate.SoftwareUpdater.DisposeInstance();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: DisposeSoftwareUpdater failed.", e);
                    }
                    try
                    {
                        DisposePlayerLayer();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: DisposePlayerLayer failed.", e);
                    }
                    try
                    {
                        _ipcMessageReceiver.RequestReceived -= IpcMessageReceiver_RequestReceived;
                        _ipcMessageReceiver.Dispose();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: DisposeIpcMessageReceiver failed.", e);
                    }
                    try
                    {
                        // Configurations are saved before the deployment manager is disposed,
                        // while it can still write them.
                        DeploymentManager.CleanAllConfigurations();
                        DeploymentManager.Dispose();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: DeploymentManager disposal failed.", e);
                    }
                    try
                    {
                        // Runs after the listeners are disposed, so it does not try to notify the
                        // player. It still saves the device and updates the cloud shadow.
                        CleanDevice(notifyPlayer: false);
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: CleanDevice failed.", e);
                    }
                    try
                    {
                        _profileManager?.CleanAll(updateTimestamp: true);
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("OnStop: CleanAll on profiles failed.", e);
                    }

                    Logging.LogAdmin("Stopped.");
                }

                _isDisposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Used by ConfigureDeviceManagementSettings when a software update URL is set. It always
        /// returns that fixed URL and ignores the company id, the device id and the cancellation
        /// token.
        /// </summary>
        private class CustomSoftwareUpdateService : DeviceManagement.ISoftwareUpdateService
        {
            public CustomSoftwareUpdateService(string softwareUpdateUrl)
            {
                _softwareUpdateUrl = softwareUpdateUrl;
            }

            public Task<string> GetPackageUrl(string companyId, string deviceId, System.Threading.CancellationToken cancelToken)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug($"Using custom software update package URL {_softwareUpdateUrl}");
                }
                return Task.FromResult(_softwareUpdateUrl);
            }

            private readonly string _softwareUpdateUrl;
        }

    }
}
