using System;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Cache
{
    /// <summary>
    /// The interface for the CachedDocumentManager object.  The cached document manager controls access to 
    /// those resources that should be locally cached and it maintains statistics about the number of cached 
    /// documents and cached document users.  When the cached document manager is requested for a document, 
    /// it first checks whether there is already one containing the desired data that has been downloaded 
    /// and can be reused.  If not, it creates a new cached document and prepares to download it from its
    /// originating location.  The CachedDocumentManager object maintains a hash table with the metadata of
    /// each locally cached document, indexed by the URL of the origin location.
    /// </summary>
    public interface ICachedDocumentProvider
    {
        /// <summary>
        /// Finds or creates the given cached document.
        /// </summary>
        /// <param name="url">The location of the document.</param>
        /// <param name="updateInterval">The interval between updates. This is ignored if the request is for an independent file.</param>
        /// <param name="canUse">If false, a cached document was downloaded but failed validity test.</param>
        /// <param name="context">The context (variables and resources).</param>
        /// <param name="strategyInfo">
        ///     Provides info about the dynamics of filing the request to support the required data type.
        ///     For example, the file type doesn't support small files or an app can be downloaded as either a
        ///     zip or unpacked.
        /// </param>
        /// <param name="forSyncOperation">
        ///     True if the request is for a file queued for synchronization without an associated update interval.
        /// </param>
        CachedDocument GetCachedDocument(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context, StrategyInfo strategyInfo, bool forSyncOperation, out bool canUse);

        /// <summary>
        /// Looks up an existing document only. It does not start a download.
        /// </summary>
        bool TryGetCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, out CachedDocument cachedDocument);

        /// <summary>
        /// Stores content pushed from a stream under the given URL.
        /// </summary>
        void StoreDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, Stream stream);
    }
}
