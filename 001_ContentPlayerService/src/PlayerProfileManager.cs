/*
 * Keeps the in-memory settings and status for each named player profile and writes them to disk
 * when they change. Names are normalized with Paths.MassageProfileName on lookup and insert. A
 * lock guards the dictionary but not the profile objects it hands out. Changes of channel override
 * pass through the ChannelRequested event so listeners can veto a switch, and a vetoed or
 * unchanged override leaves the old one in place. The Clean methods then save whatever is dirty
 * and report what was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentPlayerService
{
     internal class PlayerProfileManager
    {
        private readonly object _lock = new object();

        /// <summary>
        /// Keys are normalized names; a profile is created on the first SetProfile for its name and
        /// is not removed anywhere in this class.
        /// </summary>
        private readonly Dictionary<string, PlayerProfile> _profiles = new Dictionary<string, PlayerProfile>();

        public event EventHandler<ChannelRequestedEventArgs> ChannelRequested;

        protected virtual void OnChannelRequested(ChannelRequestedEventArgs e)
        {
            var handler = ChannelRequested;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// With no subscribers the request is granted. Any handler that sets Cancel refuses it, and
        /// later handlers see the flag already set because they share the same args.
        /// </summary>
        private bool RequestChannel(ChannelOverride channelOverride)
        {
            ChannelRequestedEventArgs args = new ChannelRequestedEventArgs(channelOverride);
            OnChannelRequested(args);
            return !args.Cancel;
        }

        public class ChannelRequestedEventArgs : EventArgs
        {
            public ChannelRequestedEventArgs(ChannelOverride channelOverride)
            {
                ChannelOverride = channelOverride;
                Cancel = false;
            }

            public ChannelOverride ChannelOverride { get; private set; }
            public bool Cancel { get; set; }
        }

        public PlayerProfile ProfileFor(string profileName)
        {
            // Massage input.
            profileName = Paths.MassageProfileName(profileName);

            lock (_lock)
            {
                // Unknown names give null, which SettingsFor and StatusFor pass on.
                _profiles.TryGetValue(profileName, out var settings);
                return settings;
            }
        }

        public ProfileSettings SettingsFor(string profileName)
        {
            return ProfileFor(profileName)?.Settings;
        }

        public ProfileStatus StatusFor(string profileName)
        {
            return ProfileFor(profileName)?.Status;
        }

        /// <param name="newSettings">
        /// null signifies no active ZalvaTro Services and no uploaded settings.  Don't change
        /// </param>
        public void SetProfile(string profileName, ProfileSettings newSettings, ProfileStatus newStatus, bool inheritDirty, out bool didOverride)
        {
            // Massage input.
            profileName = Paths.MassageProfileName(profileName);

            PlayerProfile profile;
            lock (_lock)
            {
                // Will only happen for the first item added to this prfeile.
                if (!_profiles.TryGetValue(profileName, out profile))
                {
                    // The new profile is added under the lock, but its fields are updated below
                    // outside it.
                    profile = (_profiles[profileName] = new PlayerProfile());
                }
            }

            // Update the status.
            if (newStatus != null)
            {
                // inheritDirty chooses between AssignAndInheritDirty and Assign, for the status
                // here and the settings below alike.
                if (inheritDirty) profile.Status.AssignAndInheritDirty(newStatus);
                else profile.Status.Assign(newStatus);
            }

            // Update the settings.
            if (newSettings != null)
            {
                ChannelOverride oldChannelOverride = profile.Settings.ChannelOverride;
                // Listeners are asked only when the channel id or variables actually differ;
                // otherwise the && skips RequestChannel and didOverride is false.
                didOverride = DoesOverrideCauseConfigurationChange(oldChannelOverride, newSettings.ChannelOverride) && RequestChannel(newSettings.ChannelOverride);
                if (inheritDirty) profile.Settings.AssignAndInheritDirty(newSettings);
                else profile.Settings.Assign(newSettings);

                if (didOverride)
                {
                    profile.Status.WhenActiveChannelChanged = DateTime.Now;
                    profile.Status.ActiveChannelId = newSettings.ChannelOverride?.ChannelId;
                }
                else
                {
                    // The settings were replaced as a whole above, so the old override is put
                    // back. For example, with override A in place, new settings naming B plus a
                    // listener that sets Cancel leave A active while the rest of the new settings
                    // apply.
                    profile.Settings.ChannelOverride = oldChannelOverride;
                }
            }
            else
            {
                didOverride = false;
            }
        }

        // FYI PRAGMA MARK - DESIGN - This can perform disk writes on both the settings and status files.
        private PlayerProfileCleanResult WriteIfDirty(string profileName, PlayerProfile profile, bool updateTimestamp)
        {
            // Lists the dirty parts of the settings; a non-empty list means the settings file is
            // rewritten.
            var dirties = profile.Settings.DirtyState();

            // SPECIAL CASE - If the file doesn't exist, rewrite (in the case
            // where the service puts the player on D ZalvaTro Services.
            var writeStatus = profile.Status.IsDirty || !File.Exists(Paths.ProfileStatusPath(profileName));
            // With updateTimestamp set and anything to write, WhenUpdated is stamped and the
            // status file is forced out even if only the settings were dirty.
            if (updateTimestamp && (dirties.Any() || writeStatus))
            {
                profile.Status.WhenUpdated = DateTime.UtcNow;
                writeStatus = true;
            }

            if (dirties.Any())
                WriteSettingsToFile(profileName);

            if (writeStatus)
                WriteStatusToFile(profileName);

            // Records which parts were dirty and whether the status was due to be written, even if
            // a write failed and was only logged.
            return new PlayerProfileCleanResult(profileName, dirties, writeStatus);
        }

        public void UpdateTimestampForChannelId(string channelId)
        {
            KeyValuePair<string, PlayerProfile> pair;
            lock (_lock)
            {
                // Channel ids are compared with ==, and only the first matching profile is
                // updated. With no match, the default pair has a null key and nothing is done.
                pair = _profiles.FirstOrDefault((x) => (x.Value.Settings.ChannelOverride != null && x.Value.Settings.ChannelOverride.ChannelId == channelId));
            }


            if (!string.IsNullOrWhiteSpace(pair.Key))
            {
                pair.Value.Status.WhenUpdated = DateTime.UtcNow;
                // False because WhenUpdated was already set just above.
                WriteIfDirty(pair.Key, pair.Value, false);
            }
        }

        /// <summary>
        /// Returns null for an unknown profile, so callers must expect null.
        /// </summary>
        public PlayerProfileCleanResult Clean(string profileName, bool updateTimestamp)
        {
            var profile = ProfileFor(profileName);

            if (profile == null)
            {
                Logging.Logger.Error("PlayerProfileManager.Clean: profile with name \"" + profileName + "\" does not exist. Ignoring.");
                return null;
            }

            return WriteIfDirty(profileName, profile, updateTimestamp);
        }

        public IEnumerable<PlayerProfileCleanResult> CleanAll(bool updateTimestamp)
        {
            var l = new List<PlayerProfileCleanResult>();
            // Iterates a snapshot, so profiles added meanwhile are not cleaned in this pass.
            foreach (var kv in AllProfiles)
            {
                var result = WriteIfDirty(kv.Key, kv.Value, updateTimestamp);
                l.Add(result);
            }
            return l;
        }

        private void WriteSettingsToFile(string profileName)
        {
            try
            {
                ProfileSettings settings = SettingsFor(profileName);
                if (settings == null)
                {
                    Logging.Logger.Error("PlayerProfileManager.WriteSettingsToFile: null profile for \"" + profileName + "\".");
                    return;
                }

                XmlSerializer<ProfileSettings> serializer = new XmlSerializer<ProfileSettings>();
                // The settings are marked clean only after ToFile returns, so a failed write
                // leaves them dirty for the next clean.
                serializer.ToFile(settings, Paths.ProfileSettingsPath(profileName), Paths.ProfileSettingsBackupPath(profileName));
                settings.Clean();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Failed to write settings file for profile \"" + profileName + "\".", ex);
            }
        }

        private void WriteStatusToFile(string profileName)
        {
            try
            {
                ProfileStatus status = StatusFor(profileName);
                if (status == null)
                {
                    Logging.Logger.Error("PlayerProfileManager.WriteStatusToFile: null profile for \"" + profileName + "\".");
                    return;
                }

                XmlSerializer<ProfileStatus> serializer = new XmlSerializer<ProfileStatus>();
                // The status file is written without a backup path; it is marked clean only after
                // the write returns.
                serializer.ToFile(status, Paths.ProfileStatusPath(profileName), null);
                status.MarkClean();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Failed to write status file for profile \"" + profileName + "\".", ex);
            }
        }

        public enum OverrideChannelResult
        {
            NoAction,
            AcceptedAndActiveConfigurationChanged,
            AcceptedButActiveConfigurationNotChanged,
        }

        public OverrideChannelResult OverrideChannel(string profileName, ChannelOverride channelOverride)
        {
            // The default channel counts as no override, so both are stored as null.
            if (channelOverride != null)
                if (Paths.IsDefaultChannel(channelOverride.ChannelId))
                    channelOverride = null;

            OverrideChannelResult result;
            PlayerProfile profile = ProfileFor(profileName);

            if (profile == null)
            {
                Logging.Logger.Error("PlayerProfileManager.OverrideChannel: null profile for \"" + profileName + "\".");
                result = OverrideChannelResult.NoAction;
            }
            else if (ChannelOverride.Equals(profile.Settings.ChannelOverride, channelOverride))
            {
                result = OverrideChannelResult.NoAction;
            }
            else if (DoesOverrideCauseConfigurationChange(profile.Settings.ChannelOverride, channelOverride))
            {
                // Reached when the overrides differ by Equals and also in channel id or variables,
                // so listeners decide whether the switch happens.
                if (RequestChannel(channelOverride))
                {
                    profile.Status.WhenActiveChannelChanged = DateTime.Now;
                    result = OverrideChannelResult.AcceptedAndActiveConfigurationChanged;
                }
                else
                {
                    result = OverrideChannelResult.NoAction;
                }
            }
            else
            {
                // The overrides differ by Equals but not in channel id or variables, so the change
                // is stored without asking listeners.
                result = OverrideChannelResult.AcceptedButActiveConfigurationNotChanged;
            }

            // Only accepted results get here, and both imply a profile was found.
            if (result == OverrideChannelResult.AcceptedAndActiveConfigurationChanged || result == OverrideChannelResult.AcceptedButActiveConfigurationNotChanged)
            {
                profile.Status.ActiveChannelId = channelOverride?.ChannelId;
                profile.Settings.ChannelOverride = channelOverride;
            }

            return result;
        }

        public IEnumerable<KeyValuePair<string, PlayerProfile>> AllProfiles
        {
            get
            {
                lock (_lock)
                {
                    // Copied under the lock, so callers get a list that later dictionary changes
                    // do not affect.
                    return _profiles.ToList();
                }
            }
        }

        public IEnumerable<KeyValuePair<string, PlayerProfile>> MatchProfile(string expr)
        {
            // Only an exact "*" returns everything; other patterns containing '*' are treated as
            // regular expressions, not wildcards.
            if (expr == "*")
                return AllProfiles;

            if (expr == null || !expr.Contains('*'))
            {
                var profile = ProfileFor(expr);
                // The returned key is expr as given, not the normalized name used for the lookup.
                return (profile == null) ? null : Enumerable.Repeat(new KeyValuePair<string, PlayerProfile>(expr, profile), 1);
            }

            lock (_lock)
            {
                // Matching is unanchored and case-insensitive. For example, "lobby*" means "lobb"
                // followed by any number of "y", so it matches any key containing "lobb". An
                // invalid pattern makes the Regex constructor throw ArgumentException.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(expr, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // A snapshot copy taken under the lock, so callers can enumerate it safely.
                var matches = _profiles.Where(kv => regex.IsMatch(kv.Key)).ToList();
                // No match gives null rather than an empty sequence, as in the single-name case.
                if (!matches.Any())
                    matches = null;
                return matches;
            }
        }

        private static bool DoesOverrideCauseConfigurationChange(ChannelOverride oldOverride, ChannelOverride newOverride)
        {
            var oldChannelId = oldOverride?.ChannelId;
            var oldVariables = oldOverride?.Variables;

            var newChannelId = newOverride?.ChannelId;
            var newVariables = newOverride?.Variables;

            // A null override is treated as a null id and null variables, so adding or removing an
            // override counts as a change whenever AreChannelIdsEqual or DictsMatch reports a
            // difference.
            return !Paths.AreChannelIdsEqual(oldChannelId, newChannelId) || !CollectionsUtil.DictsMatch(oldVariables, newVariables);
        }
    }
}
