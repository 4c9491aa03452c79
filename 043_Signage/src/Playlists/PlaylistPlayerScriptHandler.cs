/*
 * Interprets player-level script statements for a playlist player. Execute matches a statement's
 * method name against a fixed chain of checks and validates the argument count. It then forwards
 * variable changes to a PlayerVariableHandler, calls back into the PlaylistPlayer for playback,
 * idle, restart and speech, or runs a local helper for process launch, mail, report logging,
 * template and app playback, and seeking. Statements no branch recognizes are offered to the
 * player through RaiseScriptRequested. The PlayReason given at construction goes to every restart,
 * seek and play call, and persistent-variable events from the variable handler are re-raised from
 * this object.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using ZalvaTro.Download;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using Signage.Contents;
using Signage.PersistentVariables;
using Signage.Scripts;

namespace Signage.Playlists
{
    /// <summary>
    /// One instance serves one player and one play reason, both fixed for its lifetime; it owns its
    /// own PlayerVariableHandler built from the player's context.
    /// </summary>
    internal class PlaylistPlayerScriptHandler
    {
        /// <summary>
        /// Target for playback, idle-timer, speech and lookup calls, and the source of the context,
        /// playlist and script-requested event.
        /// </summary>
        private readonly PlaylistPlayer _player;
        /// <summary>
        /// Performs all variable set, unset and toggle work; its return value becomes the result of
        /// the matching Execute branch.
        /// </summary>
        private readonly PlayerVariableHandler _handler;
        /// <summary>
        /// Passed unchanged to Restart, Rewind, Advance and PlaySpecificTemplate so the player can
        /// tell why playback changed.
        /// </summary>
        private readonly PlayReason _reason;

        /// <summary>
        /// Both arguments are required and throw ArgumentNullException when null. The variable
        /// handler is created and subscribed here, so its persistent-variable events flow to this
        /// object's events from the start.
        /// </summary>
        public PlaylistPlayerScriptHandler(PlaylistPlayer player, PlayReason reason)
        {
            _player = player ?? throw new ArgumentNullException("player");
            _reason = reason ?? throw new ArgumentNullException("reason");
            _handler = new PlayerVariableHandler(player.Context);
            _handler.SetPersistentVariableReceived += Handler_SetPersistentVariableReceived;
            _handler.UnsetPersistentVariableReceived += Handler_UnsetPersistentVariableReceived;
        }

        /// <summary>
        /// Forwards the variable handler's event through the protected virtual raiser, so
        /// subscribers receive this object as the sender rather than the variable handler.
        /// </summary>
        private void Handler_SetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            OnSetPersistentVariableReceived(e);
        }

        /// <summary>
        /// Same forwarding as the set case, for persistent variables being removed.
        /// </summary>
        private void Handler_UnsetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            OnUnsetPersistentVariableReceived(e);
        }

        /// <summary>
        /// Raised when the inner variable handler reports a persistent variable being set, with the
        /// handler's event arguments passed through unchanged.
        /// </summary>
        public event EventHandler<PersistentVariableEventArgs> SetPersistentVariableReceived;

        /// <summary>
        /// Virtual so a derived class can intercept or suppress the event; the null-conditional
        /// call makes raising with no subscribers a no-op.
        /// </summary>
        protected virtual void OnSetPersistentVariableReceived(PersistentVariableEventArgs e)
        {
            SetPersistentVariableReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when the inner variable handler reports a persistent variable being removed.
        /// </summary>
        public event EventHandler<PersistentVariableEventArgs> UnsetPersistentVariableReceived;

        protected virtual void OnUnsetPersistentVariableReceived(PersistentVariableEventArgs e)
        {
            UnsetPersistentVariableReceived?.Invoke(this, e);
        }
        
        /// <summary>
        /// Returns true when the statement was recognized and its action reported success, and
        /// false for a wrong argument count, a failed action, or a method no one handled. Checks
        /// run top to bottom and the first matching method name wins.
        /// </summary>
        public bool Execute(ScriptStatement statement)
        {
            // First, check the script methods that are meant to be serviced by the player. 
            // For those scripts that are mean to be visible to the regions, the player will 
            // fire an event when a statement is unrecognized.
            if (statement.MethodEquals("SetLanguage"))
            {
                // SetLanguage accepts exactly zero or one argument; any other count falls through
                // to the warning below.
                if (statement.ArgCountEquals(0))
                {
                    // If no arguments are given, the language will revert to 
                    // the default language. This is done by clearing the user 
                    // language state.

                    return _handler.SetVariable(Channel.SystemVariableNameLanguage, string.Empty);
                }

                if (statement.ArgCountEquals(1))
                {
                    return _handler.SetVariable(Channel.SystemVariableNameLanguage, statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetLanguage.");
                return false;
            }

            // variable management 

            if (statement.MethodEquals("SetVariable"))
            {
                // The variable commands that set a value take exactly a name and a value; the
                // scoped variants differ only in which handler method receives them.
                if (statement.ArgCountEquals(2))
                {
                    return _handler.SetVariable(statement.Args[0], statement.Args[1]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetVariable.");
                return false;
            }

            if (statement.MethodEquals("SetGlobalVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    return _handler.SetGlobalVariable(statement.Args[0], statement.Args[1]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetGlobalVariable.");
                return false;
            }

            if (statement.MethodEquals("SetDomainVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    return _handler.SetDomainVariable(statement.Args[0], statement.Args[1]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetDomainVariable.");
                return false;
            }

            if (statement.MethodEquals("SetVariableProperties"))
            {
                // Unlike the other branches this one requires at least two arguments rather than
                // an exact count: the first is the variable name and the properties come from the
                // statement's named arguments.
                if (statement.Args.Length > 1)
                {
                    return _handler.SetVariableProperties(statement.Args[0], statement.NamedArgs);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetVariableProperties.");
                return false;
            }

            // The persistent set, unset and toggle branches are the calls that can lead the
            // handler to raise the persistent-variable events re-raised by this class.
            if (statement.MethodEquals("SetPersistentVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    return _handler.SetPersistentVariable(statement.Args[0], statement.Args[1]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetPersistentVariable.");
                return false;
            }

            if (statement.MethodEquals("SetPersistentDomainVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    return _handler.SetPersistentDomainVariable(statement.Args[0], statement.Args[1]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetPersistentDomainVariable.");
                return false;
            }

            if (statement.MethodEquals("SetPersistentGlobalVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    return _handler.SetPersistentGlobalVariable(statement.Args[0], statement.Args[1]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetPersistentGlobalVariable.");
                return false;
            }

            // Unset and toggle commands take only the variable name, so each requires exactly one
            // argument.
            if (statement.MethodEquals("UnsetPersistentVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.UnsetPersistentVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetPersistentVariable.");
                return false;
            }

            if (statement.MethodEquals("UnsetPersistentDomainVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.UnsetPersistentDomainVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetPersistentDomainVariable.");
                return false;
            }

            if (statement.MethodEquals("UnsetPersistentGlobalVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.UnsetPersistentGlobalVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetPersistentGlobalVariable.");
                return false;
            }

            if (statement.MethodEquals("TogglePersistentVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.TogglePersistentVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to TogglePersistentVariable.");
                return false;
            }

            if (statement.MethodEquals("TogglePersistentDomainVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.TogglePersistentDomainVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to TogglePersistentDomainVariable.");
                return false;
            }

            if (statement.MethodEquals("TogglePersistentGlobalVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.TogglePersistentGlobalVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to TogglePersistentGlobalVariable.");
                return false;
            }

            if (statement.MethodEquals("ToggleVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.ToggleVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to ToggleVariable.");
                return false;
            }

            if (statement.MethodEquals("ToggleDomainVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.ToggleDomainVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to ToggleDomainVariable.");
                return false;
            }

            if (statement.MethodEquals("ToggleGlobalVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.ToggleGlobalVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to ToggleGlobalVariable.");
                return false;
            }

            // other handlers 

            if (statement.MethodEquals("ExecuteCommand"))
            {
                // No count check here; ExecuteCommand returns false itself for an empty argument
                // list and reads its arguments by position.
                return ExecuteCommand(statement.Args);
            }

            //unsettes

            if (statement.MethodEquals("UnsetVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    return _handler.UnsetVariable(statement.Args[0]);
                }

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetVariable.");
                return false;
            }

            if (statement.MethodEquals("UnsetDomainVariable"))
            {
                if (statement.ArgCountEquals(1))
                    return _handler.UnsetDomainVariable(statement.Args[0]);

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetDomainVariable.");

                return false;
            }

            if (statement.MethodEquals("UnsetGlobalVariable"))
            {
                if (statement.ArgCountEquals(1))
                    return _handler.UnsetGlobalVariable(statement.Args[0]);

                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetGlobalVariable.");

                return false;
            }

            if (statement.MethodEquals("ResetIdleTimer"))
            {
                // Always reports success because the player call returns nothing to check.
                _player.ResetIdleTimer();
                return true;
            }

            if (statement.MethodEquals("Restart")) //replacement for apps:SoftRestartApp
            {
                // Restarts with the reason this handler was built with; Seek with "first" makes
                // the same call.
                _player.Restart(_reason);
                return true;
            }

            if (statement.MethodEquals("Speak"))
            {
                // Speak, SendMail and LogReportData receive the raw argument array and do their
                // own validation.
                return _player.SpeakFromScript(statement.Args);
            }

            if (statement.MethodEquals("SendMail"))
            {
                return SendMail(statement.Args);
            }

            if (statement.MethodEquals("LogReportData"))
            {
                return LogReportData(statement.Args);
            }

            if (statement.MethodEquals("PlayTemplate"))
            {
                return ExecutePlayTemplate(statement);
            }

            if (statement.MethodEquals("PlayApp"))
            {
                return ExecutePlayApp(statement);
            }

            if (statement.MethodEquals("Seek"))
            {
                return ExecuteSeek(statement);
            }

            // Unrecognized method.
            bool didHandle = _player.RaiseScriptRequested(statement);
            if (!didHandle)
            {
                Logging.Logger.WarnFormat("PlaylistPlayer: didn't understand script invocation \"{0}\".", statement.Method);
            }

            return didHandle;
        }

        /// <summary>
        /// Arguments are positional. With one argument it is the command itself. With two or more,
        /// args[0] is a comma-separated option list, args[1] is the command, and args[2] onward are
        /// parameters. Returns the result of Process.Start; exceptions from starting the process
        /// reach the caller.
        /// </summary>
        public bool ExecuteCommand(string[] args)
        {
            if (args.Length == 0)
            {
                return false;
            }

            // Example: ["IsShellCommand=false,WaitForExit=true", "app.exe", "a b", "c"] gives
            // "app.exe" here and " \"a b\" c" in fileParams below.
            var filenameWithoutParams = args.Length == 1 ? args[0] : args[1];//take care of old pattern by getting last item in array if 2 exist, else only one was given anyway
            StringBuilder fileParams = new StringBuilder();

            // append all additional arguments after the executable path and name, 
            // trim any quotes and always wrap with straight double-quotes.
            for (int i = 2; i < args.Length; i++)
            {
                string arg = args[i];
                // Only arguments containing a space or tab are wrapped in double quotes; other
                // arguments, including ones that already contain quotes, are appended as they are.
                // Each argument is preceded by one space, so fileParams starts with a space
                // whenever it is not empty.
                if (arg.Contains(" ") || arg.Contains("\t"))
                {
                    fileParams.Append(" \"" + arg + "\"");
                }
                else
                {
                    fileParams.Append(" " + arg);
                }
            }

            // Defaults apply when no option list is given: run through the command interpreter and
            // do not wait.
            var executeAsShellCommand = true;
            var waitForExit = false;
            if (args.Length > 1)
            {
                var options = args[0].Split(',');
                foreach (var opt in options)
                {
                    var keyVal = DynamicUrl.SplitNameValue(opt);
                    // Options that do not split into exactly two parts are skipped without a
                    // warning.
                    if (keyVal.Length == 2)
                    {
                        var key = keyVal[0].Trim();
                        var val = keyVal[1];//leave space on purpose, take care in individual paths below

                        if (key == "IsShellCommand")
                        {
                            // bool.Parse accepts "true" or "false" in any case with surrounding
                            // whitespace, which is why the untrimmed value still works; any other
                            // text throws out of this method.
                            executeAsShellCommand = bool.Parse(val);
                        }
                        else if (key == "WaitForExit")
                        {
                            waitForExit = bool.Parse(val);
                        }
                        else
                        {
                            const string nonExistentOption = "Unrecognized option for 'ExecuteCommand' function: ";
                            Logging.Logger.Warn(nonExistentOption + opt);
                        }
                    }
                }
            }

            var isStarted = false;
            using (Process cmdProcess = new Process())
            {
                // No exit events are needed because the only completion handling is the optional
                // blocking wait below.
                cmdProcess.EnableRaisingEvents = false;
                cmdProcess.StartInfo.CreateNoWindow = true;
                Logging.Logger.Info("Executing command: " + filenameWithoutParams + fileParams.ToString());
                if (executeAsShellCommand)
                {
                    // Output is redirected only in shell mode, and it can be read and logged only
                    // when waiting for exit.
                    cmdProcess.StartInfo.RedirectStandardOutput = true;
                    cmdProcess.StartInfo.UseShellExecute = false;

                    cmdProcess.StartInfo.FileName = "cmd";
                    // cmd /c runs the whole command line once and then exits, so the interpreter
                    // returns after the command finishes.
                    cmdProcess.StartInfo.Arguments = "/c " + filenameWithoutParams + fileParams.ToString();//commands executed as shell commands
                }
                else
                {
                    cmdProcess.StartInfo.FileName = filenameWithoutParams;
                    // The arguments string keeps the single leading space built above when
                    // parameters exist.
                    cmdProcess.StartInfo.Arguments = fileParams.ToString();
                }

                isStarted = cmdProcess.Start();
                if (waitForExit)
                {
                    if (executeAsShellCommand)
                    {
                        // Output is read to the end before WaitForExit, which drains the
                        // redirected stream so the child is not blocked writing to a full pipe.
                        Logging.Logger.Info("Output from command: " + cmdProcess.StandardOutput.ReadToEnd());
                    }
                    cmdProcess.WaitForExit();
                }
            }

            // Leaving the using block disposes only this Process object; a program that was
            // started without waiting keeps running.
            return isStarted;
        }

        /// <summary>
        /// Accepts a template name and an optional index. It resolves the name through the player's
        /// schedule, converts the scheduled entry to a global id and index, and asks the player to
        /// play that address.
        /// </summary>
        private bool ExecutePlayTemplate(ScriptStatement statement)
        {
            if (!(statement.ArgCountEquals(1) || statement.ArgCountEquals(2)))
            {
                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to PlayTemplate.");
                return false;
            }

            string name = statement.Args[0];
            int index = 0;
            if (statement.ArgCountEquals(2))
            {
                // On a failed parse TryParse sets index to 0, matching the "Using 0" message.
                if (!int.TryParse(statement.Args[1], out index))
                {
                    Logging.Logger.WarnFormat("PlaylistPlayer: Invalid index argument passed to PlayTemplate: \"{0}\". Using 0.", statement.Args[1]);
                }
            }

            int expectedIndex;
            ScheduledFormatTemplate template = _player.FindScheduledTemplate(
                name, index, out expectedIndex);
            if (template == null)
            {
                Logging.Logger.WarnFormat(
                    "PlaylistPlayer: No template found with the name: \"{0}\". Ignoring PlayTemplate script.",
                    name);
                return false;
            }

            // A mismatch between the requested and the found index is only logged; playback still
            // goes ahead with the template that was found.
            if (index != expectedIndex)
            {
                Logging.Logger.WarnFormat(
                    "PlaylistPlayer: Invalid index argument passed to PlayTemplate: \"{0}\".",
                    statement.Args[1]);
            }

            Guid globalId;
            // This overwrites index with the value derived from the scheduled template, so the
            // ContentAddress uses the schedule's index rather than the script's number.
            ScheduledContent.FromScheduledIdToGlobalId(
                _player.Playlist.ScheduledFormatTemplates, template.UniqueId, out globalId, out index);

            _player.PlaySpecificTemplate(new ContentAddress(globalId) { TemplateIndex = index }, _reason);
            return true;
        }

        /// <summary>
        /// Looks for the app in two places: first among the apps scheduled in the player's
        /// playlist, then through the typed context, which must also map the app to a scheduled
        /// template in this playlist before it can be played.
        /// </summary>
        private bool ExecutePlayApp(ScriptStatement statement)
        {
            if (!(statement.ArgCountEquals(1) || statement.ArgCountEquals(2)))
            {
                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to PlayApp");
                return false;
            }

            string name = statement.Args[0];
            int index = 0;
            if (statement.ArgCountEquals(2))
            {
                if (!int.TryParse(statement.Args[1], out index))
                {
                    Logging.Logger.Warn("Invalid index argument passed to PlayApp: \"" + statement.Args[1] + "\". Using 0.");
                }
            }

            int expectedIndex;
            var app = _player.FindScheduledApp(name, index, out expectedIndex);
            // In this branch the address is built from the app's own unique id, and the parsed
            // script index is used without conversion.
            if (app != null)
            {
                //app is in playlist
                var appId = app.App.UniqueId;
                _player.PlaySpecificTemplate(new ContentAddress(appId) { TemplateIndex = index }, _reason);
            }
            else
            {
                //app is not in playlist, we should get it from store
                var appId = _player.TypedContext.FindScheduledApp(name, index, out expectedIndex);
                // An empty Guid is how the context lookup reports that no app matched the name.
                if (appId == Guid.Empty)
                {
                    Logging.Logger.Warn("No app found with the name: \"" + name + "\". Ignoring PlayApp command.");
                    return false;
                }

                if (index != expectedIndex)
                {
                    Logging.Logger.Warn("Invalid index argument passed to PlayApp: \"" + statement.Args[1] + "\".");
                }

                // The app id alone cannot be played here; it must first be matched to a scheduled
                // template in the current playlist.
                var appSch = _player.TypedContext.FindScheduledTemplateForScheduledApp(appId, _player.Playlist);
                if (appSch == null)
                {
                    Logging.Logger.Error("PlayApp: FindScheduledApp returned " + appId + " but this ID wasn't found in scheduled template collection.");
                    return false;
                }

                Guid globalId;
                // As in PlayTemplate, index is replaced by the value derived from the scheduled
                // entry before the address is built.
                ScheduledContent.FromScheduledIdToGlobalId(
                    _player.Playlist.ScheduledFormatTemplates, appSch.UniqueId, out globalId, out index);
                _player.PlaySpecificTemplate(new ContentAddress(globalId) { TemplateIndex = index }, _reason);
            }
            return true;
        }

        /// <summary>
        /// The first argument selects the direction, compared case-insensitively; the remaining
        /// arguments are passed to ParseCanWrap with true as the default, which decides whether
        /// moving past either end wraps around.
        /// </summary>
        private bool ExecuteSeek(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(0))
            {
                Logging.Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to Seek.");
                return false;
            }

            string seekMethod = statement.Args[0];
            bool canWrap = ScriptHandler.ParseCanWrap(statement.Args, defaultValue: true);
            switch (seekMethod.ToLowerInvariant())
            {
                // "first" restarts the playlist and ignores the wrap setting.
                case "first":
                    _player.Restart(_reason);
                    return true;

                // The three aliases for each direction are equivalent, so "Back", "prev" and "REW"
                // all rewind.
                case "prev":
                case "back":
                case "rew":
                    _player.Rewind(canWrap, _reason);
                    return true;

                case "next":
                case "forth":
                case "ff":
                    _player.Advance(canWrap, _reason);
                    return true;

                default:
                    Logging.Logger.WarnFormat("PlaylistPlayer: Didn't understand Seek argument \"{0}\". Ignoring request.", seekMethod);
                    return false;
            } // switch (seekMethod)
        }

        /// <summary>
        /// Needs a key plus at least one value. Example: ["visits", "3", "lobby"] sets Key "visits"
        /// and passes "3" and "lobby" to SetValues; the object is then written as one JSON line to
        /// the report-data logger.
        /// </summary>
        private bool LogReportData(string[] args)
        {
            if (args == null || args.Length < 2)
            {
                Logging.Logger.Error("Incorrect number of arguments passed to LogReportData.");
                return false;
            }

            try
            {
                var reportData = new LoggedReportData()
                {
                    Key = args[0]
                };

                reportData.SetValues(args.Skip(1));

                // Serialization uses the options defined on LoggedReportData so every entry has
                // the same JSON shape.
                Logging.ReportDataLogger.Info(JsonSerializer.Serialize(reportData, LoggedReportData.JsonSserializerOptions));
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error while logging report data.", ex);
                return false;
            }
        }

        /// <summary>
        /// Each argument is a name=value pair whose name is matched case-insensitively; the order
        /// does not matter and arguments with unknown names are ignored.
        /// </summary>
        private bool SendMail(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                Logging.Logger.Error("Incorrect number of arguments passed to SendMail.");
                return false;
            }

            try
            {
                string to = string.Empty;
                string cc = string.Empty;
                string bcc = string.Empty;
                string subject = string.Empty;
                string from = string.Empty;
                string body = string.Empty;
                string host = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                string enableSslVar = string.Empty;
                string portVar = string.Empty;

                // When a name appears more than once, the last occurrence wins. Only the text
                // before the first '=' is matched, so "body=a=b" gives the body "a=b".
                foreach (string arg in args)
                {
                    if (arg.StartsWith("to=", StringComparison.OrdinalIgnoreCase))
                    {
                        to = arg.Substring("to=".Length);
                    }
                    else if (arg.StartsWith("cc=", StringComparison.OrdinalIgnoreCase))
                    {
                        cc = arg.Substring("cc=".Length);
                    }
                    else if (arg.StartsWith("bcc=", StringComparison.OrdinalIgnoreCase))
                    {
                        bcc = arg.Substring("bcc=".Length);
                    }
                    else if (arg.StartsWith("subject=", StringComparison.OrdinalIgnoreCase))
                    {
                        subject = arg.Substring("subject=".Length);
                    }
                    else if (arg.StartsWith("from=", StringComparison.OrdinalIgnoreCase))
                    {
                        from = arg.Substring("from=".Length);
                    }
                    else if (arg.StartsWith("body=", StringComparison.OrdinalIgnoreCase))
                    {
                        body = arg.Substring("body=".Length);
                    }
                    else if (arg.StartsWith("host=", StringComparison.OrdinalIgnoreCase))
                    {
                        host = arg.Substring("host=".Length);
                    }
                    else if (arg.StartsWith("username=", StringComparison.OrdinalIgnoreCase))
                    {
                        username = arg.Substring("username=".Length);
                    }
                    else if (arg.StartsWith("password=", StringComparison.OrdinalIgnoreCase))
                    {
                        password = arg.Substring("password=".Length);
                    }
                    else if (arg.StartsWith("enableSsl=", StringComparison.OrdinalIgnoreCase))
                    {
                        enableSslVar = arg.Substring("enableSsl=".Length);
                    }
                    else if (arg.StartsWith("port=", StringComparison.OrdinalIgnoreCase))
                    {
                        portVar = arg.Substring("port=".Length);
                    }
                }

                // Only To and From are required; the other fields stay empty strings when not
                // supplied.
                if (string.IsNullOrWhiteSpace(to))
                {
                    Logging.Logger.Warn("Player.SendMail: \"To\" field not specified.");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(from))
                {
                    Logging.Logger.Warn("Player.SendMail: \"From\" field not specified.");
                    return false;
                }

                var message = new SmtpMessage(from, to, cc, bcc, subject, body);
                var smtpService = new SmtpEmailSender();
                int? port = null;
                bool? enableSsl = null;

                // A port that does not parse as an int becomes null, the same as leaving it out.
                if (!string.IsNullOrWhiteSpace(portVar))
                {
                    port = int.TryParse(portVar, out int portTemp) ? portTemp : null;
                }

                if (!string.IsNullOrWhiteSpace(enableSslVar))
                {
                    // bool.TryParse accepts "true" or "false" in any case; other text becomes
                    // null.
                    enableSsl = bool.TryParse(enableSslVar, out bool enableSslTemp) ? enableSslTemp : null;
                }

                // The returned task is not awaited, so true means sending was started; exceptions
                // this catch block sees are those thrown before the call returns.
                smtpService.SendMailAsync(message, host, port, enableSsl, username, password);

                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error while sending mail.", ex);
                return false;
            }
        }
    }
}
