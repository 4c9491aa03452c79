/*
 * The base synchronizer is given a key made of the profile name and Forms.EntryAssemblyGuid,
 * joined by an underscore.
 */
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared
{
    class PlayerInstanceSynchronizer : BaseSynchronizer
    {
        public PlayerInstanceSynchronizer(string profileName) : base(profileName + "_" + Forms.EntryAssemblyGuid)
        {
        }
    }
}
