using ContentManager.Util;
using System;
using System.Collections.Generic;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Represents the result of finding and/or cleaning a player status and settings and writing them (if dirty).
    /// </summary>
    internal class PlayerProfileCleanResult
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="profileName">The profile name.</param>
        /// <param name="dirtySettings">The key-values where the dirty properties were found and what they were written as.</param>
        /// <param name="wasStatusDirty">Whether the status was dirty.</param>
        public PlayerProfileCleanResult(string profileName, IEnumerable<KeyValuePair<string, object>> dirtySettings, bool wasStatusDirty)
        {
            ProfileName = profileName;
            // Only the settings list is required. The profile name may be null, and consumers
            // enumerate DirtySettings without checking it.
            DirtySettings = dirtySettings ?? throw new ArgumentNullException(nameof(dirtySettings));
            WasStatusDirty = wasStatusDirty;
        }

        /// <summary>
        /// The profile name. Default is the default name.
        /// </summary>
        public string ProfileName { get; }

        /// <summary>
        /// The key-values where the dirty settings properties were found and what they were written as. May be empty.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> DirtySettings { get; }

        /// <summary>
        /// Whether the status was dirty.
        /// </summary>
        public bool WasStatusDirty { get; }
    }
}
