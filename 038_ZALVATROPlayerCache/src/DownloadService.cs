/*
 * Gives the player one service in front of three parts: a document cache, an image sequence cache
 * and a live data factory. The constructor builds a live data service, a file retriever and an
 * evaluator that all point back at this object. Cache lookups made by live data items therefore
 * come back through GetCachedDocument and the other request methods here. Most public members
 * forward directly to the content cache or to the live data service. Image sequence folders go
 * under whatever WorkingDirectory holds at the time of each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZalvaTro.Download.LiveData;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.PlayerCache
{
    public class DownloadService : IPlayerDownloadService, ICachedDocumentProvider
    {
        public DownloadService(int maxDocumentCount, string workingDirectory,
            IFilePermissionsHandler permissionsHandler, ILayerFactory layerFactory,
            IDbConnectionFactory dbConnectionFactory, IHttpClientFactory clientFactory)
        {
            // This runs before LiveDataEvaluator is assigned. That works because the live data
            // service reads the evaluator from this object on each access, not at construction.
            // Both arguments it receives are this object.
            _liveDataService = CreateLiveDataService(false);
            _contentCache = new ContentCache(maxDocumentCount, workingDirectory, permissionsHandler);
            DownloadContext = new OidcDownloadContext(layerFactory, dbConnectionFactory, clientFactory);
            LiveDataEvaluator = new LiveDataEvaluator(this);
            FileRetriever = new ContentCacheFileRetriever(this);
        }

        public IDownloadContext DownloadContext { get; }

        public LiveDataEvaluator LiveDataEvaluator { get; }

        /// <summary>
        /// Setting this moves the content cache's local copy directory. Image sequence calls read
        /// the property each time, so later preparations and ClearImageSequences use the new
        /// folder.
        /// </summary>
        public string WorkingDirectory
        {
            get { return _contentCache.LocalCopyDirectory;}
            set { _contentCache.LocalCopyDirectory = value; }
        }
        public IFileRetriever FileRetriever { get; }

        public int CacheDocumentCount
        {
            get { return _contentCache.DocumentCount; }
        }

        public IFilePermissionsHandler PermissionsHandler
        {
            get { return _contentCache.PermissionsHandler; }
        }

        public CachedDocumentRequest RequestCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo)
        {
            return new CachedDocumentRequest(this, url, context, strategyInfo);
        }

        public CachedDocumentRequest RequestCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, TimeSpan updateInterval)
        {
            return new CachedDocumentRequest(this, url, context, strategyInfo, updateInterval);
        }

        public void ClearMemoryCache()
        {
            _contentCache.ClearDocumentsFromMemory();
        }

        /// <summary>
        /// Image sequence infos are dropped first. A ready info is returned without checking the
        /// disk, so one kept across a cleared folder could list files that are gone.
        /// </summary>
        public void ClearDiskCache()
        {
            _imageSequenceCache.ClearInfos();
            _contentCache.ClearLocalCopyDirectory();
        }

        public void DeleteLocalCopies()
        {
            _contentCache.DeleteLocalCopies();
        }

        public void ReduceMemoryPressure()
        {
            _contentCache.ReduceMemoryPressure();
        }

        public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent)
        {
            return _liveDataService.CreateLiveDataRetriever(content, context, sourceEvent);
        }

        public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent, int? dataHashCode)
        {
            return _liveDataService.CreateLiveDataRetriever(content, context, sourceEvent, dataHashCode);
        }

        public LiveDataRetrieverItem CreateLiveDataRetrieverItem(LiveDataRetriever retriever, DynamicUrl dynamicUrl,
            DataFormat dataFormat, TimeSpan updateInterval, Join detailJoin)
        {
            return _liveDataService.CreateLiveDataRetrieverItem(retriever, dynamicUrl, dataFormat, updateInterval, detailJoin);
        }

        public LiveDataRetrieverJoinItem CreateLiveDataRetrieverJoinItem(LiveDataRetriever retriever,
            JoinedDataSet join, TimeSpan updateInterval)
        {
            return _liveDataService.CreateLiveDataRetrieverJoinItem(retriever, join, updateInterval);
        }

        /// <summary>
        /// Returns the entry from GetOrCreate even when it holds no content yet. canUse copies
        /// HasContent so the caller can tell a usable document from an empty one. This object is
        /// passed to the cache as its provider.
        /// </summary>
        public CachedDocument GetCachedDocument(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context,
            StrategyInfo strategyInfo, bool forSyncOperation, out bool canUse)
        {
            CachedDocument document = _contentCache.GetOrCreate(url, updateInterval, context, this, strategyInfo,
                forSyncOperation);
            canUse = document.HasContent;
            return document;
        }

        /// <summary>
        /// Returns false both when nothing is cached and when an entry exists without content. In
        /// the second case cachedDocument is still set, so callers must test the return value
        /// rather than null.
        /// </summary>
        public bool TryGetCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo,
            out CachedDocument cachedDocument)
        {
            cachedDocument = _contentCache.Get(url, context, strategyInfo);
            return cachedDocument != null && cachedDocument.HasContent;
        }

        public void StoreDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, Stream stream)
        {
            _contentCache.StoreDocument(url, context, this, strategyInfo, stream);
        }

        public void UpdateCachedDocuments(string path)
        {
            _contentCache.UpdateDocuments(path);
        }

        public void ShutDown()
        {
            _contentCache.ShutDown();
            DataAdapterManager.Dispose();
        }

        /// <summary>
        /// Runs the full shutdown before disposing the content cache, so the cache is stopped
        /// before its resources are released.
        /// </summary>
        public void Dispose()
        {
            ShutDown();
            _contentCache.Dispose();
        }

        public IEnumerable<string> DiskFiles()
        {
            return DiskFiles(WorkingDirectory);
        }

        /// <summary>
        /// Each call makes a separate live data service over this object. ignoreErrors is copied
        /// onto every item that service creates; the constructor's own instance uses false.
        /// </summary>
        public ILiveDataService CreateLiveDataService(bool ignoreErrors)
        {
            return new LiveDataService(this, this, ignoreErrors);
        }

        /// <summary>
        /// These static helpers take an explicit directory, so files can be listed or removed
        /// without a service instance.
        /// </summary>
        public static IEnumerable<string> DiskFiles(string directory)
        {
            return ContentCache.DiskFiles(directory);
        }

        public static void DeleteFiles(string directory)
        {
            ContentCache.DeleteFiles(directory);
        }

        public static string CachedDocumentLinkExtension
        {
            get { return CachedDocumentLink.DefaultExtension; }
        }

        /// <summary>
        /// The folder comes from the current WorkingDirectory and the archive name. The result is
        /// null on lock timeout or on failure.
        /// </summary>
        public ImageSequenceInfo PrepareImageSequence(string path, TimeSpan timeout, IImageSizeRetriever sizeRetriever)
        {
            return _imageSequenceCache.PrepareImageSequence(WorkingDirectory, path, timeout, sizeRetriever);
        }

        /// <summary>
        /// Unlike ClearDiskCache, this removes only the " Images" folders and the legacy .imgseq
        /// files, and leaves other cached files in place.
        /// </summary>
        public void ClearImageSequences()
        {
            _imageSequenceCache.ClearInfos();
            _imageSequenceCache.DeleteFiles(WorkingDirectory);
        }

        /// <summary>
        /// Created once per service and disposed in ShutDown.
        /// </summary>
        public DataAdapterManager DataAdapterManager { get; } = new DataAdapterManager();
        private readonly ContentCache _contentCache;
        private readonly ILiveDataService _liveDataService;
        private readonly ImageSequenceCache _imageSequenceCache = new ImageSequenceCache();
    }

    /// <summary>
    /// Joins the download, cached document request and live data contracts with the cache
    /// maintenance calls that DownloadService implements.
    /// </summary>
    public interface IPlayerDownloadService : IDownloadService, ICachedDocumentRequester, ILiveDataService
    {
        int CacheDocumentCount { get; }
        IFileRetriever FileRetriever { get; }
        string WorkingDirectory { get; set; }
        void ClearMemoryCache();
        void ClearImageSequences();
        void ClearDiskCache();
        ILiveDataService CreateLiveDataService(bool ignoreErrors);
        void DeleteLocalCopies();
        IEnumerable<string> DiskFiles();
        void Dispose();
        ImageSequenceInfo PrepareImageSequence(string path, TimeSpan timeout, IImageSizeRetriever sizeRetriever);
        void ReduceMemoryPressure();
        void ShutDown();
        void UpdateCachedDocuments(string path);
    }
}
