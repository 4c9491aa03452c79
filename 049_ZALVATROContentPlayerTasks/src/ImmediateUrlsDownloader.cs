/*
 * Downloads the image URLs in a deployment that are flagged for immediate download into the
 * channel's deployment-manager cache, then returns event args for the deployment. GetImmediateUrls
 * walks the deployment data and collects the matching URLs. Execute resolves each one against a
 * single context built from the deployment's machine. It skips any URL already cached in either
 * the deployment-manager cache or the content cache, and starts a download for the rest. Downloads
 * run concurrently, but a shared semaphore lets at most ten fetch at once. Download failures are
 * logged instead of thrown, so the returned args are still built from the constructor's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZALVATRO.PlayerCache;
using static Logging;

namespace ZALVATRO.ContentPlayerTasks
{
    class ImmediateUrlsDownloader
    {
        /// <summary>
        /// Runs once, before the type is first used. ConverterFactory is set through the type name,
        /// so the factory it installs is also what every other user of ImageStrategy sees.
        /// </summary>
        static ImmediateUrlsDownloader()
        {
            ImageStrategy.ConverterFactory = new DummyCachedImageConverterFactory();
        }
        private readonly DeploymentData _deploymentData;
        private readonly DeploymentAttributes _deploymentAttributes;
        private readonly DynamicActivationData _activationData;
        private readonly string _localDeploymentManagerCachePath;
        private readonly string _localContentCachePath;

        public ImmediateUrlsDownloader(string channelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivation)
        {
            ChannelId = channelId;
            _deploymentData = newData;
            _deploymentAttributes = newAttributes;
            _activationData = newActivation;
            // Both cache paths depend on the channel. Downloads are written only to the
            // deployment-manager cache, while the content cache is only checked for existing
            // files.
            _localDeploymentManagerCachePath = Paths.LocalDeploymentManagerCachePath(ChannelId);
            _localContentCachePath = Paths.LocalContentCachePath(ChannelId);
        }

        public string ChannelId { get; }

        /// <summary>
        /// Executes the immediate url downloads in parallel.
        /// </summary>
        /// <remarks>Returns an empty <see cref="DeploymentReceivedEventArgs"/>, if errors occur during download. </remarks>
        public async Task<DeploymentReceivedEventArgs> Execute(DownloadService downloadService)
        {
            // The directory must exist before downloads write into it.
            IO.EnsureDirectoryExists(_localDeploymentManagerCachePath);
            // Limits the number of concurrent downloads to ten. Every task is awaited inside this
            // using block, so the semaphore is not disposed while a download still holds or waits
            // on it.
            using (var semaphore = new SemaphoreSlim(initialCount: 10))
            {
                // One context is shared by every URL resolution, cache check and download in this
                // call.
                var context = new BasicContext(_deploymentData.FindMachine(), _deploymentData);
                var tasks = new List<Task>();
                foreach (DynamicUrl location in GetImmediateUrls())
                {
                    try
                    {
                        // Resolution happens inside the try, so a URL that fails to resolve is
                        // logged and skipped without stopping the others.
                        DynamicUrl resolvedDistanceUrl = CachedDocumentDownload.Resolve(location, context);

                        // Only download this file if it doesn't already exist in either deployment manager cache OR
                        // the content manager cache. This saves a lot of time for deployments with immediate English URLs,
                        // because we know English has already been downloaded.
                        if (!CacheFileAlreadyExists(resolvedDistanceUrl, context))
                        {
                            // DownloadUrl starts right away and runs until its first await. The
                            // list only collects the tasks so they can be awaited together.
                            tasks.Add(DownloadUrl(resolvedDistanceUrl, context, downloadService, semaphore));
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.Error($"Error initiating immediate URL download for channel {ChannelId}: {location}", e);
                    }
                }

                if (tasks.Any())
                {
                    // Awaiting WhenAll rethrows only one exception. The catch therefore reads
                    // allTasks.Exception and logs every inner failure, flattening nested
                    // aggregates first.
                    var allTasks = Task.WhenAll(tasks);
                    try
                    {
                        await allTasks;
                    }
                    catch
                    {
                        if (allTasks.Exception is AggregateException ae)
                        {
                            foreach (Exception ex in ae.Flatten().InnerExceptions)
                            {
                                Logger.Error("Error downloading immediate URL for channel " + ChannelId + ".", ex);
                            }
                        }
                    }
                }
            }

            return new DeploymentReceivedEventArgs(ChannelId, _deploymentData, _deploymentAttributes, _activationData);
        }

        /// <summary>
        /// A HashSet is used, so URLs that appear several times in the deployment (by DynamicUrl
        /// equality) are downloaded once.
        /// </summary>
        private IEnumerable<DynamicUrl> GetImmediateUrls()
        {
            var result = new HashSet<DynamicUrl>();

            PathIterator iterator = new PathIterator();
            // The callback receives many arguments, but only the URL is used; the path iterator
            // calls it for each URL it visits.
            iterator.IteratePathsDeploymentData(_deploymentData, (DynamicUrl location, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
            {
                if (IsImmediateUrl(location))
                {
                    result.Add(location);
                }
            });

            return result;
        }

        /// <summary>
        /// All three must hold. An image URL with DownloadImmediately set is still skipped if
        /// CanCache returns false.
        /// </summary>
        private static bool IsImmediateUrl(DynamicUrl location)
        {
            return location.DeploymentBehavior == DeploymentBehavior.Image
                && location.DownloadImmediately
                && location.CanCache();
        }

        /// <summary>
        /// Check whether a cached document already exists for this resolved url, in both candidate destinations
        /// (deployment manager and content manager caches).
        /// </summary>
        private bool CacheFileAlreadyExists(DynamicUrl resolvedUrl, IPlayerContext context)
        {
            // The check short-circuits, so the content cache is examined only when the file is not
            // already in the deployment-manager cache.
            return CacheFileExists(resolvedUrl, context, _localDeploymentManagerCachePath)
                || CacheFileExists(resolvedUrl, context, _localContentCachePath);
        }

        /// <summary>
        /// Check whether the cached document already exists in the specified directory path.
        /// </summary>
        private static bool CacheFileExists(DynamicUrl resolvedUrl, IPlayerContext context, string directory)
        {
            // The legacy unique file name takes the directory as an argument, so it is computed
            // separately for each cache.
            var fileName = CachedDocumentDownloadResult.GetLegacyUniqueFileName(resolvedUrl, context, directory);
            return CacheFileExists(System.IO.Path.Combine(directory, fileName));
        }

        /// <summary>
        /// Returns whether a cached document already exists for the specified intended file path.
        /// </summary>
        private static bool CacheFileExists(string filePath)
        {
            // A cached document counts as present if either the file itself or a link file with
            // the same name plus CachedDocumentLinkExtension exists.
            return System.IO.File.Exists(filePath) || System.IO.File.Exists(filePath + DownloadService.CachedDocumentLinkExtension);
        }

        private async Task DownloadUrl(DynamicUrl resolvedUrl, IPlayerContext context, DownloadService downloadService, SemaphoreSlim semaphore)
        {
            // The slot is held only for the network fetch and released in finally, so a failed
            // download still frees it. Making the permanent copy and writing it happen after
            // release and are not throttled.
            await semaphore.WaitAsync();
            CachedDocumentDownloadResult cachedResult;
            try
            {
                var download = new CachedDocumentDownload(resolvedUrl, context, downloadService, _localDeploymentManagerCachePath) { StrategyInfo = StrategyInfo.Any };
                cachedResult = await download.ExecuteAsync();
            }
            finally
            {
                semaphore.Release();
            }
            // If the fetch threw, this line is never reached and the exception reaches Execute
            // through the task.
            var localCopy = cachedResult.CreatePermanentCopy(false);

            var writer = new CachedDocumentWriter();
            // Writes the permanent copy into the deployment-manager cache, which is the same
            // directory that CacheFileAlreadyExists checks first.
            writer.Write(
                null,
                localCopy,
                _localDeploymentManagerCachePath,
                downloadService.PermissionsHandler);
        }
    }
}
