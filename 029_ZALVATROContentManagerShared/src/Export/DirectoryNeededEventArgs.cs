/*
 * Cancelable event data whose Directory starts as Paths.UserAppDataPath and may be replaced by
 * handlers.
 */
using ContentManager.Util;
using System.ComponentModel;

namespace ZALVATRO.ContentManagerShared.Export
{
    public class DirectoryNeededEventArgs : CancelEventArgs
    {
        public string Directory { get; set; } = Paths.UserAppDataPath;
    }
}
