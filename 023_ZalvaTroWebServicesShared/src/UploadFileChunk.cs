namespace ZalvaTro.WebServicesShared
{
    public class UploadFileChunk
    {
        public DirectoryChoice Choice { get; set; }
        public string FileName { get; set; }
        public byte[] Buffer { get; set; }
        public long Offset { get; set; }
    }
}
