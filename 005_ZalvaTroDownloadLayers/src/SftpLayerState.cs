namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// What the SFTP layer is waiting for: each request it sends to the server sets the state, and
    /// the server's answer (handle, data, status) is read in the light of it. Idle is the default.
    /// </summary>
    public enum SftpLayerState
    {
        Idle = 0,
        ChangeDir,
        MakeDir,
        RenameFile,
        CopyRemoteFile,
        RemoveFile,
        OpenDirectorySentDoReadNext,
        ReadDirectorySent,
        DownloadOpen,
        DownloadReceive,
        UploadOpen,
        UploadSend,
        UploadCompleteCloseHandle
    }
}
