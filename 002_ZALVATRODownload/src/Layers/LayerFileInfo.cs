using System;
using System.IO;

namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// Represents a layer's file or directory
    /// </summary>
    public class LayerFileInfo
    { 
        /// <summary> The layer file name </summary>
        public string Name { get; } = null;

        /// <summary> 
        /// A longer name of the file.
        /// </summary>
        public string LongName { get; } = null;

        /// <summary> The time the file was last modified </summary>
        public DateTime LastModifiedTime { get; }

        /// <summary> Whether or not the entry is a directory </summary>
        public bool IsDirectory { get; }


        /// <summary>
        /// Leaves Name and LongName null and LastModifiedTime at its default value.
        /// </summary>
        public LayerFileInfo()
        {}


        public LayerFileInfo(string name, string longName, DateTime lastModifiedTime, bool isDirectory)
        {
            Name = name;
            LongName = longName;
            LastModifiedTime = lastModifiedTime;
            IsDirectory = isDirectory;
        }


        /// <summary>
        /// LongName holds the full path and the time is in UTC; files are never marked as
        /// directories.
        /// </summary>
        public LayerFileInfo(FileInfo fi) : this(fi.Name, fi.FullName, fi.LastWriteTimeUtc, false)
        {}


        public LayerFileInfo(DirectoryInfo di) : this(di.Name, di.FullName, di.LastWriteTimeUtc, true)
        {}
    }
}
