/*
 * Holds the deployment targets of one run and downloads the content they share into a temporary
 * directory. The constructor filters out duplicate targets and builds a DeploymentProblemFactory
 * for each kept target. Downloads are keyed by resolved URL. The first caller for a URL writes the
 * file, while later callers wait on that URL's handle and reuse its path. Dispose marks the
 * container as disposed, which stops any copy in progress at its next chunk. It then waits briefly
 * for that copy and deletes the temporary directory, falling back to deleting single files.
 */
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Download.Layers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZalvaTro.Deploy
{
    public class DeploymentContainer : IDisposable
    {
        #region Constructs and Destructors

        /// <summary>
        /// Leaves DownloadService and LayerFactory null and both collections empty.
        /// </summary>
        public DeploymentContainer()
        {
        }

        public DeploymentContainer(
            IEnumerable<DeploymentData> deploymentDataList,
            MachineDeploymentType[] originalDeploymentTypes,
            IDownloadService downloadService,
            IDictionary<string, Tuple<string, string>> credentialsMap,
            DeploymentMode mode,
            ContentManager.Services.IUnsupportedContentChecker contentChecker)
        {
            DownloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            // The exception names LayerFactory, but the null value being checked is the download
            // context's layer factory.
            LayerFactory = downloadService.DownloadContext.LayerFactory ?? throw new ArgumentNullException(nameof(LayerFactory));
            // Mode must be set before the loop, because IsExporting reads it when each problem
            // factory is built.
            Mode = mode;
            if (deploymentDataList != null)
            {
                foreach (DeploymentData deploymentData in deploymentDataList)
                {
                    // Each target is compared only with those already accepted, so of two
                    // duplicates the first one wins and the later one gets no factory.
                    if (ShouldAddDeploymentTarget(deploymentData))
                    {
                        DeploymentDataList.Add(deploymentData);
                        _factories[deploymentData] = new DeploymentProblemFactory(deploymentData, credentialsMap, IsExporting, contentChecker);
                    }
                }
            }
            OriginalDeploymentTypes = originalDeploymentTypes;
        }

        /// <summary>
        /// Runs the same cleanup as Dispose, deleting the temporary download directory if Dispose
        /// was never called.
        /// </summary>
        ~DeploymentContainer()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        internal IDownloadService DownloadService { get; }
        public DeploymentMode Mode { get; }

        public ILayerFactory LayerFactory { get; set; }

        public IList<DeploymentData> DeploymentDataList { get; } = new List<DeploymentData>();

        /// <summary>
        /// True for the four export modes and false for every other mode.
        /// </summary>
        public bool IsExporting => Mode == DeploymentMode.Export || Mode == DeploymentMode.ExportApp || Mode == DeploymentMode.ExportCloudApp || Mode == DeploymentMode.ExportConfigurableCloudApp;

        public MachineDeploymentType[] OriginalDeploymentTypes { get; }

        #endregion

        #region Dispose Value

        /// <summary>
        /// One entry per downloaded URL, holding a handle that is set when the first download of
        /// that URL ends, plus its local path; read and written under _lock.
        /// </summary>
        private readonly IDictionary<DynamicUrl, Tuple<EventWaitHandle, string>> _downloadedFiles = new Dictionary<DynamicUrl, Tuple<EventWaitHandle, string>>();
        private readonly object _lock = new object();

        private readonly Dictionary<DeploymentData, DeploymentProblemFactory> _factories = new Dictionary<DeploymentData, DeploymentProblemFactory>();

        public IDictionary<DeploymentData, DeploymentProblemFactory> Factories
        {
            get { return _factories; }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the cleanup has already run.
            GC.SuppressFinalize(this);
        }

        private bool _isDisposed;

        public bool IsDisposed
        {
            // Read under _lock because Copy polls it from download threads while Dispose sets it.
            get { lock (_lock) { return _isDisposed; } }
        }

        /// <summary>
        /// Release the resources you manage explicitly in methods *other* than
        /// your finalizer (Dispose).  This allows you to manually control when
        /// these resources are released.  Most important, this helps to
        /// prevent thread locks when the Dispose event is fired multiple times.
        ///
        /// Note: Dispose(false) can't clean up safely, but can make
        ///   non-system calls if not triggered from GC.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Idempotency check.
            EventWaitHandle watcher = null;
            // Setting the flag under the lock makes a second Dispose return here, and lets a
            // running Copy see the flag and stop at its next chunk.
            lock (_lock)
            {
                if (_isDisposed) return;
                watcher = _downloadEvent;
                _isDisposed = true;
            }

            // Delete the local files
            if (_downloadDir != null)
            {
                // Wait for download to finish, if any in progress.
                watcher?.WaitOne(1000);

                // Files are deleted one by one only if the recursive directory delete throws; each
                // failure is logged and the rest are still tried.
                bool errorOccurred = false;

                try
                {
                    if (Directory.Exists(_downloadDir))
                    {
                        Directory.Delete(_downloadDir, true);
                    }
                }
                catch (Exception e)
                {
                    errorOccurred = true;
                    Logging.Logger.Warn("Error while deleting downloaded local files from temporary directory at \"" + _downloadDir + "\".", e);
                }

                if (errorOccurred)
                {
                    foreach (var filePair in _downloadedFiles.Values)
                    {
                        string filePath = filePair.Item2;
                        try
                        {
                            if (filePath != null && File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Warn("Unable to delete file at \"" + filePath + "\".", e);
                        }
                    }
                }
            }
        }
        #endregion

        #region Download

        /// <summary>
        /// Created by the first AddFileToDownload; while null, nothing was downloaded and Dispose
        /// skips deletion.
        /// </summary>
        private string _downloadDir;
        /// <summary>
        /// Each Copy replaces this handle, so it refers only to the most recent copy, which Dispose
        /// waits on for up to one second.
        /// </summary>
        private EventWaitHandle _downloadEvent;

        public event EventHandler<DynamicUrlDownloaderProgressEventArgs> FileDownloadProgress;

        protected virtual void OnFileDownloadProgress(DynamicUrlDownloaderProgressEventArgs e)
        {
            FileDownloadProgress?.Invoke(this, e);
        }

        public virtual string DownloadToLocalFile(ILevel source, DynamicUrl location, IPlayerContext context,
            DeploymentData deploymentData, PathIterator pathIterator, out DeploymentProblem dp)
        {
            // Returns null when the download fails, in which case dp describes the problem.
            return DownloadToLocalFile(source, location, context, deploymentData, pathIterator, false, null, null, out dp)?.LocalPath;
        }

        public virtual DownloadResult DownloadToLocalFile(ILevel source, DynamicUrl location, IPlayerContext context,
            DeploymentData deploymentData, PathIterator pathIterator, bool forRemoteDeploy, DateTime? ifModifiedSince,
            string ifNoneMatch, out DeploymentProblem dp)
        {
            DownloadResult retval = null;

            // Fails early, without a network call, when the location cannot be downloaded in this
            // context.
            if (!DynamicUrlUtil.CanDownload(location, context))
            {
                Logging.Logger.Error("Unable to download content from location \"" + location + "\".");
                dp = new DeploymentProblemNotDownloadable(deploymentData, source, location, pathIterator, context,
                    forRemoteDeploy);
                return retval;
            }
            DynamicUrl url2Download = DynamicUrlUtil.GetResolved(location, context);

            // Stays empty when the server reports not modified, so the returned result then has an
            // empty LocalPath.
            var filepath = string.Empty;
            try
            {
                // The conditional values are passed to the downloader so that an unchanged
                // resource can come back as NotModified without a stream.
                using (DynamicUrlDownloader downloader = new DynamicUrlDownloader(url2Download, context, DownloadService)
                {
                    IfModifiedSince = ifModifiedSince,
                    IfNoneMatch = ifNoneMatch
                })
                {
                    Logging.Logger.DebugFormat("Starting download of {0}", url2Download);
                    DynamicUrlDownloadResult downloadResult = downloader.Execute();
                    var inputStream = downloadResult.Stream;
                    if (!downloadResult.NotModified)
                    {
                        if (inputStream == null)
                        {
                            throw new Exception("Did not receive a valid download stream.");
                        }

                        // A false result means this call claimed the URL and must write the file;
                        // a true result means another call already wrote it, and its path is
                        // reused without copying.
                        if (!AddFileToDownload(downloadResult, out filepath))
                        {
                            long streamLength = downloadResult.ContentLength();

                            try
                            {
                                // The stream is read to its end, and the length is used only in
                                // the progress events.
                                Copy(inputStream, filepath, streamLength);
                            }
                            finally
                            {
                                // Signals even if the copy stopped early because of disposal or
                                // threw, so later callers for the same URL are released.
                                lock (_lock) _downloadedFiles[downloader.DynamicUrl].Item1.Set();
                            }
                        }
                    }

                    retval = new DownloadResult(filepath, downloadResult.ETag, downloadResult.LastModifiedDate,
                        downloadResult.NotModified);
                    Logging.Logger.DebugFormat("Completed download of {0}, notModified = {1}", url2Download,
                        downloadResult.NotModified);
                }
            }
            catch (Exception e)
            {
                // Every failure, including a missing stream, is turned into a
                // DeploymentProblemNotDownloadable instead of being thrown to the caller.
                Logging.Logger.Error("Error while downloading file for deployment using location \"" + location + "\" and local file \"" + filepath + "\".", e);
                dp = new DeploymentProblemNotDownloadable(deploymentData, source, location, pathIterator, context, forRemoteDeploy);
                return retval;
            }

            dp = null;
            return retval;
        }

        /// <summary>
        /// Does nothing once disposed; otherwise creates or truncates the file and copies in 64 KiB
        /// chunks, raising progress with a running total, e.g. a 150,000-byte stream read in full
        /// chunks reports 65,536, then 131,072, then 150,000.
        /// </summary>
        private void Copy(Stream inputStream, string outputFile, long contentLength)
        {
            if (!IsDisposed)
            {
                using (FileStream fileStream = new FileStream(outputFile, System.IO.FileMode.Create))
                {
                    _downloadEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                    byte[] buffer = new byte[65536];
                    long byteCount = 0;
                    int num;
                    while ((num = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Disposal is checked after each read, so the copy stops within one chunk
                        // and leaves a partial file for Dispose to delete.
                        if (IsDisposed)
                        {
                            break;
                        }
                        byteCount += num;
                        fileStream.Write(buffer, 0, num);
                        string uri = Path.GetFileName(outputFile);
                        OnFileDownloadProgress(new DynamicUrlDownloaderProgressEventArgs(byteCount, contentLength, uri));
                    }
                }
                // Set after the file stream is closed, so a Dispose waiting on it can delete the
                // file.
                _downloadEvent.Set();
            }
        }

        /// <summary>
        /// The directory is created and the URL is claimed under one lock, so two callers for the
        /// same URL cannot both decide to write it.
        /// </summary>
        private bool AddFileToDownload(DynamicUrlDownloadResult downloadResult, out string localFilePath)
        {
            DynamicUrl downloadUrl = downloadResult.DynamicUrl;
            Tuple<EventWaitHandle, string> download = null;
            lock (_lock)
            {
                if (_downloadDir == null)
                {
                    // The random name gives each container its own directory under the shared
                    // download folder.
                    _downloadDir = Path.Combine(ContentManager.Util.Paths.LocalDownloadDir, Path.GetRandomFileName());
                    Directory.CreateDirectory(_downloadDir);
                }
                if (!_downloadedFiles.TryGetValue(downloadUrl, out download))
                {
                    // The entry is added before any bytes are written, so concurrent callers find
                    // it and wait instead of downloading again.
                    localFilePath = Path.Combine(_downloadDir, downloadResult.LocalFileName(_downloadDir));
                    _downloadedFiles[downloadUrl] = new Tuple<EventWaitHandle, string>(new EventWaitHandle(false, EventResetMode.ManualReset), localFilePath);
                    return false;
                }
            }

            EventWaitHandle watcher = download.Item1;
            localFilePath = download.Item2;
            // Waits with no timeout until the claiming call sets the handle in its finally block.
            watcher.WaitOne();

            return true;
        }

        /// <summary>
        /// Returns false for a target without a machine, or for one whose machine clashes with an
        /// earlier accepted target of the same deployment type; the loop stops at the first clash
        /// and logs it.
        /// </summary>
        private bool ShouldAddDeploymentTarget(DeploymentData deploymentData)
        {
            bool addTarget = false;

            Machine machine = deploymentData.FindMachine();
            if (machine != null)
            {
                addTarget = true;
                MachineDeploymentType type = machine.DeploymentType;
                foreach (var prevDeploymentData in DeploymentDataList)
                {
                    Machine prevMachine = prevDeploymentData.FindMachine();
                    if (prevMachine != null && type == prevMachine.DeploymentType)
                    {
                        // The comparison ignores case, so "PLAYER1" and "player1" count as the
                        // same computer, e.g. a second Lan machine with that name is skipped.
                        bool existingComputerName = String.Equals(machine.ComputerName, prevMachine.ComputerName, StringComparison.CurrentCultureIgnoreCase);
                        switch (type)
                        {
                            // Two Custom machines named "A" with paths X and Y are both kept; with
                            // the same path, the second one is dropped.
                            case MachineDeploymentType.Custom:
                                // OK to deploy to multiple machines having the same computer name and deployment type so long as they have different local computer paths
                                addTarget &= !existingComputerName || machine.CustomDeploymentPath != prevMachine.CustomDeploymentPath;
                                break;
                            case MachineDeploymentType.Local:
                                // Only allow one local machine to be deployed per computer
                                addTarget = false;
                                break;
                            case MachineDeploymentType.Lan:
                                addTarget &= !existingComputerName;
                                break;
                            // A machine with null connection properties is dropped whenever an
                            // earlier Sftp target exists; otherwise it is dropped only when both
                            // the properties and the DeploymentId match.
                            case MachineDeploymentType.Sftp:
                                // Duplicate if same host server and port # and same contentPlayer path.
                                SftpConnectionProperties connectionProperties = machine.SftpConnectionProperties;
                                addTarget &= connectionProperties != null && (!connectionProperties.Equals(prevMachine.SftpConnectionProperties) || machine.DeploymentId != prevMachine.DeploymentId);
                                break;
                            case MachineDeploymentType.Cloud:
                                // Only one of these deployment types - so if duplicate, then don't deploy again.
                                addTarget = false;
                                break;
                            // Any other deployment type allows only one target per type.
                            default:
                                addTarget = false;
                                break;
                        }
                        if (!addTarget)
                        {
                            Logging.Logger.WarnFormat("Skipping deployment of machine {0} because it has the same target as machine {1}", machine, prevMachine);
                            break;
                        }
                    }
                }
            } 

            return addTarget;
        }
        #endregion Download
    }
}
