using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// A Windows network share (netapi32): find, create and delete. Where the share API is
    /// missing (not Windows), no share is found and creating or deleting one reports the error.
    /// </summary>
    public class Share
    {
        public enum NetError
        {
            NERR_Success = 0,
            ERROR_ACCESS_DENIED = 5,
            ERROR_DUP_NAME = 52,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_NAME = 123,
            ERROR_NOT_SUPPORTED = 50,
            NERR_BASE = 2100,
            NERR_UnknownDevDir = 2116,
            NERR_DuplicateShare = 2118,
            NERR_NetNameNotFound = 2310,
        }

        private const uint STYPE_DISKTREE = 0;
        private const uint STYPE_MASK = 0xFF;
        private const uint ACCESS_READ = 0x01;
        private const uint ACCESS_ALL = 0x7F;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHARE_INFO_2
        {
            public string shi2_netname;
            public uint shi2_type;
            public string shi2_remark;
            public uint shi2_permissions;
            public uint shi2_max_uses;
            public uint shi2_current_uses;
            public string shi2_path;
            public string shi2_passwd;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareAdd(string servername, int level, ref SHARE_INFO_2 buf, out int parm_err);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareDel(string servername, string netname, int reserved);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int NetShareGetInfo(string servername, string netname, int level, out IntPtr bufptr);

        [DllImport("netapi32.dll")]
        internal static extern int NetApiBufferFree(IntPtr buffer);

        internal Share(SHARE_INFO_2 info)
        {
            Name = info.shi2_netname;
            Path = info.shi2_path;
            Remark = info.shi2_remark;
            ShareType = info.shi2_type;
        }

        public string Name { get; }
        public string Path { get; }
        public string Remark { get; }
        public uint ShareType { get; }
        public bool IsFileSystem => (ShareType & STYPE_MASK) == STYPE_DISKTREE;

        /// <summary>
        /// Creates the share on a background thread and hands the result to the callback.
        /// </summary>
        public static void CreateShareAsync(string server, string path, string name, string remark, bool allowWrite, Action<NetError> callback)
        {
            Task.Run(() => callback(CreateShare(server, path, name, remark, allowWrite)));
        }

        public static NetError CreateShare(string server, string path, string name, string remark, bool allowWrite)
        {
            var info = new SHARE_INFO_2
            {
                shi2_netname = name,
                shi2_type = STYPE_DISKTREE,
                shi2_remark = remark,
                shi2_permissions = allowWrite ? ACCESS_ALL : ACCESS_READ,
                shi2_max_uses = uint.MaxValue,
                shi2_path = path,
            };
            try
            {
                return (NetError)NetShareAdd(string.IsNullOrEmpty(server) ? null : server, 2, ref info, out _);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return NetError.ERROR_NOT_SUPPORTED;
            }
        }

        public static NetError DeleteShare(string name)
        {
            try
            {
                return (NetError)NetShareDel(null, name, 0);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return NetError.ERROR_NOT_SUPPORTED;
            }
        }
    }

    /// <summary>
    /// The shares of this machine, looked up by name.
    /// </summary>
    public class ShareCollection
    {
        public Share FindByName(string name)
        {
            try
            {
                if (Share.NetShareGetInfo(null, name, 2, out IntPtr buffer) != 0 || buffer == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    return new Share((Share.SHARE_INFO_2)Marshal.PtrToStructure(buffer, typeof(Share.SHARE_INFO_2)));
                }
                finally
                {
                    Share.NetApiBufferFree(buffer);
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return null;
            }
        }
    }
}
