/*
 * Runs FTP commands asynchronously and reports every outcome through events instead of return
 * values. Most public operations queue a worker on the thread pool. The workers for file and
 * directory commands skip silently if the layer is disposed or not yet open, and they take
 * _connectionLock so that commands on the one shared connection run one after another. Failures
 * are logged and raised as FatalError; a download that fails with a 550 reply is raised as
 * FileNotFound instead. Directory listings are parsed from Unix-style or DOS-style lines into one
 * reused list, and DirectoryListReceived then signals that the list is ready.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;

using ContentManager;
using ContentManager.Util;

using static Logging;

using Timer = System.Timers.Timer;

namespace ZalvaTro.Download.Layers
{
    public class FtpLayer : ILayer
    {
        /// <summary>
        /// Guards the connection settings, the disposed flag and the list reference. It is separate
        /// from _connectionLock, so property access never waits behind a long transfer that holds
        /// the connection.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Serializes the use of _connection. Workers queued at the same time from different pool
        /// threads run their commands one after another instead of interleaving them on the shared
        /// connection.
        /// </summary>
        private readonly object _connectionLock = new object();

        #region Fields
        private bool _isDisposed;
        private string _hostName;

        /// <summary>
        /// Standard FTP control port, used unless Port is set before OpenConnection runs.
        /// </summary>
        private int _port = 21;

        private string _userName;

        private string _password;

        private readonly FTPClient.FTPConnection _connection = new FTPClient.FTPConnection();

        /// <summary>
        /// Starts true, so any operation queued before a successful open returns without touching
        /// the connection. OpenConnectionCore clears it only after Open succeeds, and
        /// CloseConnection sets it again.
        /// </summary>
        private bool _isConnectionClosed = true;

        /// <summary>
        /// One instance for the object's whole life: ReadDirectoryCore clears and refills it, so a
        /// reference taken from CurrentFileList changes on every later read.
        /// </summary>
        private readonly List<LayerFileInfo> _currentFileList = new List<LayerFileInfo>();

        /// <summary>
        /// Both matchers are static and compiled once, then shared by all instances.
        /// </summary>
        private static readonly Regex _regularFileMatcher =
            new Regex(RegularFileEntryRegEx, RegexOptions.Compiled);

        private static readonly Regex _specialFileMatcher =
            new Regex(SpecialFileEntryRegEx, RegexOptions.Compiled);

        /// <summary>
        /// Used by PathCombine and GetDirectory to build and split remote paths.
        /// </summary>
        public static readonly char PathSeparator = '/';
        #endregion

        #region Properties
        public string HostName
        {
            get
            {
                lock (_lock)
                {
                    return _hostName;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Trim removes surrounding whitespace, and a null value throws here. Password
                    // below is stored untrimmed, so its spaces are kept.
                    _hostName = value.Trim();
                }
            }
        }

        public int Port
        {
            get
            {
                lock (_lock)
                {
                    return _port;
                }
            }
            set
            {
                lock (_lock)
                {
                    _port = value;
                }
            }
        }

        public string UserName
        {
            get
            {
                lock (_lock)
                {
                    return _userName;
                }
            }
            set
            {
                lock (_lock)
                {
                    _userName = value.Trim();
                }
            }
        }

        public string Password
        {
            get
            {
                lock (_lock)
                {
                    return _password;
                }
            }
            set
            {
                lock (_lock)
                {
                    _password = value;
                }
            }
        }
        #endregion

        #region Events
        public event EventHandler ConnectionOpened;

        public event EventHandler ConnectionClosed;

        public event EventHandler DirectoryChanged;

        public event EventHandler DirectoryChecked;

        public event EventHandler DirectoryCreated;

        public event EventHandler DirectoryListReceived;

        public event EventHandler<ZalvaTro.Download.FatalErrorEventArgs> FatalError;

        public event EventHandler<LayerFileTransferEventArgs> FileDownloadProgress;

        public event EventHandler<LayerFileTransferEventArgs> FileDownloadComplete;

        public event EventHandler<ZalvaTro.Download.FatalErrorEventArgs> FileNotFound;

        public event EventHandler<LayerFileTransferEventArgs> FileUploadProgress;

        public event EventHandler<LayerFileTransferEventArgs> FileUploadComplete;

        public event EventHandler FileRemoved;

        public event EventHandler FileRenamed;
        #endregion

        #region Methods - public
        /// <summary>
        /// Returns at once. The result arrives later from a pool thread as ConnectionOpened or
        /// FatalError, and operations that run before then find the layer closed and do nothing.
        /// </summary>
        public void OpenConnection()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(OpenConnectionCore);
        }

        private void OpenConnectionCore(object arg)
        {
            try
            {
                Initialize();
                _connection.Open(HostName, Port, UserName, Password, FTPClient.FTPMode.Passive);

                // Set only after Open returned, so a failed open leaves the layer closed and every
                // later operation a no-op.
                _isConnectionClosed = false;

                OnConnectionOpened(new FieldEventArgs<string>(HostName));
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while opening FTP connection.", ex);
                OnFatalError(ex);
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. If the layer is already closed it returns
        /// without raising ConnectionClosed, so a second call, or Dispose after Close, does
        /// nothing.
        /// </summary>
        public void CloseConnection()
        {
            if (_isConnectionClosed)
            {
                return;
            }

            try
            {
                _connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error while closing FTP connection.", ex);
            }
            finally
            {
                // In finally, so the layer is marked closed and ConnectionClosed fires even when
                // Close threw.
                _isConnectionClosed = true;
                OnConnectionClosed(EventArgs.Empty);
            }
        }

        public void DeleteFile(string path)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(
                DeleteFileCore,
                path);
        }

        private void DeleteFileCore(object arg)
        {
            // Checked before waiting for the lock, so a worker already waiting on _connectionLock
            // still runs after a close.
            if (_isDisposed || _isConnectionClosed)
            {
                return;
            }

            string path = (string) arg;

            // The lock covers the whole try/catch, so FileRemoved and FatalError handlers run
            // while the connection is still held.
            lock (_connectionLock)
            try
            {
                _connection.DeleteFile(path);
                OnFileRemoved(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while deleting file \"" + path + "\".", ex);
                OnFatalError(ex);
            }
        }

        public void SetRootDirectory(string dir)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(
                SetRootDirectoryCore,
                dir);
        }

        private void SetRootDirectoryCore(object arg)
        {
            if (_isDisposed || _isConnectionClosed)
            {
                return;
            }

            string dir = (string) arg;

            lock (_connectionLock)
            try
            {
                _connection.SetCurrentDirectory(dir);
                OnDirectoryChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while setting the root directory to \"" + dir + "\".", ex);
                OnFatalError(ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The check and set under _lock let only the first call reach CloseConnection, whether it
        /// comes from Dispose or the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }

            CloseConnection();
        }

        ~FtpLayer()
        {
            Dispose(false);
        }
        #endregion

        #region Methods - TransferArgs
        /// <summary>
        /// Carries three values through the single object argument of QueueUserWorkItem, which
        /// boxes the struct.
        /// </summary>
        private struct TransferArgs
        {
            internal string RemotePath;

            internal Stream Stream;

            internal LayerFileTransferMode TransferMode;
        }

        #endregion

        #region Methods - Download
        /// <summary>
        /// Takes ownership of the stream: DownloadStreamCore disposes it on every path, including
        /// when the layer is closed.
        /// </summary>
        public void DownloadStream(string remotePath, Stream stream, LayerFileTransferMode transferMode)
        {
            TransferArgs args = new TransferArgs
            {
                RemotePath = remotePath,
                Stream = stream,
                TransferMode = transferMode
            };

            System.Threading.ThreadPool.QueueUserWorkItem(DownloadStreamCore, args);
        }

        private void DownloadStreamCore(object arg)
        {
            TransferArgs args = (TransferArgs) arg;

            if (_isDisposed || _isConnectionClosed)
            {
                // The caller gave up the stream, so it is disposed here even though no transfer
                // happens.
                args.Stream.Dispose();
                return;
            }

            lock (_connectionLock)
            try
            {
                {
                    // Progress is raised once, before the transfer starts, with the target stream.
                    // It is not raised again during the copy.
                    LayerFileTransferEventArgs ea = new LayerFileTransferEventArgs(args.Stream);
                    OnFileDownloadProgress(ea);
                }

                _connection.GetStream(
                    args.RemotePath,
                    args.Stream,
                    FTPClient.FTPFileTransferType.Binary);

                {
                    LayerFileTransferEventArgs ea = new LayerFileTransferEventArgs(args.Stream);
                    OnFileDownloadComplete(ea);
                }
            }
            catch (Exception ex)
            {
                // 550 is the FTP reply code for a file that is unavailable, such as a missing
                // remote file. It is reported as FileNotFound, and every other failure is reported
                // as FatalError.
                if (ex.Message.StartsWith("550 "))
                {
                    Logger.Error("File not found exception while downloading stream.", ex);
                    OnFileNotFound(new ZalvaTro.Download.FatalErrorEventArgs(ex));
                }
                else
                {
                    Logger.Error("Unexpected exception while downloading stream.", ex);
                    OnFatalError(ex);
                }
            }
            finally
            {
                // Runs after the Complete handlers, so any handler that needs the stream's
                // contents must use them inside the handler.
                args.Stream.Dispose();
            }
        }

        /// <summary>
        /// Creates the local file synchronously on the caller's thread. If creation fails, a
        /// message-based FatalError is raised there and nothing is queued. On success, the open
        /// stream is handed to DownloadStream, which closes it.
        /// </summary>
        public void DownloadFile(string remotePath, string localPath, LayerFileTransferMode transferMode)
        {
            FileStream stream;

            try
            {
                FileMode mode;
                if (transferMode == LayerFileTransferMode.Overwrite)
                {
                    mode = FileMode.Create;
                }
                else
                {
                    mode = FileMode.Create;
                }

                // FileMode.Create truncates an existing file, and FileShare.Read lets other
                // readers open the file while it is being written.
                stream = new FileStream(
                    localPath,
                    mode,
                    FileAccess.Write,
                    FileShare.Read);
            }
            catch (Exception e)
            {
                Logger.Error(
                    "Unexpected error while downloading. Failed to create local file \"" + localPath + "\".",
                    e);

                OnFatalError(
                    string.Format(
                        "Error downloading. Failed to create local file: \"{0}\", errror: \"{1}\"",
                        localPath,
                        e.Message));

                return;
            }

            DownloadStream(remotePath, stream, transferMode);
        }

        #endregion

        #region Methods - Rename file
        /// <summary>
        /// Packs both names into one array because the worker receives a single argument.
        /// </summary>
        public void RenameFile(string oldName, string newName)
        {
            string[] tuple = new string[2];
            tuple[0] = oldName;
            tuple[1] = newName;

            System.Threading.ThreadPool.QueueUserWorkItem(RenameFileCore, tuple);
        }

        private void RenameFileCore(object arg)
        {
            if (_isDisposed || _isConnectionClosed)
            {
                return;
            }

            // Set before the try so the catch can log the names even if unpacking the array
            // failed.
            string oldName = string.Empty;
            string newName = string.Empty;

            lock (_connectionLock)
            try
            {
                string[] tuple = (string[])arg;
                oldName = tuple[0];
                newName = tuple[1];

                _connection.RenameFile(oldName, newName);
                OnFileRenamed(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while renaming file from \"" + oldName + "\" to \"" + newName + "\".", ex);
                OnFatalError(ex);
            }
        }
        #endregion

        #region Methods - Create directory
        public void CreateDirectory(string dir)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(CreateDirectoryCore, dir);
        }

        private void CreateDirectoryCore(object arg)
        {
            if (_isDisposed || _isConnectionClosed)
            {
                return;
            }

            string dir = (string)arg;

            lock (_connectionLock)
            try
            {
                _connection.MakeDir(dir);
                OnDirectoryCreated(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while creating directory \"" + dir + "\".", ex);
                OnFatalError(ex);
            }
        }
        #endregion

        #region Methods - Read directory
        /// <summary>
        /// Returns the live list, not a snapshot. The lock protects only the read of the reference,
        /// and ReadDirectoryCore fills the list under _connectionLock.
        /// </summary>
        public List<LayerFileInfo> CurrentFileList
        {
            get
            {
                lock (_lock)
                {
                    return _currentFileList;
                }
            }
        }

        /// <summary>
        /// An empty string makes ReadDirectoryCore list the current directory without changing
        /// directory.
        /// </summary>
        public void ReadRootDirectory()
        {
            ReadDirectory(string.Empty);
        }

        public void ReadDirectory(string dir)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(
                ReadDirectoryCore,
                dir);
        }

        public void ReadDirectory(string dir, string searchPattern)
        {
            ReadDirectory(dir);
        }

        private void ReadDirectoryCore(object arg)
        {
            if (_isDisposed || _isConnectionClosed)
            {
                return;
            }

            lock (_connectionLock)
            try
            {
                string dir = (string) arg;

                // Cleared before the listing. If the listing then fails, the list stays empty or
                // partly filled and DirectoryListReceived is not raised.
                _currentFileList.Clear();

                string startDir = null;
                if (!string.IsNullOrEmpty(dir))
                {
                    // Changes into the directory to list it, and returns afterwards to the
                    // directory the session started in, whatever the form of the path.
                    startDir = _connection.GetCurrentDirectory();
                    _connection.SetCurrentDirectory(dir);
                }

                // Each element is one raw text line of the server's directory listing.
                string[] fileEntries = _connection.Dir();
                foreach (string entry in fileEntries)
                {
                    try
                    {
                        Match match = _regularFileMatcher.Match(entry);
                        if (match.Success)
                        {
                            // Group 4 is everything after the timestamp, so names containing
                            // spaces stay whole.
                            string fileName = match.Groups[4].Value;
                            if (fileName == "." || fileName == "..")
                            {
                                // Skip parent and curent folders.
                                continue;
                            }

                            // The raw line is kept alongside the parsed name and time.
                            LayerFileInfo fileInfo = new LayerFileInfo(
                                fileName,
                                entry,
                                ParseTimeStamp(match.Groups[2].Value),
                                false);

                            _currentFileList.Add(fileInfo);
                        }
                        else
                        {
                            match = _specialFileMatcher.Match(entry);
                            if (match.Success)
                            {
                                // Handles DOS-style lines such as "03-05-99 02:30PM <DIR> docs".
                                // Here isDir is true and the name is "docs"; a line with a size in
                                // place of <DIR> is a file.
                                bool isDir = match.Groups["dir"].Value == "<DIR>";
                                string name = match.Groups["name"].Value;
                                // The two-digit year is offset by 2000. A month or day out of
                                // range makes the DateTime constructor throw, and the catch below
                                // skips the line.
                                int year = int.Parse(match.Groups["year"].Value) + 2000;
                                int month = int.Parse(match.Groups["month"].Value);
                                int day = int.Parse(match.Groups["day"].Value);
                                int hour = int.Parse(match.Groups["hours"].Value);
                                int minute = int.Parse(match.Groups["minutes"].Value);
                                // Converts the 12-hour clock: 12:15AM becomes 00:15 and stays
                                // there. 12:15PM becomes 00:15 and then 12:15 after the PM step.
                                // 02:30PM becomes 14:30.
                                if (hour == 12)
                                {
                                    hour = 0;
                                }

                                DateTime lastWriteTime = new DateTime(year, month, day);
                                TimeSpan time = new TimeSpan(hour, minute, 0);
                                string ampm = match.Groups["ampm"].Value;
                                if (string.Equals(ampm, "PM", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    time += TimeSpan.FromHours(12);
                                }

                                lastWriteTime = lastWriteTime + time;

                                LayerFileInfo fileInfo = new LayerFileInfo(
                                    name,
                                    entry,
                                    lastWriteTime,
                                    isDir);

                                _currentFileList.Add(fileInfo);
                            }
                            else
                            {
                                Logger.Warn("Unable to recognize the line \"" + entry +"\" as a valid file entry. Skipping.");
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one line skips only that line; the rest of the listing is
                        // still read.
                        Logger.Warn(
                            "Unable to recognize the line \"" + entry + "\" as a valid file entry. Skipping.",
                            ex);

                        continue;
                    }
                }

                // Mirrors the SetCurrentDirectory call above.
                if (startDir != null)
                {
                    _connection.SetCurrentDirectory(startDir);
                }

                // Raised after the whole list is built, so handlers can read CurrentFileList
                // directly.
                OnDirectoryListReceived(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while reading directory.", ex);
                OnFatalError(ex);
            }
        }
        #endregion

        #region Methods - Upload
        /// <summary>
        /// Opens the local file synchronously for reading. If the open fails, FatalError is raised
        /// on the caller's thread and nothing is queued. On success, the stream is handed to
        /// UploadStream, which owns it from then on.
        /// </summary>
        public void UploadFile(string localPath, string remotePath, LayerFileTransferMode transferMode)
        {
            Stream stream;
            try
            {
                stream = new FileStream(
                    localPath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "Unexpected exception while uploading file from \"" + localPath +
                    "\" to \"" + remotePath + "\".",
                    ex);

                OnFatalError(ex);
                return;
            }

            UploadStream(stream, remotePath, transferMode);
        }

        /// <summary>
        /// Takes ownership of the stream: UploadStreamCore disposes it whether the upload succeeds,
        /// fails, or is skipped.
        /// </summary>
        public void UploadStream(Stream stream, string remotePath, LayerFileTransferMode transferMode)
        {
            TransferArgs args = new TransferArgs
            {
                Stream = stream,
                RemotePath = remotePath,
                TransferMode = transferMode
            };

            System.Threading.ThreadPool.QueueUserWorkItem(UploadStreamCore, args);
        }

        private void UploadStreamCore(object arg)
        {
            TransferArgs args = (TransferArgs) arg;

            if (_isDisposed || _isConnectionClosed)
            {
                args.Stream.Dispose();
                return;
            }

            lock (_connectionLock)
            try
            {
                {
                    LayerFileTransferEventArgs ea = new LayerFileTransferEventArgs(args.Stream);
                    // Raised once before SendStream, as for downloads, not repeatedly during the
                    // transfer.
                    OnFileUploadProgress(ea);
                }

                _connection.SendStream(
                    args.Stream,
                    args.RemotePath,
                    FTPClient.FTPFileTransferType.Binary);

                {
                    LayerFileTransferEventArgs ea = new LayerFileTransferEventArgs(args.Stream);
                    OnFileUploadComplete(ea);
                }
            }
            catch (Exception ex)
            {
                // Unlike downloads, every upload failure, including a 550 reply, goes to
                // FatalError.
                Logger.Error("Unexpected exception while uploading stream.", ex);
                OnFatalError(ex);
            }
            finally
            {
                args.Stream.Dispose();
            }
        }
        #endregion

        #region Methods - protected
        private void Initialize()
        {
        }

        private void OnFatalError(Exception ex)
        {
            OnFatalError(new ZalvaTro.Download.FatalErrorEventArgs(ex));
        }

        private void OnFatalError(string message)
        {
            OnFatalError(new ZalvaTro.Download.FatalErrorEventArgs(message));
        }

        /// <summary>
        /// Handlers run on the thread that raised the error. That is a pool thread for queued work,
        /// or the caller's thread for local-file failures in DownloadFile and UploadFile.
        /// </summary>
        protected virtual void OnFatalError(ZalvaTro.Download.FatalErrorEventArgs e)
        {
            if (FatalError != null)
            {
                FatalError(this, e);
            }
        }

        private void OnConnectionOpened(FieldEventArgs<string> e)
        {
            if (ConnectionOpened != null)
            {
                ConnectionOpened(this, e);
            }
        }

        private void OnDirectoryChanged(EventArgs e)
        {
            if (DirectoryChanged != null)
            {
                DirectoryChanged(this, e);
            }
        }

        private void OnDirectoryChecked(EventArgs e)
        {
            if (DirectoryChecked != null)
            {
                DirectoryChecked(this, e);
            }
        }

        private void OnDirectoryListReceived(EventArgs e)
        {
            if (DirectoryListReceived != null)
            {
                DirectoryListReceived(this, e);
            }
        }

        private void OnDirectoryCreated(EventArgs e)
        {
            if (DirectoryCreated != null)
            {
                DirectoryCreated(this, e);
            }
        }

        private void OnFileNotFound(ZalvaTro.Download.FatalErrorEventArgs e)
        {
            if (FileNotFound != null)
            {
                FileNotFound(this, e);
            }
        }

        private void OnFileUploadProgress(LayerFileTransferEventArgs e)
        {
            if (FileUploadProgress != null)
            {
                FileUploadProgress(this, e);
            }
        }

        private void OnFileUploadComplete(LayerFileTransferEventArgs e)
        {
            if (FileUploadComplete != null)
            {
                FileUploadComplete(this, e);
            }
        }

        private void OnFileDownloadProgress(LayerFileTransferEventArgs e)
        {
            if (FileDownloadProgress != null)
            {
                FileDownloadProgress(this, e);
            }
        }

        private void OnFileDownloadComplete(LayerFileTransferEventArgs e)
        {
            if (FileDownloadComplete != null)
            {
                FileDownloadComplete(this, e);
            }
        }

        private void OnFileRenamed(EventArgs e)
        {
            if (FileRenamed != null)
            {
                FileRenamed(this, e);
            }
        }

        private void OnFileRemoved(EventArgs e)
        {
            if (FileRemoved != null)
            {
                FileRemoved(this, e);
            }
        }

        private void OnConnectionClosed(EventArgs e)
        {
            if (ConnectionClosed != null)
            {
                ConnectionClosed(this, e);
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Matches Unix-style lines such as "-rw-r--r-- 1 owner group 1234 Mar 05 14:30 a b.txt".
        /// Group 1 ends at the size "1234 ". Group 2 is "Mar 05 14:30". Group 3 is the time, or a
        /// four-digit year for older files. Group 4 is "a b.txt".
        /// </summary>
        private const string RegularFileEntryRegEx = @"(.+\d+\s+)(\w\w\w\s+\d+\s+(\d\d\:\d\d|\d\d\d\d))\s+(.+)";

        /// <summary>
        /// Named groups cover the DOS-style format: month-day-year, a time with a two-character
        /// AM/PM suffix, then either &lt;DIR&gt; or a size, then the name.
        /// </summary>
        private const string SpecialFileEntryRegEx =
            @"(?<month>\d\d)-(?<day>\d\d)-(?<year>\d\d)\s+(?<hours>\d\d):(?<minutes>\d\d)(?<ampm>..)\s+(?<dir><DIR>|(?<size>\d+))\s+(?<name>.+)";

        /// <summary>
        /// Takes the regular matcher's group 2. For "Mar 05 14:30", the date "Mar 05" is parsed in
        /// US culture, which supplies the current year, and 14:30 is added. For "Mar 05  2023" the
        /// text after index 7 has no colon, so the whole string is parsed, year included.
        /// </summary>
        private static DateTime ParseTimeStamp(string timeStamp)
        {
            if (timeStamp.Length == 4) // no time info for the given file...
            {
                return DateTime.Parse(timeStamp, I18n.UsCulture);
            }

            // Relies on the month-and-day part being exactly six characters, as in "Mar 05" or
            // "Mar  5". With either form, Substring(7) starts at the time.
            string date = timeStamp.Substring(0, 6);

            string time = timeStamp.Substring(7);
            if (time.Contains(":"))
            {
                TimeSpan timeSpan = TimeSpan.Parse(time);
                return DateTime.Parse(date, I18n.UsCulture) + timeSpan;
            }

            return DateTime.Parse(timeStamp, I18n.UsCulture);
        }

        /// <summary>
        /// Adds a forward slash unless path1 already ends in a slash or backslash. ("a","b") gives
        /// "a/b". ("a/","b") and ("a\\","b") keep their separator. An empty or null path1 gives
        /// "/b".
        /// </summary>
        public string PathCombine(string path1, string path2)
        {
            string root = path1;
            if (string.IsNullOrEmpty(root) ||
                (root[root.Length - 1] != '\\' && root[root.Length - 1] != PathSeparator))
            {
                root += PathSeparator;
            }

            root += path2;
            return root;
        }

        /// <summary>
        /// "dir/sub/f.txt" gives "dir/sub", and "/f.txt" gives an empty string. A path with no '/'
        /// makes LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetDirectory(string path)
        {
            return path.Substring(0, path.LastIndexOf(PathSeparator));
        }
        #endregion
    }
}
