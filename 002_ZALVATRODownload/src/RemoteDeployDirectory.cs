/*
 * Remote directory kinds with fixed values from 0 (Root) to 7 (Unknown).
 */
namespace ZalvaTro.Download
{
    public enum RemoteDeployDirectory
    {
        Root = 0,
        Content = 1,
        Uploading = 2,
        Deployment = 3,
        Commands = 4,
        PlayLogs = 5,
        Status = 6,
        Unknown = 7
    }
}
