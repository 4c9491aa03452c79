/*
 * Runs an SFTP session over a TCP socket that this class owns. The SSH client is fed by hand: the
 * bytes it wants to send go out through its send handler, and the bytes read from the socket wait
 * in a receive buffer until the SSH client pulls them. Each public operation records a state value
 * and sends one asynchronous SFTP request. The SFTP callbacks then branch on that state to send
 * the next request, so listings, block-wise transfers and directory changes run as chains of
 * callbacks that end in a completion event. A single state field, handle and stream serve
 * whichever operation is in flight, so starting another operation overwrites them. One lock guards
 * all of this, and public events are mostly raised while it is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static Logging;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using SBSftp;
using SBSftpCommon;
using SBSSHClient;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBStringList;
using SBUtils;

namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// Implements ILayer for SFTP. The shared lock is a Monitor, which is re-entrant, so a locked
    /// method can call other locked methods on the same thread without deadlocking, as OnSuccess
    /// does when it calls WriteNextBlockToFile.
    /// </summary>
    public class SftpLayer : ILayer
    {
        // members for blocking locks
        private readonly object _lock = new object();

        // private members
        private bool _isDisposed;

        // members
        private readonly List<LayerFileInfo> _currentFileList = new List<LayerFileInfo>();
        /// <summary>
        /// Holds bytes read from the socket until the SSH client consumes them; _receiveLen counts
        /// the unread bytes at its front. It is refilled only after the drain loop in
        /// SocketReceiveCallback finishes, because the next BeginReceive is issued after that loop.
        /// </summary>
        private readonly byte[] _receiveBuf = new byte[8192];
        /// <summary>
        /// TCP port used by OpenConnection unless Port is changed before that call.
        /// </summary>
        private int _port = 22;

        /// <summary>
        /// A static constructor runs once, before the first instance is created, so the license is
        /// registered before Initialize creates any SSH or SFTP object.
        /// </summary>
        static SftpLayer() {
            // register license key, required
            SBUtils.__Global.SetLicenseKey("YOUR-SECUREBLACKBOX-LICENSE-KEY");
        }

        /// <summary>
        /// Creates no clients or socket; OpenConnection builds them. Until then every operation
        /// returns early because the connection flag is false.
        /// </summary>
        public SftpLayer() {
        }

        // ---------------------------- Initialization --------------------------------

        private void Initialize() {
            lock (_lock) {
                // Runs on every OpenConnection, so each connection gets fresh SSH and SFTP clients
                // with all handlers attached; the clients of the previous connection are replaced,
                // not reused.
                _sshClient = new TElSSHClient
                { Versions = 2 };
                // OnSend and OnReceive are the SSH client's only path to the network here:
                // outgoing bytes go to _scktClient, and incoming bytes come from _receiveBuf.
                _sshClient.OnSend += _sshClient_OnSend;
                _sshClient.OnReceive += _sshClient_OnReceive;
                _sshClient.OnOpenConnection += _sshClient_OnOpenConnection;
                _sshClient.OnCloseConnection += _sshClient_OnCloseConnection;
                _sshClient.OnAuthenticationSuccess += _sshClient_OnAuthenticationSuccess;
                _sshClient.OnAuthenticationFailed += _sshClient_OnAuthenticationFailed;
                _sshClient.OnAuthenticationKeyboard += _sshClient_OnAuthenticationKeyboard;
                _sshClient.OnKeyValidate += _sshClient_OnKeyValidate;
                _sshClient.OnError += _sshClient_OnError;

                // The SFTP client talks through a subsystem tunnel registered in the same tunnel
                // list as the SSH client, so SFTP traffic is carried inside the SSH session.
                var tunnelList = new TElSSHTunnelList();
                var tunnel = new TElSubsystemSSHTunnel();

                _sftpClient = new TElSftpClient();

                tunnel.TunnelList = tunnelList;
                _sshClient.TunnelList = tunnelList;
                _sftpClient.Tunnel = tunnel;

                // These handlers make up the state machine. Each one checks _state to decide which
                // request, if any, to send next.
                _sftpClient.OnOpenConnection += _sftpClient_OnOpenConnection;
                _sftpClient.OnCloseConnection += _sftpClient_OnCloseConnection;
                _sftpClient.OnOpenFile += _sftpClient_OnOpenFile;
                _sftpClient.OnError += _sftpClient_OnError;
                _sftpClient.OnSuccess += _sftpClient_OnSuccess;
                _sftpClient.OnDirectoryListing += _sftpClient_OnDirectoryListing;
                _sftpClient.OnData += _sftpClient_OnData;
                _sftpClient.OnAbsolutePath += _sftpClient_OnAbsolutePath;
                _sftpClient.OnFileAttributes += _sftpClient_OnFileAttributes;
            }
        }


        // ---------------------------- Properties and Proxy Methods --------------------------------
        // public to calling client

        public string HostName {
            get { lock (_lock) { return _hostname; } }
            // Trim strips surrounding whitespace; a null value throws NullReferenceException.
            set { lock (_lock) { _hostname = value.Trim(); } }
        }

        public int Port {
            get { lock (_lock) { return _port; } }
            set { lock (_lock) { _port = value; } }
        }

        public string UserName {
            get { lock (_lock) { return _username; } }
            // Trimmed like the host name; a null value throws NullReferenceException.
            set { lock (_lock) { _username = value.Trim(); } }
        }

        public string Password {
            get { lock (_lock) { return _password; } }
            // Unlike the user name, the password is kept exactly as given, spaces included.
            set { lock (_lock) { _password = value; } }
        }

        public List<LayerFileInfo> CurrentFileList {
            // Returns the live list, not a copy. It is cleared at the start of each ReadDirectory
            // and filled batch by batch, so it is complete only once DirectoryListReceived fires.
            get { lock (_lock) { return _currentFileList; } }
        }

        // ---------------------------- Client Notification Methods --------------------------------
        // public to calling client

        public void OpenConnection() {
            lock (_lock) {
                // Set first so that the connect callback and the SSH and SFTP handlers, which all
                // return early while it is false, act on this connection.
                _isConnectionOpen = true;

                try {
                    IPAddress hostIp;

                    // A literal IP string parses directly. A host name is resolved by DNS, taking
                    // the first IPv4 address or else the first address of any family. An empty
                    // address list makes the index throw, and the catch below reports that.
                    if (!IPAddress.TryParse(HostName, out hostIp)) {
                        IPHostEntry hostEntry = Dns.GetHostEntry(HostName);
                        hostIp = Array.Find(hostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork)
                                 ?? hostEntry.AddressList[0];
                    }

                    // The clients are rebuilt before the socket exists so that the connect
                    // callback finds them ready.
                    Initialize();
                    // The socket is always created for IPv4, whatever family hostIp has.
                    _scktClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    var endPoint = new IPEndPoint(hostIp, Port);

                    // Returns before the connect completes; the rest happens in
                    // SocketConnectCallback. Success is signalled later by ConnectionOpened, and
                    // failures arrive as FatalError.
                    _scktClient.BeginConnect(endPoint, new AsyncCallback(SocketConnectCallback), null);
                } catch (Exception ex) {
                    // Socket errors and other errors are logged differently, but both end in
                    // FatalError, and _isConnectionOpen stays true.
                    if (ex is SocketException)
                        Net.LogSocketException("Exception checking deployments.", (SocketException) ex);
                    else
                        Logger.Error("Unexpected error while opening connection.", ex);
                    OnFatalError(ex);
                }
            }
        }

        public void CloseConnection() {
            lock (_lock) {
                // Cleared first so that any callback still in flight returns early instead of
                // touching the closing socket.
                _isConnectionOpen = false;

                // When the socket is null or already disconnected, nothing else runs and
                // ConnectionClosed is not raised, so a second call produces no second event.
                if (_scktClient != null && _scktClient.Connected) {
                    _scktClient.Close();
                    _scktClient = null;
                    // The transfer stream is closed here even when the caller supplied it.
                    DisposeCurrentStream();
                    CloseCurrentHandle();
                    OnConnectionClosed(EventArgs.Empty);
                }
            }
        }

        // members for SFTP
        public static readonly Char PathSeparator = '/';
        /// <summary>
        /// Example: a 150000-byte upload goes out as blocks of 65280, 65280 and 19440 bytes at
        /// offsets 0, 65280 and 130560.
        /// </summary>
        private static readonly Int32 FileBlockSize = 65280; // max supported by SFTP
        /// <summary>
        /// Owned by this class and null once closed or after a failed connect. Most requests check
        /// it to detect a lost connection.
        /// </summary>
        private Socket _scktClient;
        private TElSSHClient _sshClient;
        private TElSftpClient _sftpClient;
        /// <summary>
        /// Names the step of the operation in flight. Every SFTP callback branches on it, so it is
        /// set before the request whose reply it describes.
        /// </summary>
        private SftpLayerState _state;
        /// <summary>
        /// Handle of the open remote file or directory. It is set in the open reply and sent back
        /// with every read, write, listing and close request.
        /// </summary>
        private byte[] _currentHandle;
        /// <summary>
        /// Remote size from the attributes reply. It is reset to 0 at the start of each transfer,
        /// and for downloads it is the position where reading stops.
        /// </summary>
        private Int64 _serverFileSize;
        /// <summary>
        /// Directory that AbsPath prefixes to every path: "." once the SFTP session opens, then the
        /// server's absolute path with a trailing separator after SetRootDirectory.
        /// </summary>
        private String _currentDir;
        /// <summary>
        /// Directory passed to SetRootDirectory, kept until the success reply asks the server to
        /// resolve it.
        /// </summary>
        private String _relDir;
        /// <summary>
        /// Count of unread bytes at the front of _receiveBuf. OnReceive lowers it, and the drain
        /// loop runs until it reaches 0.
        /// </summary>
        private Int32 _receiveLen;
        /// <summary>
        /// Local stream of the transfer in progress. Its position also serves as the remote offset
        /// for reads and writes.
        /// </summary>
        private Stream _currentStream;
        private String _currentUploadRemotePath;
        private LayerFileTransferMode _currentTransferMode;
        /// <summary>
        /// True only when DownloadFile opened the stream itself, so that CleanUpCompletedDownload
        /// disposes it; caller-supplied download streams are left open.
        /// </summary>
        private bool _closeStream;
        /// <summary>
        /// Checked by nearly every method and callback, which return at once while it is false.
        /// </summary>
        private bool _isConnectionOpen;
        private String _hostname;
        private String _username;
        private String _password;
        /// <summary>
        /// Last SSH status text. The SSH handlers write it, and OnError also passes it to
        /// FatalError.
        /// </summary>
        private String _lastSshEvent;

        /// <summary>
        /// Runs at most once, guarded by _isDisposed. The state goes to Idle first so that no
        /// callback continues a transfer. The extra DisposeCurrentStream covers the case where the
        /// socket was not connected and CloseConnection therefore did nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            lock (_lock) {
                if (_isDisposed) return;

                _state = SftpLayerState.Idle;
                CloseConnection();
                DisposeCurrentStream();

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Errors while closing are swallowed, so cleanup continues and the field is always
        /// cleared.
        /// </summary>
        private void DisposeCurrentStream() {
            lock (_lock) {
                if (_currentStream != null) {
                    try {
                        _currentStream.Close();
                    } catch {
                    }
                    _currentStream = null;
                }
            }
        }

        /// <summary>
        /// Sends a close request only while the socket is connected and a handle exists, and clears
        /// the handle without waiting for the reply. During an upload that reply arrives as
        /// OnSuccess in UploadCompleteCloseHandle, which finishes the upload.
        /// </summary>
        private void CloseCurrentHandle() {
            lock (_lock) {
                if (_scktClient != null && _scktClient.Connected && _currentHandle != null) {
                    _sftpClient.CloseHandle(_currentHandle);
                    _currentHandle = null;
                }
            }
        }

        /// <summary>
        /// Sends one block read at the stream's current position. The server's acknowledgement
        /// arrives in OnSuccess with state UploadSend, which calls this again, so blocks go out one
        /// at a time until the stream is exhausted.
        /// </summary>
        private void WriteNextBlockToFile(Stream stream) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in WriteNextBlockToFile(): not connected.");
                    return;
                }

                // Check to see if end of file.
                if (stream.Position >= stream.Length) {
                    // The state changes before the close request so that its success reply
                    // finishes the upload instead of sending another block. An empty stream
                    // reaches this point on the first call.
                    _state = SftpLayerState.UploadCompleteCloseHandle;
                    CloseCurrentHandle();
                    return;
                }

                // Build block to write to server.
                byte[] buffer = new byte[FileBlockSize];
                // A short read marks the last block, and only the bytes read are copied, so no
                // zero padding reaches the server. The remote offset is the position after the
                // read minus the bytes read: after a second full block the position is 130560, so
                // the block is written at 65280.
                int bytesRead = stream.Read(buffer, 0, FileBlockSize);
                byte[] blockBuffer;

                if (bytesRead < FileBlockSize) {
                    blockBuffer = new byte[bytesRead];
                    Array.Copy(buffer, 0, blockBuffer, 0, bytesRead);
                } else {
                    blockBuffer = buffer;
                }

                buffer = null;

                // Write block to server.
                _sftpClient.Write(_currentHandle, stream.Position - bytesRead, blockBuffer);

                // Get out before things go south.
                LayerFileTransferEventArgs eventArgs = new LayerFileTransferEventArgs(stream, _serverFileSize);
                // Progress is reported as soon as a block is sent, and OnSuccess reports again
                // once the server acknowledges it.
                OnFileUploadProgress(eventArgs);
            }
        }

        /// <summary>
        /// Requests the next block at the local stream's position, which therefore doubles as the
        /// remote offset. The data arrives in OnData, which writes it and calls this again. In
        /// Append mode the FileStream starts at the end of the local file, so a 1000-byte partial
        /// file resumes the download at remote offset 1000.
        /// </summary>
        private void ReadNextBlockFromFile(Stream stream) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                // Check to see if end of file.
                if (stream.Position >= _serverFileSize) {
                    // Stops once the local position reaches the size from the attributes reply; a
                    // zero-length remote file finishes without any read.
                    CleanUpCompletedDownload();
                    return;
                }

                // Asks for up to FileBlockSize bytes. If fewer come back, the next request simply
                // starts from the new position.
                _sftpClient.Read(_currentHandle, stream.Position, FileBlockSize);

                // Get out before things go south.
                LayerFileTransferEventArgs eventArgs = new LayerFileTransferEventArgs(stream, _serverFileSize);
                // Progress fires when a read is requested, not when its data arrives.
                OnFileDownloadProgress(eventArgs);
            }
        }

        /// <summary>
        /// Starts a listing by clearing the list and opening the directory. The open reply sends
        /// the first read, each OnDirectoryListing batch appends entries and asks for more, and a
        /// server error with code 1 closes the handle and raises DirectoryListReceived.
        /// </summary>
        public void ReadDirectory(String dir) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in ReadDirectory(): not connected.");
                    return;
                }

                _currentFileList.Clear();

                _state = SftpLayerState.OpenDirectorySentDoReadNext;
                _sftpClient.OpenDirectory(AbsPath(dir));
            }
        }

        public void ReadDirectory(String dir, String searchPattern) {
            ReadDirectory(dir);
        }

        /// <summary>
        /// An empty name makes AbsPath return the current directory itself, so "/data/" stays
        /// "/data/".
        /// </summary>
        public void ReadRootDirectory() {
            ReadDirectory(string.Empty);
        }

        /// <summary>
        /// Changes the directory that AbsPath resolves against, in three round trips. First the
        /// directory is opened to show that it exists, then OnOpenFile closes the handle at once,
        /// and on the close's success the server is asked for the absolute path. OnAbsolutePath
        /// stores that path and raises DirectoryChanged. A relative dir is resolved from the
        /// current directory.
        /// </summary>
        public void SetRootDirectory(String dir) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _relDir = dir;
                _state = SftpLayerState.ChangeDir;

                _sftpClient.OpenDirectory(AbsPath(dir));
            }
        }

        /// <summary>
        /// No attributes are set on the new directory. Success returns the state to Idle and raises
        /// DirectoryCreated.
        /// </summary>
        public void CreateDirectory(String dir) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;


                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in CreateDirectory(): not connected.");
                    return;
                }

                TElSftpFileAttributes attr = new TElSftpFileAttributes();

                _state = SftpLayerState.MakeDir;
                _sftpClient.MakeDirectory(AbsPath(dir), attr);
            }
        }

        /// <summary>
        /// Both names are resolved against the current directory; success raises FileRenamed.
        /// </summary>
        public void RenameFile(String oldName, String newName) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in RenameFile(): not connected.");
                    return;
                }

                _state = SftpLayerState.RenameFile;
                _sftpClient.RenameFile(AbsPath(oldName), AbsPath(newName));
            }
        }

        /// <summary>
        /// Success returns the state to Idle and raises no event.
        /// </summary>
        public void CopyRemoteFile(String oldName, String newName, bool overwrite) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in CopyRemoteFile(): not connected.");
                    return;
                }

                _state = SftpLayerState.CopyRemoteFile;
                _sftpClient.CopyRemoteFile(AbsPath(oldName), AbsPath(newName), overwrite);
            }
        }

        /// <summary>
        /// Shares the RemoveFile state, so its success raises FileRemoved.
        /// </summary>
        private void DeleteDirectory(string name) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in DeleteDir(): not connected.");
                    return;
                }

                _state = SftpLayerState.RemoveFile;
                _sftpClient.RemoveDirectory(AbsPath(name));
            }
        }

        /// <summary>
        /// Success raises FileRemoved, while a server error with code 2 raises FileNotFound
        /// instead.
        /// </summary>
        public void DeleteFile(String path) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in DeleteFile(): not connected.");
                    return;
                }

                _state = SftpLayerState.RemoveFile;
                _sftpClient.RemoveFile(AbsPath(path));
            }
        }

        /// <summary>
        /// Opens the local file first. Overwrite creates or truncates it; any other mode appends,
        /// which places the stream at its end and so resumes from the local length. If the file
        /// cannot be opened, FatalError is raised and no request is sent.
        /// </summary>
        public void DownloadFile(String remotePath, String localPath, LayerFileTransferMode transferMode) {
            FileStream stream;

            try {
                var fileMode = transferMode == LayerFileTransferMode.Overwrite ? FileMode.Create : FileMode.Append;
                stream = new FileStream(localPath, fileMode, FileAccess.Write, FileShare.Read);
            } catch (Exception error) {
                Logger.Error("Unexpected error while downloading file.", error);
                OnFatalError(
                    $"Error downloading. Failed to create local file: \"{localPath}\", errror: \"{error.Message}\"");
                return;
            }

            // we want to close the stream ourselves, so we flag it here when we created it
            _closeStream = true;

            DownloadStream(remotePath, stream, transferMode);
        }

        /// <summary>
        /// Starts the chain: open the remote file, request its attributes to learn the size, then
        /// read block by block until that size is reached. The stream stays open at the end unless
        /// DownloadFile created it.
        /// </summary>
        public void DownloadStream(string remotePath, Stream stream, LayerFileTransferMode transferMode) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                // Reset before the connection check so that a size left over from an earlier
                // transfer cannot end this one early.
                _serverFileSize = 0;

                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in DownloadStream(): not connected.");
                    return;
                }

                SetCurrentStream(stream);

                _state = SftpLayerState.DownloadOpen;
                _sftpClient.OpenFile(AbsPath(remotePath), 1, null);
            }
        }

        private void SetCurrentStream(Stream stream) {
            lock (_lock) {
                _currentStream = stream;
            }
        }

        /// <summary>
        /// The file is opened for reading, with read sharing. Upload cleanup disposes it, as it
        /// does every uploaded stream.
        /// </summary>
        public void UploadFile(String localPath, String remotePath, LayerFileTransferMode transferMode) {
            Stream stream;

            try {
                stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            } catch (Exception error) {
                Logger.Error("Unexpected error while uploading file.", error);
                OnFatalError(error);
                return;
            }

            UploadStream(stream, remotePath, transferMode);
        }

        /// <summary>
        /// Overwrite creates the remote file directly. Other modes open it and then read its
        /// attributes so that the upload can continue from the server's size. If that open fails
        /// with code 2, the error handler switches to Overwrite and creates the file instead.
        /// </summary>
        public void UploadStream(Stream stream, string remotePath, LayerFileTransferMode transferMode) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _serverFileSize = 0;
                if (_scktClient == null || _scktClient.Connected == false) {
                    OnFatalError("Error in UploadStream(): not connected.");
                    return;
                }

                SetCurrentStream(stream);
                _currentTransferMode = transferMode;
                _currentUploadRemotePath = remotePath;

                _state = SftpLayerState.UploadOpen;

                if (_currentTransferMode == LayerFileTransferMode.Overwrite) {
                    _sftpClient.CreateFile(AbsPath(_currentUploadRemotePath));
                } else {
                    var flags = 6;
                    _sftpClient.OpenFile(AbsPath(_currentUploadRemotePath), flags, new TElSftpFileAttributes());
                }
            }
        }

        /// <summary>
        /// Joins with '/' unless path1 already ends in '/' or '\\'. For example, ("/data", "a.txt")
        /// and ("/data/", "a.txt") both give "/data/a.txt", and an empty or null path1 gives
        /// "/a.txt".
        /// </summary>
        public string PathCombine(String path1, String path2) {
            var temp = path1;
            if (String.IsNullOrEmpty(temp) || temp[temp.Length - 1] != '\\' && temp[temp.Length - 1] != PathSeparator)
                temp += PathSeparator;
            temp += path2;

            return temp;
        }

        /// <summary>
        /// Cuts at the last '/': "/data/in/a.txt" gives "/data/in", and "/a.txt" gives an empty
        /// string. A path with no '/' makes LastIndexOf return -1, so Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetDirectory(string path) {
            return path.Substring(0, path.LastIndexOf(PathSeparator));
        }

        /// <summary>
        /// Runs the same cleanup as Dispose when the object was never disposed.
        /// </summary>
        ~SftpLayer() {
            Dispose(false);
        }

        /// <summary>
        /// Suppressing finalization skips the finalizer, since cleanup has already run.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // ------------------ socket callback ----------------------
        private void SocketConnectCallback(IAsyncResult asyncResult) {
            // Runs when the asynchronous connect finishes. The lock keeps it from overlapping
            // calls made by the caller.
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                try {
                    // EndConnect throws if the connect failed, which sends control to the catch.
                    // The credentials are copied only now, so changes made before this point still
                    // apply. Open starts the SSH handshake, whose outgoing bytes leave through
                    // _sshClient_OnSend, and then the receive loop begins.
                    _scktClient.EndConnect(asyncResult);
                    _sshClient.UserName = UserName;
                    _sshClient.Password = Password;
                    _sshClient.Open();
                    _scktClient?.BeginReceive(_receiveBuf, 0, _receiveBuf.Length, SocketFlags.None,
                        SocketReceiveCallback, _scktClient);
                } catch (Exception ex) {
                    if (ex is SocketException)
                        Net.LogSocketException("Exception checking deployments.", (SocketException) ex);
                    else
                        Logger.Error("Unexpected error receiving socket connect callback.", ex);

                    // The field is cleared before closing so that other callbacks see the socket
                    // as gone.
                    var scktTemp = _scktClient;
                    _scktClient = null;
                    scktTemp.Close();
                    OnFatalError(ex);
                }
            }
        }

        /// <summary>
        /// Handles each completed socket read and keeps the receive loop going.
        /// </summary>
        private void SocketReceiveCallback(IAsyncResult ar) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                try {
                    if (_scktClient != null && _scktClient.Connected) {
                        // EndReceive returns the byte count. A count of 0 means the peer closed
                        // the socket, which leads to CloseConnection and ConnectionClosed.
                        _receiveLen = _scktClient.EndReceive(ar);
                        // Each DataAvailable call lets the SSH client pull bytes through
                        // _sshClient_OnReceive, which lowers _receiveLen. The loop repeats until
                        // the buffer is empty or a handler has closed the connection.
                        if (_receiveLen > 0) {
                            while (_receiveLen > 0 && _sshClient != null && _isConnectionOpen) _sshClient.DataAvailable();
                            // The next read starts only after the drain, so unread bytes are never
                            // overwritten.
                            if (_scktClient != null && _isConnectionOpen)
                                _scktClient.BeginReceive(_receiveBuf, 0, _receiveBuf.Length, SocketFlags.None,
                                    SocketReceiveCallback, _scktClient);
                        } else {
                            CloseConnection();
                        }
                    }
                } catch (Exception ex) {
                    if (ex is SocketException)
                        Net.LogSocketException("Exception checking deployments.", (SocketException) ex);
                    else
                        Logger.Error("Unexpected error while receiving socket callback.", ex);
                    // The error is reported before closing, so FatalError subscribers still see
                    // the layer as open.
                    OnFatalError(ex);
                    CloseConnection();
                }
            }
        }

        // --------------------- ssh client event handlers ---------------------

        private void _sshClient_OnSend(object Sender, byte[] Buffer) {
            // Forwards the SSH client's outgoing bytes to the socket synchronously. A null socket
            // drops them, and a send failure raises FatalError and closes the connection.
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                try {
                    _scktClient?.Send(Buffer, 0, Buffer.Length, SocketFlags.None);
                } catch (Exception error) {
                    Logger.Error("Unexpected error while sending data.", error);
                    OnFatalError(error);
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Gives the SSH client up to MaxSize unread bytes and shifts the rest to the front.
        /// Example: with _receiveLen 8192 and MaxSize 5000, 5000 bytes are copied out, 3192 move to
        /// offset 0 and _receiveLen becomes 3192. With nothing unread, Written is 0.
        /// </summary>
        private void _sshClient_OnReceive(object Sender, ref byte[] Buffer, int MaxSize, out int Written) {
            lock (_lock) {
                Written = Math.Min(MaxSize, _receiveLen);

                if (_isDisposed || _isConnectionOpen == false) return;

                if (Written > 0) {
                    Array.Copy(_receiveBuf, 0, Buffer, 0, Written);
                    // Array.Copy handles overlapping source and destination ranges within the same
                    // array correctly.
                    Array.Copy(_receiveBuf, Written, _receiveBuf, 0, _receiveLen - Written);
                    _receiveLen -= Written;
                }
            }
        }

        // ---------------------- ssh client debugging methods ---------------------

        private void _sshClient_OnOpenConnection(object Sender) {
            // Like the other SSH debugging handlers, this only records text in _lastSshEvent and
            // raises no event.
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _lastSshEvent = "SSH Connection opened.";
            }
        }

        private void _sshClient_OnCloseConnection(object Sender) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _lastSshEvent = "SSH Connection closed.";
            }
        }

        /// <summary>
        /// Every SSH error ends in FatalError with a readable message: code 114 gets the
        /// authentication message and every other code gets its number.
        /// </summary>
        private void _sshClient_OnError(object Sender, int ErrorCode) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (ErrorCode == 114)
                    _lastSshEvent = "SSH authentication failed. Check user name and password.";
                else
                    _lastSshEvent = "SSH error: " + ErrorCode.ToString();
                OnFatalError(_lastSshEvent);
            }
        }

        private void _sshClient_OnAuthenticationSuccess(object Sender) {
        }

        /// <summary>
        /// Only records the number of the failed method and raises nothing itself.
        /// </summary>
        private void _sshClient_OnAuthenticationFailed(object Sender, int AuthenticationType) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _lastSshEvent = "Authentication failed. AuthenticationType = " + AuthenticationType.ToString();
            }
        }

        private void _sshClient_OnAuthenticationKeyboard(object Sender, TElStringList Prompts, bool[] Echo,
            TElStringList Responses) {
        }

        private void _sshClient_OnKeyValidate(object Sender, TElSSHKey ServerKey, ref bool Validate) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                Validate = true;
            }
        }

        // ---------------------------- Client Notification Events --------------------------------

        public event EventHandler ConnectionOpened;

        /// <summary>
        /// Each raiser invokes its event only when there are subscribers. Handlers run on the
        /// raising thread, usually while the layer's lock is held.
        /// </summary>
        protected virtual void OnConnectionOpened(EventArgs e) {
            if (ConnectionOpened != null)
                ConnectionOpened(this, e);
        }

        public event EventHandler ConnectionClosed;

        /// <summary>
        /// Raised only by CloseConnection, when it actually closes a connected socket.
        /// </summary>
        protected virtual void OnConnectionClosed(EventArgs e) {
            if (ConnectionClosed != null)
                ConnectionClosed(this, e);
        }

        public event EventHandler DirectoryListReceived;

        /// <summary>
        /// Raised after the listing handle is closed, when CurrentFileList holds every entry
        /// received.
        /// </summary>
        protected virtual void OnDirectoryListReceived(EventArgs e) {
            if (DirectoryListReceived != null)
                DirectoryListReceived(this, e);
        }

        public event EventHandler DirectoryChanged;

        /// <summary>
        /// Raised from OnAbsolutePath once _currentDir holds the new directory.
        /// </summary>
        protected virtual void OnDirectoryChanged(EventArgs e) {
            if (DirectoryChanged != null)
                DirectoryChanged(this, e);
        }

        public event EventHandler DirectoryChecked;

        protected virtual void OnDirectoryChecked(EventArgs e) {
            if (DirectoryChecked != null)
                DirectoryChecked(this, e);
        }

        public event EventHandler DirectoryCreated;

        /// <summary>
        /// Raised when a MakeDirectory request succeeds.
        /// </summary>
        protected virtual void OnDirectoryCreated(EventArgs e) {
            if (DirectoryCreated != null)
                DirectoryCreated(this, e);
        }

        public event EventHandler FileRenamed;

        protected virtual void OnFileRenamed(EventArgs e) {
            if (FileRenamed != null)
                FileRenamed(this, e);
        }

        public event EventHandler FileRemoved;

        /// <summary>
        /// Raised for both file and directory removal, since both use the RemoveFile state.
        /// </summary>
        protected virtual void OnFileRemoved(EventArgs e) {
            if (FileRemoved != null)
                FileRemoved(this, e);
        }

        public event EventHandler<LayerFileTransferEventArgs> FileUploadProgress;

        protected virtual void OnFileUploadProgress(LayerFileTransferEventArgs e) {
            if (FileUploadProgress != null)
                FileUploadProgress(this, e);
        }

        public event EventHandler<LayerFileTransferEventArgs> FileUploadComplete;

        /// <summary>
        /// Raised after the remote handle is closed. The stream in the arguments is disposed as
        /// soon as the handlers return.
        /// </summary>
        protected virtual void OnFileUploadComplete(LayerFileTransferEventArgs e) {
            if (FileUploadComplete != null)
                FileUploadComplete(this, e);
        }

        public event EventHandler<LayerFileTransferEventArgs> FileDownloadProgress;

        protected virtual void OnFileDownloadProgress(LayerFileTransferEventArgs e) {
            if (FileDownloadProgress != null)
                FileDownloadProgress(this, e);
        }

        public event EventHandler<LayerFileTransferEventArgs> FileDownloadComplete;

        /// <summary>
        /// The stream passed along is already detached from the layer. An exception thrown by a
        /// handler is logged and turned into FatalError.
        /// </summary>
        protected virtual void OnFileDownloadComplete(LayerFileTransferEventArgs e) {
            if (FileDownloadComplete != null)
                FileDownloadComplete(this, e);
        }


        /// <summary>
        /// These overloads wrap an exception or a message in FatalErrorEventArgs. Raising the event
        /// changes no state by itself.
        /// </summary>
        private void OnFatalError(Exception e) {
            OnFatalError(new FatalErrorEventArgs(e));
        }

        private void OnFatalError(String message) {
            OnFatalError(new FatalErrorEventArgs(message));
        }

        public event EventHandler<FatalErrorEventArgs> FatalError;

        protected virtual void OnFatalError(FatalErrorEventArgs e) {
            if (FatalError != null)
                FatalError(this, e);
        }

        public event EventHandler<FatalErrorEventArgs> FileNotFound;

        /// <summary>
        /// Raised when a request fails with code 2 outside the append-upload case; the current
        /// stream is closed first.
        /// </summary>
        protected virtual void OnFileNotFound(FatalErrorEventArgs e) {
            if (FileNotFound != null)
                FileNotFound(this, e);
        }

        // ------------------ sftp client event handlers ---------------------

        private void _sftpClient_OnOpenConnection(object Sender) {
            // The SFTP session is ready. Relative paths resolve against the server's starting
            // directory through ".", and ConnectionOpened tells the caller that operations may
            // start.
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _currentDir = ".";
                OnConnectionOpened(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A closed SFTP channel tears down the whole connection.
        /// </summary>
        private void _sftpClient_OnCloseConnection(object Sender) {
            CloseConnection();
        }

        /// <summary>
        /// Answers every open, of a file or a directory, and its meaning depends on _state. A
        /// listing starts reading, a directory change closes the handle at once, downloads and
        /// append uploads ask for attributes, and overwrite uploads start sending.
        /// </summary>
        private void _sftpClient_OnOpenFile(object Sender, byte[] Handle) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_state == SftpLayerState.OpenDirectorySentDoReadNext) {
                    _currentHandle = Handle;
                    _sftpClient.ReadDirectory(_currentHandle);
                    _state = SftpLayerState.ReadDirectorySent;
                } else if (_state == SftpLayerState.ChangeDir) {
                    // The directory exists. Closing the handle produces the success reply that
                    // continues the directory change.
                    _sftpClient.CloseHandle(Handle);
                } else if (_state == SftpLayerState.DownloadOpen) {
                    _currentHandle = Handle;
                    // Get the file length first and start the ball rolling.
                    _sftpClient.RequestAttributes(_currentHandle);
                } else if (_state == SftpLayerState.UploadOpen) {
                    _currentHandle = Handle;

                    if (_currentTransferMode == LayerFileTransferMode.Append) {
                        // Get the file length first and start the ball rolling.
                        _sftpClient.RequestAttributes(_currentHandle);
                    } else {
                        OnReadyToUpload(_currentStream);
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for sending blocks. It is reached straight after the open for Overwrite, or
        /// after the attributes reply has set the stream position for Append.
        /// </summary>
        private void OnReadyToUpload(Stream stream) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _state = SftpLayerState.UploadSend;
                WriteNextBlockToFile(stream);
            }
        }

        private void OnReadyToDownload(Stream stream) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _state = SftpLayerState.DownloadReceive;
                ReadNextBlockFromFile(stream);
            }
        }

        /// <summary>
        /// Error codes double as end markers here. Code 1 ends a listing or a download, and code 2
        /// during an append upload means the remote file is missing, so the upload falls back to
        /// creating it. Code 2 anywhere else raises FileNotFound, and every other code is fatal.
        /// </summary>
        private void _sftpClient_OnError(object Sender, int ErrorCode, string Comment) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_state == SftpLayerState.ReadDirectorySent && ErrorCode == 1) {
                    CloseCurrentHandle();
                    OnDirectoryListReceived(EventArgs.Empty);
                } else if (_state == SftpLayerState.DownloadReceive && ErrorCode == 1) {
                    CleanUpCompletedDownload();
                } else if (_state == SftpLayerState.UploadOpen &&
                           _currentTransferMode == LayerFileTransferMode.Append &&
                           ErrorCode == 2) {
                    // With the mode switched, the next open reply starts sending at once instead
                    // of requesting attributes, and the local stream keeps its current position.
                    _currentTransferMode = LayerFileTransferMode.Overwrite;
                    _sftpClient.CreateFile(AbsPath(_currentUploadRemotePath));
                } else if (ErrorCode == 2) {
                    DisposeCurrentStream();
                    OnFileNotFound(new FatalErrorEventArgs(Comment, null));
                } else {
                    OnFatalError(
                        $"Error {Convert.ToString(ErrorCode, 10)} with comment \"{ Comment }\".");
                }
            }
        }

        /// <summary>
        /// Success replies carry no payload, so _state tells which request finished. During an
        /// upload each acknowledged write sends the next block, and the success of the final close
        /// completes the upload.
        /// </summary>
        private void _sftpClient_OnSuccess(object Sender, string Comment) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                if (_state == SftpLayerState.ChangeDir) {
                    // The directory is resolved against the old _currentDir, with a trailing
                    // separator appended.
                    _sftpClient.RequestAbsolutePath(AbsPath(_relDir) + PathSeparator);
                } else if (_state == SftpLayerState.MakeDir) {
                    _state = SftpLayerState.Idle;
                    OnDirectoryCreated(EventArgs.Empty);
                } else if (_state == SftpLayerState.RenameFile) {
                    _state = SftpLayerState.Idle;
                    OnFileRenamed(EventArgs.Empty);
                } else if (_state == SftpLayerState.CopyRemoteFile) {
                    _state = SftpLayerState.Idle;
                } else if (_state == SftpLayerState.RemoveFile) {
                    _state = SftpLayerState.Idle;
                    OnFileRemoved(EventArgs.Empty);
                } else if (_state == SftpLayerState.UploadSend) {
                    LayerFileTransferEventArgs eventArgs = new LayerFileTransferEventArgs(_currentStream, _serverFileSize);
                    OnFileUploadProgress(eventArgs);
                    WriteNextBlockToFile(_currentStream);
                } else if (_state == SftpLayerState.UploadCompleteCloseHandle) {
                    CleanUpCompletedUpload();
                }
            }
        }

        /// <summary>
        /// Listings arrive in batches. Each batch adds its entries, skipping "." and "..", and asks
        /// for the next batch until the server answers with an error.
        /// </summary>
        private void _sftpClient_OnDirectoryListing(object Sender, TElSftpFileInfo[] Listing) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;


                if (_state == SftpLayerState.ReadDirectorySent) {
                    foreach (TElSftpFileInfo entry in Listing) {
                        if (entry.Name == ".")
                            continue;

                        if (entry.Name == "..")
                            continue;

                        _currentFileList.Add(
                            new LayerFileInfo(
                                entry.Name,
                                entry.LongName,
                                entry.Attributes.MTime,
                                entry.Attributes.Directory
                            )
                        );
                    }

                    // This repeated request keeps the listing going; the end comes through
                    // _sftpClient_OnError.
                    _sftpClient.ReadDirectory(_currentHandle);
                }
            }
        }

        /// <summary>
        /// Writing advances the local stream's position, which ReadNextBlockFromFile then uses as
        /// the next remote offset.
        /// </summary>
        private void _sftpClient_OnData(object Sender, byte[] Buffer) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                // Write the incoming Buffer data to the file stream.
                if (_currentStream != null && _state == SftpLayerState.DownloadReceive) {
                    _currentStream.Write(Buffer, 0, Buffer.Length);
                    ReadNextBlockFromFile(_currentStream);
                }
            }
        }

        /// <summary>
        /// Closes the remote handle, detaches the stream and reports completion. It runs when the
        /// position reaches the size or when a read fails with code 1.
        /// </summary>
        private void CleanUpCompletedDownload() {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                CloseCurrentHandle();
                _state = SftpLayerState.Idle;

                Stream stream = _currentStream;
                _currentStream = null;

                LayerFileTransferEventArgs eventArgs = new LayerFileTransferEventArgs(stream, _serverFileSize);
                try {
                    OnFileDownloadComplete(eventArgs);
                } catch (Exception error) {
                    Logger.Error("Unexpected exception while completing download.", error);
                    OnFatalError(error);
                } finally {
                    if (_closeStream && stream != null) {
                        stream.Dispose();
                        _closeStream = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reached when the final close succeeds. Unlike downloads, the stream is always disposed
        /// here, whether the caller supplied it or UploadFile opened it.
        /// </summary>
        private void CleanUpCompletedUpload() {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _state = SftpLayerState.Idle;

                Stream stream = _currentStream;
                _currentStream = null;

                LayerFileTransferEventArgs eventArgs = new LayerFileTransferEventArgs(stream, _serverFileSize);
                try {
                    OnFileUploadComplete(eventArgs);
                } finally {
                    stream?.Dispose();
                }
            }
        }

        /// <summary>
        /// Example: a reply of "/srv/in" becomes "/srv/in/", and an empty reply becomes "./".
        /// </summary>
        private void _sftpClient_OnAbsolutePath(object Sender, string Path) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _currentDir = Path;

                if (String.IsNullOrEmpty(_currentDir))
                    _currentDir = ".";

                if (_currentDir[_currentDir.Length - 1] != PathSeparator)
                    _currentDir += PathSeparator;

                if (_state == SftpLayerState.ChangeDir)
                    OnDirectoryChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attributes replies are requested only by downloads and append uploads. The size is
        /// stored in both cases; a download then starts reading, and an append upload starts
        /// sending from the server's size.
        /// </summary>
        private void _sftpClient_OnFileAttributes(object Sender, TElSftpFileAttributes Attributes) {
            lock (_lock) {
                if (_isDisposed || _isConnectionOpen == false) return;

                _serverFileSize = Attributes.Size;

                // Append takes effect only when the reply's IncludedAttributes has its lowest bit
                // set.
                bool doAppend = _currentTransferMode == LayerFileTransferMode.Append &&
                                (Attributes.IncludedAttributes & 1) != 0;

                if (_state == SftpLayerState.UploadOpen) {
                    // Example: with a 100-byte remote file and a 250-byte local one, the stream
                    // jumps to position 100 and the last 150 bytes go out starting at remote
                    // offset 100. If the local file is not longer than the remote one, nothing is
                    // sent and closing the handle completes the upload.
                    if (doAppend) {
                        // Check if we have nothing to do, close the handle and return.
                        if (_currentStream.Length > _serverFileSize) {
                            _currentStream.Position = _serverFileSize;
                            OnReadyToUpload(_currentStream);
                        } else {
                            _state = SftpLayerState.UploadCompleteCloseHandle;
                            CloseCurrentHandle();
                        }
                    }
                } else if (_state == SftpLayerState.DownloadOpen) {
                    // Reading starts only once the size is known, because ReadNextBlockFromFile
                    // stops at that size.
                    OnReadyToDownload(_currentStream);
                }
            }
        }

        /// <summary>
        /// Builds an ls-style permission string with read, write and execute flags for user, group
        /// and others. A directory gets a leading 'd' and 10 characters, while a file gets no
        /// leading character and 9.
        /// </summary>
        private static String WritePermissions(TElSftpFileAttributes attributes) {
            StringBuilder buf = new StringBuilder();
            if (attributes.Directory)
                buf.Append('d');

            buf.Append(attributes.UserRead ? 'r' : '-');
            buf.Append(attributes.UserWrite ? 'w' : '-');
            buf.Append(attributes.UserExecute ? 'x' : '-');

            buf.Append(attributes.GroupRead ? 'r' : '-');
            buf.Append(attributes.GroupWrite ? 'w' : '-');
            buf.Append(attributes.GroupExecute ? 'x' : '-');

            buf.Append(attributes.OtherRead ? 'r' : '-');
            buf.Append(attributes.OtherWrite ? 'w' : '-');
            buf.Append(attributes.OtherExecute ? 'x' : '-');

            return buf.ToString();
        }

        /// <summary>
        /// Resolves a name against _currentDir with PathCombine. With "." it gives "./a.txt";
        /// before the session sets _currentDir the value is null, so the result is "/a.txt".
        /// </summary>
        public String AbsPath(String fileName) {
            return PathCombine(_currentDir, fileName);
        }
    }
}
