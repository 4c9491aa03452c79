/*
 * Exposes a local folder or network share through the layer interface, doing each file operation
 * on a thread-pool worker and reporting the outcome through events instead of return values.
 * OpenConnection queues a worker that, for a path not on a local drive, registers the share with
 * WNetAddConnection2 using the stored credentials, then makes that path the root and marks the
 * connection open. The public methods combine relative paths with the current root before
 * queueing, so the root should be set first. Shared state sits behind one lock object, and workers
 * recheck disposal and the open flag before raising success events. Transfers copy through a 64
 * KiB buffer using chained asynchronous reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ContentManager.Util;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Layers
{
	public class LanLayer : ILayer, IDisposable
	{
		/// <summary>
		/// Set once, under the lock, by Dispose; workers read it to drop their success events after
		/// disposal.
		/// </summary>
		private bool _isDisposed;
		private string _userName, _password;

		public string HostName
		{
			get { return string.Empty; }
			set {}
		}

		public int Port
		{
			get { return 0; }
			set {}
		}

		public string UserName
		{
			get { lock(_lock) return _userName; }
			set { lock(_lock) _userName = value; }
		}

		public string Password
		{
			get { lock(_lock) return _password; }
			set { lock(_lock) _password = value; }
		}

		public List<LayerFileInfo> CurrentFileList
		{
			// The same list instance is returned every time; ReadDirectoryCore clears and refills
			// it under the lock after each listing.
			get { lock(_lock) return _currentFileList; }
		}

		public bool IsConnectionOpen
		{
			get { lock(_lock) return _isConnectionOpen; }
		}

		/// <summary>
		/// Share or folder path from the constructor; OpenConnection hands it to
		/// SetRootDirectoryCore, which makes it the root.
		/// </summary>
		private string RootPath { get; }

		private readonly object _lock = new object();
		private readonly List<LayerFileInfo> _currentFileList = new List<LayerFileInfo>();
		private bool _isConnectionOpen;
		/// <summary>
		/// Base for AbsolutePath and the folder listed when no directory is given; it starts as the
		/// user's Documents folder and is replaced when the connection opens.
		/// </summary>
		private DirectoryInfo _rootDirectory;

		public LanLayer(string rootPath)
		{
			this.RootPath = rootPath ?? throw new ArgumentNullException(nameof(rootPath));
			try
			{
				// If the folder lookup throws, the exception is swallowed and the root stays null;
				// listing the root then raises FatalError with a message.
				_rootDirectory = new DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
			}
			catch
			{}
		}

		public void ReadRootDirectory()
		{
			ReadDirectory(null);
		}

		public void ReadDirectory(string dir)
		{
			ReadDirectory(dir, null);
		}

		public void ReadDirectory(string dir, string searchPattern)
		{
			lock (_lock)
			{
				// A null or empty dir is passed on unchanged so the worker lists the root; other
				// paths are resolved here, against the root as it is at call time.
				if (!string.IsNullOrEmpty(dir))
					dir = AbsolutePath(dir);

				ThreadPool.QueueUserWorkItem(ReadDirectoryCore, new Tuple<string, string>(dir, searchPattern));
			}
		}

		private void ReadDirectoryCore(object arg)
		{
			try
			{
				string? dir = ((Tuple<string?, string?>)arg).Item1;
				string? searchPattern = ((Tuple<string?, string?>)arg).Item2;

				DirectoryInfo directory;
				if (string.IsNullOrEmpty(dir))
				{
					lock (_lock)
						directory = _rootDirectory;
					if (directory == null)
					{
						OnFatalError("Missing required directory path.");
						return;
					}
				}
				else
					directory = new DirectoryInfo(dir);

				List<LayerFileInfo> fileList = new List<LayerFileInfo>();

				// A null or empty pattern becomes "*". The pattern filters files only;
				// subdirectories are always listed in full, after the files.
				String searchSpec = string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern;

				foreach (FileInfo fileInfo in directory.GetFiles(searchSpec))
					fileList.Add(new LayerFileInfo(fileInfo));

				foreach (DirectoryInfo subDirectory in directory.GetDirectories())
					fileList.Add(new LayerFileInfo(subDirectory));

				lock (_lock)
				{
					// A listing that finishes after Dispose or CloseConnection is dropped without
					// touching the list or raising an event.
					if (_isDisposed || !_isConnectionOpen)
						return;

					_currentFileList.Clear();
					_currentFileList.AddRange(fileList);
				}

				OnDirectoryListReceived(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				// Any directory API exception, including a missing directory, becomes FatalError
				// instead of escaping to the thread pool.
				OnFatalError(ex);
			}

		}

		/// <summary>
		/// Returns at once; ConnectionOpened or FatalError arrives later from the worker thread.
		/// </summary>
		public void OpenConnection()
		{
			ThreadPool.QueueUserWorkItem(SetRootDirectoryCore, RootPath);
		}

		public void CloseConnection()
		{
			// The flag flips only once, so a second call raises no event. When Dispose calls this
			// it already holds the lock; Monitor is reentrant, so this nests instead of blocking.
			lock (_lock)
			{
				if (!_isConnectionOpen)
					return;

				_isConnectionOpen = false;
			}

			OnConnectionClosed(EventArgs.Empty);
		}

		public void DeleteFile(string path)
		{
			path = AbsolutePath(path);

			ThreadPool.QueueUserWorkItem(DeleteFileCore, path);
		}

		private void DeleteFileCore(object arg)
		{
			string? path = (string?)arg;

			Exception? exception = null;
			try
			{
				// File.Delete does not throw for a missing file, so deleting a path that does not
				// exist still raises FileRemoved.
				File.Delete(path);

				lock (_lock)
				{
					// Returning here after disposal or close skips both FileRemoved and
					// FatalError.
					if (_isDisposed || !_isConnectionOpen)
						return;
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}

			if (exception != null)
				OnFatalError(exception);
			else
				OnFileRemoved(EventArgs.Empty);
		}

		/// <summary>
		/// Raises DirectoryChanged synchronously; the argument is not read and the root stays as
		/// OpenConnection set it.
		/// </summary>
		public void SetRootDirectory(string dir)
		{
			OnDirectoryChanged(EventArgs.Empty);
		}

		private void SetRootDirectoryCore(object? arg)
		{
			try
			{
				string path = (string)arg!;

				// Local-drive paths skip share registration. A remote path is registered only
				// while the connection is not yet open, checked under the lock.
				bool shouldConnect = !IO.IsOnLocalDrive(path);
				if (shouldConnect)
				{
					lock (_lock)
						shouldConnect = !_isConnectionOpen;
				}

				if (shouldConnect)
				{
					var nr = new NETRESOURCE
					{
						RType = (uint)DEFINES.RESOURCETYPE_DISK,
						LocalName = string.Empty,
						Provider = string.Empty,
						RemoteName = path
					};

					var userName = string.IsNullOrEmpty(UserName) ? null : UserName;
					// With a user name, an empty password becomes "" and is sent; without one it
					// becomes null. Examples: ("svc","") gives user "svc", password ""; ("","")
					// gives null, null; ("","x") gives null, "x".
					var password = string.IsNullOrEmpty(Password) ? userName == null ? null : string.Empty : Password;

					// A failed registration is not fatal: it is logged only when
					// Net.ShouldLogNetError allows it, and the root is still set and marked open,
					// so later file access reports any error through FatalError.
					var result = Net.WNetAddConnection2(nr, password, userName, 0x00000000);
					if (Net.ShouldLogNetError((int)result))
					{
						Logging.Logger.Warn("WNetAddConnection2 failed with error code " + result + ". Path: \"" + path + "\"", new System.ComponentModel.Win32Exception((int)result));
					}
				}

				lock (_lock)
				{
					if (_isDisposed)
						return;

					// The root and the open flag change together under the lock, so callers of
					// AbsolutePath see both or neither; ConnectionOpened is raised while the lock
					// is held.
					_rootDirectory = new DirectoryInfo(path);

					_isConnectionOpen = true;
					OnConnectionOpened(EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				OnFatalError(ex);
			}
		}

		~LanLayer()
		{
			// Dispose(false) still takes the lock and may raise ConnectionClosed, here on the
			// finalizer thread.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (_lock)
			{
				if (_isDisposed)
					return;

				// Closing comes before the disposed flag is set so ConnectionClosed fires once;
				// running workers then see the connection closed and stop raising events.
				CloseConnection();

				_isDisposed = true;
			}
		}

		public void RenameFile(string oldName, string newName)
		{
			lock (_lock)
			{
				// Both names are resolved against the root when the rename is queued, not when it
				// runs.
				string[] args = new string[] { AbsolutePath(oldName), AbsolutePath(newName) };

				ThreadPool.QueueUserWorkItem(RenameFileCore, args);
			}
		}

		private void RenameFileCore(object arg)
		{
			try
			{
				string[] args = (string[])arg;
				string oldName = args[0];
				string newName = args[1];

				IO.MoveFile(oldName, newName);

				lock (_lock)
				{
					if (_isDisposed || !_isConnectionOpen)
						return;
				}

				OnFileRenamed(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				OnFatalError(ex);
			}
		}

		public void CreateDirectory(string dir)
		{
			lock (_lock)
			{
				dir = AbsolutePath(dir);

				ThreadPool.QueueUserWorkItem(CreateDirectoryCore, dir);
			}
		}

		private void CreateDirectoryCore(object arg)
		{
			try
			{
				Directory.CreateDirectory((string)arg);

				lock (_lock)
				{
					if (_isDisposed || !_isConnectionOpen)
						return;
				}

				OnDirectoryCreated(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				OnFatalError(ex);
			}
		}

		public void DownloadStream(string remotePath, Stream stream, LayerFileTransferMode transferMode)
		{
			lock (_lock)
			{
				// From here the transfer owns the caller's stream: TransferState disposes it on
				// completion, on error and when the transfer is abandoned.
				TransferArgs args = new TransferArgs() { RemotePath = AbsolutePath(remotePath), Stream = stream, TransferMode = transferMode };

				ThreadPool.QueueUserWorkItem(DownloadStreamCore, args);
			}
		}

		private void DownloadStreamCore(object arg)
		{
			TransferState state = new TransferState();
			try
			{
				TransferArgs args = (TransferArgs)arg;

				// FileShare.Read lets other readers open the file at the same time. A missing file
				// raises FileNotFound; a missing directory or any other failure raises FatalError.
				state.InStream = new FileStream(args.RemotePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				state.OutStream = args.Stream;

				state.InStream.BeginRead(state.Buffer, 0, state.Buffer.Length, DownloadStreamCallback, state);
			}
			catch (FileNotFoundException fnfException)
			{
				state.Dispose();
				OnFileNotFound(new FatalErrorEventArgs(fnfException));
			}
			catch (Exception exception)
			{
				state.Dispose();
				OnFatalError(exception);
			}
		}

		private void DownloadStreamCallback(IAsyncResult ar)
		{
			TransferState state = (TransferState)ar.AsyncState;

			bool shouldContinue;
			// Checked before EndRead: if the layer was disposed or closed, the transfer stops
			// quietly, both streams are disposed and no event is raised.
			lock (_lock)
				shouldContinue = !_isDisposed && _isConnectionOpen;

			if (shouldContinue)
			{
				try
				{
					int bytesRead;
					bytesRead = state.InStream.EndRead(ar);

					if (bytesRead > 0)
					{
						// Progress reports the input stream and its length before writing. A
						// 200,000-byte file reads 65,536 three times and then 3,392, giving four
						// progress events; the fifth, zero-byte read ends the transfer.
						OnFileDownloadProgress(new LayerFileTransferEventArgs(state.InStream, state.InStream.Length));
						state.OutStream.Write(state.Buffer, 0, bytesRead);
						state.InStream.BeginRead(state.Buffer, 0, state.Buffer.Length, DownloadStreamCallback, state);
					}
					else
					{
						// The read returned no data. Check the connection before concluding we're done.
						lock (_lock)
							shouldContinue = !_isDisposed && _isConnectionOpen;
						if (shouldContinue)
						{
							try
							{
								// The output stream is disposed in the finally right after this
								// event, so handlers can use it only while the event runs.
								OnFileDownloadComplete(new LayerFileTransferEventArgs(state.OutStream));
							}
							finally
							{
								state.Dispose();
							}
						}
					}
				}
				catch (Exception ex)
				{
					state.Dispose();

					OnFatalError(ex);
				}
			}
			else
				state.Dispose();
		}

		public void DownloadFile(string remotePath, string localPath, LayerFileTransferMode transferMode)
		{
			try
			{
				// Creates or truncates the local file; the stream then passes to the transfer,
				// which disposes it.
				FileStream file = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);

				DownloadStream(remotePath, file, transferMode);
			}
			catch (Exception exception)
			{
				OnFatalError(exception);
			}
		}

		public void UploadStream(Stream stream, string remotePath, LayerFileTransferMode transferMode)
		{
			lock (_lock)
			{
				TransferArgs args = new TransferArgs() { RemotePath = AbsolutePath(remotePath), Stream = stream, TransferMode = transferMode };

				ThreadPool.QueueUserWorkItem(UploadStreamCore, args);
			}
		}

		private void UploadStreamCore(object arg)
		{
			TransferState state = new TransferState();
			try
			{
				TransferArgs args = (TransferArgs)arg;

				state.InStream = args.Stream;
				// FileMode.Create truncates an existing destination file before copying.
				state.OutStream = new FileStream(args.RemotePath, FileMode.Create, FileAccess.Write, FileShare.None);

				state.InStream.BeginRead(state.Buffer, 0, state.Buffer.Length, UploadStreamCallback, state);
			}
			catch (Exception exception)
			{
				state.Dispose();
				OnFatalError(exception);
			}
		}

		private void UploadStreamCallback(IAsyncResult ar)
		{
			TransferState state = (TransferState)ar.AsyncState;

			bool shouldContinue;
			lock (_lock)
				shouldContinue = !_isDisposed && _isConnectionOpen;

			if (shouldContinue)
			{
				try
				{
					int bytesRead;
					bytesRead = state.InStream.EndRead(ar);

					if (bytesRead > 0)
					{
						OnFileUploadProgress(new LayerFileTransferEventArgs(state.InStream, state.InStream.Length));
						state.OutStream.Write(state.Buffer, 0, bytesRead);
						state.InStream.BeginRead(state.Buffer, 0, state.Buffer.Length, UploadStreamCallback, state);
					}
					else
					{
						lock (_lock)
							shouldContinue = !_isDisposed && _isConnectionOpen;
						if (shouldContinue)
						{
							try
							{
								// The destination is closed before UploadComplete so its data is
								// flushed and the file is released when handlers run.
								state.OutStream.Close();
								OnFileUploadComplete(new LayerFileTransferEventArgs(state.InStream));
							}
							finally
							{
								state.Dispose();
							}
						}
					}
				}
				catch (Exception ex)
				{
					state.Dispose();

					OnFatalError(ex);
				}
			}
			else
				state.Dispose();
		}

		public void UploadFile(string localPath, string remotePath, LayerFileTransferMode transferMode)
		{
			try
			{
				// FileShare.None keeps other handles off the local file until the transfer
				// disposes it.
				FileStream file = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.None);

				UploadStream(file, remotePath, transferMode);
			}
			catch (Exception exception)
			{
				OnFatalError(exception);
			}
		}

		public string PathCombine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		private string AbsolutePath(string relativeDir)
		{
			// Needs a non-null root. Path.Combine returns the second argument when it is rooted:
			// root \\srv\share with "a\b.txt" gives \\srv\share\a\b.txt, but "C:\x" stays "C:\x".
			return this.PathCombine(this._rootDirectory!.FullName, relativeDir);
		}

		public string? GetDirectory(string path)
		{
			return Path.GetDirectoryName(path);
		}

		private class TransferState
		{
			/// <summary>
			/// One 64 KiB buffer per transfer, reused for every chained read.
			/// </summary>
			internal readonly byte[] Buffer = new byte[65536];
			internal Stream? InStream;
			internal Stream? OutStream;

			internal void Dispose()
			{
				// Each field is nulled before its stream is disposed, so repeated calls do nothing
				// more; the callbacks can reach Dispose twice when a completion handler throws.
				if (InStream != null)
				{
					var inStream = InStream;
					InStream = null;
					inStream.Dispose();
				}
				if (OutStream != null)
				{
					var outStream = OutStream;
					OutStream = null;
					outStream.Dispose();
				}
			}
		}

		private struct TransferArgs
		{
			internal string? RemotePath;
			internal Stream? Stream;
			internal LayerFileTransferMode TransferMode;
		}

		public event EventHandler? ConnectionOpened;
		public event EventHandler? ConnectionClosed;
		public event EventHandler? DirectoryChanged;
		public event EventHandler? DirectoryChecked;
		public event EventHandler? DirectoryCreated;
		public event EventHandler? DirectoryListReceived;
		public event EventHandler<FatalErrorEventArgs>? FatalError;

		public event EventHandler<LayerFileTransferEventArgs>? FileDownloadProgress;
		public event EventHandler<LayerFileTransferEventArgs>? FileDownloadComplete;
		public event EventHandler<FatalErrorEventArgs>? FileNotFound;
		public event EventHandler<LayerFileTransferEventArgs>? FileUploadProgress;
		public event EventHandler<LayerFileTransferEventArgs>? FileUploadComplete;
		public event EventHandler? FileRemoved;
		public event EventHandler? FileRenamed;

		/// <summary>
		/// Handlers run on whatever thread raises the event: a thread-pool worker, an I/O callback
		/// or the caller's own thread.
		/// </summary>
		protected virtual void OnConnectionOpened(EventArgs e)
		{
			if (ConnectionOpened != null)
				ConnectionOpened(this, e);
		}

		protected virtual void OnConnectionClosed(EventArgs e)
		{
			if (ConnectionClosed != null)
				ConnectionClosed(this, e);
		}

		protected virtual void OnDirectoryChanged(EventArgs e)
		{
			if (DirectoryChanged != null)
				DirectoryChanged(this, e);
		}

		protected virtual void OnDirectoryChecked(EventArgs e)
		{
			if (DirectoryChecked != null)
				DirectoryChecked(this, e);
		}

		protected virtual void OnDirectoryCreated(EventArgs e)
		{
			if (DirectoryCreated != null)
				DirectoryCreated(this, e);
		}

		protected virtual void OnDirectoryListReceived(EventArgs e)
		{
			if (DirectoryListReceived != null)
				DirectoryListReceived(this, e);
		}

		/// <summary>
		/// Both overloads wrap their argument in FatalErrorEventArgs and go through the protected
		/// virtual overload, so subclasses can intercept every fatal error in one place.
		/// </summary>
		private void OnFatalError(Exception ex)
		{
			OnFatalError(new FatalErrorEventArgs(ex));
		}

		private void OnFatalError(string message)
		{
			OnFatalError(new FatalErrorEventArgs(message));
		}

		protected virtual void OnFatalError(FatalErrorEventArgs e)
		{
			if (FatalError != null)
				FatalError(this, e);
		}

		protected virtual void OnFileDownloadProgress(LayerFileTransferEventArgs e)
		{
			if (FileDownloadProgress != null)
				FileDownloadProgress(this, e);
		}

		protected virtual void OnFileDownloadComplete(LayerFileTransferEventArgs e)
		{
			if (FileDownloadComplete != null)
				FileDownloadComplete(this, e);
		}

		protected virtual void OnFileNotFound(FatalErrorEventArgs e)
		{
			if (FileNotFound != null)
				FileNotFound(this, e);
		}

		protected virtual void OnFileUploadProgress(LayerFileTransferEventArgs e)
		{
			if (FileUploadProgress != null)
				FileUploadProgress(this, e);
		}

		protected virtual void OnFileUploadComplete(LayerFileTransferEventArgs e)
		{
			if (FileUploadComplete != null)
				FileUploadComplete(this, e);
		}

		protected virtual void OnFileRemoved(EventArgs e)
		{
			if (FileRemoved != null)
				FileRemoved(this, e);
		}

		protected virtual void OnFileRenamed(EventArgs e)
		{
			if (FileRenamed != null)
				FileRenamed(this, e);
		}
	}
}
