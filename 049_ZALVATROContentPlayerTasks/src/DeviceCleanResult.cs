/*
 * Holds, in get-only properties, the string-keyed settings reported dirty and whether status was
 * dirty; the constructor rejects a null settings sequence.
 */
using System;
using System.Collections.Generic;

namespace ZALVATRO.ContentPlayerTasks
{
    internal class DeviceCleanResult
    {
        public DeviceCleanResult(IEnumerable<KeyValuePair<string, object>> dirtySettings, bool wasStatusDirty)
        {
            this.DirtySettings = dirtySettings ?? throw new ArgumentNullException(nameof(dirtySettings));
            this.WasStatusDirty = wasStatusDirty;
        }

        public IEnumerable<KeyValuePair<string, object>> DirtySettings { get; }

        public bool WasStatusDirty { get; }
    }
}
