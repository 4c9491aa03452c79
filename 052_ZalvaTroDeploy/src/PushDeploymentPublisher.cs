/*
 * Runs a push deployment as a chain of stages: a problem finder, a problem resolver, a metadata
 * publisher and, when exporting, an exporter. Each stage is started by a Start method and advanced
 * by its own Completed handler. CurrentState records the active stage, and ContinueDeploy resumes
 * the chain when ProblemsFound reported that user intervention is required. Problems gathered
 * before and during the finder stage live in _problems, and SetResolutions relies on their order.
 * Shared state is guarded by _lock, events are raised outside it, and Cancel or Dispose stop later
 * stages and suppress most events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Each stage component is either injected through the constructor or created on first use.
    /// After its Completed handler runs, it is detached and its field cleared, so a later Start
    /// call for that stage would create a new one.
    /// </summary>
    public class PushDeploymentPublisher : IPushDeploymentPublisher, IDisposable
    {
        #region Construction

        /// <summary>
        /// Passes null for the finder, resolver and metadata publisher, so each Start method builds
        /// its default implementation on first use.
        /// </summary>
        public PushDeploymentPublisher(IDataLookupHelper dataHelper, IntPtr handle, bool hasMoreItemsToDeploy, DeploymentContainer container, DeploymentOptions options) :
            this(dataHelper, handle, hasMoreItemsToDeploy, container, options, null, null, null)
        {
        }

        public PushDeploymentPublisher(IDataLookupHelper dataHelper, IntPtr handle, bool hasMoreItemsToDeploy, DeploymentContainer container, DeploymentOptions options,
            IProblemFinder problemFinder, IProblemResolver problemResolver, IMetadataPublisher metadataPublisher)
        {
            DataHelper = dataHelper;
            Handle = handle;
            HasMoreItemsToDeploy = hasMoreItemsToDeploy;
            Container = container;
            // Options is never null after this line; StartMetadataPublisher, IsExporting and the
            // exporter read it without a check.
            Options = options ?? new DeploymentOptions();

            _problemFinder = problemFinder;
            _problemResolver = problemResolver;
            _metadataPublisher = metadataPublisher;
        }

        #endregion
        #region Predeployment Problems

        /// <summary>
        /// Ordered list filled by DeployToLocalMachines and ProblemFinder_Completed. The
        /// ProblemsFound list is built from it in the same order, so resolution index i from the
        /// caller applies to _problems[i].
        /// </summary>
        private readonly IList<DeploymentProblems.DeploymentProblem> _problems = new List<DeploymentProblems.DeploymentProblem>();

        /// <summary>
        /// Run the predeployment checker against existing deployment data with deployment problems. This may be called
        /// in addition to regular predeployment checking.
        /// </summary>
        /// <param name="deploymentDataList">Deployments.</param>
        /// <param name="predeploymentProblems">Deployment problems. Key is the machine's database unique id.</param>
        public void DeployToLocalMachines(IEnumerable<DeploymentData> deploymentDataList, IDictionary<Guid, DeploymentProblems.DeploymentProblem> predeploymentProblems)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Deploying to one or more machines on the local network.");
            }
            
            // A problem is added only when the dictionary has an entry for the machine's UniqueId;
            // a machine named by two deployment entries adds its problem twice.
            foreach (DeploymentData dd in deploymentDataList)
            {
                Machine machine = dd.FindMachine();

                if (predeploymentProblems.TryGetValue(machine.UniqueId, out DeploymentProblems.DeploymentProblem problem))
                {
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug("Adding deployment problem \"" + problem + "\" for player " + machine + ".");
                    }
                    
                    _problems.Add(problem);
                }
            }
            
            // The finder starts after the preloaded problems are in place, so
            // ProblemFinder_Completed merges its own findings with them instead of replacing them.
            StartProblemFinder();
        }

        #endregion
        #region Deployment State/Progress

        /// <summary>
        /// Gets the current state of the deployment.
        /// </summary>
        public DeploymentState CurrentState
        {
            // Reads and writes take _lock; the Start methods call the private setter while already
            // holding it, which works because Monitor locks are reentrant on the same thread.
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

        #endregion
        #region Behavior Persistence

        /// <summary>
        /// Persist deployment problem resolution behavior (i.e. The "Remember my selection." checkbox).
        /// </summary>
        /// <remarks>Not all deployments will find problems.</remarks>
        /// <returns>True if a new problem resolution is created and written to the database successfully, or if
        /// the problem resolution had previously been written to the database. False if a problem occurs persisting
        /// the behavior.</returns>
        public bool PersistBehavior()
        {
            // The initial value is overwritten in both branches: persisting is only recorded when
            // ProblemFinder_Completed found that the finder allowed it.
            bool retVal = true;

            lock (_lock)
            {
                if (_behaviorCanBePersisted)
                {
                    // Only sets a flag; StartProblemResolver reads it and asks the resolver to
                    // persist, so this must be called before ContinueDeploy moves into the
                    // resolver stage.
                    _persistBehavior = retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Indicates if persistence behavior can be persisted.
        /// </summary>
        /// <returns>True if behavior can be persisted, else false.</returns>
        public bool BehaviorCanBePersisted()
        {
            // False until a finder run that required user intervention reports that behavior can
            // be persisted.
            lock (_lock)
            {
                return _behaviorCanBePersisted;
            }
        }

        #endregion
        #region Problem Resolution Methods

        /// <summary>
        /// Sets the resolution of each conflict individually.
        /// </summary>
        /// <param name="resolutionIndices">Indexes to the resolutions.</param>
        public void SetResolutions(IList<int> resolutionIndices)
        {
            lock (_lock)
            {
                // Example: with three problems, a list such as {0, 2, 1} sets problem 0 to
                // resolution 0, problem 1 to resolution 2 and problem 2 to resolution 1; a list of
                // two or four entries throws before any resolution changes.
                if (resolutionIndices.Count != _problems.Count)
                {
                    throw new ArgumentException("Incorrect resolution index list size", "resolutionIndices");
                }

                for (int count = 0; count < resolutionIndices.Count; count++)
                {
                    _problems[count].SetResolution(resolutionIndices[count]);
                }
            }
        }

        #endregion

        #region Cancelation methods

        /// <summary>
        /// Cancel's the current operation(s).
        /// </summary>
        public void Cancel()
        {
            // Explicitly check for cancelation.
            if (!IsDisposed && !_isCanceled)
            {
                // The flag makes later Start methods return at once and makes RaiseProgress,
                // RaiseError and RaiseProblemsFound drop their events; the running stage is asked
                // to stop through its own Cancel.
                _isCanceled = true;

                // Only components that currently exist are cancelled; stages already released or
                // not yet created are skipped by the null-conditional calls.
                _problemFinder?.Cancel();
                _problemResolver?.Cancel();
                _metadataPublisher?.Cancel();
                _exporter?.Cancel();
            }
        }

        #endregion

        #region Deployment methods

        /// <summary>
        /// Continues to deploy. This method should actually work with all pull deployments too,
        /// but it is not used by Play, PlayLite or Signage Designer.
        /// </summary>
        public void ContinueDeploy()
        {
            // Resume point after ProblemsFound asked for user intervention. The stage that
            // finished is still in CurrentState because its Completed handler did not start the
            // next one, so this starts it. Example: after the finder reports problems needing a
            // choice, the caller sets resolutions and calls this, and state ProblemFinder leads to
            // StartProblemResolver.
            switch (CurrentState)
            {
                default: // Doesn't get called for these states.
                    break;

                case DeploymentState.ProblemFinder:
                    StartProblemResolver();
                    break;

                case DeploymentState.ProblemResolver:
                    StartMetadataPublisher();
                    break;

                case DeploymentState.MetadataPublisher:
                    // Without export there is no stage after the metadata publisher, so nothing is
                    // started here.
                    if (IsExporting)
                    {
                        StartExporter();
                    }

                    break;
            }
        }

        #endregion

        #region Problem Finder

        private void StartProblemFinder()
        {
            // This method will not be called for pull deployments,
            // it is only called from DeployToLocalMachines.
            if (_isCanceled)
            {
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Starting problem finder.");
            }

            lock (_lock)
            {
                CurrentState = DeploymentState.ProblemFinder;

                // A finder injected through the constructor is used as is; otherwise one is built
                // over the shared DataHelper and Container.
                if (_problemFinder == null)
                {
                    _problemFinder = new ProblemFinder(DataHelper, Container, false);
                }

                _problemFinder.Handle = Handle; // Usually the main Play or Signage Designer form.
                // Handlers are attached under the lock before Start, so no Completed or progress
                // event from the finder can be missed.
                _problemFinder.Completed += ProblemFinder_Completed;
                _problemFinder.CheckingMachine += ProblemFinder_CheckingMachine;
                _problemFinder.FileDownloadProgress += ProblemFinder_FileDownloadProgress;
            }

            // StateChanged carries the new CurrentState to subscribers before the finder begins
            // reporting Executing progress.
            RaiseProgress(DeploymentProgressEvent.StateChanged);

            // Start is called outside _lock, so finder events raised on other threads can take the
            // lock in their handlers.
            _problemFinder.Start();
        }

        /// <summary>
        /// Merges the finder's results into _problems and tells subscribers through ProblemsFound.
        /// It then either moves straight to the resolver or waits for ContinueDeploy when user
        /// intervention is required, and the finder is released in either case.
        /// </summary>
        private void ProblemFinder_Completed(object sender, EventArgs e)
        {
            // Make a copy of the problems.
            IList<DeploymentProblems.DeploymentProblem> problems = _problems == null || _problems.Count == 0 ? null : new List<DeploymentProblems.DeploymentProblem>(_problems);

            // This indicates prompting the user before deployment occurs.
            bool userInterventionRequired = false;

            if (problems != null && problems.Count > 0)
            {
                foreach (var p in problems)
                {
                    // The flag only ever turns on, and the loop stops at the first preloaded
                    // problem that needs the user.
                    userInterventionRequired |= p.IsUserInterventionRequired;

                    if (userInterventionRequired)
                    {
                        break;
                    }
                }
            }

            // This signals the presence of an error that will prevent deployment across the board.
            // The Play or Signage Designer user account will not be able to read or write to the database,
            // because they haven't been configured in the database. This should no longer occur.
            bool fatalError = false;

            lock (_lock)
            {
                // The finder's own findings count only while it is set, not disposed, and has at
                // least one problem; otherwise the preloaded problems decide alone.
                if (_problemFinder?.IsDisposed == false && _problemFinder.AllProblems.Count > 0)
                {
                    fatalError = _problemFinder.NoComputerConfigured;

                    // Any of these conditions forces a prompt, even if no individual problem asked
                    // for intervention.
                    userInterventionRequired |= _problemFinder.MultiplePossibleResolutionsExist
                                                || _problemFinder.UnconfiguredMachineProblems.Count > 0
                                                || _problemFinder.MissingContentProblems.Count > 0;

                    // Add any new problems (in case the user hit "Retry" and new problems resulted).
                    foreach (DeploymentProblems.DeploymentProblem problem in _problemFinder.AllProblems)
                    {
                        // FindProblem compares with Equals, so a problem already in _problems
                        // keeps its stored instance and selected resolution. Example: one
                        // preloaded problem plus two found, one of them equal to it, leaves
                        // _problems with two entries.
                        DeploymentProblems.DeploymentProblem existingProblem = FindProblem(problem);

                        if (existingProblem == null)
                        {
                            Machine player = problem.TargetPlayer;

                            if (Logging.IsDebugEnabled)
                            {
                                Logging.Logger.Debug("Adding deployment problem \"" + problem + "\" for player " + player + ".");
                            }
                            
                            existingProblem = problem;

                            // Select the first possible configured resolution.
                            if (existingProblem.SelectedResolution == null && existingProblem.PossibleResolutions.Count >= 1)
                            {
                                existingProblem.SetResolution(0); // Default to replacement (if old resolution) or to streaming.
                            }

                            _problems.Add(existingProblem);
                        }
                    }

                    // Let the problem finder persist behavior.
                    if (userInterventionRequired)
                    {
                        // Checked only when a prompt will be shown; PersistBehavior returns false
                        // until this is true.
                        _behaviorCanBePersisted = _problemFinder.BehaviorCanBePersisted(DataHelper);
                    }

                    // The event list is rebuilt from the merged _problems, so its order matches
                    // what SetResolutions indexes.
                    problems = new List<DeploymentProblems.DeploymentProblem>(_problems);
                }
            }

            // Raise problems found if we found some problems or we didn't ignore.
            if (problems != null)
            {
                RaiseProblemsFound(problems, userInterventionRequired, fatalError);
            }

            // Don't require user intervention, proceed with resolving problem (in the case of no problems found this will just proceed to the next stage).
            if (!userInterventionRequired)
            {
                // With no prompt, the chain continues on this thread; with a prompt, it stops here
                // in state ProblemFinder until ContinueDeploy is called.
                StartProblemResolver();
            }

            // Runs after the next stage has been started; it clears _problemFinder, detaches these
            // handlers and disposes the finder, leaving CurrentState unchanged.
            DisposeProblemFinder();
        }

        private void ProblemFinder_CheckingMachine(object sender, ProblemFinderCheckingMachineEventArgs e)
        {
            bool isDisposed = false;

            lock (_lock)
            {
                // The variable is true only while a finder is set and not yet disposed, so events
                // arriving after DisposeProblemFinder cleared the field are dropped.
                isDisposed = _problemFinder?.IsDisposed == false;
            }

            if (isDisposed)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Checking machine event received. Completed " + e.PercentComplete + "% for player " + e.Machine + ".");
                }
                
                RaiseProgress(DeploymentProgressEvent.Executing, e.Machine, e.ContentNameInProgress);
            }
        }

        private void ProblemFinder_FileDownloadProgress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            bool isDisposed = false;

            lock (_lock)
            {
                isDisposed = _problemFinder?.IsDisposed == false;
            }

            if (isDisposed)
            {
                // The true argument marks this as finder-side download progress, while the
                // metadata publisher passes false for its uploads.
                DeploymentFileTransferProgressEventArgs args = new DeploymentFileTransferProgressEventArgs(e, true);
                OnFileTransferProgress(args);
            }
        }

        /// <summary>
        /// Each Dispose helper swaps the field to null under _lock and tears down the old instance
        /// outside it, so a second call, or a late event handler, finds null and does nothing. The
        /// helpers return early once this publisher is disposed, which is why Dispose(bool) sets
        /// that flag only after calling them all.
        /// </summary>
        private void DisposeProblemFinder()
        {
            IProblemFinder problemFinder = null;

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                problemFinder = _problemFinder;
                _problemFinder = null;
            }

            // Handlers are removed before Dispose, so the finder can no longer reach this
            // publisher's handlers while it shuts down.
            if (problemFinder != null && !problemFinder.IsDisposed)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of problem finder.");
                }

                problemFinder.CheckingMachine -= ProblemFinder_CheckingMachine;
                problemFinder.Completed -= ProblemFinder_Completed;
                problemFinder.FileDownloadProgress -= ProblemFinder_FileDownloadProgress;
                problemFinder.Dispose();
            }
        }

        #endregion
        #region Problem Resolver

        private void StartProblemResolver()
        {
            if (_isCanceled)
            {
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Starting problem resolver.");
            }

            // Copied under the lock so the flag set by PersistBehavior is read once, and the
            // resolver's PersistResolutionBehavior call runs outside _lock.
            bool persistBehavior = false;

            lock (_lock)
            {
                CurrentState = DeploymentState.ProblemResolver;

                if (_problemResolver == null)
                {
                    _problemResolver = new ProblemResolver(Container);
                }

                _problemResolver.Completed += ProblemResolver_Completed;
                _problemResolver.ProgressChanged += ProblemResolver_ProgressChanged;

                persistBehavior = _persistBehavior;
            }

            RaiseProgress(DeploymentProgressEvent.StateChanged);

            if (persistBehavior)
            {
                // Runs before Start, and only when PersistBehavior succeeded after a finder run
                // allowed it.
                _problemResolver.PersistResolutionBehavior(DataHelper);
            }

            _problemResolver.Start();
        }

        private void ProblemResolver_ProgressChanged(object sender, ProblemResolverProgressEventArgs e)
        {
            bool isDisposed = false;

            lock (_lock)
            {
                isDisposed = _problemResolver?.IsDisposed == false;
            }

            if (isDisposed)
            {
                // A finished problem always reports 100 percent, whatever PercentComplete holds;
                // example: HasExecuted true with PercentComplete 40 reports 100.
                int percentComplete = e.HasExecuted ? 100 : e.PercentComplete;
                DeploymentResolutions.DeploymentResolution resolution = e.Problem.SelectedResolution;
                string resolutionResult = string.Empty;

                // The result text stays empty until the problem has executed. After that it is the
                // success message, or the error's short message on failure with an error, and it
                // stays empty on failure without one.
                if (e.HasExecuted && resolution != null)
                {
                    if (resolution.Success)
                    {
                        resolutionResult = resolution.SuccessMessage;
                    }
                    else if (resolution.Error != null)
                    {
                        resolutionResult = resolution.Error.ShortMessage;
                    }
                }

                // The ignored flag is true only when the selected resolution is the ignore
                // resolution, and success is false when no resolution was selected.
                DeploymentProblemProgressEventArgs args =
                    new DeploymentProblemProgressEventArgs(new DeploymentProblems.DeploymentProblemInfo(e.Problem), e.HasExecuted, resolution is DeploymentResolutions.DeploymentResolutionIgnore,
                        resolution?.Success == true, resolutionResult, percentComplete);

                OnProblemProgress(args);
            }
        }

        private void ProblemResolver_Completed(object sender, EventArgs e)
        {
            bool isDisposed = false;
            bool hadErrors = false;

            // isDisposed is true only while a resolver is set and not disposed.
            lock (_lock)
            {
                isDisposed = _problemResolver?.IsDisposed == false;
                // HadErrors is read only while the resolver is alive, so an event from a resolver
                // already released is dropped.
                hadErrors = isDisposed && _problemResolver.HadErrors;
            }

            if (isDisposed)
            {
                if (hadErrors)
                {
                    // On resolver errors the metadata stage is not started; the error is reported
                    // with canContinue true, whereas metadata errors use HasMoreItemsToDeploy.
                    RaiseError("Problem resolver had errors.", null, true);
                }
                else
                {
                    StartMetadataPublisher();
                }

                // The resolver is released after the next stage has been started, as with the
                // finder.
                DisposeProblemResolver();
            }
        }

        private void DisposeProblemResolver()
        {
            IProblemResolver problemResolver = null;

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                problemResolver = _problemResolver;
                _problemResolver = null;
            }

            if (problemResolver != null && !problemResolver.IsDisposed)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of problem resolver.");
                }

                problemResolver.Completed -= ProblemResolver_Completed;
                problemResolver.ProgressChanged -= ProblemResolver_ProgressChanged;
                problemResolver.Dispose();
            }
        }

        #endregion
        #region Metadata Publisher

        private void StartMetadataPublisher()
        {
            if (_isCanceled)
            {
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Starting metadata publisher.");
            }

            lock (_lock)
            {
                CurrentState = DeploymentState.MetadataPublisher;

                // Options are copied onto every deployment before the publisher starts, so the
                // interruption and play settings come from this publisher's DeploymentOptions.
                foreach (DeploymentData deploymentData in Container.DeploymentDataList)
                {
                    deploymentData.InterruptionBehavior = Options.InterruptionBehavior;
                    deploymentData.PlayContentImmediately = Options.PlayContentImmediately;
                    deploymentData.PlayContentWhen = Options.PlayContentWhen;
                }

                if (_metadataPublisher == null)
                {
                    _metadataPublisher = new MetadataPublisher(Container);
                }

                _metadataPublisher.Completed += MetadataPublisher_Completed;
                _metadataPublisher.ProgressChanged += MetadataPublisher_ProgressChanged;
                _metadataPublisher.FileUploadProgress += MetadataPublisher_FileUploadProgress;
            }

            RaiseProgress(DeploymentProgressEvent.StateChanged);

            _metadataPublisher.Start();
        }

        private void MetadataPublisher_ProgressChanged(object sender, MetadataPublisherProgressEventArgs e)
        {
            bool isDisposed = false;

            lock (_lock)
            {
                // Events with a null Deployment are dropped here, so the else branch below runs
                // only for a deployment whose Data is null.
                isDisposed = _metadataPublisher?.IsDisposed == false && e.Deployment != null;
            }

            // Called on a background thread as each deployment is executed (writing the DB values).
            if (isDisposed)
            {
                // If non-null this deployment was complete.
                if (e.Deployment?.Data != null)
                {
                    Machine machine = e.Deployment.Data.FindMachine();

                    // When exporting, the content must be downloaded before the content is queued, that's done below in StartExporter, but this notification needs to occur first.
                    if (machine != null && (!IsExporting || e.Deployment.Error != null))
                    {
                        // When exporting, only failures are reported here; the successful
                        // completion is reported once by Exporter_Completed for ExportMachine.
                        OnDeploymentComplete(new DeploymentCompleteEventArgs(machine, e.Deployment.Error));
                    }
                }
                else
                {
                    RaiseProgress(DeploymentProgressEvent.Executing);
                }
            }
        }

        private void MetadataPublisher_Completed(object sender, EventArgs e)
        {
            bool isDisposed = false;
            bool hadErrors = false;

            lock (_lock)
            {
                isDisposed = _metadataPublisher?.IsDisposed == false;
                // As in the resolver handler, HadErrors is read only while the publisher is set
                // and not disposed.
                hadErrors = isDisposed && _metadataPublisher.HadErrors;
            }

            if (isDisposed)
            {
                if (hadErrors)
                {
                    // canContinue follows HasMoreItemsToDeploy, and neither the exporter nor
                    // Completed runs after metadata errors.
                    RaiseError("There were errors publishing the meta data.", null, HasMoreItemsToDeploy);
                }
                else if (IsExporting)
                {
                    StartExporter();
                }
                else
                {
                    // Ended is set before Completed fires, so a subscriber reading CurrentState in
                    // its handler sees the final state.
                    CurrentState = DeploymentState.Ended;
                    // we need to be sure the file(s) are indexed before this signal is release, try to have faith in the database.
                    OnCompleted(EventArgs.Empty);
                }

                // Released only after the exporter or Completed has been triggered.
                DisposeMetadataPublisher();
            }
        }

        private void MetadataPublisher_FileUploadProgress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            bool isDisposed = false;

            lock (_lock)
            {
                isDisposed = _metadataPublisher?.IsDisposed == false;
            }

            if (isDisposed)
            {
                DeploymentFileTransferProgressEventArgs args = new DeploymentFileTransferProgressEventArgs(e, false);
                OnFileTransferProgress(args);
            }
        }

        private void DisposeMetadataPublisher()
        {
            IMetadataPublisher metadataPublisher = null;

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                metadataPublisher = _metadataPublisher;
                _metadataPublisher = null;
            }

            if (metadataPublisher != null && !metadataPublisher.IsDisposed)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of metadata publisher.");
                }

                metadataPublisher.Completed -= MetadataPublisher_Completed;
                metadataPublisher.ProgressChanged -= MetadataPublisher_ProgressChanged;
                metadataPublisher.FileUploadProgress -= MetadataPublisher_FileUploadProgress;
                metadataPublisher.Dispose();
            }
        }

        #endregion

        #region Exporter

        /// <summary>
        /// Export needs both the container flag and a non-blank ExportFilePath; with a blank path,
        /// the deployment ends after the metadata stage even when the container is marked for
        /// export.
        /// </summary>
        private bool IsExporting
        {
            get { return Container.IsExporting && !string.IsNullOrWhiteSpace(Options.ExportFilePath); }
        }

        private Machine ExportMachine
        {
            // Uses the machine of the first deployment only, so exporting needs at least one entry
            // in DeploymentDataList; any later entries are not used here.
            get { return Container.DeploymentDataList[0].FindMachine(); }
        }

        private void StartExporter()
        {
            if (_isCanceled)
            {
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Starting exporter.");
            }

            lock (_lock)
            {
                CurrentState = DeploymentState.Export;

                if (_exporter == null)
                {
                    // Built from ExportMachine, the shared options and the container's Mode;
                    // unlike the other stages, no exporter can be passed in through the
                    // constructor.
                    _exporter = new DeploymentExporter(ExportMachine, Options, Container.Mode);
                }

                _exporter.Completed += Exporter_Completed;
                _exporter.Progress += Exporter_Progress;
                _exporter.FileTransferProgress += Exporter_FileTransferProgress;
                _exporter.Error += Exporter_Error;
            }

            RaiseProgress(DeploymentProgressEvent.StateChanged);

            _exporter.Start();
        }

        /// <summary>
        /// The order is DeploymentComplete for the export machine, then Ended, then Completed, then
        /// detaching the exporter. These events are not gated by the cancel and dispose checks that
        /// RaiseProgress applies.
        /// </summary>
        private void Exporter_Completed(object sender, EventArgs e)
        {
            OnDeploymentComplete(new DeploymentCompleteEventArgs(ExportMachine, null));
            CurrentState = DeploymentState.Ended; // Exporter doesn't need the deployment state, but at least wants to check it.
            OnCompleted(EventArgs.Empty);
            DisposeExporter();
        }

        /// <summary>
        /// Exporter progress and transfer events are forwarded as is, without the try/catch that
        /// RaiseProgress wraps around subscribers.
        /// </summary>
        private void Exporter_Progress(object sender, DeploymentProgressEventArgs e)
        {
            OnProgress(e);
        }

        private void Exporter_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
        {
            OnFileTransferProgress(e);
        }

        private void Exporter_Error(object sender, DeploymentErrorEventArgs e)
        {
            // The exporter's message fills both arguments of DeploymentError, and
            // DeploymentComplete is raised before the Error event, so subscribers see the failed
            // machine first.
            OnDeploymentComplete(new DeploymentCompleteEventArgs(ExportMachine, new DeploymentError(e.Message, e.Message)));
            OnError(e);
        }

        /// <summary>
        /// Clears _exporter under the lock and detaches the four handlers attached in
        /// StartExporter.
        /// </summary>
        private void DisposeExporter()
        {
            DeploymentExporter exporter = null;

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                exporter = _exporter;
                _exporter = null;
            }

            if (exporter != null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Disposing of exporter.");
                }

                exporter.Completed -= Exporter_Completed;
                exporter.Progress -= Exporter_Progress;
                exporter.FileTransferProgress -= Exporter_FileTransferProgress;
                exporter.Error -= Exporter_Error;
            }
        }

        #endregion
        #region Progress/Error/Completion/Problems Events

        /// <summary>
        /// Suppressed once disposed or cancelled; the event carries CurrentState so subscribers can
        /// tell which stage a StateChanged or Executing event belongs to.
        /// </summary>
        private void RaiseProgress(DeploymentProgressEvent statusEvent, Machine statusItem = null, string statusSubItem = null)
        {
            if (IsDisposed || _isCanceled)
            {
                return;
            }

            DeploymentProgressEventArgs args = new DeploymentProgressEventArgs(statusEvent, CurrentState, statusItem, statusSubItem);

            // An exception thrown by a subscriber is logged and swallowed, so it cannot escape
            // into a stage's Start method or event handler and stall the chain.
            try
            {
                OnProgress(args);
            }
            catch (Exception error)
            {
                // Don't do anything more than just log it.
                Logging.Logger.Warn("Unexpected error during OnProgress callback.", error);
            }
        }

        public event EventHandler<DeploymentProgressEventArgs> Progress;

        private void OnProgress(DeploymentProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        private void RaiseError(string message, Exception error, bool canContinue)
        {
            DeploymentErrorEventArgs args = null;

            // Args are built under _lock so CurrentState and the cancel check agree, and the event
            // is raised after the lock is released so subscribers run without holding it.
            lock (_lock)
            {
                if (IsDisposed || _isCanceled)
                {
                    return;
                }

                args = new DeploymentErrorEventArgs(message, error, CurrentState, canContinue);
            }

            try
            {
                OnError(args);
            }
            catch (Exception err)
            {
                // Don't do anything more than just log it.
                Logging.Logger.Warn("Unexpected error during OnError callback.", err);
            }
        }

        public event EventHandler<DeploymentErrorEventArgs> Error;

        private void OnError(DeploymentErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        public event EventHandler<DeploymentProblemProgressEventArgs> ProblemProgress;

        private void OnProblemProgress(DeploymentProblemProgressEventArgs e)
        {
            ProblemProgress?.Invoke(this, e);
        }

        public event EventHandler<DeploymentFileTransferProgressEventArgs> FileTransferProgress;

        private void OnFileTransferProgress(DeploymentFileTransferProgressEventArgs e)
        {
            FileTransferProgress?.Invoke(this, e);
        }

        public event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;

        private void OnDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            DeploymentComplete?.Invoke(this, e);
        }

        public event EventHandler Completed;

        private void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        private void RaiseProblemsFound(IEnumerable<DeploymentProblems.DeploymentProblem> problems, bool userInterventionRequired, bool fatalError)
        {
            DeploymentProblemsFoundEventArgs args = null;

            lock (_lock)
            {
                if (IsDisposed || _isCanceled)
                {
                    return;
                }

                // The projection is deferred over the list passed in, which is always a new list
                // made in ProblemFinder_Completed, so later changes to _problems do not appear in
                // it.
                IEnumerable<DeploymentProblems.DeploymentProblemInfo> infos = problems.Select(s => new DeploymentProblems.DeploymentProblemInfo(s));
                args = new DeploymentProblemsFoundEventArgs(infos, userInterventionRequired, fatalError);
            }

            try
            {
                OnProblemsFound(args);
            }
            catch (Exception err)
            {
                // Don't do anything more than just log it.
                Logging.Logger.Warn("Unexpected error during OnProblemsFound callback.", err);
            }
        }

        public event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;

        private void OnProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            ProblemsFound?.Invoke(this, e);
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Linear search using Equals; returns the stored instance rather than the argument, and
        /// null when there is no match or _problems is empty.
        /// </summary>
        private DeploymentProblems.DeploymentProblem FindProblem(DeploymentProblems.DeploymentProblem problem)
        {
            foreach (DeploymentProblems.DeploymentProblem p in _problems)
            {
                if (p.Equals(problem))
                {
                    return p;
                }
            }

            return null;
        }

        #endregion

        #region IDisposable, Finalize and Dispose members

        /// <summary>
        /// The finalizer runs the same teardown as Dispose, detaching and disposing whichever stage
        /// components are still held.
        /// </summary>
        ~PushDeploymentPublisher()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs explicit cleanup of resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets/Sets the value telling if this instance's members have been disposed.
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
            // The public setter changes the flag directly; setting it true makes the Dispose
            // helpers and Dispose(bool) return without touching the stage components.
            set
            {
                lock (_lock)
                {
                    _isDisposed = value;
                }
            }
        }

        /// <summary>
        /// Handles the actual dispose/finalize logic.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Disposing PushDeploymentPublisher.");
            }

            // A second call returns here, so the stages are torn down only once.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
            }

            // Each helper returns early once _isDisposed is true, so the flag is set only after
            // all four have run.
            DisposeProblemFinder();
            DisposeProblemResolver();
            DisposeMetadataPublisher();
            DisposeExporter();

            lock (_lock)
            {
                _isDisposed = true;
            }
        }

        #endregion
        #region Private fields

        /// <summary>
        /// Set only by Cancel and never cleared; each Start method and each Raise method check it.
        /// </summary>
        private bool _isCanceled = false;

        private IProblemFinder _problemFinder = null;

        private IProblemResolver _problemResolver = null;

        private IMetadataPublisher _metadataPublisher = null;

        private DeploymentExporter _exporter = null;

        private bool _isDisposed = false;

        /// <summary>
        /// Moves from NotStarted through ProblemFinder, ProblemResolver and MetadataPublisher, then
        /// to Export when exporting, and finally to Ended.
        /// </summary>
        private DeploymentState _state = DeploymentState.NotStarted;

        /// <summary>
        /// Set in ProblemFinder_Completed, and only when user intervention was required.
        /// </summary>
        private bool _behaviorCanBePersisted = false;

        private bool _persistBehavior = false;

        /// <summary>
        /// Guards _state, the disposed and persistence flags, the stage component fields, and
        /// _problems during SetResolutions and the finder merge.
        /// </summary>
        private readonly object _lock = new object();

        #endregion
        #region Properties

        /// <summary>
        /// Window handle given to the problem finder before it starts.
        /// </summary>
        private IntPtr Handle { get; }

        private IDataLookupHelper DataHelper { get; }

        /// <summary>
        /// Used only as the canContinue value for metadata publishing errors.
        /// </summary>
        private bool HasMoreItemsToDeploy { get; }

        private DeploymentContainer Container { get; }

        private DeploymentOptions Options { get; }

        #endregion
    }
}
