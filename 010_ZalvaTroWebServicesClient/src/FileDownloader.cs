/*
 * Downloads a server file chunk by chunk into a local path or a caller-supplied stream, using
 * FileTransferBase's shared lock, FileState and timeout timer. DownloadFileInternal creates the
 * FileState. With a path and canResume set, it may first check the existing partial file by hash.
 * DownloadChunkAsync then requests a chunk, FileService_DownloadChunkCompleted starts an
 * asynchronous write of it, and the write callback advances Position and requests the next chunk.
 * An empty chunk ends the loop, optionally after whole-file hash verification, and
 * FinalizeFileDownload hands the rewound stream to FileDownloaded handlers, while errors, timeouts
 * and cancellation detach and dispose the state.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.WebServicesShared;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.WebServicesClient
{
    public class FileDownloader:
        FileTransferBase
    {

        public FileDownloader(FileTransferWebApiClient service)
            : base(service) { }



        /// <summary>
        /// The path overload passes position 0; the real start position is set later by
        /// OpenLocalPathForDownloading, which is the end of the existing file when resuming.
        /// </summary>
        public void DownloadFileAsync(string localPath, DirectoryChoice serverDirectoryChoice, string serverFileName, bool canResume)
        {
            DownloadFileInternal(localPath, null, serverDirectoryChoice, serverFileName, 0, canResume);
        }

        /// <summary>
        /// Called by the base class after the sparse-hash check: true reopens the file and appends
        /// from its end, false recreates it empty.
        /// </summary>
        protected override void HandlePartialFileVerificationCompleted(bool verified)
        {
            lock (_lock)
            {
                if (IsDisposed) return;

                DownloadAfterVerifyingPartial(verified);
            }
        }

        private void DownloadAfterVerifyingPartial(bool verified)
        {
            _state.OpenLocalPathForDownloading(verified);
            DownloadChunkAsync();
        }



        public void DownloadFileAsync(Stream localStream, DirectoryChoice serverDirectoryChoice, string serverFileName)
        {
            DownloadFileAsync(localStream, serverDirectoryChoice, serverFileName, 0L);
        }


        /// <summary>
        /// Position is honoured only for a caller stream; canResume is false here, so no
        /// partial-file verification runs.
        /// </summary>
        public void DownloadFileAsync(Stream localStream, DirectoryChoice serverDirectoryChoice, string serverFileName, long position)
        {
            DownloadFileInternal(null, localStream, serverDirectoryChoice, serverFileName, position, false);
        }



        private void DownloadFileInternal(string localPath, Stream localStream, DirectoryChoice serverDirectoryChoice, string serverFileName, long position, bool canResume)
        {
            FileState newState = null;
            try
            {
                lock (_lock)
                {
                    // Throws InvalidOperationException while another transfer holds _state; the
                    // catch below reports it through Error without touching that transfer, since
                    // newState is still null.
                    AssertNotBusy();

                    // Chunk requests use a 30-second service timeout; VerifyTransferredFileAsync
                    // raises it temporarily for hashing and restores it afterwards.
                    _fileService.Timeout = ServiceDownloadTimeout;

                    // Buffer.Length is the chunk size requested from the server; with the
                    // defaults, Min(4192256, 131072) gives a first request of 131072 bytes.
                    _state = newState = new FileState
                    {
                        LocalPath = localPath,
                        LocalStream = localStream,
                        Position = (localStream == null ? 0L : position),
                        ServerDirectoryChoice = serverDirectoryChoice,
                        ServerFileName = serverFileName,
                        Buffer = new byte[Math.Min(MaxChunkSize, InitialChunkSize)]
                    };


                    if (localPath == null)
                    {
                        DownloadChunkAsync();
                    }
                    else if (!canResume || !VerifyPartialFileAsync())
                    {
                        // VerifyPartialFileAsync returns false when the file is missing or empty,
                        // so the file is created or truncated here; when it returns true, the
                        // download resumes later in HandlePartialFileVerificationCompleted.
                        DownloadAfterVerifyingPartial(false);
                    }
                }

            }
            catch (Exception ex)
            {
                FileState state;

                // _state is cleared only if it is still the state created above, so a failure
                // cannot wipe a different transfer.
                lock (_lock)
                {
                    state = newState;
                    if (_state == newState)
                        _state = null;
                }

                if (state != null) state.Dispose();

                OnError(new ErrorEventArgs(ex));
            }
        }

        private void DownloadChunkAsync()
        {
            // StartTimer throws if a timer is still pending; the returned cookie ties the response
            // back to this particular request.
            var timerCookie = StartTimer();

            var userState =
                new Tuple<FileState, object>(_state, timerCookie);

            try
            {
                _fileService.DownloadChunkAsync(_state.ServerDirectoryChoice, _state.ServerFileName, _state.Position, _state.Buffer.Length)
                    .ContinueWith(ct => FileService_DownloadChunkCompleted(ct, userState));
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
            }
        }

        private void FileService_DownloadChunkCompleted(
            Task<DownloadFileChunkResponse> task,
            Tuple<FileState, object> stateTuple)
        {
            ErrorEventArgs error;

            bool finalize = false;

            FileState state;
            lock (_lock)
            {
                // A null cookie means the timeout or Dispose already handled this request.
                if (base.IsDisposed || _timerCookie == null) return;

                // This is a response to an older async task (rather than the current one for the current file). Ignore it.


                if (stateTuple.Item2 != _timerCookie)
                {
                    Logging.Logger.Warn("FileDownloader.DownloadChunkCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
                    return;
                }

                // Should only be null if IsDisposed is false && _timerCookie is not null.
                if (_state == null)
                {
                    Logging.Logger.Error("FileDownloader.DownloadChunkCompleted: _state was null.");
                    return;
                }

                if (_state != stateTuple.Item1)
                {
                    Logging.Logger.Error("FileDownloader.DownloadChunkCompleted: _state doesn't match e.UserState.");
                    return;
                }

                // Cookie and timer must be cleared before any retry or next chunk, because
                // StartTimer refuses to start while _timer is set.
                _timerCookie = null;

                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }


                if (task.IsCanceled)
                {
                    Logging.Logger.InfoFormat("Download canceled for {0}.", _state.ServerFileName);
                    error = null;
                }
                else
                {
                    ZalvatroServicesException zalvatroError;
                    if ((zalvatroError = SharedUtils.CheckForCustomError(task.Exception)) != null)
                    {
                        Logging.Logger.ErrorFormat("Error downloading {0}.", _state.ServerFileName);

                        error = new ErrorEventArgs(zalvatroError);
                    }
                    else if (task.Exception != null || (task.Result.FileNotFound && _state.Position > 0))
                    {
                        // FileNotFound after position 0 counts as transient and is retried.
                        // RetryCount is post-incremented, so with MaxRetryCount 10 the attempts at
                        // counts 0 to 9 retry, and the eleventh failure raises Error and logs 10
                        // retries.
                        if (_state.RetryCount++ >= MaxRetryCount)
                        {
                            Logging.Logger.ErrorFormat("Error downloading {0} after {1} retries.", _state.ServerFileName, _state.RetryCount - 1);
                            error = new ErrorEventArgs(task.Exception);
                        }
                        else
                        {
                            Logging.Logger.InfoFormat("Retrying download of {0} (retry count={1}).", _state.ServerFileName, _state.RetryCount);

                            try
                            {
                                DownloadChunkAsync();
                                error = null;
                            }
                            catch (Exception ex)
                            {
                                Logging.Logger.ErrorFormat("Error while downloading {0}.", _state.ServerFileName);

                                error = new ErrorEventArgs(ex);
                            }
                        }
                    }
                    else if (task.Result.FileNotFound && _state.Position == 0)
                    {
                        // A missing file at position 0 is final and raises FileNotFoundException
                        // without retrying.
                        error = new ErrorEventArgs(new FileNotFoundException("File not found", _state.ServerFileName));
                    }
                    else
                    {
                        try
                        {
                            // A zero-length chunk marks the end of the server file.
                            if (task.Result.Buffer.Length == 0)
                            {
                                if (VerifyUponCompletion)
                                {
                                    // _state stays set; the download finishes in
                                    // HandleTransferredFileVerified or fails through the base
                                    // class's hash callback.
                                    VerifyTransferredFileAsync();
                                }
                                else
                                {
                                    finalize = true;
                                }
                            }
                            else
                            {
                                // The server's buffer replaces the request buffer, so its length
                                // sets both how far Position advances and the size of the next
                                // request.
                                _state.Buffer = task.Result.Buffer;
                                _state.BeginWrite(DownloadFileLocalStreamBeginWriteCallback);
                            }
                            error = null;

                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.ErrorFormat("Error after DownloadChunk completed for {0}.", _state.ServerFileName);

                            error = new ErrorEventArgs(ex);
                        }
                    }
                }

                // On cancel or error the state is detached under the lock but disposed outside it.
                if (task.IsCanceled || error != null)
                {
                    state = _state;
                    _state = null;
                }
                else
                {
                    state = null;
                }

            }

            if (state != null) state.Dispose();

            // Events are raised after the lock is released, so handlers may start a new transfer.
            if (task.IsCanceled)
            {
                OnCanceled(EventArgs.Empty);
            }
            else if (error != null)
            {
                OnError(error);
            }
            else if (finalize)
            {
                FinalizeFileDownload();
            }
        }

        private void DownloadFileLocalStreamBeginWriteCallback(IAsyncResult ar)
        {
            Stream stream;
            lock (_lock)
            {
                if (IsDisposed) return;

                if (_state == null)
                {
                    Logging.Logger.Error("FileDownloader.BeginWriteCallback: _state was null.");
                    return;
                }

                // AsyncState is the FileState that FileState.BeginWrite passed as the callback
                // state.
                var fileState = (FileState)ar.AsyncState;
                if (fileState != _state)
                {
                    Logging.Logger.Error("FileDownloader.BeginWriteCallback: _state doesn't match IAsyncResult state.");
                    return;
                }

                stream = fileState.LocalStream;
            }


            try
            {
                // EndWrite runs outside the lock so a slow write does not block other callbacks.
                stream.EndWrite(ar);

                lock (_lock)
                {
                    if (IsDisposed) return;

                    // For example, a 131072-byte chunk written at position 0 makes the next
                    // request start at 131072.
                    _state.Position += _state.Buffer.Length;

                    // Calibration reads IterationCount before it is incremented and may resize
                    // Buffer, changing the next chunk size.
                    CheckChunkSizeCalibration();

                    _state.IterationCount++;

                    DownloadChunkAsync();
                }
            }
            catch (Exception ex)
            {
                FileState state;

                lock (_lock)
                {
                    state = _state;
                    _state = null;
                }

                if (state != null) state.Dispose();

                OnError(new ErrorEventArgs(ex));
            }

        }

        protected override void HandleTransferredFileVerified()
        {
            FinalizeFileDownload();
        }

        /// <summary>
        /// Ownership of the stream passes to the FileDownloaded handler: LocalStream is nulled so
        /// that disposing the state leaves the stream open.
        /// </summary>
        private void FinalizeFileDownload()
        {
            FileState state;

            lock (_lock)
            {
                if (IsDisposed || _state == null) return;

                state = _state;
                _state = null;
            }

            var stream = state.LocalStream;
            state.LocalStream = null;
            state.Dispose();

            // The stream is rewound to 0 even when the caller supplied a starting position.
            stream.Seek(0L, SeekOrigin.Begin);

            OnFileDownloaded(new FileTransferBase.StreamEventArgs(stream));
        }
        public event EventHandler<FileTransferBase.StreamEventArgs> FileDownloaded;
        public static readonly TimeSpan ServiceDownloadTimeout = TimeSpan.FromSeconds(30d);
        protected virtual void OnFileDownloaded(FileTransferBase.StreamEventArgs e)
        {
            var handler = FileDownloaded;
            if (handler != null) handler(this, e);
        }
    }
}
