/*
 * Publishes web signs by storing each sign's serialized deployment data through the data helper,
 * after a check pass over all signs. Publish checks each sign for deployment permission and for
 * file paths on a local drive, then either raises ProblemsFound and stops or goes straight to
 * PublishBatch. After problems are reported, a caller resumes with Continue, which publishes the
 * signs recorded by the last Publish. All events are raised synchronously on the calling thread,
 * and Cancel affects only the path scan of the current run.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.Util;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Download.LiveData;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZalvaTro.Deploy
{
    public class WebSignPublisher : IWebSignPublisher
    {
        /// <summary>
        /// Set by Publish to the signs without permission problems; signs whose only problems are
        /// local paths are still included.
        /// </summary>
        private IList<DeploymentData> _playersToPublish;

        public WebSignPublisher(IDataProviderHelper dataHelper, DeploymentOptions options, ILiveDataRetrieverFactory liveDataRetrieverFactory)
        {
            DataHelper = dataHelper;
            LiveDataRetrieverFactory = liveDataRetrieverFactory;
        }

        public void Publish(IEnumerable<DeploymentData> webSigns)
        {
            // A new cancellation source for each call means Cancel affects only the latest run.
            CancelTokenSource = new CancellationTokenSource();

            // identify players that have deployment problems
            IList<DeploymentData> playersToPublish = new List<DeploymentData>();
            List<DeploymentProblem> allDeploymentProblems = new List<DeploymentProblem>();

            // Set to true if any of the identified deployment problems require user intervention.
            bool problemsDetectedAreUserResolvable = false;

            CurrentState = DeploymentState.WebSignProblemFinder;
            RaiseProgress(DeploymentProgressEvent.StateChanged);

            foreach (DeploymentData deployData in webSigns)
            {
                Machine webSign = deployData.FindMachine();

                bool userInterventionRequired;
                // Only permission problems decide whether this sign is held back; a null machine
                // skips that check.
                IEnumerable<DeploymentProblem> machineDeploymentProblems = CheckForErrors(deployData, webSign, out userInterventionRequired);
                allDeploymentProblems.AddRange(machineDeploymentProblems);

                // Path problems are reported but never keep a sign out of playersToPublish, yet
                // any one of them marks the run as needing the user.
                IEnumerable<DeploymentProblem> fileProblems = ProcessPaths(deployData);
                allDeploymentProblems.AddRange(fileProblems);
                problemsDetectedAreUserResolvable = problemsDetectedAreUserResolvable || fileProblems.Any();

                // If no deployment problems for the current machine, then the player will get 
                // included in the "to publish" list, and will have its sign uploaded in the 
                // PublishBatch() method.
                if (!machineDeploymentProblems.Any())
                    playersToPublish.Add(deployData);
                else
                    problemsDetectedAreUserResolvable = problemsDetectedAreUserResolvable || userInterventionRequired;
            }

            // Update the object that records which players to publish if we try to continue in the PublishBatch() method.
            _playersToPublish = playersToPublish;

            // If any problems were found, notify listeners, otherwise carry on and publish the web signs.
            if (allDeploymentProblems.Any())
                RaiseProblemsFound(allDeploymentProblems, problemsDetectedAreUserResolvable, false);
            else
                PublishBatch();
        }

        private void RaiseProblemsFound(IEnumerable<DeploymentProblem> problems, bool userInterventionRequired, bool fatalError)
        {
            // Each problem is wrapped in a DeploymentProblemInfo and the event is flagged as a web
            // sign event; exceptions from handlers are logged and swallowed, so Publish returns
            // normally.
            DeploymentProblemsFoundEventArgs e = new DeploymentProblemsFoundEventArgs(problems.Select(s => new DeploymentProblemInfo(s)), userInterventionRequired, fatalError) { IsWebSign = true };
            try
            {
                OnProblemsFound(e);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected error during OnProblemsFound callback.", ex);
            }
        }

        public event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;

        private void OnProblemsFound(DeploymentProblemsFoundEventArgs e)
        {
            ProblemsFound?.Invoke(this, e);
        }

        /// <summary>
        /// Collects into a set, so problems that are equal by their own equality are kept once;
        /// returns an empty set at once if the run is cancelled.
        /// </summary>
        private IEnumerable<DeploymentProblem> ProcessPaths(DeploymentData deployData)
        {
            HashSet<DeploymentProblem> problems = new HashSet<DeploymentProblem>();

            if (CancelTokenSource.Token.IsCancellationRequested)
                return problems;

            // A fresh player context is made for each sign; the ResourcesNeeded handler removes
            // itself the first time it runs, and the removal below covers the case where it never
            // ran.
            IPlayerContext context = new PlayerContext(deployData.FindMachine(), deployData, null);
            context.ResourcesNeeded += Context_ResourcesNeeded;

            PathIterator iterator = new PathIterator();

            // The company level is walked first, then each app content feed item, using the same
            // iterator and problem set.
            Iterate(iterator, context, deployData, deployData.Company, problems);

            // Continue iterating through the content behind each app content feed item.
            foreach (Content contentFeedItem in deployData.AppContentFeedItems)
            {
                Iterate(iterator, context, deployData, contentFeedItem, problems);
            }

            context.ResourcesNeeded -= Context_ResourcesNeeded;

            return problems;
        }

        private void Iterate(PathIterator pathIterator, IPlayerContext context, DeploymentData deployData, ILevel level, ISet<DeploymentProblem> deploymentProblems)
        {
            pathIterator.IteratePathsLevel(context, level, delegate (DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) {
                // After cancellation, each remaining path returns here, so the walk finishes
                // without adding problems.
                if (CancelTokenSource.Token.IsCancellationRequested)
                    return;

                DynamicUrl resolved = DynamicUrlUtil.GetResolved(location, iterContext);

                // Folders and other non-file locations are never flagged.
                if (!DynamicUrlUtil.IsFile(resolved, iterContext))
                    return;

                // Check for local drive file paths.
                if (IO.IsOnLocalDrive(resolved.Path))
                    deploymentProblems.Add(new DeploymentProblemNotAccessible(deployData, pathIterator, iterContext, source, resolved));
            });
        }

        /// <summary>
        /// Fetches live resource values for the context only once: the handler unsubscribes itself
        /// before retrieving, and the retriever is disposed after Retrieve returns.
        /// </summary>
        private void Context_ResourcesNeeded(object sender, ResourcesNeededEventArgs e)
        {
            IPlayerContext context = (IPlayerContext)sender;
            context.ResourcesNeeded -= Context_ResourcesNeeded;
            using (ResourceVariableRetriever rvr = new ResourceVariableRetriever(e.Context, LiveDataRetrieverFactory))
            {
                e.Resources = rvr.Retrieve();
            }
        }

        /// <summary>
        /// Administrators pass without a permission check; for everyone else, CanDeploy is checked
        /// against the data helper's own copy of the machine, found by UniqueId.
        /// userInterventionRequired follows the one problem this method can add.
        /// </summary>
        private IEnumerable<DeploymentProblem> CheckForErrors(DeploymentData deployData, Machine machine, out bool userInterventionRequired)
        {
            userInterventionRequired = false;

            List<DeploymentProblem> problems = new List<DeploymentProblem>();

            // Confirm that the user has permission to deploy to the target web sign.
            if (machine != null && !DataHelper.IsAdministrator && !ContentManager.DataModel.Security.PermissionsManager.CanDeploy(DataHelper.User, DataHelper.FindMachine(machine.UniqueId), DataHelper))
            {
                DeploymentProblem problem = new DeploymentProblemInsufficientPermissions(machine);
                userInterventionRequired |= problem.IsUserInterventionRequired;
                problems.Add(problem);
            }

            return problems;
        }

        /// <summary>
        /// Also called by Continue, so it relies on _playersToPublish from the last Publish; a null
        /// or empty list still ends the run and raises Completed.
        /// </summary>
        private void PublishBatch()
        {
            IEnumerable<DeploymentData> deployDataItems = _playersToPublish;

            CurrentState = DeploymentState.WebSignProblemFinder;
            RaiseProgress(DeploymentProgressEvent.StateChanged);

            CancellationToken token = CancelTokenSource.Token;

            if (!deployDataItems.IsNullOrEmpty())
            {
                foreach (DeploymentData deployData in deployDataItems)
                {
                    Machine machine = deployData.FindMachine();

                    // Signs whose machine cannot be found are skipped silently, with no
                    // DeploymentComplete event.
                    if (machine != null)
                    {
                        // The deployment data is stored as XML text together with the helper's
                        // storage version.
                        XmlSerializer<DeploymentData> dataSer = new XmlSerializer<DeploymentData>();
                        String serializedSign = dataSer.ToString(deployData);
                        DataHelper.SetPublishedSign(machine, serializedSign, DataHelper.StorageVersion);
                        // Unlike Progress and ProblemsFound, exceptions from DeploymentComplete
                        // and Completed handlers are not caught here and reach the caller.
                        OnDeploymentComplete(new DeploymentCompleteEventArgs(machine) { IsWebSign = true});
                    }
					
                }
            }


            CurrentState = DeploymentState.Ended;
            RaiseProgress(DeploymentProgressEvent.StateChanged);
            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Handler exceptions are logged as warnings and swallowed, so a listener that throws
        /// cannot stop publishing.
        /// </summary>
        private void RaiseProgress(DeploymentProgressEvent statusEvent, Machine statusItem = null, string statusSubItem = null)
        {
            DeploymentProgressEventArgs e = new DeploymentProgressEventArgs(statusEvent, CurrentState, statusItem, statusSubItem);
            try
            {
                OnProgress(e);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected error during OnProgress callback.", ex);
            }
        }

        public event EventHandler<DeploymentProgressEventArgs> Progress;

        private void OnProgress(DeploymentProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        private readonly object _lock = new object();

        private DeploymentState _state;

        /// <summary>
        /// Read and written under _lock, so a thread polling the state sees the latest value.
        /// </summary>
        public DeploymentState CurrentState
        {
            get { lock (_lock) return _state; }
            private set { lock (_lock) _state = value; }
        }


        public event EventHandler Completed;

        private void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        public event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;

        private void OnDeploymentComplete(DeploymentCompleteEventArgs e)
        {
            DeploymentComplete?.Invoke(this, e);
        }
        
        private CancellationTokenSource CancelTokenSource { get; set; }

        /// <summary>
        /// Does nothing before the first Publish or when cancellation has already been requested.
        /// </summary>
        public void Cancel()
        {
            if (CancelTokenSource != null && !CancelTokenSource.IsCancellationRequested)
            {
                CancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Publishes the signs recorded by the last Publish without checking them for problems
        /// again.
        /// </summary>
        public void Continue()
        {
            PublishBatch();
        }


        private IDataProviderHelper DataHelper { get; }

        private ILiveDataRetrieverFactory LiveDataRetrieverFactory { get; }
    }
}
