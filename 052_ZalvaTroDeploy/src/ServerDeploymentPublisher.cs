/*
 * Deploys content files and deployment data to remote players and servers through a staged,
 * event-driven run. DeployToRemoteMachines checks each machine's permissions and connection,
 * groups the accepted deployments by connection properties, and starts a hash value worker that
 * builds one content manifest per server. When the worker finishes, any recorded problem pauses
 * the run until ContinueDeploy is called; otherwise servers are handled one at a time. For each
 * server, the Ready event works out which files are missing, uploads them one by one and commits
 * them, then uploads each deployment before moving to the next server. State shared between
 * callers and the worker's or server's callbacks is guarded by _lock, and each handler checks that
 * its worker or server is still live before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Represents a <see cref="IServerDeploymentPublisher"/> object that deploys content to remote players and digital signage servers.
    /// </summary>
    public class ServerDeploymentPublisher : IServerDeploymentPublisher, IDisposable
    {
        /// <summary>
        /// Problems for the current run. The list is cleared at the start of DeployToRemoteMachines
        /// and filled from pre-deployment problems and per-machine checks. New problems reported by
        /// the hash worker are also added, skipping any that FindProblem shows are already present.
        /// </summary>
        private readonly IList<DeploymentProblem> _problems = new List<DeploymentProblem>();
        /// <summary>
        /// One entry per distinct connection, in processing order. The current server is found at
        /// index Count - _serversToProcess.
        /// </summary>
        private readonly IList<RemoteServerInfo> _remoteServers = new List<RemoteServerInfo>();
        /// <summary>
        /// Parallel to _remoteServers: the manifest at index i belongs to server i. It is read with
        /// the same Count - _serversToProcess index in CheckForExistingContent and
        /// HandleAllContentUploaded.
        /// </summary>
        private readonly List<ContentManifestInfo> _manifestAllContent = new List<ContentManifestInfo>();
        /// <summary>
        /// Number of servers not yet finished, counted down in HandleAllDeploymentsUploaded. With 3
        /// servers, the value 3 selects index 0; after one server finishes it is 2 and selects
        /// index 1.
        /// </summary>
        private int _serversToProcess;
        /// <summary>
        /// Position in the current server's RemoteDeploymentDataList of the deployment in flight.
        /// It is -1 before the first deployment, because UploadCurrentDeployment pre-increments and
        /// so starts at 0.
        /// </summary>
        private int _currentDeploymentIndex = -1;
        private DeploymentState _state;
        private IRemoteDeploymentHashValueWorker _hashValueWorker;
        private IRemoteDeployServer _server;
        private RemoteServerInfo _currentRemoteServer;
        /// <summary>
        /// Position in ManifestNeedUpload.Entries of the file being uploaded. It is reset to 0 for
        /// each server and advanced each time an upload completes.
        /// </summary>
        private int _currentContentFileIndex;
        /// <summary>
        /// Recorded by UploadCurrentDeployment so that the DeploymentUploaded handler can report
        /// which machine just finished.
        /// </summary>
        private Machine _currentDeploymentMachine;
        private readonly object _lock = new object();
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDeploymentPublisher" /> class.
        /// </summary>
        /// <param name="dataHelper">The data lookup helper.</param>
        /// <param name="container">The deployment container.</param>
        /// <param name="options">The deployment options.</param>
        public ServerDeploymentPublisher(IDataLookupHelper dataHelper, DeploymentContainer container, DeploymentOptions options)
            : this(dataHelper, container, options, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDeploymentPublisher" /> class.
        /// </summary>
        /// <param name="dataHelper">The data lookup helper.</param>
        /// <param name="container">The deployment container.</param>
        /// <param name="options">The deployment options.</param>
        /// <param name="hashWorker">The hash value worker.</param>
        /// <param name="serverFactory">The server factory.</param>
        public ServerDeploymentPublisher(IDataLookupHelper dataHelper, DeploymentContainer container, DeploymentOptions options, IRemoteDeploymentHashValueWorker hashWorker, RemoteServerFactory serverFactory)
        {
            DataHelper = dataHelper;
            Container = container;
            // A null options argument falls back to default options, so Options is never null
            // afterwards.
            Options = options ?? new DeploymentOptions();
            // May be null; StartHashValueWorker then creates the default worker when the run
            // starts.
            _hashValueWorker = hashWorker;
            ServerFactory = serverFactory ?? new RemoteServerFactory();
            // A single manifest object is reused for every server; CheckForExistingContent
            // replaces its entries for each one.
            ManifestNeedUpload = new ContentManifest();
        }

        /// <summary>
        /// Gets the current state of the publisher.
        /// </summary>
        /// <value>
        /// The current state of the publisher.
        /// </value>
        public DeploymentState CurrentState
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
            private set
            {
                lock (_lock)
                {
                    _state = value;
                }
            }
        }

        /// <summary>
        /// Gets the current remote server information.
        /// </summary>
        /// <value>
        /// The remote connection information.
        /// </value>
        public Tuple<SftpConnectionProperties, int> CurrentRemoteServerInfo
        {
            get
            {
                Tuple<SftpConnectionProperties, int> retVal = null;
                lock (_lock)
                {
                    // The current server stays null until ConnectToServer picks the first server,
                    // so callers get null before that point.
                    if (_currentRemoteServer != null)
                    {
                        // Pairs a clone of the current connection properties with the number of
                        // deployments for that server.
                        retVal = new Tuple<SftpConnectionProperties, int>((SftpConnectionProperties)_currentRemoteServer.ConnectionProperties?.Clone(), _currentRemoteServer.DeploymentDataList.Count());
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets the file names to upload.
        /// </summary>
        /// <value>
        /// The file names to upload.
        /// </value>
        public IEnumerable<string> FileNamesToUpload
        {
            get
            {
                // The names are copied under the lock so the caller enumerates a snapshot rather
                // than the entries that CheckForExistingContent replaces for each server.
                var retVal = new List<string>();
                lock (_lock)
                {
                    foreach (var f in ManifestNeedUpload.Entries)
                    {
                        retVal.Add(f.FileName);
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Deployments to remote machines.
        /// </summary>
        /// <param name="deploymentDataList">The deployment data list.</param>
        /// <param name="predeploymentProblems">Problems that may have been detected prior to deployment.</param>
        public void DeployToRemoteMachines(System.Collections.Generic.IEnumerable<ContentManager.DataModel.DeploymentData> deploymentDataList, System.Collections.Generic.IDictionary<System.Guid, ZalvaTro.Deploy.DeploymentProblems.DeploymentProblem> predeploymentProblems)
        {
            _problems.Clear();

            // Keyed with SftpConnectionPropertiesComparer, so machines whose connection properties
            // compare equal share one list and therefore one remote server.
            var serverDataList = new System.Collections.Generic.Dictionary<ContentManager.DataModel.SftpConnectionProperties, System.Collections.Generic.List<ContentManager.DataModel.DeploymentData>>(ContentManager.DataModel.SftpConnectionPropertiesComparer.Default);

            foreach (var d in deploymentDataList)
            {
                bool abandon = false;
                Machine machine = d.FindMachine();
                DeploymentProblem problem;
                // A pre-deployment problem is recorded but does not by itself drop the machine;
                // the machine still goes through the checks below.
                if (predeploymentProblems.TryGetValue(machine.UniqueId, out problem))
                {
                    _problems.Add(problem);
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug("Adding deployment problem \"" + problem + "\" for player " + machine + ".");
                    }
                }
                SftpConnectionProperties connectionProperties = SftpConnectionProperties.FindRemoteConnectionProperties(machine);

                // Perform security check.
                Channel ch = DataHelper.FindMachine(machine.UniqueId);
                // The id is looked up as a machine first, then as a channel; the result is the
                // target of the permission check.
                if (ch == null)
                {
                    ch = DataHelper.FindChannel(machine.UniqueId);
                }
                Channel target = ch;
                // Administrators skip the permission check. The checks run in order (permission,
                // then connection and deployment ID, then protocol), and only the first failing
                // check records a problem for a machine.
                if (!DataHelper.IsAdministrator && !PermissionsManager.CanDeploy(DataHelper.User, target, DataHelper))
                {
                    problem = new DeploymentProblemInsufficientPermissions(machine, null);
                    _problems.Add(problem);
                    abandon = true;
                }
                else if (connectionProperties == null || string.IsNullOrEmpty(machine.DeploymentId))
                {
                    // For example, a machine with connection properties but an empty DeploymentId
                    // gets "No deployment ID."
                    string error = (connectionProperties == null) ? "No valid connection properties." : "No deployment ID.";
                    problem = new DeploymentProblemInvalidRemoteConnection(d, error, null, null, machine);
                    _problems.Add(problem);
                    abandon = true;
                }
                else if (connectionProperties.Protocol == Protocol.Sftp)
                {
                    problem = new DeploymentProblemSftpNotSupported(d, machine);
                    _problems.Add(problem);
                    abandon = true;
                }

                if (abandon == false)
                {
                    // For HTTP the path is cleared before the properties become a dictionary key,
                    // so the comparer sees an empty path for every HTTP connection.
                    if (connectionProperties.Protocol == Protocol.Http)
                    {
                        connectionProperties.Path = string.Empty;
                    }

                    // Adds the deployment to the list for its connection, creating that list the
                    // first time the connection is seen.
                    if (!serverDataList.ContainsKey(connectionProperties))
                    {
                        serverDataList[connectionProperties] = new System.Collections.Generic.List<ContentManager.DataModel.DeploymentData>();
                    }
                    serverDataList[connectionProperties].Add(d);
                }
            }

            if (serverDataList.Count > 0)
            {
                // Create the remote server objects.
                foreach (System.Collections.Generic.KeyValuePair<ContentManager.DataModel.SftpConnectionProperties, System.Collections.Generic.List<ContentManager.DataModel.DeploymentData>> p in serverDataList)
                {
                    // Wraps each connection group in a RemoteServerInfo built with the manifest
                    // options.
                    RemoteServerInfo remoteServer = new RemoteServerInfo(p.Key, p.Value, Options.ManifestOptions);

                    // Populate the play content info.
                    foreach (ContentManager.DataModel.SftpDeploymentData d in remoteServer.RemoteDeploymentDataList)
                    {
                        d.Deployment.PlayContentWhen = Options.PlayContentWhen;
                        d.Deployment.PlayContentImmediately = Options.PlayContentImmediately;
                        d.Deployment.InterruptionBehavior = Options.InterruptionBehavior;
                    }

                    _remoteServers.Add(remoteServer);
                }

                // Set before the worker starts, because later stages find the current server with
                // Count - _serversToProcess.
                _serversToProcess = serverDataList.Keys.Count;

                // Start out with locating all content.
                StartHashValueWorker();
            }
            else
            {
                // No remote servers found.
                RaiseProblemsFound(_problems, false, true);
            }
        }

        /// <summary>
        /// Continues the deployment after performing a user-requested action on unresolved problems.
        /// </summary>
        public void ContinueDeploy()
        {
            // Resumes only when the run is still in the hashing stage. ConnectToServer switches
            // the state to RemoteServerUploader, so any call after that does nothing.
            if (CurrentState == DeploymentState.HashValueComputer)
            {
                ConnectToServer();
            }
        }

        private void RaiseProblemsFound(System.Collections.Generic.IEnumerable<DeploymentProblem> problems, bool userInterventionRequired, bool fatalError)
        {
            // The event arguments are built under the lock and the handler runs outside it.
            // Nothing is raised once the publisher is disposed.
            DeploymentProblemsFoundEventArgs e = null;
            lock (_lock)
            {
                if (IsDisposed)
                {
                    return;
                }
                e = new DeploymentProblemsFoundEventArgs(problems.Select<DeploymentProblem, DeploymentProblemInfo>(s => new DeploymentProblemInfo(s)), userInterventionRequired, fatalError);
            }
            try
            {
                // Exceptions thrown by subscribers are logged and swallowed, so a faulty handler
                // cannot stop the deployment.
                OnProblemsFound(e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnProblemsFound callback.", ex);
            }
        }

        /// <summary>
        /// Occurs when problems are found during the deployment.
        /// </summary>
        public event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;

        private void OnProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            if (ProblemsFound != null)
            {
                ProblemsFound(this, e);
            }
        }

        private void RaiseProgress(DeploymentProgressEvent statusEvent, Machine statusItem = null, string statusSubItem = null)
        {
            if (IsDisposed)
            {
                return;
            }
            // Each progress event carries a snapshot of CurrentState taken when it is raised.
            var e = new DeploymentProgressEventArgs(statusEvent, CurrentState, statusItem, statusSubItem);

            try
            {
                OnProgress(e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnProgress callback.", ex);
            }
        }

        /// <summary>
        /// This overload reports progress for a server connection rather than for a single machine.
        /// </summary>
        private void RaiseProgress(DeploymentProgressEvent statusEvent, SftpConnectionProperties connectionProperties, string statusSubItem = null)
        {
            if (IsDisposed)
            {
                return;
            }
            var e = new DeploymentProgressEventArgs(statusEvent, CurrentState, connectionProperties, statusSubItem);

            try
            {
                OnProgress(e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnProgress callback.", ex);
            }
        }

        /// <summary>
        /// Occurs when deployment progress changes.
        /// </summary>
        public event EventHandler<DeploymentProgressEventArgs> Progress;

        private void OnProgress(DeploymentProgressEventArgs e)
        {
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        /// <summary>
        /// Occurs when progress is made on transfer of a specific file.
        /// </summary>
        public event EventHandler<DeploymentFileTransferProgressEventArgs> FileTransferProgress;

        private void OnFileTransferProgress(DeploymentFileTransferProgressEventArgs e)
        {
            if (FileTransferProgress != null)
            {
                FileTransferProgress(this, e);
            }
        }

        /// <summary>
        /// Occurs when the deployment has completed (possibly with errors or problems).
        /// </summary>
        public event EventHandler Completed;

        private void OnCompleted(EventArgs e)
        {
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        /// <summary>
        /// Occurs when deployment data has been uploaded to a specified machine.
        /// </summary>
        public event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;

        private void OnDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            if (DeploymentComplete != null)
            {
                DeploymentComplete(this, e);
            }
        }

        /// <summary>
        /// A linear search using Equals; it lets HashValueWorker_Completed add each distinct worker
        /// problem only once.
        /// </summary>
        private DeploymentProblem FindProblem(DeploymentProblem problem)
        {
            foreach (var p in _problems)
            {
                if (p.Equals(problem))
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the hash value worker.
        /// </summary>
        private void StartHashValueWorker()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Starting hash value worker.");
            }

            lock (_lock)
            {
                // The state is set before the worker starts, so a ContinueDeploy call made after a
                // problems pause moves on to ConnectToServer.
                CurrentState = DeploymentState.HashValueComputer;

                // An injected worker is kept; otherwise the worker is created from the grouped
                // servers.
                if (_hashValueWorker == null)
                {
                    _hashValueWorker = new RemoteDeploymentHashValueWorker(Container, _remoteServers, Options.ManifestOptions, Container.LayerFactory);
                }

                _hashValueWorker.Completed += HashValueWorker_Completed;
                _hashValueWorker.ProgressChanged += HashValueWorker_ProgressChanged;
                _hashValueWorker.FileDownloadProgress += HashValueWorker_FileDownloadProgress;
            }
            // The state change is announced outside the lock, and only then does the worker start.
            RaiseProgress(DeploymentProgressEvent.StateChanged);
            _hashValueWorker.Start();
        }

        private void HashValueWorker_ProgressChanged(object sender, HashValueWorkerProgressChangedEventArgs e)
        {
            bool signalEventHandler = false;
            lock (_lock)
            {
                // Events that arrive after DisposeHashValueWorker has cleared or disposed the
                // worker are dropped.
                signalEventHandler = (_hashValueWorker != null && !_hashValueWorker.IsDisposed);
            }

            if (signalEventHandler)
            {
                // Only Executing events carry a connection and an entity name, so they use the
                // connection overload.
                if (e.ProgressEvent != DeploymentProgressEvent.Executing)
                {
                    RaiseProgress(e.ProgressEvent);
                }
                else
                {
                    RaiseProgress(e.ProgressEvent, e.ConnectionProperties, e.EntityName);
                }
            }
        }

        private void HashValueWorker_FileDownloadProgress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            bool signalEventHandler = false;
            lock (_lock)
            {
                signalEventHandler = (_hashValueWorker != null && !_hashValueWorker.IsDisposed);
            }
            if (signalEventHandler)
            {
                // File transfers made by the worker are reported as downloads.
                var transferEventArgs = new DeploymentFileTransferProgressEventArgs(e, isDownload: true);
                OnFileTransferProgress(transferEventArgs);
            }
        }

        private void HashValueWorker_Completed(object sender, EventArgs e)
        {
            bool signalEventHandler = false;
            IList<DeploymentProblem> problems = null;

            lock (_lock)
            {
                signalEventHandler = (_hashValueWorker != null && !_hashValueWorker.IsDisposed);
                if (signalEventHandler)
                {
                    // The worker's manifests are copied only when it supplies them, keeping one
                    // manifest per server in server order.
                    if (_hashValueWorker.ManifestAllContent != null)
                    {
                        _manifestAllContent.Clear();
                        _manifestAllContent.AddRange(_hashValueWorker.ManifestAllContent);
                    }

                    // Examine problems from hash value worker for new problems
                    foreach (DeploymentProblem problem in _hashValueWorker.AllProblems)
                    {
                        if (FindProblem(problem) == null)
                        {
                            _problems.Add(problem);
                        }
                    }

                    // Any problem recorded so far pauses the run for user intervention, including
                    // pre-deployment and permission problems. A copy is taken so the event can be
                    // raised outside the lock.
                    if (_problems.Count > 0)
                    {
                        problems = new List<DeploymentProblem>(_problems);
                    }
                }
            }

            if (signalEventHandler)
            {
                // With problems, the run waits for ContinueDeploy; otherwise it goes straight to
                // the first server.
                if (problems != null)
                {
                    RaiseProblemsFound(problems, true, false);
                }
                else
                {
                    // No problems were found when computing hash values, continue to deploy content.
                    ConnectToServer();
                }

                // The worker is released on both paths; by this point ConnectToServer has already
                // been called when there were no problems.
                DisposeHashValueWorker();
            }
        }

        private void DisposeHashValueWorker()
        {
            // The reference is swapped out under the lock so only one caller gets the worker, and
            // it is disposed outside the lock. Once the publisher is disposed this returns at
            // once.
            IRemoteDeploymentHashValueWorker w = null;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                w = _hashValueWorker;
                _hashValueWorker = null;
            }

            if (w != null && !w.IsDisposed)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of hash value worker.");
                }

                // Handlers are detached before Dispose so the old worker can no longer call back
                // into the publisher.
                w.ProgressChanged -= HashValueWorker_ProgressChanged;
                w.FileDownloadProgress -= HashValueWorker_FileDownloadProgress;
                w.Completed -= HashValueWorker_Completed;
                w.Dispose();
            }
        }

        /// <summary>
        /// Connects to the next available remote server.
        /// </summary>
        private void ConnectToServer()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Connecting to remote server.");
            }

            bool shouldSignalStateChanged = false;
            SftpConnectionProperties currentSftpConnectionProperties = null;

            lock (_lock)
            {
                // StateChanged is raised only on the move from hashing to uploading, not again for
                // later servers.
                shouldSignalStateChanged = CurrentState != DeploymentState.RemoteServerUploader;
                CurrentState = DeploymentState.RemoteServerUploader;
                // Picks the next server; for example, 2 servers with _serversToProcess at 2 select
                // index 0, and after one finishes, 1 selects index 1.
                RemoteServerInfo remoteServer = _remoteServers[_remoteServers.Count - _serversToProcess];
                _currentRemoteServer = remoteServer;
                currentSftpConnectionProperties = remoteServer.ConnectionProperties;

                // Both indices are reset for every server because the upload steps count from
                // these starting values.
                _currentDeploymentIndex = -1;
                _currentContentFileIndex = 0;

                // _server is null after DisposeServer, so each server gets a fresh instance from
                // the factory.
                if (_server == null)
                {
                    _server = ServerFactory.Create(Container.LayerFactory);
                }

                // The server manifest may be null, in which case a null manifest is passed to the
                // server.
                _server.ContentManifest = remoteServer.ServerManifest?.Manifest;
                _server.Timeout = Options.Timeout;
                _server.DestroySocketsOnTimeout = true;
                _server.PreferredChunkTransferDuration = Options.PreferredChunkTransferDuration;
                _server.InitialChunkSize = Options.InitialChunkSize;
                _server.ChunkSizeSampleInterval = Options.ChunkSampleInterval;
                _server.ConnectionProperties = currentSftpConnectionProperties;

                // Handlers are attached to each new server; DisposeServer detaches all of them
                // again.
                _server.ConnectionClosed += _server_ConnectionClosed;
                _server.ConnectionOpened += _server_ConnectionOpened;
                _server.FatalError += _server_FatalError;

                _server.ContentFileUploadProgress += _server_ContentFileUploadProgress;
                _server.ContentFileUploadComplete += _server_ContentFileUploadComplete;
                _server.ContentUploadCommitted += _server_ContentUploadCommitted;
                _server.DeploymentUploaded += _server_DeploymentUploaded;
                _server.Ready += _server_Ready;
            }

            if (shouldSignalStateChanged)
            {
                RaiseProgress(DeploymentProgressEvent.StateChanged);
            }

            RaiseProgress(DeploymentProgressEvent.Connecting, currentSftpConnectionProperties);

            // Connect runs outside the lock. From here the server's events drive the run: Ready,
            // file uploads, commit, deployment uploads, and then the next server.
            _server.Connect();
        }

        private void _server_ConnectionClosed(object sender, EventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("_server_ConnectionClosed");
            }
            bool signalEventHandler = false;

            lock (_lock)
            {
                signalEventHandler = _server != null && !_server.IsDisposed;
            }

            if (signalEventHandler)
            {
                // Reports the close and releases the server; later events from it fail the
                // liveness check. This handler does not move on to another server.
                RaiseProgress(DeploymentProgressEvent.Closed, _currentRemoteServer.ConnectionProperties);
                DisposeServer();
            }
        }

        private void _server_ConnectionOpened(object sender, EventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("_server_ConnectionOpened");
            }
            bool signalEventHandler = false;

            lock (_lock)
            {
                signalEventHandler = _server != null && !_server.IsDisposed;
            }

            if (signalEventHandler)
            {
                RaiseProgress(DeploymentProgressEvent.Connected, _currentRemoteServer.ConnectionProperties);
            }
        }

        private void _server_FatalError(object sender, FatalErrorEventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Fatal error while connecting to server.");
            }
            bool signalEventHandler = false;
            IList<DeploymentData> deploymentDataList = null;

            lock (_lock)
            {
                signalEventHandler = _server != null && !_server.IsDisposed;
                // The deployment list is copied under the lock so it can be walked outside it.
                deploymentDataList = new List<DeploymentData>(_currentRemoteServer.DeploymentDataList);
            }

            if (signalEventHandler)
            {
                // Uses the exception's message when there is one, or else the event message. For
                // an AggregateException, the message of its InnerException is used instead.
                string error = (e.Exception == null) ? e.Message : e.Exception.Message;
                var ae = e.Exception as AggregateException;
                if (ae != null) { error = ae.InnerException.Message; }
                Logging.Logger.Warn("Error while deploying: " + error, e.Exception);
                DeploymentError deploymentError = new DeploymentError(error, error);
                // Every deployment of the current server is reported as failed with the same
                // error. The server is then treated as finished so the run can go on to the next
                // one.
                foreach (var dd in deploymentDataList)
                {
                    Machine m = dd.FindMachine();
                    OnDeploymentComplete(new DeploymentCompleteEventArgs(m, deploymentError));
                }
                HandleAllDeploymentsUploaded();
            }
        }

        private void _server_ContentFileUploadProgress(object sender, RemoteDeployFileTransferEventArgs e)
        {
            bool signalEventHandler = false;
            int numberOfContentFiles = 0;
            int currentContentFile = 0;

            lock (_lock)
            {
                signalEventHandler = _server != null && !_server.IsDisposed;
                if (signalEventHandler)
                {
                    // The total is the number of missing files, and the current file is reported
                    // 1-based.
                    numberOfContentFiles = ManifestNeedUpload.Entries.Count();
                    currentContentFile = _currentContentFileIndex + 1;
                }
            }

            if (signalEventHandler && e.Entry != null)
            {
                var transferEventArgs = new DeploymentFileTransferProgressEventArgs(e, numberOfContentFiles, currentContentFile);
                OnFileTransferProgress(transferEventArgs);
            }
        }

        private void _server_ContentFileUploadComplete(object sender, RemoteDeployFileTransferEventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("_server_ContentFileUploadComplete");
            }
            bool signalEventHandler = false;
            int numberOfContentFiles = 0;
            int currentContentFile = 0;

            lock (_lock)
            {
                signalEventHandler = _server != null && !_server.IsDisposed;
                if (signalEventHandler)
                {
                    numberOfContentFiles = ManifestNeedUpload.Entries.Count();
                    // The pre-increment moves to the next file, and the new value also counts the
                    // files done. With 3 files, finishing the first gives 1 < 3, so entry 1
                    // uploads next; finishing the third gives 3 >= 3, so the content is committed.
                    currentContentFile = ++_currentContentFileIndex;
                }
            }

            if (signalEventHandler)
            {
                if (e.Entry != null)
                {
                    var transferEventArgs = new DeploymentFileTransferProgressEventArgs(e.Entry, numberOfContentFiles, currentContentFile, isDownload: false, isComplete: true);
                    OnFileTransferProgress(transferEventArgs);
                }

                bool allContentUploaded = (currentContentFile >= numberOfContentFiles);
                if (allContentUploaded == false)
                {
                    UploadCurrentContentFile();
                }
                else
                {
                    HandleAllContentUploaded();
                }
            }
        }

        private void _server_Ready(object sender, EventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("_server_Ready");
            }
            bool signalUiUpdate = false;
            bool allContentUploaded = false;

            lock (_lock)
            {
                signalUiUpdate = _server != null && !_server.IsDisposed;
                if (signalUiUpdate)
                {
                    // Works out which files this server lacks. An empty result means the upload
                    // step is skipped.
                    CheckForExistingContent();
                    allContentUploaded = !ManifestNeedUpload.Entries.Any();
                    if (!allContentUploaded)
                    {
                        _currentDeploymentIndex++;
                    }
                }
            }

            if (signalUiUpdate)
            {
                CheckForExistingContent();
                if (allContentUploaded)
                {
                    HandleAllContentUploaded();
                }
                else
                {
                    // Announces the upload phase, then starts with the file at
                    // _currentContentFileIndex, which is 0 for a new server.
                    RaiseProgress(DeploymentProgressEvent.UploadingContent, _currentRemoteServer.ConnectionProperties);
                    UploadCurrentContentFile();
                }
            }
        }

        private void _server_ContentUploadCommitted(object sender, EventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("_server_ContentUploadCommitted");
            }
            bool signalEventHandler = false;

            lock (_lock)
            {
                signalEventHandler = _server != null && !_server.IsDisposed;
            }

            if (signalEventHandler)
            {
                // Once uploaded content is committed, the deployments for this server are
                // uploaded.
                DeployManifests();
            }
        }

        private void _server_DeploymentUploaded(object sender, EventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("_server_DeploymentUploaded");
            }
            bool signalEu = false;
            Machine machine = null;
            bool finalDeployment = false;

            lock (_lock)
            {
                signalEu = _server != null && !_server.IsDisposed;
                machine = _currentDeploymentMachine;
                // With 2 deployments, finishing index 0 gives 0 >= 1, which is false, so the next
                // one uploads; finishing index 1 gives 1 >= 1, which ends this server.
                finalDeployment = _currentDeploymentIndex >= (_currentRemoteServer.DeploymentDataList.Count() - 1);
            }

            if (signalEu)
            {
                OnDeploymentComplete(new DeploymentCompleteEventArgs(machine));
                if (finalDeployment)
                {
                    HandleAllDeploymentsUploaded();
                }
                else
                {
                    UploadCurrentDeployment();
                }
            }
        }

        private void CheckForExistingContent()
        {
            // The manifest built by the hash worker for the current server.
            var manifestInfo = _manifestAllContent[_remoteServers.Count - _serversToProcess];
            List<ContentManifestEntry> manifestEntries = new List<ContentManifestEntry>();
            HashSet<string> hashValues = new HashSet<string>();
            foreach (var entry in manifestInfo.Entries)
            {
                // Keeps only entries whose hash the server does not already have, and keeps the
                // first entry for each hash. Entries sharing a hash are therefore uploaded once.
                if (_server.ContentFileExists(entry.HashValue) == false && hashValues.Contains(entry.HashValue) == false)
                {
                    hashValues.Add(entry.HashValue);
                    manifestEntries.Add(entry);
                }
            }

            // Replaces the list of missing files for the current server, which the upload steps
            // then index into.
            ManifestNeedUpload.Entries = manifestEntries;
        }

        private void UploadCurrentDeployment()
        {
            // Pre-increments the index to move to the next deployment, so after the reset to -1
            // the first upload uses element 0.
            var sftpDeploymentData = _currentRemoteServer.RemoteDeploymentDataList.ElementAt(++_currentDeploymentIndex);
            var deploymentData = sftpDeploymentData.Deployment;
            // Rewrites paths through the callback's ref parameter. When a resolved resource's
            // behavior is neither DeployAll nor DeployFolder, a non-empty path such as
            // "media/clips/a.mp4" becomes "a.mp4".
            new PathIterator().IteratePathsDeploymentData(deploymentData, (DynamicUrl resourceLocation, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
            {
                DynamicUrl resolvedResource = DynamicUrlUtil.GetResolved(resourceLocation, context);
                if (resolvedResource.DeploymentBehavior != DeploymentBehavior.DeployAll && resolvedResource.DeploymentBehavior != DeploymentBehavior.DeployFolder && !string.IsNullOrEmpty(specifiedPath))
                {
                    specifiedPath = Path.GetFileName(specifiedPath);
                }
            });
            Machine machine = deploymentData.FindMachine();
            // The machine is recorded before the upload starts so that the completion event can
            // name it.
            _currentDeploymentMachine = machine;
            _server.UploadDeployment(sftpDeploymentData, machine.DeploymentId);
        }

        private void UploadCurrentContentFile()
        {
            var entry = ManifestNeedUpload.Entries[_currentContentFileIndex];
            int numberOfContentFiles = ManifestNeedUpload.Entries.Count;
            int currentContentFile = _currentContentFileIndex + 1;

            // A start event with isComplete false is raised for the file before its upload begins.
            var transferEventArgs = new DeploymentFileTransferProgressEventArgs(entry, numberOfContentFiles, currentContentFile, isDownload: false, isComplete: false);
            OnFileTransferProgress(transferEventArgs);

            _server.UploadContentFile(ManifestNeedUpload.Entries[_currentContentFileIndex]);
        }

        private void DeployManifests()
        {
            RaiseProgress(DeploymentProgressEvent.DeployingManifests, _currentRemoteServer.ConnectionProperties);
            // Resets the index so the pre-increment in UploadCurrentDeployment begins at the first
            // deployment.
            _currentDeploymentIndex = -1;
            UploadCurrentDeployment();
        }

        private void HandleAllContentUploaded()
        {
            ContentManifestInfo manifestInfo = null;
            lock (_lock)
            {
                manifestInfo = _manifestAllContent[_remoteServers.Count - _serversToProcess];
            }
            // A missing manifest counts as not needing an upload.
            var needsUpload = manifestInfo?.NeedsUpload ?? false;

            // The commit is skipped only when no file was missing and the manifest does not need
            // an upload. Otherwise the commit's ContentUploadCommitted event leads on to
            // DeployManifests.
            if (ManifestNeedUpload.Entries.Count == 0 && needsUpload == false)
            {
                // No new content to upload, go straight to deploying manifests.
                DeployManifests();
            }
            else
            {
                RaiseProgress(DeploymentProgressEvent.CommittingContent, _currentRemoteServer.ConnectionProperties);
                _server.CommitUploadedContent();
            }
        }

        private void HandleAllDeploymentsUploaded()
        {
            // The finished server is released first so that ConnectToServer creates a fresh one.
            DisposeServer();

            bool serversExist = false;
            bool evaluateComplete = false;
            lock (_lock)
            {
                // Counts the finished server. For example, 2 becomes 1, so the next server is
                // connected; 1 becomes 0, so the state becomes Ended and Completed is raised.
                serversExist = --_serversToProcess > 0;
                evaluateComplete = _serversToProcess <= 0;
            }

            if (evaluateComplete)
            {
                CurrentState = DeploymentState.Ended;
                OnCompleted(EventArgs.Empty);
            }

            if (serversExist)
            {
                // Still more remote servers to deploy to.
                ConnectToServer();
            }
        }

        private void DisposeServer()
        {
            // The same swap-then-dispose pattern as DisposeHashValueWorker, returning at once
            // after the publisher is disposed.
            IRemoteDeployServer s = null;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                s = _server;
                _server = null;
            }

            if (s != null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of remote deploy server.");
                }

                // Every handler attached in ConnectToServer is detached before Dispose, so a
                // released server cannot drive the run.
                s.ConnectionClosed -= _server_ConnectionClosed;
                s.ConnectionOpened -= _server_ConnectionOpened;
                s.ContentFileUploadComplete -= _server_ContentFileUploadComplete;
                s.ContentFileUploadProgress -= _server_ContentFileUploadProgress;
                s.ContentUploadCommitted -= _server_ContentUploadCommitted;
                s.DeploymentUploaded -= _server_DeploymentUploaded;
                s.FatalError -= _server_FatalError;
                s.Ready -= _server_Ready;
                s.Dispose();
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Finalizes an instance of the <see cref="ServerDeploymentPublisher"/> class.
        /// </summary>
        ~ServerDeploymentPublisher()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets a boolean value indicating whether this object has been disposed.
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
            set
            {
                lock (_lock)
                {
                    _isDisposed = value;
                }
            }
        }

        /// <summary>
        /// The worker and server are released before _isDisposed is set, because both helpers
        /// return early once the flag is true. A second call returns without doing anything.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Disposing ServerDeploymentPublisher.");
            }

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
            }

            DisposeHashValueWorker();
            DisposeServer();

            lock (_lock)
            {
                _isDisposed = true;
            }
        }
        #endregion IDisposable Members

        private DeploymentOptions Options { get; }

        private IDataLookupHelper DataHelper { get; }

        private DeploymentContainer Container { get; }

        private RemoteServerFactory ServerFactory { get; }

        /// <summary>
        /// The files the current server lacks, rebuilt by CheckForExistingContent for each server
        /// and read by the upload and progress steps.
        /// </summary>
        private ContentManifest ManifestNeedUpload { get; }
    }
}
