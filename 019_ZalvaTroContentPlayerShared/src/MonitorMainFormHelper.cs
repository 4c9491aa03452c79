using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.IPC;
using static ContentManager.Util.ContentPlayerConstants;
using static Logging;
using static PInvoke.User32;

namespace ZalvaTro.ContentPlayerShared;

/// <summary>
/// Designed for code sharing between Windows.Forms.Form and WPF.Window classes.
/// </summary>
public abstract class MonitorMainFormHelper
{
    protected readonly ContentPlayerMonitorCore _core;
    protected readonly MonitoredPlayerViewModel _viewModel;

    private NotifyIcon? _notifyIcon;
    private bool _allowVisible;

    // UI Components

    private ContextMenuStrip notifyIconMenu = default!;
    private ToolStripMenuItem notifyIconMenuStartPlayer = default!;
    private ToolStripMenuItem notifyIconMenuStopPlayer = default!;
    private ToolStripMenuItem notifyIconMenuShutDown = default!;
    private ToolStripSeparator notifyIconMenuSeparator2 = default!;
    private ToolStripMenuItem notifyIconMenuShow = default!;
    private ToolStripSeparator notifyIconMenuSeparator1 = default!;
    
    private readonly Action<CoarseTimerElapsedEventArgs> _oneSecondTimerElapsedCallback;
    private CoarseTimer? _oneSecondTimer;
    private DateTime _whenActivityLastChecked = DateTime.UtcNow;
    protected readonly TimeSpan MinHeartbeatInterval = TimeSpan.FromSeconds(10);
    private DateTime _lastScreenshotTime = DateTime.UtcNow;

    protected abstract IContainer Container { get; }
    protected abstract bool InvokeRequired { get; }
    protected abstract void BeginInvoke(Delegate method, params object?[] args);
    public abstract void InitializeMinimized();
    public abstract void HideWindow();
    protected abstract void InitializePollingTimer(TimeSpan interval);
    protected abstract TimeSpan PollingTimerInterval { get; }
    protected abstract void StopPollingTimer();
    protected abstract IntPtr Handle { get; }

    public MonitorMainFormHelper(ContentPlayerMonitorCore core, MonitoredPlayerViewModel viewModel)
    {
        _core = core;
        _core.ScreenshotRequested += Core_ScreenshotRequested;
        _core.ShuttingDown += Core_ShuttingDown;
        _core.PlayerRestartRequested += Core_PlayerRestartRequested;
        _oneSecondTimerElapsedCallback = HandleOneSecondTimerElapsed;
        _viewModel = viewModel;
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        // The initial value follows IsInitiallyMinimized; ShowWindow sets it to true and reports a
        // first show when it was false.
        _allowVisible = core.IsInitiallyMinimized;
    }

    /// <summary>
    /// Unsubscribing before disposal keeps a tick that is already queued from calling into a timer
    /// that has been torn down.
    /// </summary>
    private void Core_ShuttingDown(object? sender, EventArgs e)
    {
        if (_oneSecondTimer is not null)
        {
            _oneSecondTimer.Elapsed -= OneSecondTimer_Elapsed;
            _oneSecondTimer.Dispose();
            _oneSecondTimer = null;
        }
        
        StopPollingTimer();
    }
    
    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // View-model changes can come from any thread, but menu items may only be touched on the
        // UI thread.
        if (InvokeRequired)
        {
            BeginInvoke(new Action<string?>(HandleViewModelPropertyChanged), e.PropertyName);
            return;
        }

        HandleViewModelPropertyChanged(e.PropertyName);
    }

    protected virtual void HandleViewModelPropertyChanged(string? propertyName)
    {
        switch (propertyName)
        {
            case nameof(MonitoredPlayerViewModel.IsStartEnabled):
                // The menu exists only after Initialize, so changes raised earlier are ignored
                // here.
                if (notifyIconMenuStartPlayer is not null)
                {
                    notifyIconMenuStartPlayer.Enabled = _viewModel.IsStartEnabled;
                }
                break;
            case nameof(MonitoredPlayerViewModel.IsStopEnabled):
                if (notifyIconMenuStopPlayer is not null)
                {
                    notifyIconMenuStopPlayer.Enabled = _viewModel.IsStopEnabled;
                }
                break;
        }
    }

    /// <summary>
    /// False if this class wants the application window to stay hidden. True when they click the tray icon.
    /// </summary>
    public bool AllowVisible
    {
        get { return _allowVisible; }
    }

    public virtual void Initialize()
    {
        if (_core.IsInitiallyMinimized)
        {
            InitializeMinimized();
        }

        _notifyIcon = new NotifyIcon(Container);
        CreateNotifyIconMenu();

        _notifyIcon.Text = ContentPlayerMonitorWindowName();
        using (var strm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(ZalvaTro)}.{nameof(ContentPlayerShared)}.Resources.ContentPlayerMonitorIcon.ico")!)
        {
            _notifyIcon.Icon = new Icon(strm);
        }

        _notifyIcon.ContextMenuStrip = notifyIconMenu;
        _notifyIcon.Visible = true;
        _notifyIcon.DoubleClick += NotifyIcon_DoubleClick;

        // In background mode the shutdown entry and its separator are hidden, which matches
        // CanShutDown being false.
        if (_core.IsBackgroundMode)
        {
            notifyIconMenuSeparator2.Visible = notifyIconMenuShutDown.Visible = false;
        }
    }

    private void CreateNotifyIconMenu()
    {
        notifyIconMenu = new(Container);
        notifyIconMenuStartPlayer = new();
        notifyIconMenuStopPlayer = new();
        notifyIconMenuSeparator2 = new();
        notifyIconMenuShutDown = new();
        notifyIconMenuSeparator1 = new();
        notifyIconMenuShow = new();

        notifyIconMenu.SuspendLayout();

        notifyIconMenu.Items.AddRange(new ToolStripItem[] {
                notifyIconMenuShow,
                notifyIconMenuSeparator1,
                notifyIconMenuStartPlayer,
                notifyIconMenuStopPlayer,
                notifyIconMenuSeparator2,
                notifyIconMenuShutDown
            });
        notifyIconMenu.Name = "notifyIconMenu";
        notifyIconMenu.Size = new Size(153, 126);

        notifyIconMenuStartPlayer.Name = "notifyIconMenuStartPlayer";
        notifyIconMenuStartPlayer.Size = new Size(152, 22);
        notifyIconMenuStartPlayer.Text = "S&tart Player";
        notifyIconMenuStartPlayer.Click += NotifyIconMenuStartPlayer_Click;

        notifyIconMenuStopPlayer.Name = "notifyIconMenuStopPlayer";
        notifyIconMenuStopPlayer.Size = new Size(152, 22);
        notifyIconMenuStopPlayer.Text = "Sto&p Player";
        notifyIconMenuStopPlayer.Click += NotifyIconMenuStopPlayer_Click;

        notifyIconMenuSeparator2.Name = "notifyIconMenuSeparator2";
        notifyIconMenuSeparator2.Size = new Size(177, 6);

        notifyIconMenuShutDown.Name = "notifyIconMenuShutDown";
        notifyIconMenuShutDown.Size = new Size(180, 22);
        notifyIconMenuShutDown.Text = "Sh&ut Down";
        notifyIconMenuShutDown.Click += NotifyIconMenuShutDown_Click;

        notifyIconMenuSeparator1.Name = "notifyIconMenuSeparator1";
        notifyIconMenuSeparator1.Size = new Size(177, 6);

        notifyIconMenuShow.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
        notifyIconMenuShow.Name = "notifyIconMenuShow";
        notifyIconMenuShow.Size = new Size(152, 22);
        notifyIconMenuShow.Text = "&Show";
        notifyIconMenuShow.Click += NotifyIconMenuShow_Click;

        notifyIconMenu.ResumeLayout(false);
    }

    private void NotifyIconMenuStartPlayer_Click(object? sender, EventArgs e)
    {
        StartPlayerFromUi();
    }

    private void NotifyIconMenuStopPlayer_Click(object? sender, EventArgs e)
    {
        StopPlayerFromUi();
    }

    private void NotifyIconMenuShutDown_Click(object? sender, EventArgs e)
    {
        _core.ShutDown(PlayerCloseReason.UserRequestedStopFromContentPlayerMonitor);
    }

    private void NotifyIconMenuShow_Click(object? sender, EventArgs e)
    {
        ShowWindow();
    }

    private void NotifyIcon_DoubleClick(object? sender, EventArgs e)
    {
        ShowWindow();
    }

    private void ShowWindow()
    {
        // firstTime is true only on the first show, because _allowVisible never returns to false
        // once it has been set.
        var firstTime = !_allowVisible;
        _allowVisible = true;
        HandleShowWindow(firstTime);
    }

    protected abstract void HandleShowWindow(bool firstTime);

    protected virtual void HandleHandleCreated()
    {
        Logging.LogAdmin("Application started. Version is " + ContentManager.Util.Forms.ApplicationVersion + ".");
        RetrieveNetworkInfoAsync();
        _core.InitializeStartupPlayers();
        _core.SendMonitorLaunchedMessage();

        // The timer is created only once, so a second handle creation restarts the existing timer
        // instead of adding another Elapsed handler.
        if (_oneSecondTimer is null)
        {
            _oneSecondTimer = new(TimeSpan.FromSeconds(1));
            _oneSecondTimer.Elapsed += OneSecondTimer_Elapsed;
        }
        _oneSecondTimer.Start();
        
        var pollingTimeSpan = _core.DeviceSettings.PlayerHeartbeatInterval;
        // The heartbeat setting is clamped so polling never runs more often than every ten
        // seconds, e.g. a 3-second setting becomes 10.
        if (pollingTimeSpan < MinHeartbeatInterval)
        {
            pollingTimeSpan = MinHeartbeatInterval;
        }
        InitializePollingTimer(pollingTimeSpan);
        _viewModel.StatusBarText = $"Polling interval: {(int)pollingTimeSpan.TotalSeconds} secs";

        if (_core.RestartedFromUpdate)
        {
            RelauncherUnpacker.WaitAndDeleteTempExeAsync(TimeSpan.FromSeconds(5));
        }
    }

    private void OneSecondTimer_Elapsed(object? sender, CoarseTimerElapsedEventArgs e)
    {
        // The timer fires off the UI thread, so the work is always marshalled onto it; the
        // delegate is cached in the constructor to avoid a new allocation every second.
        BeginInvoke(_oneSecondTimerElapsedCallback, e);
    }

    protected virtual void HandleOneSecondTimerElapsed(CoarseTimerElapsedEventArgs e)
    {
        // Screenshots are spaced by comparing the signal time with the last shot, and the time is
        // recorded before the capture so a failed capture is not retried every second.
        var utcNow = e.SignalTime.ToUniversalTime();
        if (_core.DeviceSettings.IsScreenshotLogged
         && utcNow - _lastScreenshotTime > _core.DeviceSettings.ScreenshotInterval)
        {
            _lastScreenshotTime = utcNow;
            if (LogScreenshot(new(_core.DeviceSettings.ScreenshotWidth, _core.DeviceSettings.ScreenshotHeight)))
            {
                _core.NotifyScreenshotUpdated(false);
            }
        }
    }

    private bool LogScreenshot(Base.SizeI requestedSize)
    {
        return new Screenshotter().Execute(requestedSize);
    }

    protected virtual void HandlePollingTimerTick()
    {
        try
        {
            var now = DateTime.UtcNow;

            // Check for crashed players.

            foreach (var p in _core.Players.Where(p => p.IsRunning))
            {
                // A player is restarted only when it is marked running and its silence exceeds the
                // allowed multiple of the interval it last reported.
                if (now - p.TimeOfLastHeartbeat > MonitoredPlayerViewModel.MaximumAllowedHeartbeatInterval(p.ExpectedHeartbeatInterval))
                {
                    p.LogNoPulse(now);
                    RestartPlayer(p.ProfileName);
                }
            }

            // Hide the main window if user inactive.

            if (now - _whenActivityLastChecked > TimeSpan.FromMinutes(1))
            {
                _whenActivityLastChecked = now;
                if (Signage.UserActivityState.TimeSinceLastInput() > TimeSpan.FromMinutes(1))
                {
                    HideWindow();
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Error during polling.", ex);
        }
    }

    private void RestartPlayer(string profileName)
    {
        var p = _core.FindPlayer(profileName);

        if (p is null)
        {
            Logging.Logger.Error($"RestartPlayer: no player found matching profile \"{profileName}\".");
            return;
        }

        // The old process is killed before the crash check, so a player flagged as crashing
        // repeatedly ends up stopped rather than left half running.
        _core.KillContentPlayer(profileName, true);

        // A repeatedly crashing player is taken out of monitoring and marked Error instead of
        // being restarted again, which stops an endless restart loop.
        if (p.IsPlayerCrashingRepeatedly)
        {
            _core.StopMonitoringAndClosePlayer(p.ProfileName, null);

            p.IsStalled = true;
            p.StatusText = "Error";
            p.Status = MonitoredPlayerStatus.Error;
            _viewModel.StatusBarText = $"{ContentPlayerAppName} \"{p.ProfileName}\" is not performing reliably. Check the deployment file for errors.";

            return;
        }

        _core.StartContentPlayer(p, null);
    }

    public bool CanShutDown
    {
        get { return !_core.IsBackgroundMode; }
    }

    private void RetrieveNetworkInfoAsync()
    {
        try
        {
            // The host lookup is asynchronous so startup does not block on DNS; failures are only
            // logged and leave the address unset.
            System.Net.Dns.BeginGetHostEntry(System.Net.Dns.GetHostName(), GetHostEntryCallback, null);
        }
        catch (Exception e)
        {
            Logging.Logger.Error("Exception retrieving network information.", e);
        }
    }

    private void GetHostEntryCallback(IAsyncResult ar)
    {
        try
        {
            // EndGetHostEntry runs on a pool thread, so the view-model update is marshalled back
            // to the UI thread.
            BeginInvoke(new Action<System.Net.IPHostEntry>(HandleNetworkInfoChanged), System.Net.Dns.EndGetHostEntry(ar));
        }
        catch (Exception e)
        {
            Logging.Logger.Error("Exception retrieving network information.", e);
        }
    }

    private void HandleNetworkInfoChanged(System.Net.IPHostEntry iphe)
    {
        _viewModel.IpAddress = string.Join<System.Net.IPAddress>(", ", iphe.AddressList);
    }

    protected virtual void HandleWindowLoad()
    {
    }

    protected virtual void HandleWindowClosing(ref bool cancel)
    {
        // Closing is turned into a hide unless a reboot or shutdown is in progress, so the user
        // cannot end monitoring by closing the window.
        cancel = !_core.IsRebooting && !_core.IsShuttingDown;
        if (cancel)
        {
            HideWindow();
        }
    }

    protected virtual void HandleWindowClosed()
    {
        // Players are closed only when the core asks for it; the tray icon is always hidden before
        // disposal so it does not linger in the notification area.
        if (_core.ShouldClosePlayerOnClose)
        {
            foreach (var p in _core.Players)
            {
                _core.CloseContentPlayer(p.ProfileName, null);
            }
        }

        if (_notifyIcon is not null)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _notifyIcon = null;
        }
    }

    public virtual IntPtr HandleWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // If the user tries to shutdown the computer, we have to unload
        // the player or its database file will negate the shutdown request,
        // leaving the computer in a partial shutdown state.
        if (msg == (int)WindowMessage.WM_QUERYENDSESSION)
        {
            // handled stays false so the end-session query is still passed on to default
            // processing after the players are unloaded.
            _core.Reboot();
            handled = false;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_PLAYERHEARTBEAT)
        {
            var profileName = ProfileNameFromPlayerId(lParam);
            if (profileName is null)
            {
                Logging.Logger.Error($"WndProc UWM_P2M_PLAYERHEARTBEAT: no profile found matching id {lParam.ToInt32()}");
            }
            else
            {
                var player = _core.FindPlayer(profileName);

                if (player is null)
                {
                    Logging.Logger.Error($"WndProc UWM_P2M_PLAYERHEARTBEAT: no player found matching profile \"{profileName}\".");
                }
                else
                {
                    // Stamping the heartbeat here is what keeps HandlePollingTimerTick from
                    // treating the player as crashed.
                    player.TimeOfLastHeartbeat = DateTime.UtcNow;
                    var value = wParam.ToInt32();
                    // A non-positive wParam means the player sent no interval, so the polling
                    // interval is used instead; otherwise wParam is in milliseconds, e.g. 15000
                    // gives 15 seconds.
                    player.ExpectedHeartbeatInterval = TimeSpan.FromMilliseconds(value > 0 ? value : PollingTimerInterval.TotalMilliseconds);
                }
            }
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_REGISTERPLAYER)
        {
            var profileName = ProfileNameFromPlayerId(lParam);
            if (profileName is null)
            {
                Logging.Logger.Error($"WndProc UWM_P2M_REGISTERPLAYER: no profile found matching id {lParam.ToInt32()}");
            }
            else
            {
                var player = _core.FindOrCreatePlayer(profileName);
                if (player is null)
                {
                    Logging.Logger.Error($"WndProc UWM_P2M_REGISTERPLAYER: \"{profileName}\" not found.");
                }
                else
                {
                    // Registration stamps a heartbeat and marks the player running so the polling
                    // check starts from a fresh baseline.
                    player.TimeOfLastHeartbeat = DateTime.UtcNow;
                    player.IsRunning = true;
                    player.IsWaitingForStartSignal = false;
                    HideWindow();
                }
            }
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_STOP)
        {
            var profileName = ProfileNameFromPlayerId(lParam);
            if (profileName is null)
            {
                Logging.Logger.Error($"WndProc UWM_P2M_STOP: no profile found matching id {lParam.ToInt32()}");
            }
            else
            {
                var player = _core.FindPlayer(profileName);
                if (player is null)
                {
                    Logging.Logger.Error($"WndProc UWM_P2M_STOP: no player found matching profile \"{profileName}\".");
                }
                else
                {
                    player.IsRunning = false;
                }
            }
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_CLOSE)
        {
            // Received a request from the content player to close. The WParam holds the close reason.
            var reason = (MonitorCloseReason)wParam.ToInt32();
            HandleCloseRequest(reason);
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_SHUTDOWN)
        {
            // Received a request from the content player to shutdown. User preference.
            _core.ShutDown(CloseReasonFromWParam(wParam));
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_RESTARTPLAYER)
        {
            // Received a request from the content player to restart the other player.
            // This also brings the content player into the foreground for the user.
            var profileName = ProfileNameFromPlayerId(lParam);
            if (profileName is null)
            {
                Logging.Logger.Error($"WndProc UWM_P2M_RESTARTPLAYER: no profile found matching id {lParam.ToInt32()}");
            }
            else
            {
                // The two-second wait runs on a pool thread so the message loop is not blocked;
                // the restart itself is marshalled back to the UI thread.
                Task.Factory.StartNew(() =>
                {
                    // Brief pause to allow the foregrounding of the content player to finish.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                    BeginInvoke(new Action<string>(RestartPlayer), profileName);
                });
            }
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_SHOW)
        {
            ShowWindow();
            handled = true;
        }
        else if (msg == ContentPlayerUtil.UWM_P2M_HIDE)
        {
            HideWindow();
            handled = true;
        }
        else
        {
            handled = false;
        }

        return IntPtr.Zero;
    }

    private PlayerCloseReason? CloseReasonFromWParam(IntPtr wParam)
    {
        var value = wParam.ToInt32();

        // Zero means the player gave no reason, and ShutDown receives null instead of a
        // PlayerCloseReason.
        if (value == 0)
        {
            return null;
        }

        try
        {
            // Casting an int to an enum never throws, so any nonzero value, including one outside
            // PlayerCloseReason, is returned as is; the catch does not filter values.
            return (PlayerCloseReason)value;
        }
        catch (Exception ex)
        {
            Logging.Logger.Warn($"Failed to convert WParam value {value} to PlayerCloseReason", ex);
            return null;
        }
    }

    private string? ProfileNameFromPlayerId(IntPtr lParam)
    {
        var id = lParam.ToInt32();
        // Profiles are matched by comparing each key's ProfileNameToId with the id, so the first
        // match wins if two names map to the same id. With no match, FirstOrDefault yields a
        // default pair whose Key is null, which callers treat as "no profile".
        return _core.PlayerProfiles.FirstOrDefault(kv => ProfileNameToId(kv.Key) == id).Key;
    }

    private void HandleCloseRequest(MonitorCloseReason reason)
    {
        // In background mode close requests from a player are ignored and the monitor keeps
        // running.
        if (!_core.IsBackgroundMode)
        {
            Logging.LogAdmin("Received close message from player. Reason: " + MonitorCloseReasonText(reason) + ".");
            _core.ApplicationExit();
        }
    }

    public void StartPlayerFromUi()
    {
        var sp = _viewModel.SelectedPlayer;
        if (sp is null)
        {
            Logging.Logger.Error($"{nameof(StartPlayerFromUi)}: SelectedPlayer was null.");
            return;
        }

        // This fixes a bug where the content player allows the monitor to start it,
        // then the monitor notices it is dead and it is started, which then causes it to report it is alive.
        sp.ExpectedHeartbeatInterval = TimeSpan.FromSeconds(30);
        sp.TimeOfLastHeartbeat = DateTime.UtcNow;

        // Starting clears the stalled state and the no-pulse log so a previously failing player
        // gets a clean record.
        if (sp.IsStalled)
        {
            sp.IsStalled = false;
            sp.StatusText = null;
            sp.ClearNoPulseLog();
        }
        sp.IsRunning = true;
        _core.StartContentPlayer(sp, null);
    }

    public void StopPlayerFromUi()
    {
        var sp = _viewModel.SelectedPlayer;
        if (sp is not null)
        {
            _core.StopMonitoringAndClosePlayer(sp.ProfileName, PlayerCloseReason.UserRequestedStopFromContentPlayerMonitor);
        }
    }

    private void Core_ScreenshotRequested(object? sender, ContentManager.Util.FieldEventArgs<Base.SizeI> e)
    {
        // Screenshot requests may arrive off the UI thread; capture is always run on it.
        if (InvokeRequired)
        {
            BeginInvoke(new Action<Base.SizeI>(HandleScreenshotRequestedInvoked), e.Value);
            return;
        }
        HandleScreenshotRequestedInvoked(e.Value);
    }

    private void HandleScreenshotRequestedInvoked(Base.SizeI requestedSize)
    {
        if (LogScreenshot(requestedSize))
        {
            _core.NotifyScreenshotUpdated(true);
        }
    }
    
    private void Core_PlayerRestartRequested(object? sender, ContentManager.Util.FieldEventArgs<PlayerRequestRestart> e)
    {
        var request = e.Value;
        if (InvokeRequired)
        {
            BeginInvoke(new Action<PlayerRequestRestart>(HandlePlayerRestartRequested), request);
            return;
        }

        HandlePlayerRestartRequested(request);
    }

    /// <summary>
    /// async void is used because it runs as a UI event handler; every exception is caught here,
    /// since one thrown out of async void cannot be observed by the caller.
    /// </summary>
    private async void HandlePlayerRestartRequested(PlayerRequestRestart request)
    {
        try
        {
            var player = _core.FindPlayer(request.ProfileName);
            if (player is null)
            {
                Logging.Logger.ErrorFormat("HandlePlayerRestartRequested: no player found matching profile \"{0}\".", ContentManager.Util.Paths.MassageProfileName(request.ProfileName));
                return;
            }
            
            // Only running players are restarted, so a restart request never launches a player
            // that was not running.
            if (!player.IsRunning)
            {
                Logging.LogAdmin($"Received request to restart player \"{player.ProfileName}\", but it isn't running. Ignoring.");
                return;
            }

            // A zero handle from the close call is treated as failure, and the restart is
            // abandoned before anything else is killed or started.
            var wasClosed = _core.StopMonitoringAndClosePlayer(player.ProfileName, request.Reason) != IntPtr.Zero;
            if (!wasClosed)
            {
                Logging.Logger.ErrorFormat("Attempted to restart player \"{0}\", but close command failed.", player.ProfileName);
                return;
            }
            
            Logging.LogAdmin($"Restarting player \"{player.ProfileName}\". Reason: {request.Reason} {request.ReasonMessage}");

            // Waits for the window to disappear; if it is still there after the retries, the
            // process is killed so that two instances are never running at once.
            var closed = await EnsurePlayerClosed(player.ProfileName);
            if (closed)
            {
                Logging.LogAdmin($"Player \"{player.ProfileName}\" closed normally.");
            }
            else
            {
                Logging.LogAdmin($"Player \"{player.ProfileName}\" did not close. Killing process.");
                _core.KillContentPlayer(player.ProfileName, true);
            }
            
            _core.StartContentPlayer(player, null);
        }
        catch (Exception e)
        {
            Logging.Logger.Error($"{nameof(HandlePlayerRestartRequested)}", e);
        }
    }

    /// <summary>
    /// Retries up to ~5 seconds, then quits.
    /// </summary>
    private async Task<bool> EnsurePlayerClosed(string profileName)
    {
        var closed = false;
        var retries = 0;

        while (retries < 5)
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            var handle = _core.GetContentPlayerWindowHandle(profileName);
            if (handle == IntPtr.Zero)
            {
                closed = true;
                break;
            }

            retries++;
        }

        return closed;
    }
}
