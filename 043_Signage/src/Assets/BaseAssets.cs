/*
 * Base for objects that fetch a content item's assets through the download service. It keeps the
 * content and player context, owns at most one main cached document and one background image, and
 * turns download and context callbacks into virtual hooks and events. A subclass builds a request
 * with RequestCachedDocument and passes it to RetrieveDocument, which makes this object the
 * document's listener and releases any document it replaces. Every handler returns early once
 * disposed; Dispose(true) unhooks the context and releases both documents.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.Contents;
using System;

namespace Signage.Assets
{
    /// <summary>
    /// Generic class for retrieving content assets.
    /// </summary>
    public class BaseAssets : ICachedDocumentListener, IDisposable
    {
        private CachedDocument? _backgroundImage;
        private CachedDocument? _cachedDoc;
        private bool _isDisposed;
        /// <summary>
        /// Guards both document fields and _isDisposed. It is private, so derived classes guard
        /// their own state with separate locks.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Argument keys read by GetLocationFromArguments; players also check for the Url key when
        /// handling messages.
        /// </summary>
        public const string ArgumentKeyUrl = "Url";
        public const string ArgumentKeyCacheData = "CacheData";

        public BaseAssets(Content content, IPlayerContext context)
            : this(content, context, null)
        {
        }

        public BaseAssets(Content content, IPlayerContext context, SizeI? desiredBackgroundSize)
        {
            // Null content or context is rejected here.
            this.Content = content ?? throw new ArgumentNullException("content");
            this.Context = context ?? throw new ArgumentNullException("context");
            this.DesiredBackgroundSize = desiredBackgroundSize;
        }

        #region Public Properties

        public SizeI? DesiredBackgroundSize { get; }
        public Content Content { get; }
        public IPlayerContext Context { get; }
        public CachedDocument? BackgroundImage
        {
            get
            {
                lock (this._lock)
                {
                    return _backgroundImage;
                }
            }
        }

        public CachedDocument? CachedDocument
        {
            get
            {
                lock (this._lock)
                {
                    return this._cachedDoc;
                }
            }
        }

        #endregion // Public Properties

        /// <summary>
        /// Each call adds one more subscription to each event; Dispose(true) removes one through
        /// UnhookContextEvents.
        /// </summary>
        protected void HookContextEvents()
        {
            if (Context != null)
            {
                Context.RuntimeVariableSet += this.Context_RuntimeVariableSet;
                Context.ResourcesChanged += this.Context_ResourcesChanged;
                Context.CloudLabelsChanged += this.Context_CloudLabelsChanged;
            }
        }

        protected void UnhookContextEvents()
        {
            if (Context != null)
            {
                Context.RuntimeVariableSet -= this.Context_RuntimeVariableSet;
                Context.ResourcesChanged -= this.Context_ResourcesChanged;
                Context.CloudLabelsChanged -= this.Context_CloudLabelsChanged;
            }
        }

        private void Context_RuntimeVariableSet(object? sender, VariableSetEventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.HandleRuntimeVariableSet(e);
        }

        /// <summary>
        /// Only the language system variable is forwarded, as its new value, to
        /// HandleLanguageChanged; other variables are ignored unless a subclass overrides this.
        /// </summary>
        protected virtual void HandleRuntimeVariableSet(VariableSetEventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (e.IsName(ContentManager.DataModel.Channel.SystemVariableNameLanguage))
            {
                this.HandleLanguageChanged(e.NewValue);
            }
        }

        protected virtual void HandleLanguageChanged(string? newLanguage)
        {
            if (this.IsDisposed)
            {
                return;
            }
            // do nothing
        }

        private void Context_ResourcesChanged(object? sender, EventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.HandleResourcesChanged();
        }

        protected virtual void HandleResourcesChanged()
        {
            if (this.IsDisposed)
            {
                return;
            }
            // do nothing
        }

        private void Context_CloudLabelsChanged(object? sender, EventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.HandleCloudLabelsChanged();
        }

        protected virtual void HandleCloudLabelsChanged()
        {
            if (this.IsDisposed)
            {
                return;
            }
            // do nothing
        }

        /// <summary>
        /// Throws ObjectDisposedException after disposal. The returned document becomes
        /// CachedDocument with this object as its listener, and the previous one is released.
        /// canUse tells the caller whether to apply the document now.
        /// </summary>
        protected CachedDocument RetrieveDocument(CachedDocumentRequest request, out bool canUse)
        {
            lock (this._lock)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException("Asset: " + this);
                }

                CachedDocument cachedDoc = request.Retrieve(this, out canUse);
                this.SetCachedDoc(cachedDoc);

                return cachedDoc;
            }
        }

        protected void HandleAssetNotAvailable(string message)
        {
            AssetsErrorEventArgs e = new AssetsErrorEventArgs(new RuntimeError(message));
            this.OnError(e);
        }

        /// <summary>
        /// The object cast forces a reference comparison, so setting the same document again does
        /// nothing and never releases it. The old document is unregistered and released after the
        /// lock block; when called from Dispose, which already holds _lock, that still happens
        /// under the lock.
        /// </summary>
        private void SetCachedDoc(CachedDocument? cachedDoc)
        {
            CachedDocument? oldDoc;
            lock (this._lock)
            {
                if ((Object?)this._cachedDoc == cachedDoc)
                {
                    return;
                }

                oldDoc = this._cachedDoc;

                this._cachedDoc = cachedDoc;
                if (this._cachedDoc != null)
                {
                    this._cachedDoc.AddListener(this);
                }
            }

            if (oldDoc != null)
            {
                oldDoc.RemoveListener(this);
                oldDoc.Release();
            }
        }

        protected LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties properties, Event sourceEvent, int? dataHashCode)
        {
            return Settings.DownloadService.CreateLiveDataRetriever(properties, Context, sourceEvent, dataHashCode);
        }

        /// <summary>
        /// Both overloads go through the shared download service with this object's Context; the
        /// second also passes an update interval.
        /// </summary>
        protected CachedDocumentRequest RequestCachedDocument(DynamicUrl url, StrategyInfo strategyInfo)
        {
            return Settings.DownloadService.RequestCachedDocument(url, Context, strategyInfo);
        }

        protected CachedDocumentRequest RequestCachedDocument(DynamicUrl url, StrategyInfo strategyInfo, TimeSpan updateInterval)
        {
            return Settings.DownloadService.RequestCachedDocument(url, Context, strategyInfo, updateInterval);
        }

        /// <summary>
        /// Does nothing when DynamicUrlUtil.CanDownload rejects the URL. Otherwise the image is
        /// requested at DesiredBackgroundSize and delivered to RetrieveBackgroundImageCallback.
        /// </summary>
        public void RetrieveBackgroundImageAsync(DynamicUrl url)
        {
            if (DynamicUrlUtil.CanDownload(url, Context) == true)
            {
                var docRequest = this.RequestCachedDocument(url, StrategyInfo.AnyWithSize(this.DesiredBackgroundSize));
                docRequest.RetrieveOnceAsync(RetrieveBackgroundImageCallback);
            }
        }

        /// <summary>
        /// Unlike SetCachedDoc, this adds no listener; the image is only held, and its predecessor
        /// is released.
        /// </summary>
        private void SetBackgroundImage(CachedDocument? image)
        {
            CachedDocument? oldImage;
            lock (this._lock)
            {
                if ((Object?)this._backgroundImage == image)
                {
                    return;
                }

                oldImage = this._backgroundImage;

                this._backgroundImage = image;
            }

            if (oldImage != null)
            {
                oldImage.Release();
            }
        }

        /// <summary>
        /// A result with content replaces the current image and raises BackgroundImageRetrieved. A
        /// failure is only logged and raises no Error event.
        /// </summary>
        private void RetrieveBackgroundImageCallback(CachedDocument image, Exception? error)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (image.HasContent == true)
            {
                this.SetBackgroundImage(image);
                this.OnBackgroundImageRetrieved(EventArgs.Empty);
            }
            else
            {
                // If asset cannot be found, probably want to raise error and play next
                Logging.Logger.Error("BaseAssets: Error retrieving background media at \"" + image.DynamicUrl + "\".", error);
            }
        }

        public event EventHandler? BackgroundImageRetrieved;

        protected virtual void OnBackgroundImageRetrieved(EventArgs e)
        {
            BackgroundImageRetrieved?.Invoke(this, e);
        }

        public event EventHandler<AssetsErrorEventArgs>? Error;

        protected virtual void OnError(AssetsErrorEventArgs ea)
        {
            Error?.Invoke(this, ea);
        }

        /// <summary>
        /// Wraps an exception in AssetsErrorEventArgs so subclasses can report download errors
        /// together with a path.
        /// </summary>
        protected virtual void OnError(Exception error, string? dynamicUrlPath = null)
        {
            this.OnError(new AssetsErrorEventArgs(new RuntimeError(error), dynamicUrlPath));
        }

        /// <summary>
        /// Only GET URLs yield a path; a null document or any other request method gives an empty
        /// string.
        /// </summary>
        protected string PathForCachedDocument(CachedDocument? doc)
        {
            string path = string.Empty;

            if (doc != null)
            {
                if (doc.DynamicUrl.Method == DynamicUrl.RequestMethod.Get)
                {
                    path = doc.DynamicUrl.Path; // Returns empty for web requests
                }
            }

            return path;
        }

        protected virtual bool HaveAlternateContent
        {
            get
            {
                return ContentPlayer.HasAlternateContent(this.Content);
            }
        }

        /// <summary>
        /// Example: Url=a%20b gives a DynamicUrl for "a b". CacheData=true sets CacheData, while
        /// CacheData=yes is logged and leaves it as DynamicUrl created it. Without a Url key the
        /// result is null and CacheData is not read.
        /// </summary>
        internal static DynamicUrl? GetLocationFromArguments(QueryContainer? arguments)
        {
            DynamicUrl? result = null;

            string? url;
            if (arguments != null && arguments.Pairs.TryGetValue(ArgumentKeyUrl, out url) == true)
            {
                url = System.Uri.UnescapeDataString(url);
                result = new DynamicUrl(url);

                string? cacheDataValue;
                if (arguments.Pairs.TryGetValue(ArgumentKeyCacheData, out cacheDataValue) == true)
                {
                    bool cacheData;
                    if (bool.TryParse(cacheDataValue, out cacheData) == true)
                    {
                        result.CacheData = cacheData;
                    }
                    else
                    {
                        Logging.Logger.Warn("Error while parsing value for \"CacheData\". Value is \"" + cacheDataValue + "\".");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The default listener callbacks do nothing beyond the disposed check; subclasses override
        /// them.
        /// </summary>
        public virtual void CachedDocumentChanging(CachedDocument doc, object? currentContent, object? proposedContent, ref CachedDocumentChangingResult result)
        {
            if (this.IsDisposed)
            {
                return;
            }
        }

        public virtual void CachedDocumentChanged(CachedDocument doc, object content)
        {
            if (this.IsDisposed)
            {
                return;
            }
        }

        public virtual void CachedDocumentError(CachedDocument doc, Exception error)
        {
            if (this.IsDisposed)
            {
                return;
            }
        }

        /// <summary>
        /// Read under _lock, so a caller waits for a Dispose in progress to finish.
        /// </summary>
        public virtual bool IsDisposed
        {
            get
            {
                lock (this._lock)
                {
                    return _isDisposed;
                }
            }
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set; documents and event
        /// subscriptions are not touched from the finalizer.
        /// </summary>
        ~BaseAssets()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls return at once. Managed cleanup runs only when disposing, and the flag is
        /// set last, still under the lock.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this._lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.UnhookContextEvents();
                    this.SetBackgroundImage(null);
                    this.SetCachedDoc(null);
                }

                this._isDisposed = true;
            }
        }
    }
}
