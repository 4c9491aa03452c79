using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ContentManager.UI.Contents
{
    /// <summary>
    /// Turns a path into the network (UNC) form other machines reach it by: a path on a mapped network drive gets the
    /// drive's remote name, a path inside a folder this machine shares gets \\machine\share. Any other path (already
    /// UNC, not shared, or where the Windows network API is missing) comes back unchanged.
    /// </summary>
    internal static class ShareCollection
    {
        const int MAX_PREFERRED_LENGTH = -1;
        const uint STYPE_MASK = 0xFF;
        const uint STYPE_DISKTREE = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SHARE_INFO_2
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
        static extern int NetShareEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

        [DllImport("netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr buffer);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        public static string PathToUnc(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.StartsWith(@"\\") || !Path.IsPathRooted(fileName) || Path.GetPathRoot(fileName).Length < 2 || fileName[1] != ':')
            {
                return fileName;
            }

            try
            {
                string drive = fileName.Substring(0, 2);
                var remoteName = new StringBuilder(512);
                int length = remoteName.Capacity;
                if (WNetGetConnection(drive, remoteName, ref length) == 0)
                {
                    return remoteName.ToString().TrimEnd('\\') + fileName.Substring(2);
                }

                string shareName = null, sharePath = null;
                foreach (SHARE_INFO_2 share in LocalShares())
                {
                    string path = share.shi2_path?.TrimEnd('\\');
                    // The share holding the file most closely (the longest shared folder above it) wins.
                    if ((share.shi2_type & STYPE_MASK) == STYPE_DISKTREE && !string.IsNullOrEmpty(path)
                        && fileName.StartsWith(path + @"\", StringComparison.OrdinalIgnoreCase)
                        && (sharePath == null || path.Length > sharePath.Length))
                    {
                        shareName = share.shi2_netname;
                        sharePath = path;
                    }
                }

                return sharePath == null ? fileName : $@"\\{Environment.MachineName}\{shareName}{fileName.Substring(sharePath.Length)}";
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return fileName;
            }
        }

        static SHARE_INFO_2[] LocalShares()
        {
            int resume = 0;
            if (NetShareEnum(null, 2, out IntPtr buffer, MAX_PREFERRED_LENGTH, out int count, out _, ref resume) != 0 || buffer == IntPtr.Zero)
            {
                return new SHARE_INFO_2[0];
            }

            try
            {
                var shares = new SHARE_INFO_2[count];
                int size = Marshal.SizeOf(typeof(SHARE_INFO_2));
                for (int i = 0; i < count; i++)
                {
                    shares[i] = (SHARE_INFO_2)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SHARE_INFO_2));
                }
                return shares;
            }
            finally
            {
                NetApiBufferFree(buffer);
            }
        }
    }
}
