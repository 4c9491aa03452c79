/*
 * Runs a single-instance monitor that registers with a background service, loads device settings,
 * deployment configurations and player profiles from it, and keeps one MonitoredPlayer per profile
 * it is asked to run. Main parses switches, blocks until service registration succeeds, marks
 * startup players as running and hands control to the subclass through RunApplication;
 * InitializeStartupPlayers later launches or adopts those players. IPC requests update settings
 * and profiles, wake players and, on a software update, build relaunch arguments from the running
 * players. ShutDown closes every player window and exits once their processes end, unless a reboot
 * is under way.
 */
using ContentManager.DataModel;
using ContentManager.Util;

using System.ServiceProcess;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;

using System;
using System.Collections.Generic; 
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;

using System.Text.Json;
using System.Windows.Forms;

using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZALVATRO.CoreLogging;
using ZalvaTro.ContentPlayerShared.IPC;
using ZALVATRO.PlayerSoftwareUpdate;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Subclasses supply the user interface and the exit paths; this base class owns startup,
    /// player launching and shutdown.
    /// </summary>
    public abstract class ContentPlayerMonitorCore : AppCore
    {
        /// <summary>
        /// Set only by ExitWithoutStoppingPlayer; read through ShouldClosePlayerOnClose.
        /// </summary>
        private bool _dontStopPlayersOnClose;
        /// <summary>
        /// Set only by Reboot; while true, CheckExitingPlayers does not call ApplicationExit.
        /// </summary>
        private bool _isRebooting;
        /// <summary>
        /// Null until ShutDown publishes the processes it is waiting on; Exited handlers remove
        /// entries from it.
        /// </summary>
        private List<Process>? _exitingPlayers;

        /// <summary>
        /// Main disposes the IPC receiver and service sender as soon as this returns, so its return
        /// is treated as the application having stopped.
        /// </summary>
        protected abstract void RunApplication();
        public abstract void ApplicationExit();
        public abstract void ApplicationRestart();
        /// <summary>
        /// Read when a software update restart is prepared, to carry the window state over to the
        /// relaunched monitor.
        /// </summary>
        protected abstract WindowState? MainWindowState { get; }
        /// <summary>
        /// Reached through SoftwareUpdateRestartCallback, which HandleSoftwareUpdateProgress
        /// returns as a callback rather than calling.
        /// </summary>
        protected abstract void ExitForSoftwareUpdate();

        /// <summary>
        /// Filled by Main with each startup profile whose player was found or created;
        /// InitializeStartupPlayers walks it again later.
        /// </summary>
        private readonly List<string> _startupProfileNames = new();
        /// <summary>
        /// Keys are massaged profile names; FindOrCreatePlayer creates a player only for a name
        /// present here.
        /// </summary>
        private Dictionary<string, PlayerProfile> _playerProfiles = new();
        private readonly object _lock = new object();
        /// <summary>
        /// Replaced as a whole under _lock by SetDeploymentConfigurations.
        /// </summary>
        protected readonly List<DeploymentConfiguration> _deploymentConfigurations = new();
        /// <summary>
        /// Entries are added only by FindOrCreatePlayer; nothing in this class removes them.
        /// </summary>
        private readonly List<MonitoredPlayer> _players = new();
        /// <summary>
        /// Kept apart from _lock because Process.Exited handlers run on thread-pool threads and
        /// touch only the exiting list.
        /// </summary>
        private readonly object _exitingPlayersLock = new();

        public ContentPlayerMonitorCore()
        {
        }

        /// <summary>
        /// The getter returns the dictionary itself, not a copy, so the lock covers only the field
        /// read; SendMonitorLaunchedMessage copies the keys before iterating.
        /// </summary>
        public Dictionary<string, PlayerProfile> PlayerProfiles
        {
            get 
            { 
                lock(_lock)
                {
                    return _playerProfiles;
                }
            }
            // The field is swapped under the lock, and PlayerProfilesChanged is raised only after
            // the lock is released.
            set
            {
                lock(_lock)
                {
                    _playerProfiles = value;
                }

                OnPlayerProfilesChanged(EventArgs.Empty);
            }
        }
        public event EventHandler? PlayerProfilesChanged;

        protected virtual void OnPlayerProfilesChanged(EventArgs e)
        {
            PlayerProfilesChanged?.Invoke(this, e);
        }

        public void Main(string[] args)
        {
            // The Local\ prefix scopes the mutex to the current logon session, so one monitor can
            // run per session.
            string playerGuid = $"Local\\{Forms.EntryAssemblyGuid}";
            // initiallyOwned is true, so a new instance owns the mutex on this thread until the
            // finally block releases it.
            var mutex = new System.Threading.Mutex(true, playerGuid, out bool isNewInstance);
            if(!isNewInstance)
            {
                // An existing mutex was opened without being acquired, so it is only disposed, not
                // released, before focusing the running instance.
                mutex.Dispose();
                FocusApplication(null, ApplicationProductName);
                return;
            }

            try
            {
                RegistryTweaks.CheckForCustomZalvatroCommonDataPath();

                AwesomeAppender.LogFileDirectory = ContentManager.Util.Paths.LocalContentPlayerServiceLogPath;

                Logging.LogAdmin(ApplicationStartingMessage);
                // Called only after the log directory has been set, so anything logged from here
                // on goes to that directory.
                OnLoggingAvailable();

                bool? run = null;
                bool? minimized = null;
                List<string>? profileNames = null;
                // ProcessArgs writes through its out parameters as it goes, so after a throw,
                // startup continues with whatever values it had already written.
                try
                {
                    ProcessArgs(args, out run, out minimized, out profileNames);
                }
                catch(Exception ex)
                {
                    Logging.Logger.Error("Error processing command-line arguments.", ex);
                }

                // WaitForService retries until registration succeeds, so Main does not get past
                // this point while the service is unreachable.
                if(!WaitForService())
                {
                    return;
                }

                 // A null response or a missing part is logged and skipped; startup continues
                 // without that data.
                 ServiceResponseSettings? response = RetrieveAllSettingsAndStatuses();
                if(response is not null)
                {
                    if(response.DeviceSettings != null)
                    {
                        AssignDeviceSettings(response.DeviceSettings);
                    }
                    else
                        Logging.Logger.Error("Service did not provide device settings.");

                    if(response.DeviceStatus != null)
                    {
                        AssignDeviceStatus(response.DeviceStatus);
                    }
                    else
                        Logging.Logger.Error("Service did not provide device status.");

                    if(response.DeploymentConfigurations != null)
                    {
                        SetDeploymentConfigurations(response.DeploymentConfigurations);
                    }
                    else
                        Logging.Logger.Error("Service did not provide deployment configurations.");

                    if(response.PlayerProfiles != null)
                    {
                        // Keys are massaged to match the lookups in FindOrCreatePlayer; two
                        // service keys that massage to the same name make ToDictionary throw,
                        // which leaves Main through the finally block.
                        PlayerProfiles = response.PlayerProfiles.ToDictionary(kvp => Paths.MassageProfileName(kvp.Key), kvp => kvp.Value);
                    }
                    else
                        Logging.Logger.Error("Service did not provide player profiles.");
                }
                else
                    Logging.Logger.Error("Service did not provide any settings or statuses.");

                // In background mode (not after an update), players start only on an explicit
                // run=true; otherwise they start unless run=false. For example, background mode
                // with no run switch gives null == true, which is false; foreground mode with no
                // switch gives null != false, which is true.
                bool startPlayers = (!RestartedFromUpdate && IsBackgroundMode) ? run == true : run != false;
                if(startPlayers)
                {
                    if(profileNames == null)
                        profileNames = new List<string>();

                    // With no profile switches, the profile named "(default)" is started.
                    if(profileNames.Count == 0)
                        profileNames.Add("(default)");

                    _startupProfileNames.Clear();

                    foreach(string profileName in profileNames)
                    {
                        // Returns null when the name is not among PlayerProfiles, so unknown
                        // startup names are logged and dropped.
                        MonitoredPlayer? player = FindOrCreatePlayer(profileName);
                        if(player == null)
                        {
                            Logging.Logger.Warn($"Startup profile \"{profileName}\" not found.");
                        }
                        else
                        {
                            // This only marks the player; the process is launched later by
                            // InitializeStartupPlayers.
                            player.IsRunning = true;
                            _startupProfileNames.Add(profileName);
                        }
                    }
                }

                // The same three-way rule as startPlayers: in foreground mode the window starts
                // minimized only on an explicit minimized switch, while in background mode it
                // starts minimized unless the normal switch was given.
                IsInitiallyMinimized = !IsBackgroundMode ? minimized == true : minimized != false;
                RunApplication();

                // Each disposal is guarded separately so that a failure in the first still lets
                // the second run.
                try
                {
                    DisposeIpcMessageReceiver();
                }
                catch(Exception ex)
                {
                    Logging.Logger.Error("Error disposing of server pipe", ex);
                }

                try
                {
                    DisposeServiceMessageSender();
                }
                catch(Exception ex)
                {
                    Logging.Logger.Error("Error disposing of service message sender.", ex);
                }

                Logging.LogAdmin("Application is stopped.");
            }
            finally
            { 
                if(mutex != null)
                {
                    // ReleaseMutex must run on the thread that acquired the mutex, which is the
                    // thread running Main.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }

        }

        /// <summary>
        /// Sets up the service sender and the monitor's pipe receiver once, then calls
        /// RegisterWithService once a second until it succeeds; it never returns false.
        /// </summary>
        private bool WaitForService()
        {
            InitializeServiceMessageSender();
            InitializeIpcMessageReceiver(PipeNames.ContentPlayerMonitorServerPipeName);

            bool success;
            while(true)
            {
                success = RegisterWithService();
                if(success)
                    break;

                Task.Delay(1000).Wait();
            }
            return success;
        }

        /// <summary>
        /// Clears, then refills under _lock, so readers holding the lock never see a partly
        /// replaced list; a null value leaves the list empty.
        /// </summary>
        private void SetDeploymentConfigurations(IEnumerable<DeploymentConfiguration> value)
        {
            lock(_lock)
            {
                _deploymentConfigurations.Clear();
                if(value != null)
                    _deploymentConfigurations.AddRange(value);
            }
        }

        /// <summary>
        /// For each startup profile still marked running: after an update restart the player is
        /// only marked as starting, otherwise a new process is launched only when no window exists
        /// for the profile, so a player that outlived the monitor is not duplicated. Every found
        /// player's heartbeat is reset to the same instant.
        /// </summary>
        internal void InitializeStartupPlayers()
        {
            DateTime utcNow = DateTime.UtcNow;
            foreach(string profileName in _startupProfileNames)
            {
                MonitoredPlayer? player = FindOrCreatePlayer(profileName);
                if(player == null)
                {
                    Logging.Logger.Error("InitializeStartupPlayers: profile \"" + profileName + "\" not found.");
                }
                else
                {
                    if(player.IsRunning)
                    {
                        if(this.RestartedFromUpdate)
                        {
                            SetPlayerStarting(player);
                        }
                        else if(IntPtr.Zero == GetContentPlayerWindowHandle(player.ProfileName))
                        {
                            StartContentPlayer(player, null);
                        }
                    }
                    player.TimeOfLastHeartbeat = utcNow;
                }
            }
        }

        /// <summary>
        /// Restarts the application after an unhandled exception unless a debugger is attached or a
        /// shutdown is already in progress.
        /// </summary>
        protected override void HandleUnhandledException(UnhandledExceptionEventArgs e)
        {
            base.HandleUnhandledException(e);

            if(!Debugger.IsAttached && !IsShuttingDown)
            {
                ApplicationRestart();
            }
        }
        
        public bool IsBackgroundMode { get; private set; }

        public bool RestartedFromUpdate { get; private set; }

        public bool IsInitiallyMinimized { get; private set; }

        /// <summary>
        /// The else-if chain gives each argument at most one meaning; later run or window-state
        /// switches override earlier ones, and unrecognized arguments are ignored. The lowered
        /// argument is used for matching, but ArgToBool and ArgToKeyValue receive the argument as
        /// given. IsBackgroundMode and RestartedFromUpdate are set here directly.
        /// </summary>
        private void ProcessArgs(string[] args, out bool? run, out bool? minimized, out List<string> profileNames)
        {
            if(Logging.IsDebugEnabled)
                Logging.Logger.Debug("Processing command line arguments.");

            run = null;
            minimized = null;
            profileNames = new List<string>();
            if(args == null)
                return;

            foreach(string arg in args)
            {
                string lowerArg = arg.ToLower();

                if(lowerArg == ContentPlayerConstants.MonitorArgBackgroundMode)
                {
                    IsBackgroundMode = true;
                }
                else if(lowerArg == ContentPlayerConstants.MonitorArgRestartedFromUpdate)
                {
                    RestartedFromUpdate = true;
                }
                else if(lowerArg.StartsWith(ContentPlayerConstants.MonitorArgRun))
                {
                    run = ArgToBool(arg);
                }
                else if(lowerArg == ContentPlayerConstants.MonitorArgWindowStateMinimized)
                {
                    minimized = true;
                }
                else if(lowerArg == ContentPlayerConstants.MonitorArgWindowStateNormal)
                {
                    minimized = false;
                }
                else if(lowerArg.StartsWith(ContentPlayerConstants.PlayerArgProfile))
                {
                    string profileName = ContentManager.Util.Paths.MassageProfileName(ArgToKeyValue(arg).Value);
                    // Profile names are de-duplicated ignoring case, after massaging.
                    if(!profileNames.Contains(profileName, StringComparer.OrdinalIgnoreCase))
                        profileNames.Add(profileName);
                }
            }
        }

        /// <summary>
        /// Matches processes by executable name, then by the profile name recovered from each main
        /// window title; a process whose title cannot be read is skipped.
        /// </summary>
        public void KillContentPlayer(string profileName, bool showErrorLog = true)
        {
            Process[]? players = Process.GetProcessesByName(ContentPlayerProcessName);
            if(players != null)
            {
                foreach(Process player in players)
                {
                    string? candidateProfileName;
                    try
                    {
                        candidateProfileName = ContentPlayerConstants.ProfileNameFromContentPlayerWindowName(player.MainWindowTitle);
                    }
                    catch(Exception ex)
                    {
                        Logging.Logger.Error("KillContentPlayer: error getting window title name. Skipping process.", ex);
                        candidateProfileName = null;
                    }

                    if(candidateProfileName != null && Paths.AreProfileNamesEqual(candidateProfileName, profileName))
                    {
                        if(showErrorLog)
                        {
                            Logging.Logger.Error(ContentPlayerConstants.ContentPlayerAppName + " thread was unresponsive, so process \"" + player.ProcessName + "\" was killed and restarted for profile \"" + profileName + "\".");
                        }

                        try
                        { 
                            player.Kill();
                        }
                        catch(Exception ex)
                        {
                            Logging.Logger.Error("KillContentPlayer: error killing content player with profile name \"" + profileName + "\".", ex);
                        }
                        // Only the first matching process is killed per call, even if several
                        // match.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the heartbeat time, so heartbeat age for a launching player is measured from now.
        /// </summary>
        internal void SetPlayerStarting(MonitoredPlayer player)
        {
            player.StatusText = "Starting";
            player.Status = MonitoredPlayerStatus.Working;
            player.IsWaitingForStartSignal = true;
            player.TimeOfLastHeartbeat = DateTime.UtcNow;
        }

        /// <summary>
        /// Builds the player's arguments from this process's own command line, minus
        /// monitor-prefixed and profile switches, then adds the quoted profile name, puts the
        /// invoked-from-monitor switch first and appends extra arguments not already present. For
        /// example, monitor arguments [A, B] for profile Lobby with extra [P] give
        /// [InvokedFromMonitor, A, B, Profile"Lobby", P]. On failure the error is logged and the
        /// player stays marked as starting.
        /// </summary>
        internal void StartContentPlayer(MonitoredPlayer player, IEnumerable<string>? additionalArgs)
        {
            try 
            {
                SetPlayerStarting(player);
                 
                // Load args from this process and strip out unwanted args.
                List<string> playerArgs =
                    (
                        from a in Environment.GetCommandLineArgs().Skip(1) // Skip first item since it is the path.
                        where a != null &&
                            !(
                                a.StartsWith(ContentPlayerConstants.MonitorArgPrefix, StringComparison.OrdinalIgnoreCase) ||
                                a.StartsWith(ContentPlayerConstants.PlayerArgProfile, StringComparison.OrdinalIgnoreCase)
                            )
                        select a
                    ).ToList();

                // Next, specify the profile name.
                playerArgs.Add(ContentPlayerConstants.PlayerArgProfile + "\"" + player.ProfileName + "\"");

                // Let the player know its parent process is the monitor.
                if(!playerArgs.Contains(ContentPlayerConstants.PlayerArgInvokedFromMonitor))
                    playerArgs.Insert(0, ContentPlayerConstants.PlayerArgInvokedFromMonitor);

                // Add any additional args.
                if(additionalArgs != null)
                {

                    foreach(string arg in additionalArgs)
                    {
                        // The duplicate check is exact and case-sensitive.
                        if(!playerArgs.Contains(arg))
                            playerArgs.Add(arg);
                    }
                }

                string text = Forms.CommandLineText(playerArgs);

                if(Logging.IsDebugEnabled)
                    Logging.Logger.Debug("Starting Content Player with arguments \"" + text + "\".");

                // The returned Process is not kept; the player is found again later by its window
                // title.
                Process.Start(ContentPlayerExePath, text);
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Error while starting " + ContentPlayerConstants.ContentPlayerAppName, ex);
            }
        }

        /// <summary>
        /// Clears IsRunning under _lock and returns Zero without closing anything when the profile
        /// is unknown or already stopped; the close message is posted after the lock is released.
        /// </summary>
        public IntPtr StopMonitoringAndClosePlayer(string profileName, PlayerCloseReason? closeReason)
        {
            lock(_lock)
            {
                MonitoredPlayer? player = FindPlayer(profileName);
                if(player == null)
                {
                    Logging.Logger.Error($"StopMonitoringAndClosePlayer: profile \"{profileName}\" not found.");
                    return IntPtr.Zero;
                }

                if(!player.IsRunning)
                    return IntPtr.Zero;

                player.IsRunning = false;
            }

            return CloseContentPlayer(profileName, closeReason);
        }

        /// <summary>
        /// Asks the profile's player window to close (the close reason in wParam, 0 for none) and
        /// returns that window's handle; Zero when the player has no window.
        /// </summary>
        public IntPtr CloseContentPlayer(string profileName, PlayerCloseReason? closeReason)
        {
            IntPtr hWnd = GetContentPlayerWindowHandle(profileName);
            if(hWnd != IntPtr.Zero)
            {
                ContentManager.Util.PInvoke.PostMessage(hWnd, ContentPlayerUtil.UWM_M2P_CLOSEPLAYER, new IntPtr((int)(closeReason ?? 0)), IntPtr.Zero);
            }
            return hWnd;
        }

        /// <summary>
        /// Tells every running player window that the monitor has started, so each registers
        /// with it (UWM_P2M_REGISTERPLAYER).
        /// </summary>
        public void SendMonitorLaunchedMessage()
        {
            // The keys are copied with ToList, so changes to the profiles during the loop do not
            // break enumeration; profiles with no window are skipped.
            foreach(string profileName in PlayerProfiles.Keys.ToList())
            {
                IntPtr hWnd = GetContentPlayerWindowHandle(profileName);
                if(hWnd != IntPtr.Zero)
                {
                    ContentManager.Util.PInvoke.PostMessage(hWnd, ContentPlayerUtil.UWM_M2P_MONITORLAUNCHED, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Stops monitoring, asks every player with a window to close and exits once their
        /// processes have ended (at once when none is open).
        /// </summary>
        public void ShutDown(PlayerCloseReason? closeReason)
        {
            // IsRunning is cleared on each player before its window is asked to close; a process
            // is tracked only when a window existed. For example, with two players of which one
            // has a window, one process is tracked, and its Exited event empties the list and
            // triggers the exit.
            IsShuttingDown = true;
            OnShuttingDown(EventArgs.Empty);

            var exiting = new List<Process>();
            foreach(MonitoredPlayer player in Players.ToList())
            {
                player.IsRunning = false;
                IntPtr hWnd = CloseContentPlayer(player.ProfileName, closeReason);
                Process? process = hWnd == IntPtr.Zero ? null : FindContentPlayerProcess(player.ProfileName);
                if(process != null)
                {
                    exiting.Add(process);
                }
            }

            // The list is published before any Exited handler is attached, so every handler finds
            // it in place.
            lock(_exitingPlayersLock)
            {
                _exitingPlayers = exiting;
            }

            foreach(Process process in exiting)
            {
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) =>
                {
                    lock(_exitingPlayersLock)
                    {
                        _exitingPlayers.Remove(process);
                    }
                    CheckExitingPlayers();
                };
                // A process that has already ended is removed directly rather than waiting on the
                // event.
                if(process.HasExited)
                {
                    lock(_exitingPlayersLock)
                    {
                        _exitingPlayers.Remove(process);
                    }
                }
            }

            // Covers the case where no process is left to wait on, so the exit happens at once.
            CheckExitingPlayers();
        }

        /// <summary>
        /// Returns the first process whose window title maps to the profile, or null; errors
        /// reading a title skip that process.
        /// </summary>
        private Process? FindContentPlayerProcess(string profileName)
        {
            foreach(Process process in Process.GetProcessesByName(ContentPlayerProcessName))
            {
                try
                {
                    string? candidate = ContentPlayerConstants.ProfileNameFromContentPlayerWindowName(process.MainWindowTitle);
                    if(candidate != null && Paths.AreProfileNamesEqual(candidate, profileName))
                    {
                        return process;
                    }
                }
                catch(Exception ex)
                {
                    Logging.Logger.Error("FindContentPlayerProcess: error getting window title name. Skipping process.", ex);
                }
            }
            return null;
        }

        public IntPtr GetContentPlayerWindowHandle(string profileName)
        {
            // The window is identified by a title built from the profile name together with a
            // window-class prefix.
            return ContentPlayerUtil.FindDotNetWindow(
                ContentPlayerConstants.ContentPlayerWindowName(profileName),
                ContentPlayerWindowClassPrefix
            );
        }

        public string ContentPlayerExePath
        {
            get
            {
                return Path.Combine(ApplicationStartupPath, ContentPlayerExeFileName);
            }
        }

        /// <summary>
        /// Handles only the general command named "UploadScreenshot" (ordinal, case-sensitive); a
        /// missing or unparsable Width or Height becomes 0 before ScreenshotRequested is raised.
        /// Any other command returns false.
        /// </summary>
        protected override bool TryExecuteCommand(PlayerCommand pc, out Action<object?>? callback, out object? callbackArg)
        {
            callback = null;
            callbackArg = null;
            bool executed = false;

            // General commands
            if(pc is PlayerCommandGeneral pcGeneral)
            {
                if(string.Equals(pcGeneral.CommandName, "UploadScreenshot"))
                {
                    TryParseIntAttribute(pc, "Width", out int width);
                    TryParseIntAttribute(pc, "Height", out int height);
                    OnScreenshotRequested(FieldEventArgs.Create(new Base.SizeI(width, height)));
                    executed = true;
                }
            }

            return executed;
        }

        /// <summary>
        /// Returns false with result 0 both when the attribute is absent (silently) and when it is
        /// not an integer (with a warning).
        /// </summary>
        private bool TryParseIntAttribute(PlayerCommand pc, string attributeName, out int result)
        {
            if(!pc.Attributes.TryGetValue(attributeName, out string? value))
            {
                result = default;
                return false;
            }

            if(!int.TryParse(value, out result))
            {
                Logging.Logger.Warn($"Could not parse {attributeName} value {value}. Ignoring.");
                result = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every branch, including unknown request types, answers with success; only the software
        /// update branch can set the callback.
        /// </summary>
        protected override PlayerResponse HandlePlayerRequest(PlayerRequest request, out Action<object?>? callback, out object? callbackArg)
        {
            callback = null;
            callbackArg = null;

            PlayerResponse response;

            if(request is PlayerRequestRollLog prrl)
            {
                Logging.RollLog(Paths.LocalContentPlayerServiceLogUploadPath, prrl.LogTypes);
                response = new PlayerResponseSuccess();
            }
            else if(request is PlayerRequestUpdateSettings prus)
            {
                if(prus.DeploymentConfigurations != null)
                {
                    SetDeploymentConfigurations(prus.DeploymentConfigurations);
                }

                if(prus.DeviceSettings != null)
                {
                    AssignDeviceSettings(prus.DeviceSettings);
                }

                if(prus.DeviceStatus != null)
                {
                    AssignDeviceStatus(prus.DeviceStatus);
                }

                // An update for an unknown profile adds a new PlayerProfile to the existing
                // dictionary in place, so PlayerProfilesChanged is not raised. Settings and status
                // are copied into the existing objects.
                if(prus.Profiles != null)
                { 
                    foreach(ProfileUpdate profile in prus.Profiles)
                    {
                        string profileName = Paths.MassageProfileName(profile.ProfileName);
                        lock(_lock)
                        {
                            if(!_playerProfiles.TryGetValue(profileName, out PlayerProfile? profileSettings))
                            {
                                profileSettings = _playerProfiles[profileName] = new PlayerProfile();
                            }

                            if(profile.Settings != null)
                            {
                                profileSettings.Settings.Assign(profile.Settings);
                            }

                            if(profile.Status != null)
                            {
                                profileSettings.Status.Assign(profile.Status);
                            }
                        }

                        // Handled after the lock is released, since the handler may start a
                        // process or minimize windows.
                        if(profile.ActiveConfigurationChangeRequest != null)
                        {
                            HandleActiveConfigurationChangedRequest(profile.ActiveConfigurationChangeRequest);
                        }
                    }
                }

                response = new PlayerResponseSuccess();
            }
            else if(request is PlayerRequestActiveConfigurationChanged prcc)
            {
                HandleActiveConfigurationChangedRequest(prcc);
                response = new PlayerResponseSuccess();
            }
            else if(request is PlayerRequestSoftwareUpdateProgress sup)
            {
                HandleSoftwareUpdateProgress(sup, out callback, out callbackArg);
                response = new PlayerResponseSuccess();
            }
            else if(request is PlayerRequestRestart prr)
            {
                OnPlayerRestartRequested(FieldEventArgs.Create(prr));
                response = new PlayerResponseSuccess();
            }
            else 
            {
                response = new PlayerResponseSuccess();
            }

            return response;
        }

        /// <summary>
        /// Acts only in background mode when the request asks to wake the player. With no window,
        /// the player must have a known profile; all desktop windows are minimized and the player
        /// is launched at high priority. With an existing window, that window is focused instead.
        /// </summary>
        private void HandleActiveConfigurationChangedRequest(PlayerRequestActiveConfigurationChanged acc)
        {
            if(IsBackgroundMode && acc.WakeUpPlayer)
            {
                IntPtr hWnd = GetContentPlayerWindowHandle(acc.ProfileName);
                if(hWnd == IntPtr.Zero)
                {
                    MonitoredPlayer? player = FindOrCreatePlayer(acc.ProfileName);
                    if(player == null)
                    {
                        Logging.Logger.Warn($"HandleActiveConfigurationChangedRequest: profile \"{acc.ProfileName}\" not found.");
                        return;
                    }

                    try
                    {
                        MinimizeWindows();
                    }
                    catch(Exception ex)
                    {
                        Logging.Logger.Error("ContentPlayerMonitorCore.HandleActiveConfigurationChangedRequest: Unexpected exception when minimizing windows.", ex);
                    }

                    // Start the ContentPlayer with a high priority.
                    StartContentPlayer(player, new[] { ContentPlayerConstants.PlayerArgPriority + "high" });
                }
                else
                {
                    // Focus the player when it's already started.
                    AppCore.FocusApplication(hWnd);
                }
            }
        }

        #pragma warning disable CA1416 // This call site is reachable on all platforms. 'Type.GetTypeFromProgID(string)' is unsupported on: 'browser', 'ios', 'maccatalyst', 'tvos', 'android'

        /// <summary>
        /// Creates the Shell.Application COM object from its ProgID and calls MinimizeAll; if the
        /// ProgID does not resolve, a warning is logged and nothing else happens. Exceptions reach
        /// the caller, which logs them.
        /// </summary>
        private static void MinimizeWindows()
        {
            Type? tShellApplication = Type.GetTypeFromProgID("Shell.Application");
            global::Shell32.IShellDispatch? shell = null;
            if(tShellApplication != null)
            {
                shell = Activator.CreateInstance(tShellApplication) as global::Shell32.IShellDispatch;
            }
            else
            {
                Logging.Logger.Warn("ContentPlayerMonitorCore.MinimizeWindows: GetTypeFromProgID returned null for 'Shell.Application'.");
            }

            if(shell != null)
            {
                shell.MinimizeAll();
            }
        }

        #pragma warning restore CA1416 // This call site is reachable on all platforms. 'Type.GetTypeFromProgID(string)' is unsupported on: 'browser', 'ios', 'maccatalyst', 'tvos', 'android'

        /// <summary>
        /// Forwards every progress report to subscribers. Only the RestartApplication state
        /// registers a relauncher with arguments that let the next monitor run restore the same
        /// players and window state, then returns the exit as a callback.
        /// </summary>
        private void HandleSoftwareUpdateProgress(PlayerRequestSoftwareUpdateProgress sup, out Action<object?>? callback, out object? callbackArg)
        {
            callback = null;
            callbackArg = null;

            // Forward to anyone interested.
            SoftwareUpdateStatusEventArgs args = new SoftwareUpdateStatusEventArgs(sup.Message, sup.State);
            OnSoftwareUpdateProgress(args);

            if(sup.State == SoftwareUpdateState.RestartApplication)
            {
                // Since will restarting later, pass the state on to the relauncher.
                var argList = new List<string>() { ContentPlayerConstants.MonitorArgRestartedFromUpdate }; // Always pass monitor.
                {
                    WindowState? wsPlayer = MainWindowState;
                    // A lazy query: it is evaluated again at each Any and Select, reading
                    // IsRunning at those moments.
                    IEnumerable<MonitoredPlayer> players = Players.Where(p => p.IsRunning);

                    // For example, background mode with running players A and B and a normal
                    // window gives [RestartedFromUpdate, Run"true", WindowStateNormal, Profile"A",
                    // Profile"B"]; foreground mode with no running players and a minimized window
                    // gives [RestartedFromUpdate, Run"false", WindowStateMinimized].
                    if(IsBackgroundMode)
                    {
                        // No players, don't run again.
                        if(players.Any())
                            argList.Add(ContentPlayerConstants.MonitorArgRun + "true");

                        // Pass along the player's main window state.
                        // Since player window will likely be hidden and this monitor is visible, still want to show monitor.
                        if(wsPlayer == WindowState.Normal)
                            argList.Add(ContentPlayerConstants.MonitorArgWindowStateNormal);
                    }
                    else
                    {
                        // No players, don't run again.
                        if(!players.Any())
                            argList.Add(ContentPlayerConstants.MonitorArgRun + "false");

                        // Pass along the player's main window state.
                        // Monitor will always appear and player's wasn't visible anyway.
                        if(wsPlayer == WindowState.Minimized)
                            argList.Add(ContentPlayerConstants.MonitorArgWindowStateMinimized);
                    }

                    // Always pass the players to relaunch them.
                    argList.AddRange(players.Select(p => ContentPlayerConstants.PlayerArgProfile + "\"" + p.ProfileName + "\""));
                }

                RelauncherUnpacker relauncher = new RelauncherUnpacker();
                relauncher.AdditionalArgs = argList.ToArray();

                Logging.Logger.InfoFormat("Registering relauncher from Monitor.");
                // The relauncher is registered with this process's own command line; the exit
                // itself happens only when the caller runs the returned callback.
                relauncher.RegisterApplication(ContentManager.Util.IO.ProcessCommandLine, true);
                callback = new Action<object?>(SoftwareUpdateRestartCallback);
            }
        }

        private void SoftwareUpdateRestartCallback(object? arg)
        {
            Logging.LogAdmin("Exiting due to a software update.");
            ExitForSoftwareUpdate();
        }

        public event EventHandler<SoftwareUpdateStatusEventArgs>? SoftwareUpdateProgress;

        private void OnSoftwareUpdateProgress(SoftwareUpdateStatusEventArgs e)
        {
            // Raised with a null sender, unlike the other events in this class.
            SoftwareUpdateProgress?.Invoke(null, e);
        }

        public IEnumerable<MonitoredPlayer> Players
        { 
            get 
            {
                // Returns a read-only view of the live list; callers that may see it change, such
                // as ShutDown, copy it first.
                return _players.AsReadOnly();
            }
        }

        public MonitoredPlayer? FindPlayer(string profileName)
        {
            // Compares names with AreProfileNamesEqual, so the name does not have to be massaged
            // first.
            return _players.FirstOrDefault(x => Paths.AreProfileNamesEqual(x.ProfileName, profileName));
        }

        /// <summary>
        /// Returns an existing player, or creates and stores one only when the massaged name is a
        /// key in the profiles; returns null otherwise.
        /// </summary>
        public MonitoredPlayer? FindOrCreatePlayer(string profileName)
        {
            MonitoredPlayer? player = FindPlayer(profileName);
            if(player == null)
            {
                profileName = Paths.MassageProfileName(profileName);
                if(_playerProfiles.ContainsKey(profileName))
                {
                    player = new MonitoredPlayer(profileName);
                    _players.Add(player);
                }
                else
                {
                    player = null;
                }
            }
            return player;
        }

        internal bool IsRebooting
        {
            get
            {
                lock(_lock)
                {
                    return _isRebooting;
                }
            }
        }

        public event EventHandler<FieldEventArgs<Base.SizeI>>? ScreenshotRequested;
        protected virtual void OnScreenshotRequested(FieldEventArgs<Base.SizeI> e)
        {
            ScreenshotRequested?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<PlayerRequestRestart>>? PlayerRestartRequested;
        protected virtual void OnPlayerRestartRequested(FieldEventArgs<PlayerRequestRestart> e)
        {
            PlayerRestartRequested?.Invoke(this, e);
        }

        public event EventHandler? ShuttingDown;
        protected virtual void OnShuttingDown(EventArgs e)
        {
            ShuttingDown?.Invoke(this, e);
        }

        /// <summary>
        /// Marks the reboot before shutting down, so CheckExitingPlayers skips ApplicationExit and
        /// ShouldClosePlayerOnClose turns false.
        /// </summary>
        internal void Reboot()
        {
            lock(_lock)
            {
                _isRebooting = true;
            }
            Logging.LogAdmin("Received Windows shutdown message.");
            ShutDown(null);
        }

        /// <summary>
        /// Does nothing while any tracked process remains; with a null or empty list it calls
        /// ApplicationExit, unless a reboot is in progress.
        /// </summary>
        private void CheckExitingPlayers()
        {
            lock(_exitingPlayersLock)
            {
                if(_exitingPlayers is not null && _exitingPlayers.Count > 0)
                {
                    return;
                }
            }

            bool rebooting;
            lock(_lock)
            {
                rebooting = _isRebooting;
            }

            if(!rebooting)
            {
                ApplicationExit();
            }
        }

        /// <summary>
        /// Sets both flags before exiting, so ShouldClosePlayerOnClose reads false during the close
        /// and the players are left running.
        /// </summary>
        public void ExitWithoutStoppingPlayer()
        {
            lock(_lock)
            {
                _dontStopPlayersOnClose = true;
                IsShuttingDown = true;
            }

            // Close the monitor
            ApplicationExit();
        }

        public bool ShouldClosePlayerOnClose
        { 
            get 
            {
                lock(_lock)
                {
                    // IsRebooting takes _lock again on the same thread, which is allowed because
                    // C# locks are reentrant.
                    return (!_dontStopPlayersOnClose && !IsRebooting);
                }
            }
        }

        internal void NotifyScreenshotUpdated(bool forceUpload)
        {
            try
            {
                var request = new ServiceRequestScreenshotUpdated
                {
                    WantUpload = forceUpload,
                };

                // The returned task is not awaited, so the catch only sees exceptions thrown
                // before RequestAsync returns.
                ServiceLayer.RequestAsync<ServiceResponseSuccess>(request);
            }
            catch(Exception ex) 
            {
                Logging.Logger.Error("Error notifying screenshot update.", ex);
            }
        }
    }
}
