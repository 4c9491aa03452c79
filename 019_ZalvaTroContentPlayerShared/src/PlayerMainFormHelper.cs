/*
 * Drives a signage player's main window on behalf of a WPF or Windows Forms subclass, which
 * supplies the window operations, the thread marshalling and the parser factories through abstract
 * members. The expected call order is Initialize, then HandleWindowLoad, then
 * HandleApplicationIdle. HandleApplicationIdle subscribes to ContentPlayerCore events and builds
 * and starts the first PlaylistPlayer. Core events raised on any thread are passed through
 * BeginInvoke to main-thread handlers, which check for a null _playlistPlayer before they use it.
 * HandleWndProc handles system commands, edge dragging, and custom messages from the monitor
 * process and the keyboard hook. A one-second timer checks for day boundaries, user inactivity and
 * deferred configuration changes, and a configuration change tears down the player and rebuilds it
 * from a refreshed context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Signage;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Performers;
using Signage.Playlists;
using Signage.PersistentVariables;
using Signage.Progressive;
using Signage.Regions;
using Signage.Scripts;
using static Signage.Settings;
using Signage.Templates;
using Point = System.Windows.Point;
using static System.Windows.Rect;
using Size = System.Windows.Size;
using WindowState = ContentManager.DataModel.WindowState;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts.Players;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Parsers;
using ZalvaTro.PlayerManagerLink;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Common code shared by Wpf/Windows Forms player implementations.
    /// </summary>
    public abstract partial class PlayerMainFormHelper
    {
        /// <summary>
        /// Standard Win32 message identifiers that HandleWndProc compares against msg. WM_APP is
        /// the first value of the range an application may use for its own messages, and
        /// UWM_MAINWINDOW is built on top of it.
        /// </summary>
        private const int WM_APP = 0x8000;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_SIZING = 0x0214;

        /// <summary>
        /// Edge codes that WM_SIZING passes in wParam to say which border or corner is being
        /// dragged. HandleWmSizing uses them to choose which sides of the proposed rectangle move
        /// and which stay fixed.
        /// </summary>
        private const int WMSZ_LEFT = 1;
        private const int WMSZ_RIGHT = 2;
        private const int WMSZ_TOP = 3;
        private const int WMSZ_TOPLEFT = 4;
        private const int WMSZ_TOPRIGHT = 5;
        private const int WMSZ_BOTTOM = 6;
        private const int WMSZ_BOTTOMLEFT = 7;
        private const int WMSZ_BOTTOMRIGHT = 8;

        /// <summary>
        /// System command codes carried in WM_SYSCOMMAND's wParam. All of them are at or above
        /// SC_SIZE, and HandleWndProcSysCommand uses that boundary to decide whether to mask off
        /// the low four bits.
        /// </summary>
        private const int SC_SIZE = 0xF000;
        private const int SC_MOVE = 0xF010;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_CLOSE = 0xF060;
        private const int SC_RESTORE = 0xF120;

        /// <summary>
        /// Custom message base for the main window.
        /// </summary>
        protected static readonly int UWM_MAINWINDOW = WM_APP + 300;

        /// <summary>
        /// Posted by the keyboard hook.
        /// </summary>
        protected static readonly int UWM_KEYINTERCEPT = UWM_MAINWINDOW + 1;

        /// <summary>
        /// Command id of the Configuration item that CustomizeSystemMenu appends to the system
        /// menu. Its value of 1000 is below SC_SIZE, so it reaches the switch in
        /// HandleWndProcSysCommand unmasked.
        /// </summary>
        private const int IDM_CONFIGURATION = 1000;

        protected readonly ContentPlayerCore _core;

        /// <summary>
        /// The service and the player are created together by InitializeAndStartPlaylistPlayer on
        /// every start or restart. DisposePlaylistPlayer sets _playlistPlayer back to null, which
        /// is why every handler checks it before use.
        /// </summary>
        private PlaylistPlayerService _playlistPlayerService;
        private PlaylistPlayer _playlistPlayer;

        /// <summary>
        /// A configuration change with a PlayWhen time, held here until a timer tick sees that time
        /// arrive. Only one is kept, so a second deferred change replaces the first before it
        /// plays.
        /// </summary>
        private ContentPlayerCore.ActiveConfigurationChangedEventArgs _pendingConfigurationArgs;
        /// <summary>
        /// The last state handled by HandleWindowStateChanged. It lets that method ignore
        /// WM_WINDOWPOSCHANGED notifications that leave the state as it was.
        /// </summary>
        private WindowState _lastWindowState;
        /// <summary>
        /// Set once by HandleWindowClosed. It stops a restart that is still in flight from creating
        /// a new playlist player after shutdown has begun.
        /// </summary>
        private bool _isWindowClosed;

        /// <summary>
        /// Built once in the constructor, so each timer tick passes the same delegate instance to
        /// BeginInvoke.
        /// </summary>
        private readonly Action<CoarseTimerElapsedEventArgs> _timerElapsedCallback;
        /// <summary>
        /// Created lazily in Initialize and ticks once per second. HandleWindowClosed unsubscribes,
        /// disposes and clears it.
        /// </summary>
        private CoarseTimer _timer;

        /// <summary>
        /// Tracks manual pseudo-maximization on multi-monitor systems. Initialize sets Needed, and
        /// the first TopTemplatePlayed applies it and moves the state to Applied, so it happens at
        /// most once per run.
        /// </summary>
        private enum ManualPseudoMaximizationState
        {
            NotNeeded,
            Needed,
            Applied
        }
        private ManualPseudoMaximizationState _manualPseudoMaximization =
            ManualPseudoMaximizationState.NotNeeded;

        /// <summary>
        /// Captured by HandleWindowClosing and handed to the core at the end of HandleWindowClosed.
        /// Both stay null if closing was never handled.
        /// </summary>
        private Rectangle? _windowBoundsToStore;
        private WindowState? _windowStateToStore;

        /// <summary>
        /// Remembers whether recent input was seen. Only the change from true to false hides the
        /// cursor, so that happens once per idle period and not on every tick.
        /// </summary>
        private bool _isUserActive;

        private StringBuilder _readerIdBuilder = new StringBuilder();
        /// <summary>
        /// Keeps click positions across calls, so TestHotSpots can match hot spot sequences made of
        /// several clicks.
        /// </summary>
        private readonly PlayerHotSpotSampler _hotSpotSampler = new PlayerHotSpotSampler();

        protected PlayerMainFormHelper(ContentPlayerCore core)
        {
            _core = core;

            _timerElapsedCallback = HandleTimerElapsed;
        }

        /// <summary>
        /// Calling thread must be the main thread.
        /// </summary>
        public virtual void Initialize()
        {
            // A stored Minimized state starts as Normal. Maximized (full screen) on a multi-monitor system
            // starts as Normal too, and pseudo-maximization is applied later, when the first
            // template plays.
            WindowState contentPlayerWindowState = _core.ProfileSettings.PlayerWindowState;

            // Examples: stored Maximized with two screens gives Normal plus the Needed flag.
            // Stored Maximized with one screen gives Maximized, and stored Minimized gives Normal.
            WindowState startupWindowState;
            if (contentPlayerWindowState == WindowState.Minimized)
            {
                startupWindowState = WindowState.Normal;
            }
            else if (contentPlayerWindowState == WindowState.Maximized
                && System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Running in pseudo-maximized mode.");
                }

                // Setting WantPseudoMaximization also makes ShowChrome true, so the window keeps
                // its frame. It also makes HandleWindowClosing store Maximized without bounds.
                GpuIssueWorkaround.WantPseudoMaximization = true;
                _manualPseudoMaximization = ManualPseudoMaximizationState.Needed;
                startupWindowState = WindowState.Normal;
            }
            else
            {
                startupWindowState = contentPlayerWindowState;
            }

            // The state actually reached is read back from ActualWindowState instead of being
            // assumed. That value seeds _lastWindowState, so a first WM_WINDOWPOSCHANGED with no
            // real change is ignored.
            RequestWindowState(startupWindowState);
            CheckChrome(_lastWindowState = ActualWindowState);

            // The null check keeps a repeated Initialize from creating a second timer or
            // subscribing twice. Start is still called on every call.
            if (_timer == null)
            {
                _timer = new CoarseTimer(TimeSpan.FromSeconds(1.0));
                _timer.Elapsed += Timer_Elapsed;
            }

            _timer.Start();
        }

        /// <summary>
        /// Must be called on the main thread.
        /// </summary>
        private void Core_KeyboardHookHandleNeeded(object sender, FieldEventArgs<IntPtr> e)
        {
            // Hands the core the window that the keyboard hook posts UWM_KEYINTERCEPT messages to.
            // HandleWndProc then unpacks them on the main thread.
            e.Value = MainWindowHandle;
        }

        /// <summary>
        /// Installs a keyboard hook on a separate thread, feeding to the main thread.
        /// </summary>
        private void InstallKeyboardHook()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // We undermine Visual Studio debugging by hooking a
                // keyboard hook, so don't.
                return;
            }

            // The hook posts intercepted keys to the main window as UWM_KEYINTERCEPT, which is
            // WM_APP + 301, i.e. 0x8000 + 301 = 33069.
            _core.InitializeKeyboardHook(UWM_KEYINTERCEPT);
        }

        /// <summary>
        /// Uninstalls a keyboard hook.
        /// </summary>
        private void UninstallKeyboardHook()
        {
            // Paired with InstallKeyboardHook in IsAccessCodeValid. That method removes the hook
            // while the keypad dialog is open and reinstalls it in a finally block.
            _core.DisposeKeyboardHook();
        }

        /// <summary>
        /// This is expected to be called once on the main thread.
        /// </summary>
        protected virtual void HandleWindowLoad()
        {
            // The handler only logs the new local time and zone; HandleWindowClosed removes it
            // again.
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            // Copies the device settings into GpuIssueWorkaround before any playlist player
            // exists. HandleDeviceSettingsChanged and InitializeAndStartPlaylistPlayer repeat this
            // when the settings or the deployment change.
            UpdateGpuIssueWorkaroundEnabled();

            DwmAttributes.DisableUnnecessaryDwmFeatures(MainWindowHandle);

            // These calls need MainWindowHandle, so they run here once the window exists rather
            // than in Initialize.
            CustomizeSystemMenu();
        }

        /// <summary>
        /// This is expected to be called once after WindowLoad on the main thread.
        /// </summary>
        protected virtual void HandleApplicationIdle()
        {
            if (_core.IsTopMostWindow)
            {
                // Force the taskbar to hide and bring the window to the top.
                TaskbarInfo.Hide();

                IntPtr handle = MainWindowHandle;

                // The zero position and size are ignored because of SWP_NOMOVE and SWP_NOSIZE.
                // Only the z-order changes to topmost, and the window is shown.
                PInvoke.User32.SetWindowPos(
                    handle,
                    PInvoke.User32.SpecialWindowHandles.HWND_TOPMOST,
                    0,
                    0,
                    0,
                    0,
                    PInvoke.User32.SetWindowPosFlags.SWP_SHOWWINDOW
                        | PInvoke.User32.SetWindowPosFlags.SWP_NOMOVE
                        | PInvoke.User32.SetWindowPosFlags.SWP_NOSIZE);
                PInvoke.User32.SetForegroundWindow(handle);
            }

            InstallKeyboardHook();

            // Each of these handlers only defers its work to the main thread through BeginInvoke,
            // so the core may raise them on any thread.
            _core.KeyboardHookHandleNeeded += Core_KeyboardHookHandleNeeded;
            _core.ActiveConfigurationChanged += Core_ActiveConfigurationChanged;
            _core.DeviceSettingsChanged += Core_DeviceSettingsChanged;
            _core.ReaderIdReceived += Core_ReaderIdReceived;
            _core.SetVariableReceived += Core_SetVariableReceived;
            _core.ScriptReceived += Core_ScriptReceived;
            _core.ErrorMessageBox += Core_ErrorMessageBox;
            _core.StopRequested += Core_StopRequested;
            _core.PersistentVariablesRemoved += Core_PersistentVariablesRemoved;
            _core.CloudLabelsChanged += Core_CloudLabelsChanged;

            // The first player starts here directly, while later ones go through
            // RestartWithNewDeploymentData. It uses PlayerMachine and PlayerContext as they stand;
            // if they are not set, the exception is caught inside and logged as a stall.
            InitializeAndStartPlaylistPlayer();
        }

        /// <summary>
        /// Chrome is forced on while pseudo-maximization is wanted, whatever the core setting says.
        /// This turns IsActualSize off and makes TopTemplatePlayed fit the current client area to
        /// the template.
        /// </summary>
        protected bool ShowChrome => GpuIssueWorkaround.WantPseudoMaximization || _core.ShowChrome;

        /// <summary>
        /// This is expected to be called once during a cancelable change of state on the main thread.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void HandleWindowClosing(CancelEventArgs e)
        {
            // Under pseudo-maximization the real bounds are not meaningful, so Maximized is
            // stored with no bounds and the next start uses the multi-monitor path again.
            if (GpuIssueWorkaround.WantPseudoMaximization || GpuIssueWorkaround.HasAppliedPseudoMaximization)
            {
                _windowBoundsToStore = null;
                _windowStateToStore = WindowState.Maximized;
            }
            else
            {
                // Otherwise the bounds from NormalWindowStateBounds and the state actually shown
                // are stored. For example, a minimized window stores Minimized, which Initialize
                // turns into Normal at the next start.
                _windowBoundsToStore = NormalWindowStateBounds;
                _windowStateToStore = ActualWindowState;
            }
        }

        protected virtual void HandleWindowClosed()
        {
            if (_isWindowClosed)
            {
                // This method will likely be invoked more than once.
                return;
            }

            _isWindowClosed = true;

            // After an unhandled error the core restarts instead. Nothing below runs then,
            // including NotifyPlayerStopped.
            if (_core.RestartingDueToUnhandledError)
            {
                return;
            }

            // Shows the taskbar again after HandleApplicationIdle hid it for a topmost window.
            TaskbarInfo.Show();
            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;

            _core.ActiveConfigurationChanged -= Core_ActiveConfigurationChanged;
            _core.ReaderIdReceived -= Core_ReaderIdReceived;
            _core.SetVariableReceived -= Core_SetVariableReceived;
            _core.ScriptReceived -= Core_ScriptReceived;
            _core.ErrorMessageBox -= Core_ErrorMessageBox;
            _core.StopRequested -= Core_StopRequested;
            _core.PersistentVariablesRemoved -= Core_PersistentVariablesRemoved;
            _core.CloudLabelsChanged -= Core_CloudLabelsChanged;

            // Download and progressive data are shut down before the player is disposed.
            // DownloadService itself is disposed only after the player and the timer are gone.
            DownloadService.ShutDown();
            ProgressiveDataManager.ShutDown();

            DisposePlaylistPlayer();

            if (_timer != null)
            {
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }

            DownloadService.Dispose();
            // The final step reports the bounds and state captured in HandleWindowClosing; both
            // are null if that method never ran.
            _core.NotifyPlayerStopped(_windowBoundsToStore, _windowStateToStore);
        }

        /// <remarks>
        /// This method may be called on the main thread or any other thread.
        /// </remarks>
        private void Core_ActiveConfigurationChanged(object sender, ContentPlayerCore.ActiveConfigurationChangedEventArgs e)
        {
            // Only moves the event to the main thread; HandleActiveConfigurationChanged decides
            // whether to play now or defer.
            BeginInvoke(new Action<ContentPlayerCore.ActiveConfigurationChangedEventArgs>(HandleActiveConfigurationChanged), e);
        }

        private void Core_StopRequested(object sender, EventArgs e)
        {
            BeginInvoke(new Action(HandleStopRequested));
        }

        private void Core_PersistentVariablesRemoved(object sender, ContentPlayerCore.PersistentVariablesRemovedEventArgs e)
        {
            BeginInvoke(new Action<ContentPlayerCore.PersistentVariablesRemovedEventArgs>(HandlePersistentVariablesRemoved), e);
        }

        private void Core_CloudLabelsChanged(object sender, FieldEventArgs<IDictionary<string, string>> e)
        {
            BeginInvoke(new Action<FieldEventArgs<IDictionary<string, string>>>(HandleCloudLabelsChanged), e);
        }

        private void Core_DeviceSettingsChanged(object sender, EventArgs e)
        {
            BeginInvoke(new Action(HandleDeviceSettingsChanged));
        }

        /// <summary>
        /// A device settings change can alter multicast sync and the GPU workaround options. Both
        /// are reapplied to the running player without restarting it.
        /// </summary>
        private void HandleDeviceSettingsChanged()
        {
            UpdatePlaylistPlayerMulticastConfiguration();
            UpdateGpuIssueWorkaroundEnabled();
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleActiveConfigurationChanged(ContentPlayerCore.ActiveConfigurationChangedEventArgs e)
        {
            // A change with PlayWhen is parked in _pendingConfigurationArgs. Example: one due
            // thirty minutes later is compared on every tick, and the first tick at or after that
            // time calls PlayNewDeployment.
            if (e.PlayWhen.HasValue)
            {
                _pendingConfigurationArgs = e;
                // Restart will occur via HandleTimerElapsed().
                return;
            }

            // An immediate change interrupts the current player with the requested behavior, or
            // restarts at once when there is no player.
            PlayNewDeployment(e.InterruptionBehavior);
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleStopRequested()
        {
            // Stops playback but keeps the player object; it is disposed only on a restart or on
            // close.
            _playlistPlayer?.Stop();
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandlePersistentVariablesRemoved(ContentPlayerCore.PersistentVariablesRemovedEventArgs e)
        {
            // Each removed entry is replayed as an unset notice with a null Value: the dictionary
            // key is the domain and the value is the variable name. Removals that arrive while no
            // player exists are dropped.
            if (_playlistPlayer != null)
            {
                foreach (KeyValuePair<Guid, string> kvp in e.RemovedVariables)
                {
                    _playlistPlayer.OnUnsetPersistentVariableReceived(new PersistentVariableEventArgs { Domain = kvp.Key, Key = kvp.Value, Value = null });
                }
            }
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleCloudLabelsChanged(FieldEventArgs<IDictionary<string, string>> e)
        {
            if (_playlistPlayer != null)
            {
                // A null label set is passed on as an empty dictionary, so the labels are cleared
                // rather than left as they were.
                _playlistPlayer.Context.UpdateCloudLabels(e.Value ?? new Dictionary<string, string>());
            }
        }

        /// <remarks>
        /// This method may be called on the main thread or any other thread.
        /// </remarks>
        private void Core_SetVariableReceived(object sender, FieldEventArgs<Dictionary<string, string>> e)
        {
            BeginInvoke(new Action<Dictionary<string, string>>(HandleVariablesReceived), e.Value);
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleVariablesReceived(Dictionary<string, string> variables)
        {
            // Variables that arrive while no player exists are dropped rather than queued. Each
            // pair is applied in the dictionary's enumeration order.
            PlaylistPlayer currentPlaylistPlayer = _playlistPlayer;
            if (currentPlaylistPlayer != null)
            {
                foreach (var kvp in variables)
                    currentPlaylistPlayer.SetVariable(kvp.Key, kvp.Value);
            }
        }

        /// <remarks>
        /// This method may be called on the main thread or any other thread.
        /// </remarks>
        private void Core_ReaderIdReceived(object sender, FieldEventArgs<string> e)
        {
            BeginInvoke(new Action<string>(HandleReaderIdReceived), e.Value);
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleReaderIdReceived(string readerId)
        {
            // The keyboard-wedge logging flag is read from the device settings each time an id
            // arrives, so a settings change applies to the next scan.
            _playlistPlayer?.SendBarcode(readerId, _core.DeviceSettings.IsKeyboardWedgeLogged);
        }

        /// <remarks>
        /// This method may be called on the main thread or any other thread.
        /// </remarks>
        private void Core_ScriptReceived(object sender, FieldEventArgs<string> e)
        {
            BeginInvoke(new Action<string>(HandleScriptReceived), e.Value);
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleScriptReceived(string script)
        {
            // A script received while no player exists is ignored.
            _playlistPlayer?.ExecuteScriptFromCommand(script);
        }

        /// <remarks>
        /// This method may be called on the main thread or any other thread.
        /// </remarks>
        private void Core_ErrorMessageBox(object sender, ContentPlayerCore.ErrorMessageBoxEventArgs e)
        {
            BeginInvoke(new Action<ContentPlayerCore.ErrorMessageBoxEventArgs>(HandleErrorMessageBox), e);
        }

        /// <summary>
        /// Always runs on the main thread, because Core_ErrorMessageBox marshals to it.
        /// </summary>
        protected abstract void HandleErrorMessageBox(ContentPlayerCore.ErrorMessageBoxEventArgs e);

        protected abstract ContentPlayerCore.ConfigurationDialogResult ShowConfigurationDialogAsPlayerDialog();

        /// <summary>
        /// A subclass can return false to process WM_WINDOWPOSCHANGED synchronously inside
        /// HandleWndProc.
        /// </summary>
        protected virtual bool HandleWindowPosChangedOnNewCallStack => true;

        /// <summary>
        /// This method must be called on the main thread.
        /// </summary>
        /// <remarks>
        /// Window position changes are by default processed on a new call stack, so that UI which
        /// changes the presence of the main window is not shown while window messages are still
        /// being dispatched.
        /// </remarks>
        protected virtual IntPtr HandleWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Messages from the monitor process and from the keyboard hook are marked handled.
            // WM_ENDSESSION is only logged and left unhandled, so default processing still runs.
            if (msg == ContentPlayerUtil.UWM_M2P_MONITORLAUNCHED)
            {
                _core.HandleContentPlayerMonitorLaunchMessage();
                handled = true;
            }
            else if (msg == ContentPlayerUtil.UWM_M2P_CLOSEPLAYER)
            {
                HandleWndProcClosePlayer(wParam);
                handled = true;
            }
            else if (msg == UWM_KEYINTERCEPT)
            {
                // The hook packs the key event into wParam, and KeyboardEventHandler.Receive
                // unpacks it before dispatch.
                HandleWndProcKeyIntercept(wParam);

                // Don't want anyone else to think we care about this.
                wParam = IntPtr.Zero;
                handled = true;
            }
            else if (msg == WM_ENDSESSION)
            {
                Logging.LogAdmin("Received Windows shutdown message.");
                handled = false;
            }
            else if (msg == WM_SYSCOMMAND)
            {
                // The helper sets handled according to the command, the GPU workaround state and
                // the access code check.
                HandleWndProcSysCommand(wParam, ref handled);
            }
            else if (msg == WM_WINDOWPOSCHANGED)
            {
                if (HandleWindowPosChangedOnNewCallStack)
                {
                    // The task posts back to the main thread, so HandleWindowStateChanged runs
                    // after the current message has been dispatched. handled stays false for this
                    // message.
                    Task.Factory.StartNew(() =>
                    {
                        BeginInvoke(new Action(HandleWindowStateChanged));
                    });
                }
                else
                {
                    HandleWindowStateChanged();
                }
            }
            else if (msg == WM_SIZING)
            {
                // The rectangle at lParam is edited in place to keep the template's aspect ratio.
                // handled is true even when HandleWmSizing returns early and leaves the rectangle
                // unchanged.
                handled = true;
                HandleWmSizing(wParam, lParam);
            }

            // Every branch returns zero; callers read handled to know whether the message was
            // consumed.
            return IntPtr.Zero;
        }

        private void HandleWndProcClosePlayer(IntPtr wParam)
        {
            Logging.LogAdmin("Exiting due to a request from the Content Player Monitor.");
            // The exit reason comes from wParam; null means the monitor supplied none.
            PlayerCloseReason? closeReason = CloseReasonFromWParam(wParam);
            _core.ApplicationExit(closeReason);
        }

        /// <summary>
        /// wParam 0 yields null. Any other value is cast to PlayerCloseReason as it stands, and a
        /// failed conversion is logged and also yields null.
        /// </summary>
        private static PlayerCloseReason? CloseReasonFromWParam(IntPtr wParam)
        {
            var reasonInt = wParam.ToInt32();
            PlayerCloseReason? closeReason;
            if (reasonInt == 0)
            {
                closeReason = null;
                return closeReason;
            }

            try
            {
                closeReason = (PlayerCloseReason) reasonInt;
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn($"Failed to convert WParam value {reasonInt} to PlayerCloseReason", ex);
                closeReason = null;
            }

            return closeReason;
        }

        /// <summary>
        /// Dispatches a packaged key event.
        /// </summary>
        private void HandleWndProcKeyIntercept(IntPtr wParam)
        {
            var @event = KeyboardEventHandler.Receive(wParam);
            HandleKeyInterceptedMessage(@event);
        }

        private void HandleWndProcSysCommand(IntPtr wParam, ref bool handled)
        {
            // Example: 0xF012 masked with 0xFFF0 gives 0xF010, which is SC_MOVE. Values below
            // SC_SIZE, such as IDM_CONFIGURATION at 1000, are compared unmasked.
            int sc = wParam.ToInt32();
            if (sc >= SC_SIZE)
            {
                // The low four bits of a system command are used internally by Windows.
                sc &= 0xFFF0;
            }

            switch (sc)
            {
                case IDM_CONFIGURATION:
                    ShowConfigurationDialog(true);
                    handled = true;
                    break;

                // While the GPU workaround runs, moves and resizes go through freely. Otherwise
                // they are blocked unless the access code, if one is set, is entered; the prompt
                // appears for each such command.
                case SC_SIZE:
                case SC_MOVE:
                    if (GpuIssueWorkaround.IsRunning)
                    {
                        handled = false;
                    }
                    else
                    {
                        handled = !IsConfigurationAccessAllowed();
                    }

                    break;

                // CheckChrome is called with Maximized before default processing maximizes the
                // window. Minimize and restore just need the access check.
                case SC_MINIMIZE:
                case SC_MAXIMIZE:
                case SC_RESTORE:
                    if (GpuIssueWorkaround.IsRunning)
                    {
                        handled = false;
                    }
                    else if (IsConfigurationAccessAllowed())
                    {
                        if (SysCommandToWindowState(sc) == WindowState.Maximized)
                            BeforeWindowStateMaximized();

                        handled = false;
                    }
                    else
                    {
                        handled = true;
                    }

                    break;

                // Alt-F4 and the close button are always swallowed. The player exits only when the
                // chrome close button is enabled and access is granted, and then through
                // PauseContentPlayerMonitorAndExit.
                case SC_CLOSE:
                    handled = true;
                    if (_core.ShowChromeCloseButton && IsConfigurationAccessAllowed())
                    {
                        Logging.LogAdmin("Exiting due to a user request from the keyboard (alt-F4).");
                        _core.PauseContentPlayerMonitorAndExit(PlayerCloseReason.UserRequestedStopFromKeyboard);
                    }

                    break;

                // Any other system command gets default processing.
                default:
                    handled = false;
                    break;
            }
        }

        /// <summary>
        /// Called only with the three state commands from the switch above; any other value throws
        /// ArgumentException.
        /// </summary>
        private static WindowState SysCommandToWindowState(int sc)
        {
            WindowState newState;
            switch (sc)
            {
                case SC_MAXIMIZE:
                    newState = WindowState.Maximized;
                    break;
                case SC_MINIMIZE:
                    newState = WindowState.Minimized;
                    break;
                case SC_RESTORE:
                    newState = WindowState.Normal;
                    break;
                default:
                    throw new ArgumentException("Unexpected window state WParam: " + sc.ToString());
            }

            return newState;
        }

        private void HandleWmSizing(IntPtr wParam, IntPtr lParam)
        {
            // Each early return leaves the proposed rectangle as Windows supplied it, so the drag
            // proceeds unconstrained.
            if (GpuIssueWorkaround.IsRunning)
                return;

            if (!CanResize)
                return;

            PlaylistPlayer playlistPlayer = _playlistPlayer;
            if (playlistPlayer == null)
                return;

            TemplatePlayer templatePlayer = playlistPlayer.TemplatePlayer;
            if (templatePlayer == null || templatePlayer.ScheduledTemplate == null)
                return;

            // lParam points to the proposed window rectangle in screen pixels. It is read here,
            // adjusted, and written back at the end.
            var currentRect = (PInvoke.RECT) Marshal.PtrToStructure(lParam, typeof (PInvoke.RECT));

            int edge = wParam.ToInt32();
            Size proposedSize = new Size(currentRect.right - currentRect.left, currentRect.bottom - currentRect.top);

            // Chrome is removed before the aspect correction and added back afterwards, so the
            // template ratio governs the client area only. Example: a proposed 1016x600 window
            // with 16x39 of chrome gives a 1000x561 client.
            Size chromeSize = ChromeSizePixels;
            Size proposedClientSize = new Size(proposedSize.Width - chromeSize.Width, proposedSize.Height - chromeSize.Height);
            FormatTemplate template = playlistPlayer.TemplatePlayer.ScheduledTemplate.Template;
            // The template size is scaled to pixels by the DPI factors, so it matches the
            // rectangle's units. It serves both as the aspect source and as the upper limit.
            var templateSize = new Size(template.Width * UiUtil.DpiScaleX, template.Height * UiUtil.DpiScaleY);

            // Dragging the top or bottom edge derives the width from the height; every other edge
            // and corner derives the height from the width.
            bool isBasedOnHeight = edge == WMSZ_TOP || edge == WMSZ_BOTTOM;
            Size correctedClientSize = CorrectTemplateSize(proposedClientSize, templateSize, isBasedOnHeight, templateSize, playlistPlayer.IsActualSize);

            Size correctedSize = new Size(correctedClientSize.Width + chromeSize.Width, correctedClientSize.Height + chromeSize.Height);

            // The dragged side moves and the opposite side stays put. For example, dragging the
            // left edge keeps right fixed and sets left to right minus the width, while the height
            // is applied by moving bottom. Rounding to even turns the double sizes into whole
            // pixels.
            switch (edge)
            {
                case WMSZ_BOTTOM:
                    currentRect.right = (int)Math.Round(currentRect.left + correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.bottom = (int)Math.Round(currentRect.top + correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_TOP:
                    currentRect.right = (int)Math.Round(currentRect.left + correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.top = (int)Math.Round(currentRect.bottom - correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_LEFT:
                    currentRect.left = (int)Math.Round(currentRect.right - correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.bottom = (int)Math.Round(currentRect.top + correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_RIGHT:
                    currentRect.right = (int)Math.Round(currentRect.left + correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.bottom = (int)Math.Round(currentRect.top + correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_TOPLEFT:
                    currentRect.left = (int)Math.Round(currentRect.right - correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.top = (int)Math.Round(currentRect.bottom - correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_TOPRIGHT:
                    currentRect.right = (int)Math.Round(currentRect.left + correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.top = (int)Math.Round(currentRect.bottom - correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_BOTTOMLEFT:
                    currentRect.left = (int)Math.Round(currentRect.right - correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.bottom = (int)Math.Round(currentRect.top + correctedSize.Height, MidpointRounding.ToEven);

                    break;

                case WMSZ_BOTTOMRIGHT:
                    currentRect.right = (int)Math.Round(currentRect.left + correctedSize.Width, MidpointRounding.ToEven);
                    currentRect.bottom = (int)Math.Round(currentRect.top + correctedSize.Height, MidpointRounding.ToEven);

                    break;
            }

            // Writes the corrected rectangle back into the same memory, which Windows then uses
            // for the drag. Passing true releases the old structure's contents first.
            Marshal.StructureToPtr(currentRect, lParam, true);
        }

        /// <summary>
        /// Fits trialSize to templateSize's aspect without exceeding maxSize. Example,
        /// width-driven: trial 1000x561 with template and max 1920x1080 gives width 1000 and height
        /// 562.5, and width is then recomputed as 1000. With isActualSize the template size is
        /// returned whatever the trial was.
        /// </summary>
        private Size CorrectTemplateSize(Size trialSize, Size maxSize, bool isBasedOnHeight, Size templateSize, bool isActualSize)
        {
            if (isActualSize)
            {
                return templateSize;
            }

            Size minSize = default(Size);

            // The driving dimension is recomputed after a possible clamp, so the pair keeps the
            // template aspect. Example, height-driven: trial 1000x800 gives height 800 and width
            // 1422.2, which is under the 1920 cap, so the result is 1422.2x800.
            if (isBasedOnHeight)
            {
                minSize.Height = Math.Min(trialSize.Height, maxSize.Height);
                minSize.Width = (minSize.Height * templateSize.Width) / templateSize.Height;
                if (minSize.Width > maxSize.Width)
                {
                    minSize.Width = maxSize.Width;
                }

                minSize.Height = (minSize.Width * templateSize.Height) / templateSize.Width;
            }
            else
            {
                minSize.Width = Math.Min(trialSize.Width, maxSize.Width);
                minSize.Height = (minSize.Width * templateSize.Height) / templateSize.Width;
                if (minSize.Height > maxSize.Height)
                {
                    minSize.Height = maxSize.Height;
                }

                minSize.Width = (minSize.Height * templateSize.Width) / templateSize.Height;
            }

            return minSize;
        }

        /// <summary>
        /// Called before a maximize event is resolved.
        /// </summary>
        private void BeforeWindowStateMaximized()
        {
            CheckChrome(WindowState.Maximized);
        }

        protected virtual void ShowModalMessage(string message, string caption)
        {
            System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Checks the current configuration's access code and prompts the user to
        /// enter it, if required.
        /// </summary>
        /// <returns></returns>
        private bool IsConfigurationAccessAllowed()
        {
            return IsAccessCodeValid(_core.ProfileSettings.AccessCode);
        }

        /// <summary>
        /// Prompts the user to enter the given access code, or returns true if no
        /// access code is supplied.
        /// </summary>
        /// <param name="accessCode"></param>
        /// <returns></returns>
        private bool IsAccessCodeValid(string accessCode)
        {
            // A null or empty code grants access without showing any dialog.
            if (string.IsNullOrEmpty(accessCode))
                return true;

            // The hook is removed while the keypad dialog is modal. The finally block brings the
            // main window forward and reinstalls the hook even if the dialog throws.
            UninstallKeyboardHook();
            try
            {
                using (var dialog = new NumericKeypadDialog
                {
                    Caption = "Enter access code"
                })
                {
                    dialog.ShowDialog();

                    // Access needs both OK and an exact, case-sensitive match; cancelling or
                    // entering a wrong code returns false.
                    return dialog.DialogResult == DialogResult.OK
                           && (dialog.TextFromKeypad == accessCode);
                }
            }
            finally
            {
                PInvoke.User32.SetForegroundWindow(MainWindowHandle);
                InstallKeyboardHook();
            }
        }

        private void HandleAdminKeyCode(Keys keyCode, bool isCtrlDown, bool isAltDown, out bool handled)
        {
            // Escape with neither Ctrl nor Alt restores a maximized window to Normal. It is
            // checked before the wedge test, so it works whether or not a keyboard wedge is
            // present.
            if (!isCtrlDown && !isAltDown && ActualWindowState == WindowState.Maximized && keyCode == Keys.Escape)
            {
                RequestWindowState(WindowState.Normal);

                handled = true;
                return;
            }

            // With a keyboard wedge present, C, Q, S and F11 act only while Ctrl is down. Without
            // a wedge they act with or without Ctrl, and Alt is not checked here.
            if (!_core.DeviceSettings.IsKeyboardWedgePresent || isCtrlDown)
            {
                if (keyCode == Keys.C)
                {
                    // Passes true, the same value the system menu's Configuration item uses.
                    ShowConfigurationDialog(true);

                    handled = true;
                }
                else if (keyCode == Keys.Q)
                {
                    // Q and S are marked handled even when access is refused, so the key is
                    // consumed either way.
                    if (IsConfigurationAccessAllowed())
                    {
                        Logging.LogAdmin("Exiting due to a user request from the keyboard (Q).");
                        _core.PauseContentPlayerMonitorAndExit(PlayerCloseReason.UserRequestedStopFromKeyboard);
                    }

                    handled = true;
                }
                else if (keyCode == Keys.S)
                {
                    if (IsConfigurationAccessAllowed())
                    {
                        _core.ShowContentPlayerMonitor();
                    }

                    handled = true;
                }
                else if (keyCode == Keys.F11)
                {
                    // Let the system command handler process the maximize request.
                    PInvoke.User32.PostMessage(
                        MainWindowHandle,
                        PInvoke.User32.WindowMessage.WM_SYSCOMMAND,
                        new IntPtr(SC_MAXIMIZE),
                        IntPtr.Zero);

                    // The SC_MAXIMIZE posted above is processed after this handler returns.
                    // HandleWndProcSysCommand then applies the same access and GPU workaround
                    // checks as for any maximize request.
                    handled = true;
                }
                else
                {
                    handled = false;
                }
            }
            else
            {
                handled = false;
            }
        }

        protected virtual void CustomizeSystemMenu()
        {
            // Passing false returns the menu the window currently uses, for editing, instead of
            // resetting it to the default.
            IntPtr systemMenu = PInvoke.User32.GetSystemMenu(MainWindowHandle, false);
            // Items are appended at the end: a separator at the current item count, then the
            // Configuration item after it. The ampersand makes F its mnemonic, and choosing it
            // sends WM_SYSCOMMAND with IDM_CONFIGURATION.
            uint position = (uint)PInvoke.User32.GetMenuItemCount(systemMenu);

            InsertMenu(systemMenu, position, PInvoke.User32.MenuItemFlags.MF_BYPOSITION | PInvoke.User32.MenuItemFlags.MF_SEPARATOR, 0, string.Empty);
            position++;
            InsertMenu(systemMenu, position, PInvoke.User32.MenuItemFlags.MF_BYPOSITION | PInvoke.User32.MenuItemFlags.MF_STRING, IDM_CONFIGURATION, "Con&figuration");
        }

        [DllImport("user32", EntryPoint = nameof(InsertMenu), CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InsertMenu(IntPtr hMenu, uint wPosition, PInvoke.User32.MenuItemFlags wFlags, uint wIDNewItem, [MarshalAs(UnmanagedType.LPTStr)] string lpNewItem);

        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            // Ticks arrive on the timer's thread; the cached delegate moves the handling to the
            // main thread.
            BeginInvoke(_timerElapsedCallback, e);
        }

        /// <remarks>
        /// This method must be called on the main thread.
        /// </remarks>
        private void HandleTimerElapsed(CoarseTimerElapsedEventArgs e)
        {
            // The date boundary check runs only on the tick that reports a new day, not every
            // second.
            if (e.NewDayHappened())
            {
                _core.CheckForDateBoundary();
            }

            // Five minutes without input counts as inactive. Example: input four minutes ago keeps
            // _isUserActive true, and the first tick past five minutes sets it false and hides the
            // cursor once.
            if (_core.ShouldCheckForUserInactivity && _playlistPlayer != null && _playlistPlayerService != null)
            {
                if (_playlistPlayerService.UserActivityState.InactivityDuration < TimeSpan.FromMinutes(5.0))
                {
                    _isUserActive = true;
                }
                else if (_isUserActive)
                {
                    _isUserActive = false;
                    // The cursor is hidden and the window brought forward only when
                    // synchronizer.IsOurInstance is true. The synchronizer is disposed right after
                    // the check.
                    using (var synchronizer = new ConfigurationDialogSynchronizer())
                    {
                        if (synchronizer.IsOurInstance)
                        {
                            _core.HideCursor();
                            PInvoke.User32.SetForegroundWindow(MainWindowHandle);
                        }
                    }
                }
            }

            DeploymentData.RestartBehavior? pendingInterruptionBehavior = null;
            // The field is copied to a local before testing and cleared before PlayNewDeployment
            // runs, so a deferred change plays at most once.
            ContentPlayerCore.ActiveConfigurationChangedEventArgs pendingArgs = _pendingConfigurationArgs;
            if (pendingArgs != null
                && pendingArgs.PlayWhen.HasValue
                && e.Happened(_pendingConfigurationArgs.PlayWhen.Value))
            {
                pendingInterruptionBehavior = _pendingConfigurationArgs.InterruptionBehavior;
                _pendingConfigurationArgs = null;
            }

            if (pendingInterruptionBehavior.HasValue)
            {
                PlayNewDeployment(pendingInterruptionBehavior.Value);
            }
        }

        protected abstract WindowState ActualWindowState { get; }

        /// <summary>
        /// Handle of the main window.
        /// </summary>
        protected abstract IntPtr MainWindowHandle { get; }

        /// <summary>
        /// This is only a request; Initialize reads the state actually reached from
        /// ActualWindowState.
        /// </summary>
        protected abstract void RequestWindowState(WindowState value);

        protected abstract Rectangle NormalWindowStateBounds { get; }

        protected abstract void SetWindowLocation(Point value);

        /// <summary>
        /// Takes DIPs, as do SetWindowClientSize and SetWindowLocation, while ChromeSizePixels is
        /// in pixels.
        /// </summary>
        protected abstract void SetWindowSize(Size windowSizeDips);

        protected abstract void SetWindowClientSize(Size clientSizeDips, ScalingBehavior contentScalingBehavior);

        protected abstract bool IsTopMost { get; set; }

        protected abstract void PointToClient(double screenX, double screenY, out double clientX, out double clientY);

        /// <summary>
        /// When false, HandleWmSizing leaves the proposed rectangle untouched.
        /// </summary>
        protected abstract bool CanResize { get; }

        /// <summary>
        /// Display title bar and window borders.
        /// </summary>
        /// <param name="requestedWindowState"></param>
        protected abstract void CheckChrome(WindowState requestedWindowState);

        protected abstract IPlayerSynchronizer PlayerSynchronizer { get; }

        protected abstract ICachedImageConverterFactory GetConverterFactory();

        protected abstract IMarkupParserFactory GetMarkupParserFactory();

        protected abstract INCalcEvaluatorFactory GetNCalcEvaluatorFactory();

        protected abstract IKeyboardHandler GetKeyboardHandler();

        /// <summary>
        /// Set together by RefreshPlayerContext and read by InitializeAndStartPlaylistPlayer; both
        /// stay null until the first refresh.
        /// </summary>
        protected ZalvaTro.Download.Context.PlayerContext PlayerContext { get; private set; }

        protected Machine PlayerMachine { get; private set; }

        /// <summary>
        /// Returns client size of the main window, in DIPs.
        /// </summary>
        private Size MainWindowClientSizeDips
        {
            // Example: a 1920x1080 pixel client at a DPI scale of 1.5 gives 1280x720 DIPs.
            get
            {
                PInvoke.User32.GetClientRect(MainWindowHandle, out PInvoke.RECT rect);
                var size = new Size(rect.right - rect.left, rect.bottom - rect.top);
                return new Size(size.Width / UiUtil.DpiScaleX, size.Height / UiUtil.DpiScaleY);
            }
        }

        protected Size ChromeSizePixels
        {
            // The window rectangle minus the client rectangle. Example: a 1936x1119 window with a
            // 1920x1080 client gives 16x39. Negative differences are clamped to zero.
            get
            {
                PInvoke.User32.GetClientRect(MainWindowHandle, out PInvoke.RECT clientRect);
                PInvoke.User32.GetWindowRect(MainWindowHandle, out PInvoke.RECT windowRect);

                double windowWidth = windowRect.right - windowRect.left;
                double clientWidth = clientRect.right - clientRect.left;
                var chromeWidth = windowWidth - clientWidth;

                double windowHeight = windowRect.bottom - windowRect.top;
                double clientHeight = clientRect.bottom - clientRect.top;
                var chromeHeight = windowHeight - clientHeight;

                return new Size(Math.Max(0, chromeWidth), Math.Max(0, chromeHeight));
            }
        }

        protected Size ChromeSizeDips
        {
            get
            {
                // The same pixel chrome divided by the DPI factors; for example, 16x39 at a scale
                // of 1.5 gives about 10.7x26.
                Size pixels = ChromeSizePixels;
                pixels.Width /= UiUtil.DpiScaleX;
                pixels.Height /= UiUtil.DpiScaleY;
                return pixels;
            }
        }

        protected Point? AlignedWindowLocation(Size windowSizeDips)
        {
            // Returns null when there is no active configuration, no matching machine, or
            // alignment is off; the caller then leaves the position alone.
            Channel channel = _core.ActiveDeploymentConfiguration?.Data?.FindMachine();
            if (channel != null && channel.IsContentAligned)
            {
                return AlignedLocation(channel.ContentAlignment, ScreenBoundsDips, windowSizeDips);
            }

            return null;
        }

        private Rect ScreenBoundsDips
        {
            get
            {
                // With one monitor this is the work area. With several it is the whole virtual
                // desktop across all monitors, whose left or top can be negative.
                if (System.Windows.Forms.Screen.AllScreens.Length == 1)
                {
                    return System.Windows.SystemParameters.WorkArea;
                }

                return new System.Windows.Rect(
                    SystemParameters.VirtualScreenLeft,
                    SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth,
                    SystemParameters.VirtualScreenHeight);
            }
        }

        protected abstract bool IsPlaylistPlayerDisposing { get; set; }

        /// <summary>
        /// Built from the system's frame thickness, not from the actual window, with fractions
        /// truncated. Example: a thickness of 8, 31, 8, 8 gives 16x39.
        /// </summary>
        protected System.Drawing.Size ChromeSize
        {
            get
            {
                Thickness t = SystemParameters.WindowNonClientFrameThickness;
                return new System.Drawing.Size((int)(t.Left + t.Right), (int)(t.Top + t.Bottom));
            }
        }

        /// <summary>
        /// While the GPU workaround runs, changes are ignored and _lastWindowState is not updated.
        /// </summary>
        private void HandleWindowStateChanged()
        {
            if (GpuIssueWorkaround.IsRunning)
            {
                return;
            }

            if (_lastWindowState == ActualWindowState)
            {
                // This event is fired even when there wasn't a window state change.
                return;
            }

            _lastWindowState = ActualWindowState;

            // Only a return to Normal recomputes chrome here; a maximize is prepared earlier by
            // BeforeWindowStateMaximized.
            if (_lastWindowState == WindowState.Normal)
            {
                CheckChrome(_lastWindowState);
            }
        }

        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Logs the daylight or the standard zone name, whichever applies at the new local
            // time.
            DateTime localTime = DateTime.Now;
            TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
            string timeZoneDisplayName = localTimeZone.IsDaylightSavingTime(localTime) ? localTimeZone.DaylightName : localTimeZone.StandardName;
            Logging.Logger.Info($"Time changed; local time is now {localTime.ToString("G")}. Time zone: {timeZoneDisplayName}.");
        }

        private void PlayNewDeployment(DeploymentData.RestartBehavior interruptionBehavior)
        {
            // With no player, the restart is immediate. Otherwise it waits for the player's
            // Interrupted event, so the current content can end according to interruptionBehavior.
            if (_playlistPlayer == null)
            {
                RestartWithNewDeploymentData();
            }
            else
            {
                _playlistPlayer.Interrupted += PlaylistPlayer_Interrupted;
                _playlistPlayer.Interrupt(interruptionBehavior);
            }
        }

        private void PlaylistPlayer_Interrupted(object sender, EventArgs e)
        {
            // The handler detaches itself before restarting, so the restart for this interruption
            // runs only once.
            _playlistPlayer.Interrupted -= PlaylistPlayer_Interrupted;
            RestartWithNewDeploymentData();
        }

        private void RestartWithNewDeploymentData()
        {
            // Teardown order: progressive data, cached data adapters, the player, channel stop
            // logging, then the memory cache. The collect, wait for finalizers, collect sequence
            // also reclaims objects that only finalizers release.
            ProgressiveDataManager.ShutDown();
            DownloadService.DataAdapterManager.Clear();
            DisposePlaylistPlayer();
            _core.LogChannelStop();
            DownloadService.ClearMemoryCache();

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Refreshing the configurations can wait up to thirty seconds, so it runs off the main
            // thread. A failure is logged and the restart continues with whatever configuration is
            // active.
            new Thread(() =>
            {
                try
                {
                    _core.RefreshDeploymentConfigurations(TimeSpan.FromSeconds(30));
                }
                catch (Exception ex)
                {
                    // This shouldn't happen given the fact that RefreshDeploymentConfigurations
                    // starts waiting for a deployment configuration to become available only after
                    // it successfully sent a request to process.
                    Logging.Logger.Error("RestartWithNewDeploymentData: Error requesting deployment configurations.", ex);
                }

                // Back on the main thread, nothing is built if the window closed in the meantime.
                // A failed context refresh is logged and leaves no player running.
                BeginInvoke(new Action(() =>
                {
                    if (_isWindowClosed)
                    {
                        return;
                    }

                    try
                    {
                        RefreshPlayerContext();
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Failed to initialize playlist player. Content Player has stalled.", ex);
                        return;
                    }

                    InitializeAndStartPlaylistPlayer();
                })
                );
            })
            {
                // A background thread, so it does not keep the process alive at exit.
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Every thread hop in this class goes through this method. The handlers marked for the
        /// main thread rely on it running the delegate there.
        /// </summary>
        protected abstract void BeginInvoke(Delegate method, params object[] args);

        protected void RefreshPlayerContext()
        {
            DeploymentConfiguration deploymentConfiguration = _core.ActiveDeploymentConfiguration;

            // Throws when there is no active configuration; RestartWithNewDeploymentData
            // catches it and logs a stall.
            if (deploymentConfiguration == null)
            {
                throw new InvalidOperationException(
                    "Failed to initialize playlist player: there is no active deployment configuration.");
            }

            // Per channel: the channel's local content folder becomes the only dynamic URL search
            // path, replacing earlier ones, and downloads go to that channel's cache folder.
            ContentPlayer.ClearFatalErrors();

            DynamicUrlSearch.ClearSearchPaths();
            DynamicUrlSearch.InsertSearchPath(0, Paths.LocalContentPath(deploymentConfiguration.ChannelId));
            DownloadService.WorkingDirectory = Paths.LocalContentCachePath(deploymentConfiguration.ChannelId);

            // The factories are registered again on each refresh, using fresh instances taken from
            // the subclass.
            ImageStrategy.ConverterFactory = GetConverterFactory();
            DataParsing.RegisterLiveDataParserFactory(new CmCpDataParserFactory());
            Parsing.RegisterMarkupParserFactory(GetMarkupParserFactory(), DownloadService);
            Parsing.RegisterNCalcEvaluatorFactory(GetNCalcEvaluatorFactory());

            // The context and the machine are assigned together; if CreatePlayerContext throws,
            // both keep their previous values.
            PlayerContext = _core.CreatePlayerContext(
                deploymentConfiguration,
                out Machine playerMachine);
            PlayerMachine = playerMachine;
        }

        private void InitializeAndStartPlaylistPlayer()
        {
            if (_isWindowClosed)
            {
                // Don't re-initialize if we're shutting down.
                return;
            }

            // Any exception below is logged and swallowed, so a failed start leaves the window
            // open with no content playing.
            try
            {
                DownloadService.ClearImageSequences();
                var interactionPermformerFactory = new InteractionPerformerFactory(GetKeyboardHandler());
                _playlistPlayerService = new PlaylistPlayerService(PlayerSynchronizer, interactionPermformerFactory);
                // Example: with chrome hidden and ActualSize scaling, IsActualSize is true. Any
                // chrome, including the chrome forced during pseudo-maximization, makes it false,
                // so sizing then fits the template instead.
                _playlistPlayer = new PlaylistPlayer(
                    PlayerMachine.Playlist,
                    PlayerContext,
                    null,
                    _playlistPlayerService)
                {
                    IsActualSize = !ShowChrome && PlayerMachine.ContentScalingBehavior == ScalingBehavior.ActualSize
                };

                // Every handler added here is removed in DisposePlaylistPlayer, so a new event
                // needs a matching removal there.
                _playlistPlayer.AppPlayerAfterStart += PlaylistPlayer_AppPlayerAfterStart;
                _playlistPlayer.AppPlayerStopping += PlaylistPlayer_AppPlayerStopping;
                _playlistPlayer.CategoryStart += PlaylistPlayer_CategoryStart;
                _playlistPlayer.CategoryStop += PlaylistPlayer_CategoryStop;
                _playlistPlayer.ContextVariablesChanged += PlaylistPlayer_ContextVariablesChanged;
                _playlistPlayer.SetPersistentVariableReceived += PlaylistPlayer_SetPersistentVariableReceived;
                _playlistPlayer.UnsetPersistentVariableReceived += PlaylistPlayer_UnsetPersistentVariableReceived;
                _playlistPlayer.RegionPlayerContentPlayerAfterStart += PlaylistPlayer_RegionPlayerContentPlayerAfterStart;
                _playlistPlayer.RegionPlayerContentPlayerStopping += PlaylistPlayer_RegionPlayerContentPlayerStopping;
                _playlistPlayer.ScriptRequested += PlaylistPlayer_ScriptRequested;
                _playlistPlayer.RuntimeError += PlaylistPlayer_RuntimeError;
                _playlistPlayer.TopTemplatePlayed += PlaylistPlayer_TopTemplatePlayed;

                // Persisted variables and cloud labels are loaded into the context, and the device
                // settings applied, before Start, so the first content already has them.
                ReadPersistedVariables();
                ReadCloudLabels();
                UpdatePlaylistPlayerMulticastConfiguration();
                UpdateGpuIssueWorkaroundEnabled();
                // Subclass hook, called after setup and before Start.
                InitializePlaylistPlayer(_playlistPlayer);

                _core.LogChannelStartForCloud();
                _core.UpdateDeploymentReportingInfo(PlayerContext, true);
                _playlistPlayer.Start();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Failed to initialize playlist player. Content Player has stalled.", ex);
            }
        }

        private void ReadCloudLabels()
        {
            ServiceResponseReadCloudLabels cloudLabelsResponse = _core.ReadCloudLabels();
            // A failed read only logs a warning and playback continues. A null label set in a
            // successful reply is passed on as empty.
            if (cloudLabelsResponse.Success)
            {
                SerializableDictionary<string, string> cloudLabels = cloudLabelsResponse.CloudLabels ?? new SerializableDictionary<string, string>();
                PlayerContext.UpdateCloudLabels(cloudLabels);
            }
            else
            {
                Logging.Logger.Warn($"Failed to load cloud labels; Player Service responded with {cloudLabelsResponse.FailureMessage}");
            }
        }

        private void ReadPersistedVariables()
        {
            ServiceResponseReadPersistentVariables getResponse = _core.ReadPersistentVariables(PlayerContext.SourceChannelId);
            if (getResponse.Success)
            {
                SerializableDictionary<Guid, SerializableDictionary<string, string>> signVariables = getResponse.SignVariables;
                // A null variable set is skipped, the same as having no stored variables.
                if (signVariables != null)
                {
                    foreach (Guid domain in signVariables.Keys)
                    {
                        foreach (KeyValuePair<string, string> kvp in signVariables[domain])
                        {
                            // The domain routes each value. The runtime key sets a context runtime
                            // variable, the global key sets a global runtime variable, and any
                            // other Guid sets the value in that domain of the root context.
                            if (domain == PlaylistPlayer.RuntimeVariablesKey)
                                PlayerContext.SetRuntimeVariable(kvp.Key, kvp.Value);
                            else if (domain == PlaylistPlayer.GlobalVariablesKey)
                                PlayerContext.SetGlobalRuntimeVariable(kvp.Key, kvp.Value);
                            else
                                PlayerContext.RootContext.SetDomainRuntimeVariableValue(domain, kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            else
            {
                Logging.Logger.Warn($"Failed to load persisted variables; Player Service responded with {getResponse.FailureMessage}");
            }
        }

        private void UpdatePlaylistPlayerMulticastConfiguration()
        {
            PlaylistPlayer playlistPlayer = _playlistPlayer;
            if (playlistPlayer != null)
            {
                DeviceSettings deviceSettings = _core.DeviceSettings;
                playlistPlayer.UpdateMulticastConfigurationFromDeviceSettings(
                    deviceSettings.SyncTypeExpr,
                    deviceSettings.MulticastIPAddressExpr,
                    deviceSettings.MulticastPortExpr,
                    deviceSettings.MulticastTtl);
            }
        }

        private void UpdateGpuIssueWorkaroundEnabled()
        {
            // These are static settings on GpuIssueWorkaround, so they affect the whole process,
            // not just this player.
            GpuIssueWorkaround.IsResizeEnabled = _core.DeviceSettings.IsResizeWorkaroundEnabled;
            // Only the rule "Startup", in any letter case, selects running at startup; any other
            // value, including null, means running when the first video plays (DeviceSettings.ResizeWorkaroundRuleFirstVideo).
            GpuIssueWorkaround.RunTrigger = "Startup".Equals(_core.DeviceSettings.ResizeWorkaroundRule, StringComparison.OrdinalIgnoreCase)
                ? GpuIssueWorkaroundRunTrigger.Startup
                : GpuIssueWorkaroundRunTrigger.FirstVideo;
            GpuIssueWorkaround.IsClippingDisabled = _core.DeviceSettings.IsClippingWorkaroundEnabled;
        }

        protected virtual void InitializePlaylistPlayer(PlaylistPlayer playlistPlayer)
        {
        }

        private void PlaylistPlayer_AppPlayerAfterStart(
            object sender,
            AfterStartEventArgs e)
        {
            // Each app player start is logged twice, for the cloud and locally. The local entry
            // passes no scheduled region.
            _core.LogContentStartForCloud(e);
            _core.LogContentStart(e.ContentPlayer.Content, null, e.TransactionId, e.TransactionGuid, e.ContentPlayer.ScheduledContent);
        }

        private void PlaylistPlayer_AppPlayerStopping(
            object sender,
            StopEventArgs e)
        {
            ScheduledContent scheduledContent = e.ContentPlayer.ScheduledContent;
            // An end is logged only with a non-negative TransactionId and scheduled content;
            // otherwise nothing is written.
            if (e.TransactionId >= 0 && scheduledContent != null)
            {
                var isPartialPlay = DetermineIsPartialPlay(e.Reason);
                _core.LogContentEndForCloud(e.TransactionGuid, isPartialPlay);
                _core.LogContentEnd(scheduledContent.Content, e.TransactionId, e.TransactionGuid, e.Reason);
            }
        }

        private void PlaylistPlayer_CategoryStart(
            object sender,
            ContentSetStartEventArgs e)
        {
            Content content = e.Content;
            _core.LogCategoryStartForCloud(e);
            // The cloud start is logged for every set, but a local start only when the set reports
            // a content.
            if (content != null)
            {
                _core.LogContentStart(content, e.RegionPlayer.ScheduledRegion, e.TransactionId, e.TransactionGuid, null);
            }
        }

        private void PlaylistPlayer_CategoryStop(
            object sender,
            ContentSetStopEventArgs e)
        {
            ScheduledContent scheduledContent = e.ScheduledContent;
            if (scheduledContent != null)
            {
                var partialPlay = DetermineIsPartialPlay(e.Reason);
                _core.LogContentEndForCloud(e.TransactionGuid, partialPlay);
                // The cloud log receives the real partial-play flag, while the local end is always
                // logged as Elapsed.
                _core.LogContentEnd(scheduledContent.Content, e.TransactionId, e.TransactionGuid, ContentPlayerStopReason.Elapsed);
            }
        }

        private void PlaylistPlayer_ContextVariablesChanged(
            object sender,
            EventArgs e)
        {
            // Reports the context of the current _playlistPlayer field, not of the sender. false
            // is passed here, while the start path passes true.
            _core.UpdateDeploymentReportingInfo(_playlistPlayer.Context, false);
        }

        private void PlaylistPlayer_SetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            // Written through the core under this profile and the source channel. A failure only
            // logs a warning.
            ServiceResponseResult result = _core.WritePersistentVariable(_core.ProfileName, PlayerContext.SourceChannelId, e.Domain, e.Key, e.Value);

            if (!result.Success)
            {
                string warn = $"Failed to persist variable '{e.Key}';  Player Service responded to request with: {result.FailureMessage}";
                Logging.Logger.Warn(warn);
            }
        }

        private void PlaylistPlayer_UnsetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            // Removes the variable for this profile, source channel and domain; a failure only
            // logs a warning.
            ServiceResponseResult result = _core.UnwritePersistentVariable(_core.ProfileName, PlayerContext.SourceChannelId, e.Domain, e.Key);

            if (!result.Success)
            {
                string warn = $"Failed to delete variable \"{e.Key}\" for domain {e.Domain}; Player Service responded to request with: {result.FailureMessage}";
                Logging.Logger.Warn(warn);
            }
        }

        private void PlaylistPlayer_RegionPlayerContentPlayerAfterStart(
            object sender,
            RegionPlayerStartEventArgs e)
        {
            // Only region starts that carry content player arguments are logged.
            if (e.SetArgs?.PlayerArgs != null)
            {
                _core.LogContentStartForCloud(e.SetArgs.PlayerArgs);
                _core.LogContentStart(e.SetArgs.PlayerArgs.ContentPlayer.Content, e.RegionPlayer.ScheduledRegion, e.SetArgs.PlayerArgs.TransactionId, e.SetArgs.PlayerArgs.TransactionGuid, e.SetArgs.PlayerArgs.ContentPlayer.ScheduledContent);
            }
        }

        private void PlaylistPlayer_RegionPlayerContentPlayerStopping(
            object sender,
            RegionPlayerStopEventArgs e)
        {
            if (e.SetArgs?.PlayerArgs != null)
            {
                StopEventArgs stopEventArgs = e.SetArgs.PlayerArgs;
                ContentPlayer contentPlayer = e.SetArgs.PlayerArgs.ContentPlayer;
                // Falls back to the content player's own content when no scheduled content exists.
                Content content = contentPlayer.ScheduledContent?.Content ?? contentPlayer.Content;
                if (stopEventArgs.TransactionId >= 0 && content != null)
                {
                    var partialPlay = DetermineIsPartialPlay(stopEventArgs.Reason);
                    _core.LogContentEndForCloud(stopEventArgs.TransactionGuid, partialPlay);
                    _core.LogContentEnd(content, stopEventArgs.TransactionId, stopEventArgs.TransactionGuid, stopEventArgs.Reason);
                }
            }
        }

        private void PlaylistPlayer_ScriptRequested(object sender, ScriptEventArgs e)
        {
            // The handler's result tells the playlist player whether the statement was handled
            // here.
            e.DidInvoke = new MainWindowScriptHandler(this, _core, e.Statement).Execute();
        }

        private void PlaylistPlayer_TopTemplatePlayed(object sender, FieldEventArgs<IAnyPlayer> e)
        {
            // On a maximized multi-monitor start, pseudo-maximization is applied at the first top
            // template and never again.
            if (_manualPseudoMaximization == ManualPseudoMaximizationState.Needed)
            {
                GpuIssueWorkaround.ManuallyPseudoMaximize();
                _manualPseudoMaximization = ManualPseudoMaximizationState.Applied;
            }

            // Use the template of the playlist player, or else the one of the app player's playlist.
            ScheduledFormatTemplate scheduledTemplate = _playlistPlayer.TemplatePlayer != null
                ? _playlistPlayer?.TemplatePlayer?.ScheduledTemplate
                : _playlistPlayer?.AppPlayer?.PlaylistPlayer?.TemplatePlayer?.ScheduledTemplate;
            if (scheduledTemplate == null)
            {
                return;
            }

            Channel channel = _core.ActiveDeploymentConfiguration.Data.FindMachine();
            var templateSize = new Size(scheduledTemplate.Template.Width, scheduledTemplate.Template.Height);
            Size clientSize;

            // With chrome, the current client size is fitted to the template within the screen and
            // template limits. ActualSize uses the template size as is, FitToScreen fits the
            // template into the screen, and any other behavior uses the channel's custom size.
            // Example, FitToScreen: template 3840x2160 on a 2560x1440 screen gives 2560x1440.
            if (ShowChrome)
            {
                Size currentSize = MainWindowClientSizeDips;
                clientSize = ProportionateResize(currentSize, templateSize);
            }
            else
            {
                if (channel.ContentScalingBehavior == ScalingBehavior.ActualSize)
                {
                    clientSize = templateSize;
                }
                else if (channel.ContentScalingBehavior == ScalingBehavior.FitToScreen)
                {
                    clientSize = ProportionateResize(templateSize, templateSize);
                }
                else
                {
                    clientSize = new Size(channel.ContentScalingBehaviorCustomSize.Width, channel.ContentScalingBehaviorCustomSize.Height);
                }
            }

            SetWindowClientSize(clientSize, channel.ContentScalingBehavior);

            // The window size and location are left alone once pseudo-maximization is pending or
            // applied. Otherwise the chrome is added back and the window is aligned.
            if (!GpuIssueWorkaround.HasAppliedPseudoMaximization 
                && _manualPseudoMaximization == ManualPseudoMaximizationState.NotNeeded)
            {
                Size newWindowSize = clientSize;
                if (ShowChrome)
                {
                    Size chromeSize = ChromeSizeDips;
                    newWindowSize.Width += chromeSize.Width;
                    newWindowSize.Height += chromeSize.Height;
                }

                // The location is computed from the final window size before resizing, and applied
                // only when alignment is configured.
                Point? windowLocation = AlignedWindowLocation(newWindowSize);
                SetWindowSize(newWindowSize);

                if (windowLocation != null)
                {
                    SetWindowLocation(windowLocation.Value);
                }
            }

            IsTopMost = channel.IsTopMost;
            // With the Startup trigger, the GPU workaround runs once after the first sizing, and
            // HasRun prevents repeats. The FirstVideo trigger is not handled here.
            if (GpuIssueWorkaround.IsResizeEnabled && GpuIssueWorkaround.RunTrigger == GpuIssueWorkaroundRunTrigger.Startup && !GpuIssueWorkaround.HasRun)
            {
                GpuIssueWorkaround.Run();
            }
        }

        private Size ProportionateResize(Size currentSizeDips, Size templateSizeDips)
        {
            // The cap comes from ScreenBoundsDips, so with several monitors it is the whole
            // virtual desktop rather than one screen.
            Size screenSize = ScreenBoundsDips.Size;

            return ProportionateResize(currentSizeDips, templateSizeDips, screenSize);
        }

        /// <summary>
        /// The size is capped at the smaller of the screen and the template, so the window never
        /// grows beyond either. The dimension that overshoots less relative to that cap drives the
        /// result. Example: current 1600x1200, template 1920x1080, screen 2560x1440 gives a cap of
        /// 1920x1080, xScale 0.83 and yScale 1.11, so width drives: width 1600 and height 900,
        /// which fits.
        /// </summary>
        private Size ProportionateResize(Size currentSize, Size templateSize, Size maxSize)
        {
            // Template size and max size should be in identical units (either both in pixels or both in DIPs).

            maxSize.Width = Math.Min(maxSize.Width, templateSize.Width);  // Sign restricted to template dims
            maxSize.Height = Math.Min(maxSize.Height, templateSize.Height);

            double trialWidth, trialHeight;
            double xScale = (double) currentSize.Width / maxSize.Width; // Compare diff. in proposed width...
            double yScale = (double) currentSize.Height / maxSize.Height; // .. in both dimensions.

            // If width overshoots less, width drives and height follows the aspect; if height then
            // exceeds the cap, height is clamped and width is recomputed.
            if (xScale < yScale)
            {
                trialWidth = Math.Min(currentSize.Width, maxSize.Width); // Sign restricted to scrn width
                trialHeight = (trialWidth * templateSize.Height) / templateSize.Width; // Preserves aspect
                if (trialHeight > maxSize.Height) // Restricted to scrn height
                {
                    trialHeight = maxSize.Height;
                    trialWidth = (trialHeight * templateSize.Width) / templateSize.Height;
                }
            }
            else
            {
                trialHeight = Math.Min(currentSize.Height, maxSize.Height);
                trialWidth = (trialHeight * templateSize.Width) / templateSize.Height; // Preserves aspect
                // Example of this clamp: current 1280x1024, template 1920x1080, screen 1280x1024.
                // Both scales are 1.0, so height drives: height 1024 gives width 1820.4, which
                // exceeds 1280, so the result becomes 1280x720.
                if (trialWidth > maxSize.Width)
                {
                    trialWidth = maxSize.Width;
                    trialHeight = (trialWidth * templateSize.Height) / templateSize.Width;
                }
            }

            return new Size(trialWidth, trialHeight);
        }

        private static Point AlignedLocation(ContentAlignment contentAlignment, Rect outerBounds, Size innerSize)
        {
            // x is set by the alignment's column and y by its row. Example: MiddleCenter in bounds
            // 0,0,1920,1040 with a 1280x720 window gives x 320 and y 160.
            double x = 0;
            switch (contentAlignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    x = outerBounds.Left;
                    break;

                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x = outerBounds.Left + (outerBounds.Width - innerSize.Width) / 2.0;
                    break;

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = outerBounds.Right - innerSize.Width;
                    break;
            }

            double y = 0;
            switch (contentAlignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y = outerBounds.Top;
                    break;

                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y = outerBounds.Top + (outerBounds.Height - innerSize.Height) / 2.0;
                    break;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = outerBounds.Bottom - innerSize.Height;
                    break;
            }

            // Normalize the window location by fixing problematic bounds.

            if (x + innerSize.Width > outerBounds.Right)
            {
                x = outerBounds.Right - innerSize.Width;
            }

            // Right is clamped before left, so a window wider than the bounds ends up on the left
            // edge. Example: width 2000 in bounds 0 to 1920 gives x of -80, then 0.
            if (x < outerBounds.Left)
            {
                x = outerBounds.Left;
            }

            if (y + innerSize.Height > outerBounds.Bottom)
            {
                y = outerBounds.Bottom - innerSize.Height;
            }

            if (y < outerBounds.Top)
            {
                y = outerBounds.Top;
            }

            return new Point(x, y);
        }

        protected bool HandleWindowClick(double screenX, double screenY)
        {
            // The subclass converts the screen point to client coordinates. The result tells the
            // caller whether the click belongs to a hot spot sequence.
            PointToClient(screenX, screenY, out double windowX, out double windowY);

            return TestHotSpots(windowX, windowY);
        }

        private bool TestHotSpots(double windowX, double windowY)
        {
            if (_playlistPlayer == null
                || (_playlistPlayer.TemplatePlayer == null && _playlistPlayer.AppPlayer == null)
                || _core.ProfileSettings.HotSpots == null)
            {
                return false;
            }

            PlayerHotSpotSequence[] hotSpotSequences = _core.ProfileSettings.HotSpots;

            // Client size rather than chrome size is employed in samples collected by HotSpotSampler.
            Size size = MainWindowClientSizeDips;
            // Every click is added to the sampler before the test, so a sequence can build up over
            // several clicks. Positions are judged against the client size in DIPs.
            _hotSpotSampler.Add(windowX, windowY);
            PlayerHotSpotSamplerTestResult result = _hotSpotSampler.Test(hotSpotSequences, new ZalvaTro.Base.SizeD(size.Width, size.Height));

            if (result.ExactMatches.Any())
            {
                // Each exact match whose access code is empty or correctly entered runs its
                // script. A refused code skips only that match.
                foreach (PlayerHotSpotSequence hotSpot in result.ExactMatches)
                {
                    if (IsAccessCodeValid(hotSpot.AccessCode))
                    {
                        _playlistPlayer.ExecuteScriptFromHotSpot(hotSpot.Script);
                    }
                }
            }

            // Partial matches also return true, so clicks in the middle of a sequence count as hot
            // spot clicks.
            return result.PartialMatches.Any() || result.ExactMatches.Any();
        }

        /// <summary>
        /// Determines whether the user cancelled a content prior to its completion.
        /// </summary>
        private bool DetermineIsPartialPlay(ContentPlayerStopReason reason)
        {
            // Any stop while the player is being disposed counts as partial, even if the stop
            // reason is Elapsed.
            return IsPlaylistPlayerDisposing || reason != ContentPlayerStopReason.Elapsed;
        }

        /// <summary>
        /// Determines whether the user cancelled a content prior to its completion.
        /// </summary>
        private bool DetermineIsPartialPlay(ContentSetPlayerSetEndReason reason)
        {
            // Only LastCandidateEnded counts as complete. Every other set end reason maps to
            // RegionRequested and so counts as partial.
            ContentPlayerStopReason stopReason = reason == ContentSetPlayerSetEndReason.LastCandidateEnded
                ? ContentPlayerStopReason.Elapsed
                : ContentPlayerStopReason.RegionRequested;
            return DetermineIsPartialPlay(stopReason);
        }

        private void PlaylistPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
            _core.LogRuntimeError(e);
        }

        protected virtual void DisposePlaylistPlayer()
        {
            // With no player there is nothing to do. A player that is already disposed is not
            // stopped again, but the field is cleared in every case.
            if (_playlistPlayer == null)
            {
                return;
            }
            if (!_playlistPlayer.IsDisposed)
            {
                // Stop is called while the handlers are still attached; they are removed before
                // Dispose.
                _playlistPlayer.Stop();
                _playlistPlayer.AppPlayerAfterStart -= PlaylistPlayer_AppPlayerAfterStart;
                _playlistPlayer.AppPlayerStopping -= PlaylistPlayer_AppPlayerStopping;
                _playlistPlayer.CategoryStart -= PlaylistPlayer_CategoryStart;
                _playlistPlayer.CategoryStop -= PlaylistPlayer_CategoryStop;
                _playlistPlayer.ContextVariablesChanged -= PlaylistPlayer_ContextVariablesChanged;
                _playlistPlayer.SetPersistentVariableReceived -= PlaylistPlayer_SetPersistentVariableReceived;
                _playlistPlayer.UnsetPersistentVariableReceived -= PlaylistPlayer_UnsetPersistentVariableReceived;
                _playlistPlayer.RegionPlayerContentPlayerAfterStart -= PlaylistPlayer_RegionPlayerContentPlayerAfterStart;
                _playlistPlayer.RegionPlayerContentPlayerStopping -= PlaylistPlayer_RegionPlayerContentPlayerStopping;
                _playlistPlayer.ScriptRequested -= PlaylistPlayer_ScriptRequested;
                _playlistPlayer.RuntimeError -= PlaylistPlayer_RuntimeError;
                _playlistPlayer.TopTemplatePlayed -= PlaylistPlayer_TopTemplatePlayed;
                _playlistPlayer.Dispose();
            }
            _playlistPlayer = null;
        }
    }
}
