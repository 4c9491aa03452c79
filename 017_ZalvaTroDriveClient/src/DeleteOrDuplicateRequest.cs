/*
 * Input for delete and duplicate calls; a non-null AuthData reuses an open session instead of
 * logging in again.
 */
namespace ZalvaTro.DriveClient
{
    public class DeleteOrDuplicateRequest
    {
        public string DownloadUrl { get; set;}
        public string InstanceType { get; set; }
        public OperationAuthData AuthData { get; set; }
    }
}
