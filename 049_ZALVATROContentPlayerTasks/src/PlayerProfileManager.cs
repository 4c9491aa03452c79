using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Extends the data-model "profile manager" with a few methods useful to this player task.
    /// </summary>
    internal class PlayerProfileManager
    {
        /// <summary>
        /// Used to control concurrency to protect this entire object.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Maps profile names to profile data.
        /// </summary>
        private readonly Dictionary<string, PlayerProfile> _profiles = new Dictionary<string, PlayerProfile>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PlayerProfileManager()
        {
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Fires when the channel is about to change. Subscriber can cancel if the channel should not be changed for some reason.
        /// </summary>
        public event EventHandler<ChannelRequestedEventArgs> ChannelRequested;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Event arguments for <see cref="ChannelRequested"/>
        /// </summary>
        public class ChannelRequestedEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="channelOverride">The new layout that will be applied to the player if notification is not cancelled.</param>
            public ChannelRequestedEventArgs(ChannelOverride channelOverride)
            {
                // Cancel starts false, so with no subscribers, or subscribers that ignore it, the
                // request is accepted.
                ChannelOverride = channelOverride;
                Cancel = false;
            }

            /// <summary>
            /// The new layout that will be applied to the player if notification is not cancelled.
            /// </summary>
            public ChannelOverride ChannelOverride { get; }

            /// <summary>
            /// Whether the request should be cancelled.
            /// </summary>
            public bool Cancel { get; set; }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Raises the <see cref="ChannelRequested"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnChannelRequested(ChannelRequestedEventArgs e)
        {
            // Subscribers run synchronously on the caller's thread, and the caller reads Cancel
            // only after all of them return. If several subscribers set Cancel, the last write
            // wins.
            ChannelRequested?.Invoke(this, e);
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Requests a layout change to the named layout.
        /// </summary>
        private bool RequestChannel(ChannelOverride channelOverride)
        {
            var args = new ChannelRequestedEventArgs(channelOverride);
            OnChannelRequested(args);
            return !args.Cancel;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the default profile. It will be created if it doesn't already exist.
        /// </summary>
        public PlayerProfile DefaultProfile => GetOrCreateProfile("(default)");

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the profile with the given name, or null if it doesn't exist. Pass null for the default profile.
        /// </summary>
        public PlayerProfile ProfileFor(string profileName)
        {
            // Lookups and creation both normalise the name the same way, so null and differently
            // written names map to the same dictionary key.
            profileName = Paths.MassageProfileName(profileName);
            lock (_lock)
            {
                _profiles.TryGetValue(profileName, out var ret);
                return ret;
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the settings of the default profile. Will be non-null.
        /// </summary>
        public ProfileSettings DefaultSettings => DefaultProfile.Settings;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the settings of the profile with the given name, or null if it doesn't exist. The default profile always
        /// exists. Pass null for the default profile.
        /// </summary>
        public ProfileSettings SettingsFor(string profileName)
        {
            return ProfileFor(profileName)?.Settings;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the status of the default profile. Will be non-null.
        /// </summary>
        public ProfileStatus DefaultStatus => DefaultProfile.Status;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the status object of the profile with the given name, or null if it doesn't exist. The default profile always exists.
        /// Pass null for the default profile.
        /// </summary>
        public ProfileStatus StatusFor(string profileName)
        {
            return ProfileFor(profileName)?.Status;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Private helper. Gets the profile with the given name, creating it if it doesn't already exist.
        /// </summary>
        private PlayerProfile GetOrCreateProfile(string profileName)
        {
            profileName = Paths.MassageProfileName(profileName);
            PlayerProfile ret;
            // The check and the insert happen under one lock, so two threads asking for the same
            // new name get the same instance rather than two.
            lock (_lock)
            {
                if (!_profiles.TryGetValue(profileName, out ret))
                {
                    _profiles[profileName] = ret = new PlayerProfile();
                }
            }
            return ret;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Explicitly sets the settings and status of the named profile (default profile if null). This will create the profile if it doesn't already exist.
        /// If an override is accepted, then it will also change the layout. Routine designed for MQTT.
        /// </summary>
        /// <param name="didOverride">true if we accepted the override and changed the active layout.</param>
        public void SetProfile(string profileName, ProfileSettings newSettings, ProfileStatus newStatus, bool inheritDirty, out bool didOverride)
        {
            var profile = GetOrCreateProfile(profileName);

            // Assign status first, in case we want to set WhenActiveChannelChanged:
            if(newStatus != null)
            {
                // The status is assigned before the settings because the override branch below
                // writes WhenActiveChannelChanged and ActiveChannelId. Reversing the order would
                // let newStatus overwrite those values.
                if (inheritDirty)
                {
                    profile.Status.AssignAndInheritDirty(newStatus);
                }
                else
                {
                    profile.Status.Assign(newStatus);
                }
            }

            // Set the settings next, in case we overwrite channel override with our own:
            if(newSettings != null)
            {
                var oldOverride = profile.Settings.ChannelOverride;
                // Subscribers are only asked when the channel ID or its variables actually differ.
                // The && short-circuit means no event fires for an unchanged override.
                didOverride = DoesOverrideCauseConfigurationChange(oldOverride, newSettings.ChannelOverride) &&
                    RequestChannel(newSettings.ChannelOverride);
                
                if (inheritDirty)
                {
                    profile.Settings.AssignAndInheritDirty(newSettings);
                }
                else
                {
                    profile.Settings.Assign(newSettings);
                }

                // The settings assign above has already copied newSettings.ChannelOverride. It is
                // kept only when accepted; on refusal or no change the old override is restored.
                if (didOverride)
                {
                    profile.Status.WhenActiveChannelChanged = DateTime.Now;
                    profile.Status.ActiveChannelId = newSettings.ChannelOverride?.ChannelId;
                }
                else
                {
                    // If we didn't override, set it back to the old value:
                    profile.Settings.ChannelOverride = oldOverride;
                }
            }
            else
            {
                didOverride = false;
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Private helper, for internal use only. Write the status and settings to file if and only if they are dirty.
        /// Returns what was dirty.
        /// </summary>
        private PlayerProfileCleanResult WriteIfDirty(string profileName, PlayerProfile profile, bool updateTimestamp)
        {
            var dirtySettings = profile.Settings.DirtyState();
            // A missing status file counts as dirty, so a profile that has never been saved gets
            // its status written on the first clean.
            bool wasStatusDirty = profile.Status.IsDirty || !File.Exists(Paths.ProfileStatusPath(profileName));
            // Any dirty part gets a fresh timestamp. That also makes the status dirty, so with
            // updateTimestamp set, dirty settings alone still cause the status to be written.
            if (updateTimestamp && (dirtySettings.Any() || wasStatusDirty))
            {
                profile.Status.WhenUpdated = DateTime.UtcNow;
                wasStatusDirty = true;
            }
            // Settings and status are written separately. A failure in one is logged inside its
            // writer and does not stop the other.
            if (dirtySettings.Any())
                WriteSettingsToFile(profileName);
            if (wasStatusDirty)
                WriteStatusToFile(profileName);
            return new PlayerProfileCleanResult(profileName, dirtySettings, wasStatusDirty);
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Updates the timestamps of profile(s) where the channel ID is used. This is called after a document tells us its timestamp.
        /// If there are no profiles found with this content, this does nothing.
        /// </summary>
        public void UpdateTimestampForChannelId(string channelId)
        {
            KeyValuePair<string, PlayerProfile> kv;
            lock (_lock)
            {
                // Only the first profile using this channel is touched, even if several profiles
                // override to the same channel. A default KeyValuePair has a null Key, which means
                // none was found.
                kv = _profiles.FirstOrDefault(x => x.Value.Settings.ChannelOverride != null &&
                    x.Value.Settings.ChannelOverride.ChannelId == channelId);
            }
            if (!string.IsNullOrWhiteSpace(kv.Key))
            {
                // The timestamp is set before WriteIfDirty, so the status becomes dirty and is
                // written even though updateTimestamp is false.
                kv.Value.Status.WhenUpdated = DateTime.UtcNow;
                WriteIfDirty(kv.Key, kv.Value, false);
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Cleans the named profile. This will write the settings and status to file if necessary (indicating dirty state).
        /// Returns the settings properties where the value is different since the last read or write.
        /// </summary>
        /// <returns>The clean result, or null if the profile doesn't exist.</returns>
        public PlayerProfileCleanResult Clean(string profileName, bool updateTimestamp)
        {
            var profile = ProfileFor(profileName);
            if (profile == null)
            {
                Logger.Error("PlayerProfileManager.Clean: profile with name \"" + profileName + "\" does not exist. Ignoring.");
                return null;
            }
            return WriteIfDirty(profileName, profile, updateTimestamp);
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Cleans all profiles. This will write the settings and status to file if necessary (indicating dirty state).
        /// Returns, for each profile, the settings properties where the value is different since the last read or write.
        /// </summary>
        public IEnumerable<PlayerProfileCleanResult> CleanAll(bool updateTimestamp)
        {
            var ret = new List<PlayerProfileCleanResult>();
            // This is a snapshot copy, so writing to files runs outside the lock. Profiles added
            // during the loop are not cleaned in this pass.
            var profiles = AllProfiles;
            foreach (var kv in profiles)
            {
                var r = WriteIfDirty(kv.Key, kv.Value, updateTimestamp);
                ret.Add(r);
            }
            return ret;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Private helper. Writes settings to file, to the file name derived from the profile name.
        /// Then, cleans it (resets dirty field markers).
        /// </summary>
        private void WriteSettingsToFile(string profileName)
        {
            try
            {
                var settings = SettingsFor(profileName);
                // The settings are looked up again by name. This is null only when the name has no
                // profile, and then it is logged and skipped.
                if (settings == null)
                {
                    Logger.Error("PlayerProfileManager.WriteSettingsToFile: null profile for \"" + profileName + "\".");
                    return;
                }
                new XmlSerializer<ProfileSettings>().ToFile(
                    settings,
                    Paths.ProfileSettingsPath(profileName),
                    Paths.ProfileSettingsBackupPath(profileName));
                // The dirty markers are cleared only after a successful write. If the write
                // throws, they stay set and the next clean retries.
                settings.Clean();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to write settings file for profile \"" + profileName + "\".", e);
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Private helper. Writes status to file, to the file name derived from the profile name.
        /// Then, cleans it (resets dirty field markers).
        /// </summary>
        private void WriteStatusToFile(string profileName)
        {
            try
            {
                var status = StatusFor(profileName);
                if (status == null)
                {
                    Logger.Error("PlayerProfileManager.WriteStatusToFile: null profile for \"" + profileName + "\".");
                    return;
                }
                new XmlSerializer<ProfileStatus>().ToFile(
                    status,
                    Paths.ProfileStatusPath(profileName),
                    null);
                // The status file gets no backup path, unlike the settings file. Marking it clean
                // happens only after the write succeeds.
                status.MarkClean();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to write status file for profile \"" + profileName + "\".", e);
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The result from a call to <see cref="OverrideChannel(string, ChannelOverride)"/>.
        /// </summary>
        public enum OverrideChannelResult
        {
            /// <summary>
            /// No action in response to the request.
            /// </summary>
            NoAction,

            /// <summary>
            /// The request was accepted and the active layout changed. The caller should rescan the player state and restart the player if necessary.
            /// </summary>
            AcceptedAndActiveConfigurationChanged,

            /// <summary>
            /// The request was accepted, but the active layout did not change. The caller should rescan the player state but not reload the player.
            /// </summary>
            AcceptedButActiveConfigurationNotChanged
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Overrides the currently running channel. This also changes the layout.
        /// </summary>
        public OverrideChannelResult OverrideChannel(string profileName, ChannelOverride channelOverride)
        {
            // An override to the default channel is stored as "no override" (null), so comparisons
            // below treat both the same.
            if (channelOverride is not null && Paths.IsDefaultChannel(channelOverride.ChannelId))
                channelOverride = null;

            OverrideChannelResult ret;
            PlayerProfile profile = ProfileFor(profileName);
            if (profile == null)
            {
                Logger.Error("PlayerProfileManager.OverrideChannel: null profile for \"" + profileName + "\".");
                ret = OverrideChannelResult.NoAction;
            }
            else if(ChannelOverride.Equals(profile.Settings.ChannelOverride, channelOverride))
            {
                ret = OverrideChannelResult.NoAction;
            }
            else if (DoesOverrideCauseConfigurationChange(profile.Settings.ChannelOverride, channelOverride))
            {
                // Only a change of channel or variables asks subscribers. A refusal leaves the
                // profile fully untouched.
                if(RequestChannel(channelOverride))
                {
                    profile.Status.WhenActiveChannelChanged = DateTime.Now;
                    ret = OverrideChannelResult.AcceptedAndActiveConfigurationChanged;
                    UpdateProfileFromChannelOverride(profile, channelOverride);
                }
                else
                {
                    ret = OverrideChannelResult.NoAction;
                }
            }
            else
            {
                // This branch covers overrides that change other fields while keeping the same
                // channel and variables. These are saved without raising the event or touching
                // WhenActiveChannelChanged.
                ret = OverrideChannelResult.AcceptedButActiveConfigurationNotChanged;
                UpdateProfileFromChannelOverride(profile, channelOverride);
            }

            return ret;
        }

        //---------------------------------------------------------------------------------

        private static void UpdateProfileFromChannelOverride(PlayerProfile profile, ChannelOverride channelOverride)
        {
            profile.Status.ActiveChannelId = channelOverride?.ChannelId;
            profile.Settings.ChannelOverride = channelOverride;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets all profiles as key-values, where the key is the profile name.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PlayerProfile>> AllProfiles
        {
            get
            {
                lock (_lock)
                {
                    // ToList copies under the lock, so callers can enumerate while other threads
                    // add profiles.
                    return _profiles.ToList();
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets all profiles as key-values, where the key is the profile name, and matching the given expression. May be null if no profiles match.
        /// The expression for matching can be an asterisk to match all entries - in this case, the return value will be the same as <see cref="AllProfiles"/>,
        /// a simple string if it's for matching exact names (although exact matching is case-insensitive), or a regular expression.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PlayerProfile>> MatchProfile(string expr)
        {
            if (expr == "*")
                return AllProfiles;

            IEnumerable<KeyValuePair<string, PlayerProfile>> ret;
            // Any name containing '*' is treated as a regex. For example, "lobby*" means "lobb"
            // followed by zero or more "y", not a wildcard prefix, and an invalid pattern throws
            // from the Regex constructor.
            if (expr != null && expr.Contains('*'))
            {
                // Regex first:
                lock (_lock)
                {
                    var regex = new Regex(expr, RegexOptions.IgnoreCase);
                    // A snapshot copy taken under the lock, so callers can enumerate it safely.
                    ret = _profiles.Where(kv => regex.IsMatch(kv.Key)).ToList();
                    if (!ret.Any())
                        ret = null;
                }
            }
            else
            {
                // Look for exact match:
                var profile = ProfileFor(expr);
                if (profile != null)
                {
                    // The key returned is the expression as passed, not the stored (normalised)
                    // name. A null expression becomes "".
                    return Enumerable.Repeat(new KeyValuePair<string, PlayerProfile>(expr ?? "", profile), 1);
                }
                ret = null;
            }
            return ret;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Whether the difference between the two override parameters justifies a change in layout.
        /// </summary>
        private static bool DoesOverrideCauseConfigurationChange(ChannelOverride oldOverride, ChannelOverride newOverride)
        {
            var oldId = oldOverride?.ChannelId;
            var oldVars = oldOverride?.Variables;
            var newId = newOverride?.ChannelId;
            var newVars = newOverride?.Variables;
            // Variables are compared as well as the ID, so the same channel with different
            // variables still counts as a layout change.
            bool match = Paths.AreChannelIdsEqual(oldId, newId) && CollectionsUtil.DictsMatch(oldVars, newVars);
            return !match;
        }

        //--------------------------------------------------------------------------------------------------------
    }
}
