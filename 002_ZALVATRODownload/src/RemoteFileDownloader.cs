/*
 * Wraps an event-driven transfer layer in one awaitable task that downloads a single remote path
 * into a random temp file. ExecuteAsync builds the layer from the factory, copies the connection
 * settings onto it, subscribes to its events and opens the connection. The rest runs in event
 * handlers: an opened connection starts the download, progress is forwarded to the optional
 * reporter, and completion, file-not-found or a fatal error finishes the shared
 * TaskCompletionSource. The state field records the current phase and decides which completion
 * events are still accepted.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Layers;

namespace ZalvaTro.Download;

/// <summary>
/// Downloads a file from a remote host. Currently supports the <see cref="SftpClientLayer"/>.
/// </summary>
public class RemoteFileDownloader: IDisposable
{
    #region properties

    /// <summary>
    /// Completion and file-not-found handlers act only while this is Downloading, so events
    /// arriving after a progress-time cancel or a finished download are ignored.
    /// </summary>
    private DownloadState _state;
    
    private readonly CancellationToken _cancelToken;
    private readonly IProgress<DynamicUrlDownloaderProgressEventArgs>? _progressAction;
    private readonly string _downloadTempPath;
    private readonly ILayerFactory _layerFactory;
    private readonly SftpConnectionProperties _connectionProperties;
    private readonly DynamicUrl _dynamicUrl;
    private ILayer? _layer;
    private bool _isDisposed;

    public string? FatalErrorMessage { get; private set; }

    public DownloadState State => _state;

    #endregion properties
    #region fields

    /// <summary>
    /// RunContinuationsAsynchronously keeps code awaiting the task from running inline inside the
    /// layer's event callback that sets the result.
    /// </summary>
    private readonly TaskCompletionSource<CompletedEventArgs> _tcs = new (TaskCreationOptions.RunContinuationsAsynchronously);

    #endregion fields
    #region class definitions

    public class TransferEventArgs: EventArgs
    {
        public int PercentComplete
        {
            get
            {
                if (Total > 0)
                {
                    // Multiplying before dividing keeps integer precision, e.g. Current 512 and
                    // Total 2048 give 51200 / 2048 = 25; a Total of 0 yields 0 instead of dividing
                    // by zero.
                    return (int) (100 * Current / Total);
                }
                return 0;
            }
        }
        public long Total = 0;
        public long Current = 0;
        public bool Cancel = false;
    }

    public class CompletedEventArgs : EventArgs
    {
        public Stream? Stream;
        public string? FilePath;
    }

    public enum DownloadState
    {
        Idle,
        InitializingClient,
        OpeningConnection,
        Downloading,
    }
    #endregion class definitions
    #region methods

    /// <exception cref="ArgumentNullException"></exception>
    public RemoteFileDownloader(DynamicUrl dynamicUrl, SftpConnectionProperties connProps, ILayerFactory layerFactory,
        IProgress<DynamicUrlDownloaderProgressEventArgs>? progressAction, CancellationToken cancelToken)
    {
        _dynamicUrl = dynamicUrl;
        _connectionProperties = connProps;
        _layerFactory = layerFactory ?? throw new ArgumentNullException(nameof(layerFactory));
        _progressAction = progressAction;
        this._cancelToken = cancelToken;
        // The random name is chosen once per instance, so DownloadFile writes and the completion
        // handler reopens the same path.
        _downloadTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    }


    private void InitializeClient()
    {
        _state = DownloadState.InitializingClient;

        // The returned layer depends on the connection properties; host, credentials and port are
        // copied onto it before any connection is opened.
        _layer = _layerFactory.LayerForConnectionProperties(_connectionProperties);
        _layer.HostName = _connectionProperties.Hostname;
        _layer.Password = _connectionProperties.Password;
        _layer.Port = _connectionProperties.Port;
        _layer.UserName = _connectionProperties.Username;
        
        _layer.ConnectionOpened += Layer_ConnectionOpened;
        _layer.ConnectionClosed += Layer_ConnectionClosed;
        _layer.FatalError += Layer_FatalError;
        _layer.FileDownloadProgress += Layer_FileDownloadProgress;
        _layer.FileDownloadComplete += Layer_FileDownloadComplete;
        _layer.FileNotFound += Layer_FileNotFound;
        
        // Back to Idle only briefly, because ExecuteAsync sets OpeningConnection right after this
        // returns.
        _state = DownloadState.Idle;
    }


    public event EventHandler? Connected;
    protected virtual void OnConnected(EventArgs e)
    {
        Connected?.Invoke(this, e);
    }

    private void Layer_FatalError(object? sender, FatalErrorEventArgs e)
    {
        _state = DownloadState.Idle;

        FatalErrorMessage = e.Message;
        // TrySetException does nothing if the task already finished or was cancelled; when the
        // layer gives no exception, one is built from its message.
        _tcs.TrySetException(e.Exception ?? new Exception(e.Message));
    }

    private void Layer_ConnectionOpened(object? sender, EventArgs e)
    {

        // Cancellation requested before the connection came up stops here, so no download is
        // started.
        if (_cancelToken.IsCancellationRequested)
        {
            Cancel();
            return;
        }
        
        OnConnected(EventArgs.Empty);

        DownloadFile();

    }

    private void Layer_ConnectionClosed(object? sender, EventArgs e)
    {

    }

    private void Layer_FileDownloadProgress(object? sender, LayerFileTransferEventArgs e)
    {
        if (_cancelToken.IsCancellationRequested)
        {
            _state = DownloadState.Idle;
            Cancel();
            return;
        }
        // Bytes done are taken from the position of the stream the layer writes into.
        _progressAction?.Report(new DynamicUrlDownloaderProgressEventArgs(e.Stream.Position, e.TotalSize, null));
    }

    private void Layer_FileDownloadComplete(object? sender, LayerFileTransferEventArgs e)
    {
        if (_state == DownloadState.Downloading)
        {
            _state = DownloadState.Idle;

            // A layer may close its stream once this event returns (the FTP layer does), so the
            // caller gets its own stream on the finished temp file, read from the start.
            e.Stream.Dispose();
            
            var eventArgs  = new CompletedEventArgs
            {
                Stream   = new FileStream(_downloadTempPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                FilePath = _downloadTempPath
            };
            
            // The state check above ensures this runs once per download.
            _tcs.SetResult(eventArgs);
        }
    }

    private void Layer_FileNotFound(object? sender, FatalErrorEventArgs e)
    {
        if (_state == DownloadState.Downloading)
        {
            _state             = DownloadState.Idle;
            FatalErrorMessage = $"Path not found: {_dynamicUrl}";
            
            // The remote URL text becomes the exception's file name.
            _tcs.SetException(new FileNotFoundException(FatalErrorMessage, _dynamicUrl.ToString()));
        }
    }

    /// <summary>
    /// Returns task awaiter. Task yields response stream as event args.
    /// </summary>
    /// <returns></returns>
    public Task<CompletedEventArgs> ExecuteAsync()
    {
        // Repeat calls skip setup and return the same task, so the connection is opened only once.
        if (_layer == null)
        {
            InitializeClient();

            _state = DownloadState.OpeningConnection;

            // Only the connection is opened here; the download starts from Layer_ConnectionOpened.
            _layer!.OpenConnection();
        }

        return _tcs.Task;
    }

    public void Cancel()
    {
        _layer?.CloseConnection();
        // Has no effect on a task that already has a result or exception.
        _tcs.TrySetCanceled();
    }

    private void DownloadFile()
    {
        // Entering Downloading is what lets the completion and file-not-found handlers act.
        _state = DownloadState.Downloading;
        // The file stream is handed to the layer; on completion the caller gets a read stream of
        // its own on the same file.
        _layer!.DownloadStream(_connectionProperties.Path!, new FileStream(_downloadTempPath, FileMode.Create), LayerFileTransferMode.Overwrite);
    }
    
    public bool IsDisposed => _isDisposed;
    
    protected virtual void Dispose(bool disposing)
    {
        _isDisposed = true;

        if (_layer != null)
        {
            // Nulling the field makes later Cancel calls skip the layer.
            _layer.Dispose();
            _layer = null;
        }
    }
    
    public void Dispose()
    {
        Dispose(disposing: true);
        // The layer is already released, so the finalizer need not run.
        GC.SuppressFinalize(this);
    }

    ~RemoteFileDownloader()
    {
        Dispose(false);
    }

    #endregion methods
}
