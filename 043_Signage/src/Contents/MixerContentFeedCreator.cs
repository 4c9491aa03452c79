/*
 * Builds a ContentFeedContent from mixer content by downloading a JSON payload that lists data
 * sources. Start requests the cached document from the download service, using a location from the
 * arguments or the content's own URL, and registers as its listener. It handles existing content
 * at once, or reports an error if the document is already in failure timeout. Each later change
 * re-parses the payload and raises Created with a fresh feed. Download errors are raised only
 * while the document has no content. The first payload item becomes the feed's URL and the
 * remaining items become union joins. Dispose detaches and releases the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;

namespace Signage.Contents
{
    internal class MixerContentFeedCreator : IContentFeedCreator, ICachedDocumentListener, IDisposable
    {
        private readonly MixerContent _mixerContent;
        /// <summary>
        /// This is the document this instance listens to and holds. It is replaced only through
        /// SetCachedDoc, under _lock.
        /// </summary>
        private CachedDocument? _cachedDoc;
        private readonly object _lock = new object();

        public MixerContentFeedCreator(MixerContent content)
        {
            _mixerContent = content ?? throw new ArgumentNullException(nameof(content));
        }

        public bool ForwardPlayBehaviors { get { return _mixerContent.ForwardPlayBehaviors; } }

        public void Start(IPlayerContext context, QueryContainer? arguments)
        {
            ICachedDocumentRequester lookupSvc = Settings.DownloadService;
            // Requests the text strategy, which HandleCachedDocumentUpdate relies on when it casts
            // Strategy to TextStrategy.
            CachedDocumentRequest request = lookupSvc.RequestCachedDocument(MixerDataUrl(arguments), context, StrategyInfo.Text, _mixerContent.UpdateInterval);
            // Captured before Retrieve, so the failure-timeout check measures from the moment the
            // request began.
            DateTime startTime = DateTime.Now;
            CachedDocument cachedDoc = request.Retrieve(this, out bool hasContent);
            SetCachedDoc(cachedDoc);
            if (hasContent)
            {
                HandleCachedDocumentUpdate(cachedDoc);
                return;
            }
            // With no content and no timeout, nothing is raised yet, and the outcome arrives later
            // through CachedDocumentChanged or CachedDocumentError.
            if (cachedDoc.IsInFailureTimeout(startTime))
                HandleDataNotAvailable(cachedDoc);
        }

        public void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result)
        {
            // Nothing to do
        }

        public void CachedDocumentChanged(CachedDocument doc, object content)
        {
            // Drops notifications that arrive after Dispose.
            if (IsDisposed) return;
            HandleCachedDocumentUpdate(doc);
        }

        public void CachedDocumentError(CachedDocument doc, Exception error)
        {
            if (IsDisposed) return;
            // Errors are ignored while older content exists, so a failed refresh keeps the last
            // feed that was raised.
            if(!doc.HasContent)
                OnError(FieldEventArgs.Create(error.Message));
        }

        protected virtual void OnError(FieldEventArgs<string> e)
        {
            EventHandler<FieldEventArgs<string>>? eh = Error;

            if (eh != null)
            {
                eh(this, e);
            }
        }

        public event EventHandler<FieldEventArgs<string>>? Error;

        private void HandleDataNotAvailable(CachedDocument cachedDoc)
        {
            OnError(FieldEventArgs.Create("Unable to retrieve mixer data at " + cachedDoc.DynamicUrl));
        }

        /// <summary>
        /// A location in the arguments overrides the configured URL. Null arguments, or arguments
        /// without a location, fall back to the content's DynamicUrl.
        /// </summary>
        private DynamicUrl MixerDataUrl(QueryContainer? arguments)
        {
            // Note: Remember to deal with UrlDialog here if needed.
            DynamicUrl? location = arguments != null ? Assets.BaseAssets.GetLocationFromArguments(arguments) : null;

            if (location == null)
                location = _mixerContent.DynamicUrl;

            return location;
        }

        /// <summary>
        /// Setting the same document again returns early, so it is neither added as a listener
        /// twice nor released. The new document gets the listener inside the lock, and the previous
        /// one is detached and released after it.
        /// </summary>
        private void SetCachedDoc(CachedDocument? cachedDoc)
        {
            CachedDocument? previousDoc;

            lock (_lock)
            {
                if (_cachedDoc == cachedDoc)
                    return;

                previousDoc = _cachedDoc;
                _cachedDoc = cachedDoc;

                if (_cachedDoc != null)
                    _cachedDoc.AddListener(this);
            }

            if (previousDoc != null)
            {
                previousDoc.RemoveListener(this);
                previousDoc.Release();
            }
        }

        private void HandleCachedDocumentUpdate(CachedDocument cachedDoc)
        {
            string? json = ((TextStrategy)cachedDoc.Strategy).Text();

            // Null text is reported as an error instead of being parsed.
            if (json == null)
            {
                OnError(FieldEventArgs.Create("Unable to retrieve mixer data at " + cachedDoc.DynamicUrl));
                return;
            }

            HandleMixerDataUpdated(json);
        }

        /// <summary>
        /// Any parse or configuration exception, including an empty item list, is turned into an
        /// Error event instead of leaving this method.
        /// </summary>
        private void HandleMixerDataUpdated(string json)
        {
            try
            {
                ContentFeedContent feedContent = ContentFeedFromJson(json);
                OnCreated(FieldEventArgs.Create(feedContent));
            }
            catch (Exception ex)
            {
                OnError(FieldEventArgs.Create(ex.Message));
            }
        }

        private ContentFeedContent ContentFeedFromJson(string json)
        {
            ContentSets.MixerPayload payload = ContentSets.MixerPayload.FromJson(json);
            CheckVersion(payload);

            // Copies playback settings from the mixer content. RememberPosition is always true for
            // feeds built here.
            ContentFeedContent feedContent = new ContentFeedContent
                                                 {
                                                     Duration = _mixerContent.Duration,
                                                     AlternateContentUniqueId = _mixerContent.AlternateContentUniqueId,
                                                     ForwardPlayBehaviors = _mixerContent.ForwardPlayBehaviors,
                                                     RememberPosition = true,
                                                     ScaleMode = _mixerContent.ScaleMode,
                                                     UpdateInterval = _mixerContent.UpdateInterval
                                                 };

            ConfigureContentFeedFromPayload(feedContent, payload);

            return feedContent;
        }

        private void CheckVersion(ContentSets.MixerPayload payload)
        {
            // Only version 1 passes silently. Other versions log a warning but still build the
            // feed.
            if (payload.Version != 1)
                Logging.Logger.Warn($"The mixer data version \"{payload.Version}\" for item  \"{this._mixerContent}\" is not supported." +
                    $"Item will still play but may act differently than expected.");
        }

        private void ConfigureContentFeedFromPayload(ContentFeedContent feedContent, ContentSets.MixerPayload payload)
        {
            // This exception is caught in HandleMixerDataUpdated and raised as Error.
            if (payload.Items == null || payload.Items.Length == 0)
                throw new ArgumentException("Mixer data has no items.");

            feedContent.DataFormat = new JsonDataFormat();

            feedContent.DynamicUrl = DynamicUrlFromPayloadItem(payload.Items[0]);

            feedContent.Joins = JoinsFromItems(payload);

            // Shuffle set gives default ShuffleProperties; otherwise the property is null.
            feedContent.Layout = new FreeFormEventListLayout
            {
                ShuffleProperties = payload.Shuffle ? new ShuffleProperties() : null
            };
        }

        private IEnumerable<JoinedDataSet>? JoinsFromItems(ContentSets.MixerPayload payload)
        {
            // For example, three items give joins for items 2 and 3, while a single item gives
            // null Joins.
            return payload.Items.Length < 2 ? null : payload.Items.Skip(1).Select(item => JoinFromItem(item)).ToList();
        }

        private JoinedDataSet JoinFromItem(ContentSets.MixerPayloadItem item) => new JoinedDataSet
                                                                  {
                                                                      DataFormat = new JsonDataFormat(),
                                                                      DynamicUrl = DynamicUrlFromPayloadItem(item),
                                                                      Join = new UnionJoin()
                                                                  };

        private DynamicUrl DynamicUrlFromPayloadItem(ContentSets.MixerPayloadItem item)
        {
            // Every payload URL uses FailOnMissingOrChangedDynamicVariable.
            return new DynamicUrl(item.Url) { DeploymentBehavior = DeploymentBehavior.FailOnMissingOrChangedDynamicVariable };
        }

        public event EventHandler<FieldEventArgs<ContentFeedContent>>? Created;

        protected virtual void OnCreated(FieldEventArgs<ContentFeedContent> e)
        {
            EventHandler<FieldEventArgs<ContentFeedContent>>? eh = Created;

            if (eh != null)
            {
                eh(this, e);
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer only marks the instance disposed; the document is released only through
        /// Dispose.
        /// </summary>
        ~MixerContentFeedCreator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A second call returns here, so disposal runs once.
            if (IsDisposed) return;
            IsDisposed = true;
            if (disposing)
            {
                SetCachedDoc(null);
            }
        }
    }
}
