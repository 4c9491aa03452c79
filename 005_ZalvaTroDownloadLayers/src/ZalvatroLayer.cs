/*
 * Adapts a remote file-transfer web service to the ILayer contract: each public operation starts
 * an asynchronous service call and reports its outcome only through events such as
 * ConnectionOpened, DirectoryListReceived or FatalError. The simple calls (authenticate, delete,
 * rename, create directory, list) share one pattern. Under _lock, StartTimer arms a one-shot
 * timeout timer and creates a fresh cookie object, and the call's continuation receives that
 * cookie. Whichever of the continuation or Timer_Callback clears _timerCookie first gets to
 * report. Only one such call can be pending at a time, because StartTimer throws while a timer
 * exists. Transfers instead go through lazily built FileDownloader and FileUploader objects whose
 * events are translated into this class's events; remote calls need the client stored by
 * OpenConnection, and Dispose makes late callbacks return silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Download;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using ZALVATRO.UtilWebApiClient;
using static Logging;

using IO = System.IO;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.Download.Layers {

    /// <summary>
    /// Every property accessor takes _lock, so settings may be changed from any thread. Events can
    /// be raised from timer and task-continuation threads rather than the caller's thread.
    /// </summary>
    public class ZalvatroLayer : ILayer {

        /// <summary>
        /// Guards every mutable field below. It is held while a call is started, so the cookie
        /// handed to a continuation and _timerCookie are set together.
        /// </summary>
        private readonly object _lock = new object();

        private bool _isDisposed;

        /// <summary>
        /// Total size of the last local file found by UploadFile, reported with each upload
        /// progress event; stays -1 until UploadFile finds a file.
        /// </summary>
        private long _uploadFileLengthInBytes = -1;
        /// <summary>
        /// Created on first transfer and kept until Dispose; each wraps the _fileService client
        /// current at that moment.
        /// </summary>
        private FileDownloader _downloader;
        private FileUploader _uploader;
        /// <summary>
        /// Set by OpenConnectionCore and reused by later opens; CloseConnection and Dispose clear
        /// it.
        /// </summary>
        private FileTransferWebApiClient _fileService;
        private readonly IHttpClientFactory _clientFactory;

        /// <summary>
        /// Used as the due time of each StartTimer timer and copied into the downloader and
        /// uploader when they are first built, so later changes reach them only if they have not
        /// yet been created.
        /// </summary>
        private TimeSpan _timeout = TimeSpan.FromSeconds(60); // Default to 60 seconds.
        private TimeSpan _preferredChunkTransferDuration = TimeSpan.FromSeconds(1.5); // Default to 1.5 seconds. How long it should take to transfer one chunk of data.
        private int _initialChunkSize = 128*1024; // Default to 128 KB
        /// <summary>
        /// These chunk settings are passed to the downloader only; the uploader is built without
        /// them.
        /// </summary>
        private int _chunkSizeSampleInterval = 15; // Default to 15.

        /// <summary>
        /// Set by any timeout, whether from Timer_Callback or a downloader TimeoutException;
        /// nothing in this class clears it, so it stays true for the life of the instance.
        /// </summary>
        private bool _didTimeout;
        /// <summary>
        /// When true, a timeout also runs DestroyAllSockets before FatalError is raised.
        /// </summary>
        private bool _destroySocketsOnTimeout;
        private Timer _timer;
        /// <summary>
        /// Identity of the one pending timed call; continuations and Timer_Callback compare
        /// references against it, and the one that finds it still matching nulls it and owns the
        /// outcome.
        /// </summary>
        private object _timerCookie;

        private int _port = 80;
        private string _hostName;
        private string _userName;
        private string _password;

        /// <summary>
        /// Filled by FileService_FileListFilteredCompleted; the same instance is cleared and
        /// refilled in place, never replaced.
        /// </summary>
        private readonly List<LayerFileInfo> _currentFileList = new List<LayerFileInfo>();

        /// <summary>
        /// Base used by ReadRootDirectory and prepended by UploadStream; the other remote calls
        /// send their paths unchanged.
        /// </summary>
        private string _rootDirectory = string.Empty;


        /// <summary>
        /// The factory is handed to the FileTransferWebApiClient that OpenConnectionCore creates;
        /// nothing connects until OpenConnection.
        /// </summary>
        public ZalvatroLayer( IHttpClientFactory clientFactory )
        {
            _clientFactory = clientFactory;
        }



        public TimeSpan Timeout
        {
            get
            {
                lock( _lock )
                    return _timeout;
            }
            set
            {
                lock( _lock )
                    _timeout = value;
            }
        }

        public bool DidTimeout
        {
            get
            {
                lock( _lock )
                    return _didTimeout;
            }
        }

        public bool DestroySocketsOnTimeout
        {
            get
            {
                lock( _lock )
                    return _destroySocketsOnTimeout;
            }
            set
            {
                lock( _lock )
                    _destroySocketsOnTimeout = value;
            }
        }

        public TimeSpan PreferredChunkTransferDuration
        {
            get
            {
                lock( _lock )
                    return _preferredChunkTransferDuration;
            }
            set
            {
                lock( _lock )
                    _preferredChunkTransferDuration = value;
            }
        }

        public int InitialChunkSize
        {
            get
            {
                lock( _lock )
                    return _initialChunkSize;
            }
            set
            {
                lock( _lock )
                    _initialChunkSize = value;
            }
        }

        public int ChunkSizeSampleInterval
        {
            get
            {
                lock( _lock )
                    return _chunkSizeSampleInterval;
            }
            set
            {
                lock( _lock )
                    _chunkSizeSampleInterval = value;
            }
        }

        public string HostName
        {
            get
            {
                lock( _lock )
                    return _hostName;
            }
            set
            {
                lock( _lock )
                    _hostName = value.Trim();
            }
        }

        public int Port
        {
            get
            {
                lock( _lock )
                    return _port;
            }
            set
            {
                lock( _lock )
                    _port = value;
            }
        }

        public string UserName
        {
            get
            {
                lock( _lock )
                    return _userName;
            }
            set
            {
                // As with HostName, a null value throws here.
                lock( _lock )
                    _userName = value.Trim();
            }
        }

        public string Password
        {
            get
            {
                lock( _lock )
                    return _password;
            }
            set
            {
                lock( _lock )
                    _password = value;
            }
        }

        public List<LayerFileInfo> CurrentFileList
        {
            get
            {
                // Returns the live list, not a copy; the lock covers only fetching the reference,
                // so reading it can overlap a listing callback that clears and refills it.
                lock( _lock )
                    return _currentFileList;
            }
        }


        /// <summary>
        /// Arms a one-shot timer for the current Timeout and returns the cookie the caller must
        /// pass to its continuation. Throws InvalidOperationException if a timed call is still
        /// pending; DeleteFile, RenameFile, CreateDirectory and ReadDirectory call it before their
        /// try block, so there it reaches the caller directly rather than FatalError.
        /// </summary>
        private object StartTimer()
        {
            lock( _lock )
            {
                if( _timer != null )
                    throw new InvalidOperationException( "Operation already in progress." );

                _timerCookie = new object();
                // A period of -1 disables repeats, so the timer fires once. The due time is
                // rounded up to whole milliseconds: 60 s gives 60000 and 2.3 ms gives 3. The
                // cookie is also the timer's state argument, which is how Timer_Callback
                // identifies its call.
                _timer = new Timer( Timer_Callback, _timerCookie, (int)Math.Ceiling( _timeout.TotalMilliseconds ), -1 );

                return _timerCookie;
            }
        }

        /// <summary>
        /// Used when starting the service call throws, so no continuation will run. Clearing the
        /// cookie also makes an already queued timer callback find nothing to act on.
        /// </summary>
        private void StopTimer()
        {
            lock( _lock )
            {
                _timerCookie = null;
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a timed call exceeds Timeout. A null cookie means the
        /// call already completed or was stopped. Claiming the cookie under the lock means the
        /// continuation, if it arrives later, finds _timerCookie null and returns without raising
        /// anything, so the call is reported only as a timeout.
        /// </summary>
        private void Timer_Callback( object cookie )
        {
            Timer timer;
            bool destroySockets;

            lock( _lock )
            {
                if( _isDisposed || _timerCookie == null )
                    return;

                if( cookie != _timerCookie )
                {
                    //
                    // Should never get in here. But if we do, we don't want to do anything because doing so would suggest that we're waiting for a response
                    // to the last request -- OR we're waiting on a response to *this* request, which we are not.
                    //
                    Logger.Warn( "ZalvatroLayer.Timer_Callback: timer cookie mismatch. (For tracking purposes -- should not affect performance.)" );
                    return;
                }

                _timerCookie = null;

                // The timer is taken out under the lock but disposed after it, and sockets are
                // destroyed and FatalError raised without holding _lock, so slow handlers do not
                // block other threads.
                timer = _timer;
                _timer = null;

                _didTimeout = true;
                destroySockets = _destroySocketsOnTimeout;
            }

            timer?.Dispose();

            if( destroySockets )
                DestroyAllSockets();

            // Handlers see DidTimeout already true when this TimeoutException arrives.
            OnFatalError( new TimeoutException() );
        }

        /// <summary>
        /// Forcibly closes every TCP connection owned by this process, including any not opened by
        /// this layer, to break a call stuck on the network. On non-Windows platforms it only logs.
        /// Any exception is logged and swallowed, so the caller still goes on to raise FatalError.
        /// </summary>
        private void DestroyAllSockets()
        {
            if( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
            {
                Logger.Info( "ZalvatroLayer.DestroyAllSockets can only run on the Windows OS." );
                return;
            }

            try
            {
                int pid = ContentManager.Util.Windows.GetCurrentProcessId();

                // The Where filter is lazy, so Any, Count and the loop each evaluate the
                // process-id filter again.
                var connections = MyIPProperties.GetActiveTcpConnections()
                                                .Where( c => c.OwningPid == pid );

                if( connections.Any() )
                {
                    Logger.Error( "Due to timeout, all connections (" + connections.Count() + ") for this process will be closed." );

                    foreach( var c in connections )
                    {
                        // A non-zero result is a Windows error code; it is only logged, and the
                        // loop moves on to the next connection.
                        int err = c.DestroySocket();

                        if( err != 0 )
                        {
                            string msg = "Error destroying socket for " + c.LocalEndPoint;

                            switch( err )
                            {
                                // From: https://docs.microsoft.com/en-us/previous-versions/windows/desktop/api/tcpestats/nf-tcpestats-settcpentry
                                case 0x57:
                                    Logger.Warn( msg + ": Invalid parameter. This likely means that the connection was already closed." );
                                    break;

                                case 0x13D:
                                    Logger.Error( msg + ": The application is running non-elevated." );
                                    break;

                                default:
                                    // Wrapping the code in Win32Exception lets the log show the
                                    // system's message for it.
                                    Logger.Error( msg + ".", new System.ComponentModel.Win32Exception( err ) );
                                    break;
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Logger.Error( "DestroySockets failed.", ex );
            }
        }

        /// <summary>
        /// Returns at once; the work runs on a separate task and the outcome arrives as
        /// ConnectionOpened or FatalError. Exceptions from building the client or starting the
        /// call, including an unparsable HostName or a pending timed call, are caught here and
        /// reported as FatalError.
        /// </summary>
        public void OpenConnection()
        {
            Task.Factory.StartNew( () =>
            {
                try
                {
                    OpenConnectionCore();
                }
                catch( Exception ex )
                {
                    Logger.Error( "Error creating ZalvaTro Services connection for: " + HostName );
                    OnFatalError(ex );
                }
            } );
        }

        /// <summary>
        /// Reuses a client that is still stored, so reopening after a failed authentication does
        /// not build a new one; only CloseConnection or Dispose clears it.
        /// </summary>
        private void OpenConnectionCore()
        {
            FileTransferWebApiClient fileService;

            lock( _lock )
                fileService = _fileService;

            if( fileService == null )
            {
                var uri = new Uri( HostName );
                // HostName must parse as an absolute URI, and the port given to the client is the
                // URI's, so the Port property plays no part here; an http URI with no explicit
                // port yields 80.
                fileService = new FileTransferWebApiClient( HostName, uri.Port, UserName, Password, _clientFactory );
            }

            lock( _lock )
            {
                // The client was built outside the lock; if Dispose ran meanwhile, it is dropped
                // and no event is raised.
                if( _isDisposed )
                    return;

                _fileService = fileService;
                object cookie = StartTimer();

                try
                {
                    // ContinueWith runs however the task ends, so faults and cancellation are
                    // handled in the completed method; only a synchronous throw while starting the
                    // call reaches the catch below.
                    _fileService.TestAuthenticateUsernameAsync().ContinueWith( ct => TestAuthenticateUsernameCompleted( ct, cookie ) );
                }
                catch( Exception ex )
                {
                    // Stopping the timer first keeps it from later raising a second FatalError for
                    // the same call.
                    StopTimer();
                    OnFatalError( ex );
                }
            }
        }

        /// <summary>
        /// Completion of the authentication test. It first claims the cookie: if the layer was
        /// disposed or the timer already fired, _timerCookie is null and the result is dropped
        /// silently. It then reports cancellation, a service-specific error, any other fault, or
        /// finally ConnectionOpened, in that order.
        /// </summary>
        private void TestAuthenticateUsernameCompleted( Task task, object userState )
        {
            lock( _lock )
            {
                if( _isDisposed || _timerCookie == null )
                    return;

                if( userState != _timerCookie )
                {
                    //
                    // Should never get in here. But if we do, we don't want to do anything because doing so would suggest that we're waiting for a response
                    // to the last request -- OR we're waiting on a response to *this* request, which we are not.
                    //
                    Logger.Warn( "ZalvatroLayer.GetMaxRequestLengthCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)" );
                    return;
                }

                _timerCookie = null;

                if( _timer != null )
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if( task.IsCanceled )
            {
                OnCanceled();
                return;
            }

            ZalvatroServicesException ce;

            // Service-specific errors are checked before the generic exception, so they reach
            // FatalError as ZalvatroServicesException rather than wrapped.
            if( (ce = SharedUtils.CheckForCustomError( task.Exception )) != null )
            {
                OnFatalError( ce );
                return;
            }

            if( task.Exception != null )
            {
                Exception ex = task.Exception;

                AggregateException ae;

                // A fault with one inner exception is unwrapped so handlers see the real error
                // rather than an AggregateException; with two or more inner exceptions the
                // aggregate is reported as is. The other completed handlers pass task.Exception
                // without unwrapping.
                if( (ae = ex as AggregateException) != null && ae.InnerExceptions.Count == 1 )
                {
                    ex = ae.InnerExceptions.First();
                }

                OnFatalError( ex );
                return;
            }

            OnConnectionOpened( EventArgs.Empty );
        }

        /// <summary>
        /// Only forgets the client; ConnectionClosed is raised just when one was stored, so a
        /// second call, or a call before opening, raises nothing. The downloader and uploader, if
        /// built, keep the client they were created with.
        /// </summary>
        public void CloseConnection()
        {
            FileTransferWebApiClient fileService;

            lock( _lock )
            {
                fileService = _fileService;
                _fileService = null;
            }

            if( fileService != null )
                OnConnectionClosed( EventArgs.Empty );
        }

        /// <summary>
        /// The path is sent as given, not joined to the root directory. The result arrives as
        /// FileRemoved, or as FatalError on failure or timeout.
        /// </summary>
        public void DeleteFile( string path )
        {
            lock( _lock )
            {
                object cookie = StartTimer();

                try
                {
                    _fileService.DeleteFileAsync( DirectoryChoice.RootedDirectory, path ).ContinueWith( ct => FileService_DeleteFileCompleted( ct, cookie ) );
                }
                catch( Exception ex )
                {
                    StopTimer();
                    OnFatalError( ex );
                }
            }
        }

        /// <summary>
        /// Same claim-then-report sequence as TestAuthenticateUsernameCompleted, ending in
        /// FileRemoved on success.
        /// </summary>
        private void FileService_DeleteFileCompleted( Task task, object userState )
        {
            lock( _lock )
            {
                if( _isDisposed || _timerCookie == null )
                    return;

                if( userState != _timerCookie )
                {
                    //
                    // Should never get in here. But if we do, we don't want to do anything because doing so would suggest that we're waiting for a response
                    // to the last request -- OR we're waiting on a response to *this* request, which we are not.
                    //
                    Logger.Warn( "ZalvatroLayer.DeleteFileCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)" );
                    return;
                }

                _timerCookie = null;

                if( _timer != null )
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if( task.IsCanceled )
            {
                OnCanceled();
                return;
            }

            ZalvatroServicesException ce;

            if( (ce = SharedUtils.CheckForCustomError( task.Exception )) != null )
            {
                OnFatalError( ce );
                return;
            }

            if( task.Exception != null )
            {
                OnFatalError( task.Exception );
                return;
            }

            OnFileRemoved( EventArgs.Empty );
        }

        /// <summary>
        /// Every cancellation, from timed calls and from the downloader or uploader, becomes
        /// FatalError carrying an ApplicationException; there is no separate canceled event.
        /// </summary>
        private void OnCanceled()
        {
            OnFatalError( new ApplicationException( "Remove file operation was canceled." ) );
        }


        /// <summary>
        /// Stores the path without contacting the server and raises DirectoryChanged at once,
        /// outside the lock.
        /// </summary>
        public void SetRootDirectory( string dir )
        {
            lock( _lock )
                _rootDirectory = dir;

            OnDirectoryChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Starts a download through the shared downloader; completion arrives later as
        /// FileDownloadComplete, FileNotFound or FatalError. The last argument is true for any mode
        /// other than Overwrite. It does not use StartTimer, so it neither blocks nor is blocked by
        /// a pending timed call.
        /// </summary>
        public void DownloadFile( string remotePath, string localPath, LayerFileTransferMode transferMode )
        {
            try
            {
                var downloader = InitializeDownloader();
                downloader.DownloadFileAsync( localPath, DirectoryChoice.RootedDirectory, remotePath, transferMode != LayerFileTransferMode.Overwrite );
            }
            catch( Exception ex )
            {
                OnFatalError( ex );
            }
        }

        /// <summary>
        /// Same as DownloadFile, but hands the caller's stream to the downloader instead of a local
        /// path.
        /// </summary>
        public void DownloadStream( string remotePath, Stream stream, LayerFileTransferMode transferMode )
        {
            try
            {
                var downloader = InitializeDownloader();
                downloader.DownloadFileAsync( stream, DirectoryChoice.RootedDirectory, remotePath );
            }
            catch( Exception ex )
            {
                OnFatalError( ex );
            }
        }

        /// <summary>
        /// Built on first use with the settings current then and reused for every later download
        /// until Dispose; handlers are attached only here, so each is attached once.
        /// </summary>
        private FileDownloader InitializeDownloader()
        {
            lock( _lock )
            {
                if( _downloader == null )
                {
                    _downloader = new FileDownloader( _fileService )
                                 {
                                     VerifyUponCompletion = false,
                                     Timeout = Timeout,
                                     PreferredTransferDuration = PreferredChunkTransferDuration,
                                     InitialChunkSize = InitialChunkSize,
                                     ChunkSizeSampleInterval = ChunkSizeSampleInterval
                                 };

                    _downloader.Canceled += Downloader_Canceled;
                    _downloader.Error += Downloader_Error;
                    _downloader.FileDownloaded += Downloader_FileDownloaded;
                }

                return _downloader;
            }
        }

        private void Downloader_Canceled( object sender, EventArgs e )
        {
            OnCanceled();
        }

        /// <summary>
        /// A FileNotFoundException is routed to FileNotFound, with the file name in the details,
        /// instead of FatalError. A TimeoutException gets the same treatment as in Timer_Callback:
        /// DidTimeout is set and sockets may be destroyed before FatalError.
        /// </summary>
        private void Downloader_Error( object sender, ErrorEventArgs e )
        {
            var fnf = e.Error as IO.FileNotFoundException;

            if( fnf != null )
            {
                string details = "filename = " + fnf.FileName;
                OnFileNotFound( new FatalErrorEventArgs( details, e.Error ) );
            }
            else
            {
                if( e.Error is TimeoutException )
                {
                    bool destroySockets;

                    lock( _lock )
                    {
                        _didTimeout = true;
                        destroySockets = _destroySocketsOnTimeout;
                    }

                    if( destroySockets )
                        DestroyAllSockets();
                }

                OnFatalError( e.Error );
            }
        }

        /// <summary>
        /// The stream is disposed after handlers return, even if one throws, so handlers must
        /// finish with it inside the event and not keep it.
        /// </summary>
        private void Downloader_FileDownloaded( object sender, FileTransferBase.StreamEventArgs e )
        {
            try
            {
                OnFileDownloadComplete( new LayerFileTransferEventArgs( e.Stream ) );
            }
            finally
            {
                e.Stream.Dispose();
            }
        }


        /// <summary>
        /// Both names are sent as given, and success is reported as FileRenamed.
        /// </summary>
        public void RenameFile( string oldName, string newName )
        {
            lock( _lock )
            {
                object cookie = StartTimer();

                try
                {
                    _fileService.MoveFileAsync( DirectoryChoice.RootedDirectory, oldName, newName ).ContinueWith( ct => FileService_MoveFileCompleted( ct, cookie ) );
                }
                catch( Exception ex )
                {
                    StopTimer();
                    OnFatalError( ex );
                }
            }
        }

        /// <summary>
        /// Same claim-then-report sequence as the other completed handlers, ending in FileRenamed.
        /// </summary>
        private void FileService_MoveFileCompleted( Task task, object userState )
        {
            lock( _lock )
            {
                if( _isDisposed || _timerCookie == null )
                    return;

                if( userState != _timerCookie )
                {
                    //
                    // Should never get in here. But if we do, we don't want to do anything because doing so would suggest that we're waiting for a response
                    // to the last request -- OR we're waiting on a response to *this* request, which we are not.
                    //
                    Logger.Warn( "ZalvatroLayer.DeleteFileCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)" );
                    return;
                }

                _timerCookie = null;

                if( _timer != null )
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if( task.IsCanceled )
            {
                OnCanceled();
                return;
            }

            ZalvatroServicesException ce;

            if( (ce = SharedUtils.CheckForCustomError( task.Exception )) != null )
            {
                OnFatalError( ce );
                return;
            }

            if( task.Exception != null )
            {
                OnFatalError( task.Exception );
                return;
            }

            OnFileRenamed( EventArgs.Empty );
        }


        /// <summary>
        /// The result arrives as DirectoryCreated, or as FatalError on failure or timeout.
        /// </summary>
        public void CreateDirectory( string dir )
        {
            lock( _lock )
            {
                object cookie = StartTimer();

                try
                {
                    _fileService.CreateDirectoryAsync( DirectoryChoice.RootedDirectory, dir ).ContinueWith( ct => FileService_CreateDirectoryCompleted( ct, cookie ) );
                }
                catch( Exception ex )
                {
                    StopTimer();
                    OnFatalError( ex );
                }
            }
        }

        /// <summary>
        /// Claims the cookie like the other completed handlers, then raises DirectoryCreated on
        /// success.
        /// </summary>
        private void FileService_CreateDirectoryCompleted( Task task, object userState )
        {
            lock( _lock )
            {
                if( _isDisposed || _timerCookie == null )
                    return;

                if( userState != _timerCookie )
                {
                    //
                    // Should never get in here. But if we do, we don't want to do anything because doing so would suggest that we're waiting for a response
                    // to the last request -- OR we're waiting on a response to *this* request, which we are not.
                    //
                    Logger.Warn( "ZalvatroLayer.CreateDirectoryCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)" );
                    return;
                }

                _timerCookie = null;

                if( _timer != null )
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if( task.IsCanceled )
            {
                OnCanceled();
                return;
            }

            ZalvatroServicesException ce;

            if( (ce = SharedUtils.CheckForCustomError( task.Exception )) != null )
            {
                OnFatalError( ce );
                return;
            }

            if( task.Exception != null )
            {
                OnFatalError( task.Exception );
                return;
            }

            OnDirectoryCreated( EventArgs.Empty );
        }


        /// <summary>
        /// Lists the directory last given to SetRootDirectory.
        /// </summary>
        public void ReadRootDirectory()
        {
            ReadDirectory( _rootDirectory );
        }

        public void ReadDirectory( string dir )
        {
            ReadDirectory( dir, null );
        }

        /// <summary>
        /// The pattern is sent as given, including the null passed by ReadDirectory(dir). Results
        /// land in CurrentFileList before DirectoryListReceived is raised.
        /// </summary>
        public void ReadDirectory( string dir, string searchPattern )
        {
            lock( _lock )
            {
                object cookie = StartTimer();

                try
                {
                    _fileService.FileListFilteredAsync( DirectoryChoice.RootedDirectory, dir, searchPattern ).ContinueWith( ct => FileService_FileListFilteredCompleted( ct, cookie ) );
                }
                catch( Exception ex )
                {
                    StopTimer();
                    OnFatalError( ex );
                }
            }
        }

        /// <summary>
        /// After claiming the cookie, the list is cleared and refilled under _lock, then
        /// DirectoryListReceived is raised outside it. On cancellation or any fault the method
        /// returns before clearing, so the list keeps its previous contents.
        /// </summary>
        private void FileService_FileListFilteredCompleted( Task<WebFileInfo[]> task, object userState )
        {
            lock( _lock )
            {
                if( _isDisposed || _timerCookie == null )
                    return;

                if( userState != _timerCookie )
                {
                    //
                    // Should never get in here. But if we do, we don't want to do anything because doing so would suggest that we're waiting for a response
                    // to the last request -- OR we're waiting on a response to *this* request, which we are not.
                    //
                    Logger.Warn( "ZalvatroLayer.FileListCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)" );
                    return;
                }

                _timerCookie = null;

                if( _timer != null )
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if( task.IsCanceled )
            {
                OnCanceled();
                return;
            }

            ZalvatroServicesException ce;

            if( (ce = SharedUtils.CheckForCustomError( task.Exception )) != null )
            {
                OnFatalError( ce );
                return;
            }

            if( task.Exception != null )
            {
                OnFatalError( task.Exception );
                return;
            }

            lock( _lock )
            {
                _currentFileList.Clear();

                // A null result leaves the list empty but still raises DirectoryListReceived.
                if( task.Result != null )
                {
                    //
                    // NOTE: WebFileInfo is not thread-safe. Therefore, all processing of the contents of WebFileInfo must occur within a lock synchronized
                    //       with the instance of whatever WebFileInfo's container is. (In this case, the container is CurrentFileList.)
                    //
                    _currentFileList.AddRange( task.Result.Select( wfi => new LayerFileInfo( wfi.Name, wfi.LongName, wfi.LastModifiedTime, wfi.IsDirectory ) ) );
                }
            }

            OnDirectoryListReceived( EventArgs.Empty );
        }

        /// <summary>
        /// Records the file size for progress events, opens the file read-only while letting others
        /// read but not write, and hands the stream to UploadStream. If opening or starting fails,
        /// the stream is disposed here and the error goes to FatalError; on success the stream is
        /// left open for the uploader.
        /// </summary>
        public void UploadFile( string localPath, string remotePath, LayerFileTransferMode transferMode )
        {
            Stream stream = null;

            try
            {
                // If the file is missing, the size is left unchanged and the FileStream
                // constructor below throws FileNotFoundException, which ends in FatalError.
                if( File.Exists( localPath ) )
                {
                    var fileInfo = new FileInfo( localPath );
                    _uploadFileLengthInBytes = fileInfo.Length;
                }

                stream = new FileStream( localPath, FileMode.Open, FileAccess.Read, FileShare.Read );
                UploadStream( stream, remotePath, transferMode );
            }
            catch( Exception ex )
            {
                stream?.Dispose();
                OnFatalError( ex );
            }

        }

        /// <summary>
        /// Unlike the other remote calls, the remote path is joined to the root directory: root
        /// "in" and "a.txt" give "in\a.txt" on Windows, and a rooted remotePath replaces the root.
        /// Exceptions are not caught here, so a direct caller sees them, while UploadFile turns
        /// them into FatalError.
        /// </summary>
        public void UploadStream( Stream stream, string remotePath, LayerFileTransferMode transferMode )
        {
            var uploader = InitializeUploader();
            uploader.UploadFileAsync( stream, DirectoryChoice.RootedDirectory, Path.Combine( _rootDirectory, remotePath ) );
        }

        /// <summary>
        /// Built once with VerifyUponCompletion off and the Timeout current at that moment; its
        /// four handlers are attached only here.
        /// </summary>
        private FileUploader InitializeUploader()
        {
            lock( _lock )
            {
                if( _uploader == null )
                {
                    _uploader = new FileUploader( _fileService )
                                {
                                    VerifyUponCompletion = false,
                                    Timeout = Timeout,
                                };

                    _uploader.Canceled += Uploader_Canceled;
                    _uploader.Error += Uploader_Error;
                    _uploader.FileUploaded += Uploader_FileUploaded;
                    _uploader.Progress += Uploader_Progress;
                }

                return _uploader;
            }
        }

        private void Uploader_Canceled( object sender, EventArgs e )
        {
            OnCanceled();
        }

        private void Uploader_Error( object sender, ErrorEventArgs e )
        {
            OnFatalError( e.Error );
        }

        /// <summary>
        /// As with downloads, the stream is disposed once FileUploadComplete handlers return, even
        /// if one throws.
        /// </summary>
        private void Uploader_FileUploaded( object sender, FileTransferBase.StreamEventArgs e )
        {
            try
            {
                OnFileUploadComplete( new LayerFileTransferEventArgs( e.Stream ) );
            }
            finally
            {
                e.Stream.Dispose();
            }
        }

        /// <summary>
        /// Pairs the uploader's stream with the size recorded by UploadFile, which is -1 if no
        /// UploadFile has found its file yet.
        /// </summary>
        private void Uploader_Progress( object sender, FileTransferBase.ProgressEventArgs e )
        {
            OnFileUploadProgress( new LayerFileTransferEventArgs( e.Stream, _uploadFileLengthInBytes ) );
        }

        /// <summary>
        /// Uses the local platform's directory separator, as Path.Combine does.
        /// </summary>
        public string PathCombine( string path1, string path2 )
        {
            return Path.Combine( path1, path2 );
        }

        public string GetDirectory( string path )
        {
            return Path.GetDirectoryName( path );
        }

        public event EventHandler ConnectionOpened;
        protected virtual void OnConnectionOpened( EventArgs e ) => ConnectionOpened?.Invoke( this, e );

        public event EventHandler ConnectionClosed;
        protected virtual void OnConnectionClosed( EventArgs e ) => ConnectionClosed?.Invoke( this, e );

        public event EventHandler DirectoryChanged;
        protected virtual void OnDirectoryChanged( EventArgs e ) => DirectoryChanged?.Invoke( this, e );

        public event EventHandler DirectoryChecked;
        protected virtual void OnDirectoryChecked( EventArgs e ) => DirectoryChecked?.Invoke( this, e );

        public event EventHandler DirectoryCreated;
        protected virtual void OnDirectoryCreated( EventArgs e ) => DirectoryCreated?.Invoke( this, e );

        public event EventHandler DirectoryListReceived;
        protected virtual void OnDirectoryListReceived( EventArgs e ) => DirectoryListReceived?.Invoke( this, e );

        public event EventHandler<FatalErrorEventArgs> FatalError;

        /// <summary>
        /// Wraps an exception so every failure path reaches the single FatalError event.
        /// </summary>
        private void OnFatalError( Exception ex ) => OnFatalError( new FatalErrorEventArgs( ex ) );

        protected virtual void OnFatalError( FatalErrorEventArgs e ) => FatalError?.Invoke( this, e );

        public event EventHandler<LayerFileTransferEventArgs> FileDownloadProgress;
        protected virtual void OnFileDownloadProgress( LayerFileTransferEventArgs e ) => FileDownloadProgress?.Invoke( this, e );

        public event EventHandler<LayerFileTransferEventArgs> FileDownloadComplete;
        protected virtual void OnFileDownloadComplete( LayerFileTransferEventArgs e ) => FileDownloadComplete?.Invoke( this, e );

        public event EventHandler<FatalErrorEventArgs> FileNotFound;
        protected virtual void OnFileNotFound( FatalErrorEventArgs e ) => FileNotFound?.Invoke( this, e );

        public event EventHandler<LayerFileTransferEventArgs> FileUploadProgress;
        protected virtual void OnFileUploadProgress( LayerFileTransferEventArgs e ) => FileUploadProgress?.Invoke( this, e );

        public event EventHandler<LayerFileTransferEventArgs> FileUploadComplete;
        protected virtual void OnFileUploadComplete( LayerFileTransferEventArgs e ) => FileUploadComplete?.Invoke( this, e );

        public event EventHandler FileRemoved;
        protected virtual void OnFileRemoved( EventArgs e ) => FileRemoved?.Invoke( this, e );

        public event EventHandler FileRenamed;
        protected virtual void OnFileRenamed( EventArgs e ) => FileRenamed?.Invoke( this, e );

        /// <summary>
        /// The finalizer only marks the instance disposed and drops references; the timer,
        /// downloader and uploader are disposed only when Dispose is called.
        /// </summary>
        ~ZalvatroLayer()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Fields are taken and cleared under the lock and the objects disposed after it. Setting
        /// _isDisposed first makes any pending completion or timer callback return without raising
        /// events, and a second call returns at once.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            Timer timer;
            FileDownloader downloader;
            FileUploader uploader;

            lock( _lock )
            {
                if( _isDisposed )
                    return;

                _isDisposed = true;

                _timerCookie = null;
                timer = _timer;
                _timer = null;

                downloader = _downloader;
                _downloader = null;

                uploader = _uploader;
                _uploader = null;

                _fileService = null;
            }

            if( disposing )
            {
                timer?.Dispose();
                downloader?.Dispose();
                uploader?.Dispose();
            }
        }

    }

}
