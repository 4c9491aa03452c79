using System;
using System.Collections.Generic;

namespace ContentPlayerService
{
    /// <summary>
    /// The result of cleaning a profile's (or the device's) settings and status and writing them if dirty.
    /// </summary>
    internal class PlayerProfileCleanResult
    {
        public PlayerProfileCleanResult(string profileName, IEnumerable<KeyValuePair<string, object>> dirtySettings, bool wasStatusDirty)
        {
            ProfileName = profileName;
            DirtySettings = dirtySettings ?? throw new ArgumentNullException(nameof(dirtySettings));
            WasStatusDirty = wasStatusDirty;
        }

        public string ProfileName { get; }

        public IEnumerable<KeyValuePair<string, object>> DirtySettings { get; }

        public bool WasStatusDirty { get; }
    }
}
