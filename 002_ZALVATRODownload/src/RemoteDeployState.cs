/*
 * The states of a remote deployment connection: connecting, reading directories, uploading,
 * downloading and committing. Idle is 0, so the default value is Idle and not Uninitialized. The
 * declaration order is not a sequence, since Uninitialized, DirectoryRead and OperationStatus come
 * last.
 */
namespace ZalvaTro.Download
{
    public enum RemoteDeployState
    {
        Idle,
        InitializingClient,
        OpeningConnection,
        ChangingDirectoryToRoot,
        CheckingCommands,
        CheckingDirectory,
        ReadingDirectory,
        DownloadingContentManifest,
        UploadingContentFile,
        CommittingContentUpload,
        CommittingCommandUpload,
        UploadingContentManifest,
        UploadingCommands,
        UploadingDeployment,
        CheckingNewDeployment,
        DownloadingDeployment,
        DownloadingContentFile,
        DownloadingCommands,
        UploadingAttributes,
        DownloadingAttributes,
        DownloadingAttributesOnly,
        Uninitialized,
        DirectoryRead,
        OperationStatus
    }
}
