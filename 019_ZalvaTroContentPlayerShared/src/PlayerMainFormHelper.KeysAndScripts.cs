using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ContentManager.DataModel;
using Signage.Scripts;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// The intercepted keys, the configuration dialog and the main window's scripts.
    /// </summary>
    public abstract partial class PlayerMainFormHelper
    {
        private const int CtrlModifier = 4;
        private const int AltModifier = 8;

        private void HandleKeyInterceptedMessage(KeyboardEventHandler.KeyEvent e)
        {
            if (Logging.IsDebugEnabled)
            {
                try
                {
                    Keys keyCode = (Keys)e.KeyCode;
                    string data = "key='" + e.Character + "'[" + e.KeyCode + "][" + keyCode + "][" + e.Modifiers + "]";
                    Logging.Logger.Debug(data);
                }
                catch
                {
                }
            }

            // Keys are interpreted only while this window is the foreground window.
            if (PInvoke.User32.GetForegroundWindow() != MainWindowHandle)
                return;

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
                bool isCtrlDown = (e.Modifiers & CtrlModifier) != 0;
                bool isAltDown = (e.Modifiers & AltModifier) != 0;

                HandleAdminKeyCode(keyCodeEnum, isCtrlDown, isAltDown, out bool handled);

                // A key no shortcut took may be part of a reader ID.
                if (!handled && e.Character != 0)
                    _readerIdBuilder.Append(e.Character);
            }
        }

        private void ShowConfigurationDialog(bool checkAccessCode)
        {
            if (checkAccessCode && !IsConfigurationAccessAllowed())
                return;

            // Only one configuration dialog can be open across profiles; the synchronizer reports
            // whether this instance got it.
            using (var sync = new ConfigurationDialogSynchronizer())
            {
                if (sync.IsOurInstance)
                {
                    ContentPlayerCore.ConfigurationDialogResult dialogResult = ContentPlayerCore.ConfigurationDialogResult.StandardDialogResult;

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

                    // The player takes the foreground back in case another window moved over it.
                    IntPtr playerHwnd = MainWindowHandle;
                    if (playerHwnd != IntPtr.Zero)
                        PInvoke.User32.SetForegroundWindow(playerHwnd);

                    if (dialogResult == ContentPlayerCore.ConfigurationDialogResult.Exit)
                    {
                        Logging.LogAdmin("Exiting due to a user request from the configuration dialog.");
                        _core.PauseContentPlayerMonitorAndExit(PlayerCloseReason.ClosedFromConfigurationDialog);
                    }
                }
                else
                {
                    ShowModalMessage("The Configuration window is already open either from another player profile or from the standalone configuration. Only one Configuration window can be open at a time.", "Configuration");
                }
            }
        }

        /// <summary>
        /// Runs the scripts a playlist addresses to the main window: ShowConfigurationDialog, and
        /// Command(name, name=value...), which is processed as a player command.
        /// </summary>
        private class MainWindowScriptHandler
        {
            private readonly PlayerMainFormHelper _helper;
            private readonly ContentPlayerCore _core;
            private readonly ScriptStatement _statement;

            public MainWindowScriptHandler(PlayerMainFormHelper helper, ContentPlayerCore core, ScriptStatement statement)
            {
                _helper = helper;
                _core = core;
                _statement = statement;
            }

            /// <summary>
            /// True when the statement was one of the main window's and was carried out.
            /// </summary>
            public bool Execute()
            {
                if (_statement.MethodEquals("ShowConfigurationDialog"))
                {
                    _helper.ShowConfigurationDialog(true);
                    return true;
                }

                if (_statement.MethodEquals("Command"))
                    return ExecutePlayerCommand(_statement.Args);

                return false;
            }

            private bool ExecutePlayerCommand(string[] args)
            {
                if (args == null || args.Length == 0)
                    return false;

                string name = args[0];

                if ("SetChannel".Equals(name, StringComparison.OrdinalIgnoreCase))
                    name = "PlayerCommandOverrideChannel";

                // Each argument after the name is split at its first separator only; one with
                // none becomes a key with an empty value, and a later duplicate key wins.
                var parameters = new Dictionary<string, string>();
                char[] separator = { DynamicUrl.NameValueSeparator };
                foreach (string arg in args.Skip(1))
                {
                    var tokens = arg.Split(separator, 2);
                    if (tokens.Length == 2)
                        parameters[tokens[0].Trim()] = tokens[1].Trim();
                    else
                        parameters[arg] = string.Empty;
                }

                PlayerCommand pc;
                try
                {
                    pc = PlayerCommand.CreatePlayerCommand(name, PlayerCommandMetadata.DefaultInternalTimeToLive, parameters, true);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn($"ExecutePlayerCommand: Unable to create command \"{name}\".", ex);
                    return false;
                }

                _core.ProcessCommand(pc);
                return true;
            }
        }
    }
}
