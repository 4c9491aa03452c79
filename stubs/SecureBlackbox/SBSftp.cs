// Stand-in for SecureBlackbox's SFTP client (not served by any registry). Every request returns at once and is
// answered later through the events, in order, from one worker thread, as the original's asynchronous requests are:
// a handle (OnOpenFile), data (OnData), a listing, attributes, a path, or a status (OnSuccess / OnError with the SFTP
// status code: 1 end of file, 2 no such file, 3 permission denied, 4 failure). The requests are carried out by
// SSH.NET's SftpClient over the SSH connection of the tunnel's client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using SBSftpCommon;
using SBSSHClient;
using SBSSHCommon;

namespace SBSftp
{
    public delegate void TSBSftpFileOpenEvent(object Sender, byte[] Handle);
    public delegate void TSBSftpErrorEvent(object Sender, int ErrorCode, string Comment);
    public delegate void TSBSftpSuccessEvent(object Sender, string Comment);
    public delegate void TSBSftpDirectoryListingEvent(object Sender, TElSftpFileInfo[] Listing);
    public delegate void TSBSftpDataEvent(object Sender, byte[] Buffer);
    public delegate void TSBSftpAbsolutePathEvent(object Sender, string Path);
    public delegate void TSBSftpFileAttributesEvent(object Sender, TElSftpFileAttributes Attributes);

    public class TElSftpClient : ITunnelUser
    {
        private const int StatusEof = 1;
        private const int StatusNoSuchFile = 2;
        private const int StatusPermissionDenied = 3;
        private const int StatusFailure = 4;
        private const int StatusFileAlreadyExists = 11;

        private const int FlagRead = 1;
        private const int FlagWrite = 2;
        private const int FlagAppend = 4;
        private const int FlagCreate = 8;
        private const int FlagTruncate = 16;

        private readonly BlockingCollection<Action> _requests = new BlockingCollection<Action>();
        private readonly Dictionary<string, OpenHandle> _handles = new Dictionary<string, OpenHandle>();
        private TElSubsystemSSHTunnel _tunnel;
        private SftpClient _client;
        private int _nextHandle;

        private class OpenHandle
        {
            public string Path;
            public SftpFileStream Stream;
            public bool IsDirectory;
            public bool Listed;
        }

        public TElSftpClient()
        {
            var worker = new Thread(Work) { IsBackground = true, Name = "SFTP requests" };
            worker.Start();
        }

        public TElSubsystemSSHTunnel Tunnel
        {
            get { return _tunnel; }
            set
            {
                if (_tunnel != null)
                {
                    _tunnel.User = null;
                }
                _tunnel = value;
                if (_tunnel != null)
                {
                    _tunnel.User = this;
                }
            }
        }

        public event TNotifyEvent OnOpenConnection;
        public event TNotifyEvent OnCloseConnection;
        public event TSBSftpFileOpenEvent OnOpenFile;
        public event TSBSftpErrorEvent OnError;
        public event TSBSftpSuccessEvent OnSuccess;
        public event TSBSftpDirectoryListingEvent OnDirectoryListing;
        public event TSBSftpDataEvent OnData;
        public event TSBSftpAbsolutePathEvent OnAbsolutePath;
        public event TSBSftpFileAttributesEvent OnFileAttributes;

        void ITunnelUser.ConnectionOpened(SftpClient client)
        {
            Post(() =>
            {
                _client = client;
                OnOpenConnection?.Invoke(this);
            });
        }

        void ITunnelUser.ConnectionClosed()
        {
            Post(() =>
            {
                CloseAllHandles();
                _client = null;
                OnCloseConnection?.Invoke(this);
            });
        }

        public void OpenDirectory(string path)
        {
            Request(client =>
            {
                if (!client.GetAttributes(path).IsDirectory)
                {
                    OnError?.Invoke(this, StatusFailure, "Not a directory: " + path);
                    return;
                }
                OnOpenFile?.Invoke(this, NewHandle(new OpenHandle { Path = path, IsDirectory = true }));
            });
        }

        /// <summary>
        /// The first read of a directory handle gives the whole listing; the next gives end of file.
        /// </summary>
        public void ReadDirectory(byte[] handle)
        {
            Request(client =>
            {
                OpenHandle open = Find(handle);
                if (open.Listed)
                {
                    OnError?.Invoke(this, StatusEof, "End of directory");
                    return;
                }
                open.Listed = true;
                TElSftpFileInfo[] listing = client.ListDirectory(open.Path)
                    .Select(f => new TElSftpFileInfo(f.Name, LongName(f), new TElSftpFileAttributes(f.Attributes)))
                    .ToArray();
                OnDirectoryListing?.Invoke(this, listing);
            });
        }

        public void OpenFile(string path, int modes, TElSftpFileAttributes attributes)
        {
            Request(client =>
            {
                bool exists = client.Exists(path);
                if (!exists && (modes & FlagCreate) == 0)
                {
                    OnError?.Invoke(this, StatusNoSuchFile, "No such file: " + path);
                    return;
                }

                FileMode mode = (modes & FlagTruncate) != 0 ? FileMode.Create
                              : exists ? FileMode.Open : FileMode.CreateNew;
                FileAccess access = (modes & (FlagWrite | FlagAppend)) == 0 ? FileAccess.Read
                                  : (modes & FlagRead) != 0 ? FileAccess.ReadWrite : FileAccess.Write;
                SftpFileStream stream = client.Open(path, mode, access);
                OnOpenFile?.Invoke(this, NewHandle(new OpenHandle { Path = path, Stream = stream }));
            });
        }

        /// <summary>
        /// Creates the file, or empties an existing one, for writing.
        /// </summary>
        public void CreateFile(string path)
        {
            Request(client =>
            {
                SftpFileStream stream = client.Open(path, FileMode.Create, FileAccess.Write);
                OnOpenFile?.Invoke(this, NewHandle(new OpenHandle { Path = path, Stream = stream }));
            });
        }

        public void Read(byte[] handle, long offset, int length)
        {
            Request(client =>
            {
                SftpFileStream stream = Find(handle).Stream;
                stream.Position = offset;
                byte[] buffer = new byte[length];
                int read = stream.Read(buffer, 0, length);
                if (read <= 0)
                {
                    OnError?.Invoke(this, StatusEof, "End of file");
                    return;
                }
                if (read < length)
                {
                    Array.Resize(ref buffer, read);
                }
                OnData?.Invoke(this, buffer);
            });
        }

        public void Write(byte[] handle, long offset, byte[] data)
        {
            Request(client =>
            {
                SftpFileStream stream = Find(handle).Stream;
                stream.Position = offset;
                stream.Write(data, 0, data.Length);
                stream.Flush();
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        public void RequestAttributes(byte[] handle)
        {
            Request(client =>
            {
                OpenHandle open = Find(handle);
                open.Stream?.Flush();
                OnFileAttributes?.Invoke(this, new TElSftpFileAttributes(client.GetAttributes(open.Path)));
            });
        }

        public void RequestAbsolutePath(string path)
        {
            Request(client => OnAbsolutePath?.Invoke(this, client.Get(path).FullName));
        }

        public void CloseHandle(byte[] handle)
        {
            Request(client =>
            {
                OpenHandle open;
                lock (_handles)
                {
                    string key = Key(handle);
                    if (!_handles.TryGetValue(key, out open))
                    {
                        OnError?.Invoke(this, StatusFailure, "Invalid handle");
                        return;
                    }
                    _handles.Remove(key);
                }
                open.Stream?.Dispose();
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        public void MakeDirectory(string path, TElSftpFileAttributes attributes)
        {
            Request(client =>
            {
                client.CreateDirectory(path);
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        public void RenameFile(string oldPath, string newPath)
        {
            Request(client =>
            {
                client.RenameFile(oldPath, newPath);
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        /// <summary>
        /// A copy on the server, made by reading the source and writing the target through this
        /// session; with overwrite false an existing target is an error.
        /// </summary>
        public void CopyRemoteFile(string sourcePath, string destinationPath, bool overwrite)
        {
            Request(client =>
            {
                if (!overwrite && client.Exists(destinationPath))
                {
                    OnError?.Invoke(this, StatusFileAlreadyExists, "File already exists: " + destinationPath);
                    return;
                }
                using (SftpFileStream source = client.Open(sourcePath, FileMode.Open, FileAccess.Read))
                using (SftpFileStream target = client.Open(destinationPath, FileMode.Create, FileAccess.Write))
                {
                    source.CopyTo(target);
                }
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        public void RemoveFile(string path)
        {
            Request(client =>
            {
                client.DeleteFile(path);
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        public void RemoveDirectory(string path)
        {
            Request(client =>
            {
                client.DeleteDirectory(path);
                OnSuccess?.Invoke(this, string.Empty);
            });
        }

        /// <summary>
        /// Queues a request; its SSH.NET errors become OnError with the matching status code.
        /// </summary>
        private void Request(Action<SftpClient> request)
        {
            Post(() =>
            {
                SftpClient client = _client;
                if (client == null || !client.IsConnected)
                {
                    OnError?.Invoke(this, StatusFailure, "Not connected");
                    return;
                }
                try
                {
                    request(client);
                }
                catch (SftpPathNotFoundException ex)
                {
                    OnError?.Invoke(this, StatusNoSuchFile, ex.Message);
                }
                catch (SftpPermissionDeniedException ex)
                {
                    OnError?.Invoke(this, StatusPermissionDenied, ex.Message);
                }
                catch (Exception ex) when (ex is SshException || ex is IOException || ex is InvalidOperationException || ex is KeyNotFoundException)
                {
                    OnError?.Invoke(this, StatusFailure, ex.Message);
                }
            });
        }

        private void Post(Action action)
        {
            _requests.Add(action);
        }

        private void Work()
        {
            foreach (Action action in _requests.GetConsumingEnumerable())
            {
                action();
            }
        }

        private byte[] NewHandle(OpenHandle open)
        {
            byte[] handle = BitConverter.GetBytes(Interlocked.Increment(ref _nextHandle));
            lock (_handles)
            {
                _handles[Key(handle)] = open;
            }
            return handle;
        }

        /// <exception cref="KeyNotFoundException">The handle is not open.</exception>
        private OpenHandle Find(byte[] handle)
        {
            lock (_handles)
            {
                return _handles[Key(handle)];
            }
        }

        private static string Key(byte[] handle)
        {
            return handle == null ? string.Empty : Convert.ToBase64String(handle);
        }

        private void CloseAllHandles()
        {
            lock (_handles)
            {
                foreach (OpenHandle open in _handles.Values)
                {
                    open.Stream?.Dispose();
                }
                _handles.Clear();
            }
        }

        /// <summary>
        /// An "ls -l" style line for the entry, as SFTP servers send with each name.
        /// </summary>
        private static string LongName(ISftpFile file)
        {
            SftpFileAttributes a = file.Attributes;
            char[] mode =
            {
                a.IsDirectory ? 'd' : '-',
                a.OwnerCanRead ? 'r' : '-', a.OwnerCanWrite ? 'w' : '-', a.OwnerCanExecute ? 'x' : '-',
                a.GroupCanRead ? 'r' : '-', a.GroupCanWrite ? 'w' : '-', a.GroupCanExecute ? 'x' : '-',
                a.OthersCanRead ? 'r' : '-', a.OthersCanWrite ? 'w' : '-', a.OthersCanExecute ? 'x' : '-',
            };
            return new string(mode) + " 1 " + a.UserId + " " + a.GroupId + " " + a.Size + " "
                   + a.LastWriteTime.ToString("MMM dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + " " + file.Name;
        }
    }
}
