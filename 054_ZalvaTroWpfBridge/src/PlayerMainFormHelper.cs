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
using ContentManager.DataModel;
using ContentManager.DataModel.DeploymentData;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Parsers;
using ZalvaTro.PlayerManagerLink;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf;
using ZalvaTro.PlayerViewWpf.Performers;
using ZalvaTro.PlayerViewOffice;
using Signage;
using Signage.Contents;
using Signage.ContentSets;
using Signage.Office;
using Signage.PersistentVariables;
using Signage.Performers;
using Signage.Playlists;
using Signage.Progressive;
using Signage.Regions;
using Signage.Scripts;
using ZALVATRO.Scripting.Legacy;
using static Signage.Settings;
using Application = Microsoft.Win32.SystemEvents;
using Keys = System.Windows.Forms.Keys;
using MessageBox = System.Windows.Forms.MessageBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using WindowState = ContentManager.DataModel.WindowState;
using ContentAlignment = System.Drawing.ContentAlignment;
using RECT = ZalvaTro.PlayerManagerLink.PInvoke.RECT;

#pragma warning disable 1534

namespace ZalvaTro.WpfBridge
{
    /// <summary>
    /// Encapsulates normalized "main-form" code of the UI designed for WPF.
    /// </summary>
    public abstract class PlayerMainFormHelper
    {
        public static readonly uint UWM_MAINWINDOW = 0x812C;                                            // base message for window

        public static readonly uint UWM_KEYINTERCEPT = UWM_MAINWINDOW + 1;                              // window->keyboard hook: forward a key

        private const uint IDM_CONFIGURATION = 1000;                                                    // menu item ID

        private const int WM_ENDSESSION = 0x0016;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_SIZING = 0x0214;

        private const uint SC_SIZE = 0xF000;
        private const uint SC_MOVE = 0xF010;
        private const uint SC_MINIMIZE = 0xF020;
        private const uint SC_MAXIMIZE = 0xF030;
        private const uint SC_CLOSE = 0xF060;
        private const uint SC_RESTORE = 0xF120;

        private const int WMSZ_LEFT = 1;
        private const int WMSZ_RIGHT = 2;
        private const int WMSZ_TOP = 3;
        private const int WMSZ_TOPLEFT = 4;
        private const int WMSZ_TOPRIGHT = 5;
        private const int WMSZ_BOTTOM = 6;
        private const int WMSZ_BOTTOMLEFT = 7;
        private const int WMSZ_BOTTOMRIGHT = 8;

        private const uint MF_STRING = 0x0000;
        private const uint MF_BYPOSITION = 0x0400;
        private const uint MF_SEPARATOR = 0x0800;

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_SHOWWINDOW = 0x0040;

        private const int CtrlModifier = 4;
        private const int AltModifier = 8;

        private static readonly int MaxUserInactivityMillis = (int)TimeSpan.FromMinutes(5d).TotalMilliseconds;

        protected readonly ContentPlayerCore _core;                                                     // ref to player core

        /// <summary>
        /// New in 5.16.0
        /// </summary>
        private PlaylistPlayerService _playlistPlayerService;

        private PlaylistPlayer _playlistPlayer;

        private ContentPlayerCore.ActiveConfigurationChangedEventArgs _pendingConfigurationArgs;

        private WindowState _lastWindowState;

        private bool _isWindowClosed;

        private readonly Action<CoarseTimerElapsedEventArgs> _timerElapsedCallback;
        private CoarseTimer _timer;

        private StringBuilder _readerIdBuilder = new StringBuilder();

        private readonly PlayerHotSpotSampler _hotSpotSampler = new PlayerHotSpotSampler();

        private enum ManualPseudoMaximizationState
        {
            NotNeeded,
            Needed,
            Applied
        }

        /// <summary>
        /// Track whether we are in the process of "pseudo-maximizing" ourselves, and whether we
        /// have finished resizing our window.
        /// 
        /// A rather painful hack.
        /// </summary>
        private ManualPseudoMaximizationState _manualPseudoMaximization;

        /// <summary>
        /// The bounds of the main window before it was last destroyed. If the main window
        /// hasn't been previously destroyed with a "normal" (i.e. not maximized) state, then
        /// this value will be null.
        /// 
        /// NOTE: We must not use WindowInstance.RestoreBounds for this purpose, because
        /// the wrinkle that arose was the main window can be created at, say, 800x10; then
        /// once it's visible, a NewCarrierAvailable event is processed, which changes the
        /// template's carrier from 4:3 to one that's 16:9. As a result, the main window will
        /// be resized to 800x450, and the window's bounds will be set to that, so that when
        /// the main window is destroyed, its bounds are 800x450. We can't store those bounds,
        /// because the next time the main window is created, it'll think there are bounds
        /// that it needs to respect! (Which it would incorrectly assume are saved aspect
        /// 10:10 bounds that simply store render area and window border styling.)
        /// </summary>
        private System.Drawing.Rectangle? _windowBoundsToStore;

        private WindowState? _windowStateToStore;

        private bool _isUserActive;

        /// <summary>
        /// Non-null after RefreshPlayerContext() succeeds.
        /// </summary>
        private PowerPointDatabase _pptDb;
        
        /// <summary>
        /// Initialize.
        /// </summary>
        protected PlayerMainFormHelper(ContentPlayerCore core)
        {
            _core = core;
            
            _timerElapsedCallback = HandleTimerElapsed;
        }

        protected abstract IntPtr MainWindowHandle { get; }

        protected abstract void BeginInvoke(Delegate method, params object[] args);

        protected abstract void HandleErrorMessageBox(ContentPlayerCore.ErrorMessageBoxEventArgs e);

        protected abstract ContentPlayerCore.ConfigurationDialogResult ShowConfigurationDialogAsPlayerDialog();

        /// <summary>
        /// Basic helper method, intended to wrap this.WindowState.
        /// </summary>
        protected abstract WindowState ActualWindowState { get; }

        protected abstract void RequestWindowState(WindowState value);

        protected abstract System.Drawing.Rectangle NormalWindowStateBounds { get; }

        protected abstract void SetWindowLocation(Point value);

        protected abstract void SetWindowSize(Size windowSizeDips);

        protected abstract void SetWindowClientSize(Size clientSizeDips, ScalingBehavior contentScalingBehavior);

        protected abstract bool IsTopMost { get; set; }

        protected abstract void PointToClient(double screenX, double screenY, out double clientX, out double clientY);

        protected abstract bool CanResize { get; }

        protected abstract void CheckChrome(WindowState requestedWindowState);

        protected abstract ZalvaTro.Contracts.PlayerViews.IPlayerSynchronizer PlayerSynchronizer { get; }

        public virtual void Initialize()
        {
            WindowState requestedWindowState = _core.ProfileSettings.PlayerWindowState;
            WindowState correctedWindowState;

            if (requestedWindowState == WindowState.Minimized)
            {
                // A minimized player would show nothing, so Minimized is opened as Normal.
                correctedWindowState = WindowState.Normal;
            }
            else if (requestedWindowState == WindowState.Maximized && Screen.AllScreens.Length > 1)
            {
                if (Logging.IsDebugEnabled) Logging.Logger.Debug("Running in pseudo-maximized mode.");
                GpuIssueWorkaround.WantPseudoMaximization = true;

                // Don't maximize yet; the maximization is done manually once the first template has played.
                // See PlaylistPlayer_TopTemplatePlayed() for where we later detect _manualPseudoMaximization.
                _manualPseudoMaximization = ManualPseudoMaximizationState.Needed;
                correctedWindowState = WindowState.Normal;
            }
            else correctedWindowState = requestedWindowState;

            RequestWindowState(correctedWindowState);
            // _lastWindowState is seeded here so the first WM_WINDOWPOSCHANGED compares against
            // the state actually reached.
            CheckChrome(_lastWindowState = ActualWindowState);

            // The timer is created once and restarted on later calls, so the Elapsed handler is
            // never attached twice.
            if (_timer == null)
            {
                _timer = new CoarseTimer(TimeSpan.FromSeconds(1.0d));
                _timer.Elapsed += Timer_Elapsed;
            }
            _timer.Start();
        }

        /// <summary>
        /// Calculates the desired window x, y, width and height based on the application scenario (Maximized, Normal, 
        /// maximized with chrome, normal with chrome). This is needed for windows with chrome. In a maximized desktop,
        /// all chrome should be hidden and this routine only returns the default values of the arguments passed in. In
        /// a Normal or maximized desktop with chrome, it contains the logic for Left, Top, Height and Width.
        /// </summary>
        /// <param name="x">The current value of the location X.</param>
        /// <param name="y">The current value of the location Y.</param>
        /// <param name="w">The current value of the window width.</param>
        /// <param name="h">The current value of the window height.</param>
        protected void CalcDesiredWindowBounds(ref double x, ref double y, ref double w, ref double h)
        {
            if (ShowChrome)
            {
                System.Drawing.Rectangle playerBounds = _core.ProfileSettings.PlayerBounds;

                // validate our x, y; negatives cause issues
                x = Math.Max(playerBounds.X, 0);
                y = Math.Max(playerBounds.Y, 0);

                if (playerBounds.Width > 0)
                    w = playerBounds.Width;

                if (playerBounds.Height > 0)
                    h = playerBounds.Height;
            }
        }

        private void Core_KeyboardHookHandleNeeded(object sender, FieldEventArgs<IntPtr> e)
        {
            e.Value = MainWindowHandle;
        }

        private void InstallKeyboardHook()
        {
            // No hook under a debugger, so key handling during debugging is not swallowed by the
            // hook.
            if (!Debugger.IsAttached)
                _core.InitializeKeyboardHook(UWM_KEYINTERCEPT);
        }

        private void UninstallKeyboardHook()
        {
            _core.DisposeKeyboardHook();
        }

        protected virtual void HandleWindowLoad()
        {
            Application.TimeChanged += SystemEvents_TimeChanged;

            UpdateGpuIssueWorkoundEnabled();
            DisableUnnecessaryDWMFeatures();
            CustomizeSystemMenu();
        }
        
        protected virtual void HandleApplicationIdle()
        {
            if (_core.IsTopMostWindow)
            {
                // mingle with Windoze; note that installing the keyboard hook moves the main window to the top of
                // the z-order, so we need to verify our own z-order AFTER this hook
                TaskbarInfo.Hide();
                IntPtr hwnd = MainWindowHandle;
                ZalvaTro.PlayerViewCommon.PInvoke.SetWindowPos(hwnd, ZalvaTro.PlayerViewCommon.PInvoke.HWND_TOPMOST, 0, 0, 0, 0, (SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW));
                ZalvaTro.PlayerManagerLink.PInvoke.SetForegroundWindow(hwnd);
            }

            // do our best to prevent the keyboard interrupt hook from being bypassed
            InstallKeyboardHook();

            // KeyboardHookHandleNeeded and DeviceSettingsChanged are never detached in
            // HandleWindowClosed, unlike the events listed there.
            _core.KeyboardHookHandleNeeded += Core_KeyboardHookHandleNeeded;

            // basic event wireups; there is a corresponding detach of these events in HandleWindowClosed
            _core.ActiveConfigurationChanged += Core_ActiveConfigurationChanged;
            _core.DeviceSettingsChanged += Core_DeviceSettingsChanged;
            _core.ReaderIdReceived += Core_ReaderIdReceived;
            _core.SetVariableReceived += Core_SetVariableReceived;
            _core.ScriptReceived += Core_ScriptReceived;
            _core.ErrorMessageBox += Core_ErrorMessageBox;
            _core.StopRequested += Core_StopRequested;
            _core.PersistentVariablesRemoved += Core_PersistentVariablesRemoved;
            _core.CloudLabelsChanged += Core_CloudLabelsChanged;
            
            InitializeAndStartPlaylistPlayer();
        }

        protected bool ShowChrome
        {
            get { return GpuIssueWorkaround.WantPseudoMaximization || _core.ShowChrome; }
        }
        
        protected virtual void HandleWindowClosing(CancelEventArgs e)
        {
            // With pseudo-maximization the window bounds are full-screen, so no bounds are stored
            // and Maximized is recorded so the next start pseudo-maximizes again.
            if (GpuIssueWorkaround.WantPseudoMaximization || GpuIssueWorkaround.HasAppliedPseudoMaximization)
            {
                // The problem is that if the user previously configured the main window to the maximized window 
                // state, then the expression _core.ProfileSettings.PlayerBounds will return the default values, which are the 
                // the current desktop size, e.g. 0, 0, 1280, 720; so we can't use that, we'll have to handle the 
                // Maximized style with custom code
                _windowBoundsToStore = null;
                _windowStateToStore = WindowState.Maximized;
                return;
            }

            _windowBoundsToStore = NormalWindowStateBounds;
            _windowStateToStore = ActualWindowState;
        }

        protected virtual void HandleWindowClosed()
        {
            // Closed may be reported more than once; the flag makes cleanup run only once.
            if (_isWindowClosed) return;

            _isWindowClosed = true;

            // It might fail to abort the closing MainWindow and start the new one, if we stopped its content.
            if (_core.RestartingDueToUnhandledError)
            {
                return;
            }

            TaskbarInfo.Show();
            Application.TimeChanged -= SystemEvents_TimeChanged;
            _core.ActiveConfigurationChanged -= Core_ActiveConfigurationChanged;
            _core.ReaderIdReceived -= Core_ReaderIdReceived;
            _core.SetVariableReceived -= Core_SetVariableReceived;
            _core.ScriptReceived -= Core_ScriptReceived;
            _core.ErrorMessageBox -= Core_ErrorMessageBox;
            _core.StopRequested -= Core_StopRequested;
            _core.PersistentVariablesRemoved -= Core_PersistentVariablesRemoved;
            _core.CloudLabelsChanged -= Core_CloudLabelsChanged;

            DownloadService.ShutDown();
            ProgressiveDataManager.ShutDown();

            DisposePlaylistPlayer();

            // the _timer object needs careful disposal
            if (_timer != null)
            {
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }

            DownloadService.Dispose();
            // The core gets the bounds and state saved in HandleWindowClosing; both are null if
            // Closing never ran.
            _core.NotifyPlayerStopped(_windowBoundsToStore, _windowStateToStore);
        }
        
        private void Core_ActiveConfigurationChanged(object sender, ContentPlayerCore.ActiveConfigurationChangedEventArgs e)
        {
            // Core events may fire on other threads; each handler is queued to the UI thread
            // through BeginInvoke.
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

        private void HandleDeviceSettingsChanged()
        {
            UpdatePlaylistPlayerMulticastConfiguration();
            UpdateGpuIssueWorkoundEnabled();
        }

        private void HandleActiveConfigurationChanged(ContentPlayerCore.ActiveConfigurationChangedEventArgs e)
        {
            // if we have a play-when setting, then wait until we get to that time before restarting player
            if (e.PlayWhen != null)
            {
                _pendingConfigurationArgs = e;
                return;
            }
            
            // Play switch
            PlayNewDeployment(e.InterruptionBehavior);
        }

        private void HandleStopRequested()
        {
            _playlistPlayer?.Stop();
        }

        private void HandlePersistentVariablesRemoved(ContentPlayerCore.PersistentVariablesRemovedEventArgs e)
        {
            // we don't have enough info at this level to discern the originating region, so we apply
            // the "remove" request to ALL active regions
            if (_playlistPlayer != null)
            {
                foreach (string key in e.RemovedVariables)
                    _playlistPlayer.UnsetVariable(key);
            }
        }

        private void HandleCloudLabelsChanged(FieldEventArgs<IDictionary<string, string>> e)
        {
            if (_playlistPlayer != null)
            {
                // A null label set is sent on as an empty dictionary, which clears the labels
                // rather than skipping the update.
                _playlistPlayer.Context.UpdateCloudLabels(e.Value ?? new Dictionary<string, string>());
            }
        }

        private void Core_SetVariableReceived(object sender, FieldEventArgs<Dictionary<string, string>> e)
        {
            BeginInvoke(new Action<Dictionary<string, string>>(HandleVariablesReceived), e.Value);
        }

        /// <summary>
        /// Non-null values for 'variables' are presumed.
        /// </summary>
        /// <param name="variables"></param>
        private void HandleVariablesReceived(Dictionary<string, string> variables)
        {
            PlaylistPlayer why = _playlistPlayer;
            if (why != null)
            {
                // Throws on a null dictionary; the callers must never send null.
                foreach (KeyValuePair<string, string> valuePair in variables)
                    why.SetVariable(valuePair.Key, valuePair.Value);
            }
        }

        private void Core_ReaderIdReceived(object sender, FieldEventArgs<string> e)
        {
            BeginInvoke(new Action<string>(HandleReaderIdReceived), e.Value);
        }

        private void HandleReaderIdReceived(string readerId)
        {
            _playlistPlayer?.SendBarcode(readerId, _core.DeviceSettings.IsKeyboardWedgeLogged);
        }

        private void Core_ScriptReceived(object sender, FieldEventArgs<string> e)
        {
            BeginInvoke(new Action<string>(HandleScriptReceived), e.Value);
        }

        private void HandleScriptReceived(string script)
        {
            _playlistPlayer?.ExecuteScriptFromCommand(script);
        }

        private void Core_ErrorMessageBox(object sender, ContentPlayerCore.ErrorMessageBoxEventArgs e)
        {
            BeginInvoke(new Action<ContentPlayerCore.ErrorMessageBoxEventArgs>(HandleErrorMessageBox), e);
        }

        /// <summary>
        /// Call in WM_* message in main window handler.
        /// </summary>
        protected IntPtr HandleWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // m2p: monitor launched this process successfully; cool!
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
                HandleWndProcKeyIntercept(wParam);
                // The hook side owns the marshalled KeyEvent; HandleWndProcKeyIntercept frees it
                // with FreeHGlobal, so the pointer must not be read again after that call.
                wParam = IntPtr.Zero;       // this is checked and freed externally
                handled = true;
            }
            else if (msg == WM_ENDSESSION)
            {
                Logging.LogAdmin("Received Windows shutdown message.");
                handled = false;
            }
            else if (msg == WM_SYSCOMMAND)
            {
                HandleWndProcSysCommand(wParam, ref handled);
            }

            // For 5.16.1 (FINALLY!) now monitoring WM_WINDOWPOSCHANGED for window state changes, due to 
            // recent situations where explicit window maximize/restore isn't happening due to 
            // implicit mechanisms doing it.
            else if (msg == WM_WINDOWPOSCHANGED)
            {
                if (GpuIssueWorkaround.IsRunning == false)
                {
                    // WM_WINDOWPOSCHANGED arrives often and mid-change; the state comparison is
                    // queued to run later on the UI thread, so ActualWindowState is read after the
                    // move or resize has settled.
                    System.Threading.Tasks.Task.Run(() => BeginInvoke(new Action(HandleWindowStateChanged)));
                }
            }

            // Adding this since the app can receive lots of WM_SIZING by context menu -> resize -> arrow keys
            else if (msg == WM_SIZING)
            {
                handled = true;
                HandleWmSizing(wParam, lParam);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Refactored from WndProc.
        /// </summary>
        private void HandleWndProcClosePlayer(IntPtr wParam)
        {
            Logging.LogAdmin("Exiting due to a request from the Content Player Monitor.");

            PlayerCloseReason? closeReason = CloseReasonFromWParam(wParam);
            _core.ApplicationExit(closeReason);
        }

        private PlayerCloseReason? CloseReasonFromWParam(IntPtr wParam)
        {
            var value = wParam.ToInt32();
            // wParam 0 means no reason given, and the exit goes ahead with a null reason.
            if (value == 0)
                return null;

            try
            {
                // An int-to-enum cast does not throw for undefined values, so unknown numbers go
                // through as they are.
                return (PlayerCloseReason)value;
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn($"Failed to convert WParam value {value} to {nameof(PlayerCloseReason)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Refactored from WndProc.
        /// </summary>
        private void HandleWndProcKeyIntercept(IntPtr wParam)
        {
            // ZalvaTro.ContentPlayerShared.PInvoke.KeyEvent: copy to .NET type
            ZalvaTro.ContentPlayerShared.PInvoke.KeyEvent keyEvent = (ZalvaTro.ContentPlayerShared.PInvoke.KeyEvent)Marshal.PtrToStructure(wParam, typeof(ZalvaTro.ContentPlayerShared.PInvoke.KeyEvent));

            // interpret registered key event
            HandleKeyInterceptedMessage(keyEvent);

            // free the pointer
            Marshal.FreeHGlobal(wParam);
        }

        /// <summary>
        /// Refactored from WndProc.
        /// </summary>
        private void HandleWndProcSysCommand(IntPtr wParam, ref bool handled)
        {
            uint sc = (uint)wParam.ToInt32();
            if (sc >= SC_SIZE)
            {
                // The low four bits of a system command are used internally by Windows.
                sc &= 0xFFF0;
            }

            switch (sc)
            {
                // show our own config menu
                case IDM_CONFIGURATION:
                    ShowConfigurationDialog(true);
                    handled = true;
                    break;

                // validate whether moving/resizing is allowed
                case SC_SIZE:
                case SC_MOVE:
                    // While the GPU workaround runs, system commands pass through without an
                    // access-code prompt so the workaround can move and size the window.
                    if (GpuIssueWorkaround.IsRunning)
                    {
                        handled = false;
                        break;
                    }
                    if (IsConfigurationAccessAllowed())
                    {
                        handled = false;
                        break;
                    }

                    // block this message
                    handled = true;
                    break;

                // eat non-configurable sizing options
                case SC_MINIMIZE:
                case SC_MAXIMIZE:
                case SC_RESTORE:
                    if (GpuIssueWorkaround.IsRunning)
                    {
                        handled = false;
                        break;
                    }

                    if (IsConfigurationAccessAllowed())
                    {
                        if (SysCommandToWindowState(sc) == WindowState.Maximized)
                        {
                            BeforeWindowStateMaximized();
                        }
                        handled = false;
                        break;
                    }

                    // block this message
                    handled = true;
                    break;

                // check our main setting first
                case SC_CLOSE:
                    // Close is always handled; Windows never closes the window by itself. Only an
                    // allowed request exits, and the player monitor is paused first.
                    if (_core.ShowChromeCloseButton && IsConfigurationAccessAllowed())
                    {
                        Logging.LogAdmin("Exiting due to a user request from the keyboard (alt-F4).");
                        _core.PauseContentPlayerMonitorAndExit(PlayerCloseReason.ApplicationRequeststAltF4);
                    }

                    // block this message
                    handled = true;
                    break;

                default:
                    handled = false;
                    break;
            }
        }

        /// <summary>
        /// Map from WM_SYSCOMMAND wParam to window state values.
        /// </summary>
        private WindowState SysCommandToWindowState(uint sc)
        {
            if (sc == SC_MINIMIZE) return WindowState.Minimized;
            if (sc == SC_MAXIMIZE) return WindowState.Maximized;
            if (sc == SC_RESTORE) return WindowState.Normal;

            // Only reached for other codes; the switch calls it only with minimize, maximize or
            // restore.
            throw new ArgumentException("Unexpected window state WParam: " + sc);
        }

        /// <summary>
        /// New in 1.3.3.
        /// </summary>
        private void HandleWmSizing(IntPtr wParam, IntPtr lParam)
        {
            // no need to process this while we are doing special resizing
            if (GpuIssueWorkaround.IsRunning == false && CanResize && _playlistPlayer != null && _playlistPlayer.TemplatePlayer != null && _playlistPlayer.TemplatePlayer.ScheduledTemplate != null)
            {
                RECT windowRect = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                int side = wParam.ToInt32();

                // the window's client rect in DIPs
                Size clientRectDips = new Size(windowRect.Width, windowRect.Height);

                // pixels occupied by window chrome
                Size chromeSizePx = ChromeSizePixels;

                // assemble the max size that the template area can consume
                Size maxChromeSizeDips = new Size(
                    clientRectDips.Width - chromeSizePx.Width,
                    clientRectDips.Height - chromeSizePx.Height);

                // assemble some metrics
                FormatTemplate template = _playlistPlayer.TemplatePlayer.ScheduledTemplate.Template;
                // Template size is turned into pixels with the DPI scale, e.g. 1280 at 1.25
                // becomes 1600, to match the pixel window rect.
                Size templateSize = new Size(template.Width * UiUtil.DpiScaleX, template.Height * UiUtil.DpiScaleY);
                // The window rect is passed as the trial size and the template size as the limit,
                // so the window never grows past the template's pixel size.
                Size correctedSizeDips = CorrectTemplateSize(maxChromeSizeDips, templateSize,
                    isBasedOnHeight: side == WMSZ_TOP || side == WMSZ_BOTTOM, templateSize: templateSize,
                    isActualSize: _playlistPlayer.IsActualSize);

                // assemble new window size
                Size correctedClientRectDips = new Size(
                    correctedSizeDips.Width + chromeSizePx.Width,
                    correctedSizeDips.Height + chromeSizePx.Height);

                // we will be rounding to even numbers just because double-odd
                // rounding results in differences of up to 2 px due to the way 
                // drawing is performed on the client rectangle...sigh
                switch (side)
                {
                    case WMSZ_BOTTOMRIGHT:
                        windowRect.Right = (int)Math.Round(windowRect.Left + correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Bottom = (int)Math.Round(windowRect.Top + correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_BOTTOMLEFT:
                        windowRect.Left = (int)Math.Round(windowRect.Right - correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Bottom = (int)Math.Round(windowRect.Top + correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_RIGHT:
                        windowRect.Right = (int)Math.Round(windowRect.Left + correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Bottom = (int)Math.Round(windowRect.Top + correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_BOTTOM:
                        windowRect.Right = (int)Math.Round(windowRect.Left + correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Bottom = (int)Math.Round(windowRect.Top + correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_TOPLEFT:
                        windowRect.Left = (int)Math.Round(windowRect.Right - correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Top = (int)Math.Round(windowRect.Bottom - correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_TOPRIGHT:
                        windowRect.Right = (int)Math.Round(windowRect.Left + correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Top = (int)Math.Round(windowRect.Bottom - correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_LEFT:
                        windowRect.Left = (int)Math.Round(windowRect.Right - correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Bottom = (int)Math.Round(windowRect.Top + correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                    case WMSZ_TOP:
                        windowRect.Right = (int)Math.Round(windowRect.Left + correctedClientRectDips.Width, MidpointRounding.ToEven);
                        windowRect.Top = (int)Math.Round(windowRect.Bottom - correctedClientRectDips.Height, MidpointRounding.ToEven);
                        break;
                }
                
                // The adjusted rect is written back into lParam; that is how WM_SIZING changes the
                // size Windows applies.
                Marshal.StructureToPtr(windowRect, lParam, true);
            }
        }

        /// <summary>
        /// Handles sizing for actual size and proportional stretch.
        /// 
        /// Both values must be in DIPs.
        /// </summary>
        private Size CorrectTemplateSize(Size trialSize, Size maxSize, bool isBasedOnHeight, Size templateSize, bool isActualSize)
        {
            if (isActualSize)
            {
                // Actual size ignores the dragged size, so the window snaps back to the template
                // size.
                return templateSize;
            }

            Size newSize = new Size();

            // new approach (06.05.13)
            if (isBasedOnHeight)
            {
                newSize.Height = Math.Min(trialSize.Height, maxSize.Height);
                // Height leads: width follows the template aspect, e.g. height 450 with a 1600x900
                // template gives width 800; the height is then recomputed in case the width was
                // clamped.
                newSize.Width = newSize.Height * templateSize.Width / templateSize.Height;

                if (newSize.Width > maxSize.Width)
                {
                    newSize.Width = maxSize.Width;
                }
                newSize.Height = newSize.Width * templateSize.Height / templateSize.Width;
            }
            else
            {
                // Width leads and is capped at maxSize; height follows the aspect, then the width
                // is recomputed if the height was clamped.
                newSize.Width = Math.Min(trialSize.Width, maxSize.Width);
                newSize.Height = newSize.Width * templateSize.Height / templateSize.Width;

                if (newSize.Height > maxSize.Height)
                {
                    newSize.Height = maxSize.Height;
                }
                newSize.Width = newSize.Height * templateSize.Width / templateSize.Height;
            }

            return newSize;
        }

        private void BeforeWindowStateMaximized()
        {
            CheckChrome(WindowState.Maximized);
        }

        private void ShowConfigurationDialog(bool checkAccessCode)
        {
            if (checkAccessCode && !IsConfigurationAccessAllowed())
                return;

            // Only one configuration dialog can be open across profiles; the synchronizer reports
            // whether this instance got it.
            using (ConfigurationDialogSynchronizer sync = new ConfigurationDialogSynchronizer())
            {
                if (sync.IsOurInstance)
                {
                    // approach #2: delegate a method that handles this; optionally capture the dialog result and
                    // if it's a shutdown function, then perform that function here; this approach lets us
                    // call ShowDialog from here, the location where we're being called from, so that the dialog
                    // will be properly parented to our main window
                    ContentPlayerCore.ConfigurationDialogResult dialogResult = ContentPlayerCore.ConfigurationDialogResult.Canceled;

                    // The hook is off while the dialog is open so its keys reach the dialog;
                    // finally puts it back even if the dialog throws.
                    UninstallKeyboardHook();

                    try
                    {
                        dialogResult = ShowConfigurationDialogAsPlayerDialog();
                    }
                    finally
                    {
                        InstallKeyboardHook();
                    }

                    // make sure we are topmost just in case we permitted another app to move over us
                    IntPtr playerHwnd = MainWindowHandle;
                    if (playerHwnd != IntPtr.Zero)
                        ZalvaTro.PlayerManagerLink.PInvoke.SetForegroundWindow(playerHwnd);

                    // restart as necessary
                    if (dialogResult == ContentPlayerCore.ConfigurationDialogResult.RestartPlayer)
                    {
                        Logging.LogAdmin("Exiting due to a user request from the configuration dialog.");
                        _core.PauseContentPlayerMonitorAndExit(PlayerCloseReason.ClosedFromConfigurationDialog);
                    }
                }
                else
                {
                    MessageBox.Show("The Configuration window is already open either from another player profile or from the standalone configuration. Only one Configuration window can be open at a time.", "Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private bool IsConfigurationAccessAllowed()
        {
            return IsAccessCodeValid(_core.ProfileSettings.AccessCode);
        }

        private bool IsAccessCodeValid(string accessCode)
        {
            // No access code configured means access is always allowed without a prompt.
            if (string.IsNullOrEmpty(accessCode))
                return true;

            UninstallKeyboardHook();
            try
            {
                using (var dlg = new NumericKeypadDialog { Caption = "Enter access code" })
                {
                    dlg.ShowDialog();
                    // Access needs both OK and an exact, case-sensitive match; Cancel or closing
                    // the keypad denies it.
                    return dlg.DialogResult == DialogResult.OK && dlg.TextFromKeypad == accessCode;
                }
            }
            finally
            {
                // Focus goes back to the player and the hook is reinstalled whatever the keypad
                // result.
                ZalvaTro.PlayerManagerLink.PInvoke.SetForegroundWindow(MainWindowHandle);
                InstallKeyboardHook();
            }
        }
        
        private void HandleKeyInterceptedMessage(ContentPlayerShared.PInvoke.KeyEvent e)
        {
            // logging (enjoy)
            if (Logging.IsDebugEnabled)
            {
                try
                {
                    // help with interpreting the key info; doing it here will preserve exception if it happens
                    Keys keyCode = (Keys)e.KeyCode;
                    string data = "key='" + e.Character + "'[" + e.KeyCode + "][" + keyCode + "][" + e.Modifiers + "]";
                    Logging.Logger.Debug(data);
                }
                catch
                {
                }
            }

            // interpret the key event, but only if this window is the foreground window
            if (ContentPlayerShared.PInvoke.GetForegroundWindow() != MainWindowHandle)
                return;

            // ok, the window is topmost; handle the key
            Keys keyCodeEnum = (Keys)e.KeyCode;

            if (keyCodeEnum == Keys.Return)
            {
                // Return ends a reader ID: the buffer is sent as a barcode and then reset, so an
                // empty buffer sends an empty string.
                string readerId = _readerIdBuilder.ToString();
                _readerIdBuilder = new StringBuilder();

                if (_core.DeviceSettings.IsKeyboardWedgeLogged)
                {
                    Logging.Logger.Info("Received keyboard wedge input: \"" + readerId + "\".");
                }

                _playlistPlayer?.SendBarcode(readerId, _core.DeviceSettings.IsKeyboardWedgeLogged);
            }
            else
            {
                bool isCtrlDown = ((int)e.Modifiers & CtrlModifier) != 0;
                bool isAltDown = ((int)e.Modifiers & AltModifier) != 0;
                
                HandleAdminKeyCode(keyCodeEnum, isCtrlDown, isAltDown, out bool handled);

                // this might be a reader ID
                if ((!handled) && (e.Character != 0))
                    _readerIdBuilder.Append(e.Character);
            }
        }

        /// <summary>
        /// Refactored from HandlKeyInterceptMessage.
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="isCtrlDown"></param>
        /// <param name="isAltDown"></param>
        /// <param name="handled"></param>
        private void HandleAdminKeyCode(Keys keyCode, bool isCtrlDown, bool isAltDown, out bool handled)
        {
            // handle an escape on full screen, if we happen to be full screen
            if (!isCtrlDown && !isAltDown && ActualWindowState == WindowState.Maximized && keyCode == Keys.Escape)
            {
                RequestWindowState(WindowState.Normal);
                handled = true;
            }

            // handle the rest only if we don't have a keyboard wedge attached
            else if ((!_core.DeviceSettings.IsKeyboardWedgePresent) || (isCtrlDown == true))
            {
                if (keyCode == Keys.C)
                {
                    ShowConfigurationDialog(true);
                    handled = true;
                }
                else if (keyCode == Keys.Q)
                {
                    if (IsConfigurationAccessAllowed())
                    {
                        Logging.LogAdmin("Exiting due to a user request from the keyboard (Q).");
                        _core.PauseContentPlayerMonitorAndExit(PlayerCloseReason.ApplicationRequeststAltF4);
                    }
                    handled = true;
                }

                // this sets the focus to the player monitor
                else if (keyCode == Keys.S)
                {
                    if (IsConfigurationAccessAllowed())
                    {
                        _core.ShowContentPlayerMonitor();
                    }
                    handled = true;                    
                }

                // maximize the player
                else if (keyCode == Keys.F11)
                {
                    // F11 is posted as SC_MAXIMIZE so it goes through the same access checks as
                    // the system menu.
                    ContentManager.Util.PInvoke.PostMessage(MainWindowHandle, WM_SYSCOMMAND, new IntPtr(SC_MAXIMIZE), IntPtr.Zero);
                    handled = true;
                }

                // not handled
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
            IntPtr menu = ZalvaTro.ContentPlayerShared.PInvoke.GetSystemMenu(MainWindowHandle, false);
            // Appending at the current item count puts the separator and the Configuration item at
            // the end of the system menu.
            uint insertAfter = (uint)ZalvaTro.ContentPlayerShared.PInvoke.GetMenuItemCount(menu);

            ZalvaTro.ContentPlayerShared.PInvoke.InsertMenu(menu, insertAfter, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty); insertAfter++;
            ZalvaTro.ContentPlayerShared.PInvoke.InsertMenu(menu, insertAfter, MF_BYPOSITION | MF_STRING, IDM_CONFIGURATION, "Con&figuration");
        }

        private void DisableUnnecessaryDWMFeatures()
        {
            IntPtr hwnd = MainWindowHandle;
            // Each call gets a fresh 4-byte BOOL, since the value is passed by reference and may
            // be changed.
            int value = 1;              // dwmapi.h, TRUE constant

            ZalvaTro.ContentPlayerShared.DwmAttributes.DwmSetWindowAttribute(hwnd, ZalvaTro.ContentPlayerShared.DwmAttributes.DWMWINDOWATTRIBUTE.DWMWA_DISALLOW_PEEK, ref value, 4);
            value = 1;
            ZalvaTro.ContentPlayerShared.DwmAttributes.DwmSetWindowAttribute(hwnd, ZalvaTro.ContentPlayerShared.DwmAttributes.DWMWINDOWATTRIBUTE.DWMWA_EXCLUDED_FROM_PEEK, ref value, 4);
            value = 1;
            ZalvaTro.ContentPlayerShared.DwmAttributes.DwmSetWindowAttribute(hwnd, ZalvaTro.ContentPlayerShared.DwmAttributes.DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref value, 4);
        }

        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            BeginInvoke(_timerElapsedCallback, e);
        }

        private void HandleTimerElapsed(CoarseTimerElapsedEventArgs e)
        {
            // keep display digitals synched
            if (e.NewDayHappened())
                _core.CheckForDateBoundary();

            if (_core.ShouldCheckForUserInactivity)
            {
                if (_playlistPlayer != null && _playlistPlayerService != null)
                {
                    // have we been inactive long enough to turn the cursor off?
                    if (_playlistPlayerService.UserActivityState.InactivityMillis < MaxUserInactivityMillis)
                    {
                        _isUserActive = true;
                    }
                    else
                    {
                        if (_isUserActive)
                        {
                            _isUserActive = false;

                            // if configuration dialog isn't open, then hide cursor
                            using (ConfigurationDialogSynchronizer sync = new ConfigurationDialogSynchronizer())
                            {
                                if (sync.IsOurInstance)
                                {
                                    _core.HideCursor();
                                    ZalvaTro.PlayerManagerLink.PInvoke.SetForegroundWindow(MainWindowHandle);
                                }
                            }
                        }
                    }
                }
            }
            
            // Play switch; Cloud undo
            RestartBehavior? restart = null;
            if (_pendingConfigurationArgs != null)
            {
                // A deferred deployment starts on the first tick once its PlayWhen time has
                // passed, and the pending args are cleared so it starts only once.
                if (_pendingConfigurationArgs.PlayWhen != null && e.Happened(_pendingConfigurationArgs.PlayWhen.Value))
                {
                    restart = _pendingConfigurationArgs.InterruptionBehavior;
                    _pendingConfigurationArgs = null;
                }
            }

            if (restart != null)
            {
                PlayNewDeployment(restart.Value);
            }
        }

        /// <summary>
        /// In DIPs.
        /// </summary>
        private Size MainWindowClientSizeDips
        {
            get
            {
                RECT rect = new RECT();
                ZalvaTro.PlayerViewCommon.PInvoke.GetClientRect(MainWindowHandle, ref rect);

                // GetClientRect gives pixels; dividing by the DPI scale gives DIPs, e.g. 1600 px
                // at 1.25 is 1280 DIPs.
                return new Size(rect.Width / UiUtil.DpiScaleX, rect.Height / UiUtil.DpiScaleY);
            }
        }

        /// <summary>
        /// In pixels.
        /// </summary>
        protected Size ChromeSizePixels
        {
            get
            {
                RECT windowRect = new RECT();
                ZalvaTro.PlayerViewCommon.PInvoke.GetClientRect(MainWindowHandle, ref windowRect);

                RECT clientRect = new RECT();
                ZalvaTro.PlayerViewCommon.PInvoke.GetWindowRect(MainWindowHandle, ref clientRect);

                // The names are crossed: windowRect holds the client rect and clientRect the
                // window rect, so this difference is the chrome, e.g. 816-800 = 16 px wide.
                double width = clientRect.Width - windowRect.Width;
                double height = clientRect.Height - windowRect.Height;

                // Clamped at zero so a borderless window never reports negative chrome.
                return new Size(Math.Max(0, width), Math.Max(0, height));
            }
        }

        /// <summary>
        /// In DIPs.
        /// </summary>
        protected Size ChromeSizeDips
        {
            get
            {
                Size currentChromeSize = ChromeSizePixels;
                currentChromeSize.Width /= UiUtil.DpiScaleX;
                currentChromeSize.Height /= UiUtil.DpiScaleY;

                return currentChromeSize;
            }
        }

        /// <summary>
        /// Making space to accommodate this size, returns the top-left corner needed to align 
        /// the template within the screen area. If no alignment is specified, or some aspect of
        /// the player context prevents us from aligning, then this method returns null.
        /// </summary>
        protected Point? AlignedWindowLocation(Size windowSizeDips)
        {
            // don't align if no alignment specified
            Machine machine = _core.ActiveDeploymentConfiguration?.Data?.FindMachine();
            if (machine != null && machine.IsContentAligned)
            {
                return AlignedLocation(machine.ContentAlignment, ScreenBoundsDips, windowSizeDips);
            }

            return null;
        }

        /// <summary>
        /// Syntactic sugar...
        /// </summary>
        private Rect ScreenBoundsDips
        {
            get
            {
                // On one screen the work area, which leaves out the taskbar, is used; on several
                // screens the whole virtual desktop is used.
                if (Screen.AllScreens.Length == 1)
                {
                    return SystemParameters.WorkArea;
                }

                // primitives must be scaled for dpi
                return new Rect(
                    SystemParameters.VirtualScreenLeft, 
                    SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, 
                    SystemParameters.VirtualScreenHeight);
            }
        }

        /// <summary>
        /// Try to resolve race condition between WindowState changed and change in
        /// template size.
        /// </summary>
        private void HandleWindowStateChanged()
        {
            if (GpuIssueWorkaround.IsRunning == true) return;

            if (_lastWindowState != ActualWindowState)
            {
                _lastWindowState = ActualWindowState;

                if (_lastWindowState == WindowState.Normal)
                {
                    CheckChrome(_lastWindowState);
                }
            }
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // log these; it's a good thing to understand
            DateTime now = DateTime.Now;
            TimeZone timeZone = TimeZone.CurrentTimeZone;
            string timeZoneName = timeZone.IsDaylightSavingTime(now) ?
                timeZone.DaylightName :
                timeZone.StandardName;

            Logging.Logger.Info("Time changed; local time is now " + now.ToString("G") + ". Time zone: " + timeZoneName + ".");
        }

        private void PlayNewDeployment(RestartBehavior interruptionBehavior)
        {
            if (_playlistPlayer == null)
            {
                RestartWithNewDeploymentData();
                return;
            }

            // The handler is attached only for this one interruption and detaches itself in
            // PlaylistPlayer_Interrupted, so each Interrupt call leads to exactly one
            // RestartWithNewDeploymentData.
            _playlistPlayer.Interrupted += PlaylistPlayer_Interrupted;

            _playlistPlayer.Interrupt(interruptionBehavior);
        }

        private void PlaylistPlayer_Interrupted(
            object sender, EventArgs e)
        {
            // Detaching first keeps a second Interrupted event from starting a second restart
            // while this one is still in progress.
            _playlistPlayer.Interrupted -= PlaylistPlayer_Interrupted;

            RestartWithNewDeploymentData();
        }

        private void RestartWithNewDeploymentData()
        {
            // Order matters: the progressive data and the adapters are shut down before the player
            // is disposed, and the cache is cleared after it, so nothing running can still hold
            // cached items when they are dropped.
            ProgressiveDataManager.ShutDown();
            ((IDownloadService)DownloadService).DataAdapterManager.Clear();  // anticipates: adapter recreation with config reload

            DisposePlaylistPlayer();
            DownloadService.ClearCache();  // also converter factory

            // Collect, wait for finalizers, collect again: objects whose finalizers ran in the
            // first pass can only be reclaimed by the second.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // hope it's collected this time ('Collect' triggers the finalizer to run)
            GC.Collect();

            // we had a console app guy ask me why in the world we would do this in a background
            // thread...and the answer is...WPF.
            new Thread(new ThreadStart(() =>
            {
                // might take a few seconds; doesn't run on UI thread, however...
                try
                {
                    _core.RefreshDeploymentConfigurations(TimeSpan.FromSeconds(30.0));
                }
                catch (Exception e)
                {
                    // A failed refresh is only logged; the player is still rebuilt from whatever
                    // configuration is active afterwards.
                    Logging.Logger.Error("RestartWithNewDeploymentData: Error requesting deployment configurations.", e);
                }

                // OK, we're back; push it back to the UI thread and resume...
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
                }));
            })){IsBackground = true}.Start();
        }

        // New in 5.16.4
        protected PlayerContext PlayerContext
        {
            get; private set;
        }
        protected Machine PlayerMachine
        {
            get; private set;
        }

        /// <summary>
        /// Init PlayerContext and PlayerMachine.
        /// </summary>
        protected void RefreshPlayerContext()
        {
            DeploymentConfiguration dc = _core.ActiveDeploymentConfiguration;
            if (dc == null)
            {
                throw new InvalidOperationException("Failed to initialize playlist player: there is no active deployment configuration.");
            }

            ContentPlayer.ClearFatalErrors();

            DynamicUrlSearch.ClearSearchPaths();
            DynamicUrlSearch.InsertSearchPath(0, Paths.LocalContentPath(dc.ChannelId));

            DownloadService.WorkingDirectory = Paths.LocalContentCachePath(dc.ChannelId);

            ImageStrategy.ConverterFactory = new WpfImageConverterFactory();

            DataParsing.RegisterLiveDataParserFactory(new PlayerManagerLink.CmCpDataParserFactory());
            if (_core.DeviceSettings.UseLegacyMarkupParser)
            {
                Parsing.RegisterMarkupParserFactory(new ZALVATRO.Scripting.Legacy.ParserFactory(), DownloadService);
            }
            else
            {
#pragma warning disable IL2026
                Parsing.RegisterMarkupParserFactory(new ZALVATRO.Scripting.Antlr.MarkupParserFactory(), DownloadService);
#pragma warning restore IL2026
            }
            Parsing.RegisterNCalcEvaluatorFactory(new ZALVATRO.Scripting.NCalc.OrigNCalcEvaluatorFactory());

            try
            {
                // A PowerPoint database that fails to open is only logged; _pptDb then keeps its
                // earlier value or stays null.
                _pptDb = new PowerPointDatabase(System.IO.Path.Combine(Paths.LocalChannelPath(dc.ChannelId), "ppt.xml"), DownloadService.WorkingDirectory, () => new PowerPointFileConverter());
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error opening PowerPoint database.", ex);
            }
            
            PlayerContext = this._core.CreatePlayerContext(dc, out Machine machine);
            PlayerMachine = machine;
        }

        private void InitializeAndStartPlaylistPlayer()
        {
            if (_isWindowClosed) 
                return;
            
            try
            {
                DownloadService.ClearImageSequences();

                var interactionPerformerFactory = new InteractionPerformerFactory(new KeyboardHandler());
                _playlistPlayerService =
                    new PlaylistPlayerService(PlayerSynchronizer, interactionPerformerFactory, _pptDb);

                // PlayerMachine and PlayerContext come from RefreshPlayerContext; if it never ran,
                // the null reference lands in the catch below and the player stays stalled.
                _playlistPlayer = new PlaylistPlayer(PlayerMachine.Playlist, PlayerContext, null, _playlistPlayerService)
                {
                    IsActualSize = ShowChrome == false && PlayerMachine.ContentScalingBehavior == ScalingBehavior.Native
                };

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

                // Persisted variables and cloud labels are loaded into the context before Start,
                // so the first template already sees them.
                ReadPersistedVariables();
                ReadCloudLabels();

                UpdatePlaylistPlayerMulticastConfiguration();
                UpdateGpuIssueWorkoundEnabled();

                InitializePlaylistPlayer(_playlistPlayer);

                // we update the deployment reporting info here, so that the content player monitor has initial information available
                // when the ZalvaTroCP application starts up
                _core.UpdateDeploymentReportingInfo(PlayerContext, true);
                _playlistPlayer.Start();
            }
            catch (Exception ex)
            {
                // Any failure here leaves _playlistPlayer possibly partly built; it is only
                // logged, and the window stays up with no content playing.
                Logging.Logger.Error("Failed to initialize playlist player. Content Player has stalled.", ex);
            }
        }

        private void ReadCloudLabels()
        {
            ServiceResponseReadCloudLabels response = _core.ReadCloudLabels();
            if (response.Success)
            {
                // A successful read with no labels is sent as an empty set.
                var cloudLabels = response.CloudLabels ?? new SerializableDictionary<string, string>();
                PlayerContext.UpdateCloudLabels(cloudLabels);
            }
            else
            {
                Logging.Logger.Warn($"Failed to load cloud labels; Player Service responded with {response.FailureMessage}");
            }
        }
        private void ReadPersistedVariables()
        {
            ServiceResponseReadPersistentVariables response = _core.ReadPersistentVariables(PlayerContext.SourceChannelId);
            if (response.Success)
            {
                var signVariables = response.SignVariables;

                if (signVariables != null)
                {
                    foreach (string key in signVariables.Keys)
                        PlayerContext.SetRuntimeVariable(key, signVariables[key]);
                }
            }
            else
            {
                Logging.Logger.Warn($"Failed to load persisted variables; Player Service responded with {response.FailureMessage}");
            }

        }

        private void UpdatePlaylistPlayerMulticastConfiguration()
        {
            PlaylistPlayer playlistPlayer = _playlistPlayer;

            if (playlistPlayer != null)
            {
                DeviceSettings settings = _core.DeviceSettings;

                playlistPlayer.UpdateMulticastConfigurationFromDeviceSettings(
                    settings.SyncTypeExpr, 
                    settings.MulticastIPAddressExpr,
                    settings.MulticastPortExpr,
                    settings.MulticastTtl);
            }
        }

        private void UpdateGpuIssueWorkoundEnabled()
        {
            GpuIssueWorkaround.IsResizeEnabled = _core.DeviceSettings.IsResizeWorkaroundEnabled;
            // Only "Startup", case-insensitively, picks MainWindowCreated; any other value, null
            // included, means FirstRenderCompleted.
            GpuIssueWorkaround.RunTrigger = "Startup".Equals(_core.DeviceSettings.ResizeWorkaroundRule, StringComparison.OrdinalIgnoreCase) ?
                GpuIssueWorkaroundRunTrigger.MainWindowCreated : GpuIssueWorkaroundRunTrigger.FirstRenderCompleted;
            GpuIssueWorkaround.IsClippingDisabled = _core.DeviceSettings.IsClippingWorkaroundEnabled;
        }

        /// <summary>
        /// Default is no-op.
        /// </summary>
        /// <param name="playlistPlayer"></param>
        protected virtual void InitializePlaylistPlayer(PlaylistPlayer playlistPlayer)
        {

        }

        private void PlaylistPlayer_AppPlayerAfterStart(object sender, AfterStartEventArgs e)
        {
            _core.LogContentStart(e.ContentPlayer.Content, null, e.TransactionId, e.TransactionGuid, e.ContentPlayer.ScheduledContent);
        }

        private void PlaylistPlayer_AppPlayerStopping(object sender, StopEventArgs e)
        {
            ScheduledContent scheduledContent = e.ContentPlayer.ScheduledContent;
            // Negative transaction IDs mean nothing was logged at start, so no end entry is
            // written.
            if ((e.TransactionId >= 0) && (scheduledContent != null))
            {
                _core.LogContentEnd(scheduledContent.Content, e.TransactionId, e.TransactionGuid, e.Reason);
            }
        }

        private void PlaylistPlayer_CategoryStart(object sender, ContentSetStartEventArgs e)
        {
            Content content = e.Content;
            if (content != null)
            {
                _core.LogContentStart(content, e.RegionPlayer.ScheduledRegion, e.TransactionId, e.TransactionGuid, null);
            }
        }

        private void PlaylistPlayer_CategoryStop(object sender, ContentSetStopEventArgs e)
        {
            if (e.ScheduledContent != null)
            {
                _core.LogContentEnd(e.ScheduledContent.Content, e.TransactionId, e.TransactionGuid, ContentPlayerStopReason.ScheduleStop);
            }
        }

        private void PlaylistPlayer_ContextVariablesChanged(object sender, EventArgs e)
        {
            _core.UpdateDeploymentReportingInfo(_playlistPlayer.Context, false);
        }

        private void PlaylistPlayer_SetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            var response = _core.WritePersistentVariable(_core.ProfileName, PlayerContext.SourceChannelId, e.Key, e.Value);
            if (response.Success == false)
            {
                string logMessage = string.Format("Failed to persist variable '{0}';  Player Service responeded to request with: {1}", e.Key, response.FailureMessage);
                Logging.Logger.Warn(logMessage);
            }
        }

        private void PlaylistPlayer_UnsetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            var response = _core.UnwritePersistentVariable(_core.ProfileName, PlayerContext.SourceChannelId, e.Key);
            if (response.Success == false)
            {
                string logMessage = string.Format("Failed to delete variable '{0}';  Player Service responded to request with: {1}", e.Key, response.FailureMessage);
                Logging.Logger.Warn(logMessage);
            }
        }

        private void PlaylistPlayer_RegionPlayerContentPlayerAfterStart(object sender, RegionPlayerStartEventArgs e)
        {
            // guard against cases where the content player did not start (let's say an image fails to download, we may pass along a stopped
            // content player to this event handler)
            if (e.SetArgs?.PlayerArgs != null)
            {
                _core.LogContentStart(e.SetArgs.PlayerArgs.ContentPlayer.Content, e.RegionPlayer.ScheduledRegion, e.SetArgs.PlayerArgs.TransactionId, e.SetArgs.PlayerArgs.TransactionGuid, e.SetArgs.PlayerArgs.ContentPlayer.ScheduledContent);
            }
        }

        private void PlaylistPlayer_RegionPlayerContentPlayerStopping(object sender, RegionPlayerStopEventArgs e)
        {
            if (e.SetArgs?.PlayerArgs != null)
            {
                ScheduledContent scheduledContent = e.SetArgs.PlayerArgs.ContentPlayer.ScheduledContent;
                if ((e.SetArgs.PlayerArgs.TransactionId >= 0) && (scheduledContent != null))
                {
                    _core.LogContentEnd(scheduledContent.Content, e.SetArgs.PlayerArgs.TransactionId, e.SetArgs.PlayerArgs.TransactionGuid, e.SetArgs.PlayerArgs.Reason);
                }
            }
        }

        private void PlaylistPlayer_ScriptRequested(object sender, ScriptEventArgs e)
        {
            if (e.Statement.MethodEquals("ShowConfigurationDialog"))
            {
                ShowConfigurationDialog(true);
                e.DidInvoke = true;
            }
            else if (e.Statement.MethodEquals("Command"))
            {
                e.DidInvoke = ExecutePlayerCommandFromScript(e.Statement.Args);
            }
        }

        private bool ExecutePlayerCommandFromScript(string[] args)
        {
            // actual value checking is performed by invoker
            if ((args == null) || (args.Length == 0))
                return false;

            string name = args[0];

            // translate the core command
            if ("SetChannel".Equals(name, StringComparison.OrdinalIgnoreCase))
                name = "PlayerCommandOverrideChannel";

            // populate parameters and send it off
            // start at array index 1 to skip the command 'name', move on to actual parameter value pairs

            // Keep this dictionary type in accordance with the return value of PlayerCommand.Parameters
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            char[] separator = { DynamicUrl.NameValueSeparator };
            PlayerCommand pc;
            foreach (string arg in args.Skip(1))
            {
                // Each argument is split at the first separator only; an argument with none
                // becomes a key with an empty value, and a later duplicate key overwrites an
                // earlier one.
                var tokens = arg.Split(separator, 2);
                if (tokens.Length == 2)
                    parameters[tokens[0].Trim()] = tokens[1].Trim();
                else
                    parameters[arg] = string.Empty;
            }

            try
            {
                pc = PlayerCommand.CreatePlayerCommand(name, PlayerCommandMetadata.DefaultInternalTimeToLive, parameters, true);
            }
            catch (Exception ex)
            {
                // A command that cannot be created is reported as not invoked instead of throwing
                // into the script.
                Logging.Logger.Warn($"ExecutePlayerCommand: Unable to create command \"{name}\".", ex);
                return false;
            }

            _core.ProcessCommand(pc);
            return true;
        }

        private void PlaylistPlayer_TopTemplatePlayed(object sender, FieldEventArgs<IAnyPlayer> e)
        {
            if (_manualPseudoMaximization == ManualPseudoMaximizationState.Needed)
            {
                // We used to go from Normal (initial state) to "pseudomaximized" here.
                GpuIssueWorkaround.ManuallyPseudoMaximize();
                _manualPseudoMaximization = ManualPseudoMaximizationState.Applied;
            }

            // BOTH have to be null to abandon effort.
            //
            // Otherwise, the UI "resize" parts will abandon the effort upon normal
            // transition from subtemplate to subtemplate.
            ScheduledFormatTemplate scheduledTemplate =
                _playlistPlayer.TemplatePlayer == null
                ? _playlistPlayer?.AppPlayer?.PlaylistPlayer?.TemplatePlayer?.ScheduledTemplate
                : _playlistPlayer?.TemplatePlayer?.ScheduledTemplate;
            if (scheduledTemplate == null) return;

            // No null checks on the configuration here; a top template has played, so an active
            // deployment is expected.
            Machine machine = _core.ActiveDeploymentConfiguration.Data.FindMachine();

            Size templateSize = new Size(
                scheduledTemplate.Template.Width, scheduledTemplate.Template.Height);

            // adjust client area if we have not customized window style, because we want our actual size if we are normal mode,
            // not the size that was blown up to 30" desktop (or whatever)
            Size setSizeInDips;
            if (ShowChrome)
            {
                setSizeInDips = ProportionateResize(MainWindowClientSizeDips, templateSize);
            }
            else
            {
                switch (machine.ContentScalingBehavior)
                {
                    case ScalingBehavior.Native:
                        // Native: the client area equals the template size, e.g. a 1280x720
                        // template gives a 1280x720 client area.
                        setSizeInDips = templateSize; // we resized to pixel value exactly earlier during startup
                        break;
                    case ScalingBehavior.Stretch:
                        setSizeInDips = ProportionateResize(templateSize, templateSize);
                        break;
                    default:
                        setSizeInDips = new Size(machine.ContentScalingBehaviorCustomSize.Width, machine.ContentScalingBehaviorCustomSize.Height);
                        break;
                }
            }

            SetWindowClientSize(setSizeInDips, machine.ContentScalingBehavior);

            // NOTE
            // We don't pseudomaximize here; ManuallyPseudoMaximize controls it totally.
            if (GpuIssueWorkaround.HasAppliedPseudoMaximization == false && _manualPseudoMaximization == ManualPseudoMaximizationState.NotNeeded)
            {
                Size setSize = setSizeInDips;

                if (ShowChrome)
                {
                    Size chromeSize = ChromeSizeDips;
                    setSize.Width += chromeSize.Width;
                    setSize.Height += chromeSize.Height;
                }

                // take care of alignment, depending; outer bounds in this case are the entire desktop
                Point? actualSize = AlignedWindowLocation(setSize); 
                SetWindowSize(setSize);

                if (actualSize.HasValue)
                    SetWindowLocation(actualSize.Value);
            }

            // always-on-top management
            IsTopMost = machine.IsTopMost;

            // Run here if the player needs to be shrunk down after maximizing with initial window size
            if (GpuIssueWorkaround.IsResizeEnabled && GpuIssueWorkaround.RunTrigger == GpuIssueWorkaroundRunTrigger.MainWindowCreated && GpuIssueWorkaround.HasRun == false)
            {
                GpuIssueWorkaround.Run();
            }
        }

        private Size ProportionateResize(Size currentSizeDips, Size templateSizeDips)
        {
            return ProportionateResize(currentSizeDips, templateSizeDips, ScreenBoundsDips.Size);
        }

        private Size ProportionateResize(Size currentSize, Size templateSize, Size maxSize)
        {
            // normalize the max value, because you can't resize larger than the template size
            maxSize.Width = Math.Min(maxSize.Width, templateSize.Width);
            maxSize.Height = Math.Min(maxSize.Height, templateSize.Height);

            // fit the template's aspect into the proposed space; use a maximization strategy when we run out of space
            double currentAspectWidth = currentSize.Width / maxSize.Width;
            double currentAspectHeight = currentSize.Height / maxSize.Height;

            double adjustedWidth, adjustedHeight;

            // The side with the smaller ratio sets the size and the other follows the template
            // aspect. Example: current 1600x600, max 1920x1080, template 16:9: the ratios are 0.83
            // and 0.56, so height 600 is kept and width becomes 1066.7.
            if (currentAspectWidth < currentAspectHeight)
            {
                adjustedWidth = Math.Min(currentSize.Width, maxSize.Width);
                adjustedHeight = adjustedWidth * templateSize.Height / templateSize.Width;

                // Second clamp: if the derived side is still over its limit, it is pinned and the
                // first side is recomputed from the aspect.
                if (adjustedHeight > maxSize.Height)
                {
                    adjustedHeight = maxSize.Height;
                    adjustedWidth = adjustedHeight * templateSize.Width / templateSize.Height;
                }
            }
            else
            {
                adjustedHeight = Math.Min(currentSize.Height, maxSize.Height);
                adjustedWidth = adjustedHeight * templateSize.Width / templateSize.Height;

                if (adjustedWidth > maxSize.Width)
                {
                    adjustedWidth = maxSize.Width;
                    adjustedHeight = adjustedWidth * templateSize.Height / templateSize.Width;
                }
            }

            return new Size(adjustedWidth, adjustedHeight);
        }

        /// <summary>
        /// Places a smaller rectangle inside a larger one by observing alignment.
        /// </summary>
        /// <param name="contentAlignment"></param>
        /// <param name="outerBounds"></param>
        /// <param name="innerSize"></param>
        /// <returns></returns>
        private static Point AlignedLocation(ContentAlignment contentAlignment, Rect outerBounds, Size innerSize)
        {
            // X
            double x = 0.0d;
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
                    // Centering, e.g. outer left 0 and width 1920 with inner width 1280, gives x =
                    // 320.
                    x = outerBounds.Left + (outerBounds.Width - innerSize.Width) / 2.0d;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = outerBounds.Right - innerSize.Width;
                    break;
            }

            // Y
            double y = 0.0d;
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
                    y = outerBounds.Top + (outerBounds.Height - innerSize.Height) / 2.0d;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = outerBounds.Bottom - innerSize.Height;
                    break;
            }

            // guard the bounds (cut off rectangle sections offscreen)
            if (x + innerSize.Width > outerBounds.Right) x = outerBounds.Right - innerSize.Width;
            if (x < outerBounds.Left) x = outerBounds.Left;
            if (y + innerSize.Height > outerBounds.Bottom) y = outerBounds.Bottom - innerSize.Height;
            if (y < outerBounds.Top) y = outerBounds.Top;

            return new Point(x, y);
        }

        protected bool HandleWindowClick(double screenX, double screenY)
        {
            PointToClient(screenX, screenY, out double windowX, out double windowY);

            // test local hotspots
            return TestHotSpots(windowX, windowY);
        }
        private bool TestHotSpots(double windowX, double windowY)
        {
            // Clicks count only while a template or app is playing; with no hot spots configured,
            // clicks are never consumed.
            if (_playlistPlayer == null || (_playlistPlayer.TemplatePlayer == null && _playlistPlayer.AppPlayer == null))
                return false;
            
            PlayerHotSpotSequence[] hotSpots = _core.ProfileSettings.HotSpots;

            // nothing registered here
            if (hotSpots == null)
                return false;

            // pass the sample through
            Size clientSizeDips = MainWindowClientSizeDips;

            // The sample is added before testing, since sequences match over successive taps.
            _hotSpotSampler.Add(windowX, windowY);

            // make the tests...
            PlayerHotSpotSamplerTestResult result = _hotSpotSampler.Test(hotSpots, new SizeD(clientSizeDips.Width, clientSizeDips.Height));

            if (result.ExactMatches.Any())
            {
                foreach (var item in result.ExactMatches)
                {
                    // Each exact match asks for its own access code; one that has none runs its
                    // script right away.
                    if (IsAccessCodeValid(item.AccessCode))
                    {
                        _playlistPlayer.ExecuteScriptFromHotSpot(item.Script);
                    }
                }
            }

            // Partial matches also count as consumed, so taps in the middle of a sequence do not
            // reach the content.
            return result.PartialMatches.Any() || result.ExactMatches.Any();
        }

        private void PlaylistPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
            _core.LogRuntimeError(e);
        }

        protected virtual void DisposePlaylistPlayer()
        {
            if (_playlistPlayer == null)
                return;

            // An already disposed player has already dropped its handlers, so only the reference
            // is cleared.
            if (_playlistPlayer.IsDisposed == false)
            {
                _playlistPlayer.Stop();
                _playlistPlayer.AppPlayerAfterStart -= PlaylistPlayer_AppPlayerAfterStart;
                _playlistPlayer.AppPlayerStopping -= PlaylistPlayer_AppPlayerStopping;
                // Detached before Dispose so a late event from the old player cannot reach this
                // helper after a deployment switch; the same list is attached in
                // InitializeAndStartPlaylistPlayer and the two must stay in step.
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
