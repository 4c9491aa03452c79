/*
 * Base for player command executors: a subclass supplies ExecuteInternal, and Execute wraps it
 * with logging, turns any exception into a failure result, then runs a configuration and settings
 * cleanup. The class also resolves which profiles a command targets, from its Profile, then its
 * TargetChannelId, then the default profile, and offers typed parameter readers over the command's
 * Attributes dictionary. The readers and the deployment settings lookup report bad input by
 * throwing ArgumentException, which Execute catches like any other exception.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZALVATRO.DeviceManagement;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ContentPlayerService.Commands
{
    internal abstract class CommandExecutor<T> : ICommandExecutor where T : PlayerCommand
    {
        public CommandExecutor(ServiceMain service, T command)
        {
            // Both arguments are required; a null throws ArgumentNullException before any member
            // can use them.
            this.Service = service ?? throw new ArgumentNullException("service");
            this.Command = command ?? throw new ArgumentNullException("command");
        }

        protected ServiceMain Service { get; }
        protected T Command { get; }
        protected DeviceSettings DeviceSettings => Service.DeviceSettings;

        protected PlayerProfile ProfileFor(string profileName)
        {
            return Service.ProfileFor(profileName);
        }

        protected ProfileSettings ProfileSettingsFor(string profileName)
        {
            return Service.ProfileSettingsFor(profileName);
        }

        protected ProfileStatus ProfileStatusFor(string profileName)
        {
            return Service.ProfileStatusFor(profileName);
        }

        protected IEnumerable<KeyValuePair<String, PlayerProfile>> AllProfiles { get => Service.AllProfiles; }

        protected IEnumerable<KeyValuePair<String, PlayerProfile>> MatchProfile(string expr)
        {
            return Service.MatchProfile(expr);
        }

        protected DeploymentConfigurationManager DeploymentConfigurationManager => Service.DeploymentConfigurationManager;

        protected ServiceDeploymentManager DeploymentManager => Service.DeploymentManager;

        protected IDisplayControl DisplayControl => Service.DisplayControl;

        /// <summary>
        /// Runs a command asynchronously
        /// </summary>
        public virtual bool IsAsync => false;

        public CommandExecutionResult Execute()
        {
            CommandExecutionResult result;
            // Any exception from ExecuteInternal, including the ArgumentException thrown by the
            // parameter helpers, is logged as a warning and returned as a failure instead of
            // propagating.
            try
            {
                Logger.Info(string.Format("Executing command: {0}", Command));
                ExecuteInternal();
                result = CommandExecutionResult.CreateSuccess();
            }
            catch (Exception ex) // BugZalvaTroCMS-1279  Player offline after CheckDeployment command is received. Handle unexpected exception
            {
                Logger.Warn(String.Format("Failed to process command \"{0}\".", Command), ex);
                result = CommandExecutionResult.CreateFailure(ex);
            }

            // BugZalvaTroCMS-1609 Player: Always clean unused DeploymentData and force reload content on Execute-Service-Command
            DeploymentManager.CleanAllConfigurations(forceLoadContent: true);
            // The cleanup runs after both success and failure; it sits outside the try, so an
            // exception here leaves Execute instead of becoming a failure result.
            Service.CleanSettings(true, true, "*", true, true);

            return result;
        }

        protected abstract void ExecuteInternal();

        /// <summary>
        /// Resolves target profiles in order: Profile, then TargetChannelId, then the default
        /// profile. A channel search that finds nothing returns null rather than an empty sequence,
        /// so callers need a null check; MatchFailedText describes the same order for the log.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, PlayerProfile>> TargetProfiles
        {
            get
            {
                // Profile takes precidence over channel id.
                if (!String.IsNullOrEmpty(this.Profile))
                {
                    return MatchProfile(this.Profile);
                }

                // Channel id next, by comparing configuration by channel id
                if (!string.IsNullOrEmpty(this.TargetChannelId))
                {
                    string expression = this.TargetChannelId;

                    // BugZalvaTroCMS-1015 MultiDisplay Wall without default screen
                    if (expression == "*")
                    {
                        // A bare "*" selects every profile without checking channels, and yields
                        // null when there are none.
                        return AllProfiles.Any() ? AllProfiles : null;
                    }

                    // Any other id containing '*' is used as a case-insensitive regular
                    // expression, not a glob, and matches anywhere in the channel id: "Lobby*"
                    // means "Lobb" plus zero or more "y", so "MainLobbyA" matches.
                    bool isWildcard = expression.Contains('*');
                    Regex regex = isWildcard ? new Regex(expression, RegexOptions.IgnoreCase) : null;

                    var profiles = AllProfiles.Where(kv =>
                    {
                        var profile = kv.Value;

                        // Compare the channel id of the active configuration and the target channel id
                        var config = DeploymentConfigurationManager.ActiveDeploymentConfiguration(profile.Settings.ChannelOverride);
                        if (config != null)
                        {
                            if (regex == null)
                            {
                                // Without a wildcard the comparison goes through
                                // Paths.AreChannelIdsEqual rather than plain string equality.
                                return Paths.AreChannelIdsEqual(config.ChannelId, expression);
                            }
                            return regex.IsMatch(config.ChannelId);
                        }

                        return false;
                    }
                    );

                    // The Where is lazy: Any() runs the filter once here, and the returned
                    // sequence runs it again each time a caller enumerates it.
                    if (!profiles.Any())
                    {
                        profiles = null;
                    }

                    return profiles;
                }

                // Also reached when TargetChannelId is an empty string, since both checks above
                // use IsNullOrEmpty.
                return MatchProfile("(default)"); // Fallback to default profile
            }
        }

        protected string MatchFailedText
        {
            get
            {
                // Log why no match
                string reason = "no profile matching ";
                // Follows the same precedence as TargetProfiles; for example, no Profile and
                // channel "abc" gives: no profile matching channel ID "abc".
                if (!String.IsNullOrEmpty(Profile))
                {
                    reason += "profile \"" + Profile + "\"";
                }
                else
                {
                    if (!String.IsNullOrEmpty(TargetChannelId))
                    {
                        reason += "channel ID \"" + TargetChannelId + "\"";
                    }
                    else
                    {
                        reason += "default profile";
                    }
                }
                return reason;
            }
        }

        protected string CommandName
        {
            get { return PlayerCommand.GetCommandName(Command); }
        }

        protected string Profile
        {
            get { return Command.Profile; }
        }

        protected string TargetChannelId
        {
            get { return Command.TargetChannelId; }
        }

        protected bool ParameterExists(string key)
        {
            return Command.Attributes.ContainsKey(key);
        }

        protected bool TryGetParameterValue(string key, out string result)
        {
            return Command.Attributes.TryGetValue(key, out result);
        }

        /// <summary>
        /// Throws ArgumentException when the key is absent; the typed readers below all build on
        /// this, so a missing key fails them the same way.
        /// </summary>
        protected string ParameterValue(string key)
        {
            string value;
            if (!TryGetParameterValue(key, out value))
            {
                throw new System.ArgumentException("Attributes did not contain " + key + ".");
            }
            return value;
        }

        protected DateTime DateTimeParameterValue(string key)
        {
            string valueText = ParameterValue(key);

            DateTime result;
            // Parsing uses the current culture; a value that does not parse throws through
            // ThrowExceptionForInvalidCommandParameter, so the return is only reached with a
            // parsed value.
            if (!DateTime.TryParse(valueText, out result))
            {
                ThrowExceptionForInvalidCommandParameter(key, valueText);
            }
            return result;
        }

        protected TimeSpan TimeSpanParameterValue(string key)
        {
            string valueText = ParameterValue(key);

            TimeSpan result;
            if (!TimeSpan.TryParse(valueText, out result))
            {
                ThrowExceptionForInvalidCommandParameter(key, valueText);
            }
            return result;
        }

        //BugZalvaTroCMS-2309
        protected TimeWindow[] TimeWindowListParameterValue(string key)
        {
            string valueText = ParameterValue(key);

            string timePairDelimiter = ",";
            string timeListDelimiter = "|";

            // Windows are separated by "|" and each holds "from,to"; empty entries are dropped, so
            // "08:00,12:00||13:00,17:00" yields two windows and an empty value yields an empty
            // array.
            string[] timePairList = valueText.Split(new string[] { timeListDelimiter }, StringSplitOptions.RemoveEmptyEntries);

            TimeWindow[] timeWindowArray = new TimeWindow[timePairList.Length];
            for (int ndx = 0; ndx < timePairList.Length; ndx++)
            {
                string[] timePair = timePairList[ndx].Split(new string[] { timePairDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                // A window with one or three parts rejects the whole parameter, quoting the full
                // text in the message.
                if (timePair.Length != 2)
                {
                    ThrowExceptionForInvalidCommandParameter(key, valueText);
                }

                DateTime from;
                // A time-only value such as "08:00" parses to that time on the current date.
                if (!DateTime.TryParse(timePair[0], out from))
                {
                    ThrowExceptionForInvalidCommandParameter(key, valueText);
                }

                DateTime to;
                if (!DateTime.TryParse(timePair[1], out to))
                {
                    ThrowExceptionForInvalidCommandParameter(key, valueText);
                }
                timeWindowArray[ndx] = new TimeWindow() { FromTime = from, ToTime = to };
            }

            return timeWindowArray;
        }

        protected bool BooleanParameterValue(string key)
        {
            string valueText = ParameterValue(key);

            bool result;
            // bool.TryParse accepts only "true" or "false", ignoring case and surrounding white
            // space; "1" or "yes" is rejected.
            if (!bool.TryParse(valueText, out result))
            {
                ThrowExceptionForInvalidCommandParameter(key, valueText);
            }
            return result;
        }

        protected bool BooleanParameterValue(string key, bool defaultValue)
        {
            try
            {
                // Catching ArgumentException means a missing key and an unparsable value both
                // return defaultValue.
                return BooleanParameterValue(key);
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        protected int IntegerParameterValue(String key)
        {
            string valueText = ParameterValue(key);

            int result;
            if (!int.TryParse(valueText, out result))
            {
                ThrowExceptionForInvalidCommandParameter(key, valueText);
            }
            return result;
        }

        protected double DoubleParameterValue(String key)
        {
            string valueText = ParameterValue(key);

            double result;
            // Uses current-culture number formats, so the accepted decimal separator depends on
            // the service's culture.
            if (!double.TryParse(valueText, out result))
            {
                ThrowExceptionForInvalidCommandParameter(key, valueText);
            }
            return result;
        }

        protected void ThrowExceptionForInvalidCommandParameter(string key, string parameterText)
        {
            // Always throws; callers rely on this to skip their return on a bad value, and the
            // message names the command, key and raw text.
            throw new ArgumentException(this.CommandName + ": Did not understand " + key + " value \"" + parameterText + "\".");
        }

        /// <summary>
        /// Never returns null: a channel id with no configuration, or a configuration without
        /// settings, throws ArgumentException naming the channel.
        /// </summary>
        protected DeploymentSettings DeploymentSettingsForCommand
        {
            get
            {
                DeploymentSettings result = null;

                string channelId = TargetChannelId;
                // The lookup key is TargetChannelId alone; Profile plays no part here.
                DeploymentConfiguration config = DeploymentConfigurationManager.FindConfiguration(channelId);

                if (config == null)
                {
                    throw new ArgumentException(
                        CommandName +
                        ": no channel matching id \"" + channelId + "\".");
                }

                if (config.Settings == null)
                {
                    throw new ArgumentException(
                        CommandName +
                        ": no settings for channel id \"" + channelId + "\".");
                }
                result = config.Settings;

                return result;
            }
        }
    }
}
