/*
 * Repeats the chunk request fields and adds the returned bytes and a not-found flag.
 */
namespace ZalvaTro.WebServicesShared
{
    public class DownloadFileChunkResponse : DownloadFileChunk
    {
        public bool FileNotFound { get; set; }
        public byte[] Buffer { get; set; }
    }
}
