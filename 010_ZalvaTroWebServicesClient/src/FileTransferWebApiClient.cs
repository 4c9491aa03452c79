/*
 * Wraps the service's file-transfer endpoints in async calls and runs a chunked upload on top of
 * them. FileTransferWebApiClient turns each call into either a GET with an escaped query string or
 * a JSON POST through the base client. FileUploader runs one upload per instance: under _lock it
 * first asks the service for its request size limit, then alternates between reading a buffer from
 * the local stream and appending that buffer at the current server offset, until a zero-byte read
 * ends the loop. Each completion handler checks the timer cookie and the current _state before
 * acting. On failure or cancel it disposes the state outside the lock, and it raises OnError,
 * OnCanceled, OnProgress or OnFileUploaded only after releasing the lock.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.WebServicesShared;
using ContentManager.Util;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.WebServicesClient
{
    /// <summary>
    /// Provides methods for accessing the file transfer service.
    /// </summary>
    public class FileTransferWebApiClient : ZalvatroServicesWebApiClientBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FileTransferWebApiClient(string zalvaTroServicesUrl, int? port, string userName, string password, IHttpClientFactory clientFactory)
            : base(zalvaTroServicesUrl, port, userName, password, clientFactory)
        {
        }

        /// <summary>
        /// Reads the testauth endpoint's JSON string reply. Unlike most methods here it resumes on
        /// the captured context, because it uses ConfigureAwait(true).
        /// </summary>
        public async Task<string> TestAuthenticateUsernameAsync()
        {
            return await GetObjectJsonAsync<string>("filetransfer/testauth", "", default).ConfigureAwait(true);
        }

        /// <summary>
        /// Deletes the file from the mosaic service server.
        /// </summary>
        /// <param name="path">Path relative to one of the services file paths.</param>
        public async Task DeleteFileAsync(DirectoryChoice choice, string path)
        {
            // A null path is sent as an empty string, so the JSON body always has a Path value.
            var req = new ChoicePathRequest
            {
                Choice = choice,
                Path = path ?? ""
            };

            // Posts the request as JSON; no reply content is read by this method.
            await PostObjectJsonAsync<ChoicePathRequest>("filetransfer/delete", string.Empty, req, default);
        }

        /// <summary>
        /// Moves a file on the mosaic service server.
        /// Files within the output directory can be moved to a new relative path within directory.
        /// </summary>
        public async Task MoveFileAsync(DirectoryChoice choice, string oldPath, string newPath)
        {
            // Both paths go from null to empty before serialization, in the same way as the
            // single-path requests.
            var req = new ChoiceTwoPathRequest
            {
                Choice = choice,
                OldPath = oldPath ?? "",
                NewPath = newPath ?? ""
            };

            await PostObjectJsonAsync<ChoiceTwoPathRequest>("filetransfer/move", string.Empty, req, default);
        }

        /// <summary>
        /// Creates a directory on the mosaic service server.
        /// </summary>
        /// <param name="path">Path relative to one of the services file paths.</param>
        public async Task CreateDirectoryAsync(DirectoryChoice choice, string path)
        {
            var req = new ChoicePathRequest
            {
                Choice = choice,
                Path = path ?? ""
            };

            await PostObjectJsonAsync<ChoicePathRequest>("filetransfer/createdirectory", string.Empty, req, default);
        }

        /// <summary>
        /// Gets an array containing the names of files in the specified mosaic sever directory that match a search pattern.
        /// </summary>
        /// <param name="fileSearchPattern">The search pattern to use. (Supports * and ? placeholder characters.)</param>
        /// <param name="path">The directory to search. If the path is a relative path, it is interpreted as a path within the service 
        /// directory specified by <paramref name="choice"/>.</param>
        /// <param name="choice">Determines the services directory.</param>
        public async Task<WebFileInfo[]> FileListFilteredAsync(DirectoryChoice choice, string path, string fileSearchPattern)
        {
            // Each value goes through Uri.EscapeDataString, so a path or pattern containing & or =
            // stays inside its own parameter. The enum is sent as its name, from ToString.
            string qs = string.Format(
                "choice={0}&path={1}&fileSearchPattern={2}",
                Uri.EscapeDataString(choice.ToString()),
                Uri.EscapeDataString(path ?? ""),
                Uri.EscapeDataString(fileSearchPattern ?? "")
            );

            // The JSON array is read into WebFileInfo objects using the base class's
            // case-insensitive property matching.
            return await GetObjectJsonAsync<WebFileInfo[]>("filetransfer/filelistfiltered", qs, default).ConfigureAwait(false);
        }

        /// <summary>
        /// Attempts to obtain the actual MaxRequestLength configured on the Service machine.
        /// </summary>
        public async Task<long> GetMaxRequestLengthAsync()
        {
            // Serializing an empty array gives the text "[]", and that text is passed as the query
            // string.
            string qs = JsonSerializer.Serialize(Array.Empty<object>());
            string s = await GetObjectJsonAsync<string>("filetransfer/getmaxrequestlength", qs, default).ConfigureAwait(true);
            // long.Parse throws if the reply is null or not an integer, so a malformed reply
            // becomes an exception rather than a default value.
            return long.Parse(s);
        }

        /// <summary>
        /// Appends the specified data to the specified file in the mosaic service directory.
        /// </summary>
        /// <param name="choice">Determines the mosaic services directory</param>
        /// <param name="fileName">Relative path of the file - relative to the directory specified by <paramref name="choice"/></param>
        /// <param name="buffer">The bytes to append.</param>
        /// <param name="offset">The file offset at which to insert the data.</param>
        public async Task AppendChunkAsync(DirectoryChoice choice, string fileName, byte[] buffer, long offset)
        {
            // fileName is passed as given; unlike the other requests it gets no null-to-empty
            // change.
            var uploadFile = new UploadFileChunk
            {
                Choice = choice,
                FileName = fileName,
                Buffer = buffer,
                Offset = offset
            };

            // Offset places the bytes in the server file; FileUploader passes its running Position
            // here.
            await PostObjectJsonAsync<UploadFileChunk>("filetransfer/appendchunk", string.Empty, uploadFile, default);
        }

        public async Task<DownloadFileChunkResponse> DownloadChunkAsync(DirectoryChoice choice, string fileName, long offset, int bufferSize)
        {
            var ds = new DownloadFileChunk
            {
                Choice = choice,
                FileName = fileName,
                Offset = offset,
                BufferSize = bufferSize
            };

            // Posts the request as JSON and reads the JSON reply into DownloadFileChunkResponse.
            // offset and bufferSize are passed through unchanged.
            return await PostJsonAsync<DownloadFileChunk, DownloadFileChunkResponse>("filetransfer/downloadchunk", string.Empty, ds, default);
        }

        public async Task<long> GetFileSizeAsync(DirectoryChoice choice, string fileName)
        {
            string qs = string.Format(
                "choice={0}&fileName={1}",
                Uri.EscapeDataString(choice.ToString()),
                Uri.EscapeDataString(fileName ?? "")
            );

            // The reply is a JSON number read as a long.
            return await GetObjectJsonAsync<long>("filetransfer/getfilesize", qs, default).ConfigureAwait(false);
        }

        public async Task<int> ProcessLogArchiveAsync(string fileName, Guid publicId)
        {
            var req = new ProcessLogRequest
            {
                FileName = fileName ?? "",
                PublicId = publicId
            };

            // If the reply string is not an integer, TryParse fails and result stays 0, so the
            // method returns 0 instead of throwing.
            _ = int.TryParse(await PostJsonAsync<ProcessLogRequest, string>("filetransfer/processlogarchive", string.Empty, req, default), out int result);
            return result;
        }

        public async Task<string> FileHashAsync(DirectoryChoice choice, string fileName)
        {
            string qs = string.Format(
                "choice={0}&fileName={1}",
                Uri.EscapeDataString(choice.ToString()),
                Uri.EscapeDataString(fileName ?? "")
            );

            return await GetObjectJsonAsync<string>("filetransfer/filehash", qs, default).ConfigureAwait(false);
        }

        /// <summary>
        /// Same request shape as FileHashAsync plus maxBytesToHash. Numbers are turned into text
        /// with ToString and escaped like the strings.
        /// </summary>
        public async Task<string> FileHashSparseAsync(DirectoryChoice choice, string fileName, long maxBytesToHash)
        {
            string qs = string.Format(
                "choice={0}&fileName={1}&maxBytesToHash={2}",
                Uri.EscapeDataString(choice.ToString()),
                Uri.EscapeDataString(fileName ?? ""),
                Uri.EscapeDataString(maxBytesToHash.ToString())
            );

            return await GetObjectJsonAsync<string>("filetransfer/filehashsparse", qs, default).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds startPosition and length to the FileHashAsync parameters; all three hash variants
        /// return the reply string unchanged.
        /// </summary>
        public async Task<string> FileHashPartialAsync(DirectoryChoice choice, string fileName, long startPosition, long length)
        {
            string qs = string.Format(
                "choice={0}&fileName={1}&startPosition={2}&length={3}",
                Uri.EscapeDataString(choice.ToString()),
                Uri.EscapeDataString(fileName ?? ""),
                Uri.EscapeDataString(startPosition.ToString()),
                Uri.EscapeDataString(length.ToString())
            );

            return await GetObjectJsonAsync<string>("filetransfer/filehashpartial", qs, default).ConfigureAwait(false);
        }

        public async Task<string> FileHashPartialSparseAsync(DirectoryChoice choice, string fileName, long startPosition, long length, long maxBytesToHash)
        {
            string qs = string.Format(
                "choice={0}&fileName={1}&startPosition={2}&length={3}&maxBytesToHash={4}",
                Uri.EscapeDataString(choice.ToString()),
                Uri.EscapeDataString(fileName ?? ""),
                Uri.EscapeDataString(startPosition.ToString()),
                Uri.EscapeDataString(length.ToString()),
                Uri.EscapeDataString(maxBytesToHash.ToString())
            );

            return await GetObjectJsonAsync<string>("filetransfer/filehashpartialsparse", qs, default).ConfigureAwait(false);
        }

        public async Task<string> GetVersionAsync()
        {
            var qs = string.Empty;

            // An empty query string is sent, so the endpoint gets no parameters.
            return await GetObjectJsonAsync<string>("filetransfer/version", qs, default).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Holds one entry of the FileListFilteredAsync reply, filled by case-insensitive JSON property
    /// matching.
    /// </summary>
    public class WebFileInfo
    {
        public string Name
        {
            get;
            set;
        }

        public string LongName
        {
            get;
            set;
        }

        public DateTime LastModifiedTime
        {
            get;
            set;
        }

        public bool IsDirectory
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Use this object to upload a file to one of the ZalvaTro file services. This class breaks
    /// the file up in chunks to be uploaded as individual requests.
    /// </summary>
    public class FileUploader : FileTransferBase
    {
        /// <summary>
        /// The client is handed to the base class; the upload code calls it as _fileService.
        /// </summary>
        public FileUploader(FileTransferWebApiClient service) : base(service)
        { }

        #region Public properties

        /// <summary>
        /// Copied to the service client's Timeout when an upload starts, so a change made during an
        /// upload takes effect on the next one.
        /// </summary>
        private TimeSpan _serviceUploadTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// The default timeout is 30s.
        /// </summary>
        public TimeSpan ServiceUploadTimeout
        {
            get
            {
                lock (_lock)
                    return _serviceUploadTimeout;
            }
            set
            {
                lock (_lock)
                    _serviceUploadTimeout = value;
            }
        }

        /// <summary>
        /// Returns the actual max request length value configured on the service machine.
        /// The default value is 16384. When UploadFileAsync is called, the value configured
        /// on the service machine is retrieved.
        /// </summary>
        public int MaxRequestLength
        {
            get
            {
                lock (_lock)
                    return _maxRequestLength;
            }
            // Values below 4096 are raised to 4096, so a setting of 2000 is stored as 4096.
            private set
            {
                // Enforce a minimum of 4096 bytes
                if (value < 4096)
                    value = 4096;
                lock (_lock)
                    _maxRequestLength = value;
            }
        }
        private int _maxRequestLength = 16384;

        public override int MaxChunkSize
        {
            get
            {
                // Keeps 2048 bytes of the request limit free of chunk data. With the default 16384
                // a chunk is at most 14336 bytes, and with the 4096 floor at most 2048, never more
                // than base.MaxChunkSize.
                return Math.Min(base.MaxChunkSize, MaxRequestLength - 2048);
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Returns as soon as the work has started. The outcome arrives through FileUploaded, or
        /// through OnError or OnCanceled, not as a return value.
        /// </summary>
        public void UploadFileAsync(string localPath, DirectoryChoice serverDirectoryChoice, string serverFileName)
        {
            UploadFileInternal(localPath: localPath, localStream: null, serverDirectoryChoice: serverDirectoryChoice, serverFileName: serverFileName);
        }

        /// <summary>
        /// The caller's stream is handed back through FileUploaded rather than being disposed when
        /// the upload ends.
        /// </summary>
        public void UploadFileAsync(Stream localStream, DirectoryChoice serverDirectoryChoice, string serverFileName)
        {
            UploadFileInternal(localPath: null, localStream: localStream, serverDirectoryChoice: serverDirectoryChoice, serverFileName: serverFileName);
        }
        #endregion

        #region Private/protected methods
        /// <summary>
        /// Exactly one of localPath and localStream is set. The upload state is installed under
        /// _lock, and the first step, the request size query, is started with a timer cookie
        /// attached.
        /// </summary>
        private void UploadFileInternal(string localPath, Stream localStream, DirectoryChoice serverDirectoryChoice, string serverFileName)
        {
            // Declared outside the try so the catch can dispose only the state this call created.
            // If an exception occurs before assignment it stays null and an upload already running
            // is left alone.
            FileState newState = null;
            try
            {
                Tuple<FileState, object> tuple = null;
                lock (_lock)
                {
                    AssertNotBusy();

                    _state = newState = new FileState
                    {
                        LocalPath = localPath,
                        LocalStream = localStream,
                        ServerDirectoryChoice = serverDirectoryChoice,
                        ServerFileName = serverFileName
                    };

                    // read the maximum http request length value from the service config file
                    // - we need to make no more than this length of request

                    _fileService.Timeout = ServiceUploadTimeout;
                    // The cookie and state travel with the request, so the handler can tell a
                    // current reply from a stale one.
                    var timerCookie = StartTimer();
                    tuple = new Tuple<FileState, object>(_state, timerCookie);
                    // The continuation runs later and takes _lock itself before looking at the
                    // result.
                    _fileService.GetMaxRequestLengthAsync().ContinueWith(ct => FileService_GetMaxRequestLengthCompleted(ct, tuple));
                }
            }
            catch (Exception ex)
            {
                FileState state;
                lock (_lock)
                {
                    // dispose the _state
                    state = newState;
                    // _state is cleared only if it is still the one this call installed.
                    if (_state == newState)
                        _state = null;
                }
                // Dispose and the error event happen outside the lock, so handlers never run while
                // _lock is held.
                state?.Dispose();
                OnError(new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Handles the size-limit reply. It drops the reply if the instance is disposed, no request
        /// is pending, or the cookie or state no longer match. Otherwise it stops the timer and
        /// either starts the first read or ends the upload.
        /// </summary>
        private void FileService_GetMaxRequestLengthCompleted(Task<long> task, Tuple<FileState, object> stateTuple)
        {
            FileState state;
            ErrorEventArgs error;
            lock (_lock)
            {
                // A null cookie means no request is pending, so this reply is stale.
                if (IsDisposed || _timerCookie == null)
                    return;
                if (stateTuple.Item2 != _timerCookie)
                {
                    Logging.Logger.Warn("FileTransferBase.GetMaxRequestLengthCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
                    return;
                }
                if (_state == null)
                {
                    Logging.Logger.Error("FileTransferBase.GetMaxRequestLengthCompleted: _state was null.");
                    return;
                }
                if (_state != stateTuple.Item1)
                {
                    Logging.Logger.Error("FileTransferBase.GetMaxRequestLengthCompleted: _state doesn't match e.UserState.");
                    return;
                }
                // Clearing the cookie and disposing the timer marks the request as answered before
                // the result is examined.
                _timerCookie = null;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                // Cancellation is not an error, but the state is still detached below and
                // OnCanceled is raised.
                if (task.IsCanceled)
                {
                    error = null; // streams get closed below outside the lock
                }
                else if (SharedUtils.CheckForCustomError(task.Exception) is ZalvatroServicesException webServiceEx)
                {
                    error = new ErrorEventArgs(webServiceEx);
                }
                else if (task.Exception != null)
                {
                    error = new ErrorEventArgs(task.Exception);
                }
                else
                {
                    try
                    {
                        // The service value is scaled by 1024. A reply of 4096 gives 4,194,304, so
                        // MaxChunkSize becomes the smaller of base.MaxChunkSize and 4,192,256.
                        MaxRequestLength = (int)task.Result * 1024;

                        // The first buffer is no larger than either InitialChunkSize or the
                        // request-based limit.
                        _state.Buffer = new byte[Math.Min(MaxChunkSize, InitialChunkSize)];
                        if (_state.LocalStream == null)
                        {
                            // The file is opened only when the caller supplied a path rather than
                            // a stream.
                            _state.OpenLocalPathForUploading();
                        }
                        // Starts the read loop; each read ends in
                        // UploadFileLocalStreamBeginReadCallback.
                        _state.BeginRead(UploadFileLocalStreamBeginReadCallback);
                        error = null;
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.ErrorFormat("Error after GetMaxRequestLength completed for {0}.", _state.FileNameForLogging);
                        error = new ErrorEventArgs(ex);
                    }
                }

                // On cancel or error, _state is detached here and disposed after the lock. On
                // success it stays in place for the read callback.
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

            state?.Dispose();
            if (task.IsCanceled)
                OnCanceled(System.EventArgs.Empty);
            if (error != null)
                OnError(error);
        }

        /// <summary>
        /// Finishes one local read. The stream is taken under the lock, but EndRead runs outside
        /// it. The callback then either ends the upload or sends the bytes just read.
        /// </summary>
        private void UploadFileLocalStreamBeginReadCallback(IAsyncResult ar)
        {
            Stream localStream;
            bool finalize;
            lock (_lock)
            {
                if (IsDisposed)
                    return;
                if (_state == null)
                {
                    Logging.Logger.Error("FileUploader.BeginReadCallback: _state was null.");
                    return;
                }
                FileState state = (FileState)ar.AsyncState;
                if (state != _state)
                {
                    Logging.Logger.Error("FileUploader.BeginReadCallback: _state doesn't match IAsyncResult state.");
                    return;
                }
                localStream = _state.LocalStream;
            }

            finalize = false;
            try
            {
                // EndRead can block until data arrives, so it runs without holding _lock.
                int bytesRead = localStream.EndRead(ar);

                lock (_lock)
                {
                    // if the file upload was canceled, then just return.
                    if (IsDisposed)
                        return;

                    // A zero-byte read after data has been sent means the whole file is uploaded.
                    // For an empty file Position is still 0, so the else branch sends one empty
                    // chunk, and its completion ends the upload.
                    if (bytesRead == 0 && _state.Position > 0)
                    {
                        if (VerifyUponCompletion)
                            VerifyTransferredFileAsync();
                        else
                            finalize = true;
                    }
                    else
                    {
                        // A short read shrinks the buffer so only the bytes actually read are
                        // sent. For example, 3000 bytes read into a 14336-byte buffer send 3000
                        // bytes.
                        if (bytesRead != _state.Buffer.Length)
                            Array.Resize(ref _state.Buffer, bytesRead);

                        // Called under _lock because UploadChunkAsync reads _state without
                        // locking.
                        UploadChunkAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                FileState state;
                lock (_lock)
                {
                    // dispose _state
                    state = _state;
                    _state = null;
                }
                // The state is disposed outside the lock, and the method returns so a failed read
                // never finalizes.
                state?.Dispose();

                OnError(new ErrorEventArgs(ex));
                return; // don't try to finalize
            }

            // FinalizeFileUpload takes _lock itself and raises FileUploaded, so it runs after the
            // lock is released.
            if (finalize)
                FinalizeFileUpload();
        }

        /// <summary>
        /// Sends _state.Buffer at _state.Position and expects _state to be set. A new cookie is
        /// captured each time, so a reply for an earlier attempt is ignored.
        /// </summary>
        private void UploadChunkAsync()
        {
            var timerCookie = StartTimer();
            var state = new Tuple<FileState, object>(_state, timerCookie);

            try
            {
                _fileService.AppendChunkAsync(_state.ServerDirectoryChoice, _state.ServerFileName, _state.Buffer, _state.Position)
                    .ContinueWith(ct => FileService_AppendChunkCompleted(ct, state));
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the call are caught here; a failed request
                // arrives as a faulted task in the handler.
                OnError(new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Handles the reply to one chunk. It applies the same stale-reply checks as the size-limit
        /// handler, then retries, reports an error, ends the upload, or advances and reads the next
        /// chunk.
        /// </summary>
        private void FileService_AppendChunkCompleted(Task task, Tuple<FileState, object> stateTuple)
        {
            ErrorEventArgs error;
            ProgressEventArgs progress = null;
            bool finalize = false;
            FileState state;
            lock (_lock)
            {
                if (IsDisposed || _timerCookie == null)
                    return;
                if (stateTuple.Item2 != _timerCookie)
                {
                    Logging.Logger.Warn("FileUploader.UploadChunkCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
                    return;
                }
                if (_state == null)
                {
                    Logging.Logger.Error("FileUpload.UploadChunkCompleted: _state was null.");
                    return;
                }
                if (_state != stateTuple.Item1)
                {
                    Logging.Logger.Error("FileUploader.UploadChunkCompleted: _state doesn't match e.UserState.");
                    return;
                }
                _timerCookie = null;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if (task.IsCanceled)
                {
                    // if canceled, it's not really an error
                    Logging.Logger.InfoFormat("Upload canceled for {0}.", _state.FileNameForLogging);
                    error = null; // streams get closed below outside the lock
                }
                else if (SharedUtils.CheckForCustomError(task.Exception) is ZalvatroServicesException webServiceEx)
                {
                    Logging.Logger.ErrorFormat("Error uploading {0}.", _state.FileNameForLogging);
                    error = new ErrorEventArgs(webServiceEx);
                }
                else if (task.IsFaulted)
                {
                    // The post-increment compares the old count. With MaxRetryCount 3, faults one
                    // to three retry, with counts 1 to 3. The fourth fault finds 3 >= 3 and is
                    // logged as "after 3 retries".
                    if (_state.RetryCount++ >= MaxRetryCount)
                    {
                        Logging.Logger.ErrorFormat("Error uploading {0} after {1} retries.", _state.FileNameForLogging, _state.RetryCount - 1);
                        error = new ErrorEventArgs(task.Exception);
                    }
                    else
                    {
                        // retry
                        Logging.Logger.InfoFormat("Retrying upload of {0} (retry count={1}).", _state.FileNameForLogging, _state.RetryCount);
                        try
                        {
                            // A retry resends the same buffer at the unchanged Position.
                            UploadChunkAsync();
                            error = null;
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.ErrorFormat("Error while uploading {0}.", _state.FileNameForLogging);
                            error = new ErrorEventArgs(ex);
                        }
                    }
                }
                else
                {
                    try
                    {
                        // An empty buffer comes only from the empty-file case, so its
                        // acknowledgment completes the upload.
                        if (_state.Buffer.Length == 0)
                        {
                            if (VerifyUponCompletion)
                                VerifyTransferredFileAsync();
                            else
                                finalize = true;
                        }
                        else
                        {
                            // Advances the server offset by the chunk just accepted. With Position
                            // 0 and a 14336-byte buffer, the next append targets 14336.
                            _state.Position += _state.Buffer.Length;

                            progress = new ProgressEventArgs(_state.LocalStream, -1);

                            CheckChunkSizeCalibration();

                            _state.IterationCount++;

                            // The next read reuses the current buffer, whose length may have been
                            // shortened by an earlier short read.
                            _state.BeginRead(UploadFileLocalStreamBeginReadCallback);
                        }
                        error = null;
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.ErrorFormat("Error after append chunk completed for {0}.", _state.FileNameForLogging);
                        error = new ErrorEventArgs(ex);
                    }
                }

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

            state?.Dispose();

            if (task.IsCanceled)
                OnCanceled(System.EventArgs.Empty);
            // After an error the method returns before raising progress or finalizing.
            if (error != null)
            {
                OnError(error);
                return; // don't try to finalize
            }
            if (progress != null)
                OnProgress(progress);

            if (finalize)
                FinalizeFileUpload();
        }

        /// <summary>
        /// Runs once verification has succeeded, so a verified upload ends the same way as an
        /// unverified one.
        /// </summary>
        protected override void HandleTransferredFileVerified()
        {
            FinalizeFileUpload();
        }

        /// <summary>
        /// Ends a successful upload: it detaches _state under the lock and hands the local stream
        /// to FileUploaded. It does nothing if the instance is disposed or the state is already
        /// gone.
        /// </summary>
        private void FinalizeFileUpload()
        {
            FileState state;
            lock (_lock)
            {
                if (IsDisposed || _state == null)
                    return;

                // Note: We keep the LocalStream open but dispose _state because the caller
                // may want to do something with it,
                // and they can still dispose of the stream on their end if they want to.
                state = _state;
                _state = null;
            }
            // The stream is taken off the state before Dispose, so disposing the state leaves it
            // open for the FileUploaded handler. When seekable, it is rewound so the handler reads
            // it from the start.
            Stream stream = state.LocalStream;
            state.LocalStream = null;
            state.Dispose();
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
            OnFileUploaded(new StreamEventArgs(stream));
        }
        #endregion

        #region Events

        /// <summary>
        /// Called when the file has been completely uploaded. You can then get a stream of the uploaded file from the event args.
        /// </summary>
        public event EventHandler<StreamEventArgs> FileUploaded;

        protected virtual void OnFileUploaded(StreamEventArgs e)
        {
            // Raised outside _lock by FinalizeFileUpload, so a handler may start another upload on
            // this instance.
            FileUploaded?.Invoke(this, e);
        }

        public event EventHandler<ProgressEventArgs> Progress;

        protected virtual void OnProgress(ProgressEventArgs e)
        {
            // Raised once per accepted non-empty chunk, after the lock is released.
            Progress?.Invoke(this, e);
        }
        #endregion
    }
}
