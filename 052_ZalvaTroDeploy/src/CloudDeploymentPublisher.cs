/*
 * Publishes deployment data for a set of players to the cloud in two phases. Deploy first checks
 * every machine for known, permission, deployment-ID and inaccessible-path problems. If any are
 * found it raises ProblemsFound and stops, and ContinueDeploy later starts the upload; otherwise
 * the upload begins at once. The upload phase pops each queued DeploymentData, serialises it to
 * XML and sends it through IDeploymentClient, running at most BatchSize uploads at a time.
 * Per-machine results go out through DeploymentComplete, state changes through Progress, and
 * Completed fires after every upload has finished. The queue, the cancellation source and the
 * state are shared across these calls.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Deploy.DeploymentProblems;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Deployment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy
{
    // NOTE: this class is not thread-safe!
    public class CloudDeploymentPublisher : ICloudDeploymentPublisher
    {
        /// <summary>
        /// Deploy pushes every input item, with or without problems, and DeployMachineBatch pops
        /// them, so uploads start in reverse input order.
        /// </summary>
        private readonly Stack<DeploymentData> _machinesToDeploy = new Stack<DeploymentData>();
        /// <summary>
        /// Upper bound on uploads running at once, enforced by the semaphore in DeployMachineBatch.
        /// It is not a batch boundary, because all tasks are created together.
        /// </summary>
        private const int BatchSize = 10;
        private DeploymentState _state;
        /// <summary>
        /// Guards only _state; the stack and the token source are used without it.
        /// </summary>
        private readonly object _lock = new object();
        public CloudDeploymentPublisher(IDataLookupHelper dataHelper, DeploymentOptions options, ILiveDataRetrieverFactory liveDataRetrieverFactory)
            : this(dataHelper, options, liveDataRetrieverFactory, null)
        {
        }

        /// <summary>
        /// When no client is passed, one is built from the options' base URL, access token
        /// container and company id.
        /// </summary>
        public CloudDeploymentPublisher(IDataLookupHelper dataHelper, DeploymentOptions options, ILiveDataRetrieverFactory liveDataRetrieverFactory, IDeploymentClient deploymentClient)
        {
            DataHelper = dataHelper;
            CloudClient = deploymentClient ?? CloudClientFactory.CreateDeploymentClient(options.ZalvatroCloudBaseUrl, options.AccessTokenContainer, options.ZalvatroCompanyId);
            LiveDataRetrieverFactory = liveDataRetrieverFactory;
            WebPlayerClientUrl = options?.WebPlayerClientUrl;
            WebSigns = options?.WebSigns;
        }

        private string WebPlayerClientUrl { get; }

        private IDictionary<string, WebSign> WebSigns { get; }

        /// <summary>
        /// Reads and writes go through _lock so the value can be read from other threads while
        /// uploads run.
        /// </summary>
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

        public event EventHandler Completed;

        private void OnCompleted(EventArgs e)
        {
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        public event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;

        /// <summary>
        /// Called from the upload continuations without a try/catch, so an exception from a handler
        /// faults that continuation and is then logged by the catch blocks in DeployMachineBatch.
        /// </summary>
        private void OnDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            var handler = DeploymentComplete;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Pairs the event with the state current at the time of the call. A throwing Progress
        /// handler is logged as a warning and does not stop the deployment.
        /// </summary>
        private void RaiseProgress(DeploymentProgressEvent statusEvent, Machine statusItem = null, string statusSubItem = null)
        {
            var args = new DeploymentProgressEventArgs(statusEvent, CurrentState, statusItem, statusSubItem);

            try
            {
                OnProgress(args);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnProgress callback.", ex);
            }
        }

        /// <summary>
        /// Provides deploy progress information.  The event args indicate the deploy state.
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
        /// The only caller passes false for fatalError. Each problem is wrapped in a
        /// DeploymentProblemInfo for subscribers.
        /// </summary>
        private void RaiseProblemsFound(IEnumerable<DeploymentProblem> problems, bool userInterventionRequired, bool fatalError)
        {
            var args = new DeploymentProblemsFoundEventArgs(problems.Select(s => new DeploymentProblemInfo(s)), userInterventionRequired, fatalError);

            try
            {
                OnProblemsFound(args);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error during OnProblemsFound callback.", ex);
            }
        }

        public event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;

        private void OnProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            var handler = ProblemsFound;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Does nothing before the first Deploy or when already cancelled. The token is checked
        /// during path scanning and before each upload queues, and it is passed into
        /// UploadDeployment.
        /// </summary>
        public void Cancel()
        {
            if (CancelTokenSource != null && !CancelTokenSource.IsCancellationRequested)
            {
                CancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Resumes after ProblemsFound by uploading everything left on the stack. The returned task
        /// is not kept, so the end of the run is signalled through Completed.
        /// </summary>
        public void ContinueDeploy()
        {
            DeployMachineBatch();
        }

        public void Deploy(IEnumerable<DeploymentData> deploymentDataList, IDictionary<Guid, DeploymentProblem> predeploymentProblems)
        {
            // A fresh source for each run, so a cancel from an earlier run has no effect on this
            // one; clearing the stack drops any work left over.
            CancelTokenSource = new CancellationTokenSource();
            _machinesToDeploy.Clear();

            var problems = new List<DeploymentProblem>();
            var userInterventionRequired = false;

            CurrentState = DeploymentState.CloudProblemFinder;
            RaiseProgress(DeploymentProgressEvent.StateChanged);
          
            foreach (var deployData in deploymentDataList)
            {
                var machine = deployData.FindMachine();

                var deploymentProblems = CheckForErrors(predeploymentProblems, deployData, machine, out var machineInterventionRequired);
                problems.AddRange(deploymentProblems);

                var pathErrors = ProcessPaths(deployData);
                problems.AddRange(pathErrors);
                // Any path problem sets the flag, whereas problems from CheckForErrors set it only
                // when one of them reports IsUserInterventionRequired.
                userInterventionRequired |= pathErrors.Any();

                // Machines with problems are queued too, so ContinueDeploy uploads them along with
                // the rest.
                _machinesToDeploy.Push(deployData);

                if (deploymentProblems.Any())
                {
                    userInterventionRequired |= machineInterventionRequired;
                }
            }

            // Any problem, blocking or not, stops the run here; the upload only runs once
            // ContinueDeploy is called.
            if (problems.Any())
            {
                RaiseProblemsFound(problems, userInterventionRequired, false);
            }
            else // no blocking issues
            {
                DeployMachineBatch();
            }
        }

        /// <summary>
        /// Collects at most two problems per machine. The first is a known one from
        /// predeploymentProblems, keyed by UniqueId. The second is either an
        /// insufficient-permissions problem, checked only for non-administrators, or, when
        /// permission passes, a missing-DeploymentId problem. Example: a non-admin without deploy
        /// rights and with an empty DeploymentId gets only the permissions problem. The out flag is
        /// the OR of the added problems' IsUserInterventionRequired values.
        /// </summary>
        private IEnumerable<DeploymentProblem> CheckForErrors(IDictionary<Guid, DeploymentProblem> predeploymentProblems, DeploymentData deployData, Machine machine, out bool userInterventionRequired)
        {
            userInterventionRequired = false;
            var problems = new List<DeploymentProblem>();

            // check for errors we already know about
            if (predeploymentProblems.TryGetValue(machine.UniqueId, out var problem))
            {
                problems.Add(problem);
                userInterventionRequired |= problem.IsUserInterventionRequired;

                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Adding deployment problem \"" + problem + "\" for player " + machine + ".");
                }
            }

            if (!DataHelper.IsAdministrator && !PermissionsManager.CanDeploy(DataHelper.User, DataHelper.FindMachine(machine.UniqueId), DataHelper))
            {
                problem = new DeploymentProblemInsufficientPermissions(machine);
                userInterventionRequired |= problem.IsUserInterventionRequired;
                problems.Add(problem);
            }
            else if (string.IsNullOrEmpty(machine.DeploymentId))
            {
                var msg = "No deployment ID.";
                problem = new DeploymentProblemInvalidRemoteConnection(deployData, msg, null, null, machine);
                userInterventionRequired |= problem.IsUserInterventionRequired;
                problems.Add(problem);
            }

            return problems;
        }

        /// <summary>
        /// Starts one task per queued item and lets the semaphore limit how many run at once. It
        /// awaits all continuations, then moves to Ended and raises Completed. With an empty stack
        /// it goes straight to Ended.
        /// </summary>
        private async Task DeployMachineBatch()
        {
            CurrentState = DeploymentState.CloudUpload;

            RaiseProgress(DeploymentProgressEvent.StateChanged);

            var cancelToken = CancelTokenSource.Token;
            var tasks = new List<Task>();
            var numberToDeploy = _machinesToDeploy.Count;
            // Example: with 25 queued machines, 25 tasks are created together; ten upload and the
            // other fifteen wait in WaitAsync until a slot is released.
            var semaphore = new SemaphoreSlim(BatchSize);

            for (var i = 0; i < numberToDeploy; i++)
            {
                if (_machinesToDeploy.Count == 0)
                {
                    // in case IDeploymentLauncher is re-using this object, clear out all remaining work
                    break;
                }

                var deployData = _machinesToDeploy.Pop();
                var machine = deployData.FindMachine();

                // This introduces concurrency. Do not alter machine or deployData below this line.
                var machineUploadTask = DeployMachineAsync(deployData, machine, semaphore, cancelToken).ContinueWith(task =>
                    {
                        // handle the completion of the upload (success or failure)
                        HandleIndividualUploadCompleted(task, machine);
                    });

                // Each stored task is the continuation, not the upload itself. A failed or
                // cancelled upload therefore still gives a task that completes normally, and its
                // outcome is reported by HandleIndividualUploadCompleted.
                tasks.Add(machineUploadTask);
            }


            if (tasks.Any())
            {
                try
                {
                    // Awaiting WhenAll rethrows only the first inner exception, not an
                    // AggregateException, so the first catch only sees a fault that is itself an
                    // AggregateException; the second catch logs any other fault.
                    await Task.WhenAll(tasks.ToArray());
                }
                catch (AggregateException ex)
                {
                    foreach (var innerEx in ex.InnerExceptions)
                    {
                        Logging.Logger.Error("Error in continuation task after uploading deployment to ZALVATRO Cloud.", innerEx);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error in continuation task after uploading deployment to ZALVATRO Cloud.", ex);
                }
            }
            

            // Reached only after every continuation has run, so each machine's DeploymentComplete
            // is raised before Completed.
            CurrentState = DeploymentState.Ended;
            RaiseProgress(DeploymentProgressEvent.StateChanged);
            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Turns one upload task's outcome into one DeploymentComplete. A fault logs every inner
        /// exception and uses the first one's message, a cancellation gives a fixed message, and a
        /// success passes a null error.
        /// </summary>
        private void HandleIndividualUploadCompleted(Task task, Machine m)
        {
            var aggregateException = task.Exception;
            if (aggregateException != null)
            {
                foreach (var innerEx in aggregateException.InnerExceptions)
                {
                    Logging.Logger.Error("Error while uploading deployment to ZALVATRO Cloud.", innerEx);
                }

                var errorMessage = aggregateException.InnerExceptions[0].Message;
                var deployError = new DeploymentError(errorMessage, errorMessage);
                OnDeploymentComplete(new DeploymentCompleteEventArgs(m, deployError));
            }
            else if (task.IsCanceled)
            {
                var cancelMessage = "Deployment was cancelled.";
                OnDeploymentComplete(new DeploymentCompleteEventArgs(m, new DeploymentError(cancelMessage, cancelMessage)));
            }
            else
            {
                OnDeploymentComplete(new DeploymentCompleteEventArgs(m, null));
            }
        }

        /// <summary>
        /// Checks cancellation before queueing on the semaphore. The thrown
        /// OperationCanceledException ends this async method as cancelled, which
        /// HandleIndividualUploadCompleted reports through IsCanceled.
        /// </summary>
        private async Task DeployMachineAsync(DeploymentData deployData, Machine machine, SemaphoreSlim semaphore, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                // don't queue near term work if task already cancelled
                throw new OperationCanceledException(cancelToken);
            }

            await semaphore.WaitAsync();
            try
            {
                await DeployMachine(deployData, machine, cancelToken);
            }
            finally
            {
                // Released in finally so a failed or cancelled upload still frees its slot for a
                // waiting machine.
                semaphore.Release();
            }
        }

        /// <summary>
        /// Serialises the whole DeploymentData to XML in memory and uploads it under the machine's
        /// DeploymentId and CloudFolderId, adding a web player link when one applies.
        /// </summary>
        private async Task DeployMachine(DeploymentData deployData, Machine machine, CancellationToken cancelToken)
        {
            Stream stream = new MemoryStream();
            try
            {
                var dataHelper = new XmlSerializer<DeploymentData>();
                // Set on the company object before serialising so that ToStream writes with the
                // GetHash flag.
                deployData.Company.SerializationFlags = SerializationFlags.GetHash;
                dataHelper.ToStream(deployData, stream);
                // Rewinds so the upload reads the stream from its first byte.
                stream.Seek(0, SeekOrigin.Begin);

                var request = new UploadDeploymentRequest(stream, machine.DeploymentId, machine.CloudFolderId);

                string webPlayerLink = null;
                // A link is sent only when the player URL and the web sign map are both set, a
                // sign exists for this DeploymentId, and its data is stored in the cloud;
                // otherwise UploadDeployment receives null.
                if (WebPlayerClientUrl != null && WebSigns != null && WebSigns.TryGetValue(machine.DeploymentId, out var webSign))
                {
                    // The web sign needs to be updated with a new link
                    if (webSign.DeploymentDataStorage == DeploymentDataStorage.Cloud)
                    {
                        webPlayerLink = webSign.CreateUrl(WebPlayerClientUrl);
                    }
                }

                await CloudClient.UploadDeployment(request, webPlayerLink, cancelToken);
            }
            finally
            {
                // Disposed only after the awaited upload finishes, so the stream stays open for
                // the whole transfer.
                if(stream != null) stream.Dispose();
            }
        }

        private IDataLookupHelper DataHelper { get; }

        private IDeploymentClient CloudClient { get; }

        private CancellationTokenSource CancelTokenSource { get; set; }

        private ILiveDataRetrieverFactory LiveDataRetrieverFactory { get; }

        /// <summary>
        /// Scans the company level and then each app content feed item, using one context and one
        /// iterator. Returns no problems if cancellation was requested before the scan. The HashSet
        /// drops problems that compare equal.
        /// </summary>
        private IEnumerable<DeploymentProblem> ProcessPaths(DeploymentData deployData)
        {
            var deploymentProblems = new HashSet<DeploymentProblem>();
            if (CancelTokenSource.Token.IsCancellationRequested)
            {
                return deploymentProblems;
            }

            var context = new PlayerContext(deployData.FindMachine(), deployData, null);
            // Subscribed for the length of the scan so the context can ask for resource values
            // while paths resolve.
            context.ResourcesNeeded += Context_ResourcesNeeded;
            var pathIterator = new PathIterator();
            Iterate(pathIterator, context, deployData, deployData.Company, deploymentProblems);

            foreach (var content in deployData.AppContentFeedItems)
            {
                Iterate(pathIterator, context, deployData, content, deploymentProblems);
            }

            context.ResourcesNeeded -= Context_ResourcesNeeded;

            return deploymentProblems;
        }

        private void Iterate(PathIterator pathIterator, IPlayerContext context, DeploymentData deployData, ILevel level, ISet<DeploymentProblem> deploymentProblems)
        {
            // Runs for each path found in the level. Cancellation is checked on every path, so
            // after a cancel no further problems are added.
            pathIterator.IteratePathsLevel(context, level, (DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
            {
                if (CancelTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                var resolvedLocation = DynamicUrlUtil.GetResolved(location, iterContext);

                // Ignore potential exception from DynamicUrlUtil.IsFile(DynamicUrl, IPlayerContext)
                // for symphony and flash movies on the cloud.
                if (resolvedLocation.DeploymentBehavior != DeploymentBehavior.ServerRetrieved && resolvedLocation.DeploymentBehavior != DeploymentBehavior.Locked &&
                    DynamicUrlUtil.IsFile(resolvedLocation, iterContext))
                {
                    // Raised for locations that are neither ServerRetrieved nor Locked and that
                    // IsFile treats as a file.
                    deploymentProblems.Add(new DeploymentProblemNotAccessible(deployData, pathIterator, iterContext, source, resolvedLocation));
                }
            });
        }

        /// <summary>
        /// Handles the ResourcesNeeded event of the context.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        private void Context_ResourcesNeeded(object sender, ResourcesNeededEventArgs e)
        {
            var context = (IPlayerContext)sender;
            // Unsubscribes on first use, so resources are retrieved at most once per context, even
            // though ProcessPaths also unsubscribes.
            context.ResourcesNeeded -= Context_ResourcesNeeded;

            // The retriever is disposed right after Retrieve, and the result is handed back
            // through e.Resources.
            using (var rsv = new ResourceVariableRetriever(e.Context, LiveDataRetrieverFactory))
            {
                e.Resources = rsv.Retrieve();
            }
        }
    }
}
