/*
 * Scans each deployment data entry in the container on a background worker, collects the
 * deployment problems it finds into that entry's problem factory, and exposes summary views of
 * those problems. Start clears every factory's problem list and runs the worker once, passing the
 * stored window handle as its argument. For each entry, the worker reports the machine and checks
 * it unless exporting. If no machine-not-configured problem was recorded, it then checks the
 * company and each app content feed item through a player context. Download progress from the
 * container is relayed while the scan runs, and resources requested by a context are fetched
 * through the container's download service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Deploy
{
    public class ProblemFinder : IProblemFinder, IDisposable
    {
        /// <summary>
        /// When true, the machine check is skipped and only content is checked.
        /// </summary>
        private readonly bool _exporting;
        private BackgroundWorker? _worker;
        private bool _isCanceled;
        private readonly DeploymentContainer _deploymentContainer;
        private bool _isDisposed;

        public ProblemFinder(IDataLookupHelper dataHelper, DeploymentContainer deploymentContainer, bool exporting = false)
        {
            DataHelper = dataHelper;
            _deploymentContainer = deploymentContainer;
            _exporting = exporting;
        }

        /// <summary>
        /// Returns false as soon as any problem whose source is Content fails the edit-permission
        /// check for the user. Otherwise it returns true only if at least one such Content problem
        /// has a dynamic URL, so with no Content problems the result is false.
        /// </summary>
        public bool BehaviorCanBePersisted(IDataLookupHelper dataHelper)
        {
            var containsURL = false;

            foreach (DeploymentProblemFactory factory in _deploymentContainer.Factories.Values)
            {
                foreach (DeploymentProblem problem in factory.Problems)
                {
                    if (problem.Source is Content)
                    {
                        if (!PermissionsManager.CanEditLevelProperties(dataHelper.User!, problem.Source!, dataHelper))
                        {
                            return false;
                        }
                        containsURL |= (problem.SourceDynamicUrl != null);
                    }
                }
            }

            return containsURL;
        }

        private IDataLookupHelper DataHelper { get; set; }

        /// <summary>
        /// Window handle handed to the worker as its argument and passed on to CheckMachine; its
        /// value is read when Start is called.
        /// </summary>
        public IntPtr Handle { get; set; }

        public void Start()
        {
            // Runs at most once per instance, and never after Cancel.
            if (_worker != null || _isCanceled)
                return;

            foreach (DeploymentProblemFactory factory in _deploymentContainer.Factories.Values)
                factory.Problems.Clear();

            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += ProblemFinderWorker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.RunWorkerAsync(Handle);
        }

        public void Cancel()
        {
            // Unlike Start, Cancel may be called repeatedly; it is ignored before Start or after
            // Dispose.
            if (IsDisposed || _worker == null)
                return;

            _isCanceled = true;
            _worker.CancelAsync();
        }

        private void ProblemFinderWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender!;
            // A null argument falls back to IntPtr.Zero.
            var hwnd = (IntPtr)(e.Argument ?? IntPtr.Zero);

            // Subscribed only while the scan runs; the finally block detaches it even on cancel or
            // exception.
            _deploymentContainer.FileDownloadProgress += _deploymentContainer_FileDownloadProgress;

            try
            {
                for (var i = 0; i < _deploymentContainer.DeploymentDataList.Count; i++)
                {
                    var deploymentData = _deploymentContainer.DeploymentDataList[i];

                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Percent of entries done before this one: for example, 3 entries give 0, 33
                    // and 66.
                    var percentProgress = 100 * i / _deploymentContainer.DeploymentDataList.Count;

                    // This first report passes the Machine, which the progress handler turns into
                    // a CheckingMachine event.
                    worker.ReportProgress(percentProgress, deploymentData.FindMachine());

                    CheckForProblems(worker, DataHelper, deploymentData, hwnd, percentProgress);

                    // This second report passes the DeploymentData, which the progress handler
                    // matches neither as a Machine nor as a tuple, so it raises no event.
                    worker.ReportProgress(percentProgress, deploymentData);
                }
            }
            finally
            {
                _deploymentContainer.FileDownloadProgress -= _deploymentContainer_FileDownloadProgress;
            }
        }

        private void _deploymentContainer_FileDownloadProgress(object? sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            OnFileDownloadProgress(e);
        }

        private void CheckForProblems(BackgroundWorker worker, IDataLookupHelper dataHelper, DeploymentData deploymentData, IntPtr hwnd, int percentProgress)
        {
            var factory = _deploymentContainer.Factories[deploymentData];

            // Problems are cleared again right before this entry's checks, so the list holds only
            // the findings from this run.
            factory.Problems.Clear();

            if (!_exporting)
            {
                factory.CheckMachine(dataHelper, hwnd);
            }

            // Stays true until a machine-not-configured problem is seen, and content is checked
            // only while it is true. When exporting, CheckMachine did not run, so the list is
            // empty and content is always checked.
            var problemFound = true;
            foreach (DeploymentProblem problem in factory.Problems)
            {
                if (problem is DeploymentProblemMachineNotConfigured)
                {
                    problemFound = false;
                    break;
                }
            }

            if (problemFound)
            {
                // A context is built for each entry from its machine and data; the company is
                // checked first, then each app content feed item.
                IPlayerContext context = new PlayerContext(deploymentData.FindMachine(), deploymentData, null, null);

                context.ResourcesNeeded += Context_ResourcesNeeded;

                factory.Check(context, deploymentData.Company, _deploymentContainer);

                foreach (Content appContentFeedItem in deploymentData.AppContentFeedItems)
                {
                    factory.Check(context, appContentFeedItem, _deploymentContainer);
                }
            }
        }

        /// <summary>
        /// Unsubscribes first, so each context fetches resources at most once through this handler.
        /// The retriever uses the container's download service and is disposed after Retrieve.
        /// </summary>
        private void Context_ResourcesNeeded(object? sender, ResourcesNeededEventArgs e)
        {
            ((IPlayerContext)sender!).ResourcesNeeded -= Context_ResourcesNeeded;

            using var retriever = new ResourceVariableRetriever(e.Context, _deploymentContainer.DownloadService);
            e.Resources = retriever.Retrieve();
        }

        public event EventHandler<ProblemFinderCheckingMachineEventArgs>? CheckingMachine;

        protected virtual void OnCheckingMachine(ProblemFinderCheckingMachineEventArgs e)
        {
            CheckingMachine?.Invoke(this, e);
        }

        private void _worker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
        {
            var worker = (BackgroundWorker)sender!;
            // Reports that arrive after cancellation are dropped.
            if (worker.CancellationPending)
                return;

            // A Machine state raises CheckingMachine, and a Machine/string tuple adds the content
            // name; any other state is ignored.
            if (e.UserState is Machine machine)
            {
                var args = new ProblemFinderCheckingMachineEventArgs(machine, e.ProgressPercentage);
                OnCheckingMachine(args);
            }
            else if (e.UserState is Tuple<Machine, string> machineWithContent)
            {
                var args = new ProblemFinderCheckingMachineEventArgs(machineWithContent.Item1, e.ProgressPercentage, machineWithContent.Item2);
                OnCheckingMachine(args);
            }
        }

        public bool MultiplePossibleResolutionsExist
        {
            get
            {
                // True if any factory reports multiple possible resolutions.
                var multiplePossibleResolutionsExist = false;
                foreach (DeploymentProblemFactory factory in _deploymentContainer.Factories.Values)
                {
                    if (factory.MultiplePossibleResolutionsExist)
                    {
                        multiplePossibleResolutionsExist = true;
                        break;
                    }
                }

                return multiplePossibleResolutionsExist;
            }
        }

        /// <summary>
        /// Sum of the problems across all factories; the same problem object held by two factories
        /// is counted twice.
        /// </summary>
        public int TotalProblemCount
        {
            get
            {
                int count = 0;
                foreach (DeploymentProblemFactory factory in _deploymentContainer.Factories.Values)
                {
                    count += factory.Problems.Count;
                }
                return count;
            }
        }

        public bool NoComputerConfigured
        {
            get
            {
                // True only when every factory has the machine-not-configured error; an empty set
                // of factories also yields true.
                var noComputerConfigured = true;
                foreach (DeploymentProblemFactory factory in _deploymentContainer.Factories.Values)
                {
                    if (!factory.HasMachineNotConfiguredError)
                    {
                        noComputerConfigured = false;
                        break;
                    }
                }

                return noComputerConfigured;
            }
        }

        public event EventHandler? Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        public event EventHandler<DynamicUrlDownloaderProgressEventArgs>? FileDownloadProgress;

        protected virtual void OnFileDownloadProgress(DynamicUrlDownloaderProgressEventArgs e)
        {
            FileDownloadProgress?.Invoke(this, e);
        }

        private void _worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled scan ends without raising Completed.
            if (e.Cancelled)
                return;

            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Problems of all entries in list order; each call builds a new list.
        /// </summary>
        public List<DeploymentProblem> AllProblems
        {
            get
            {
                var problems = new List<DeploymentProblem>();
                foreach (DeploymentData deploymentData in _deploymentContainer.DeploymentDataList)
                {
                    var factory = _deploymentContainer.Factories[deploymentData];
                    problems.AddRange(factory.Problems);
                }
                return problems;
            }
        }

        public List<DeploymentProblem> UnconfiguredMachineProblems
        {
            get
            {
                var problems = new List<DeploymentProblem>();
                foreach (DeploymentData deploymentData in _deploymentContainer.DeploymentDataList)
                {
                    foreach (DeploymentProblem problem in _deploymentContainer.Factories[deploymentData].Problems)
                    {
                        // A problem object is listed only once, even if it appears under several
                        // entries.
                        if ((problem is DeploymentProblemMachineNotConfigured) && (!problems.Contains(problem)))
                            problems.Add(problem);
                    }
                }

                return problems;
            }
        }

        /// <summary>
        /// Problems whose selected resolution is Ignore and whose content is missing.
        /// Not-found/not-accessible and source-directory problems always count; a source-not-found
        /// problem counts only if its destination path is null or no file exists there.
        /// </summary>
        public List<DeploymentProblem> MissingContentProblems
        {
            get
            {
                var problems = new List<DeploymentProblem>();
                foreach (DeploymentData deploymentData in _deploymentContainer.DeploymentDataList)
                {
                    foreach (DeploymentProblem problem in _deploymentContainer.Factories[deploymentData].Problems)
                    {
                        if (problem.SelectedResolution is DeploymentResolutions.DeploymentResolutionIgnore)
                        {
                            bool missingFile;

                            if (problem is DeploymentProblemNotFoundNotAccessible ||
                                problem is DeploymentProblemSourceDirectoryNotAccessible)
                            {
                                missingFile = true;
                            }
                            else if (problem is DeploymentProblemSourceNotFound problemSourceNotFound)
                            {
                                missingFile = (problemSourceNotFound.DestPath == null || !File.Exists(problemSourceNotFound.DestPath));
                            }
                            else
                            {
                                missingFile = false;
                            }

                            if (missingFile && !problems.Contains(problem))
                                problems.Add(problem);
                        }
                    }
                }

                return problems;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            // The field is cleared before cancelling, so a repeat Dispose skips the worker.
            if (_worker != null)
            {
                var worker = _worker;
                _worker = null;
                worker.CancelAsync();
                worker.Dispose();
            }
            _isDisposed = true;
        }
    }
}
