/*
 * Runs a background pass over each deployment data entry in the container. For every entry, it
 * lets that entry's problem factory resolve its queued resolutions. It then writes the data to
 * NewDeployment.xml in the machine's new-deployment folder, unless the factory reports an
 * unconfigured machine or a skip, the run was cancelled, or an error has been seen so far. Start
 * creates and runs the worker once, and Cancel sets a flag that is also handed to the factories by
 * reference. Worker progress is relayed as ProgressChanged and factory upload progress as
 * FileUploadProgress, and Completed fires only when the run was not cancelled.
 */
using System;
using System.ComponentModel;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;

namespace ZalvaTro.Deploy
{
    public class MetadataPublisher : IMetadataPublisher, IDisposable
    {
        private readonly DeploymentContainer _deploymentContainer;
        private BackgroundWorker? _worker;
        private int _percentProgress;
        /// <summary>
        /// Set by Cancel and passed by ref into ResolveQueuedResolutions, so the factory sees a
        /// cancel made after that call began; it also stops Start from running again.
        /// </summary>
        private bool _isCanceled;
        private bool _isDisposed;

        public MetadataPublisher(DeploymentContainer deploymentContainer)
        {
            _deploymentContainer = deploymentContainer;
        }

        public event EventHandler<MetadataPublisherProgressEventArgs>? ProgressChanged;

        protected virtual void OnProgressChanged(MetadataPublisherProgressEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        public event EventHandler<DynamicUrlDownloaderProgressEventArgs>? FileUploadProgress;

        protected virtual void OnFileUploadProgress(DynamicUrlDownloaderProgressEventArgs e)
        {
            FileUploadProgress?.Invoke(this, e);
        }

        private void DeploymentDataWorker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
        {
            // Reports that arrive after cancellation are dropped. The first report for each entry
            // carries no user state, so Deployment is null in those args.
            if (((BackgroundWorker)sender!).CancellationPending)
                return;

            var args = new MetadataPublisherProgressEventArgs((Deployment)e.UserState!, e.ProgressPercentage);

            OnProgressChanged(args);
        }

        public bool HadErrors { get; private set; }

        public event EventHandler? Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        public void Start()
        {
            // Runs at most once per instance: a second call, or a call after Cancel, does nothing.
            if (_worker != null || _isCanceled)
                return;

            _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _worker.DoWork += DeploymentDataWorker_DoWork;
            _worker.ProgressChanged += DeploymentDataWorker_ProgressChanged;
            _worker.RunWorkerCompleted += DeploymentDataWorker_RunWorkerCompleted;
            _worker.RunWorkerAsync();
        }

        public void Cancel()
        {
            // Ignored before Start, after Dispose, or when the publisher is already cancelled.
            if (IsDisposed || _worker == null || _isCanceled)
                return;
            _isCanceled = true;
            _worker.CancelAsync();
        }

        private void DeploymentDataWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender!;

            for (int i = 0; i < _deploymentContainer.DeploymentDataList.Count; i++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // Integer percent of entries finished before this one: with 4 entries, i = 0..3
                // gives 0, 25, 50 and 75, so 100 is never reported here.
                _percentProgress = 100 * i / _deploymentContainer.DeploymentDataList.Count;
                worker.ReportProgress(_percentProgress);

                var deploymentData = _deploymentContainer.DeploymentDataList[i];
                var factory = _deploymentContainer.Factories[deploymentData];

                var depl = new Deployment
                    {
                        Data = deploymentData
                    };

                // The handler is detached in finally, so a resolution that throws does not leave
                // this publisher subscribed to the factory.
                try
                {
                    factory.FileUploadProgress += Factory_FileUploadProgress;
                    factory.ResolveQueuedResolutions(depl, ref _isCanceled);
                }
                finally
                {
                    factory.FileUploadProgress -= Factory_FileUploadProgress;
                }

                // HadErrors is sticky: once any entry records an error, every later entry is still
                // resolved but is not pushed.
                HadErrors |= depl.Error != null;

                if (factory.HasMachineNotConfiguredError || factory.SkipDeploymentToMachine || _isCanceled || HadErrors)
                    continue;

                MachineDeploymentType? originalDeploymentType = null;

                if (_deploymentContainer.OriginalDeploymentTypes != null)
                    originalDeploymentType = _deploymentContainer.OriginalDeploymentTypes[i];

                var error = Push(originalDeploymentType, depl);

                HadErrors |= (error != null);

                // This second report carries the deployment, so listeners receive it in
                // ProgressChanged.
                worker.ReportProgress(_percentProgress, depl);
            }
        }

        /// <summary>
        /// Serializes the deployment data to NewDeployment.xml under the machine's new-deployment
        /// path, first restoring the machine's deployment type when one is given. Any exception is
        /// logged and returned as a DeploymentError instead of being thrown.
        /// </summary>
        private DeploymentError? Push(MachineDeploymentType? originalDeploymentType, Deployment depl)
        {
            DeploymentError? error = null;

            try
            {
                var machineData = depl.Data;
                var machine = machineData.FindMachine();
                var deploymentFile = Path.Combine(Deployment.NewDeploymentPath(machine), "NewDeployment.xml");
                if (originalDeploymentType != null)
                    machineData.FindMachine().DeploymentType = originalDeploymentType.Value;

                var serializer = new XmlSerializer<DeploymentData>();
                serializer.ToFile(machineData, deploymentFile);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while deploying.", ex);

                error = new DeploymentError(ex.Message, ex.ToString());
            }

            return error;
        }

        private void Factory_FileUploadProgress(object? sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            OnFileUploadProgress(e);
        }

        private void DeploymentDataWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run ends without raising Completed.
            if (e.Cancelled)
                return;

            OnCompleted(EventArgs.Empty);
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
