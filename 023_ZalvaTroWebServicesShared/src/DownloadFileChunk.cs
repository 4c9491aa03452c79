/*
 * Identifies one chunk of a file in a chosen directory by byte offset and buffer size.
 */
namespace ZalvaTro.WebServicesShared
{
    public class DownloadFileChunk
    {
        public DirectoryChoice Choice { get; set; }
        public string FileName { get; set; }
        public long Offset { get; set; }
        public int BufferSize { get; set; }
    }
}
