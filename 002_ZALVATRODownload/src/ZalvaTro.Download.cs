/*
 * Three independent pieces support remote content deployment: a base class that runs a state
 * machine loop on its own background thread, a static helper that installs and later restores the
 * process-wide default web proxy, and an abstract client that drives a remote deploy server
 * through a pluggable transport layer. The client's connect sequence runs through layer callbacks:
 * Connect creates and wires the layer and opens the connection, the opened callback switches to
 * the root directory, the directory-changed callback asks for the root listing, and the listing
 * callback copies it into a cached list. Handlers read and write the shared state field, the
 * current directory and the cached file lists under one lock, and most of them do nothing once the
 * object is disposed. File-name helpers build and parse the deployment, attributes and command
 * names that the existence checks look up in those cached lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ContentManager.DataModel;
using ZalvaTro.Download.Layers;

namespace ZalvaTro.Download {
    /// <summary>
    /// An abstract class for Player state machines.
    /// </summary>
    public abstract class PlayerStateMachine {
        /// <summary>
        /// Signalled together with the volatile flag by RequestExit; an AutoResetEvent releases one
        /// waiting thread and then resets itself.
        /// </summary>
        protected AutoResetEvent _exitRequestEvent = new AutoResetEvent(false);
        protected volatile bool _exitRequest = false;
        protected int _threadSleepInterval = 20;
        protected Thread _stateMachineThread;

        protected PlayerStateMachine() {
            ProcessStates = new Dictionary<int, string>();
        }

        /// <summary>
        /// Asks the loop to exit, then waits at most 500 ms for the thread to finish and only logs
        /// a warning if it does not, so shutdown never blocks longer than that.
        /// </summary>
        public virtual void ShutDown() {
            RequestExit();
            
            // Don't wait for thread if it's null, or if it has already stopped:

            if (_stateMachineThread != null && _stateMachineThread.ThreadState != ThreadState.Stopped)
                if (!WaitForExit(500)) Logging.Logger.Warn("PlayerStateMachine thread did not shut down quietly.");
        }

        /// <summary>
        /// The finalizer performs the same exit request and bounded wait as an explicit ShutDown.
        /// </summary>
        ~PlayerStateMachine() {
            ShutDown();
        }

        /// <summary>
        /// Clears any earlier exit request before starting a fresh background thread, which does
        /// not keep the process alive on its own. The instance is passed as the thread argument to
        /// the static ThreadStart, which runs the subclass's MainProcessLoop.
        /// </summary>
        public virtual bool Start() {
            _exitRequest = false;
            _stateMachineThread = new Thread(ThreadStart);
            _stateMachineThread.IsBackground = true;
            _stateMachineThread.Start(this);
            return false;
        }
        /// <summary>
        /// Sets the flag before signalling the event, so a thread woken by the event already sees
        /// the request.
        /// </summary>
        public virtual void RequestExit() {
            _exitRequest = true;
            _exitRequestEvent.Set();
        }
        protected virtual bool WaitForExit(int durationMs) { return  _stateMachineThread.Join(durationMs); }
        public static void ThreadStart(object stateMachineInstance) {
            ((PlayerStateMachine)stateMachineInstance).MainProcessLoop();
        }
        /// <summary>
        /// Reports Unstarted while no thread has been created yet, instead of dereferencing a null
        /// thread.
        /// </summary>
        public ThreadState CurrentThreadState {
            get { return _stateMachineThread != null ? _stateMachineThread.ThreadState : ThreadState.Unstarted; }
        }

        /// <summary>
        /// Public entry point that forwards to the subclass's GetCurrentStateInner.
        /// </summary>
        public virtual void GetCurrentState(out int stateID, out string stateDescription) {
            GetCurrentStateInner(out stateID, out stateDescription);
        }

        protected abstract void GetCurrentStateInner(out int stateID, out string stateDescription);
        protected abstract void MainProcessLoop();

        public int SleepInterval { get { return _threadSleepInterval; } set { _threadSleepInterval = value; } }

        public struct ProcessStateIDPair {
            public ProcessStateIDs UniqueStateID;
            public string StateDescription;
        }

        public enum ProcessStateIDs {
            FirstState = 0,
            SecondState,
            ThirdState,
            EndState
        }

        protected ProcessStateIDPair[] _processStateIdPairs;
        public readonly Dictionary<int, string> ProcessStates;
        protected int _currentState;
        
        /// <summary>
        /// Indexes the subclass-supplied pair table with the current state number, so _currentState
        /// must be a valid index into _processStateIdPairs.
        /// </summary>
        public ProcessStateIDPair ProcessState {
            get { return _processStateIdPairs[_currentState]; }
        }
    }
}
namespace ZalvaTro.Download {
    /// <summary>
    /// Keeps the proxy that was in place before the first replacement, so that clearing the
    /// settings can put it back, and guards that saved copy with a lock.
    /// </summary>
    public static class ProxySettings {
        private static readonly object _lock = new object();
        private static ReplacedSettings _originalSettings;

        /// <summary>
        /// Device settings choose between installing the configured proxy and restoring the one
        /// that was active before.
        /// </summary>
        public static void Configure(DeviceSettings deviceSettings) {
            if (deviceSettings.UseProxy) {
                Configure(deviceSettings.ProxyConnectionProperties, deviceSettings.ProxyBypassList);
            }
            else {
                ClearSettings();
            }
        }

        /// <summary>
        /// A null proxy description counts as "no proxy" and restores the saved original instead of
        /// failing.
        /// </summary>
        public static void Configure(SftpConnectionProperties proxySettings, string[] bypassList) {
            if (proxySettings == null) {
                ClearSettings();
                return;
            }

            ReplaceSettings(proxySettings, bypassList);
        }

        /// <summary>
        /// The saved settings are detached under the lock and restored outside it; a second call
        /// finds nothing saved and does nothing.
        /// </summary>
        private static void ClearSettings() {
            ReplacedSettings condemned;
            lock (_lock) {
                condemned = _originalSettings;
                _originalSettings = null;
            }
            condemned?.Restore();
        }

        /// <summary>
        /// The original proxy is captured only on the first replacement, so after several calls in
        /// a row ClearSettings still restores the proxy from before the first one, not an earlier
        /// replacement.
        /// </summary>
        private static void ReplaceSettings(SftpConnectionProperties proxySettings, string[] bypassList) {
            lock (_lock) {
                if (_originalSettings == null) {
                    _originalSettings = new ReplacedSettings();
                }
            }

            // bypassOnLocal is false, so local addresses also go through the proxy unless they
            // appear in the scrubbed bypass list.
            System.Net.WebRequest.DefaultWebProxy = new WebProxy(
                                Address(proxySettings),
                                false,
                                ScrubbedBypassList(bypassList),
                                Credentials(proxySettings));
        }

        /// <summary>
        /// Configures the default proxy to use the default credentials
        /// </summary>
        public static void InitializeDefaultProxy() {
            // An existing default proxy is kept and only switched to the process's default
            // credentials; otherwise a new proxy with no address is created that uses default
            // credentials.
            IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;

            if (proxy != null) {
                proxy.Credentials = CredentialCache.DefaultCredentials;
                System.Net.WebRequest.DefaultWebProxy = proxy;

                return;
            }
            
            System.Net.WebRequest.DefaultWebProxy = new WebProxy
            {
                UseDefaultCredentials = true
            };
        }

        public static string Address(SftpConnectionProperties proxySettings) {
            return String.Concat(
                    SftpConnectionProperties.ProtocolScheme(proxySettings.Protocol),
                    Uri.SchemeDelimiter,
                    proxySettings.Hostname,
                    ":",
                    proxySettings.Port.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Drops blank entries and trims the rest, for example {" a ", "", "  "} becomes {"a"}; a
        /// null list or one with only blank entries yields null.
        /// </summary>
        public static string[] ScrubbedBypassList(string[] bypassList) {
            if (bypassList == null)
                return null;

            // This query is lazy, so Any and ToArray below each run the filter again over the
            // input.
            var scrubbedList = bypassList
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim());

            if (!scrubbedList.Any())
                return null;

            return scrubbedList.ToArray();
        }

        /// <summary>
        /// An empty or null user name gives no credentials rather than a credential with an empty
        /// name.
        /// </summary>
        private static ICredentials Credentials(SftpConnectionProperties proxySettings) {
            if (!string.IsNullOrEmpty(proxySettings.Username))
                return new NetworkCredential(proxySettings.Username, proxySettings.Password);
            return null;
        }

        /// <summary>
        /// Snapshot of the default proxy taken at construction; Restore puts that same object back.
        /// </summary>
        private class ReplacedSettings {
            private readonly IWebProxy _proxy;

            public ReplacedSettings() {
                _proxy = System.Net.WebRequest.DefaultWebProxy;
            }

            public void Restore() {
                System.Net.WebRequest.DefaultWebProxy = _proxy;
            }
        }
    }
}

namespace ZalvaTro.Download 
{
    public class RemoteDeployFileTransferEventArgs : EventArgs 
    {
        /// <summary>
        /// Integer percentage of Current over Total, for example 50 of 200 gives 25; the default
        /// Total of -1, or a zero Total, gives 0 instead of dividing by zero.
        /// </summary>
        public int PercentComplete 
        {
            get 
            {
                if(Total > 0)
                    return (int)(100 * Current / Total);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Event handlers can set this flag to ask the raiser to stop the transfer.
        /// </summary>
        public bool Cancel = false;
        /// <summary>
        /// Both counters start at -1, so progress reads 0 until real sizes are filled in.
        /// </summary>
        public long Total = -1;
        public long Current = -1;
        public Stream Stream = null;
        public ContentManager.DataModel.ContentManifestEntry Entry = null;

        public RemoteDeployFileTransferEventArgs() 
        { }
    }
}

namespace ZalvaTro.Download {
    /// <summary>
    /// Carries one set of deployment attributes to event handlers; the reference cannot be changed
    /// after construction.
    /// </summary>
    public class DeploymentAttributesEventArgs : EventArgs
    {
        public readonly DeploymentAttributes Attributes;

        public DeploymentAttributesEventArgs(DeploymentAttributes attributes)
        {
            Attributes = attributes;
        }
    }
}

namespace ZalvaTro.Download
{
  /// <summary>
  /// Subclasses add the actual transfer work on top of the connection and directory-listing
  /// sequence here, overriding the empty layer callbacks they need.
  /// </summary>
  public abstract class RemoteDeployBase : IRemoteDeployBase, IDisposable
  {
    #region Constants

    protected static int FILE_BLOCK_SIZE = 0xff00;

    protected static readonly string ContentDirectoryName = "content";
    public static readonly string DeploymentDirectoryName = "deployment";
    protected static readonly string UploadingDirectoryName = "uploading";
    protected static readonly string CommandsDirectoryName = "commands";
    protected static readonly string PlayLogsDirectoryName = "playlogs";
    protected static readonly string StatusDirectoryName = "status";

    private static readonly string DeploymentFileNamePrefix = "Deployment";
    private static readonly string DeploymentFileNameSuffix = ".xml";

    protected const string AttributesFileNamePrefix = "Attributes";
    protected const string AttributesFileNameSuffix = ".xml";

    #endregion Constants

    #region Protected fields

    /// <summary>
    /// Moves through InitializingClient, Idle, OpeningConnection, ChangingDirectoryToRoot and
    /// ReadingDirectory; the directory callbacks act only in the state they expect.
    /// </summary>
    protected RemoteDeployState _state = RemoteDeployState.Uninitialized;
    /// <summary>
    /// Tells the listing callback which cached list to fill when the layer reports a received
    /// listing.
    /// </summary>
    protected RemoteDeployDirectory _currentOperationDirectory = RemoteDeployDirectory.Unknown;
    protected string _currentDeploymentId = null;

    #endregion Protected fields

    #region Events

    /// <summary>
    /// Reports transfer progress for downloads, and available uploads.
    /// </summary>
    public event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileDownloadProgress;
    protected virtual void OnContentFileDownloadProgress(RemoteDeployFileTransferEventArgs e)
    {
      // The null-conditional call reads the delegate once, so a handler removed on another thread
      // between the check and the call cannot cause a null reference.
      ContentFileDownloadProgress?.Invoke(this, e);
    }

    /// <summary>
    /// Reports transfer progress for downloads, and available uploads.
    /// </summary>
    public event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileDownloadComplete;
    protected virtual void OnContentFileDownloadComplete(RemoteDeployFileTransferEventArgs e)
    {
      ContentFileDownloadComplete?.Invoke(this, e);
    }

    /// <summary>
    /// Something that can result in a non-restartable condition has occured.
    /// e.g. Server is full, connection impossible or corporate firewall blocks connection to remote deploy server.
    /// </summary>
    public event EventHandler<FatalErrorEventArgs> FatalError;
    protected virtual void OnFatalError(FatalErrorEventArgs e)
    {
      FatalError?.Invoke(this, e);
    }

    /// <summary>
    /// Connection to remote deploy server established and ready for operation.
    /// </summary>
    public event EventHandler ConnectionOpened;
    private void OnConnectionOpened(EventArgs e)
    {
      ConnectionOpened?.Invoke(this, e);
    }

    /// <summary>
    /// Connection closed, either as a result from calling <b>CloseConnection ()</b>, or 
    /// a fatal network occurance.
    /// </summary>
    public event EventHandler ConnectionClosed;
    private void OnConnectionClosed(EventArgs e)
    {
      ConnectionClosed?.Invoke(this, e);
    }

    public event EventHandler Ready;
    protected virtual void OnReady(EventArgs e)
    {
      Ready?.Invoke(this, e);
    }
    #endregion Events

    #region Event Callbacks

    protected virtual void _layer_FileRemoved(Object sender, System.EventArgs e)
    {
    }

    protected virtual void _layer_FileUploadProgress(Object sender, LayerFileTransferEventArgs e)
    {
    }

    protected virtual void _layer_FileUploadComplete(Object sender, LayerFileTransferEventArgs e)
    {
    }

    protected virtual void _layer_FileRenamed(Object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// Drops the state back to Idle only if not yet disposed, and raises FatalError after releasing
    /// the lock so observers do not run while it is held.
    /// </summary>
    private void _layer_FatalError(Object sender, FatalErrorEventArgs e)
    {
      bool notifyObservers = false;
      lock (_lock)
      {
        if (!_isDisposed)
        {
          _state = RemoteDeployState.Idle;
          notifyObservers = true;
        }
      }
      if (notifyObservers)
        OnFatalError(e);
    }

    /// <summary>
    /// Callback method for when a connection opens.
    /// Performs the work for opening a connection, but does not block waiting for internal initialization.
    /// </summary>
    /// <param name="sender">Ingorned</param>
    /// <param name="e">Ignored.</param>
    protected virtual void _layer_ConnectionOpened(Object sender, EventArgs e)
    {
      // Observers hear about the open connection first; the switch to the root directory that
      // starts the listing comes after them.
      if (IsDisposed)
        return;

      OnConnectionOpened(e);

      ChangeDirectoryToRoot();
    }

    /// <summary>
    /// Callback method for when a connection closes.
    /// </summary>
    /// <param name="sender">Ingorned</param>
    /// <param name="e">Ignored.</param>
    private void _layer_ConnectionClosed(Object sender, EventArgs e)
    {
      if (IsDisposed)
        return;

      OnConnectionClosed(e);
    }

    /// <summary>
    /// Callback method for when a directory has changed.
    /// Read the current directory listing.
    /// </summary>
    /// <param name="sender">Ingored.</param>
    /// <param name="e">Ignored.</param>
    protected virtual void _layer_DirectoryChanged(Object sender, EventArgs e)
    {
      // Only a change made while switching to the root directory leads on to reading it; directory
      // changes in any other state are ignored here.
      lock (_lock)
      {
        if (!_isDisposed)
        {
          if (_state == RemoteDeployState.ChangingDirectoryToRoot)
          {
            _state = RemoteDeployState.ReadingDirectory;
            _currentOperationDirectory = RemoteDeployDirectory.Root;
            _layer.ReadRootDirectory();
          }
        }
      }
    }

    protected virtual void _layer_DirectoryChecked(Object sender, EventArgs e)
    {
    }

    protected virtual void _layer_DirectoryCreated(Object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Returns the live cached list, not a copy, so callers must hold _lock while using it;
    /// directories without a cache (Uploading, PlayLogs, Status, Unknown) give null.
    /// </summary>
    protected virtual List<LayerFileInfo> ListFromRemoteDeployDirectory(RemoteDeployDirectory dir)
    {
      lock (_lock)
      {
        switch (dir)
        {
          case RemoteDeployDirectory.Root: return _rootFileList;
          case RemoteDeployDirectory.Deployment: return _deploymentFileList;
          case RemoteDeployDirectory.Content: return _contentFileList;
          case RemoteDeployDirectory.Commands: return _commandsFileList;
        }
      }
      return null;
    }
    /// <summary>
    /// Replaces the cached contents with the layer's current listing while keeping the same list
    /// object, so references handed out earlier stay valid. The lock is reentrant, so calling this
    /// from code that already holds it is allowed.
    /// </summary>
    protected void PopulateDirectoryList(RemoteDeployDirectory dir)
    {
      lock (_lock)
      {
        List<LayerFileInfo> list = ListFromRemoteDeployDirectory(dir);
        if (list != null)
        {
          list.Clear();
          list.AddRange(_layer.CurrentFileList);
        }
      }
    }

    /// <summary>
    /// Stores the listing only while reading a directory, into the list chosen by
    /// _currentOperationDirectory; the state stays ReadingDirectory afterwards.
    /// </summary>
    protected virtual void _layer_DirectoryListReceived(Object sender, EventArgs e)
    {
      lock (_lock)
      {
        if (!_isDisposed)
        {
          if (_state == RemoteDeployState.ReadingDirectory)
          {
            PopulateDirectoryList(_currentOperationDirectory);
          }
        }
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Read by InitializeClient and ChangeDirectoryToRoot, so it must be set before Connect.
    /// </summary>
    public ContentManager.DataModel.SftpConnectionProperties ConnectionProperties
    {
      get
      {
        lock (_lock)
        {
          return _connectionProperties;
        }
      }
      set
      {
        lock (_lock)
        {
          _connectionProperties = value;
        }
      }
    }
    public object UserData { get; set; }
    private ContentManager.DataModel.SftpConnectionProperties _connectionProperties = null;

    protected readonly object _lock = new();

    public RemoteDeployState State { get { return _state; } }

    /// <summary>
    /// This and the following transfer settings are stored on the layer factory rather than on this
    /// object.
    /// </summary>
    public TimeSpan Timeout
    {
      get { return _layerFactory.Timeout; }
      set { _layerFactory.Timeout = value; }
    }

    public bool DestroySocketsOnTimeout
    {
      get { return _layerFactory.DestroySocketsOnTimeout; }
      set { _layerFactory.DestroySocketsOnTimeout = value; }
    }

    public TimeSpan PreferredChunkTransferDuration
    {
      set { _layerFactory.PreferredChunkTransferDuration = value; }
      get { return _layerFactory.PreferredChunkTransferDuration; }
    }

    public int InitialChunkSize
    {
      set { _layerFactory.InitialChunkSize = value; }
      get { return _layerFactory.InitialChunkSize; }
    }

    public int ChunkSizeSampleInterval
    {
      set { _layerFactory.ChunkSizeSampleInterval = value; }
      get { return _layerFactory.ChunkSizeSampleInterval; }
    }

    protected ILayer Layer { get { return _layer; } }
    #endregion

    #region Protected fields

    /// <summary>
    /// One cached listing per directory, filled by PopulateDirectoryList and searched by
    /// FileExists; each list reflects only the last listing received for it.
    /// </summary>
    protected readonly List<LayerFileInfo> _rootFileList = new List<LayerFileInfo>();
    protected readonly List<LayerFileInfo> _deploymentFileList = new List<LayerFileInfo>();
    protected readonly List<LayerFileInfo> _contentFileList = new List<LayerFileInfo>();
    protected readonly List<LayerFileInfo> _commandsFileList = new List<LayerFileInfo>();

    #endregion


    #region Private fields

    private readonly ILayerFactory _layerFactory;
    private ILayer _layer;
    #endregion

    /// <summary>
    /// A null factory is rejected at once, because every layer is created through it.
    /// </summary>
    public RemoteDeployBase(ILayerFactory layerFactory)
    {
      _layerFactory = layerFactory ?? throw new ArgumentNullException(nameof(layerFactory));
    }

    #region Public Methods

    //////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Connect to the remote deploy server using the hostname, username and password specified 
    /// in <see cref="ConnectionProperties"/>.
    /// Opens the connection and reads the current file listing.
    /// </summary>
    public void Connect()
    {
      // Create a new instance of the layer.
      //////////////////////////////////////////////////////////////////////////////////////
      // create a new connection
      lock (_lock)
      {
        // Only the first call creates and opens a layer; later calls do nothing while a layer
        // exists, even after Disconnect.
        if (_layer == null)
        {
          InitializeClient();

          // The state is set before OpenConnection, so an open callback raised during that call
          // already sees OpeningConnection.
          _state = RemoteDeployState.OpeningConnection;
          _layer.OpenConnection();
        }
      }
    }

    //////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Disconnect from the remote deploy server. 
    /// </summary>
    public void Disconnect()
    {
      // Closes the connection but keeps the layer; only Dispose releases it.
      lock (_lock)
      {
        _layer?.CloseConnection();
      }
    }

    /// <summary>
    /// Root and Unknown, which have no name of their own, map to "." for the current directory.
    /// </summary>
    protected static string DirNameFromRemoteDeployDirectory(RemoteDeployDirectory dir)
    {
      switch (dir)
      {
        case RemoteDeployDirectory.Content: return ContentDirectoryName;
        case RemoteDeployDirectory.Deployment: return DeploymentDirectoryName;
        case RemoteDeployDirectory.Uploading: return UploadingDirectoryName;
        case RemoteDeployDirectory.Commands: return CommandsDirectoryName;
        case RemoteDeployDirectory.PlayLogs: return PlayLogsDirectoryName;
        case RemoteDeployDirectory.Status: return StatusDirectoryName;
      }
      return ".";
    }

    protected virtual void _layer_FileDownloadProgress(object sender, LayerFileTransferEventArgs e)
    {
    }

    protected virtual void _layer_FileDownloadComplete(object sender, LayerFileTransferEventArgs e)
    {
    }

    /// <summary>
    /// Turns a missing file into a fatal error whose message includes the current state, for
    /// example "Unexpected FileNotFound error. _state = Idle: reason". Unlike _layer_FatalError,
    /// the state is left unchanged.
    /// </summary>
    protected virtual void _layer_FileNotFound(Object sender, FatalErrorEventArgs e)
    {
      string message;
      lock (_lock)
      {
        if (IsDisposed)
        {
          return;
        }

        message = "Unexpected FileNotFound error. _state = " + _state.ToString();
      }

      if (!string.IsNullOrEmpty(e.Message))
      {
        message += ": " + e.Message;
      }

      OnFatalError(new FatalErrorEventArgs(message, e.Exception));
    }


    //////////////////////////////////////////////////////////////////////////////////////
    public static string DeploymentFileName(string deploymentId)
    {
      // A null ID gives "Deployment.xml"; " d1 " gives "Deploymentd1.xml".
      deploymentId = deploymentId?.Trim();
      return DeploymentFileNamePrefix + deploymentId + DeploymentFileNameSuffix;
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected static string DeploymentDirectorySearchPattern(string deploymentId)
    {
      // "d1" gives "*d1.xml"; a null or blank ID gives "*", which matches every file.
      string searchPattern = "*";
      if (!string.IsNullOrWhiteSpace(deploymentId))
      {
        deploymentId = deploymentId.Trim();
        searchPattern += deploymentId + DeploymentFileNameSuffix;
      }
      return searchPattern;
    }

    /// <summary>
    /// Inverse of DeploymentFileName, matching the prefix and suffix without regard to case:
    /// "deploymentD1.XML" gives "D1" and "Deployment.xml" gives an empty string. A name without
    /// both parts gives null, and a null name throws.
    /// </summary>
    protected static string DeploymentIdFromFileName(string fileName)
    {
      if (fileName.StartsWith(DeploymentFileNamePrefix, StringComparison.CurrentCultureIgnoreCase)
           && fileName.EndsWith(DeploymentFileNameSuffix, StringComparison.CurrentCultureIgnoreCase))
      {
        int file_length =
            fileName.Length
            - DeploymentFileNamePrefix.Length
            - DeploymentFileNameSuffix.Length;
        return fileName.Substring(DeploymentFileNamePrefix.Length, file_length);
      }
      return null;
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected string DeploymentPath(string deploymentId)
    {
      // Path relative to the root: the deployment directory joined with the deployment file name,
      // using the layer's own path rules.
      return Layer.PathCombine(DeploymentDirectoryName, RemoteDeployBase.DeploymentFileName(deploymentId));
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected string RemoteCommandPath(string deploymentId, string commandFileName)
    {
      return Layer.PathCombine(CommandsDirectoryName, RemoteDeployBase.GetCommandFileName(deploymentId, commandFileName));
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected string RemoteUploadCommandPath(string deploymentId, string commandFileName)
    {
      return Layer.PathCombine(UploadingDirectoryName, RemoteDeployBase.GetCommandFileName(deploymentId, commandFileName));
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected static string GetCommandFileName(string deploymentId, string commandFileName)
    {
      // "d1" with "Command-5.xml" gives "d1_Command-5.xml"; a null ID leaves just "_" plus the
      // command name.
      deploymentId = deploymentId?.Trim();
      return deploymentId + "_" + commandFileName;
    }

    //////////////////////////////////////////////////////////////////////////////////////
    public static string CommandFileNamePrefix(string deploymentId)
    {
      deploymentId = deploymentId?.Trim();
      return deploymentId + "_Command-";
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected static string CommandDirectorySearchPattern(string deploymentId)
    {
      string searchPattern = "*";
      if (!string.IsNullOrWhiteSpace(deploymentId))
      {
        // "d1" gives "d1_Command-*.xml", matching names that GetCommandFileName builds from
        // command names that start with "Command-" and end with ".xml"; a blank ID gives "*".
        searchPattern = CommandFileNamePrefix(deploymentId) + searchPattern + AttributesFileNameSuffix;
      }
      return searchPattern;
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected static string AttributesFileName(string deploymentId)
    {
      // "d1" gives "Attributesd1.xml".
      deploymentId = deploymentId?.Trim();
      return AttributesFileNamePrefix + deploymentId + AttributesFileNameSuffix;
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected static string AttributesIdFromFileName(string fileName)
    {
      // Inverse of AttributesFileName with the same case-insensitive matching: "attributesD1.xml"
      // gives "D1", anything else gives null, and a null name throws.
      if (fileName.StartsWith(AttributesFileNamePrefix, StringComparison.CurrentCultureIgnoreCase)
           && fileName.EndsWith(AttributesFileNameSuffix, StringComparison.CurrentCultureIgnoreCase))
      {
        int file_length =
            fileName.Length
            - AttributesFileNamePrefix.Length
            - AttributesFileNameSuffix.Length;
        return fileName.Substring(AttributesFileNamePrefix.Length, file_length);
      }
      return null;
    }

    //////////////////////////////////////////////////////////////////////////////////////
    protected string AttributesPath(string deploymentId)
    {
      // Attributes files are kept in the deployment directory, next to the deployment files.
      return Layer.PathCombine(DeploymentDirectoryName, RemoteDeployBase.AttributesFileName(deploymentId));
    }
    //////////////////////////////////////////////////////////////////////////////////////

    protected bool FileExists(string fileName, RemoteDeployDirectory dir)
    {
      // Checks the cached listing, not the server, with an ordinal case-insensitive name match;
      // directories without a cache, or files added since the last listing, give false.
      lock (_lock)
      {
        List<LayerFileInfo> sourceList = ListFromRemoteDeployDirectory(dir);
        return sourceList?.Exists(delegate (LayerFileInfo info) {
          return String.Compare(info.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0;
        }) ?? false;
      }
    }

    public bool ContentFileExists(string fileName)
    {
      return FileExists(fileName, RemoteDeployDirectory.Content);
    }

    public bool DeploymentExists(string deploymentId)
    {
      return FileExists(DeploymentFileName(deploymentId), RemoteDeployDirectory.Deployment);
    }

    public bool AttributesExists(string deploymentId)
    {
      return FileExists(AttributesFileName(deploymentId), RemoteDeployDirectory.Deployment);
    }

    protected string ContentPath(string fileName)
    {
      return Layer.PathCombine(ContentDirectoryName, fileName);
    }

    /// <summary>
    /// With no configured path the directory-changed handler is called directly, and synchronously,
    /// so reading the root begins at once. Otherwise the layer is asked to set the root, and the
    /// read starts when it raises DirectoryChanged.
    /// </summary>
    private void ChangeDirectoryToRoot()
    {
      lock (_lock)
      {
        if (!_isDisposed)
        {
          _state = RemoteDeployState.ChangingDirectoryToRoot;
          if (string.IsNullOrEmpty(ConnectionProperties.Path))
          {
            _layer_DirectoryChanged(_layer, EventArgs.Empty);
          }
          else
          {
            _layer.SetRootDirectory(ConnectionProperties.Path);
          }
        }
      }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Read and written only under _lock; the layer callbacks check it so that nothing is raised
    /// after disposal.
    /// </summary>
    protected bool _isDisposed = false;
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
    /// A second call does nothing. The layer is disposed and cleared under the lock, so callbacks
    /// that take the lock afterwards see the disposed flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      lock (_lock)
      {
        if (_isDisposed)
          return;

        if (_layer != null)
        {
          _layer.Dispose();
          _layer = null;
        }

        _isDisposed = true;
      }
    }

    /// <summary>
    /// The finalizer runs the same disposal as an explicit Dispose.
    /// </summary>
    ~RemoteDeployBase()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    protected abstract void EnsureValidConnectionPropertiesPath();

    /// <summary>
    /// The subclass checks the configured path before the layer is created, and every layer event
    /// is wired before Connect calls OpenConnection, so no early callback is missed. The state
    /// rests at Idle on return, until Connect moves it on.
    /// </summary>
    private void InitializeClient()
    {
      lock (_lock)
      {
        EnsureValidConnectionPropertiesPath();

        _layer = _layerFactory.LayerForConnectionProperties(ConnectionProperties);

        _state = RemoteDeployState.InitializingClient;

        _layer.HostName = ConnectionProperties.Hostname;
        _layer.Password = ConnectionProperties.Password;
        _layer.Port = ConnectionProperties.Port;
        _layer.UserName = ConnectionProperties.Username;

        _layer.ConnectionOpened += new EventHandler(_layer_ConnectionOpened);
        _layer.ConnectionClosed += new EventHandler(_layer_ConnectionClosed);
        _layer.DirectoryChanged += new EventHandler(_layer_DirectoryChanged);
        _layer.DirectoryChecked += new EventHandler(_layer_DirectoryChecked);
        _layer.DirectoryCreated += new EventHandler(_layer_DirectoryCreated);
        _layer.DirectoryListReceived += new EventHandler(_layer_DirectoryListReceived);
        _layer.FatalError += new EventHandler<FatalErrorEventArgs>(_layer_FatalError);
        _layer.FileDownloadProgress += new EventHandler<LayerFileTransferEventArgs>(_layer_FileDownloadProgress);
        _layer.FileDownloadComplete += new EventHandler<LayerFileTransferEventArgs>(_layer_FileDownloadComplete);
        _layer.FileNotFound += new EventHandler<FatalErrorEventArgs>(_layer_FileNotFound);
        _layer.FileUploadProgress += new EventHandler<LayerFileTransferEventArgs>(_layer_FileUploadProgress);
        _layer.FileUploadComplete += new EventHandler<LayerFileTransferEventArgs>(_layer_FileUploadComplete);
        _layer.FileRemoved += new EventHandler(_layer_FileRemoved);
        _layer.FileRenamed += new EventHandler(_layer_FileRenamed);

        _state = RemoteDeployState.Idle;
      }
    }
  }

}
