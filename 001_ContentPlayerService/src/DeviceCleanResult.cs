/*
 * Pairs the settings found dirty, as string-keyed values, with a flag saying whether status was
 * dirty. A null settings sequence is rejected, but an empty one is accepted.
 */
using System;
using System.Collections.Generic;

namespace ContentPlayerService
{
    internal class DeviceCleanResult
    {
        public DeviceCleanResult(IEnumerable<KeyValuePair<string, object>> dirtySettings,
                                 Boolean wasStatusDirty)
        {
            if (dirtySettings == null) throw new ArgumentNullException("dirtySettings");
            DirtySettings = dirtySettings;
            WasStatusDirty = wasStatusDirty;
        }

        public IEnumerable<KeyValuePair<string, object>> DirtySettings { get; private set; }
        public Boolean WasStatusDirty { get; private set; }
    }
}
