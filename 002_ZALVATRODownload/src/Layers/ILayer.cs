/*
 * Declares a disposable connection layer to a remote host, set up by host, port and credentials.
 * It has operations on directories and files and on uploading and downloading files or streams.
 * Every operation returns void, so the declared events are this interface's channel for reporting
 * connection changes, directory results, transfer progress and completion, missing files and fatal
 * errors. Transfer mode defaults to Overwrite.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;

namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// Layer for socket connections.
    /// </summary>
    public interface ILayer : IDisposable
    {
        string HostName { get; set; }
        int Port { get; set; }
        string UserName { get; set; }
        string Password { get; set; }

        event EventHandler ConnectionOpened;
        event EventHandler ConnectionClosed;
        event EventHandler DirectoryChanged;
        event EventHandler DirectoryChecked;
        event EventHandler DirectoryCreated;
        event EventHandler DirectoryListReceived;

        event EventHandler<FatalErrorEventArgs> FatalError;

        event EventHandler<LayerFileTransferEventArgs> FileDownloadProgress;
        event EventHandler<LayerFileTransferEventArgs> FileDownloadComplete;

        event EventHandler<FatalErrorEventArgs> FileNotFound;

        event EventHandler<LayerFileTransferEventArgs> FileUploadProgress;
        event EventHandler<LayerFileTransferEventArgs> FileUploadComplete;
        event EventHandler FileRemoved;
        event EventHandler FileRenamed;
        void ReadRootDirectory();
        /// <summary>
        /// This is the interface's only member that exposes a file listing.
        /// </summary>
        List<LayerFileInfo> CurrentFileList { get; }

        void OpenConnection();
        void CloseConnection();
        void DeleteFile(string path);
        void SetRootDirectory(string dir);
        /// <summary>
        /// The stream overloads transfer through a caller-supplied Stream instead of a local path.
        /// </summary>
        void DownloadStream(string remotePath, System.IO.Stream stream, LayerFileTransferMode transferMode = LayerFileTransferMode.Overwrite);
        void DownloadFile(string remotePath, string localPath, LayerFileTransferMode transferMode = LayerFileTransferMode.Overwrite);

        void RenameFile(string oldName, string newName);
        void CreateDirectory(string dir);
        void ReadDirectory(string dir);
        void ReadDirectory(string dir, string searchPattern);
        void UploadFile(string localPath, string remotePath, LayerFileTransferMode transferMode = LayerFileTransferMode.Overwrite);
        void UploadStream(System.IO.Stream stream, string remotePath, LayerFileTransferMode transferMode = LayerFileTransferMode.Overwrite);
        /// <summary>
        /// Path joining and parent lookup are members of the layer, so each implementation supplies
        /// its own path rules.
        /// </summary>
        string PathCombine(string path1, string path2);
        string GetDirectory(string path);
    }
}
