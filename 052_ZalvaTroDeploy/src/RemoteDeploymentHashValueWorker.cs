/*
 * Builds, for each remote server, the content manifests its deployments need, hashing local files
 * and downloading remote ones into local copies. Start sets up a BackgroundWorker but first
 * downloads every server's existing manifest in parallel. When all downloads end,
 * HandleDownloadCompleted starts the worker, whose DoWork walks each server's deployments through
 * a PathIterator. Each visited location is resolved, checked against a cache kept across servers,
 * and turned into entries added both to that deployment's manifest and to the server's all-content
 * manifest. Problems are kept once per location, and Completed fires when the run is not
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Download.Layers;
using ZalvaTro.Deploy;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download.LiveData;
using static Logging;
using ContentManifest = ContentManager.DataModel.ContentManifest;
using ContentManifestEntry = ContentManager.DataModel.ContentManifestEntry;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Call Start once after construction, then read ManifestAllContent, AllProblems and each
    /// RemoteServerInfo.ServerManifest after Completed. ProgressChanged for referenced levels is
    /// raised from the worker thread, while the first progress event comes from the thread that
    /// calls Start.
    /// </summary>
    public class RemoteDeploymentHashValueWorker : IRemoteDeploymentHashValueWorker, IDisposable
    {
        /// <summary>
        /// Created by Start and set back to null by Dispose. A non-null value stops Start from
        /// running twice, and a null value tells the iteration callback to stop.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// Keyed by resolved location and kept across all servers, so a location handled for one
        /// server can be reused for the next. ComputeHashValues trims it with
        /// ClearRemoteItemsWithoutLocalPath before each server.
        /// </summary>
        private HashValueWorkerCache Cache { get; } = new HashValueWorkerCache();
        private readonly IContentManifestEntryBuilder _entryBuilder;
        private readonly DeploymentContainer _deploymentContainer;
        /// <summary>
        /// Holds the server being processed, so RaiseProgress(string) tags each progress message
        /// with that server's connection.
        /// </summary>
        private SftpConnectionProperties _connectionProperties;
        private readonly List<RemoteServerInfo> _remoteServers = new List<RemoteServerInfo>();
        /// <summary>
        /// One ContentManifestInfo per remote server, in the same order as _remoteServers.
        /// ComputeHashValues pairs them by index, e.g. the third server fills the third info.
        /// </summary>
        private readonly List<ContentManifestInfo> _manifestAllContent = new List<ContentManifestInfo>();
        private readonly List<DeploymentProblem> _problems = new List<DeploymentProblem>();

        private readonly ContentManifestDownloaderFactory _contentManifestDownloaderFactory;
        /// <summary>
        /// One downloader per server connection, kept after the downloads so ComputeHashValuesCore
        /// can read the downloaded manifest and file names. Dispose disposes the ones that are
        /// IDisposable.
        /// </summary>
        private readonly Dictionary<SftpConnectionProperties, IContentManifestDownloader> _contentManifestDownloaders = new Dictionary<SftpConnectionProperties, IContentManifestDownloader>();
        private readonly ILayerFactory _layerFactory;

        public RemoteDeploymentHashValueWorker(
            DeploymentContainer deploymentContainer,
            IEnumerable<RemoteServerInfo> remoteServers,
            ContentManifestOptions manifestOptions,
            ILayerFactory layerFactory,
            IContentManifestEntryBuilder manifestEntryBuilder = null,
            ContentManifestDownloaderFactory contentManifestDownloaderFactory = null
            )
        {
            _deploymentContainer = deploymentContainer;

            _remoteServers.AddRange(remoteServers);

            // When no builder is injected, a default one built from manifestOptions is used. The
            // downloader factory likewise falls back to a new default factory.
            _entryBuilder = manifestEntryBuilder ?? new ContentManifestEntryBuilder(manifestOptions);

            _contentManifestDownloaderFactory = contentManifestDownloaderFactory ?? new ContentManifestDownloaderFactory();
            _layerFactory = layerFactory;

            // Gives _manifestAllContent one slot per server before ComputeHashValues looks them up
            // by index.
            for (int serverCount = 0; serverCount < remoteServers.Count(); serverCount++)
            {
                _manifestAllContent.Add(new ContentManifestInfo());
            }

        }

        /// <summary>
        /// Only the first call does anything. The worker is wired up here but not run:
        /// DownloadManifests returns once the downloads are started, and the worker is launched
        /// later from their continuation.
        /// </summary>
        public void Start()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;
                _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

                RaiseProgress(DeploymentProgressEvent.DownloadingContentManifests);
                DownloadManifests();
            }
        }

        #region Additions to Take Advantage of .NET Framework 2.0's BackgroundWorker

        public event EventHandler Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            EventHandler handler = Completed;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<HashValueWorkerProgressChangedEventArgs> ProgressChanged;

        protected virtual void OnProgressChanged(HashValueWorkerProgressChangedEventArgs e)
        {
            EventHandler<HashValueWorkerProgressChangedEventArgs> handler = ProgressChanged;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<DynamicUrlDownloaderProgressEventArgs> FileDownloadProgress;

        protected virtual void OnFileDownloadProgress(DynamicUrlDownloaderProgressEventArgs e)
        {
            EventHandler<DynamicUrlDownloaderProgressEventArgs> handler = FileDownloadProgress;
            if (handler != null) handler(this, e);
        }

        #endregion

        public IEnumerable<DeploymentProblem> AllProblems
        {
            get { return _problems; }
        }

        public IEnumerable<ContentManifestInfo> ManifestAllContent
        {
            get { return _manifestAllContent; }
        }

        #region Worker Implementation (BackgroundWorker)
        /// <summary>
        /// Any exception from the hashing run is logged and swallowed, so the worker ends normally
        /// and Completed is still raised. The container's download progress is forwarded only for
        /// the length of the run, and the finally block removes the handler even after an error.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                _deploymentContainer.FileDownloadProgress += DeploymentContainer_FileDownloadProgress;
                ComputeHashValues();
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected error computing hash values.", exception);
            }
            finally
            {
                _deploymentContainer.FileDownloadProgress -= DeploymentContainer_FileDownloadProgress;
            }
        }

        private void DeploymentContainer_FileDownloadProgress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            OnFileDownloadProgress(e);
        }

        /// <summary>
        /// Completed is not raised when the worker reports cancellation. Otherwise it fires with
        /// empty arguments after DoWork returns.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }

            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Starts one manifest download per server at the same time and stores the tasks in server
        /// order. Downloaders are stored by connection properties, so servers whose properties
        /// compare equal end up sharing the last-created downloader.
        /// </summary>
        private void DownloadManifests()
        {
            var tasks = new Task<ContentManifest>[_remoteServers.Count];
            int taskIndex = 0;

            _contentManifestDownloaders.Clear();

            foreach (var remoteServer in _remoteServers)
            {
                var downloader = _contentManifestDownloaderFactory.Create(_layerFactory);
                var task = downloader.ExecuteAsync(remoteServer.ConnectionProperties);
                _contentManifestDownloaders[remoteServer.ConnectionProperties] = downloader;
                tasks[taskIndex++] = task;
            }

            // ContinueWith without options runs HandleDownloadCompleted after the combined task
            // finishes in any state, including faulted.
            Task.WhenAll(tasks).ContinueWith(HandleDownloadCompleted);
        }

        /// <summary>
        /// Logs every inner exception of a faulted download, then starts the worker anyway, so
        /// hashing runs for all servers. A server whose download failed still has its stored
        /// downloader merged, with whatever manifest that downloader holds.
        /// </summary>
        private void HandleDownloadCompleted(Task<ContentManifest[]> task)
        {
            if (task.Exception is { } aggregateException)
            {
                foreach (Exception exception in aggregateException.InnerExceptions)
                {
                    Logger.Error("Error while downloading content manifest.", exception);
                }
            }

            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Processes servers one at a time in list order. Before each server the cache is trimmed
        /// with ClearRemoteItemsWithoutLocalPath, and the items that remain are reused for it.
        /// </summary>
        private void ComputeHashValues()
        {
            int serverIndex = 0;

            foreach (RemoteServerInfo remoteServer in _remoteServers)
            {
                Cache.ClearRemoteItemsWithoutLocalPath();
                
                ContentManifestInfo serverAllContent = _manifestAllContent[serverIndex++];
                ComputeHashValuesCore(remoteServer, serverAllContent);
            }
        }

        /// <summary>
        /// Merges the downloaded manifest into this server's all-content info and publishes it as
        /// ServerManifest, then walks every deployment on the server. Each deployment gets a fresh
        /// PlayerContext and PathIterator. The company level is iterated before the content feed
        /// items, and everything goes into that deployment's own ContentManifest and the shared
        /// server info. Cancellation is checked between deployments and returns without finishing
        /// the server.
        /// </summary>
        private void ComputeHashValuesCore(RemoteServerInfo remoteServer, ContentManifestInfo manifestServerAllContent)
        {
            // Kept in a field rather than a local because RaiseProgress reads it while the
            // iteration runs.
            _connectionProperties = remoteServer.ConnectionProperties;

            if (_contentManifestDownloaders.TryGetValue(_connectionProperties, out var downloader))
            {
                manifestServerAllContent.MergeEntries(
                    downloader.ContentManifest,
                    downloader.ContentFilenames);

                remoteServer.ServerManifest = manifestServerAllContent;
            }

            foreach (var remoteDeployData in remoteServer.RemoteDeploymentDataList)
            {
                if (_worker.CancellationPending)
                {
                    return;
                }

                DeploymentData deploymentData = remoteDeployData.Deployment;
                IPlayerContext iterateContext = new PlayerContext(deploymentData.FindMachine(), deploymentData, null, null);
                // The handler detaches itself on first use, so resources are fetched at most once
                // for this context.
                iterateContext.ResourcesNeeded += Context_ResourcesNeeded;

                PathIterator pathIterator = new PathIterator();

                //  Include contents related to company-wide files, DO NOT SKIP THIS.
                Iterate(pathIterator, iterateContext, remoteDeployData, manifestServerAllContent, deploymentData.Company);

                ////  Iterate each content feed item
                foreach (Content content in deploymentData.AppContentFeedItems)
                {
                    Iterate(
                        pathIterator, 
                        iterateContext,
                        remoteDeployData, 
                        manifestServerAllContent, 
                        content);
                }
            }
        }

        /// <summary>
        /// Visits every path under level and, through the callback, turns each one into manifest
        /// entries or problems. The callback can rewrite specifiedPath by ref and change location
        /// in place. That is how resolved local paths and relative directory names flow back into
        /// the PathIterator.
        /// </summary>
        private void Iterate(PathIterator pathIterator, IPlayerContext context, SftpDeploymentData remoteDeployData, ContentManifestInfo manifestServerAllContent, ILevel level)
        {
            pathIterator.IteratePathsLevel(context, level, (DynamicUrl location, IPlayerContext iterateContext, ref string specifiedPath, string _, object _, ILevel source, bool processDirectories) =>
            {
                // Disposal and cancellation are checked for every visited path. Because Dispose
                // clears _worker, a null worker also stops the callback.
                if (IsDisposed || _worker == null || _worker.CancellationPending)
                {
                    return;
                }

                var start = DateTime.Now;

                ContentManifestEntry entry = null;
                DynamicUrl resolvedLocation = DynamicUrlUtil.GetResolved(location, iterateContext);

                // Locations deployed by manual copy, or with no deployment behavior, are skipped
                // entirely: no entry, no problem and no cache item.
                if (resolvedLocation.DeploymentBehavior != DeploymentBehavior.ManualCopyToTransferFolder
                  && resolvedLocation.DeploymentBehavior != DeploymentBehavior.None)
                {
                    var cacheValueFound = Cache.TryGetValue(resolvedLocation, out HashValueWorkerCacheItem cacheValue);
                    // A cache hit avoids calling IsFile again. On a miss, localPath starts as an
                    // empty string, not null.
                    var isFile = !cacheValueFound ? DynamicUrlUtil.IsFile(resolvedLocation, iterateContext) : cacheValue.IsFile;
                    var localPath = !cacheValueFound ? string.Empty : cacheValue.LocalPath;
                    // Set to false only when a not-modified download reuses an existing entry. The
                    // flag is passed on to Cache.Add.
                    var addLocationToCache = true;

                    bool foundSourceAsDirectory = false;

                    ExternallyReferencedLevel externallyReferenceLevel = source as ExternallyReferencedLevel;
                    // Progress is reported with the referenced level's name only when the source
                    // is an externally referenced level whose name is not empty.
                    if (externallyReferenceLevel is { Name.Length: > 0 })
                    {
                        RaiseProgress(externallyReferenceLevel.Name);
                    }

                    //  Determine if this location points to a locally accessible path
                    if (isFile)
                    {
                        // Cached local file: the earlier hash is used to look up an existing
                        // entry, so the file is not read again. If no entry matches, the file is
                        // read and added for this deployment.
                        if (cacheValueFound && !string.IsNullOrEmpty(localPath))
                        {
                            specifiedPath = localPath;

                            entry = manifestServerAllContent.FindMatchingEntry(resolvedLocation, remoteDeployData.ManifestOptions, cacheValue.HashValue);
                            if (entry != null)
                            {
                                AddEntryToManifest(entry, remoteDeployData.ContentManifest, manifestServerAllContent);
                            }
                            else
                            {
                                entry = AddFileToManifest(localPath, null, resolvedLocation, remoteDeployData.ContentManifest, manifestServerAllContent);
                            }
                        }
                        else if (!string.IsNullOrEmpty(specifiedPath))
                        {
                            //  Find actual path for local file reference (or find production path whenever configuration is improper).
                            localPath = FindAndValidateLocalPath(iterateContext, specifiedPath,
                                                                 cacheValueFound, localPath, out var foundPath);

                            // An empty foundPath means nothing readable was found. It also happens
                            // for a cached item with an empty local path, because the search is
                            // then skipped. In both cases a source-not-found problem is recorded
                            // for the resolved location.
                            if (string.IsNullOrEmpty(foundPath))
                            {
                                DeploymentProblemSourceNotFoundRemoteDeployment problem = new DeploymentProblemSourceNotFoundRemoteDeployment(remoteDeployData.Deployment, source, resolvedLocation, specifiedPath, null, pathIterator, iterateContext);
                                AddProblem(resolvedLocation, problem);
                            }
                            else if (Directory.Exists(foundPath))
                            {
                                // The flag keeps directories out of the cache, so they are walked
                                // again each time they appear.
                                foundSourceAsDirectory = true;
                                if (!processDirectories)
                                {
                                    // When not processing directories, skip adding directories found within AppContentFeedItems only.
                                    // Content feed items can still be directories themselves.
                                }
                                else
                                {
                                    // The directory's own name becomes the relative root: a found
                                    // path ending in promo gives promo, and its subfolder sub
                                    // becomes promo\sub.
                                    var relativeDir = Path.GetFileName(foundPath);

                                    try
                                    {
                                        AddDirectoryToManifest(foundPath, relativeDir, resolvedLocation, remoteDeployData.ContentManifest, manifestServerAllContent);
                                        // The iterator's path is rewritten to the relative name
                                        // only after the whole tree has been added. If the walk
                                        // throws, specifiedPath is left unchanged.
                                        specifiedPath = relativeDir;
                                    }
                                    catch (Exception)
                                    {
                                        //  Most likely cause is a user not having proper permission to access the directory.
                                        var problem = new DeploymentProblemSourceDirectoryNotAccessible(remoteDeployData.Deployment, source, resolvedLocation, foundPath, pathIterator, iterateContext);
                                        AddProblem(resolvedLocation, problem);
                                    }
                                }
                            }
                            else
                            {
                                // A readable plain file is hashed and added with no relative
                                // directory.
                                entry = AddFileToManifest(foundPath, null, resolvedLocation, remoteDeployData.ContentManifest, manifestServerAllContent);
                            }
                        }
                    }
                    //  Convert non-local paths into local paths!
                    else if (location.DeploymentBehavior == DeploymentBehavior.AutomaticCopyToTransferFolder && !location.IsCustomUrl)
                    {
                        if (_worker.CancellationPending)
                        {
                            return;
                        }

                        // Handles remote locations marked for automatic copy. A matching entry is
                        // reused when possible; otherwise the source is downloaded to a local file
                        // and that file is hashed.
                        bool addEntryToManifest = false;
                        string eTag = null;
                        DateTime? lastModifiedDate = null;

                        // On a cache hit the lookup uses the cached hash. On a miss a null hash is
                        // passed, and any matching entry only supplies the ETag and last-modified
                        // date for a conditional download.
                        entry = manifestServerAllContent.FindMatchingEntry(resolvedLocation, remoteDeployData.ManifestOptions, cacheValueFound ? cacheValue.HashValue : null);

                        // Cache hit: the earlier local copy is reused without downloading. The
                        // matched entry, if any, is added as it is; otherwise the local file is
                        // hashed again.
                        if (cacheValueFound)
                        {
                            specifiedPath = localPath;
                            eTag = entry?.ETag;
                            lastModifiedDate = entry?.LastModifiedDate;
                            addEntryToManifest = true;
                        }
                        else
                        {
                            eTag = entry?.ETag;
                            lastModifiedDate = entry?.LastModifiedDate;

                            DateTime start2 = DateTime.Now;
                            // The matched entry's ETag and date are passed in, so the result can
                            // report WasNotModified instead of a fresh copy.
                            var result = _deploymentContainer.DownloadToLocalFile(source, resolvedLocation, iterateContext, remoteDeployData.Deployment, pathIterator, true, lastModifiedDate, eTag, out var problem);
                            specifiedPath = localPath = result?.LocalPath;
                            Logger.Debug($"DownloadToLocalFile: etag={eTag}, lastModifiedDate={lastModifiedDate}, wasNotModified={result?.WasNotModified}, elapsed={DateTime.Now - start2}");

                            if (problem != null)
                            {
                                AddProblem(location, problem);
                            }
                            else if (entry is not null && result is { WasNotModified: true })
                            {
                                // The file was not modified and is already known, so the existing
                                // entry is reused and its Path becomes the local path.
                                // addLocationToCache is then passed to Cache.Add as false.
                                AddEntryToManifest(entry, remoteDeployData.ContentManifest, manifestServerAllContent);
                                specifiedPath = localPath = entry.Path;
                                addLocationToCache = false;
                            }
                            else
                            {
                                // After a fresh download, the ETag and date the result returned
                                // replace the older values, and entry is cleared so the new file
                                // is hashed below. When result is null, the older values remain.
                                if (result is not null)
                                {
                                    eTag = result.ETag;
                                    lastModifiedDate = result.LastModified;
                                }

                                addEntryToManifest = true;
                                entry = null;
                            }
                        }

                        // Stays false when the download reported a problem, or when a not-modified
                        // entry was already added above.
                        if (addEntryToManifest)
                        {
                            if (entry is not null)
                            {
                                AddEntryToManifest(entry, remoteDeployData.ContentManifest, manifestServerAllContent);
                            }
                            else if (!string.IsNullOrWhiteSpace(localPath))
                            {
                                // The new entry records the ETag and date, so a later
                                // FindMatchingEntry hit can supply them for a conditional
                                // download.
                                entry = AddFileToManifest(localPath, null, resolvedLocation, eTag, lastModifiedDate, remoteDeployData.ContentManifest, manifestServerAllContent);
                            }
                        }

                        if (_worker.CancellationPending)
                        {
                            return;
                        }

                        //  Override production deployment behavior to copy file
                        if (!string.IsNullOrEmpty(localPath))
                        {
                            isFile = true;
                            // The caller's location is overwritten in place with a local file URL
                            // marked for automatic copy, so later processing of this location
                            // deploys the local copy. isFile is set so the cache records the
                            // location as a file.
                            DynamicUrl localPathUrl = new DynamicUrl(localPath) { DeploymentBehavior = DeploymentBehavior.AutomaticCopyToTransferFolder };
                            location.Assign(localPathUrl);
                        }
                    }

                    // Only first-seen, non-directory locations are cached. Cache hits are never
                    // added again.
                    if (!cacheValueFound && !foundSourceAsDirectory)
                    {
                        Cache.Add(resolvedLocation, location, isFile, localPath, addLocationToCache, entry?.HashValue);
                    }
                }

                Logger.Debug($"Iterator: elapsed={DateTime.Now - start}");
            });
        }

        /// <summary>
        /// On a cache hit nothing is searched: both the result and foundPath are the cached
        /// localPath. Otherwise FindFileOrDirectory searches for the path. A directory is returned
        /// as found, and a file is accepted only if it opens for reading. A failed open, or a null
        /// foundPath that makes File.Open throw, sets foundPath to null and returns the localPath
        /// passed in.
        /// </summary>
        private static string FindAndValidateLocalPath(IPlayerContext iterateContext, string specifiedPath,
            bool cacheValueFound, string localPath, out string foundPath)
        {
            foundPath = localPath;
            var result = localPath;

            if (!cacheValueFound)
            {
                foundPath = DynamicUrlUtil.FindFileOrDirectory(specifiedPath, iterateContext, true, true);

                if (!string.IsNullOrEmpty(foundPath) && Directory.Exists(foundPath))
                {
                    result = foundPath;
                }
                else
                {
                    try
                    {
                        using (File.Open(foundPath, FileMode.Open, FileAccess.Read))
                        {
                        }

                        result = foundPath;
                    }
                    catch (Exception)
                    {
                        //  If the path isn't found locally, leave localPath set to an empty string.
                        foundPath = null;
                    }
                }
            }

            return result;
        }

        private void AddProblem(DynamicUrl location, DeploymentProblem problem)
        {
            //  Does a deployment problem already exist for this same source DynamicUrl?
            //  If it does, don't add this problem to AllProblems.  I found that without this check
            //  the following logic was storing multiple error problems and therefore resulting
            //  in duplicate error notifications in the DeploymentForm.
            if (_problems.Find(p =>
                {
                    // Only the first problem for a source location is kept. Later problems whose
                    // location compares equal are dropped, whatever their type.
                    return p.SourceDynamicUrl.Equals(location);
                }) == null)
            {
                _problems.Add(problem);
            }
        }

        /// <summary>
        /// Runs when the context first needs resources. It detaches itself, fills e.Resources using
        /// the container's download service, and disposes the retriever when done.
        /// </summary>
        private void Context_ResourcesNeeded(object sender, ResourcesNeededEventArgs e)
        {
            var context = (IPlayerContext)sender;
            context.ResourcesNeeded -= Context_ResourcesNeeded;

            using var resourceRetriever = new ResourceVariableRetriever(e.Context, _deploymentContainer.DownloadService);
            e.Resources = resourceRetriever.Retrieve();
        }

        /// <summary>
        /// Recurses depth first, handling subdirectories before the directory's own files, and tags
        /// each file with its path relative to the top directory; e.g. promo/a/b.jpg is added under
        /// promo\a. Cancellation stops at the next directory or file and leaves the manifest partly
        /// filled. Errors from listing directories propagate to the caller's catch.
        /// </summary>
        private void AddDirectoryToManifest(string dirPath, string relativeDir, DynamicUrl originalLocation, ContentManifest deploymentManifest, ContentManifestInfo manifestAllContent)
        {
            //  NOTE:  The user MUST have READ access to all underlying sub-directories and files from the directory
            //  for which the MD5 is being generated.  Otherwise, no MD5 will be generated for the directory - 
            //  and thus will never be copied to the transfer folder.
            foreach (var directory in Directory.GetDirectories(dirPath))
            {
                if (_worker.CancellationPending)
                {
                    return;
                }

                var subRelativeDir = Path.GetFileName(directory);
                if (!string.IsNullOrEmpty(relativeDir))
                {
                    subRelativeDir = Path.Combine(relativeDir, subRelativeDir);
                }

                AddDirectoryToManifest(directory, subRelativeDir, originalLocation, deploymentManifest, manifestAllContent);
            }

            foreach (var file in Directory.GetFiles(dirPath))
            {
                if (_worker.CancellationPending)
                {
                    return;
                }

                AddFileToManifest(file, relativeDir, originalLocation, deploymentManifest, manifestAllContent);
            }
        }

        /// <summary>
        /// Overload with no ETag or date, used for local files and for files found inside
        /// directories.
        /// </summary>
        private ContentManifestEntry AddFileToManifest(string filePath, string relativeDir, DynamicUrl originalLocation, ContentManifest deploymentManifest, ContentManifestInfo manifestAllContent)
        {
            return AddFileToManifest(filePath, relativeDir, originalLocation, null, null, deploymentManifest, manifestAllContent);
        }
        /// <summary>
        /// Hashes the file through the entry builder. The all-content info receives a clone, not
        /// the object that may go into the deployment manifest. The deployment manifest gets the
        /// entry only if none with the same hash and path exists; otherwise only the relative
        /// directory is merged into the existing one. The new entry is returned even when the
        /// existing one is kept.
        /// </summary>
        private ContentManifestEntry AddFileToManifest(string filePath, string relativeDir, DynamicUrl originalLocation, string etag, DateTime? lastModifiedDate, ContentManifest deploymentManifest, ContentManifestInfo manifestAllContent)
        {
            var entry = _entryBuilder.NewEntry(filePath, relativeDir, originalLocation, etag, lastModifiedDate);
            manifestAllContent.EnsureEntryExists((ContentManifestEntry)entry.Clone());

            //  Only add the file to the deployment manifest if it doesn't already exist
            //  within it.
            var existingEntry = deploymentManifest.FindByHashValueAndPath(entry.HashValue, entry.Path);
            if (existingEntry == null)
            {
                deploymentManifest.Entries.Add(entry);
            }
            else
            {
                //  If the entry already exists, be sure to at least aggregate the relative directory.
                existingEntry.AddRelativeDir(relativeDir);
            }

            return entry;
        }

        /// <summary>
        /// Unlike AddFileToManifest, the same entry object goes into both manifests. If the
        /// deployment manifest already holds an entry with this hash and path, the relative
        /// directories are merged. When the existing entry reports HasSubDirs, the new entry's
        /// directories are added, and an entry with none adds the root as an empty string, e.g.
        /// ["a"] becomes ["a", ""]. Otherwise the existing list is replaced by a copy of the new
        /// entry's list, or by null.
        /// </summary>
        private static void AddEntryToManifest(ContentManifestEntry entry, ContentManifest deploymentManifest, ContentManifestInfo manifestAllContent)
        {
            manifestAllContent.EnsureEntryExists(entry);
            var existingEntry = deploymentManifest.FindByHashValueAndPath(entry.HashValue, entry.Path);
            if (existingEntry == null)
            {
                deploymentManifest.Entries.Add(entry);
            }
            else
            {
                if (existingEntry.HasSubDirs)
                {
                    if (entry.RelativeDirs is null)
                    {
                        existingEntry.AddRelativeDir(string.Empty);
                    }
                    else
                    {
                        foreach (var relativeDir in entry.RelativeDirs)
                        {
                            existingEntry.AddRelativeDir(relativeDir);
                        }
                    }
                }
                else
                {
                    existingEntry.RelativeDirs = entry.HasSubDirs ? new List<string>(entry.RelativeDirs) : null;
                }
            }
        }

        private void RaiseProgress(string entityName)
        {
            HashValueWorkerProgressChangedEventArgs args = new HashValueWorkerProgressChangedEventArgs(entityName, _connectionProperties);
            OnProgressChanged(args);
        }

        /// <summary>
        /// Stage events carry no server. The only stage event is raised from Start, before any
        /// server is processed.
        /// </summary>
        private void RaiseProgress(DeploymentProgressEvent progressEvent)
        {
            HashValueWorkerProgressChangedEventArgs args = new HashValueWorkerProgressChangedEventArgs(progressEvent);
            OnProgressChanged(args);
        }
        #endregion

        #region IDisposable Members

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Clean up any sockets or memory
        /// </summary>
        public void Dispose()
        {
            // The field is cleared before CancelAsync, so the iteration callback's null check
            // stops it at the next visited path. Downloaders that are IDisposable are then
            // disposed, and IsDisposed is set last.
            if (_worker != null)
            {
                BackgroundWorker worker = _worker;
                _worker = null;
                worker.CancelAsync();
                worker.Dispose();
            }

            //  Dispose all disposables.
            foreach (var disposable in _contentManifestDownloaders.Values.OfType<IDisposable>())
            {
                disposable.Dispose();
            }

            IsDisposed = true;
        }

        #endregion
    }
}
