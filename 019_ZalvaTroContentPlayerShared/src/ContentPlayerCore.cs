/*
 * Runs the content player process for one profile. It parses the command line, sets up the shared
 * download cache and logging, then either shows the configuration dialog by itself or starts the
 * player. Starting the player means registering with the local service, checking the license and
 * waiting for a deployment. Settings, deployment configurations and profile data come from the
 * service through requests, and later updates arrive as player requests that HandlePlayerRequest
 * sorts by type into events and deferred callbacks. A separate monitor process is driven with
 * posted window messages that carry a profile ID, including a 30-second heartbeat, and play events
 * go to a local play log and a cloud play log that InitializePlayLog creates once a deployment is
 * available. Flags shared across threads, such as the settings-update, reporting-info and
 * deployment-refresh states, each have their own lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared.CloudPlayLog;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.Download;
using ZalvaTro.PlayerManagerLink;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZALVATRO.CloudClient;
using ZALVATRO.CoreLogging;
using ZALVATRO.DeviceManagement;
using ZALVATRO.PlayerSoftwareUpdate;
using ZALVATRO.UtilWebApiClient;
using PInvoke;
using Signage;
using Signage.Assets;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Performers;
using Signage.TV;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using PlayLogItem = ContentManager.DataModel.PlayLogItem;
using PlayLogItemEnd = ContentManager.DataModel.PlayLogItemEnd;

namespace ZalvaTro.ContentPlayerShared
{
    public abstract partial class ContentPlayerCore : AppCore
    {
        /// <summary>
        /// The same instance is kept for the object's whole life; AssignProfileSettings calls
        /// Assign on it rather than replacing it, so code holding this reference sees later
        /// updates.
        /// </summary>
        public ProfileSettings ProfileSettings { get; } = new ProfileSettings();
        public enum ConfigurationDialogResult
        {
            StandardDialogResult = 0,
            Exit = 1
        }

        /// <summary>
        /// Carries the text and caption that RaiseErrorMessageBox hands to ErrorMessageBox
        /// subscribers; this class decides nothing about how the message is shown.
        /// </summary>
        public class ErrorMessageBoxEventArgs : EventArgs
        {
            public readonly string Message;
            public readonly string Caption;

            public ErrorMessageBoxEventArgs(string message, string caption)
            {
                Message = message;
                Caption = caption;
            }
        }

        /// <summary>
        /// Like ProfileSettings, this instance is updated in place by AssignProfileSettings'
        /// sibling AssignProfileStatus and by the play and error logging methods, which set
        /// IsRunning, LastContentPlayed and LastError fields on it.
        /// </summary>
        public ProfileStatus ProfileStatus { get; } = new ProfileStatus();

        #region Fields
        /// <summary>
        /// Guards _profileName and _licenseActivator, which can be read from threads other than the
        /// one that runs startup.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Total phase count shown on the splash; CreateSplashScreenIfRequested sets phase 1 and
        /// ContentPlayerMain sets phases 2 and 3.
        /// </summary>
        private const int SplashPhaseCount = 3;
        private string _profileName;
        /// <summary>
        /// Held from a successful ContentPlayerMain start until DisposeInstanceLock releases it, so
        /// a second process for the same profile sees the player as already open.
        /// </summary>
        private PlayerInstanceSynchronizer _instanceLock;
        /// <summary>
        /// These nullable flags hold command-line overrides; null means the argument was not given
        /// and the matching setting is used instead.
        /// </summary>
        private bool? _usePlayerMonitor;
        private bool? _showChrome;
        private bool? _showChromeCloseButton;
        private XmlTraceListener _xmlListener;
        private KeyboardHook _kbHook;
        /// <summary>
        /// Window message ID stored by the first InitializeKeyboardHook call and used when
        /// intercepted keys are posted on.
        /// </summary>
        private int _kbHookMessageId;
        /// <summary>
        /// Guards _updatingSettings so that only one SaveSettingsAsync request is in flight at a
        /// time.
        /// </summary>
        private readonly object _updateSettingsLock = new object();
        private ErrorLog _playLog;
        private CloudPlayLogManager _cloudPlayLog;
        /// <summary>
        /// Guards _updatingDeploymentReportingInfo, the re-entry flag of
        /// UpdateDeploymentReportingInfo.
        /// </summary>
        private readonly object _updateDeploymentReportingInfoLock = new object();

        private readonly DeploymentConfigurationManager _deploymentConfigurationManager = new DeploymentConfigurationManager();
        /// <summary>
        /// Guards _deploymentConfigurationRefreshState and also serves as the Monitor object that
        /// RefreshDeploymentConfigurations waits on and the refresh thread pulses.
        /// </summary>
        private readonly object _deploymentManagerLock = new object();
        /// <summary>
        /// Set by the configuration-only argument; Main then shows only the configuration dialog
        /// and never starts the player.
        /// </summary>
        private bool _showConfigurationDialogOnly;
        private bool? _showSplash;
        /// <summary>
        /// Both flags are set only while ProcessArgs runs; the first suppresses the splash screen
        /// and the second changes monitor start-up and temp-file cleanup in MainFormLoaded.
        /// </summary>
        private volatile bool _invokedFromMonitor;
        private volatile bool _restartedFromUpdate;
        /// <summary>
        /// Null when no splash was requested, and reset to null after MainFormLoaded closes it, so
        /// every splash helper below becomes a no-op after that.
        /// </summary>
        private ISplashScreen _splashScreen;

        private bool _updatingSettings;
        private bool _updatingDeploymentReportingInfo;
        /// <summary>
        /// Starts as Ready, the enum's zero value, which is the only state in which
        /// RefreshDeploymentConfigurations will start a refresh.
        /// </summary>
        private DeploymentConfigurationRefreshState _deploymentConfigurationRefreshState;

        private readonly object _heartbeatLock = new object();
        /// <summary>
        /// Period of the heartbeat timer; the same value, in milliseconds, is posted to the monitor
        /// as the interval it should expect.
        /// </summary>
        private static readonly TimeSpan HeartbeatTimerInterval = TimeSpan.FromSeconds(30);
        private System.Threading.Timer _heartbeatTimer;

        /// <summary>
        /// Created on first use by the LicenseActivator property and set back to null by
        /// ClearLicenseActivator; license activation results are forwarded to it only while it
        /// exists.
        /// </summary>
        private LicenseActivator _licenseActivator;
        #endregion

        /// <summary>
        /// Used as the factory that ThreadedSplashScreen calls to build the actual splash UI.
        /// </summary>
        protected abstract ISplashScreen CreateSplashScreen();

        protected abstract void ShowStatusForm(string caption);
        protected abstract void ShowContentPlayerConfigurationError(string message);
        protected abstract void ShowConfigurationDialogAsMainForm();
        protected abstract void RunApplication();
        protected abstract void HandleApplicationExit();
        protected abstract void HandleApplicationRestart();
        protected abstract void HandleApplicationGracefullyRestart();
        /// <summary>
        /// StartNewInstance treats the result as whether a deployment became available; false leads
        /// to pausing the monitor instead of running the player window.
        /// </summary>
        protected abstract bool WaitForDeploymentFile(string message);
        public abstract void HideCursor();
        protected abstract IDeviceActivationControl CreateDeviceActivationControl();
        protected ContentPlayerCore()
        {
        }

        /// <summary>
        /// Used both as the dialog title and, in ConfigurationDialogMain, to find and focus an
        /// already open configuration dialog.
        /// </summary>
        public static string DefaultConfigurationDialogCaption =>
            "Configuration - " + ContentPlayerConstants.ContentPlayerAppName + " Version " + Forms.ApplicationVersion;

        /// <summary>
        /// Reason reported to the service when the player stops.
        /// </summary>
        protected PlayerCloseReason? CloseReason { get; set; }
        
        // True when this shutdown is caused by an unhandled error.
        public bool RestartingDueToUnhandledError { get; private set; }

        /// <summary>
        /// Reads and clears CloseReason in one step, so a reason is reported to the service once
        /// and a later stop reports null unless a new reason is set.
        /// </summary>
        private PlayerCloseReason? UseCloseReason()
        {
            var result = CloseReason;
            CloseReason = null;
            return result;
        }

        #region Properties

        public string ProfileName
        {
            get { lock (_lock) { return _profileName; } }
        }

        /// <summary>
        /// A /monitor= command-line value takes precedence; without one the device setting decides.
        /// </summary>
        public bool UsePlayerMonitor
        {
            get
            {
                return _usePlayerMonitor ?? DeviceSettings.UsePlayerMonitor;
            }
        }

        /// <summary>
        /// A /chrome= command-line value takes precedence over the profile setting.
        /// </summary>
        public bool ShowChrome
        {
            get { return _showChrome ?? ProfileSettings.ShowChrome; }
        }

        /// <summary>
        /// A /chromecontrols= command-line value takes precedence over the profile setting.
        /// </summary>
        public bool ShowChromeCloseButton
        {
            get { return _showChromeCloseButton ?? ProfileSettings.ShowChromeCloseButton; }
        }

        public bool InvokedWithHighPriority { get; private set; }

        /// <summary>
        /// True when the player was started with high priority or the profile marks it as the
        /// principal application on the default desktop.
        /// </summary>
        public bool IsTopMostWindow
        {
            get { return InvokedWithHighPriority || ProfileSettings.IsPrincipalApplicationOnDefaultDesktop; }
        }

        /// <summary>
        /// False when no splash screen exists, so WaitForService then keeps retrying until
        /// registration succeeds.
        /// </summary>
        private bool DidUserCancelSplashScreen => _splashScreen?.Canceled == true;

        /// <summary>
        /// A splash is shown unless the player was launched by the monitor or /splash explicitly
        /// turned it off; no /splash argument (null) counts as showing it.
        /// </summary>
        protected virtual bool CanShowSplashScreen => !_invokedFromMonitor && _showSplash != false;

        /// <summary>
        /// Creates the splash on its own thread and starts it at phase 1, so progress stays visible
        /// while this thread blocks on service registration.
        /// </summary>
        private void CreateSplashScreenIfRequested()
        {
            if (CanShowSplashScreen)
            {
                _splashScreen = new ThreadedSplashScreen(
                    CreateSplashScreen,
                    splashScreen =>
                    {
                        splashScreen.SetPhase("Initializing service communication", 1, SplashPhaseCount);
                    });

                _splashScreen.Run();
            }
        }

        /// <summary>
        /// These splash helpers do nothing when no splash exists, so callers need no null checks.
        /// </summary>
        private void ShowSplashScreen()
        {
            _splashScreen?.Show();
        }

        private void SetSplashPhase(string text, int phaseNumber, int totalPhaseCount)
        {
            _splashScreen?.SetPhase(text, phaseNumber, totalPhaseCount);
        }

        private void HideSplashScreen()
        {
            _splashScreen?.Hide();
        }

        private void CloseSplashScreen()
        {
            _splashScreen?.Close();
        }

        #endregion

        #region Methods (public)

        /// <summary>
        /// Order matters: ProcessArgs must run first because it sets the profile name that the log
        /// directory and the instance lock depend on.
        /// </summary>
        public void Main(string[] args)
        {
            // Set to -1 when arguments were rejected; the value is only written to the debug log
            // at the end of Main.
            int exitCode = 0;
            // Process the command line
            var badArgs = ProcessArgs(args);

            // Runs before any path below is resolved from Paths.
            RegistryTweaks.CheckForCustomZalvatroCommonDataPath();
            var reader = new System.Configuration.AppSettingsReader();
            // Reads the WebUserAgent entry from the application configuration and publishes it
            // through ApplicationSettings for code that builds web requests.
            string playerUserAgentValue = (string)reader.GetValue("WebUserAgent", typeof(string));
            ZalvaTro.Base.ApplicationSettings.AddSetting("WebUserAgent", playerUserAgentValue);

            ZalvaTro.Download.ProxySettings.InitializeDefaultProxy();

            if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["CheckRemoteCertificateNames"], out var checkHost)
                && !checkHost)
            {
                ServicePointManager.ServerCertificateValidationCallback
                    += (_, _, _, sslPolicyErrors) =>
                        (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
            }

            // Create cache of images, html content, etc. In the Player, we always use all content set names so we don't
            // remove files that are no longer needed.
            CreateContentCache(reader);

            // Store path to logs. This must come after profile path adjustments above!

            AwesomeAppender.LogFileDirectory = Paths.LocalContentPlayerProfileLogPath(ProfileName);

            // Write errors once path to logs is configured.
            if (badArgs != null && badArgs.Any())
            {
                foreach (var arg in badArgs)
                {
                    Logging.Logger.Warn(arg);
                }
                exitCode = -1;
            }

            // The configuration dialog runs without the error-mode handler and with logging turned
            // off.
            if (_showConfigurationDialogOnly)
            {
                // We don't want logging to wipe out our logs if we are only
                // showing the configuration dialog.
                Logging.Disable();
                ConfigurationDialogMain();
            }
            else
            {
                // The flags ask Windows not to show critical-error, fault or open-file error boxes
                // for this process; the handler's UnhandledException event is routed to
                // HandleUnhandledException until ContentPlayerMain returns and the handler is
                // disposed.
                using (var emh = new ErrorModeHandler(
                    Kernel32.ErrorModes.SEM_FAILCRITICALERRORS
                    | Kernel32.ErrorModes.SEM_NOGPFAULTERRORBOX
                    | Kernel32.ErrorModes.SEM_NOOPENFILEERRORBOX))
                {
                    emh.UnhandledException += ErrorModeHandler_UnhandledException;
                    ContentPlayerMain();
                }
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Exit code: " + exitCode);
            }
        }

        /// <summary>
        /// Reads the image memory cache size in MiB and registers the global download service with
        /// it, a shared HTTP client factory and the content cache folder.
        /// </summary>
        private static void CreateContentCache(System.Configuration.AppSettingsReader reader)
        {
            string memoryCacheSetting = (string)reader.GetValue("MemoryCacheSize", typeof(string));

            // -1 is what gets passed on when the setting is empty.
            int imageMemoryCacheSize = -1; // Drawn image cache (in MiB)

            if (string.IsNullOrEmpty(memoryCacheSetting))
            {
                Logging.Logger.Error("Empty MemoryCacheSize value. Using default.");
            }
            else if (!int.TryParse(memoryCacheSetting, out imageMemoryCacheSize))
            {
                Logging.Logger.Error($"Invalid MemoryCacheSize value: \"{memoryCacheSetting}\". Using default.");
            }

            // One HttpClientFactory instance is shared by the cloud client, the layer factory and
            // the download service.
            var httpClientFactory = new HttpClientFactory();
            CloudClientFactory.RegisterHttpClientFactory(httpClientFactory);
            var layerFactory = new LayerFactory(httpClientFactory);
            
            // The cache path is requested with a null channel, so one cache is shared by all
            // channels rather than one per channel.
            global::Signage.Settings.RegisterDownloadService(
                imageMemoryCacheSize, 
                Paths.LocalContentCachePath(null), 
                new WindowsFilePermissionsHandler(), 
                layerFactory, 
                new DbConnectionFactory(),
                httpClientFactory);
        }

        /// <summary>
        /// Forwards unhandled exceptions reported by the error-mode handler to the restart logic in
        /// HandleUnhandledException.
        /// </summary>
        void ErrorModeHandler_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e);
        }

        /// <summary>
        /// Shows the configuration dialog as the main form, allowing only one such dialog at a
        /// time; a second launch just brings the existing dialog forward by its caption.
        /// </summary>
        private void ConfigurationDialogMain()
        {
            using (var instance = new ConfigurationDialogSynchronizer())
            {
                // Is there an existing configuration dialog?
                if (!instance.IsOurInstance)
                {
                    FocusApplication(null, DefaultConfigurationDialogCaption);
                    return;
                }

                // The status form is shown before contacting the service, which can take a while.
                ShowStatusForm("Loading Content Player configuration...");
                InitializeServiceMessageSender();

                // Settings must load fully before the dialog is shown; on any missing part only an
                // error is shown and the dialog never opens.
                string errorMessage = LoadSettingsForConfigurationDialog();
                if (errorMessage == null)
                {
                    // The IPC receiver exists only while the dialog is open and is disposed right
                    // after it closes.
                    InitializeIpcMessageReceiver(ZalvaTro.ContentPlayerShared.IPC.PipeNames.ConfigurationDialogServerPipeName);
                    RegisterWithService();

                    ShowConfigurationDialogAsMainForm();
                    DisposeIpcMessageReceiver();
                }
                else
                {
                    ShowContentPlayerConfigurationError(errorMessage);
                }

                // Both disposals run whether or not the dialog opened, because the service sender
                // was created before loading settings.
                DisposeDeploymentManager();
                DisposeServiceMessageSender();
            }
        }

        /// <summary>
        /// Returns null on success or a message naming the first missing part, checked in this
        /// order: the whole reply, device settings and status, deployment configurations, then
        /// player profiles.
        /// </summary>
        private string LoadSettingsForConfigurationDialog()
        {
            var settings = RetrieveAllSettingsAndStatuses();
            string errorMessage;

            // An empty profile list counts as missing, but a list without this profile only logs
            // an error and keeps default settings.
            if (settings == null)
            {
                errorMessage = "The Content Player Service did not provide any settings. Ensure that the service is running.";
            }
            else if (settings.DeviceSettings == null || settings.DeviceStatus == null)
            {
                errorMessage = "The Content Player Service did not provide device settings. Ensure that the service is running.";
            }
            else if (settings.DeploymentConfigurations == null)
            {
                errorMessage = "The Content Player Service did not provide deployment configurations. Ensure that the service is running.";
            }
            else if (settings.PlayerProfiles == null || !settings.PlayerProfiles.Any())
            {
                errorMessage = "The Content Player Service did not provide player profiles. Ensure that the service is running.";
            }
            else
            {
                errorMessage = null;

                AssignDeviceSettings(settings.DeviceSettings);
                AssignDeviceStatus(settings.DeviceStatus);
                _deploymentConfigurationManager.SetConfigurations(settings.DeploymentConfigurations);

                try
                {
                    // First throws when no key matches this profile, and the catch turns that into
                    // a logged error with the defaults left in place.
                    var playerProfile = settings.PlayerProfiles.First(kvp => Paths.AreProfileNamesEqual(kvp.Key, ProfileName)).Value;
                    AssignProfileSettings(playerProfile.Settings);
                    AssignProfileStatus(playerProfile.Status);
                }
                catch
                {
                    Logging.Logger.Error("Service did not provide player profile matching \"" + ProfileName + "\". Using default settings.");
                }

            }

            return errorMessage;
        }

        /// <summary>
        /// Runs the player for one profile: takes the per-profile instance lock, waits for the
        /// service, loads settings, checks the license and then runs the player until it exits.
        /// </summary>
        private void ContentPlayerMain()
        {
            var instanceLock = new PlayerInstanceSynchronizer(ProfileName);
            // Another process already owns this profile, so the new lock is released at once and
            // that process's window is focused instead.
            if (instanceLock.IsAlreadyOpen)
            {
                instanceLock.Dispose();
                ShowExistingInstance();
                return;
            }
            _instanceLock = instanceLock;

            // The finally block releases every resource, including the instance lock, however
            // startup ends.
            try
            {
                Logging.LogAdmin(ApplicationStartingMessage);

                CreateSplashScreenIfRequested();
                InitializeHeartbeatTimer();

                // False only when the user cancels the splash while the service is still
                // unreachable; the player then closes without loading settings.
                if (WaitForService())
                {
                    LoadSettingsForPlayer();

                    SetSplashPhase("Checking license", 2, SplashPhaseCount);

                    // Remembered so that a license activated during CheckLicense can be detected
                    // afterwards.
                    bool wasLicenseValid = HasValidLicense;
                    CheckLicense();
                    // When the license is still invalid after the activation UI, nothing else
                    // starts and Dispose runs.
                    if (HasValidLicense)
                    {
                        SetSplashPhase("Starting player instance", 3, SplashPhaseCount);

                        ZALVATRO.ContentPlayerTasks.ZalvatroCloudUtils.RegisterWhitelist(DeviceSettings);

                        // Reload settings for when license activation occurred.
                        if (!wasLicenseValid && LicenseState == LicenseManagerLicenseState.Licensed)
                        {
                            LoadSettingsForPlayer();
                        }

                        StartNewInstance();
                    }
                }
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// Brings the already running player window forward by its product name.
        /// </summary>
        private void ShowExistingInstance()
        {
            // ReSharper disable ExceptionNotDocumented
            FocusApplication(null, ApplicationProductName);
            // ReSharper restore ExceptionNotDocumented

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Content Player is already running. Switching to that instance.");
            }
        }

        /// <summary>
        /// Sets up both IPC directions, then tries to register with the service once per second
        /// until it succeeds or the user cancels the splash.
        /// </summary>
        private bool WaitForService()
        {
            // ReSharper disable ExceptionNotDocumented
            InitializeServiceMessageSender();
            // Each profile has its own pipe name, so several players can receive service messages
            // side by side.
            InitializeIpcMessageReceiver(ZalvaTro.ContentPlayerShared.IPC.PipeNames.ContentPlayerServerPipeName(ProfileName));
            // ReSharper restore ExceptionNotDocumented

            bool registered = false;
            while (!DidUserCancelSplashScreen)
            {
                registered = RegisterWithService();
                if (registered)
                {
                    break;
                }
                // Blocks this thread for one second between registration attempts; with no splash
                // shown there is no way to cancel, so the loop continues until the service
                // answers.
                Task.Delay(1000).Wait();
            }

            if (!registered)
            {
                Logging.Logger.Error("Unable to connect with service. User canceled operation. Closing application.");
            }

            return registered;
        }

        /// <summary>
        /// Unlike the dialog loader, each part of the reply is applied on its own, so a missing
        /// part is logged and the others are still used; any exception is logged and rethrown to
        /// ContentPlayerMain.
        /// </summary>
        private void LoadSettingsForPlayer()
        {
            try
            {
                var settings = RetrieveAllSettingsAndStatuses();
                if (settings != null)
                {
                    if (settings.DeviceSettings != null)
                    {
                        AssignDeviceSettings(settings.DeviceSettings);
                    }
                    else
                    {
                        Logging.Logger.Error("Service did not provide device settings.");
                    }

                    if (settings.DeviceStatus != null)
                    {
                        AssignDeviceStatus(settings.DeviceStatus);
                    }
                    else
                    {
                        Logging.Logger.Error("Service did not provide device status.");
                    }

                    if (settings.DeploymentConfigurations != null)
                    {
                        _deploymentConfigurationManager.SetConfigurations(settings.DeploymentConfigurations);
                    }
                    else
                    {
                        Logging.Logger.Error("Service did not provide deployment configurations.");
                    }

                    if (settings.PlayerProfiles != null)
                    {
                        try
                        {
                            // First throws when no profile matches, and the catch keeps the
                            // current settings after logging.
                            var playerProfile = settings.PlayerProfiles.First(x => Paths.AreProfileNamesEqual(x.Key, ProfileName)).Value;
                            AssignProfileSettings(playerProfile.Settings);
                            AssignProfileStatus(playerProfile.Status);
                        }
                        catch
                        {
                            Logging.Logger.Error("Service did not provide player profile matching \"" + ProfileName + "\". Using default settings.");
                        }
                    }
                    else
                    {
                        Logging.Logger.Error("Service did not provide player profiles.");
                    }
                }
                else
                {
                    Logging.Logger.Error("Service did not provide any settings or statuses.");
                }
            }
            catch(Exception e)
            {
                Logging.Logger.Error("Error retrieving content player status.", e);
                throw;
            }
        }

        /// <summary>
        /// Returns null on success, otherwise returns a list of the badArgs.
        /// 
        /// Supported command line args:
        /// /monitor={true,false}
        /// /chrome={true,false}
        /// /chromecontrols={true,false}
        /// /profile={name}
        /// {footprint-ds-file}
        /// /configurationonly
        /// /launchedfrommonitor    // accompanied by /profile is required if the player was invoked from the monitor
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private IEnumerable<string> ProcessArgs(string[] args)
        {
            // With null args the method returns before MassageProfileName runs, so _profileName
            // stays unset.
            if (args == null) return null;

            var badArgs = new List<string>();

            string profileName = null;

            foreach (string argument in args)
            {
                // Flags are compared in lower case, so /ConfigurationOnly and /configurationonly
                // both match.
                string lArg = argument.ToLower();

                if (lArg == ContentPlayerConstants.PlayerArgConfigurationOnly)
                {
                    _showConfigurationDialogOnly = true;
                }
                else if (lArg == ContentPlayerConstants.PlayerArgInvokedFromMonitor)
                {
                    _invokedFromMonitor = true;
                }
                else if (lArg == ContentPlayerConstants.PlayerArgRestartedFromUpdate)
                {
                    _restartedFromUpdate = true;
                }
                else if (lArg.StartsWith($"{ContentPlayerConstants.PlayerArgPriority}", StringComparison.OrdinalIgnoreCase))
                {
                    // The original argument is split rather than the lower-cased one; only a value
                    // of "high", in any case, sets high priority.
                    var keyValue = ArgToKeyValue(argument);
                    if (string.Equals(keyValue.Value, "high", StringComparison.OrdinalIgnoreCase))
                    {
                        InvokedWithHighPriority = true;
                    }
                }
                else if (lArg.StartsWith($"{ContentPlayerConstants.PlayerArgProfile}", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first profile argument counts; for /profile=A /profile=B the
                    // profile is A.
                    if (profileName == null)
                    {
                        var keyValue = ArgToKeyValue(argument);
                        profileName = keyValue.Value;
                    }
                }
                else if (lArg.StartsWith("/monitor="))
                {
                    // The prefix tests below need the lower-cased form, so /Monitor=TRUE is
                    // handled like /monitor=true.
                    _usePlayerMonitor = ArgToBool(lArg);
                }
                else if (lArg.StartsWith("/chrome="))
                {
                    _showChrome = ArgToBool(lArg);
                }
                else if (lArg.StartsWith("/chromecontrols="))
                {
                    _showChromeCloseButton = ArgToBool(lArg);
                }
                else if (lArg.StartsWith("/splash"))
                {
                    _showSplash = ArgToBool(lArg);
                }
                else
                {
                    // Is this a zip or ds file?
                    if ((lArg.EndsWith(".ds") || lArg.EndsWith(".zip"))
                        && File.Exists(argument))
                    {
                        try
                        {
                            UnpackSign(argument);
                        }
                        catch(Exception e)
                        {
                            var msg = "Unexpected exception while unpacking sign: " + e.Message;
                            Logging.Logger.Error(msg, e);
                        }

                        continue;
                    }

                    // Anything else is reported, in lower case, once logging is ready in Main.
                    badArgs.Add("Unsupported command line argument: \"" + lArg + "\".");
                }
            }

            // The profile name is normalized and stored under _lock because ProfileName is read
            // through the same lock.
            lock (_lock)
            {
                _profileName = Paths.MassageProfileName(profileName);
            }

            // Returns null rather than an empty list when every argument was accepted, which is
            // what Main's null check expects.
            if (badArgs.Count > 0) return badArgs;
            return null;
        }

        /// <summary>
        /// Releases player resources in a fixed order: stop the heartbeat first, then the
        /// deployment refresh, both IPC directions, the play logs and the instance lock, and
        /// finally the debug trace file.
        /// </summary>
        private void Dispose()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Disposing of player resources.");
            }

            // The heartbeat stops first so no message reaches the monitor while the player is
            // shutting down.
            DisposeHeartbeatTimer();
            DisposeDeploymentManager();
            DisposeIpcMessageReceiver();
            DisposeServiceMessageSender();
            DisposePlayLog();
            DisposeInstanceLock();
            SetUseDebugFile(false);

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Finished disposing of player resources.");
            }
        }

        /// <summary>
        /// Clears the field before disposing, so a second call finds null and does nothing.
        /// </summary>
        private void DisposeInstanceLock()
        {
            var instanceLock = _instanceLock;
            _instanceLock = null;
            instanceLock?.Dispose();
        }

        /// <summary>
        /// A null argument keeps the current settings, but the ticker speed and debug listener are
        /// still applied from whatever settings are in place.
        /// </summary>
        private void AssignProfileSettings(ProfileSettings profileSettings)
        {
            if (profileSettings != null)
            {
                ProfileSettings.Assign(profileSettings);
                // Clean is called after Assign on the whole object, presumably marking the freshly
                // received settings as unchanged.
                ProfileSettings.Clean();
            }

            ControlMetrics.Instance.TickerSpeed = ProfileSettings.TickerSpeed;
            SetUseDebugFile(ProfileSettings.UseDebugListener);
        }

        /// <summary>
        /// A null status is ignored; otherwise the fields are copied in and marked clean.
        /// </summary>
        private void AssignProfileStatus(ProfileStatus profileStatus)
        {
            if (profileStatus != null)
            {
                ProfileStatus.Assign(profileStatus);
                ProfileStatus.MarkClean();
            }
        }

        /// <summary>
        /// Sends a save request to the service on a background task; callback receives null on
        /// success or an error text, and only one save may run at a time.
        /// </summary>
        public void SaveSettingsAsync(ServiceRequestSaveSettings request, Action<string> callback)
        {
            var task = Task.Factory.StartNew(() =>
            {
                // The service layer is read once so that a later change of the property cannot
                // affect this request.
                var serviceLayer = this.ServiceLayer;
                if (serviceLayer == null)
                {
                    Logging.Logger.Error("SaveSettings: _serviceLayer was null.");
                    callback?.Invoke("The Content Player Service could not be contacted.");
                    return;
                }
                
                // A second save while one is running is refused through the callback instead of
                // being queued.
                lock (_updateSettingsLock)
                {
                    if (_updatingSettings)
                    {
                        callback?.Invoke("A settings update is already in progress.");
                        return;
                    }

                    _updatingSettings = true;
                }

                try
                {
                    // Both the success and the failure handler go through CompleteSettingsUpdate,
                    // which clears the in-progress flag before calling back.
                    serviceLayer.RequestAsync<ServiceResponseSuccess>(request,
                        (sender, response) =>
                        {
                            CompleteSettingsUpdate(callback, null);
                        },
                        (sender, response) =>
                        {
                            CompleteSettingsUpdate(callback, "Content Player Service reported an error saving settings.");
                        });
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error saving configuration.", e);
                    CompleteSettingsUpdate(callback, e.Message);
                }
            });
        }

        /// <summary>
        /// Clears the in-progress flag before invoking the callback, so the callback itself may
        /// start a new save.
        /// </summary>
        private void CompleteSettingsUpdate(Action<string> callback, string error)
        {
            lock (_updateSettingsLock)
            {
                _updatingSettings = false;
            }

            callback?.Invoke(error);
        }

        public event EventHandler<ErrorMessageBoxEventArgs> ErrorMessageBox;

        protected virtual void OnErrorMessageBox(ErrorMessageBoxEventArgs e)
        {
            ErrorMessageBox?.Invoke(this, e);
        }

        /// <summary>
        /// Subclasses call this to ask subscribers to show an error box without this class touching
        /// any UI.
        /// </summary>
        protected void RaiseErrorMessageBox(string message, string caption)
        {
            OnErrorMessageBox(new ErrorMessageBoxEventArgs(message, caption));
        }

        /// <summary>
        /// Runs a command locally when the player can handle it and otherwise forwards it to the
        /// service; expired commands are dropped without either.
        /// </summary>
        public void ProcessCommand(PlayerCommand pc)
        {
            // Check expiration (command could persist since it is local to machine).
            if (pc.ExpirationDate <= DateTime.UtcNow) return;

            // First, check to see whether this is a command that needs to be handled by the service.
            bool commandWasExecuted;
            string _;
            // A command with a device attribute always goes to the service, even if the player
            // could handle it.
            if (pc.TryGetDeviceAttribute(out _))
            {
                // The command is a service command, so we force it to be routed to the service.
                commandWasExecuted = false;
            }
            else
            {
                // Check to see whether this command can be executed by the player.
                System.Action<object> callback;
                object callbackArg;
                // TryExecuteCommand can return a callback for work that must not run on this
                // thread, such as stopping the player.
                commandWasExecuted = TryExecuteCommand(pc, out callback, out callbackArg);

                if (commandWasExecuted && callback != null)
                {
                    // The callback runs on a thread-pool task with its argument, so ProcessCommand
                    // returns before the player stops.
                    Task.Factory.StartNew(callback, callbackArg);
                }
            }

            if (!commandWasExecuted)
            {
                SendCommandToService(pc);
            }
        }

        /// <summary>
        /// Wraps one command in a perform-command request and sends it without waiting; any
        /// failure, including a null ServiceLayer, is caught and logged.
        /// </summary>
        public void SendCommandToService(PlayerCommand pc)
        {
            try
            {
                var serviceLayer = this.ServiceLayer;
                var request = new ServiceRequestPerformPlayerCommand
                {
                    Commands = new[] { pc }
                };
                serviceLayer.RequestAsync<ServiceResponseSuccess>(request);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Unable to send command \"" + pc + "\"", e);
            }
        }

        /// <summary>
        /// Asks the service to start cloud license activation; the invite code travels as the
        /// InviteCode attribute and may be empty.
        /// </summary>
        public void ActivateCloudLicense(string optionalInviteCode)
        {
            SendCommandToService(PlayerCommand.CreatePlayerCommand(nameof(ServiceCommands.ActivateCloudLicense),
                PlayerCommandMetadata.DefaultInternalTimeToLive,
                new NameValueCollection {{"InviteCode",optionalInviteCode}},
                false));
        }

        public void CheckForSoftwareUpdate()
        {
            SendCommandToService(new PlayerCommandCheckForUpdate());
        }

        /// <summary>
        /// Moves the current play logs to the profile's upload folder on request and then raises
        /// LogRolled.
        /// </summary>
        private void RollLog(PlayerRequestRollLog rollLogReq)
        {
            string originDir = Paths.LocalContentPlayerProfileLogUploadPath(ProfileName);

            // All and Reporting roll the local play log together with DeploymentInfoLog.xml, which
            // is needed to process the logs; Application rolls the cloud play log.
            switch (rollLogReq.LogTypes)
            {
                case LogFileType.All:
                case LogFileType.Reporting:
                {
                    // The field is copied locally so that a concurrent DisposePlayLog cannot null
                    // it between the check and the use.
                    var playLog = _playLog;
                    if (playLog != null)
                    {
                        try
                        {
                            playLog.Roll(originDir);

                            //copy last deployment info that is needed for processing logs
                            PlayLogFileUtils.CopyFile(Path.Combine(playLog.Directory, "DeploymentInfoLog.xml"), originDir);
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Error("Error rolling play logs.", e);
                        }
                    }
                    break;
                }
                case LogFileType.Application:
                {
                    var cloudPlayLog = _cloudPlayLog;
                    if (cloudPlayLog != null)
                    {
                        try
                        {
                            cloudPlayLog.Roll(originDir);
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Error("Error rolling Cloud play logs.", e);
                        }
                    }
                    break;
                }
            }
            // The application log is rolled for every log type, after any play-log rolling above.
            Logging.RollLog(originDir, rollLogReq.LogTypes);
            OnLogRolled(EventArgs.Empty);
        }

        public event EventHandler LogRolled;

        private void OnLogRolled(EventArgs e)
        {
            LogRolled?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<string>> ReaderIdReceived;

        private void OnReaderIdReceived(FieldEventArgs<string> e)
        {
            ReaderIdReceived?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<string>> ScriptReceived;

        private void OnScriptReceived(FieldEventArgs<string> e)
        {
            ScriptReceived?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<Dictionary<string, string>>> SetVariableReceived;

        protected virtual void OnSetVariableReceived(FieldEventArgs<Dictionary<string, string>> e)
        {
            SetVariableReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Requests progressive meter data once; the reply updates ProgressiveAssets, and later
        /// updates arrive as PlayerRequestSetProgressiveData.
        /// </summary>
        private void RetrieveProgressiveMeterDataAsync()
        {
            try
            {
                var rd = new ServiceRequestSendProgressiveData();
                ServiceLayer.RequestAsync<ServiceResponseProgressiveData>(rd,
                    (_, resp) =>
                    {
                        ServiceResponseProgressiveData response = (ServiceResponseProgressiveData) resp;
                        if (Logging.IsDebugEnabled)
                        {
                            Logging.Logger.Debug("Received progressive data with " + response.ProgressiveData.Count +
                                " entries");
                        }

                        ProgressiveAssets.SetProgressiveData(response.ProgressiveData, response.UpdateTime);
                    },
                    (_, request) => { Logging.Logger.Error("Failed to receive progressive data from service."); }
                );
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error requesting progressive data.", e);
            }
        }

        /// <summary>
        /// Runs the player for the rest of the process: each preparation step is guarded so it
        /// cannot stop startup, then it waits for a deployment if needed, runs the main window and
        /// finally closes the IPC receiver.
        /// </summary>
        private void StartNewInstance()
        {
            OnLoggingAvailable();
            SetUseDebugFile(ProfileSettings.UseDebugListener);
            // Behaviors that perform player commands are turned into PlayerCommand objects and go
            // through ProcessCommand.
            InteractionPerformer.CommandPerformed += InteractionPerformer_CommandPerformed;

            // Turn off any Windows settings that could cause the player to fail in environments outside of our support. Errors in this method will not prevent the player from starting.
            try
            {
                TweakRegistry();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error adjusting Registry.", e);
            }

            // Deletes leftover temporary files
            try
            {
                CleanTempFolder();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error cleaning temp folder.", e);
            }

            // The TV player type is taken from the profile settings each time a TV player asks.
            TvPlayer.PlayerTypeNeeded += TvPlayer_PlayerTypeNeeded;

            try
            {
                // Fetches the cloud access token and device ID from the service before any content
                // needs them.
                InitializeOidcContext();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error initializing OIDC context.", e);
            }
            
            // Start progressive meter requests
            RetrieveProgressiveMeterDataAsync();

            // Wait for a deployment if we don't have one.
            bool gotDeploymentConfiguration;
            // Without an active deployment the subclass shows the waiting message and blocks until
            // one arrives or the wait ends.
            if (ActiveDeploymentConfiguration == null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("No active deployment. Will wait for one.");
                }
                var message = ContentPlayerConstants.ContentPlayerAppName + " is installed and ready to play content." +
                              Environment.NewLine + Environment.NewLine +
                              "If you are not going to deploy to this machine using Content Manager, you should quit the signage application. The player is now waiting for a deployment.";
                gotDeploymentConfiguration = WaitForDeploymentFile(message);
            }
            else
            {
                gotDeploymentConfiguration = true;
            }

            if (gotDeploymentConfiguration)
            {
                // Initialize play log
                try
                {
                    // Play logging is set up only when a deployment exists; until then both play
                    // log fields stay null.
                    InitializePlayLog();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Failed to initialize play log.", e);
                }

                // Start Window
                try
                {
                    RunApplication();
                }
                finally
                {
                    DisposeKeyboardHook();
                }
            }
            else
            {
                // No deployment arrived, so the monitor is told to stop watching this profile and
                // not restart the player.
                PauseContentPlayerMonitor();
            }

            try
            {
                DisposeIpcMessageReceiver();
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error disposing of server pipe", e);
            }

            Logging.LogAdmin("Application is stopped.");
        }

        /// <summary>
        /// Gets the access token and device ID from the service and stores them in the cloud
        /// utilities; on any error, null values are stored instead.
        /// </summary>
        private void InitializeOidcContext()
        {
            string accessToken;
            string deviceId;

            try
            {
                ServiceLayer.Request(new ServiceRequestCloudInfo(), out ServiceResponseCloudInfo response);

                accessToken = response.AccessToken;
                deviceId = response.DeviceId;
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error retrieving access token.", e);
                accessToken = null;
                deviceId = null;
            }

            ZALVATRO.ContentPlayerTasks.ZalvatroCloudUtils.CreateOrUpdateAccessToken(accessToken, deviceId);
        }

        /// <summary>
        /// Raises the process to Above Normal priority; a failure only logs a warning.
        /// </summary>
        protected void AdjustProcessPriority()
        {
            try
            {
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            }
            catch (Exception e)
            {
                Logging.Logger.Warn("Error adjusting the priority class of the Signage application to \"Above Normal\"", e);
            }
        }

        /// <summary>
        /// A null reason keeps any CloseReason already set, for example by
        /// ReportUnhandledException.
        /// </summary>
        public void ApplicationExit(PlayerCloseReason? reason)
        {
            if (reason.HasValue)
            {
                CloseReason = reason.Value;
            }

            HandleApplicationExit();
        }

        public void ApplicationRestart()
        {
            HandleApplicationRestart();
        }

        /// <summary>
        /// After the base handling, the player reports and restarts itself only when no debugger is
        /// attached and it is not already shutting down.
        /// </summary>
        protected override void HandleUnhandledException(UnhandledExceptionEventArgs e)
        {
            base.HandleUnhandledException(e);

            // A terminating exception under a debugger shows the taskbar, presumably so the
            // debugger window can be reached.
            if (e.IsTerminating && Debugger.IsAttached)
            {
                ZalvaTro.PlayerViewCommon.TaskbarInfo.Show();
            }

            if (!Debugger.IsAttached && !IsShuttingDown)
            {
                ReportUnhandledException();
                ApplicationRestart();
            }
        }

        /// <summary>
        /// Shows the taskbar and tells the service once that the player stops because of an
        /// unhandled error; later calls do nothing.
        /// </summary>
        protected void ReportUnhandledException()
        {
            ZalvaTro.PlayerViewCommon.TaskbarInfo.Show();
            if (!RestartingDueToUnhandledError)
            {
                RestartingDueToUnhandledError = true;
                CloseReason = PlayerCloseReason.RestartDueToUnhandledException;
                // Null bounds and window state leave the saved player bounds unchanged.
                NotifyPlayerStopped(null, null);
            }
        }

        protected void ApplicationGracefullyRestart()
        {
            HandleApplicationGracefullyRestart();
        }

        /// <summary>
        /// Creates the cloud play log and the local Plays log in the profile log folder, deleting
        /// empty leftover files from earlier runs.
        /// </summary>
        private void InitializePlayLog()
        {
            _cloudPlayLog = new CloudPlayLogManager(ProfileName);
            _cloudPlayLog.DeleteEmptyFiles();

            _playLog = new ErrorLog(Paths.LocalContentPlayerProfileLogPath(ProfileName), "Plays");
            _playLog.DeleteEmptyFiles();
        }

        /// <summary>
        /// Disposes each log once and nulls the field, so repeated calls are harmless.
        /// </summary>
        private void DisposePlayLog()
        {
            if (_playLog != null)
            {
                _playLog.Dispose();
                _playLog = null;
            }
            if (_cloudPlayLog != null)
            {
                _cloudPlayLog.Dispose();
                _cloudPlayLog = null;
            }
        }

        /// <summary>
        /// Turns a behavior's command into a PlayerCommand with URL-unescaped argument names and
        /// values, then processes it like any other command.
        /// </summary>
        private void InteractionPerformer_CommandPerformed(object sender, FieldEventArgs<PlayerCommandBehavior> e)
        {
            var behavior = e.Value;

            try
            {
                // Turn arguments into dictionary
                IDictionary<string, string> attributes;
                if (behavior.Arguments != null)
                {
                    attributes = new Dictionary<string, string>();

                    foreach (var kvp in behavior.Arguments.Pairs)
                    {
                        // Keys that become equal after unescaping, such as "a%20b" and "a b", make
                        // Add throw; the whole command is then dropped and logged.
                        attributes.Add(Uri.UnescapeDataString(kvp.Key), Uri.UnescapeDataString(kvp.Value));
                    }
                }
                else
                {
                    attributes = null;
                }

                var pc = PlayerCommand.CreatePlayerCommand(
                    behavior.CommandClassName,
                    PlayerCommandMetadata.DefaultInternalTimeToLive,
                    attributes,
                    true);

                ProcessCommand(pc);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error creating PlayerCommand type from Behavior instance", ex);
            }
        }

        /// <summary>
        /// Called for proper (and safe) handling of commands dispatched to commands tagged as "should run on content player".
        /// </summary>
        /// <param name="pc"></param>
        protected override bool TryExecuteCommand(PlayerCommand pc, out Action<object> callback, out object callbackArg)
        {
            callback = null;
            callbackArg = null;

            #region Generic sign commands 

            // Returns true even when the reader ID targets another player, so such a command is
            // dropped here and never sent to the service.
            if (pc is PlayerCommandSendReaderId)
            {
                var playerCommandSendReaderId = (PlayerCommandSendReaderId)pc;
                if (CommandAppliesToThisPlayer(playerCommandSendReaderId))
                {
                    OnReaderIdReceived(FieldEventArgs.Create(playerCommandSendReaderId.ReaderId));
                }
                return true;
            }

            // A general command whose name matches but which targets another player falls through
            // and returns false, so it goes to the service.
            if (pc is PlayerCommandGeneral)
            {
                var playerCommandGeneral = (PlayerCommandGeneral)pc;

                if (string.Equals(playerCommandGeneral.CommandName, nameof(ServiceCommands.StopPlayer)) &&
                    CommandAppliesToThisPlayer(playerCommandGeneral)
                )
                {
                    // Stopping is deferred to a callback so the command handler can return before
                    // the player exits.
                    callbackArg = PlayerCloseReason.UserRequestedStopFromCommand;
                    callback = StopPlayerCommandCallback;
                    return true;
                }

                if (string.Equals(playerCommandGeneral.CommandName, nameof(ServiceCommands.RunScript)) &&
                    CommandAppliesToThisPlayer(playerCommandGeneral))
                {
                    //take parameters and put them in correct order
                    List<KeyValuePair<int, string>> scriptableCommands = new List<KeyValuePair<int, string>>();

                    foreach (KeyValuePair<string, string> keyValuePair in playerCommandGeneral.Attributes)
                    {
                        var numStr = keyValuePair.Key;

                        if (int.TryParse(numStr, out var order))
                        {
                            scriptableCommands.Add(new KeyValuePair<int, string>(order, keyValuePair.Value));
                        }
                    }
                    scriptableCommands.Sort((kv1, kv2) => kv1.Key.CompareTo(kv2.Key));

                    var scriptableCommandStrings = scriptableCommands.Select(kv => kv.Value);
                    var scriptableCommandScript = string.Join(Environment.NewLine, scriptableCommandStrings);

                    OnScriptReceived(FieldEventArgs.Create(scriptableCommandScript));

                    return true;
                }

                if (string.Equals(playerCommandGeneral.CommandName, nameof(ServiceCommands.SetVariable)) &&
                    CommandAppliesToThisPlayer(playerCommandGeneral)
                )
                {
                    // The attributes are copied so subscribers cannot change the command's own
                    // collection.
                    var setVariableCommandStrings = new Dictionary<string, string>(playerCommandGeneral.Attributes);
                    OnSetVariableReceived(FieldEventArgs.Create(setVariableCommandStrings));
                    return true;
                }
            }

            #endregion

            return false;
        }

        /// <summary>
        /// This method must not throw an error, since it is called after another task runs to stop the player.
        /// </summary>
        /// <param name="arg"></param>
        private void StopPlayerCommandCallback(object arg)
        {
            // This is where a command that affects the player is processed.
            var reason = (PlayerCloseReason)arg;
            PauseContentPlayerMonitorAndExit(reason);
        }

        /// <summary>
        /// Rooted paths are returned as given; a relative path such as "data\\x.txt" is resolved
        /// under the channel's local content folder.
        /// </summary>
        public static string PathFromStoreDataCommand(string path, string channelId)
        {
            if (Path.IsPathRooted(path)) return path;
            return Path.Combine(Paths.LocalContentPath(channelId), path);
        }

        /// <summary>
        /// Profile name always takes precedence over channel. Profile name can be an exact match or wildcard.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private bool CommandAppliesToThisPlayer(PlayerCommand command)
        {
            if (!String.IsNullOrEmpty(command.Profile))
            {
                var pattern = command.Profile;

                // Use exact length and contents match.
                if (pattern == "*")
                    return true;
                if (pattern.Contains('*'))
                    return Regex.IsMatch(ProfileName, pattern, RegexOptions.IgnoreCase);

                return Paths.AreProfileNamesEqual(ProfileName, pattern);
            }

            // Only when no profile is set does a channel target apply, matched the same way
            // against the active configuration's channel; without an active configuration it never
            // matches.
            if (!String.IsNullOrEmpty(command.TargetChannelId))
            {
                // Is there an active configuration?
                var config = ActiveDeploymentConfiguration;
                if (config == null)
                    return false;

                // Use exact length and contents match.
                var pattern = command.TargetChannelId;
                if (pattern == "*")
                    return true;
                if (pattern.Contains('*'))
                    return Regex.IsMatch(config.ChannelId, pattern, RegexOptions.IgnoreCase);

                return Paths.AreChannelIdsEqual(config.ChannelId, pattern);
            }

            // Without a profile or channel, the command applies to the default profile only.
            return Paths.IsDefaultProfile(ProfileName);
        }

        /// <summary>
        /// Deletes files named tmp*.tmp directly in the user temp folder; the first failed delete
        /// throws and stops the rest, and StartNewInstance logs it.
        /// </summary>
        private static void CleanTempFolder()
        {
            foreach (var f in Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp", SearchOption.TopDirectoryOnly))
            {
                File.Delete(f);
            }
        }

        /// <summary>
        /// Unpacks a deployment archive given on the command line: content entries go into the push
        /// deployment content folder and the deployment file becomes NewDeployment.xml in the push
        /// deployment folder.
        /// </summary>
        private void UnpackSign(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (var archive = new ZipArchive(fs))
                {
                    //read contents of Zip, write to file
                    var buf = new byte[64 * 1024];
                    string output;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Entries are written under the push deployment content folder by their
                        // path inside the archive (entry.FullName), so folder structure inside the
                        // archive is kept.
                        if (entry.FullName != "Deployment.xml" && entry.Name.Length > 0)
                        {
                            //remove "Content/" folder since this was the structure under "Sign Name/" folder
                            var runningPath = entry.FullName;
                            // The leading Content folder is dropped so that "Content/img/a.png"
                            // lands at "img/a.png" under the content folder; both separator styles
                            // are accepted.
                            if (runningPath.StartsWith("Content\\") || runningPath.StartsWith("Content/"))
                            {
                                //remove Content + '/' or Content + '\'
                                runningPath = runningPath.Substring("Content".Length + 1);
                            }

                            try
                            {
                                output = Path.Combine(Paths.LocalPushDeploymentContentPath, runningPath);
                            }
                            catch (Exception e)
                            {
                                Logging.Logger.Error("Unexpected error while constructing output file name from \"" + runningPath + "\".", e);
                                throw;
                            }
                            // Entries whose combined path resolves outside the content folder are
                            // logged and skipped rather than stopping the whole unpack.
                            if (!IsPathInsideFolder(output, Paths.LocalPushDeploymentContentPath))
                            {
                                Logging.Logger.Error("Skipping archive entry \"" + entry.FullName + "\" because it resolves outside the deployment content folder.");
                                continue;
                            }
                            // Creates any folders in the entry's path before the file is written.
                            Directory.CreateDirectory(Path.GetDirectoryName(output));
                            using (var s = entry.Open())
                            {
                                // FileMode.Create overwrites an existing file of the same name.
                                using (var o = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    int count;
                                    while ((count = s.Read(buf, 0, buf.Length)) > 0)
                                    {
                                        o.Write(buf, 0, count);
                                    }
                                }
                            }
                        }
                    }

                    //need to write "Deployment.xml" to NewDeployment.xml.  We use this for detecting a pushed deployment locally
                    ZipArchiveEntry deploymentEntry = archive.GetEntry("Deployment.xml");

                    // Deployment.xml is preferred; NewDeployment.xml is used only when an archive
                    // has no Deployment.xml.
                    if (deploymentEntry == null)
                    {
                        deploymentEntry = archive.GetEntry("NewDeployment.xml");
                    }

                    if (deploymentEntry != null)
                    {
                        // Written under a fixed name in the push deployment folder, which is how a
                        // pushed deployment is detected locally.
                        output = Path.Combine(Paths.LocalPushDeploymentPath, "NewDeployment.xml");
                        using (var s = deploymentEntry.Open())
                        {
                            using (
                                var o = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                int count;
                                while ((count = s.Read(buf, 0, buf.Length)) > 0)
                                {
                                    o.Write(buf, 0, count);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Resolves both paths to full form and compares them by prefix ignoring case; the trailing
        /// separator keeps "C:\\push2\\a" from counting as inside "C:\\push", and an empty folder
        /// means the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public event EventHandler<FieldEventArgs<IntPtr>> KeyboardHookHandleNeeded;

        protected virtual void OnKeyboardHookHandleNeeded(FieldEventArgs<IntPtr> e)
        {
            KeyboardHookHandleNeeded?.Invoke(this, e);
        }

        /// <summary>
        /// Installs the keyboard hook if it is not installed yet.
        /// </summary>
        /// <param name="messageId"></param>
        public void InitializeKeyboardHook(int messageId)
        {
            // Only the first call installs the hook; later calls keep the first message ID.
            if (_kbHook == null)
            {
                _kbHookMessageId = messageId;
                _kbHook = new KeyboardHook();
                _kbHook.KeyIntercepted += KeyboardHook_KeyIntercepted;
                // The hook lets Alt+Tab work and passes every key on to the next application as
                // well as raising KeyIntercepted.
                _kbHook.SetParameters(KeyboardHook.Parameters.AllowAltTab);
                _kbHook.SetParameters(KeyboardHook.Parameters.PassAllKeysToNextApp);
            }
        }

        /// <summary>
        /// Hands an intercepted key to the window that asks for it (KeyboardHookHandleNeeded), posted
        /// with the hook's message ID (KeyboardEventHandler).
        /// </summary>
        private void KeyboardHook_KeyIntercepted(object sender, KeyboardHookEventArgs e)
        {
            // Starts at IntPtr.Zero; when no subscriber sets a window handle the key is not
            // forwarded. With several subscribers the last one to set it wins.
            var handle = new FieldEventArgs<IntPtr>(IntPtr.Zero);
            OnKeyboardHookHandleNeeded(handle);
            if (handle.Value == IntPtr.Zero)
            {
                return;
            }

            KeyboardEventHandler.Post(handle.Value, _kbHookMessageId, e.KeyCode, e.Character, e.Modifiers);
        }

        /// <summary>
        /// Unhooks the event before disposing, and nulls the field so InitializeKeyboardHook can
        /// install a new hook later.
        /// </summary>
        public void DisposeKeyboardHook()
        {
            if (_kbHook != null)
            {
                _kbHook.KeyIntercepted -= KeyboardHook_KeyIntercepted;
                _kbHook.Dispose();
                _kbHook = null;
            }
        }

        /// <summary>
        /// An empty or whitespace URL in device settings is returned as null, as is a missing
        /// DeviceSettings.
        /// </summary>
        protected string ZalvatroCloudApiBaseUrlFromSettings
        {
            get
            {
                var url = DeviceSettings?.ZalvatroCloudApiBaseUrl;
                if (string.IsNullOrWhiteSpace(url))
                {
                    url = null;
                }
                return url;
            }
        }

        /// <summary>
        /// Only without a debugger, and any failure is logged rather than rethrown.
        /// </summary>
        private static void TweakRegistry()
        {
            if (!Debugger.IsAttached)
            {
                // Do this only in non-debug mode because it writes to the user’s registry hive.
                try
                {
                    RegistryTweaks.SuppressWindowsErrorReportingUI();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Unexpected exception adjusting Registry.", e);
                }
            }
        }

        /// <summary>
        /// Answers each request with the profile's current TV player type, so a settings change
        /// applies to the next player created.
        /// </summary>
        private void TvPlayer_PlayerTypeNeeded(object sender, FieldEventArgs<TvPlayerType> e)
        {
            e.Value = ProfileSettings.TvPlayerType;
        }

        /// <summary>
        /// Builds a stand-alone deployment for this machine that shows a fixed error text above a
        /// scrolling ticker with the software version; CreatePlayerContext uses it when the
        /// deployment file cannot be loaded.
        /// </summary>
        protected virtual DeploymentData CreateErrorDeployment()
        {
            // Create the error deployment
            var eternalDaily = new Recurrence
            {
                IsAllDay = true,
                Pattern = new DailyRecurrencePattern(),
                Range = new EternalRange()
            };

            #region Error Text

            TextContent textContent = new TextContent
            {
                Name = "Error Text",
                Text = "The deployment file could not be read.",
                Duration = TimeSpan.Zero,
                SuggestedRecurrence = eternalDaily
            };

            #endregion

            #region Error Ticker

            // The ticker text is markup whose variable reference is filled in with the software
            // version system variable at play time.
            var tickerContent = new TextContent
            {
                Name = "Error Ticker",
                IsMarkup = true,
                Text = "Software version is {&var:" + Channel.SystemVariableNameSoftwareVersion + "}.",
                Duration = TimeSpan.Zero,
                SuggestedRecurrence = eternalDaily
            };

            #endregion

            #region Error Template

            // Sized to the primary screen's working area, which excludes the taskbar.
            var templateContent = new FormatTemplate
            {
                Name = "Error Template",
                Size = Screen.PrimaryScreen.WorkingArea.Size,
                SuggestedRecurrence = eternalDaily
            };

            // The main region fills everything except a 66-pixel strip; with a 1920x1040 working
            // area it is 1920x974 at (0,0).
            var templateMainRegion = new FormatTemplateRegion
            {
                Name = "Main",
                Location = new Point(0, 0),
                Size = Size.Subtract(templateContent.Size, new Size(0, 66))
            };

            // The ticker strip sits directly below the main region; with the example above it is
            // 1920x66 at y = 974.
            var templateTickerRegion = new FormatTemplateRegion
            {
                Name = "Ticker",
                ScrollsText = true,
                Size = new Size(templateContent.Width, 66),
                X = 0,
                Y = templateMainRegion.Bounds.Bottom
            };

            templateContent.AddRegion(templateMainRegion);
            templateContent.AddRegion(templateTickerRegion);
            // The main region is marked as the sequence region of the template.
            templateContent.SequenceRegionId = templateMainRegion.UniqueId;

            #endregion

            var scheduledErrorText = new ScheduledContent { Content = textContent };
            scheduledErrorText.AddRecurrence(eternalDaily);

            var scheduledErrorTemplate = new ScheduledFormatTemplate { Content = templateContent };
            scheduledErrorTemplate.AddRecurrence(eternalDaily);

            // The first scheduled region gets the error text and the second the ticker, matching
            // the order the regions were added above.
            scheduledErrorTemplate.ScheduledContents.First().AddContent(scheduledErrorText);
            
            var scheduledErrorTicker = new ScheduledContent { Content = tickerContent };
            scheduledErrorTicker.AddRecurrence(eternalDaily);
            scheduledErrorTemplate.ScheduledContents.ElementAt(1).AddContent(scheduledErrorTicker);

            var playlist = new Playlist();
            playlist.AddScheduledTemplate(scheduledErrorTemplate);

            var machine = new Machine
            {
                Playlist = playlist
            };
            // Both names are set to this computer's name, presumably so FindMachine locates this
            // machine in the error deployment.
            machine.ComputerName = machine.Name = System.Environment.MachineName;
            var company = new Company();
            company.AddPlayer(machine);

            var deployment = new DeploymentData();
            deployment.AvailableContent = new Content[] { textContent, tickerContent };
            deployment.AvailableTemplates = new FormatTemplate[] { templateContent };
            deployment.Company = company;
            return deployment;
        }

        /// <summary>
        /// Creates the player context for a deployment configuration.
        /// </summary>
        /// <param name="deploymentConfig"></param>
        /// <param name="playerMachine"></param>
        /// <returns></returns>
        public PlayerContext CreatePlayerContext(DeploymentConfiguration deploymentConfig, out Machine playerMachine)
        {
            // Load deployment or create an error one
            DeploymentData deployment = DeploymentUtil.DeploymentDataFromFile(
                Paths.DeploymentPath(deploymentConfig.ChannelId), new ContentManager.Util.XmlSerializer<DeploymentData>()) ?? CreateErrorDeployment();

            // Load machine
            playerMachine = deployment.FindMachine();
            // Even the error deployment must contain a machine for this computer; without one no
            // context can be built.
            if (playerMachine == null)
            {
                throw new InvalidOperationException("Deployment data playerMachine is null.");
            }

            // Create player context with player machine
            var context = new PlayerContext(playerMachine, deployment, deploymentConfig.Attributes, deploymentConfig.ChannelId);
            // A profile channel override replaces the context's variables with the override's
            // variables.
            var channelOverride = ProfileSettings.ChannelOverride;
            if (channelOverride != null)
            {
                context.OverridingVariables = channelOverride.Variables;
            }

            // Tell the context where to find the main playerMachine if we are in a portal
            if (!Paths.IsDefaultChannel(deploymentConfig.ChannelId))
            {
                // For a non-default channel the context also gets the machine of the main
                // deployment configuration.
                context.MainMachine = _deploymentConfigurationManager.MainDeploymentConfiguration.Data.FindMachine();
            }

            // Return
            return context;
        }

        /// <summary>
        /// Copies current variable values from the context into the active deployment's reporting
        /// info and writes it to disk when it is a new deployment or a value changed; a call made
        /// while another is running returns at once.
        /// </summary>
        public void UpdateDeploymentReportingInfo(IPlayerContext context, bool forNewDeployment)
        {
            lock (_updateDeploymentReportingInfoLock)
            {
                if (_updatingDeploymentReportingInfo)
                {
                    return;
                }

                _updatingDeploymentReportingInfo = true;
            }

            try
            {
                var deploymentConfiguration = ActiveDeploymentConfiguration;
                var info = deploymentConfiguration?.Data?.ReportingInfo;

                if (info != null)
                {
                    var changedVariable = false;
                    // Variables are copied only for a new deployment or when the reporting info
                    // has variables.
                    if (forNewDeployment || info.HasVariables)
                    {
                        string value = default;

                        //local variables
                        foreach (var name in info.VariableNames)
                        {
                            if (context.TryGetVariableValue(name, out value))
                            {
                                // The |= keeps the flag true once any variable has changed, so a
                                // later unchanged variable cannot reset it.
                                changedVariable |= info.SetVariableValue(name, value);
                            }
                        }

                        if (forNewDeployment || changedVariable)
                        {
                            WriteDeploymentReportingInfo(info);
                        }
                    }

                }
            }
            finally
            {
                // The flag is cleared in finally, so an exception cannot block later updates.
                lock (_updateDeploymentReportingInfoLock)
                {
                    _updatingDeploymentReportingInfo = false;
                }
            }
        }

        #region Communication with Content Player Service

        /// <summary>
        /// Chosen by the deployment configuration manager with the profile's channel override, so
        /// it can change when either the configurations or the override change.
        /// </summary>
        public DeploymentConfiguration ActiveDeploymentConfiguration
        {
            get
            {
                return _deploymentConfigurationManager.ActiveDeploymentConfiguration(ProfileSettings.ChannelOverride);
            }
        }

        #endregion

        public event EventHandler<SoftwareUpdateStatusEventArgs> SoftwareUpdateProgress;

        private void OnSoftwareUpdateProgress(SoftwareUpdateStatusEventArgs e)
        {
            SoftwareUpdateProgress?.Invoke(this, e);
        }

        /// <summary>
        /// Also decides in MainFormLoaded whether the cursor is hidden.
        /// </summary>
        public bool ShouldCheckForUserInactivity
        {
            get
            {
                // Turn off user inactivity checker when debugging (due to SQL Server etc) or when not running
                // on the default desktop (prevents errors if there is no UI desktop).
                return !Debugger.IsAttached && ProfileSettings.IsPrincipalApplicationOnDefaultDesktop;
            }
        }

        /// <summary>
        /// Fires after app's main form load event
        /// </summary>
        protected virtual void MainFormLoaded()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Main form loaded.");
            }

            // Stays null when unsupported content is not refreshed or its check fails; the player
            // still reports itself started.
            IEnumerable<SignageStatusUnsupportedContent> unsupportedContent = null;

            try
            {
                if (DeviceSettings.IsUnsupportedContentRefreshed)
                {
                    try
                    {
                        unsupportedContent = GetUnsupportedContent();
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error("Exception refreshing unsupported content.", e);
                    }
                }

                // initialize our player status with this panel's information
                NotifyPlayerStarted(unsupportedContent);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Exception updating Content Player status.", e);
            }

            // The splash is closed and dropped here, so every later splash call does nothing.
            CloseSplashScreen();
            _splashScreen = null;

            Logging.LogAdmin("Application started. Version is " + Forms.ApplicationVersion + ".");

            // The monitor is not started under a debugger, after a restart from a software update,
            // or when monitor use is turned off.
            if (!Debugger.IsAttached && !_restartedFromUpdate && UsePlayerMonitor)
            {
                StartContentPlayerMonitorAsync();
            }

            if (ShouldCheckForUserInactivity)
            {
                HideCursor();
            }

            // After an update restart, the relauncher's temporary executable is removed after a
            // five-second wait.
            if (_restartedFromUpdate)
            {
                RelauncherUnpacker.WaitAndDeleteTempExeAsync(TimeSpan.FromSeconds(5));
            }
        }

        public static IEnumerable<SignageStatusUnsupportedContent> GetUnsupportedContent()
        {
            var csc = new ContentSupportChecker();
            return csc.GetUnsupportedContent();
        }

        /// <summary>
        /// Checks unsupported content again, stores it in the device status and sends it to the
        /// service without waiting; the fresh list is returned even if sending fails.
        /// </summary>
        public IEnumerable<SignageStatusUnsupportedContent> SendUnsupportedContent()
        {
            var unsupportedContent = GetUnsupportedContent();
            DeviceStatus.UnsupportedContent = unsupportedContent?.ToArray();

            try
            {
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(
                    new ServiceRequestSetUnsupportedContent
                    {
                        NotifyPlayer = false,
                        UnsupportedContent = DeviceStatus.UnsupportedContent
                    }
                );
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error logging runtime error.", e);
            }

            return unsupportedContent;
        }

        /// <summary>
        /// Adds a debug.xml trace listener when turned on and removes and disposes it when turned
        /// off; repeated calls with the same value change nothing.
        /// </summary>
        private void SetUseDebugFile(bool value)
        {
            if (value)
            {
                if (_xmlListener == null)
                {
                    var fileName = Path.Combine(Paths.LocalContentPlayerRoot, "debug.xml");

                    _xmlListener = new XmlTraceListener(fileName);
                    Trace.Listeners.Add(_xmlListener);
                }
            }
            else if (_xmlListener != null)
            {
                Trace.Listeners.Remove(_xmlListener);
                _xmlListener.Dispose();
                _xmlListener = null;
            }
        }

        /// <summary>
        /// Logs the error, shows it in this profile's status and sends it to the service so the UI
        /// can display the last error.
        /// </summary>
        public void LogRuntimeError(RuntimeErrorEventArgs e)
        {
            Logging.Logger.Error(e.RuntimeError);

            // Display error in UI for users to preview
            ProfileStatus.LastErrorMessage = e.RuntimeError.Message;
            ProfileStatus.LastErrorTime = e.RuntimeError.When;

            // Log in service and see if problem repeats itself in UI
            try
            {
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(
                    new ServiceRequestUpdateLastError
                    {
                        NotifyPlayer = false,
                        ProfileName = ProfileName,
                        LastErrorMessage = e.RuntimeError.Message,
                        LastErrorTime = e.RuntimeError.When
                    }
                );
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error logging runtime error.", ex);
            }
        }

        /// <summary>
        /// Updates the device status only when unsupported content refresh is on, marks the profile
        /// as running and tells the service.
        /// </summary>
        private void NotifyPlayerStarted(IEnumerable<SignageStatusUnsupportedContent> unsupportedContent)
        {
            var unsupportedContentArray = unsupportedContent?.ToArray();
            if (DeviceSettings.IsUnsupportedContentRefreshed)
            {
                DeviceStatus.UnsupportedContent = unsupportedContentArray;
            }
            ProfileStatus.IsRunning = true;

            // Change status in the service so the UI can track it
            NotifyServicePlayerStarted(unsupportedContentArray);
        }

        /// <summary>
        /// Also called when the cloud connection comes back, with null unsupported content, to
        /// report the start again.
        /// </summary>
        private void NotifyServicePlayerStarted(SignageStatusUnsupportedContent[] unsupportedContent = null)
        {
            try
            {
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(
                    new ServiceRequestUpdatePlayerStarted
                    {
                        NotifyPlayer = false,
                        ProfileName = ProfileName,
                        ScreenBounds = SystemInformation.VirtualScreen,
                        UnsupportedContent = unsupportedContent
                    }
                );
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error notifying player started.", e);
            }
        }

        /// <summary>
        /// With no valid license, hides the splash while the activation control is shown and brings
        /// the splash back only if activation succeeded.
        /// </summary>
        private void CheckLicense()
        {
            if (!HasValidLicense)
            {
                HideSplashScreen();
                ShowDeviceActivationControl();
                if (HasValidLicense)
                {
                    ShowSplashScreen();
                }
            }
        }

        /// <summary>
        /// Any state other than Unlicensed counts as valid.
        /// </summary>
        private bool HasValidLicense => LicenseState != LicenseManagerLicenseState.Unlicensed;

        /// <summary>
        /// Saves bounds and window state only when given, marks the profile stopped, closes the
        /// cloud channel log and reports the stop with the pending close reason.
        /// </summary>
        public void NotifyPlayerStopped(Rectangle? playerBoundsDips, WindowState? playerWindowState)
        {
            if (playerBoundsDips != null)
            {
                ProfileSettings.PlayerBounds = playerBoundsDips.Value;
            }

            if (playerWindowState != null)
            {
                ProfileSettings.PlayerWindowState = playerWindowState.Value;
            }

            ProfileStatus.IsRunning = false;

            LogChannelStop();

            try
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug($"{nameof(ContentPlayerCore)}.{nameof(NotifyPlayerStopped)} " +
                                         $"Reason: {CloseReason}");
                }

                ServiceLayer.RequestAsync<ServiceResponseSuccess>(
                    new ServiceRequestUpdatePlayerStopped
                    {
                        NotifyPlayer = false,
                        ProfileName = ProfileName,
                        PlayerBounds = playerBoundsDips,
                        PlayerWindowState = playerWindowState,
                        Reason = UseCloseReason() // Clearing the CloseReason after use.
                    }
                );
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error notifying player stopped.", e);
            }
        }

        /// <summary>
        /// Asks the service to purge the cache of one channel without waiting for the result.
        /// </summary>
        public void PurgeCache(string channelId)
        {
            try
            {
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(
                    new ServiceRequestPurgeCache
                    {
                        ChannelId = channelId
                    });
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error requesting purge cache.", e);
            }
        }

        /// <summary>
        /// Records a content-set start in the cloud play log at local time; a null argument is
        /// ignored.
        /// </summary>
        public void LogCategoryStartForCloud(ContentSetStartEventArgs e)
        {
            if (e != null)
            {
                DateTime when = DateTime.Now;
                this._cloudPlayLog.LogCategoryStart(e.Content, e.RegionPlayer, e.TransactionGuid, e.ScheduledContentId, when);
            }
        }

        public void LogContentStartForCloud(StartEventArgs e)
        {
            if (e != null)
            {
                DateTime when = DateTime.Now;
                this._cloudPlayLog.LogPlayItem(e.ContentPlayer, e.TransactionGuid, when);
            }
        }

        /// <summary>
        /// Local time is used like the other cloud log calls; a missing cloud log makes this a
        /// no-op.
        /// </summary>
        public void LogContentEndForCloud(Guid transactionGuid, bool isPartialPlay)
        {
            DateTime when = DateTime.Now;
            this._cloudPlayLog?.LogPlayItemEnd(transactionGuid, when, isPartialPlay);
        }

        /// <summary>
        /// Cloud play logging is turned on only when the device allows it and the active
        /// deployment's machine belongs to the configured cloud channel; otherwise it is turned
        /// off.
        /// </summary>
        public void LogChannelStartForCloud()
        {
            // Okay to check here as even the player itself does not look for changes in these settings while the player is running 
            Machine mch = this.ActiveDeploymentConfiguration?.Data?.FindMachine();
            if (this.DeviceSettings.IsZalvatroCloudPlaylogEnabled &&
                mch?.DeploymentId == this.DeviceSettings.ZalvatroCloudChannelId)
            {
                DateTime when = DateTime.Now;
                this._cloudPlayLog.Enabled = true;
                this._cloudPlayLog?.LogChannelStart(this.DeviceSettings.ZalvatroCloudChannelId, when);
            }
            else
            {
                this._cloudPlayLog.Enabled = false;
            }
        }

        public void LogChannelStop()
        {
            DateTime when = DateTime.Now;
            this._cloudPlayLog?.LogChannelStop(when);
        }

        /// <summary>
        /// Writes a BeginPlay entry for logged content, updates the profile's last played content
        /// and tells the service; nothing happens before the play log exists.
        /// </summary>
        public void LogContentStart(Content content, 
                                    ScheduledFormatTemplateRegion schRegion, 
                                    long transactionId, 
                                    Guid transactionGuid,
                                    ScheduledContent scheduledContent = null)
        {
            if (content.IsLogged && _playLog != null)
            {
                DateTime when = DateTime.Now;
                ScheduledFormatTemplate parentTemplate = schRegion?.FindParentTemplate();

                string contentId = content.UniqueId.ToString();
                string contentName = content.Name;
                // For an app with a display name the log uses the app name and the scheduled
                // item's ID instead of the content's own name and ID.
                if (scheduledContent is ScheduledSignApp scheduledApp)
                {
                    // For Signature Apps, the content name is derived from the app name. The TVNC and Flash Apps has a custom display name.
                    // Only using this for Signature Sapp vs any ScheduledSignApp instance due to the huge number of app derived types that exist.
                    // This avoids casting to each app type just to check for the display name.
                    // Signature Apps are the only custom app type and since they were the first, they are used for this check.
                    if (!string.IsNullOrWhiteSpace(scheduledApp.Configuration?.DisplayName))
                    {
                        contentName = scheduledApp.Name;
                        // The ID is set to the scheduled ID and allows for creating a playlog from the server
                        contentId = scheduledContent.UniqueId.ToString();
                    }
                }

                // Missing region or template information is logged as an empty Guid and an empty
                // name.
                PlayLogItem logItem = new PlayLogItem
                {
                    Action = "BeginPlay",
                    ContentId = contentId,
                    ContentName = contentName,
                    RegionId = schRegion?.ContentUniqueId.ToString() ?? Guid.Empty.ToString(),
                    RegionName  = schRegion?.ContentName ?? string.Empty,
                    SignStatus = DeviceStatus.IsDisplayPoweredOn ? "On" : "Off",
                    TemplateId = parentTemplate?.ContentUniqueId.ToString() ?? Guid.Empty.ToString(),
                    TemplateName = parentTemplate?.ContentName ?? string.Empty,
                    TransactionId = transactionId,
                    TransactionGuid = transactionGuid,
                    When = when
                };
                _playLog.LogObject(logItem, new ContentManager.Util.XmlSerializer<PlayLogItem>());

                // Update player status UI with last content played
                PlayedContent playedContent = new PlayedContent
                {
                    When = when
                };
                // The status object gets its content details from the content itself, while When
                // matches the log entry.
                playedContent.SetContent(content);

                this.ProfileStatus.LastContentPlayed = playedContent;

                // Change status in the service so the UI can track it
                try
                {
                    ServiceLayer.RequestAsync<ServiceResponseSuccess>(
                        new ServiceRequestUpdateLastPlayedContent
                        {
                            NotifyPlayer = false,
                            ProfileName = this.ProfileName,
                            PlayedContent = playedContent
                        }
                    );
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error logging content start.", e);
                }
            }
        }

        /// <summary>
        /// Writes an end entry only for logged content that stopped for the default reason; any
        /// other stop reason leaves the play without an end entry.
        /// </summary>
        public void LogContentEnd(Content content, 
                                  long transactionId, 
                                  Guid transactionGuid,
                                  ContentPlayerStopReason stopReason = default(ContentPlayerStopReason))
        {
            DateTime when = DateTime.Now;
            if (content.IsLogged && _playLog != null && 

                // Only log if we reached the end naturally and aren't deploying or stopping during a preview.
                stopReason == default(ContentPlayerStopReason))
            {
                _playLog.LogObject(
                    new PlayLogItemEnd
                    {
                        TransactionId = transactionId,
                        TransactionGuid = transactionGuid,
                        When = when
                    },
                    new ContentManager.Util.XmlSerializer<PlayLogItemEnd>());
            }
        }

        /// <summary>
        /// Lets the play log react to a date change; does nothing before the log exists.
        /// </summary>
        public void CheckForDateBoundary()
        {
            _playLog?.CheckForDateBoundary();
        }

        /// <summary>
        /// Serializes the reporting info to the profile's deployment info file; a write failure is
        /// only logged.
        /// </summary>
        private void WriteDeploymentReportingInfo(DeploymentReportingInfo info)
        {
            if (info != null)
            {
                try
                {
                    var path = Path.Combine(Paths.LocalContentPlayerProfileDeploymentInfoPath(ProfileName));
                    new XmlSerializer<DeploymentReportingInfo>().ToFile(info, path, null);
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Failed to write deployment reporting info file.", e);
                }
            }
        }

        // Stops the player and monitor
        public void PauseContentPlayerMonitorAndExit(PlayerCloseReason reason)
        {
            // The monitor is paused first so it does not restart the player that is about to exit.
            PauseContentPlayerMonitor();
            ApplicationExit(reason);
        }

        /// <summary>
        /// Posts a stop message to the monitor window with this profile's ID in lParam; nothing
        /// waits for it to be handled.
        /// </summary>
        public void PauseContentPlayerMonitor()
        {
            ContentManager.Util.PInvoke.PostMessage(
                GetContentPlayerMonitorWindowHandle(),
                ContentPlayerUtil.UWM_P2M_STOP,
                IntPtr.Zero,
                new IntPtr(ContentPlayerConstants.ProfileNameToId(ProfileName)));
        }

        /// <summary>
        /// The close reason travels in wParam as an integer.
        /// </summary>
        public void CloseContentPlayerMonitor(ContentPlayerConstants.MonitorCloseReason reason)
        {
            var wHndl = GetContentPlayerMonitorWindowHandle();
            var intPtr = new IntPtr((int)reason);
            ContentManager.Util.PInvoke.PostMessage(
                wHndl,
                ContentPlayerUtil.UWM_P2M_CLOSE,
                intPtr,
                IntPtr.Zero);
        }

        /// <summary>
        /// Show and hide carry no profile ID, so they affect the monitor as a whole.
        /// </summary>
        public void ShowContentPlayerMonitor()
        {
            ContentManager.Util.PInvoke.PostMessage(
                GetContentPlayerMonitorWindowHandle(),
                ContentPlayerUtil.UWM_P2M_SHOW,
                IntPtr.Zero,
                IntPtr.Zero);
        }

        public void HideContentPlayerMonitor()
        {
            ContentManager.Util.PInvoke.PostMessage(
                GetContentPlayerMonitorWindowHandle(),
                ContentPlayerUtil.UWM_P2M_HIDE,
                IntPtr.Zero,
                IntPtr.Zero);
        }

        /// <summary>
        /// Runs on a thread-pool task so that starting the monitor process does not hold up the
        /// main form.
        /// </summary>
        private void StartContentPlayerMonitorAsync()
        {
            Task.Factory.StartNew(StartContentPlayerMonitor);
        }

        /// <summary>
        /// Tells a running monitor which profile's player has started.
        /// </summary>
        private void SendRegisterPlayerMessage()
        {
            ContentManager.Util.PInvoke.PostMessage(
                GetContentPlayerMonitorWindowHandle(),
                ContentPlayerUtil.UWM_P2M_REGISTERPLAYER,
                IntPtr.Zero,
                new IntPtr(ContentPlayerConstants.ProfileNameToId(ProfileName)));
        }

        public void HandleContentPlayerMonitorLaunchMessage()
        {
            // Start monitor
            SendRegisterPlayerMessage();
        }

        /// <summary>
        /// Starts the monitor executable when no monitor window exists, or else registers this
        /// player with the running monitor; failures are only logged.
        /// </summary>
        private void StartContentPlayerMonitor()
        {
            try
            {
                // If the monitor is not open, open it
                var handle = GetContentPlayerMonitorWindowHandle();
                if (handle == IntPtr.Zero)
                {
                    // ReSharper disable ExceptionNotDocumented
                    string monitorFilename;
                    List<string> argsList;
                    GetContentPlayerMonitorCommandLine(out monitorFilename, out argsList);

                    // The player's own arguments, without the executable path, are passed on to
                    // the monitor.
                    argsList.AddRange(Environment.GetCommandLineArgs().Skip(1));

                    var args = Forms.CommandLineText(argsList);

                    Process.Start(monitorFilename, args);
                    // ReSharper restore ExceptionNotDocumented
                }
                else
                {
                    // Notify monitor that the player has started so that it can maximize, show, or whatever.
                    SendRegisterPlayerMessage();
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Failed to start content player monitor.", e);
            }
        }

        /// <summary>
        /// The monitor executable is expected in this application's startup folder; the argument
        /// list starts empty.
        /// </summary>
        private void GetContentPlayerMonitorCommandLine(out string contentPlayerMonitorPath, out List<string> arguments)
        {
            contentPlayerMonitorPath = Path.Combine(ApplicationStartupPath,
                ContentPlayerConstants.ContentPlayerMonitorExeFileName);

            arguments = new List<string>();
        }

        public IEnumerable<DeploymentConfiguration> AllConfigurations
        {
            get
            {
                return _deploymentConfigurationManager.AllConfigurations;
            }
        }

        /// <summary>
        /// Marks deployment refresh as aborted; the state is never reset from Aborted, so every
        /// later RefreshDeploymentConfigurations call returns false.
        /// </summary>
        private void DisposeDeploymentManager()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Disposing of deployment manager.");
            }

            lock (_deploymentManagerLock)
            {
                _deploymentConfigurationRefreshState = DeploymentConfigurationRefreshState.Aborted;
            }
        }

        /// <summary>
        /// Fetches deployment configurations and profiles on a background thread and waits up to
        /// the timeout; returns true and raises DeploymentConfigurationsChanged only when the fetch
        /// succeeded in time.
        /// </summary>
        public bool RefreshDeploymentConfigurations(TimeSpan timeout)
        {
            // A zero or negative timeout is rejected before any state changes.
            if (timeout <= TimeSpan.Zero) throw new ArgumentException("Timeout must be positive.", "timeout");

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Refreshing deployment configurations.");
            }

            DeploymentConfigurationRefreshState refreshState;
            lock (_deploymentManagerLock)
            {
                // A refresh already running, or an aborted manager, makes this call return false
                // without waiting.
                if (_deploymentConfigurationRefreshState != DeploymentConfigurationRefreshState.Ready)
                {
                    return false;
                }

                _deploymentConfigurationRefreshState = DeploymentConfigurationRefreshState.Waiting;

                // The thread is started while the lock is held; it cannot record its result until
                // Monitor.Wait below releases the lock.
                var deploymentRefreshThread = new Thread(RefreshDeploymentConfigurationsCore);
                deploymentRefreshThread.IsBackground = true;
                deploymentRefreshThread.Start();

                // Monitor.Wait releases the lock while waiting and takes it back before returning;
                // on timeout the state is still Waiting, which is later treated as failure.
                if (_deploymentConfigurationRefreshState == DeploymentConfigurationRefreshState.Waiting &&
                    !Monitor.Wait(_deploymentManagerLock, timeout))
                {
                    Logging.Logger.Error("RefreshDeploymentConfigurations: request timed out after " + timeout + ".");
                }

                // The result is taken before the state goes back to Ready; a late refresh thread
                // then sees Ready instead of Waiting and drops its data.
                refreshState = _deploymentConfigurationRefreshState;
                if (_deploymentConfigurationRefreshState != DeploymentConfigurationRefreshState.Aborted)
                {
                    _deploymentConfigurationRefreshState = DeploymentConfigurationRefreshState.Ready;
                }
            }

            // Waiting after a timeout, Failure and Aborted all count as false.
            var refreshSucceeded = refreshState == DeploymentConfigurationRefreshState.Success;

            if (refreshState == DeploymentConfigurationRefreshState.Success)
            {
                OnDeploymentConfigurationsChanged(EventArgs.Empty);
            }

            return refreshSucceeded;
        }

        /// <summary>
        /// Ready allows a new refresh, Waiting means one is running, Success and Failure hold its
        /// result until the caller reads it, and Aborted blocks all further refreshes.
        /// </summary>
        private enum DeploymentConfigurationRefreshState
        {
            Ready = 0,
            Waiting,
            Success,
            Failure,
            Aborted
        }

        /// <summary>
        /// Asks the service for deployment configurations and player profiles only, and applies
        /// them just when a caller is still waiting, then wakes the waiting caller.
        /// </summary>
        private void RefreshDeploymentConfigurationsCore()
        {
            DeploymentConfiguration[] configurations = null;
            SerializableKeyValuePair<string, PlayerProfile>[] playerProfiles = null;

            try
            {
                var deploymentsRequest = new ServiceRequestSendSettings
                {
                    WantDeploymentConfigurations = true,
                    WantDeviceSettings = false,
                    WantDeviceStatus = false,
                    WantPlayerProfiles = true
                };

                ServiceResponseSettings settings;
                if (ServiceLayer.Request(deploymentsRequest, out settings))
                {
                    configurations = settings.DeploymentConfigurations;
                    playerProfiles = settings.PlayerProfiles;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Deployment configuration refresh from service failed.", e);
            }

            // Results are applied only while the caller still waits, so a timed-out or aborted
            // refresh never changes the settings.
            lock (_deploymentManagerLock)
            {
                if (_deploymentConfigurationRefreshState == DeploymentConfigurationRefreshState.Waiting)
                {
                    if (configurations != null)
                    {
                        try
                        {
                            _deploymentConfigurationManager.SetConfigurations(configurations);
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Error("Error setting configurations.", e);
                        }
                    }

                    if (playerProfiles != null)
                    {
                        try
                        {
                            var playerProfile = playerProfiles.First(x => Paths.AreProfileNamesEqual(x.Key, ProfileName)).Value;
                            AssignProfileSettings(playerProfile.Settings);
                            AssignProfileStatus(playerProfile.Status);
                        }
                        catch
                        {
                            Logging.Logger.Error("Service did not provide player profile matching \"" + ProfileName + "\". Using existing settings.");
                        }
                    }
                    else
                    {
                        Logging.Logger.Error("Service did not provide player profiles.");
                    }

                    // Success depends only on receiving configurations; missing profiles are
                    // logged but do not fail the refresh.
                    _deploymentConfigurationRefreshState = configurations != null
                                                               ? DeploymentConfigurationRefreshState.Success
                                                               : DeploymentConfigurationRefreshState.Failure;
                }

                // Pulsed in every case, so a waiting caller is woken even when the results were
                // dropped.
                Monitor.PulseAll(_deploymentManagerLock);
            }
        }

        public event EventHandler DeploymentConfigurationsChanged;

        protected virtual void OnDeploymentConfigurationsChanged(EventArgs e)
        {
            DeploymentConfigurationsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Asks the service to send the deployment progress again; the answer arrives later as
        /// PlayerRequestDeploymentProgress.
        /// </summary>
        public void RebroadcastDeploymentProgressAsync()
        {
            try
            {
                var request = new ServiceRequestRebroadcastDeploymentProgress();
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(request);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error request deployment progress rebroadcast.", e);
            }
        }

        /// <summary>
        /// Asks the service to check one channel's deployment, forcing a new download when force is
        /// true; the request is sent without waiting.
        /// </summary>
        public void UpdateDeploymentAsync(string id, bool force)
        {
            try
            {
                var request = new ServiceRequestCheckDeployment {ChannelId = id, Force = force};
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(request);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error sending deployment-update command.", e);
            }
        }

        public void UpdateCloudDeploymentAsync(bool force)
        {
            try
            {
                var request = new ServiceRequestCheckCloudDeployment { Force = force };
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(request);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error sending deployment-update command.", e);
            }
        }

        public event EventHandler<DeploymentProgressEventArgs> DeploymentProgress;

        private void OnDeploymentProgress(DeploymentProgressEventArgs e)
        {
            DeploymentProgress?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<PlayerRequestServiceMessage>> ServiceMessage;

        private void OnServiceMessage(FieldEventArgs<PlayerRequestServiceMessage> e)
        {
            // This event is raised with null as its sender.
            ServiceMessage?.Invoke(null, e);
        }

        public event EventHandler<ActiveConfigurationChangedEventArgs> ActiveConfigurationChanged;

        /// <summary>
        /// Carries how a running playback should be interrupted and, when set, when the new
        /// configuration should start playing.
        /// </summary>
        public class ActiveConfigurationChangedEventArgs : EventArgs
        {
            public readonly DeploymentData.RestartBehavior InterruptionBehavior;
            public readonly DateTime? PlayWhen;

            public ActiveConfigurationChangedEventArgs(DeploymentData.RestartBehavior interruptionBehavior, DateTime? playWhen)
            {
                InterruptionBehavior = interruptionBehavior;
                PlayWhen = playWhen;
            }
        }

        /// <summary>
        /// Raises the <see cref="ActiveConfigurationChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        private void OnActiveConfigurationChanged(ActiveConfigurationChangedEventArgs e)
        {
            ActiveConfigurationChanged?.Invoke(this, e);
        }

        public event EventHandler StopRequested;

        /// <summary>
        /// Raises the <see cref="StopRequested"/> event.
        /// </summary>
        private void OnStopRequested()
        {
            StopRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<PersistentVariablesRemovedEventArgs> PersistentVariablesRemoved;

        /// <summary>
        /// Each removed variable is a key pair of a Guid and a name.
        /// </summary>
        public class PersistentVariablesRemovedEventArgs : EventArgs
        {
            public readonly ISet<KeyValuePair<Guid, string>> RemovedVariables;

            public PersistentVariablesRemovedEventArgs(ISet<KeyValuePair<Guid, string>> removedVariables)
            {
                RemovedVariables = removedVariables;
            }
        }

        /// <summary>
        /// Raises the <see cref="PersistentVariablesRemoved"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        private void OnPersistentVariablesRemoved(PersistentVariablesRemovedEventArgs e)
        {
            PersistentVariablesRemoved?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<IDictionary<string,string>>> CloudLabelsChanged;

        private void OnCloudLabelsChanged(FieldEventArgs<IDictionary<string,string>> e)
        {
            CloudLabelsChanged?.Invoke(this, e);
        }

        #region Content player monitor heartbeat timer

        /// <summary>
        /// Initializes the heartbeat timer. This timer is used to monitor hung content in the content player.
        /// Creates the <see cref="_heartbeatTimer"/> if it is null.
        /// </summary>
        private void InitializeHeartbeatTimer()
        {
            // Creates the timer disabled and then starts it with no delay, so the first heartbeat
            // goes out at once and then every 30 seconds; the lock and null check keep a second
            // call from adding another timer.
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Initializing heartbeat timer for monitoring.");
            }
            lock (_heartbeatLock) // Prevents starting a timer twice
            {
                if (_heartbeatTimer == null)
                {
                    int periodMs = (int)HeartbeatTimerInterval.TotalMilliseconds;
                    _heartbeatTimer = new System.Threading.Timer(HeartbeatTimer_TimerCallback, null, -1, periodMs);
                    _heartbeatTimer.Change(0, periodMs);
                }
            }
        }

        /// <summary>
        /// Reports the timer's own interval, so the monitor knows how often to expect a heartbeat.
        /// </summary>
        private void HeartbeatTimer_TimerCallback(object state)
        {
            SendHeartbeat(HeartbeatTimerInterval);
        }

        /// <summary>
        /// Stops the timer before disposing it and nulls the field under the same lock used to
        /// create it.
        /// </summary>
        private void DisposeHeartbeatTimer()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Disposing of heartbeat timer.");
            }
            lock (_heartbeatLock)
            {
                if (_heartbeatTimer != null)
                {
                    _heartbeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _heartbeatTimer.Dispose();
                    _heartbeatTimer = null;
                }
            }
        }

        /// <summary>
        /// The expected interval in milliseconds goes in wParam and the profile ID in lParam; 30
        /// seconds becomes 30000.
        /// </summary>
        protected void SendHeartbeat(TimeSpan expectedInterval)
        {
            ContentManager.Util.PInvoke.PostMessage(GetContentPlayerMonitorWindowHandle(), ContentPlayerUtil.UWM_P2M_PLAYERHEARTBEAT,
                new IntPtr((int)expectedInterval.TotalMilliseconds),
                new IntPtr(ContentPlayerConstants.ProfileNameToId(ProfileName)));
        }
        #endregion

        /// <summary>
        /// Handles one service request by its type, checked in order, and returns success; work
        /// that must run after the reply is handed back through callback and callbackArg, and an
        /// unknown type throws.
        /// </summary>
        protected override PlayerResponse HandlePlayerRequest(PlayerRequest request, out Action<object> callback, out object callbackArg)
        {
            callback = null;
            callbackArg = null;

            var playerRequestUpdateSettings = request as PlayerRequestUpdateSettings;
            if (playerRequestUpdateSettings != null)
            {
                // Each part of an update is applied only when present, so a partial update leaves
                // the rest unchanged.
                if (playerRequestUpdateSettings.DeviceSettings != null)
                {
                    AssignDeviceSettings(playerRequestUpdateSettings.DeviceSettings);
                }

                if (playerRequestUpdateSettings.DeviceStatus != null)
                {
                    AssignDeviceStatus(playerRequestUpdateSettings.DeviceStatus);
                }

                if (playerRequestUpdateSettings.DeploymentConfigurations != null)
                {
                    _deploymentConfigurationManager.SetConfigurations(playerRequestUpdateSettings.DeploymentConfigurations);
                }

                // Only the profile update for this player's profile is applied; updates for other
                // profiles are ignored.
                if (playerRequestUpdateSettings.Profiles?.FirstOrDefault(pu => Paths.AreProfileNamesEqual(pu.ProfileName, ProfileName)) is { } profileUpdate)
                {
                    if (profileUpdate.Status != null)
                    {
                        AssignProfileStatus(profileUpdate.Status);
                    }

                    if (profileUpdate.Settings != null)
                    {
                        AssignProfileSettings(profileUpdate.Settings);
                    }

                    if (profileUpdate.ActiveConfigurationChangeRequest != null)
                    {
                        HandleActiveConfigurationChangedRequest(profileUpdate.ActiveConfigurationChangeRequest);
                    }
                }
                return new PlayerResponseSuccess();
            }

            var playerRequestPersistentVariablesRemoved = request as PlayerRequestPersistentVariablesRemoved;
            if (playerRequestPersistentVariablesRemoved != null)
            {
                OnPersistentVariablesRemoved(
                    new PersistentVariablesRemovedEventArgs(playerRequestPersistentVariablesRemoved.RemovedVariables));

                return new PlayerResponseSuccess();
            }

            var playerRequestActiveConfigurationChanged = request as PlayerRequestActiveConfigurationChanged;
            if (playerRequestActiveConfigurationChanged != null)
            {
                // A configuration change for another profile is acknowledged but ignored.
                if (Paths.AreProfileNamesEqual(playerRequestActiveConfigurationChanged.ProfileName, ProfileName))
                {
                    HandleActiveConfigurationChangedRequest(playerRequestActiveConfigurationChanged);
                }
                return new PlayerResponseSuccess();
            }

            var playerRequestSetProgressiveAssets = request as PlayerRequestSetProgressiveData;
            if (playerRequestSetProgressiveAssets != null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Received progressive data with " +
                        playerRequestSetProgressiveAssets.ProgressiveData.Count + " entries");
                }

                ProgressiveAssets.SetProgressiveData(playerRequestSetProgressiveAssets.ProgressiveData,
                    playerRequestSetProgressiveAssets.UpdateTime);

                return new PlayerResponseSuccess();
            }

            var playerRequestDeploymentProgress = request as PlayerRequestDeploymentProgress;
            if (playerRequestDeploymentProgress != null)
            {
                OnDeploymentProgress(new DeploymentProgressEventArgs(playerRequestDeploymentProgress.Message,
                    playerRequestDeploymentProgress.ChannelId)
                { Time = playerRequestDeploymentProgress.Time });

                return new PlayerResponseSuccess();
            }

            var playerRequestServiceMessage = request as PlayerRequestServiceMessage;
            if (playerRequestServiceMessage != null)
            {
                OnServiceMessage(FieldEventArgs.Create(playerRequestServiceMessage));

                return new PlayerResponseSuccess();
            }

            // A restart request is acknowledged here without further action.
            if (request is PlayerRequestRestart)
            {
                return new PlayerResponseSuccess();
            }

            var playerRequestRollLog = request as PlayerRequestRollLog;
            if (playerRequestRollLog != null)
            {
                RollLog(playerRequestRollLog);
                return new PlayerResponseSuccess();
            }

            var playerRequestSoftwareUpdateProgress = request as PlayerRequestSoftwareUpdateProgress;
            if (playerRequestSoftwareUpdateProgress != null)
            {
                HandleSoftwareUpdateProgress(playerRequestSoftwareUpdateProgress, out callback, out callbackArg);
                return new PlayerResponseSuccess();
            }

            var playerRequestUpdateFile = request as PlayerRequestUpdateFile;
            if (playerRequestUpdateFile != null)
            {
                global::Signage.Settings.DownloadService?.UpdateCachedDocuments(playerRequestUpdateFile.Path);
                return new PlayerResponseSuccess();
            }

            // With a restart requested, StopRequested is raised before the caches are cleared and
            // the restart itself is deferred to ApplicationRestartCallback.
            var playerRequestClearCache = request as PlayerRequestClearCache;
            if (playerRequestClearCache != null)
            {
                if (playerRequestClearCache.RestartPlayer)
                {
                    OnStopRequested();
                }

                var downloadService = global::Signage.Settings.DownloadService;
                downloadService?.ClearDiskCache();
                downloadService?.DeleteLocalCopies();

                if (playerRequestClearCache.RestartPlayer)
                {
                    callbackArg = PlayerCloseReason.UserRequestedRestartFromClearCacheCommand;
                    callback = ApplicationRestartCallback;
                }

                return new PlayerResponseSuccess();
            }

            // Updated settings are applied before the activator is told the result; when no
            // activator exists the result is only stored in settings.
            var licenseActivationResult = request as PlayerRequestLicenseActivationResult;
            if (licenseActivationResult != null)
            {
                if (licenseActivationResult.DeviceSettings != null)
                {
                    AssignDeviceSettings(licenseActivationResult.DeviceSettings);
                }

                if (licenseActivationResult.DeviceStatus != null)
                {
                    AssignDeviceStatus(licenseActivationResult.DeviceStatus);
                }

                _licenseActivator?.HandleLicenseActivationResult(licenseActivationResult.Success, licenseActivationResult.ErrorMessage);

                return new PlayerResponseSuccess();
            }

            var licenseStateChanged = request as PlayerRequestLicenseStateChanged;
            if (licenseStateChanged != null)
            {
                // If either state name fails to parse, the device status stays unchanged and no
                // restart happens.
                if (Enum.TryParse(licenseStateChanged.OldState, out LicenseManagerLicenseState oldState) &&
                    Enum.TryParse(licenseStateChanged.NewState, out LicenseManagerLicenseState newState))
                {
                    DeviceStatus.LicenseState = newState.ToString();

                    // The player restarts only on a move into Unlicensed, not when it was
                    // already in that state.
                    if (oldState != LicenseManagerLicenseState.Unlicensed && newState == LicenseManagerLicenseState.Unlicensed)
                    {
                        callback = _ =>
                        {
                            PauseContentPlayerMonitor();
                            ApplicationGracefullyRestart();
                        };
                    }
                }

                return new PlayerResponseSuccess();
            }

            // Replaces the stored cloud access token and device ID with the ones sent by the
            // service.
            var tokenReceived = request as PlayerRequestTokenReceived;
            if (tokenReceived != null)
            {
                ZALVATRO.ContentPlayerTasks.ZalvatroCloudUtils.CreateOrUpdateAccessToken(tokenReceived.AccessToken, tokenReceived.DeviceId);
                return new PlayerResponseSuccess();
            }

            var playerCloudConnected = request as PlayerRequestCloudConnectionChanged;
            if (playerCloudConnected != null)
            {
                // A reconnect repeats the start notification so the service learns of the running
                // player again.
                if(playerCloudConnected.IsConnected)
                {
                    NotifyServicePlayerStarted(null);
                }
                return new PlayerResponseSuccess();
            }

            var playerCloudLabelsUpdated = request as PlayerRequestCloudLabelsUpdated;
            if (playerCloudLabelsUpdated != null)
            {
                OnCloudLabelsChanged(new FieldEventArgs<IDictionary<string, string>>(playerCloudLabelsUpdated.CloudLabels));
                return new PlayerResponseSuccess();
            }

            // Unknown request types are reported to the caller as an exception rather than
            // answered.
            throw new ArgumentException("Unknown PlayerRequest type: " + request.GetType());
        }

        /// <summary>
        /// Forwards the interruption behavior and start time to ActiveConfigurationChanged
        /// subscribers.
        /// </summary>
        private void HandleActiveConfigurationChangedRequest(PlayerRequestActiveConfigurationChanged acc)
        {
            // Notify of configuration change
            OnActiveConfigurationChanged(new ActiveConfigurationChangedEventArgs(acc.InterruptionBehavior, acc.PlayWhen));
        }

        /// <summary>
        /// Passes update progress to subscribers; when the update is complete it registers the
        /// relauncher with the restarted-from-update argument and returns a callback that exits the
        /// player.
        /// </summary>
        private void HandleSoftwareUpdateProgress(PlayerRequestSoftwareUpdateProgress sup, out Action<object> callback, out object callbackArg)
        {
            callback = null;
            callbackArg = null;

            OnSoftwareUpdateProgress(
                new SoftwareUpdateStatusEventArgs(sup.Message, sup.State));

            if (sup.State == SoftwareUpdateState.UpdateCompleted)
            {
                var relauncherUnpacker = new RelauncherUnpacker
                {
                    AdditionalArgs = new[] {ContentPlayerConstants.PlayerArgRestartedFromUpdate}
                };
                Logging.Logger.InfoFormat("Registering relauncher from Player.");
                relauncherUnpacker.RegisterApplication(ContentManager.Util.IO.ProcessCommandLine, true);
                callback = SoftwareUpdateRestartCallback;
            }

        }

        /// <summary>
        /// Exits with the SoftwareUpdate reason; the registered relauncher is expected to start the
        /// player again.
        /// </summary>
        protected virtual void SoftwareUpdateRestartCallback(object arg)
        {
            Logging.LogAdmin("Exiting due to a software update.");
            this.ApplicationExit(PlayerCloseReason.SoftwareUpdate);
        }

        /// <summary>
        /// Sets the close reason from the callback argument and then restarts the application.
        /// </summary>
        private void ApplicationRestartCallback(object arg)
        {
            Logging.LogAdmin("Restarting due to a request from the service: " + CloseReason);
            CloseReason = (PlayerCloseReason)arg;
            ApplicationRestart();
        }

        /// <summary>
        /// Starts the activation request in the service and shows the activation control; the
        /// activator is cleared however the control closes.
        /// </summary>
        private void ShowDeviceActivationControl()
        {
            try
            {
                var control = CreateDeviceActivationControl();
                // Send the request to the Service to start the activation process.
                ActivateCloudLicense(string.Empty);
                control.Show();
            }
            finally
            {
                ClearLicenseActivator();
            }
        }

        /// <summary>
        /// Created on first access under _lock and kept until ClearLicenseActivator runs.
        /// </summary>
        public ILicenseActivator LicenseActivator
        {
            get
            {
                lock (_lock)
                {
                    return _licenseActivator ?? (_licenseActivator = new LicenseActivator(this));
                }
            }
        }

        public void ClearLicenseActivator()
        {
            lock (_lock)
            {
                _licenseActivator = null;
            }
        }

        #endregion
    }
}
