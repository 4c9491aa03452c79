/*
 * Binds one cache lookup key (the resolved URL, context, strategy and update interval) to a cache
 * provider, and offers several ways to fetch the document. Retrieve returns the document at once
 * and starts a background update when fresh data is needed or the cached copy is unusable.
 * RetrieveOnceAsync and RetrieveOnceSync fetch only when the provider reports no existing
 * document. The async form registers this object as a listener, and the change or error
 * notification then delivers the pending callback exactly once. The callback slot is shared state
 * guarded by _lock.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Cache
{
    public class CachedDocumentRequest : ICachedDocumentListener
    {
        public CachedDocumentRequest(ICachedDocumentProvider provider, DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo)
            : this(provider, url, context, strategyInfo, CachedDocument.NeverStale)
        {
        }
 
        public CachedDocumentRequest(ICachedDocumentProvider provider, DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo,
            TimeSpan updateInterval)
        {
            // The provider, the context, the context's Channel and the strategy info must all be
            // non-null, or the constructor throws before anything is resolved.
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _ = context.Channel ?? throw new ArgumentException($"{nameof(context)}'s Channel property is null.");
            _strategyInfo = strategyInfo ?? throw new ArgumentNullException(nameof(strategyInfo));

            // The URL is resolved once here, so every later lookup uses the same key even if the
            // context changes afterward.
            _resolvedLocation = CachedDocumentDownload.Resolve(url, _context);
            _updateInterval = updateInterval;
        }

        public bool FreshDataNeeded { get; set; }
        
        public delegate void RetrieveOnceCallback(CachedDocument cachedDoc, Exception error);
        
        /// <summary>
        /// Under the lock, the document is looked up. If it did not already exist, the callback is
        /// stored, this object starts listening, and an update is started. If it did exist, the
        /// callback runs right away with no error, after the lock is released so the callback
        /// cannot deadlock on it.
        /// </summary>
        public void RetrieveOnceAsync(RetrieveOnceCallback callback)
        {
            ArgumentNullException.ThrowIfNull(callback, nameof(callback));
            
            bool docExisted;
            CachedDocument doc;
            lock (_lock)
            {
                doc = GetDocument(false, out docExisted);
                
                // doc.UpdateAsync() will call caller's callback when doc is done retrieving.
                if (!docExisted)
                {
                    // There is one callback slot. A second call that also finds no document
                    // replaces the callback stored by an earlier pending call.
                    _retrieveOnceCallback = callback;
                    doc.AddListener(this);
                    doc.UpdateAsync();
                }
            }

            if (docExisted)
            {
                callback.Invoke(doc, null);
            }
        }
        
        /// <summary>
        /// canUse is the provider's verdict on the cached copy. An update is started when fresh
        /// data is requested or the copy is unusable, but not while the document is in a failure
        /// timeout, which avoids hammering a failing source.
        /// </summary>
        public CachedDocument Retrieve(ICachedDocumentListener listener, out bool canUse)
        {
            CachedDocument doc = GetDocument(false, out canUse);
            if (listener != null)
            {
                doc.AddListener(listener);
            }
            
            if (FreshDataNeeded || !canUse)
            {
                if (!doc.IsInFailureTimeout(DateTime.Now))
                {
                    doc.UpdateAsync();
                }
            }

            return doc;
        }
        
        public bool TryGetDocument(out CachedDocument cachedDocument)
        {
            return _provider.TryGetCachedDocument(_resolvedLocation, _context, _strategyInfo, out cachedDocument);
        }

        public void StoreDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, Stream stream)
        {
            _provider.StoreDocument(url, context, strategyInfo, stream);
        }
        
        private CachedDocument GetDocument(bool forSyncOperation, out bool canUse)
        {
            return _provider.GetCachedDocument(_resolvedLocation, _updateInterval, _context, _strategyInfo, forSyncOperation, out canUse);
        }

        /// <summary>
        /// Blocking counterpart of RetrieveOnceAsync. It retrieves synchronously only when the
        /// provider had no document, and otherwise returns the existing one untouched.
        /// </summary>
        public CachedDocument RetrieveOnceSync()
        {
            CachedDocument doc = GetDocument(true, out bool docExisted);
            if (!docExisted)
            {
                doc.RetrieveSync();
            }
            return doc;
        }

        public void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent,
            ref CachedDocumentChangingResult result)
        {
            // Nothing to do here.
        }

        public void CachedDocumentChanged(CachedDocument doc, object content)
        {
            HandleCacheDocumentChangedOrError(doc, null);
        }

        /// <summary>
        /// The document is released before the callback runs. An error callback therefore receives
        /// a document this request no longer holds.
        /// </summary>
        public void CachedDocumentError(CachedDocument doc, Exception error)
        {
            doc.Release();
            HandleCacheDocumentChangedOrError(doc, error);
        }

        /// <summary>
        /// The listener is removed first, so later changes no longer reach this request. The
        /// callback is swapped out under the lock and invoked outside it, so it fires at most once,
        /// even if both a change and an error arrive.
        /// </summary>
        private void HandleCacheDocumentChangedOrError(CachedDocument doc, Exception error)
        {
            doc.RemoveListener(this);

            RetrieveOnceCallback callback;
            lock (_lock)
            {
                callback = _retrieveOnceCallback;
                _retrieveOnceCallback = null;
            }
            callback?.Invoke(doc, error);
        }
        
        private readonly DynamicUrl _resolvedLocation;
        private readonly ICachedDocumentProvider _provider;
        private readonly IPlayerContext _context;
        private readonly StrategyInfo _strategyInfo;
        private readonly TimeSpan _updateInterval;
        private readonly object _lock = new();
        private RetrieveOnceCallback _retrieveOnceCallback;
    }
}
