using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.WebServicesShared;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.WebServicesClient
{
    /// <summary>
    /// Shared machinery for chunked transfers: one transfer at a time (_state is non-null while
    /// busy), and one outstanding service request guarded by a one-shot timer and a cookie. It also
    /// provides hash checks of partial and finished files, and chunk-size calibration. Mutable
    /// fields are read and written under _lock.
    /// </summary>
    public class FileTransferBase :
        IDisposable
    {
        protected FileState _state;
        protected readonly FileTransferWebApiClient _fileService;
        protected Timer _timer;
        /// <summary>
        /// Identity of the single outstanding request. Completions and timer callbacks carrying a
        /// different cookie are stale and ignored. Null means nothing is outstanding, so anything
        /// arriving then is dropped.
        /// </summary>
        protected object _timerCookie;
        /// <summary>
        /// Written by the hashing thread and read only after that thread has been joined.
        /// </summary>
        private string _localFileHash;
        /// <summary>
        /// Passed both to the local sparse hash and to the server's sparse hash request, so both
        /// sides sample the same range the same way.
        /// </summary>
        private const int MaxBytesToHash = 20000;
        private bool _isDisposed;
        protected readonly object _lock = new object();

        public FileTransferBase(FileTransferWebApiClient service)
        {
            _fileService = service;
        }

        public bool IsBusy
        {
            get
            {
                lock (_lock)
                {
                    return _state != null;
                }
            }
        }

        /// <summary>
        /// Limits the amount of data that is transferred in the first chunk request.
        /// If AutoSetChunkSize is true, later chunk sizes are calculated dynamically so that each chunk transfer takes about PreferredTransferDuration.
        /// </summary>
        public int InitialChunkSize
        {
            get
            {
                lock (_lock)
                {
                    return _initialChunkSize;
                }
            }
            set
            {
                // Values below MinChunkSize (4 KiB) are raised to it. There is no upper clamp
                // here, but the downloader takes the smaller of this value and MaxChunkSize.
                if (value < MinChunkSize) value = MinChunkSize;

                lock (_lock)
                {
                    _initialChunkSize = value;
                }
            }
        }

        private int _initialChunkSize = 128 * 1024;

        protected virtual int MinChunkSize
        {
            get { return 4 * 1024; }
        }

        /// <summary>
        /// Limits the amount of data that is transferred in a single chunk request. The chunk sizes may be varied up to this limit (e.g., if AutoSetChunkSize property is true, then we try to let individual transfers consume no more than the amount of time given in PreferredTransferDuration).
        /// </summary>
        public virtual int MaxChunkSize
        {
            // 4 * 1024 * 1024 - 2 * 1024 = 4,192,256 bytes. Calibration never grows a chunk beyond
            // this.
            get { return (4 * 1024 * 1024) - (2 * 1024); }
        }

        /// <summary>
        /// If AutoSetChunkSize is true (the default), the chunk sizes (data in a single upload or download request) are dynamically adjusted based on your PreferredTransferDuration, up to the value of the MaxChunkSize property. If AutoSetChunkSize is false, then each chunk will default to the value of the InitialChunkSize property.
        /// </summary>
        public bool AutoSetChunkSize
        {
            get
            {
                lock (_lock)
                {
                    return _autoSetChunkSize;
                }
            }
            set
            {
                lock (_lock)
                {
                    _autoSetChunkSize = value;
                }
            }
        }
        private bool _autoSetChunkSize = true;

        /// <summary>
        /// If the AutoSetChunkSize property is true, the chunk sizes will be determined based on this value, up to the maximum MaxChunkSize. The default value is 1500 milliseconds.
        /// </summary>
        public TimeSpan PreferredTransferDuration
        {
            get
            {
                lock (_lock)
                {
                    return _preferredTransferDuration;
                }
            }
            set
            {
                lock (_lock)
                {
                    _preferredTransferDuration = value;
                }
            }
        }
        private TimeSpan _preferredTransferDuration = TimeSpan.FromMilliseconds(1500d);

        public int MaxRetryCount
        {
            get
            {
                lock (_lock)
                {
                    return _maxRetryCount;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Zero or negative values are ignored and the previous value is kept.
                    if (value > 0)
                    {
                        _maxRetryCount = value;
                    }
                }
            }
        }
        private int _maxRetryCount = 10;

        /// <summary>
        /// Calibration restarts its timing every this many chunks. Values below 1 are ignored.
        /// </summary>
        public int ChunkSizeSampleInterval
        {
            get
            {
                lock (_lock)
                {
                    return _chunkSizeSampleInterval;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (value > 0)
                    {
                        _chunkSizeSampleInterval = value;
                    }
                }
            }
        }
        private int _chunkSizeSampleInterval = 15;

        public int ChunkSizeSampleCount
        {
            get
            {
                lock (_lock)
                {
                    return _chunkSizeSampleCount;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Clamped to 1..interval-1 (1..14 with the default interval of 15), so the
                    // measurement falls before the next restart. The clamp uses the interval
                    // current at the time of setting, so set ChunkSizeSampleInterval first.
                    if (value < 1)
                    {
                        value = 1;
                    }
                    else if (value >= _chunkSizeSampleInterval)
                    {
                        value = _chunkSizeSampleInterval - 1;
                    }

                    _chunkSizeSampleCount = value;
                }
            }
        }
        private int _chunkSizeSampleCount = 1;

        /// <summary>
        /// If true, the hash of the whole transferred file is compared with the server's hash once the transfer has completed. This helps to ensure the validity of the file, but results in slower performance.
        /// </summary>
        public bool VerifyUponCompletion
        {
            get
            {
                lock (_lock)
                {
                    return _verifyUponCompletion;
                }
            }
            set
            {
                lock (_lock)
                {
                    _verifyUponCompletion = value;
                }
            }
        }
        private bool _verifyUponCompletion = true;

        /// <summary>
        /// Watchdog for each chunk or partial-hash request. The whole-file hash uses 10 minutes
        /// instead.
        /// </summary>
        public TimeSpan Timeout
        {
            get
            {
                lock (_lock)
                {
                    return _timeout;
                }
            }
            set
            {
                lock (_lock)
                {
                    _timeout = value;
                }
            }
        }
        private TimeSpan _timeout = TimeSpan.FromSeconds(60d);


        /// <summary>
        /// Used for abstracting asynchronous upload and download protocols. 
        /// Instructs this layer to raise an Error event if the timeout elapses while waiting on data.
        /// </summary>
        /// <returns></returns>
        protected object StartTimer()
        {
            lock (_lock)
            {
                return StartTimer(_timeout);
            }
        }
        /// <summary>
        /// One-shot timer that fires once after the timeout, rounded up to whole milliseconds (1.2
        /// ms becomes 2). It throws if a timer is still set, so callers must clear _timer after
        /// each request.
        /// </summary>
        protected object StartTimer(TimeSpan timeout)
        {
            lock (_lock)
            {
                if (_timer != null) throw new InvalidOperationException("Operation already in progress.");

                // A new object each time, so a reference comparison tells this request apart from
                // every earlier one.
                _timerCookie = new object();

                _timer = new Timer(Timer_Callback, _timerCookie, (int)Math.Ceiling(timeout.TotalMilliseconds), System.Threading.Timeout.Infinite);

                return _timerCookie;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. If the cookie still matches, clearing it here makes the
        /// late service response drop out, and the transfer ends with a TimeoutException.
        /// </summary>
        private void Timer_Callback(object cookie)
        {
            Timer timer;
            FileState state;

            lock (_lock)
            {
                if (IsDisposed || _timerCookie == null) return;

                // This is a response to an older async task (rather than the current one for the current file). Ignore it.
                if (cookie != _timerCookie)
                {
                    Logging.Logger.Warn("FileTransferBase.Timer_Callback: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
                    return;
                }

                _timerCookie = null;

                timer = _timer;
                _timer = null;

                state = _state;
                _state = null;
            }

            if (timer != null) timer.Dispose();
            if (state != null) state.Dispose();

            OnError(new ErrorEventArgs(new TimeoutException()));
        }


        /// <summary>
        /// Raised when a transfer fails.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        protected virtual void OnError(ErrorEventArgs e)
        {
            var handler = Error;
            if (handler != null) handler(this, e);
        }

        public event EventHandler Canceled;
        protected virtual void OnCanceled(EventArgs e)
        {
            var handler = Canceled;
            if (handler != null) handler(this, e);
        }


        /// <summary>
        /// Runs on its own thread. On failure the error is raised from this thread and the stored
        /// hash becomes null, which never equals a non-null server hash.
        /// </summary>
        private void ComputeLocalFileHash(object arg)
        {
            var stream = (Stream)arg;

            string hash;
            try
            {
                stream.Seek(0L, SeekOrigin.Begin);
                hash = SharedUtils.HashValue(stream);
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
                hash = null;
            }

            lock (_lock)
            {
                _localFileHash = hash;
            }
        }

        /// <summary>
        /// Same as ComputeLocalFileHash, but sparse, sampling at most MaxBytesToHash bytes.
        /// </summary>
        private void ComputeLocalFileSparseHash(object arg)
        {
            var stream = (Stream)arg;

            string hash;
            try
            {
                stream.Seek(0L, SeekOrigin.Begin);
                hash = SharedUtils.SparseHashValue(stream, MaxBytesToHash);
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
                hash = null;
            }

            lock (_lock)
            {
                _localFileHash = hash;
            }
        }


        protected void AssertNotBusy()
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("Operation in progress.");
            }
        }

        /// <summary>
        /// Called under _lock after each chunk is written and before IterationCount is incremented.
        /// Timing starts at iterations that are multiples of ChunkSizeSampleInterval and is
        /// measured ChunkSizeSampleCount iterations later. HasStartTime prevents measuring from the
        /// moment the FileState was created.
        /// </summary>
        protected void CheckChunkSizeCalibration()
        {
            if (AutoSetChunkSize)
            {
                var mod = _state.IterationCount % ChunkSizeSampleInterval;
                if (mod == 0)
                {
                    _state.StartTime = DateTime.UtcNow;
                }
                else if (mod == ChunkSizeSampleCount && _state.HasStartTime)
                {
                    var chunkSize = _state.Buffer.Length;
                    var timeSpan = DateTime.UtcNow - _state.StartTime;

                    // Scales the chunk so one transfer takes about PreferredTransferDuration. For
                    // example, 131,072 bytes in 500 ms with 1,500 ms preferred gives 393,216,
                    // which is then clamped to 4,096..4,192,256.
                    var naiveChunkSize = (int)Math.Min(MaxChunkSize, (double)chunkSize / timeSpan.TotalMilliseconds * PreferredTransferDuration.TotalMilliseconds);

                    var optimumChunkSize = Math.Min(MaxChunkSize, Math.Max(MinChunkSize, naiveChunkSize));
                    if (optimumChunkSize != chunkSize)
                    {
                        // Only the new length matters here: it becomes the size of the next
                        // request.
                        Array.Resize(ref _state.Buffer, optimumChunkSize);
                    }
                }
            }
        }



        /// <summary>
        /// Must be called while holding _lock.
        /// For efficiency, assumes that the file hasn't changed state (e.g., further content appended) between the time the file size was computed and the this method returns.
        /// </summary>
        protected bool VerifyPartialFileAsync()
        {
            var localFileInfo = new FileInfo(_state.LocalPath);

            if (localFileInfo.Exists && localFileInfo.Length > 0L)
            {
                // This read-only stream is closed again before the file is reopened for
                // downloading.
                _state.OpenLocalPathForVerifying();

                // The local hash is computed in parallel with the server request and joined in the
                // completion handler.
                _state.Thread = new Thread(ComputeLocalFileSparseHash);
                _state.Thread.Start(_state.LocalStream);

                var timerCookie = StartTimer();

                var userState =
                    new Tuple<FileState, object>(_state, timerCookie);

                try
                {
                    // The server hashes only bytes 0 up to the local length, so a longer server
                    // file can still match on that prefix.
                    _fileService.FileHashPartialSparseAsync(_state.ServerDirectoryChoice, _state.ServerFileName, 0L, localFileInfo.Length, MaxBytesToHash)
                        .ContinueWith(ct => FileService_FileHashPartialSparseCompleted(ct, userState));
                }
                catch (Exception ex)
                {
                    OnError(new ErrorEventArgs(ex));
                }

                return true;
            }
            else
            {
                return false;
            }
        }


        private void FileService_FileHashPartialSparseCompleted(Task<string> task, Tuple<FileState, object> stateTuple)
        {
            FileState state;

            lock (_lock)
            {
                if (_isDisposed || _timerCookie == null) return;

                // This is a response to an older async task (rather than the current one for the current file). Ignore it.
                if (stateTuple.Item2 != _timerCookie)
                {
                    Logging.Logger.Warn("ZalvatroLayer.FileHashCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
                    return;
                }

                _timerCookie = null;

                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                state = stateTuple.Item1;
            }


            var verified = false;

            ErrorEventArgs error;

            ZalvatroServicesException zalvatroError;
            if (task.IsCanceled)
            {
                error = null;
            }
            else if ((zalvatroError = SharedUtils.CheckForCustomError(task.Exception)) != null)
            {
                error = new ErrorEventArgs(zalvatroError);
            }
            else if (task.Exception != null && !SharedUtils.IsWebMethodNotFoundError(task.Exception))
            {
                // A missing web method is not treated as an error. It falls through below, and
                // resume goes ahead without a hash check.
                error = new ErrorEventArgs(task.Exception);
            }
            else
            {
                try
                {
                    // Waits for the hashing thread so _localFileHash is set before it is read.
                    state.Thread.Join();
                    state.Thread = null;    //*MUST* set this to dispose the thread handle.

                    string localFileSparseHash;

                    lock (_lock)
                    {
                        if (IsDisposed) return;

                        localFileSparseHash = _localFileHash;
                    }

                    // Closes the read-only stream so the path can be reopened with write access.
                    state.DisposeLocalStream();

                    if (task.Exception != null && SharedUtils.IsWebMethodNotFoundError(task.Exception))
                    {
                        Logging.Logger.Warn("ZalvaTro Services: Web method FileHashPartialSparse not found. This is likely due to a version mismatch between this client and services. Skipping hash code verification for partial download.");

                        verified = true;
                        // We're downloading from a version of ZalvaTro Services that doesn't have this endpoint.
                        error = null;
                    }
                    else
                    {
                        var remoteFileSparseHash = task.Result;

                        // Letter case is ignored when comparing. A null local hash, left by a
                        // failed hash, never matches a non-null server hash.
                        var hashMatched = string.Equals(localFileSparseHash, remoteFileSparseHash, StringComparison.OrdinalIgnoreCase);


                        // Addendum: can we assume that the remote file is the same as the local file if the remote file is longer than the local file? No. Consider the case where the user saved a "favorite" with a filename in a UserFile directory. Now suppose the webmasters changed the favoite file without changing the file name. The safe thing to do (empirically, all apps are being downloaded from scratch) is to delete the old file and re-download from scratch.

                        if (!hashMatched)
                        {
                            // hash didn't match. Restart (overwrite) from beginning of file.
                            Logging.Logger.Error("ZalvaTro Services: Attempted to resume download of content file \"" + state.LocalPath + "\", but integrity verification failed for existing data. Deleting file and re-downloading entire contents.");

                            // verified stays false, so the downloader recreates the file and
                            // starts from position 0.
                            File.Delete(state.LocalPath);
                        }
                        verified = hashMatched;
                        error = null;
                    }
                }
                catch (Exception ex)
                {
                    error = new ErrorEventArgs(ex);
                }
            }

            if (task.IsCanceled || error != null)
            {
                lock (_lock)
                {
                    // Clears _state only if it still belongs to this transfer.
                    if (ReferenceEquals(state, _state))
                    {
                        _state = null;
                    }
                }

                if (state != null) state.Dispose();

                if (task.IsCanceled)
                {
                    OnCanceled(EventArgs.Empty);
                }
                else
                {
                    OnError(error);
                }
            }
            else
            {
                // Called without _lock held; the override takes the lock itself.
                HandlePartialFileVerificationCompleted(verified);
            }
        }

        protected virtual void HandlePartialFileVerificationCompleted(bool verified)
        {
            //No-op
        }






        /// <summary>
        /// Must be called while holding _lock.
        /// For efficiency, assumes that the file hasn't changed state (e.g., further content appended) between the time the file size was computed and the this method returns.
        /// </summary>
        protected void VerifyTransferredFileAsync()
        {
            _state.Thread = new Thread(ComputeLocalFileHash);
            _state.Thread.Start(_state.LocalStream);


            var serviceFileHashTimeout = TimeSpan.FromMinutes(10);

            var timerCookie = StartTimer(serviceFileHashTimeout);

            // Restored in FileService_FileHashCompleted, so later requests use the normal timeout
            // again.
            _prevFileServiceTimeout = _fileService.Timeout;
            _fileService.Timeout = serviceFileHashTimeout;

            var userState =
                new Tuple<FileState, object>(_state, timerCookie);

            try
            {
                _fileService.FileHashAsync(_state.ServerDirectoryChoice, _state.ServerFileName)
                    .ContinueWith(ct => FileService_FileHashCompleted(ct, userState));
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
            }
        }

        private TimeSpan _prevFileServiceTimeout;


        private void FileService_FileHashCompleted(Task<string> task, Tuple<FileState, object> stateTuple)
        {
            FileState state;

            lock (_lock)
            {
                if (IsDisposed || _timerCookie == null) return;

                // This is a response to an older async task (rather than the current one for the current file). Ignore it.
                if (stateTuple.Item2 != _timerCookie)
                {
                    Logging.Logger.Warn("FileTransferBase.FileHashCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
                    return;
                }

                // Should only be null if IsDisposed is false && _timerCookie is not null.
                if (_state == null)
                {
                    Logging.Logger.Error("FileTransferBase.FileHashCompleted: _state was null.");
                    return;
                }

                if (_state != stateTuple.Item1)
                {
                    Logging.Logger.Error("FileTransferBase.FileHashCompleted: _state doesn't match e.UserState.");
                    return;
                }


                if (_fileService != null)
                {
                    _fileService.Timeout = _prevFileServiceTimeout;
                }

                _timerCookie = null;

                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                state = stateTuple.Item1;
            }


            ErrorEventArgs error;

            ZalvatroServicesException zalvatroError;
            if (task.IsCanceled)
            {
                error = null;
            }
            else if ((zalvatroError = SharedUtils.CheckForCustomError(task.Exception)) != null)
            {
                error = new ErrorEventArgs(zalvatroError);
            }
            else if (task.Exception != null)
            {
                error = new ErrorEventArgs(task.Exception);
            }
            else
            {
                try
                {
                    // ComputeLocalFileHash seeks the shared stream, so it must finish before
                    // anything else uses that stream. FinalizeFileDownload rewinds the stream
                    // afterwards.
                    state.Thread.Join();
                    state.Thread = null;    //*MUST* set this to dispose the thread handle.

                    string localFileHash;

                    lock (_lock)
                    {
                        if (IsDisposed) return;

                        localFileHash = _localFileHash;
                    }

                    var result = task.Result;
                    var hashMatched = String.Equals(localFileHash, result, StringComparison.OrdinalIgnoreCase);
                    // A mismatch ends the transfer with an error, and the local file is left as it
                    // is.
                    error = hashMatched ? null
                        : new ErrorEventArgs(new Exception("File hashes do not match."));
                }
                catch (Exception ex)
                {
                    error = new ErrorEventArgs(ex);
                }
            }

            if (task.IsCanceled || error != null)
            {
                lock (_lock)
                {
                    if (ReferenceEquals(state, _state))
                    {
                        _state = null;
                    }
                }

                if (state != null) state.Dispose();

                if (task.IsCanceled)
                {
                    OnCanceled(EventArgs.Empty);
                }
                else
                {
                    OnError(error);
                }
            }
            else
            {
                HandleTransferredFileVerified();
            }
        }

        protected virtual void HandleTransferredFileVerified()
        {
            //No-op
        }



        protected bool IsDisposed
        {
            get
            {
                lock (_lock) { return _isDisposed; }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~FileTransferBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Clearing the cookie makes every pending response and timer callback drop out. When
        /// called from the finalizer (disposing false), the state and timer are not touched, since
        /// they may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            FileState state;
            Timer timer;

            lock (_lock)
            {
                if (_isDisposed) return;
                _isDisposed = true;
                _timerCookie = null;

                timer = _timer;
                _timer = null;

                state = _state;
                _state = null;
            }


            if (disposing)
            {
                // whatever managed resources we *may* want to get rid of
                if (state != null) state.Dispose();
                if (timer != null) timer.Dispose();
            }
        }


        public class StreamEventArgs :
            EventArgs
        {
            public readonly Stream Stream;

            public StreamEventArgs(Stream stream)
            {
                Stream = stream;
            }
        }

        public class ProgressEventArgs :
            EventArgs
        {
            public readonly Stream Stream;

            public ProgressEventArgs(Stream stream)
                : this(stream, -1)
            {}
            public ProgressEventArgs(Stream stream, long totalSize)
            {
                Stream = stream;
                TotalSize = totalSize;
            }

            public readonly long TotalSize;
        }


        /// <summary>
        /// Per-transfer data. It owns LocalStream, which is disposed with it unless detached first,
        /// as FileDownloader does on completion.
        /// </summary>
        public class FileState :
            IDisposable
        {
            public string LocalPath;
            public DirectoryChoice ServerDirectoryChoice;
            public string ServerFileName;

            public Stream LocalStream;
            public byte[] Buffer;
            /// <summary>
            /// Stays false until calibration sets StartTime, so a measurement is never taken
            /// against the construction time.
            /// </summary>
            private bool _hasStartTime = false;
            private DateTime _startTime = DateTime.UtcNow;

            public bool HasStartTime
            {
                get { return _hasStartTime; }
            }
            public DateTime StartTime
            {
                get
                {
                    return _startTime;
                }
                set
                {
                    _startTime = value;
                    _hasStartTime = true;
                }
            }

            public long Position;
            public int IterationCount = 0;
            public int RetryCount = 0;
            public Thread Thread;

            public void OpenLocalPathForUploading()
            {
                LocalStream = new FileStream(LocalPath, FileMode.Open, FileAccess.Read);
            }
            public void OpenLocalPathForDownloading(bool canResume)
            {
                // With canResume the existing bytes are kept and Position becomes the file length,
                // so the next request starts right after them. Otherwise FileMode.Create truncates
                // the file and Position is 0.
                LocalStream = new FileStream(LocalPath, canResume ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite);

                if (canResume)
                {
                    LocalStream.Seek(0L, SeekOrigin.End);
                    Position = LocalStream.Position;
                }
                else
                {
                    Position = 0L;
                }
            }
            public void OpenLocalPathForVerifying()
            {
                LocalStream = new FileStream(LocalPath, FileMode.Open, FileAccess.Read);
                Position = 0L;
            }

            public void BeginRead(AsyncCallback callback)
            {
                LocalStream.BeginRead(Buffer, 0, Buffer.Length, callback, this);
            }

            public void BeginWrite(AsyncCallback callback)
            {
                // Passes this FileState as async state; callbacks compare it with the current
                // _state.
                LocalStream.BeginWrite(Buffer, 0, Buffer.Length, callback, this);
            }

            public string FileNameForLogging
            {
                get
                {
                    if (String.IsNullOrWhiteSpace(LocalPath))
                    {
                        return "server file: " + ServerFileName;
                    }
                    else
                    {
                        return LocalPath;
                    }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~FileState()
            {
                Dispose(false);
            }

            private void Dispose(bool disposing)
            {

                // Only drops the reference; a hashing thread that is still running is not stopped.
                if (Thread != null)
                {
                    Thread = null;    //*MUST* set this to dispose the thread handle.
                }

                if (disposing)
                {
                    DisposeLocalStream();
                }
            }

            /// <summary>
            /// Exceptions from closing are swallowed so teardown always completes. Calling this
            /// twice is harmless.
            /// </summary>
            public void DisposeLocalStream()
            {
                if (LocalStream != null)
                {
                    try
                    {
                        LocalStream.Dispose();
                    }
                    catch
                    {
                    }
                    LocalStream = null;
                }
            }
        }
    }
}
