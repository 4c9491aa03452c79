/*
 * Generic base for command executors that holds the main task and a typed command. Execute logs
 * the command, runs the subclass's ExecuteInternal, turns any exception into a failure result, and
 * then cleans deployment configurations and settings. Parameter helpers parse string attributes
 * into dates, time spans, time windows, booleans, integers and doubles. Each throws
 * ArgumentException when a value is missing or unparseable, so Execute records a failure.
 * TargetProfiles and DeploymentSettingsForCommand work out which profiles or channel settings a
 * command acts on, from its Profile and TargetChannelId.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.ContentPlayerTasks.Commands;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal abstract class CommandExecutor<T>: ICommandExecutor where T : PlayerCommand {
        public CommandExecutor(MainTask mainTask, T command) {
            // Both arguments are required and null throws at once, so later members do not
            // re-check MainTask or Command.
            MainTask = mainTask ?? throw new System.ArgumentNullException(nameof(mainTask));
            Command = command ?? throw new System.ArgumentNullException(nameof(command));
        }

        protected MainTask MainTask { get; }
        protected T Command { get; }
        /// <summary>
        /// These shortcuts read through MainTask on every access and cache nothing, so they reflect
        /// its current state.
        /// </summary>
        protected DeviceSettings DeviceSettings => MainTask.DeviceSettings;
        protected PlayerProfile ProfileFor(string profileName) => MainTask.ProfileFor(profileName);
        protected ProfileSettings ProfileSettingsFor(string profileName) => MainTask.ProfileSettingsFor(profileName);
        protected ProfileStatus ProfileStatusFor(string profileName) => MainTask.ProfileStatusFor(profileName);
        protected IEnumerable<KeyValuePair<string, PlayerProfile>> AllProfiles => MainTask.AllProfiles;
        protected IEnumerable<KeyValuePair<string, PlayerProfile>> MatchProfile(string expr) => MainTask.MatchProfile(expr);
        protected DeploymentConfigurationManager DeploymentConfigurationManager => MainTask.DeploymentConfigurationManager;
        protected ServiceDeploymentManager DeploymentManager => MainTask.DeploymentManager;
        protected IDisplayControl DisplayControl => MainTask.DisplayControl;

        /// <summary>
        /// Indicates whether this command should be executed asynchronously.
        /// </summary>
        public virtual bool IsAsync { get { return false; } }

        /// <summary>
        /// Executes the command, returning an indication of the results.
        /// </summary>
        public CommandExecutionResult Execute() {
            CommandExecutionResult result;

            // No exception from ExecuteInternal leaves Execute: it is logged with the command and
            // returned as a failure result.
            try {
                Logging.Logger.Info($"Executing command: {Command}");
                ExecuteInternal();
                result = CommandExecutionResult.CreateSuccess();
            } catch (System.Exception ex) {
                Logging.Logger.Warn($"Failed to process command \"{Command}\".", ex);
                result = CommandExecutionResult.CreateFailure(ex);
            }

            // This cleanup sits outside the try, so it runs after success and failure alike, for
            // every profile ("*"), and notifies both cloud and player.
            DeploymentManager.CleanAllConfigurations();
            MainTask.CleanSettings(
                wantCleanDevice: true,
                wantCleanProfile: true,
                profileName: "*",
                notifyCloud: true,
                notifyPlayer: true
            );

            return result;
        }

        /// <summary>
        /// Selection order: a non-empty Profile wins and goes to MatchProfile. Otherwise a
        /// non-empty TargetChannelId picks profiles by the channel of their active deployment
        /// configuration. With neither, the "(default)" profile is matched.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, PlayerProfile>> TargetProfiles {
            get {
                System.Text.RegularExpressions.Regex regex;

                if (!string.IsNullOrEmpty(Profile))
                    return MatchProfile(Profile);
                else if (!string.IsNullOrEmpty(TargetChannelId)) {
                    string expr = TargetChannelId;

                    // A lone "*" returns every profile without consulting any configuration.
                    if (expr == "*")
                        return AllProfiles;

                    // Any other ID containing '*' is used as a case-insensitive regular expression
                    // exactly as written, and IsMatch is not anchored. For example, "abc*" matches
                    // channel "xabz" because it contains "ab". IDs without '*' are compared with
                    // Paths.AreChannelIdsEqual instead.
                    regex = expr.Contains('*')
                        ? new System.Text.RegularExpressions.Regex(
                            expr, System.Text.RegularExpressions.RegexOptions.IgnoreCase
                        )
                        : null;

                    // Where is deferred, so the configuration lookup for each profile runs only
                    // when the caller enumerates the result.
                    return AllProfiles.Where(kv => {
                        PlayerProfile profile = kv.Value;
                        // The profile's ChannelOverride chooses the active configuration, and a
                        // profile with no active configuration never matches.
                        DeploymentConfiguration config = DeploymentConfigurationManager.ActiveDeploymentConfiguration(
                            profile.Settings.ChannelOverride
                        );

                        if (config != null) {
                            if (regex == null) {
                                return Paths.AreChannelIdsEqual(config.ChannelId, expr);
                            } else {
                                return regex.IsMatch(config.ChannelId);
                            }
                        } else {
                            return false;
                        }
                    });
                } else {
                    return MatchProfile("(default)");
                }
            }
        }

        /// <summary>
        /// Describes the same selection branch TargetProfiles took, for example: no profile
        /// matching channel ID "abc".
        /// </summary>
        protected string MatchFailedText {
            get {
                string rslt = "no profile matching ";

                if (!string.IsNullOrEmpty(Profile))
                    rslt += "profile \"" + Profile + "\"";
                else if (!string.IsNullOrEmpty(TargetChannelId))
                    rslt += "channel ID \"" + TargetChannelId + "\"";
                else
                    rslt += "default profile";

                return rslt;
            }
        }

        protected string CommandName { get { return PlayerCommand.GetCommandName(Command); } }
        protected string Profile { get { return Command.Profile; } }
        protected string TargetChannelId { get { return Command.TargetChannelId; } }

        /// <summary>
        /// Subclasses do their work here; any exception they throw becomes the failure result
        /// returned by Execute.
        /// </summary>
        protected abstract void ExecuteInternal();

        protected bool ParameterExists(string key) {
            return Command.Attributes.ContainsKey(key);
        }

        protected bool TryGetParameterValue(string key, out string result) {
            return Command.Attributes.TryGetValue(key, out result);
        }

        /// <summary>
        /// A missing key throws ArgumentException, so subclasses that treat a parameter as optional
        /// check ParameterExists or TryGetParameterValue first.
        /// </summary>
        protected string ParameterValue(string key) {
            string result;

            if (!TryGetParameterValue(key, out result))
                throw new System.ArgumentException($"Attributes did not contain {key}.");

            return result;
        }

        protected System.DateTime DateTimeParameterValue(string key) {
            string text = ParameterValue(key);
            System.DateTime d;

            // An unparseable value throws through ThrowExceptionForInvalidCommandParameter, so the
            // default d is never returned. The same pattern holds for the time span, boolean,
            // integer and double helpers.
            if (!System.DateTime.TryParse(text, out d))
                ThrowExceptionForInvalidCommandParameter(key, text);

            return d;
        }

        protected System.TimeSpan TimeSpanParameterValue(string key) {
            string text = ParameterValue(key);
            System.TimeSpan s;

            if (!System.TimeSpan.TryParse(text, out s))
                ThrowExceptionForInvalidCommandParameter(key, text);

            return s;
        }

        /// <summary>
        /// Windows are separated by '|' and each is "from,to". For example,
        /// "08:00,12:00|13:00,17:00" yields two windows. Empty segments are dropped, so "a,b||"
        /// parses as one window and an empty value gives an empty array.
        /// </summary>
        protected TimeWindow[] TimeWindowListParameterValue(string key) {
            string text = ParameterValue(key);
            string subsep = ",", sep = "|";
            string[] subitems = text.Split(new string[] { sep }, System.StringSplitOptions.RemoveEmptyEntries);
            TimeWindow[] result = new TimeWindow[subitems.Length];
            int i;

            for (i = 0; i < subitems.Length; i++) {
                string[] bits = subitems[i].Split(new string[] { subsep }, System.StringSplitOptions.RemoveEmptyEntries);

                // Each segment needs exactly two non-empty parts that parse as DateTime. Any bad
                // segment rejects the whole list, and the error quotes the full text.
                if (bits.Length != 2) {
                    ThrowExceptionForInvalidCommandParameter(key, text);
                }

                System.DateTime a, b;

                if (!System.DateTime.TryParse(bits[0], out a))
                    ThrowExceptionForInvalidCommandParameter(key, text);

                if (!System.DateTime.TryParse(bits[1], out b))
                    ThrowExceptionForInvalidCommandParameter(key, text);

                result[i] = new ContentManager.DataModel.TimeWindow { FromTime = a, ToTime = b };
            }

            return result;
        }

        protected bool BooleanParameterValue(string key) {
            string text = ParameterValue(key);
            bool flag;

            // bool.TryParse accepts only "true" or "false", ignoring case, so values such as "1"
            // or "yes" fail.
            if (!bool.TryParse(text, out flag))
                ThrowExceptionForInvalidCommandParameter(key, text);

            return flag;
        }

        /// <summary>
        /// Returns defaultValue both when the key is missing and when the value is not a boolean,
        /// because both paths throw ArgumentException.
        /// </summary>
        protected bool BooleanParameterValue(string key, bool defaultValue) {
            try {
                return BooleanParameterValue(key);
            } catch (System.ArgumentException) {
                return defaultValue;
            }
        }

        protected int IntegerParameterValue(string key) {
            string text = ParameterValue(key);
            int i;

            if (!int.TryParse(text, out i))
                ThrowExceptionForInvalidCommandParameter(key, text);

            return i;
        }

        protected double DoubleParameterValue(string key) {
            string text = ParameterValue(key);
            double d;

            if (!double.TryParse(text, out d))
                ThrowExceptionForInvalidCommandParameter(key, text);

            return d;
        }

        /// <summary>
        /// Always throws, with a message that starts with the command name and quotes the raw
        /// parameter text.
        /// </summary>
        protected void ThrowExceptionForInvalidCommandParameter(string key, string parameterText) {
            throw new System.ArgumentException($"{CommandName}: Did not understand {key} value \"{parameterText}\".");
        }

        /// <summary>
        /// Never returns null: a channel ID with no configuration, or a configuration without
        /// Settings, throws ArgumentException. Subclasses assign properties on the returned
        /// settings object.
        /// </summary>
        protected DeploymentSettings DeploymentSettingsForCommand {
            get {
                DeploymentSettings settings = null;
                string channelId = TargetChannelId;
                DeploymentConfiguration config = DeploymentConfigurationManager.FindConfiguration(channelId);

                if (config == null) {
                    throw new System.ArgumentException($"{CommandName}: no channel matching id \"{channelId}\".");
                }

                if (config.Settings == null) {
                    throw new System.ArgumentException($"{CommandName}: no settings for channel id \"{channelId}\".");
                }

                settings = config.Settings;

                return settings;
            }
        }
    }
}
