using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZALVATRO.PlayerCache;
using static Logging;

namespace ContentPlayerService
{
    /// <summary>
    /// Tracks running downloads for each channel so that no channel is downloaded twice at the same
    /// time.
    /// </summary>
    internal class ImmediateDownloadManager
    {
        private readonly DownloadService _downloadService;
        private readonly object _lock = new object();
        private readonly List<ImmediateUrlsDownloader> _downloaders = new List<ImmediateUrlsDownloader>();

        public ImmediateDownloadManager(DownloadService downloadService)
        {
            _downloadService = downloadService ??
                               throw new ArgumentNullException("downloadService");
        }

        public bool IsBusy
        {
            get { lock (_lock) return _downloaders.Any(); }
        }

        public bool IsChannelBusy(string channelId)
        {
            lock (_lock) return _downloaders.Exists(
                d => Paths.AreChannelIdsEqual(d.ChannelId, channelId));
        }

        public async Task<DeploymentReceivedEventArgs> CacheImmediateDownloadUrls(string channelId,
                                                                                  DeploymentData newData,
                                                                                  DeploymentAttributes newAttributes,
                                                                                  DynamicActivationData newActivation)
        {
            ImmediateUrlsDownloader downloader;
            // The lock is reentrant, so calling IsChannelBusy inside it is allowed. Checking and
            // adding in one lock stops two callers from starting the same channel.
            lock (_lock)
            {
                if (IsChannelBusy(channelId))
                    throw new InvalidOperationException(
                        "Channel " + channelId + " is already being downloaded.");
                downloader = new ImmediateUrlsDownloader(channelId,
                                                         newData, newAttributes, newActivation);
                _downloaders.Add(downloader);
            }
            // Removed even if Execute throws, so the channel does not stay busy.
            try
            {
                return await downloader.Execute(_downloadService);
            }
            finally
            {
                lock (_lock)
                {
                    _downloaders.Remove(downloader);
                }
            }
        }
    }

    internal class ImmediateUrlsDownloader
    {
        private readonly DeploymentData _deploymentData;
        private readonly DeploymentAttributes _deploymentAttributes;
        private readonly DynamicActivationData _activationData;

        private readonly string _localDeploymentManagerCachePath;
        private readonly string _localContentCachePath;

        /// <summary>
        /// Runs once per type and sets a shared global, so every ImageStrategy user in this process
        /// gets the dummy converter.
        /// </summary>
        static ImmediateUrlsDownloader()
        {
            // initialize image strategy to supply dummy converter
            ImageStrategy.ConverterFactory = new DummyCachedImageConverterFactory();
        }

        public string ChannelId { get; }

        public ImmediateUrlsDownloader(string channelId,
                                       DeploymentData newData, DeploymentAttributes newAttributes,
                                       DynamicActivationData newActivation)
        {
            ChannelId = channelId;
            _deploymentData = newData;
            _deploymentAttributes = newAttributes;
            _activationData = newActivation;
            _localDeploymentManagerCachePath = Paths.LocalDeploymentManagerCachePath(ChannelId);
            _localContentCachePath = Paths.LocalContentCachePath(ChannelId);
        }

        /// <summary>
        /// Fetches only missing URLs marked MustDownload and immediate, then always returns the
        /// deployment, even when some downloads failed.
        /// </summary>
        public async Task<DeploymentReceivedEventArgs> Execute(DownloadService downloadService)
        {
            // make sure dest cache directories exist
            IO.EnsureDirectoryExists(_localDeploymentManagerCachePath);

            // initiate concurrent download
            using (var sem = new SemaphoreSlim(10)) // max concurrent downloads
            {
                var tasks = new List<Task>();
                var urls = GetImmediateUrls();
                var context = new BasicContext(_deploymentData.FindMachine(), _deploymentData);
                foreach (var url in urls)
                {
                    try
                    {
                        var resolvedUrl = CachedDocumentDownload.Resolve(url, context);
                        // A file in either the deployment manager cache or the content cache
                        // counts as already present, so it is skipped.
                        if (CacheFileAlreadyExists(resolvedUrl, context))
                            continue;
                        tasks.Add(DownloadUrl(resolvedUrl, context,
                                              downloadService, sem));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(String.Format(
                            "Error initiating immediate URL download for channel {0}: {1}",
                            ChannelId,
                            url),
                                     ex);
                    }
                }

                // return when all downloads complete
                if (tasks.Any())
                {
                    var allTasks = Task.WhenAll(tasks);
                    try
                    {
                        await allTasks;
                    }
                    catch
                    {
                        var aggr = allTasks.Exception;
                        if (aggr != null)
                        {
                            foreach (var inner in aggr.Flatten().InnerExceptions)
                            {
                                Logger.Error(
                                    "Error downloading immediate URL for channel " + ChannelId + ".",
                                    inner);
                            }
                        }
                    }
                }

                // announce deployment received, even if no immediate downloads...
                return new DeploymentReceivedEventArgs
                       (ChannelId, _deploymentData, _deploymentAttributes, _activationData);
            }
        }

        private IEnumerable<DynamicUrl> GetImmediateUrls()
        {
            // The HashSet removes duplicate URLs that are found more than once in the deployment.
            var result = new HashSet<DynamicUrl>();
            var iterator = new PathIterator();
            iterator.IteratePathsDeploymentData(_deploymentData,
                                                delegate(DynamicUrl location,
                                                         IPlayerContext context,
                                                         ref String specifiedPath,
                                                         String actualPath,
                                                         Object container,
                                                         ILevel source,
                                                         Boolean processDirectories)
                                                {
                                                    if (IsImmediateUrl(location))
                                                        result.Add(location);
                                                });
            return result;
        }

        private bool IsImmediateUrl(DynamicUrl location)
        {
            return location.DeploymentBehavior == DeploymentBehavior.MustDownload
                   && location.DownloadImmediately
                   && location.CanCache();
        }

        private bool CacheFileAlreadyExists(DynamicUrl resolvedUrl, IPlayerContext context)
        {
            return CacheFileExists(resolvedUrl, context, _localDeploymentManagerCachePath)
                   || CacheFileExists(resolvedUrl, context, _localContentCachePath);
        }

        private bool CacheFileExists(DynamicUrl resolvedUrl, IPlayerContext context, string directory)
        {
            var fileName = CachedDocumentDownloadResult.GetLegacyUniqueFileName(resolvedUrl, context, directory);
            var filePath = Path.Combine(directory, fileName);
            return CacheFileExists(filePath);
        }

        private bool CacheFileExists(string filePath)
        {
            // A link file alongside the path also counts as cached.
            return File.Exists(filePath)
                   || File.Exists(filePath + DownloadService.CachedDocumentLinkExtension);
        }

        private async Task DownloadUrl(DynamicUrl resolvedUrl, IPlayerContext context,
                                       DownloadService downloadService,
                                       SemaphoreSlim semaphore)
        {
            // The slot is held only for the network fetch. Writing the permanent copy happens
            // after it is released.
            await semaphore.WaitAsync();
            CachedDocumentDownloadResult result;
            try
            {
                result = await new CachedDocumentDownload(resolvedUrl, context,
                                                          downloadService,
                                                          _localDeploymentManagerCachePath)
                               {
                                   StrategyInfo = StrategyInfo.Any
                               }
                              .Execute();
            }
            finally
            {
                semaphore.Release();
            }

            // permanent cache
            var permanentCopy = result.CreatePermanentCopy(false);
            string newFilePathFromContentMapping = null;
            bool changedFilePathFromContentMapping = false;
            new CachedDocumentWriter().Write(
                permanentCopy, _localDeploymentManagerCachePath, downloadService.PermissionsHandler,
                ref newFilePathFromContentMapping, ref changedFilePathFromContentMapping);
        }
    }
}
