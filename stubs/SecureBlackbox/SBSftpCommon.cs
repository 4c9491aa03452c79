// Stand-in for SecureBlackbox's SFTP file attribute and directory entry types (not served by any registry).
using System;
using Renci.SshNet.Sftp;

namespace SBSftpCommon
{
    public class TElSftpFileAttributes
    {
        /// <summary>
        /// IncludedAttributes bits, as in the SFTP protocol: size, owner, permissions, times.
        /// </summary>
        internal const int AttrSize = 1;
        internal const int AttrUidGid = 2;
        internal const int AttrPermissions = 4;
        internal const int AttrTimes = 8;

        public TElSftpFileAttributes()
        {
        }

        internal TElSftpFileAttributes(SftpFileAttributes attributes)
        {
            Size = attributes.Size;
            MTime = attributes.LastWriteTime;
            Directory = attributes.IsDirectory;
            UserRead = attributes.OwnerCanRead;
            UserWrite = attributes.OwnerCanWrite;
            UserExecute = attributes.OwnerCanExecute;
            GroupRead = attributes.GroupCanRead;
            GroupWrite = attributes.GroupCanWrite;
            GroupExecute = attributes.GroupCanExecute;
            OtherRead = attributes.OthersCanRead;
            OtherWrite = attributes.OthersCanWrite;
            OtherExecute = attributes.OthersCanExecute;
            IncludedAttributes = AttrSize | AttrUidGid | AttrPermissions | AttrTimes;
        }

        public long Size { get; set; }
        public int IncludedAttributes { get; set; }
        public DateTime MTime { get; set; }
        public bool Directory { get; set; }
        public bool UserRead { get; set; }
        public bool UserWrite { get; set; }
        public bool UserExecute { get; set; }
        public bool GroupRead { get; set; }
        public bool GroupWrite { get; set; }
        public bool GroupExecute { get; set; }
        public bool OtherRead { get; set; }
        public bool OtherWrite { get; set; }
        public bool OtherExecute { get; set; }
    }

    public class TElSftpFileInfo
    {
        internal TElSftpFileInfo(string name, string longName, TElSftpFileAttributes attributes)
        {
            Name = name;
            LongName = longName;
            Attributes = attributes;
        }

        public string Name { get; }
        public string LongName { get; }
        public TElSftpFileAttributes Attributes { get; }
    }
}
