/*
 * Coordinates one deployment run. It builds deployment data for either a location tree or a single
 * channel, sorts that data into push, remote, cloud and web-sign lists, and hands each list to a
 * dedicated sub-publisher. Deploy starts the first non-empty list. Each sub-publisher's Completed
 * handler then starts the next non-empty list in the order push, remote, cloud, web sign, and only
 * the final stage sets Ended and raises Completed. Sub-publisher events are relayed outward, and
 * their state changes are mirrored into CurrentState so that ContinueDeploy resumes the right
 * stage. Pre-deployment problems are kept per player and block the run when any one is Severe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Deploy;
using ZalvaTro.Deploy.Apps;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZALVATRO.Import.Apps;


namespace ZalvaTro.Deploy
{
    /// <summary>
    ///   Encapsulates the process of deploying one or more players to one or more target machines.
    /// </summary>
    public class DeploymentPublisher :
        IDisposable
    {
        #region Instance Fields

        /// <summary>
        /// Source of players, channels, web signs, settings and company data; it is also handed to
        /// every sub-publisher created here.
        /// </summary>
        private readonly IDataProviderHelper _dataHelper;
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Used only by the Id property and in log messages.
        /// </summary>
        private readonly string _deploymentId;
        /// <summary>
        /// Target of Deploy; only Location and Channel instances are handled, and any other value
        /// makes Deploy throw.
        /// </summary>
        private readonly ILevel _level;
        /// <summary>
        /// Guards _state, _isDisposed and the creation and swapping of the sub-publisher fields.
        /// Monitor locks are reentrant, so code holding it may still read CurrentState or
        /// IsDisposed, which take it again.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Passed unchanged to the DeploymentContainer built on each Deploy run.
        /// </summary>
        private readonly IDictionary<string, Tuple<string, string>> _credentialsMap;
        /// <summary>
        /// Passed unchanged to the DeploymentContainer together with the push list.
        /// </summary>
        private readonly MachineDeploymentType[] _originalDeploymentTypes;
        /// <summary>
        /// Problems found while building deployment data, keyed by player or channel id, so each id
        /// keeps only the last problem stored for it. The whole map is passed to the push, server
        /// and cloud sub-publishers and decides whether a run may start at all.
        /// </summary>
        private readonly IDictionary<Guid, DeploymentProblem> _predeploymentProblems = new Dictionary<Guid, DeploymentProblem>();

        /// <summary>
        /// Read and written only through CurrentState, which takes _lock.
        /// </summary>
        private DeploymentState _state;
        /// <summary>
        /// These three lists are stored by the list-based Deploy so the Completed handlers and
        /// ContinueDeploy can start later stages. They stay null until a Deploy has run.
        /// </summary>
        private IEnumerable<ContentManager.DataModel.DeploymentData> _deploymentDataListRemote;
        private IEnumerable<ContentManager.DataModel.DeploymentData> _deploymentDataListCloud;
        private IEnumerable<ContentManager.DataModel.DeploymentData> _deploymentDataWebSigns;
        /// <summary>
        /// Rebuilt from the push list on each Deploy run and shared with the push and server
        /// publishers; disposed together with this object.
        /// </summary>
        private DeploymentContainer _deploymentContainer;
        /// <summary>
        /// Each sub-publisher is either injected through the constructor or created the first time
        /// its stage starts, and is reused after that.
        /// </summary>
        private IPushDeploymentPublisher _pushDeploymentPublisher;
        private IServerDeploymentPublisher _serverDeploymentPublisher;
        private ICloudDeploymentPublisher _cloudDeploymentPublisher;
        private IWebSignPublisher _webSignPublisher;
        /// <summary>
        /// Set only at the end of Dispose(bool), after the sub-publishers have been released.
        /// </summary>
        private bool _isDisposed;

        #endregion

        public DeploymentMode Mode { get; }

        public bool IsExporting
        {
            get
            {
                // True for the four export modes. Exporting skips web-sign detection in the
                // single-channel path and routes every enabled player by deployment type in the
                // location path.
                return (Mode == DeploymentMode.Export) ||
                    (Mode == DeploymentMode.ExportApp) ||
                    (Mode == DeploymentMode.ExportCloudApp) ||
                    (Mode == DeploymentMode.ExportConfigurableCloudApp);
            }
        }
        /// <summary>
        /// Never null, because the constructor substitutes a default DeploymentOptions when none is
        /// passed.
        /// </summary>
        public DeploymentOptions Options { get; }

        /// <summary>
        ///   Initializes a new instance of the <see cref="T:DeploymentPublisher" /> class.
        /// </summary>
        /// <param name="dataHelper">The data helper.</param>
        /// <param name="deploymentId">The deployment id.</param>
        /// <param name="level">The channel or location to deploy to.</param>
        /// <param name="options">Options specifying details about the deployment to be done.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///   Thrown if <paramref name="dataHelper" /> is <varname>null</varname>.<br />
        ///   Thrown if <paramref name="deploymentId" /> is <varname>null</varname> or <varname>empty</varname>.<br />
        ///   Thrown if <paramref name="level" /> is <varname>null</varname>.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">Thrown if <paramref name="deploymentId" /> is an invalid deployment ID.</exception>
        public DeploymentPublisher(
                IDataProviderHelper dataHelper,
                string deploymentId,
                ILevel level,
                IDownloadService downloadService,
                DeploymentOptions options,
                IDictionary<string, Tuple<string, string>> credentialsMap,
                MachineDeploymentType[] originalDeploymentTypes,
                DeploymentMode mode)
             : this(dataHelper, deploymentId, level, downloadService, null, null, null, options, credentialsMap, originalDeploymentTypes, mode)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="T:DeploymentPublisher" /> class.
        /// </summary>
        /// <param name="dataHelper">The data helper.</param>
        /// <param name="deploymentId">The deployment id.</param>
        /// <param name="level">The channel or location to deploy to.</param>
        /// <param name="downloadService">The download service.</param>
        /// <param name="pushDeploymentPublisher">If not null, an IPushDeploymentPublisher to be used to publish local deployment.</param>
        /// <param name="serverDeploymentPublisher">If not null, an IServerDeploymentPublisher to be used to publish remote deployment.</param>
        /// <param name="cloudDeploymentPublisher">If not null, an ICloudDeploymentPublisher to be used to publish to cloud deployment.</param>
        /// <param name="options">Options specifying details about the deployment to be done.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///   Thrown if <paramref name="dataHelper" /> is <varname>null</varname>.<br />
        ///   Thrown if <paramref name="deploymentId" /> is <varname>null</varname> or <varname>empty</varname>.<br />
        ///   Thrown if <paramref name="level" /> is <varname>null</varname>.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">Thrown if <paramref name="deploymentId" /> is an invalid deployment ID.</exception>
        public DeploymentPublisher(
                IDataProviderHelper dataHelper,
                string deploymentId,
                ILevel level,
                IDownloadService downloadService,
                IPushDeploymentPublisher pushDeploymentPublisher,
                IServerDeploymentPublisher serverDeploymentPublisher,
                ICloudDeploymentPublisher cloudDeploymentPublisher,
                DeploymentOptions options,
                IDictionary<string, Tuple<string, string>> credentialsMap,
                MachineDeploymentType[] originalDeploymentTypes,
                DeploymentMode mode)
        {
            // Any of the three may be null here; the DeployTo methods create default publishers on
            // demand, so injected instances take the place of the defaults.
            _pushDeploymentPublisher = pushDeploymentPublisher;
            _serverDeploymentPublisher = serverDeploymentPublisher;
            _cloudDeploymentPublisher = cloudDeploymentPublisher;
            // dataHelper and downloadService are the only arguments rejected when null; the rest
            // are stored as given.
            _dataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
            _deploymentId = deploymentId;
            _level = level;
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            _credentialsMap = credentialsMap;
            _originalDeploymentTypes = originalDeploymentTypes;
            Options = options ?? new DeploymentOptions();
            // Passed to the PushDeploymentPublisher constructor when the push stage creates one.
            Handle = IntPtr.Zero;
            Mode = mode;

            // Web signs are read once here. The single-channel path decides web-sign publishing
            // from this snapshot, while the location path queries the data helper again for each
            // player.
            WebSigns = dataHelper.FindAllWebSigns();
        }

        /// <summary>
        ///   Releases unmanaged resources and performs other cleanup operations before the <see cref="T:DeploymentPublisher" /> is
        ///   reclaimed by garbage collection.
        /// </summary>
        ~DeploymentPublisher()
        {
            Dispose(false);
        }

        private IDownloadContext DownloadContext
        {
            // Read on each access, so each Deploy run takes the download service's context as it
            // is at that moment.
            get { return _downloadService.DownloadContext; }
        }
        /// <summary>
        /// Deploy(Channel) treats a null snapshot the same as an empty one.
        /// </summary>
        private IList<WebSign> WebSigns { get; }

        #region Implementation of IDisposable

        /// <summary>
        ///   Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running the cleanup a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A value indicating whether <see Cref="Dispose()" /> has been called on this object.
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
            // Setting true directly makes the next Dispose(bool) return early without releasing
            // the sub-publishers or the container.
            set
            {
                lock (_lock)
                {
                    _isDisposed = value;
                }
                
            }
        }

        #endregion

        /// <summary>
        /// When left null, Deploy creates its own builder with playlists included. When set, its
        /// AppExpander is disposed with this publisher if it implements IDisposable.
        /// </summary>
        public DeploymentDataBuilder Builder { get; set; }
        /// <summary>
        /// Passed into each DeploymentContainer and may be null.
        /// </summary>
        public IUnsupportedContentChecker ContentChecker { get; set; }
        /// <summary>
        ///   Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        ///   <varname>true</varname> to release both managed and unmanaged resources; <varname>false</varname> to release only
        ///   unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Disposing DeploymentPublisher.");
            }

            // Read under the lock together with the disposed check so both come from the same
            // moment.
            DeploymentContainer container = null;

            lock (_lock)
            {
                // A repeated Dispose returns here, so the children are released at most once.
                if (_isDisposed)
                {
                    return;
                }

                container = _deploymentContainer;
            }

            // These three helpers must run before _isDisposed is set, because each of them returns
            // immediately once the flag is true. The lock is held only to read and swap fields,
            // and the disposal calls run after it is released.
            DisposePushDeploymentPublisher();
            DisposeServerDeploymentPublisher();
            DisposeCloudDeploymentPublisher();

            // The container is shared with the push and server publishers, so it is released only
            // after they have been disposed.
            container?.Dispose();

            (Builder?.AppExpander as IDisposable)?.Dispose();

            lock (_lock)
            {
                // Set last, so IsDisposed reports true only after all releases above have
                // finished.
                _isDisposed = true;
            }
        }

        #region Event declarations

        /// <summary>
        ///   Raised when the process of deploying to one or more target machines has completed.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// Raises the <see cref="E:Completed" /> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs" /> instance containing the event data.</param>
        protected virtual void OnCompleted(EventArgs e)
        {
            // Handlers run synchronously on the thread that raises the event. An exception from a
            // subscriber travels back into the sub-publisher whose event is being relayed, except
            // when raised through RaiseProblemsFound, which catches it.
            Completed?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when there is information to present about the deployed players.
        /// </summary>
        public event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;


        /// <summary>
        /// Raises the <see cref="E:DeploymentComplete" /> event.
        /// </summary>
        /// <param name="e">The <see cref="T:ZalvaTro.Deploy.DeploymentCompleteEventArgs" /> instance containing the event data.</param>
        protected virtual void OnDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            DeploymentComplete?.Invoke(this, e);
        }


        /// <summary>
        ///   Raised when there is an error.
        /// </summary>
        public event EventHandler<DeploymentErrorEventArgs> Error;


        /// <summary>
        /// Raises the <see cref="E:Error" /> event.
        /// </summary>
        /// <param name="e">The <see cref="T:DeploymentErrorEventArgs" /> instance containing the event data.</param>
        protected virtual void OnError(DeploymentErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }


        /// <summary>
        ///   Raised when one or more problems are encountered while trying to deploy to the target machines.
        /// </summary>
        public event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;

        /// <summary>
        /// Raises the <see cref="E:ProblemsFound" /> event.
        /// </summary>
        /// <param name="e">The <see cref="T:DeploymentProblemsFoundEventArgs" /> instance containing the event data.</param>
        protected virtual void OnProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            ProblemsFound?.Invoke(this, e);
        }


        /// <summary>
        ///   Raised to keep clients notified about the rough progress being done while resolving problems during
        ///   deployment.
        /// </summary>
        /// <remarks>
        ///   The intention is that clients should relay this information to their users.
        /// </remarks>
        public event EventHandler<DeploymentProblemProgressEventArgs> ProblemProgress;


        /// <summary>
        /// Raises the <see cref="E:ProblemProgress" /> event.
        /// </summary>
        /// <param name="e">The <see cref="T:DeploymentProblemProgressEventArgs" /> instance containing the event data.</param>
        protected virtual void OnProblemProgress(DeploymentProblemProgressEventArgs e)
        {
            ProblemProgress?.Invoke(this, e);
        }


        /// <summary>
        ///   Raised to keep clients notified about the rough progress being done while transferring files to a remote server during
        ///   deployment.
        /// </summary>
        /// <remarks>
        ///   The intention is that clients should relay this information to their users.
        /// </remarks>
        public event EventHandler<DeploymentFileTransferProgressEventArgs> FileTransferProgress;

        /// <summary>
        /// Raises the <see cref="E:FileTransferProgress" /> event.
        /// </summary>
        /// <param name="e">The <see cref="T:DeploymentFileTransferProgressEventArgs" /> instance containing the event data.</param>
        protected virtual void OnFileTransferProgress(DeploymentFileTransferProgressEventArgs e)
        {
            FileTransferProgress?.Invoke(this, e);
        }

        /// <summary>
        ///   Raised to keep clients notified about the rough progress being done during deployment.
        /// </summary>
        public event EventHandler<DeploymentProgressEventArgs> Progress;


        /// <summary>
        /// Raises the <see Cref="E:Progress" /> event.
        /// </summary>
        /// <param name="e">The <see Cref="DeploymentProgressEventArgs" /> instance containing the event data.</param>
        protected virtual void OnProgress(DeploymentProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the current deployment state.
        /// </summary>
        public virtual DeploymentState CurrentState
        {
            // The private setter is used when a stage starts, when a sub-publisher reports
            // StateChanged, and when the run ends; ContinueDeploy and SetResolutions branch on
            // this value.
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
        /// Gets the deployment id.
        /// </summary>
        public virtual string Id
        {
            get { return _deploymentId; }
        }

        public virtual Tuple<SftpConnectionProperties, int> CurrentRemoteServerInfo
        {
            get
            {
                // Null until the remote stage has a server publisher, and again after disposal
                // clears it.
                return _serverDeploymentPublisher?.CurrentRemoteServerInfo;
            }
        }

        public virtual IEnumerable<string> FileNamesToUpload
        {
            get
            {
                // Returns an empty list rather than null when there is no server publisher.
                return _serverDeploymentPublisher?.FileNamesToUpload ?? new List<string>();
            }
        }
        #endregion

        private IntPtr Handle
        {
            get;
            set;
        }

        public virtual void SetResolutions(IList<int> resolutionIndices)
        {
            lock (_lock)
            {
                // Forwarded only while the push stage is in ProblemFinder; in any other state, or
                // with no push publisher, the indices are dropped. Reading CurrentState re-enters
                // _lock, which this thread already holds.
                if (_pushDeploymentPublisher != null && CurrentState == DeploymentState.ProblemFinder)
                {
                    _pushDeploymentPublisher.SetResolutions(resolutionIndices);
                }
            }
        }

        public virtual bool BehaviorCanBePersisted()
        {
            lock (_lock)
            {
                // False when no push publisher exists.
                return _pushDeploymentPublisher?.BehaviorCanBePersisted() ?? false;
            }
        }

        public virtual bool PersistBehavior()
        {
            // Starts as true so that, with no push publisher, the call reports success because
            // there is nothing to persist.
            var persisted = true;

            lock (_lock)
            {
                if (_pushDeploymentPublisher != null)
                {
                    persisted = _pushDeploymentPublisher.PersistBehavior();
                }
            }

            return persisted;
        }

        #region Operations
        public virtual void Deploy()
        {
            try
            {
                DeploymentDataBuilder builder = Builder;

                // A default builder includes playlists. An injected Builder is used as configured.
                if (builder == null)
                {
                    builder = new DeploymentDataBuilder(_dataHelper);
                    builder.IncludePlaylists = true;
                }

                {
                    // Dispatch on the runtime type of the level. Any other type, including null,
                    // throws InvalidOperationException, which the catch below logs and rethrows.
                    if(_level is Location loc) Deploy(loc, builder);
                    else if(_level is Channel channel) Deploy(channel, builder);
                    else throw new InvalidOperationException("Unexpected level to deploy to: " + _level?.ToString());
                }
            }
            catch (Exception ex)
            {
                // Logged with the level and deployment id, then rethrown with throw; so the
                // original stack trace is kept.
                var msg = $"Unexpected exception occurred while deploying to {_level} ({_level.UniqueId}). Deployment ID: \"{_deploymentId}\".";
                Logging.Logger.Error(msg, ex);
                throw;
            }
        }

        public virtual void Cancel()
        {
            // Only one sub-publisher receives Cancel: the push one if it exists, otherwise the
            // cloud one, otherwise the web-sign one. The server publisher is not among them.
            if (_pushDeploymentPublisher != null)
            {
                _pushDeploymentPublisher.Cancel();
            }
            else if (_cloudDeploymentPublisher != null)
            {
                _cloudDeploymentPublisher.Cancel();
            }
            else
            {
                _webSignPublisher?.Cancel();
            }
        }

        public virtual void ContinueDeploy()
        {
            try
            {
                // The state was mirrored from the active sub-publisher's StateChanged progress, so
                // this switch resumes whichever stage last reported. States not listed do nothing.
                switch (CurrentState)
                {
                    // Both problem states belong to the push stage, which resumes after the caller
                    // has supplied resolutions.
                    case DeploymentState.ProblemFinder:
                    case DeploymentState.ProblemResolver:
                        _pushDeploymentPublisher?.ContinueDeploy();
                        break;

                    case DeploymentState.MetadataPublisher:
                        // Resumes with the remote stage when remote data was stored, otherwise
                        // with the cloud stage; with neither, nothing starts.
                        if (HasRemoteDeployments)
                        {
                            DeployToRemoteMachines(_deploymentDataListRemote);
                        }
                        else if (HasCloudDeployments)
                        {
                            DeployToCloud(_deploymentDataListCloud);
                        }
                        break;

                    case DeploymentState.HashValueComputer:
                        _serverDeploymentPublisher?.ContinueDeploy();
                        break;

                    case DeploymentState.CloudProblemFinder:
                        _cloudDeploymentPublisher?.ContinueDeploy();
                        break;

                    case DeploymentState.WebSignProblemFinder:
                        // The web-sign publisher resumes through Continue rather than
                        // ContinueDeploy.
                        _webSignPublisher?.Continue();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Same logging and rethrow as in Deploy.
                var msg = $"Unexpected exception occurred while deploying to {_level} ({_level.UniqueId}). Deployment ID: \"{_deploymentId}\".";
                Logging.Logger.Error(msg, ex);
                throw;
            }
        }
        #endregion

        private void Deploy(Channel channel, DeploymentDataBuilder builder)
        {
            // Stays null in SignPublish mode unless the player has a cloud-stored web sign; in
            // that case only the web-sign list can receive data.
            DeploymentData deploymentData = null;
            var playerId = channel.UniqueId;
            var publishWebSign = false;
            var publishLocalStorage = false;
            // Exporting skips web signs entirely, leaving both flags false.
            if (!IsExporting)
            {
                if (WebSigns?.Any() ?? false)
                {
                    // A web sign with Cloud storage sends this player's full deployment data down
                    // the cloud route, whatever its deployment type.
                    publishWebSign = WebSigns.Any(sign => sign.PlayerId == playerId && sign.DeploymentDataStorage == DeploymentDataStorage.Cloud);
                    publishLocalStorage = WebSigns.Any(sign => sign.PlayerId == playerId && sign.DeploymentDataStorage == DeploymentDataStorage.Local);
                }
            }
            // In SignPublish mode, a player without a cloud sign always gets local-storage
            // publishing. For example, a player with only a Local sign, or with no sign at all,
            // ends up with publishLocalStorage true and publishWebSign false.
            publishLocalStorage |= (Mode == DeploymentMode.SignPublish) && !publishWebSign;
            // Full deployment data is built in every mode except SignPublish. In SignPublish it is
            // built only when a cloud sign needs it for the cloud list.
            if ((Mode != DeploymentMode.SignPublish) || publishWebSign)
            {
                // A CloudApp is cloned and cast to Machine; any other channel is wrapped in a new
                // Machine.
                Machine machine = channel is CloudApp cloudApp ? cloudApp.Clone() as Machine : new Machine(channel);
                deploymentData = builder.Create(machine, out IEnumerable<DeploymentProblem> problems);
                // Builder problems are recorded under the channel id, whichever route is taken
                // later.
                AddPredeploymentProblems(channel.UniqueId, problems);
            }
            var effectivePlayerPlatform = channel.GetEffectivePlayerPlatform().Item1;
            // Item1 of the effective platform tuple is the platform; these four HTML platforms
            // count as web platforms.
            var webPlatform = effectivePlayerPlatform == PlayerPlatform.HTML ||
                effectivePlayerPlatform == PlayerPlatform.HTML5_Client ||
                effectivePlayerPlatform == PlayerPlatform.HTML5_Composite ||
                effectivePlayerPlatform == PlayerPlatform.HTML5_ZIP;
            // Example: Default mode, Cloud deployment type, HTML5_Client platform and a blank
            // WebPlayerUrl. The missing-URL problem then replaces any builder problem stored for
            // this channel, and whether it blocks the run depends on its Severity.
            if (((Mode == DeploymentMode.SignPublish || Mode == DeploymentMode.Default) && (channel.DeploymentType == MachineDeploymentType.Cloud)) && webPlatform &&
                string.IsNullOrWhiteSpace(_dataHelper.Settings.WebPlayerUrl))
            {
                _predeploymentProblems[channel.UniqueId] = new DeploymentProblemMissingWebPlayerUrl(deploymentData);
            }

            if (!HasSeverePredeploymentProblems())
            {
                // All three arrays hold the same single entry. The conditions below pick either
                // one of them or the empty pubWebSign, so each route gets this player or nothing.
                var pushList = new[] { deploymentData };
                var remoteList = new[] { deploymentData };
                var cloudList = new[] { deploymentData };
                var webSigns = new List<DeploymentData>(1);
                IEnumerable<DeploymentData> pubWebSign = Enumerable.Empty<DeploymentData>();
                // The local-storage web sign is added only when CanPublish holds. A null result,
                // meaning no matching player or channel, is skipped.
                if (CanPublish())
                {
                    if (publishLocalStorage)
                    {
                        var webSign = GetWebSignDeploymentData(playerId);
                        if (webSign != null)
                        {
                            webSigns.Add(webSign);
                        }
                    }
                }

                var isWebBased = IsDeploymentWebBased(channel, Mode);
                // Example: Default mode, not web-based, type Lan gives the push route. The "None"
                // type is matched by its name.
                var local = (Mode != DeploymentMode.SignPublish) && !isWebBased && ((channel.DeploymentType == MachineDeploymentType.Local) || (channel.DeploymentType == MachineDeploymentType.Lan) || (channel.DeploymentType.ToString() == "None")) ? 
                    pushList : 
                    pubWebSign;
                // Only non-web Sftp players outside SignPublish take the remote route.
                var remote = (Mode != DeploymentMode.SignPublish) && !isWebBased && (channel.DeploymentType == MachineDeploymentType.Sftp) ? 
                    remoteList :
                    pubWebSign;
                // A cloud-stored web sign forces the cloud route even in SignPublish mode or for
                // web-based players. Example: a Default-mode Machine with the HTML platform and a
                // Cloud sign gets empty local and remote routes, and the cloud route carries its
                // data.
                var cloud = publishWebSign || ((Mode != DeploymentMode.SignPublish) && !isWebBased && (channel.DeploymentType == MachineDeploymentType.Cloud)) ? 
                    cloudList :
                    pubWebSign;
                Deploy(local, remote, cloud, webSigns, DownloadContext);
            }
            else
            {
                // All stored problems are raised, not only the severe ones, as fatal without user
                // intervention; no stage starts and Completed is not raised.
                RaiseProblemsFound(_predeploymentProblems.Values, false, true);
            }
        }

        private void Deploy(Location loc, DeploymentDataBuilder builder)
        {
            var plist = new List<DeploymentData>();
            var rlist = new List<DeploymentData>();
            var clist = new List<DeploymentData>();
            var filelist = new List<DeploymentData>();
            // Fills all four lists by walking the location tree and records builder problems along
            // the way.
            AddDeploymentDataForLocation(loc, plist, rlist, clist, filelist, builder);

            if (!HasSeverePredeploymentProblems())
            {
                var pushList = plist;
                var remoteList = rlist;
                var cloudList = clist;

                // filelist carries the local-storage web-sign data into the web-sign stage.
                Deploy(pushList, remoteList, cloudList, filelist, DownloadContext);
            }
            else
            {
                RaiseProblemsFound(_predeploymentProblems.Values, false, true);
            }
        }

        private bool HasSeverePredeploymentProblems()
        {
            // Severity is compared by enum order, so Severe and every level above it block the
            // run.
            return _predeploymentProblems.Any(x => x.Value.Severity >= DeploymentProblemSeverity.Severe);
        }

        private void Deploy(IEnumerable<DeploymentData> pushList,
            IEnumerable<DeploymentData> remoteList, 
            IEnumerable<DeploymentData> cloudList, 
            IEnumerable<DeploymentData> webSigns, 
            IDownloadContext downloadContext)
        {
            // Stored before any stage starts so that Completed handlers of earlier stages can find
            // the later lists.
            _deploymentDataListRemote = remoteList;
            _deploymentDataListCloud = cloudList;
            _deploymentDataWebSigns = webSigns;

            // Built from the push list even when that list is empty, because the server publisher
            // also receives this container.
            _deploymentContainer = new DeploymentContainer(pushList, _originalDeploymentTypes, _downloadService, _credentialsMap, Mode, ContentChecker);
            // Only the first non-empty list starts here. The others follow from Completed handlers
            // in the order push, remote, cloud, web sign, so a run with push and cloud data does
            // the cloud stage only after the push stage completes.
            if (pushList.Any())
            {
                DeployToLocalMachines(pushList);
            }
            else if (remoteList.Any())
            {
                DeployToRemoteMachines(remoteList);
            }
            else if (cloudList.Any())
            {
                DeployToCloud(cloudList);
            }
            else if (webSigns.Any())
            {
                PublishWebSigns(webSigns);
            }
            else
            {
                // When all four lists are empty, a NothingToDeploy problem is raised as fatal and
                // Completed is never raised.
                var problem = new DeploymentProblemNothingToDeploy(_level);
                RaiseProblemsFound(new [] { problem }, false, true);
            }
        }

        private bool IsDeploymentWebBased(Channel channel, DeploymentMode mode)
        {

            // SignPublish always counts as web-based. The other modes start as not web-based, and
            // only Default mode can change that below.
            var isWebBased = mode == DeploymentMode.SignPublish;
            // Only a Machine instance in Default mode is checked for a web platform or a WebOnly
            // variable.
            if ((mode == DeploymentMode.Default) && (channel is Machine))
            {
                Tuple<PlayerPlatform, ExternallyReferencedLevel> pp = channel.GetEffectivePlayerPlatform();
                isWebBased = (pp.Item1 == PlayerPlatform.HTML) || (pp.Item1 == PlayerPlatform.HTML5_Client) || (pp.Item1 == PlayerPlatform.HTML5_Composite) || (pp.Item1 == PlayerPlatform.HTML5_ZIP);
                if (!isWebBased)
                {
                    // WebOnly is consulted only for a non-web platform. A value such as "true" or
                    // "True" makes the player web-based; an unparsable value leaves it not
                    // web-based, because bool.TryParse writes false on failure.
                    if (channel.TryGetVariableValue("WebOnly", null, out var v))
                    {
                        bool.TryParse(v, out isWebBased);
                    }
                }
            }
            return isWebBased;
        }
        private void AddDeploymentDataForLocation(Location location, 
                                              IList<DeploymentData> pushList,
                                              IList<DeploymentData> remoteList,
                                              IList<DeploymentData> cloudList,
                                              IList<DeploymentData> webSigns,
                                              DeploymentDataBuilder builder)
        {
            // Machines come before channels, and disabled entries are skipped. Deployment data is
            // built for each enabled player even when no route takes it.
            foreach (var channel in location.Machines.Concat(location.Channels).Where(c => c.Enabled))
            {
                var isCloudApp = false;
                var machine = new Machine(channel);
                var deploymentData = builder.Create(machine, out IEnumerable<DeploymentProblem> problems);
                var webBased = IsDeploymentWebBased(channel, Mode);

                // Players are routed by type only when exporting, or in Default mode when not
                // web-based. In SignPublish mode, players arrive only through the web-sign checks
                // below.
                if(IsExporting || ((Mode == DeploymentMode.Default) && !webBased))
                {
                    // Deployment types other than the listed ones add nothing, but their problems
                    // are still recorded below.
                    switch (channel.DeploymentType)
                    {
                        case MachineDeploymentType.Sftp:
                            remoteList.Add(deploymentData);
                            break;

                        case MachineDeploymentType.Local:
                        case MachineDeploymentType.Lan:
                            pushList.Add(deploymentData);
                            break;

                        case MachineDeploymentType.Cloud:
                            cloudList.Add(deploymentData);
                            // Marks data already placed in the cloud list so the web-sign check
                            // below does not add it twice.
                            isCloudApp = true;
                            break;
                    }

                    // Problems are recorded only for players that went through routing; others
                    // cannot block the run.
                    AddPredeploymentProblems(channel.UniqueId, problems);
                }

                if (CanPublish())
                {
                    var playerId = channel.UniqueId;
                    // Web signs are queried again for each player rather than taken from the
                    // constructor snapshot.
                    var signs = _dataHelper.FindAllWebSigns();
                    var publishWebSign = false;
                    var publishLocalStorage = false;
                    if (signs != null && signs.Any())
                    {
                        publishWebSign = signs.Any(sign => sign.PlayerId == playerId && sign.DeploymentDataStorage == DeploymentDataStorage.Cloud);
                        publishLocalStorage = signs.Any(sign => sign.PlayerId == playerId && sign.DeploymentDataStorage == DeploymentDataStorage.Local);
                    }

                    if (publishLocalStorage)
                    {
                        webSigns.Add(GetWebSignDeploymentData(channel.UniqueId));
                    }

                    // Example: in Default mode, an Sftp player with a Cloud sign lands in both the
                    // remote and the cloud lists, while a Cloud-type player with the same sign is
                    // added to the cloud list only once.
                    if (publishWebSign && !isCloudApp)
                    {
                        cloudList.Add(deploymentData);
                    }
                }
            }

            // Recursion is depth first: a location's own players come before those of its
            // sublocations, and all levels fill the same lists.
            foreach (var loc in location.Locations)
            {
                AddDeploymentDataForLocation(loc, pushList, remoteList, cloudList, webSigns, builder);
            }
        }

        private bool CanPublish()
        {
            if (_dataHelper.Settings != null 
                && Uri.TryCreate(_dataHelper.Settings.WebPlayerUrl, UriKind.Absolute, out _)
                && (Mode == DeploymentMode.Default || Mode == DeploymentMode.SignPublish))
            {
                return true;
            }
            return false;
        }

        private DeploymentData GetWebSignDeploymentData(Guid playerId)
        {
            DeploymentData result = null;
            // Looks up a machine first and falls back to a channel wrapped in a Machine.
            Machine machine = _dataHelper.FindMachine(playerId);
            if (machine == null)
            {
                var channel = _dataHelper.FindChannel(playerId);
                if (channel != null)
                {
                    machine = new Machine(channel);
                }
            }
            if (machine == null)
            {
                // Returns null after the warning, leaving the caller to decide what to do with a
                // missing player.
                Logging.Logger.Warn($"No player or channel found with the given ID \"{playerId}\". Ignoring publication.");
            }
            else
            {
                // Library paths are rewritten against the web player URL under "api/resources".
                var transformer = new LibraryPathTransformer(_dataHelper.Settings.WebPlayerUrl, "api/resources");
                // The expander is disposed when the using block ends, after Create has finished
                // with it.
                using (var expander = new WebSignDeploymentAppExpander(transformer, _downloadService))
                {
                    // App-aware machines get no app expander; all others get the web-sign
                    // expander.
                    var builder = new DeploymentDataBuilder(_dataHelper) { AppExpander = 
                    machine.IsAppAware(_dataHelper) ? null : //if this is not AppAware, then specify this DeploymentAppExpander;
                    expander };
                    {
                        result = builder.Create(machine, false);
                        
                        // The company id in the result is overwritten with the data helper's
                        // company id.
                        result.Company.UniqueId = _dataHelper.Company.UniqueId;
                    }
                }
            }
            return result;

        }

        private void AddPredeploymentProblems(Guid machineId, IEnumerable<DeploymentProblem> problems)
        {
            foreach (var problem in problems)
            {
                // Each problem overwrites the previous one for the same id; for example, three
                // problems for one machine leave only the third. An empty sequence changes
                // nothing.
                _predeploymentProblems[machineId] = problem;
            }
        }


        /// <summary>
        /// Launch a WebSign Publish
        /// </summary>
        /// <param name="webSigns"></param>
        private void PublishWebSigns(IEnumerable<DeploymentData> webSigns)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Publishing one or more players.");
            }

            lock (_lock)
            {
                // The publisher is created on first use and reused if this method runs again.
                if (_webSignPublisher == null)
                {
                    _webSignPublisher = new WebSignPublisher(_dataHelper, Options, _downloadService);
                }

                _webSignPublisher.Completed += WebSignPublisher_Completed;
                _webSignPublisher.DeploymentComplete += DeploymentPublisher_DeploymentComplete;
                _webSignPublisher.ProblemsFound += DeploymentPublisher_ProblemsFound;
                _webSignPublisher.Progress += WebSignPublisher_Progress;
            }
            // Publish is called outside the lock, so the web-sign publisher's events can take
            // _lock without blocking on this call.
            _webSignPublisher.Publish(webSigns);
        }

        private void WebSignPublisher_Completed(object sender, EventArgs e)
        {
            // The web-sign stage is the last one, so its completion always ends the run.
            CurrentState = DeploymentState.Ended;
            OnCompleted(e);
        }

        private void WebSignPublisher_Progress(object sender, DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
            {
                // The sender must be a WebSignPublisher; any other sender throws
                // InvalidCastException here.
                CurrentState = ((WebSignPublisher)sender).CurrentState;
            }
            OnProgress(e);
        }


        private void DeployToCloud(IEnumerable<DeploymentData> deploymentDataList)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Deploying one or more players to Cloud.");
            }

            lock (_lock)
            {
                if (_cloudDeploymentPublisher == null)
                {
                    _cloudDeploymentPublisher = new CloudDeploymentPublisher(_dataHelper, Options, _downloadService);
                }

                _cloudDeploymentPublisher.Completed += CloudDeploymentPublisher_Completed;
                _cloudDeploymentPublisher.DeploymentComplete += DeploymentPublisher_DeploymentComplete;
                _cloudDeploymentPublisher.ProblemsFound += DeploymentPublisher_ProblemsFound;
                _cloudDeploymentPublisher.Progress += CloudDeploymentPublisher_Progress;
            }

            // The pre-deployment problem map is passed along so the cloud stage can take it into
            // account.
            _cloudDeploymentPublisher.Deploy(deploymentDataList, _predeploymentProblems);
        }

        private void DeploymentPublisher_ProblemsFound(object sender, DeploymentProblemsFoundEventArgs e)
        {
            OnProblemsFound(e);
        }

        private void CloudDeploymentPublisher_Completed(object sender, EventArgs e)
        {
            // The cloud stage is followed only by web signs; without any, the run ends here.
            var webSigns = _deploymentDataWebSigns ?? Enumerable.Empty<DeploymentData>();
            if (webSigns.Any())
            {
                PublishWebSigns(webSigns);
            }
            else
            {
                CurrentState = DeploymentState.Ended;
                OnCompleted(e);
            }
        }

        private void DeploymentPublisher_DeploymentComplete(object sender, DeploymentCompleteEventArgs e)
        {
            OnDeploymentComplete(e);
        }

        private void CloudDeploymentPublisher_Progress(object sender, DeploymentProgressEventArgs e)
        {
            // The field is copied first so that a concurrent disposal setting it to null between
            // the check and the read cannot cause a null dereference.
            var cloudPublisher = _cloudDeploymentPublisher;
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged && cloudPublisher != null)
            {
                CurrentState = cloudPublisher.CurrentState;
            }
            OnProgress(e);
        }

        private void DeployToRemoteMachines(IEnumerable<DeploymentData> deploymentDataList)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Deploying to one or more machines to servers.");
            }

            lock (_lock)
            {
                // Set before the server publisher runs, so ContinueDeploy reaches this publisher
                // even before its first StateChanged report.
                CurrentState = DeploymentState.HashValueComputer;
                if (_serverDeploymentPublisher == null)
                {
                    // Shares the container that was built from the push list.
                    _serverDeploymentPublisher = new ServerDeploymentPublisher(_dataHelper, _deploymentContainer, Options);
                }

                _serverDeploymentPublisher.Completed += ServerDeploymentPublisher_Completed;
                _serverDeploymentPublisher.DeploymentComplete += DeploymentPublisher_DeploymentComplete;
                _serverDeploymentPublisher.FileTransferProgress += ServerDeploymentPublisher_FileTransferProgress;
                _serverDeploymentPublisher.ProblemsFound += DeploymentPublisher_ProblemsFound;
                _serverDeploymentPublisher.Progress += ServerDeploymentPublisher_Progress;
            }

            _serverDeploymentPublisher.DeployToRemoteMachines(deploymentDataList, _predeploymentProblems);
        }

        private void ServerDeploymentPublisher_Completed(object sender, EventArgs e)
        {
            // Remote completion moves on to the cloud list, then to web signs, and otherwise ends
            // the run.
            var cloud = _deploymentDataListCloud ?? Enumerable.Empty<DeploymentData>();
            var webSigns = _deploymentDataWebSigns ?? Enumerable.Empty<DeploymentData>();
            if (cloud.Any())
            {
                DeployToCloud(cloud);
            }
            else if (webSigns.Any())
            {
                PublishWebSigns(webSigns);
            }
            else
            {
                CurrentState = DeploymentState.Ended;
                OnCompleted(e);
            }
        }

        private void ServerDeploymentPublisher_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
        {
            OnFileTransferProgress(e);
        }

        private void ServerDeploymentPublisher_Progress(object sender, DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
            {
                // Mirrors the server publisher's state so ContinueDeploy targets it.
                CurrentState = _serverDeploymentPublisher.CurrentState;
            }
            OnProgress(e);
        }


        private void DeployToLocalMachines(IEnumerable<DeploymentData> deploymentDataList)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Deploying to one or more machines on the local network.");
            }

            lock (_lock)
            {
                // Set before the push publisher runs so that SetResolutions and ContinueDeploy
                // already target it.
                CurrentState = DeploymentState.ProblemFinder;
                // Tells the push publisher whether a remote stage will follow; this is evaluated
                // only when the publisher is created here.
                var isAnyRemote = _deploymentDataListRemote?.Any() ?? false;
                if (_pushDeploymentPublisher == null)
                {
                    _pushDeploymentPublisher = new PushDeploymentPublisher(_dataHelper, Handle, isAnyRemote, _deploymentContainer, Options);
                }

                _pushDeploymentPublisher.Completed += PushDeploymentPublisher_Completed;
                _pushDeploymentPublisher.DeploymentComplete += PushDeploymentPublisher_DeploymentComplete;
                _pushDeploymentPublisher.Error += PushDeploymentPublisher_Error;
                _pushDeploymentPublisher.FileTransferProgress += PushDeploymentPublisher_FileTransferProgress;
                _pushDeploymentPublisher.ProblemsFound += PushDeploymentPublisher_ProblemsFound;
                _pushDeploymentPublisher.ProblemProgress += PushDeploymentPublisher_ProblemProgress;
                _pushDeploymentPublisher.Progress += PushDeploymentPublisher_Progress;
            }

            _pushDeploymentPublisher.DeployToLocalMachines(deploymentDataList, _predeploymentProblems);
        }

        private void PushDeploymentPublisher_Progress(object sender, DeploymentProgressEventArgs e)
        {
            if (e.StatusEvent == DeploymentProgressEvent.StateChanged)
            {
                CurrentState = _pushDeploymentPublisher.CurrentState;
            }
            OnProgress(e);
        }

        private void PushDeploymentPublisher_ProblemProgress(object sender, DeploymentProblemProgressEventArgs e)
        {
            OnProblemProgress(e);
        }

        private void PushDeploymentPublisher_ProblemsFound(object sender, DeploymentProblemsFoundEventArgs e)
        {
            OnProblemsFound(e);
        }

        private void PushDeploymentPublisher_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
        {
            OnFileTransferProgress(e);
        }

        private void PushDeploymentPublisher_Error(object sender, DeploymentErrorEventArgs e)
        {
            OnError(e);
        }

        private void PushDeploymentPublisher_DeploymentComplete(object sender, DeploymentCompleteEventArgs e)
        {
            OnDeploymentComplete(e);
        }

        private void PushDeploymentPublisher_Completed(object sender, EventArgs e)
        {
            // ToList takes a snapshot of each list before the next stage starts.
            var remote = (_deploymentDataListRemote?.ToList()) ?? Enumerable.Empty<DeploymentData>();
            var cloud = (_deploymentDataListCloud?.ToList()) ?? Enumerable.Empty<DeploymentData>();
            var webSigns = _deploymentDataWebSigns ?? Enumerable.Empty<DeploymentData>();
            if (remote.Any())
            {
                DeployToRemoteMachines(remote);
            }
            else if (cloud.Any())
            {
                DeployToCloud(cloud);
            }
            else if (webSigns.Any())
            {
                PublishWebSigns(webSigns);
            }
            else
            {
                CurrentState = DeploymentState.Ended;
                OnCompleted(e);
            }
        }

        private void DisposePushDeploymentPublisher()
        {
            IPushDeploymentPublisher publisher = null;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // The field is swapped to null under the lock, so a second call finds nothing to
                // release.
                publisher = _pushDeploymentPublisher;
                _pushDeploymentPublisher = null;
            }

            // A publisher that is already disposed is skipped. Otherwise its handlers are detached
            // before Dispose so that no event reaches this object afterwards.
            if (publisher != null && (publisher.IsDisposed == false))
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of push deployment publisher.");
                }

                publisher.Completed -= PushDeploymentPublisher_Completed;
                publisher.DeploymentComplete -= PushDeploymentPublisher_DeploymentComplete;
                publisher.Error -= PushDeploymentPublisher_Error;
                publisher.FileTransferProgress -= PushDeploymentPublisher_FileTransferProgress;
                publisher.ProblemsFound -= PushDeploymentPublisher_ProblemsFound;
                publisher.ProblemProgress -= PushDeploymentPublisher_ProblemProgress;
                publisher.Progress -= PushDeploymentPublisher_Progress;

                publisher.Dispose();
            }
        }

        private void DisposeServerDeploymentPublisher()
        {
            IServerDeploymentPublisher publisher = null;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                publisher = _serverDeploymentPublisher;
                _serverDeploymentPublisher = null;
            }

            // Same swap-and-detach pattern as the push publisher, covering the server publisher's
            // five relayed events.
            if (publisher != null && (publisher.IsDisposed == false))
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of server deployment publisher.");
                }

                publisher.Completed -= ServerDeploymentPublisher_Completed;
                publisher.DeploymentComplete -= DeploymentPublisher_DeploymentComplete;
                publisher.FileTransferProgress -= ServerDeploymentPublisher_FileTransferProgress;
                publisher.ProblemsFound -= DeploymentPublisher_ProblemsFound;
                publisher.Progress -= ServerDeploymentPublisher_Progress;

                publisher.Dispose();
            }
        }

        private void DisposeCloudDeploymentPublisher()
        {
            
            ICloudDeploymentPublisher publisher = null;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // The field is swapped to null under the lock, then its four handlers are detached
                // below.
                publisher = _cloudDeploymentPublisher;
                _cloudDeploymentPublisher = null;
            }

            if (publisher != null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of cloud deployment publisher.");
                }

                publisher.Completed -= CloudDeploymentPublisher_Completed;
                publisher.DeploymentComplete -= DeploymentPublisher_DeploymentComplete;
                publisher.ProblemsFound -= DeploymentPublisher_ProblemsFound;
                publisher.Progress -= CloudDeploymentPublisher_Progress;
            }
        }

        /// <summary>
        /// All three report false before any Deploy run has stored the lists.
        /// </summary>
        public bool HasRemoteDeployments => _deploymentDataListRemote?.Any() ?? false;
        public bool HasCloudDeployments => _deploymentDataListCloud?.Any() ?? false;
        public bool HasWebSigns => _deploymentDataWebSigns?.Any() ?? false;

        private void RaiseProblemsFound(IEnumerable<DeploymentProblem> problems, bool userInterventionRequired, bool fatalError)
        {
            DeploymentProblemsFoundEventArgs args;

            lock (_lock)
            {
                // Once disposed, no problems are raised. The reentrant lock allows IsDisposed to
                // take _lock again here.
                if (IsDisposed)
                {
                    return;
                }

                // The arguments are built under the lock, and subscribers are invoked outside it.
                args = new DeploymentProblemsFoundEventArgs(problems.Select(s => new DeploymentProblemInfo(s)),
                    userInterventionRequired, fatalError);
            }

            try
            {
                OnProblemsFound(args);
            }
            catch (Exception ex)
            {
                // A subscriber's exception is logged as a warning and swallowed, so the deploy
                // call that raised the problems returns normally.
                Logging.Logger.Warn("Unexpected error during OnProblemsFound callback.", ex);
            }
        }
    }
}
