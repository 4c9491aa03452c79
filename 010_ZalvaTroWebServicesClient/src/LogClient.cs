#region

using System;
using System.IO;
using System.Threading.Tasks;
using ZalvaTro.WebServicesShared;
using ZALVATRO.UtilWebApiClient;
using ZipWriter = ZalvaTro.WebServicesShared.ZipWriter;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

#endregion

namespace ZalvaTro.WebServicesClient;

/// <summary>
/// Zips log files into a temp archive, uploads it into the log directory and then asks the server
/// to process it. Asynchronous outcomes arrive only through the Ready, FileUploaded, Canceled and
/// Error events, possibly on another thread.
/// </summary>
public class LogClient : IDisposable
{
    /// <summary>
    /// Guards _isDisposed, _playerProfile, _zipPath, _uploader and the _fileService swap in
    /// Dispose. Monitor locks are reentrant, so the nested locking in DisposeUploader and
    /// DeleteTempFile does not deadlock.
    /// </summary>
    private readonly object _lock = new();

    private PlayerProfile _playerProfile;

    private FileTransferWebApiClient _fileService;
    private string _zipPath;
    private string _serverFileName;

    /// <summary>
    ///     Default constructor.
    /// </summary>
    /// <param name="zalvatroServicesUrl">
    ///     The absolute Web API service URL.
    /// </param>
    /// <param name="username">
    ///     A valid username.
    /// </param>
    /// <param name="password">
    ///     The password associated with <paramref name="username" />.
    /// </param>
    public LogClient(string zalvatroServicesUrl, string username, string password, IHttpClientFactory clientFactory)
    {
        if (string.IsNullOrWhiteSpace(zalvatroServicesUrl))
            throw new ArgumentNullException(nameof(zalvatroServicesUrl));

        // Only null or blank input is checked above; a relative or malformed URL throws
        // UriFormatException here. uri.Port is the scheme default (such as 443 for https) when no
        // port is written.
        var uri = new Uri(zalvatroServicesUrl);

        _fileService = new FileTransferWebApiClient(uri.AbsoluteUri, uri.Port, username, password, clientFactory);
    }

    /// <summary>
    ///     Begins checking the upload service to ensure it's available and healthy. If the service is available,
    ///     <see cref="Ready"/> is raised.
    /// </summary>
    /// <param name="playerProfile">
    ///     The profile that is associated with the file to upload.
    /// </param>
    /// <exception cref="ObjectDisposedException"></exception>
    public void StartAsync(PlayerProfile playerProfile)
    {
        if (playerProfile == null)
            throw new ArgumentNullException(nameof(playerProfile));

        // PublicId identifies the player when the server is asked to process the uploaded archive.
        if (playerProfile.PublicId == Guid.Empty)
            throw new ArgumentException("Supplied profile didn't include PublicId.");

        // Name is used to build the server file name in UploadAsync.
        if (string.IsNullOrWhiteSpace(playerProfile.Name))
            throw new ArgumentException("Supplied profile didn't include Name.");

        lock (_lock)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("LogClient");

            // UploadAsync reads Name and PublicId from this profile, so StartAsync must run before
            // UploadFilesAsync.
            _playerProfile = playerProfile;

            try
            {
                // The catch only handles a synchronous throw while starting the call. A faulted
                // task is handled in the continuation.
                _fileService.GetMaxRequestLengthAsync()
                   .ContinueWith(FileService_GetMaxRequestLengthCompleted);
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
            }
        }
    }

    /// <summary>
    ///     Called when getting the file transfer service's max length has completed.
    /// </summary>
    private void FileService_GetMaxRequestLengthCompleted(Task task)
    {
        lock (_lock)
        {
            // A canceled task raises neither Ready nor Error.
            if (_isDisposed || task.IsCanceled)
                return;
        }

        // Checked first so a recognised server error is reported instead of the raw
        // AggregateException.
        var customException = SharedUtils.CheckForCustomError(task.Exception);

        if (customException != null)
        {
            OnError(new ErrorEventArgs(customException));
            return;
        }

        if (task.Exception == null)
        {
            OnReady(EventArgs.Empty);
            return;
        }

        OnError(new ErrorEventArgs(task.Exception));
    }

    /// <summary>
    ///     Fires when the status check completes successfully.
    /// </summary>
    public event EventHandler Ready;

    /// <summary>
    ///     Raises the <see cref="Ready" /> event.
    /// </summary>
    /// <param name="e">
    ///     A <see cref="EventArgs" /> that contains the event data.
    /// </param>
    protected virtual void OnReady(EventArgs e)
    {
        var handler = Ready;

        handler?.Invoke(this, e);
    }

    /// <summary>
    ///     Fires when the upload is canceled.
    /// </summary>
    public event EventHandler Canceled;

    /// <summary>
    ///     Raises the <see cref="Canceled" /> event.
    /// </summary>
    private void OnCanceled(EventArgs e)
    {
        var handler = Canceled;

        handler?.Invoke(this, null);
    }

    /// <summary>
    ///     Fires when the upload completes without error.
    /// </summary>
    public event EventHandler FileUploaded;

    /// <summary>
    ///     Raises the <see cref="FileUploaded" /> event.
    /// </summary>
    /// <param name="e">
    ///     A <see cref="EventArgs" /> that contains the event data.
    /// </param>
    protected virtual void OnFileUploaded(EventArgs e)
    {
        var handler = FileUploaded;

        handler?.Invoke(this, e);
    }

    /// <summary>
    ///     Fires when something goes wrong.
    /// </summary>
    public event EventHandler<ErrorEventArgs> Error;

    /// <summary>
    ///     Raises the <see cref="Error" /> event.
    /// </summary>
    /// <param name="e">
    ///     A <see cref="ErrorEventArgs" /> that contains the event data.
    /// </param>
    protected virtual void OnError(ErrorEventArgs e)
    {
        var handler = Error;

        handler?.Invoke(this, e);
    }

    /// <summary>
    ///     Uploads the specified file to the log server.
    /// </summary>
    public void UploadFilesAsync(string[] paths)
    {
        lock (_lock)
        {
            // A fresh GUID file name with no extension. _zipPath holds only the latest archive,
            // and DeleteTempFile removes that one.
            _zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var zipWriter = new ZipWriter(paths, _zipPath);

            try
            {
                // The archive is written synchronously while the lock is held, so the caller waits
                // for compression. A failure raises Error rather than throwing.
                zipWriter.Execute();

                // The upload starts only after the archive is complete.
                Task.Run(UploadAsync);
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
            }
        }
    }

    /// <summary>
    ///     Uploads the specified file to the log server.
    /// </summary>
    private void UploadAsync()
    {
        // Each upload may take up to 5 minutes, and the server copy is not verified afterwards.
        var uploader = new FileUploader(_fileService) {ServiceUploadTimeout = TimeSpan.FromMinutes(5), VerifyUponCompletion = false};

        uploader.Canceled += Uploader_Canceled;
        uploader.Error += Uploader_Error;
        uploader.FileUploaded += Uploader_FileUploaded;

        // Stored so Uploader_FileUploaded asks the server to process this same file.
        _serverFileName = SharedUtils.GenerateLogUploadServerFilename(_playerProfile.Name);
        _uploader = uploader;

        _uploader.UploadFileAsync(_zipPath, DirectoryChoice.Log, _serverFileName);
    }

    private FileUploader _uploader;
    private bool _isDisposed;

    /// <summary>
    ///     Disposes the existing uploader, if it exists.
    /// </summary>
    private void DisposeUploader()
    {
        lock (_lock)
        {
            if (_uploader != null)
            {
                _uploader.Dispose();
                _uploader = null;
            }

            DeleteTempFile();
        }
    }

    /// <summary>
    ///     Raised when <see cref="FileUploader" /> quits abruptly.
    /// </summary>
    private void Uploader_Canceled(object sender, EventArgs e)
    {
        DisposeUploader();
        OnCanceled(e);
    }

    /// <summary>
    ///     Raised when <see cref="FileUploader" /> has finished uploading the specified file.
    /// </summary>
    private void Uploader_FileUploaded(object sender, FileTransferBase.StreamEventArgs e)
    {
        // The event stream is closed before DisposeUploader deletes the temp archive.
        e.Stream.Dispose();
        DisposeUploader();

        lock (_lock)
        {
            // If disposal happened during the upload, processing is not requested and FileUploaded
            // is not raised.
            if (_isDisposed)
                return;

            try
            {
                // FileUploaded is raised only after the server finishes processing, not when the
                // upload completes.
                _fileService.ProcessLogArchiveAsync(_serverFileName, _playerProfile.PublicId)
                   .ContinueWith(FileService_ProcessLogArchiveCompleted);
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
            }
        }
    }

    private void FileService_ProcessLogArchiveCompleted(Task<int> task)
    {
        // IsDisposed takes the lock itself. The rest follows the same order as
        // FileService_GetMaxRequestLengthCompleted.
        if (IsDisposed || task.IsCanceled)
            return;

        var customException = SharedUtils.CheckForCustomError(task.Exception);

        if (customException != null)
        {
            OnError(new ErrorEventArgs(customException));
            return;
        }

        if (task.Exception == null)
        {
            OnFileUploaded(EventArgs.Empty);
            return;
        }

        OnError(new ErrorEventArgs(task.Exception));
    }

    /// <summary>
    ///     Raised when <see cref="FileUploader" /> encounters an error while uploading.
    /// </summary>
    private void Uploader_Error(object sender, ErrorEventArgs e)
    {
        DisposeUploader();
        OnError(e);
    }

    /// <summary>
    ///     Returns a boolean indicating whether this object has been disposed.
    /// </summary>
    public bool IsDisposed
    {
        get
        {
            lock (_lock)
            {
                return _isDisposed;
            }
        }
    }

    /// <summary>
    ///     Disposes the resources managed by this type.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Destructor.
    /// </summary>
    ~LogClient() { Dispose(false); }

    /// <summary>
    /// Delete errors are swallowed and _zipPath stays set, so a later call tries again. File.Delete
    /// does not throw for a missing file, so the path is then cleared.
    /// </summary>
    private void DeleteTempFile()
    {
        lock (_lock)
        {
            if (string.IsNullOrWhiteSpace(_zipPath))
                return;

            try
            {
                File.Delete(_zipPath);
                _zipPath = null;
            }
            catch { }
        }
    }

    /// <summary>
    /// The flag is set under the lock first, so repeated calls return early and pending
    /// continuations see the disposed state. The finalizer path (disposing false) touches neither
    /// the uploader nor the temp file.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        FileTransferWebApiClient fileService = null;

        lock (_lock)
        {
            if (_isDisposed)
                return;

            fileService = _fileService;

            _isDisposed = true;
            _fileService = null;
        }

        if (disposing)
        {
            DisposeUploader();

            if (fileService != null)
            {
                fileService = null;
            }

            // Ensure the temp zip file is deleted.
            DeleteTempFile();
        }
    }
}
