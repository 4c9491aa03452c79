using System;
using System.IO;

namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// Event arguments for retrieving a file from a layer
    /// </summary>
    public class LayerFileTransferEventArgs : EventArgs
    {
        /// <summary>
        /// A total size of -1 means the size is unknown.
        /// </summary>
        public LayerFileTransferEventArgs(Stream stream) : this(stream, -1)
        {
        }

        public LayerFileTransferEventArgs(Stream stream, long totalSize)
        {
            Stream = stream;
            TotalSize = totalSize;
        }

        /// <summary> The stream for the file's data </summary>
        public readonly Stream Stream;

        /// <summary> The total size of the file </summary>
        public readonly long TotalSize = -1;
    }
}
