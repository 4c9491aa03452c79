/*
 * Keeps one data source's parsed event list up to date for its owning retriever, holding snapshots
 * that other threads can read. RetrieveAsync starts the work: URL-based formats request a cached
 * document and register this item as its listener, while other formats are parsed at once. The
 * cache's changing and changed callbacks parse new content, store it with its version, and report
 * to the owner, either as the first retrieval or as an update. Failures go to the owner as fatal
 * errors unless cached data is still usable or IgnoreErrors swaps in an empty list. Dispose
 * releases the cached document and makes later callbacks return early.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Parsers;

namespace ZalvaTro.Download.LiveData
{
    /// <summary> a single retriever of live data, linked to a single datasource.  Manages
    /// multi-threaded access to the retrieved data. </summary>
    public class LiveDataRetrieverItem : ICachedDocumentListener, IDisposable
    {
        protected readonly TimeSpan _updateInterval;

        //protects CachedDoc, _data, and _pendingData
        protected readonly object Lock = new object();

        protected readonly LiveDataRetriever Owner;
        protected readonly DynamicUrl DynamicUrl;
        private readonly DataParser _parser;
        protected CachedDocument CachedDoc;

        private readonly Join _detailJoin;
        private readonly DataFormat _dataFormat;
        /// <summary>
        /// Replaced as a whole by SetData, never changed in place, so a copy taken under Lock stays
        /// consistent.
        /// </summary>
        private List<Event> _data;
        private int _version;

        /// <summary>
        /// Content parsed in CachedDocumentChanging, held until CachedDocumentChanged consumes and
        /// clears it so the content is not parsed twice.
        /// </summary>
        private List<Event> _pendingData;

        /// <summary>
        /// Set just before a cached document is requested and cleared by CompleteRetrieval, so that
        /// the first delivery goes to CompleteInitialRetrieval and later ones count as updates.
        /// </summary>
        private bool _isInitialRetrieval;

        public List<Event> DataCopy
        {
            get
            {
                int version;
                return DataAndVersion(out version);
            }
        }

        /// <summary>
        /// Copies the list and reads the version under a single lock, so the pair always comes from
        /// the same SetData call; returns null before any data has been set.
        /// </summary>
        private List<Event> DataAndVersion(out int version)
        {
            lock (Lock)
            {
                List<Event> dataCopy = _data == null
                                           ? null
                                           : new List<Event>(_data);
                version = _version;
                return dataCopy;
            }
        }

        public int Version
        {
            get
            {
                lock (Lock)
                {
                    return _version;
                }
            }
        }

        public LiveDataRetrieverItem(LiveDataRetriever owner,
                                     DynamicUrl dynamicUrl,
                                     DataFormat dataFormat,
                                     TimeSpan updateInterval,
                                     Join detailJoin,
                                     IFileRetriever fileRetriever)
        {
            Owner = owner;
            // The URL and format are cloned, so later changes to the caller's objects do not
            // affect this item; a null URL or format throws, while a null detail join just turns
            // joining off.
            DynamicUrl = (DynamicUrl)(dynamicUrl?.Clone() ?? throw new ArgumentNullException(nameof(dynamicUrl)));
            _dataFormat = (DataFormat)(dataFormat?.Clone() ?? throw new ArgumentNullException(nameof(dataFormat)));
            _updateInterval = updateInterval;
            _detailJoin = (Join)detailJoin?.Clone();
            _parser = DataParsing.CreateParser(dataFormat, owner.Context, fileRetriever);
        }

        public bool IgnoreErrors { get; set; }

        internal void Retrieve()
        {
            RetrieveAsync(url: null);
        }

        /// <summary> Directs creation of the dynamic URL and retrieval of
        /// its CachedDocument. </summary>
        public virtual async Task RetrieveAsync(DynamicUrl url)
        {
            if (_dataFormat.RequiresUrl)
            {
                if (url == null)
                {
                    url = DynamicUrl;
                }

                // When the format is not valid for the URL or the download is not allowed, no
                // request is made and the data is just the owner's source event, or an empty list.
                if (IsDataFormatValid(url)
                    && DynamicUrlUtil.CanDownload(url, Owner.Context))
                {
                    // Must be set before Retrieve, because the cache may call back into this item
                    // while the request is still running.
                    _isInitialRetrieval = true;

                    CachedDocumentRequest request = RequestCachedDocument(url);

                    DateTime now = DateTime.Now;
                    // retrieveStarted tells whether this call started a fetch; if it did, existing
                    // cached content is used at once, or replaced by empty data or an error,
                    // rather than waiting for a change notification.
                    CachedDocument doc = request.Retrieve(this, out bool retrieveStarted);
                    SetCachedDoc(doc);

                    if (retrieveStarted)
                    {
                        if (CanUseCachedData(doc))
                        {
                            CachedDocumentChanged(doc);
                        }
                        else if (IgnoreErrors)
                        {
                            UseEmptyData();
                        }
                        else
                        {
                            HandleDataNotAvailable();
                        }
                    }
                    else if (doc.IsInFailureTimeout(now))
                    {
                        HandleDataNotAvailable();
                    }
                }
                else
                {
                    List<Event> events = new();
                    if (Owner.SourceEvent != null)
                    {
                        events.Add(Owner.SourceEvent);
                    }
                    CompleteInitialRetrieval(events, 0);
                }
            }
            else
            {
                List<Event> events;
                try
                {
                    // Formats that need no URL are parsed with a null stream; a parse exception is
                    // logged and becomes null data, which CompleteInitialRetrieval treats as an
                    // error unless IgnoreErrors is set.
                    events = await _parser.ParsedDataFromStreamAsync(null);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error while parsing live data. Data likely corrupted.", ex);
                    events = null;
                }

                CompleteInitialRetrieval(events, version: 0);
            }
        }

        private void HandleDataNotAvailable()
        {
            // With fallback content the message reads "Last update was unsuccessful; invoking
            // alternate content."; without it, "Last update was unsuccessful."
            string message = "Last update was unsuccessful";
            if (Owner.HasFallbackContent)
            {
                message += "; invoking alternate content";
            }
            message += ".";

            HandleError(message);
        }

        private CachedDocumentRequest RequestCachedDocument(DynamicUrl location)
        {
            return Owner.CachedDocumentRequester.RequestCachedDocument(location,
                                                                       Owner.Context,
                                                                       StrategyInfo.LiveData,
                                                                       _updateInterval);
        }

        private bool IsDataFormatValid(DynamicUrl url)
        {
            bool okay = true;

            if (url.IsResource)
            {
                // Resource URLs accept only exactly XmlDataFormat, so a subclass fails the type
                // test; URLs that are not resources always pass.
                okay = _dataFormat.GetType() == typeof(XmlDataFormat);
                if (!okay)
                    Logging.Logger.Warn($"DataFormat {_dataFormat.GetType().Name} is not compatible with URL '{url}'.");
            }

            return okay;
        }

        private void CompleteInitialRetrieval(List<Event> data, int version)
        {
            // Null data becomes an empty list with version 0 when IgnoreErrors is set; otherwise
            // the error is raised and the owner is never told the item was retrieved.
            if (data == null)
            {
                if (IgnoreErrors)
                {
                    data = new List<Event>();
                    version = 0;
                }
                else
                {
                    HandleError("Unable to parse data, since none was provided.");
                    return;
                }
            }

            data = JoinDetailDataIfNeeded(data);

            SetData(data, version);

            Owner.ItemInitiallyRetrieved(this);
        }

        /// <summary>
        /// Filters the events only when both a detail join and an owner source event exist. The
        /// shared container holds the whole list, and each event is set in turn as the current one
        /// for the evaluator; for example, 5 events of which 2 match give a new list of 2.
        /// Otherwise the same list instance is returned.
        /// </summary>
        private List<Event> JoinDetailDataIfNeeded(List<Event> data)
        {
            if (_detailJoin != null
                && Owner.SourceEvent != null)
            {
                List<Event> joinedData = new();
                LiveDataContainer container = Owner.CreateEventDataContainer();

                container.EventList = data;
                foreach (Event e in container.EventList)
                {
                    container.Event = e;
                    if (Owner.LiveDataService.LiveDataEvaluator.JoinMatches(_detailJoin, container))
                    {
                        joinedData.Add(e);
                    }
                }

                return joinedData;
            }

            return data;
        }

        private void SetData(List<Event> data, int version)
        {
            lock (Lock)
            {
                _data = data;
                _version = version;
            }
        }

        /// <summary>
        /// Decides whether a document's content may be used after a failed update. Success with
        /// content is always usable and missing content never is. Stale content is usable only if
        /// the document's deployment behavior is exactly Minimization, Persistence and Caching
        /// together; then a zero StaleDuration allows any age, while for example a 10 minute
        /// StaleDuration with a 4 minute old document allows use, and a negative duration never
        /// does.
        /// </summary>
        private bool CanUseCachedData(CachedDocument doc)
        {
            string why;
            bool result;
            if (doc.HasContent && doc.LastUpdateSuccessful)
            {
                result = true;
                why = null;
            }
            else if (!doc.HasContent)
            {
                result = false;
                why = "Last update not successful and no content, do not use data";
            }
            else
            {
                if (doc.DynamicUrl.DeploymentBehavior != (DeploymentBehavior.Minimization |
                                                          DeploymentBehavior.Persistence |
                                                          DeploymentBehavior.Caching))
                {
                    result = false;
                    why = "Last update not successful and has content but not caching, do not use data since it is immediately stale";
                }
                else if (Owner.StaleDuration == TimeSpan.Zero)
                {
                    result = true;
                    why = "Last update not successful, has content and duration is infinite (zero), use data";
                }
                else
                {
                    bool durationOk = Owner.StaleDuration > TimeSpan.Zero && doc.Age <= Owner.StaleDuration;
                    result = durationOk;
                    why = $"Last update not successful and has content, use data if stale duration is set and time since last successful time is within the window: {durationOk}";
                }
            }

            // The reason is logged only at debug level, and there is none to log for the plain
            // success case.
            if (Logging.IsDebugEnabled
                && (why != null))
            {
                string who = $"{nameof(LiveDataRetrieverItem)}.{nameof(CanUseCachedData)}";

                Logging.Logger.Debug($"{who}: {why}");
            }

            return result;
        }

        /// <summary>
        /// Runs before the cache accepts new content. It returns at once if an earlier listener
        /// already marked the change as failed; the checks under the lock only log problems and do
        /// not stop the parse.
        /// </summary>
        public virtual void CachedDocumentChanging(CachedDocument doc,
                                                   object currentContent,
                                                   object proposedContent,
                                                   ref CachedDocumentChangingResult result)
        {
            if (result == CachedDocumentChangingResult.Failure)
            {
                return;
            }

            lock (Lock)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (doc == null)
                {
                    Logging.Logger.Error($"{nameof(CachedDocumentChanging)}: doc was null.");
                }
                else if (doc.IsDisposed)
                {
                    Logging.Logger.Error($"{nameof(CachedDocumentChanging)}: doc has been disposed of.");
                }
                else if (doc.Strategy == null)
                {
                    Logging.Logger.Error($"{nameof(CachedDocumentChanging)}: Strategy was null.");
                }
                else if (!(doc.Strategy is LiveDataStrategy _))
                {
                    Logging.Logger.Error($"{nameof(CachedDocumentChanging)}:"
                        + $" Expected a strategy of type {nameof(LiveDataStrategy)}"
                        + $" but got a strategy of type {doc.Strategy.GetType()}.");
                }
            }

            // Parsing happens outside the lock, so readers of DataCopy and Version are not blocked
            // while it runs. A null result marks the change as failed, and the null is still
            // stored as the pending data.
            var pendingData = LiveDataStrategy.EventList(_parser, proposedContent);
            if (pendingData == null)
            {
                Logging.Logger.Error($"{nameof(CachedDocumentChanging)}: Expected pending data, but there was none.");
                result = CachedDocumentChangingResult.Failure;
            }

            lock (Lock)
            {
                _pendingData = pendingData;
            }
        }

        /// <summary> Invoked when content has changed.</summary>
        public void CachedDocumentChanged(CachedDocument doc, object content)
        {
            CachedDocumentChanged(doc);
        }

        /// <summary>
        /// Takes the pending parse and the document's version if there is one; otherwise asks the
        /// document's live data strategy for the event list and version. A missing strategy leaves
        /// data null, which CompleteRetrieval reports as an error. Delivery to the owner happens
        /// after the lock is released.
        /// </summary>
        protected virtual void CachedDocumentChanged(CachedDocument cachedDoc)
        {
            SetCachedDoc(cachedDoc);

            List<Event> data = null;
            int version = 0;

            lock (Lock)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_pendingData != null)
                {
                    data = _pendingData;
                    _pendingData = null;
                    version = cachedDoc.Version;
                }
                else
                {
                    LiveDataStrategy strategy = cachedDoc.Strategy as LiveDataStrategy;
                    if (strategy != null)
                    {
                        data = strategy.EventList(_parser, out version);
                    }
                    else
                    {
                        Logging.Logger.ErrorFormat("Missing live data strategy for cached document. Location: \"{0}\".", cachedDoc.DynamicUrl);
                    }
                }
            }

            CompleteRetrieval(data, version);
        }

        /// <summary>
        /// Reads and clears the initial flag in one locked step, so only one delivery can take the
        /// initial path. Later non-null data replaces the stored list and calls ItemUpdated; later
        /// null data is a fatal error.
        /// </summary>
        protected virtual void CompleteRetrieval(List<Event> data, int version)
        {
            bool initialRetrieval;
            lock (Lock)
            {
                initialRetrieval = _isInitialRetrieval;
                _isInitialRetrieval = false;
            }

            if (initialRetrieval)
            {
                CompleteInitialRetrieval(data, version);
            }
            else if (data != null)
            {
                SetData(data, version);
                Owner.ItemUpdated();
            }
            else
            {
                HandleError("LiveDataRetrieverItem: Received data changed notification with unusable data after initial retrieval.");
            }
        }

        /// <summary>
        /// If the cached content is still usable under CanUseCachedData, the error is dropped and
        /// the data already stored stays in place.
        /// </summary>
        public virtual void CachedDocumentError(CachedDocument doc, Exception error)
        {
            lock (Lock)
            {
                if (IsDisposed)
                {
                    return;
                }
            }

            if (!CanUseCachedData(doc))
            {
                if (IgnoreErrors)
                {
                    Logging.Logger.Warn("LiveDataRetrieverItem.CachedDocumentError: Ignoring and using empty data set.", error);
                    UseEmptyData();
                }
                else
                {
                    HandleError(error);
                }
            }
        }

        /// <summary>
        /// Goes through CompleteRetrieval, so empty data counts as the initial retrieval when that
        /// is still pending and as an update otherwise.
        /// </summary>
        protected void UseEmptyData()
        {
            CompleteRetrieval(new List<Event>(), version: 0);
        }

        private void HandleError(string message)
        {
            Owner.RaiseFatalError(message);
        }

        private void HandleError(Exception error)
        {
            Owner.RaiseFatalError(error);
        }

        ~LiveDataRetrieverItem()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the cached document; a finalizer call does nothing.
        /// The document is released before IsDisposed is set, so SetCachedDoc takes its normal path
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!IsDisposed)
                {
                    SetCachedDoc(null);
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Swaps the reference under the lock and releases the old document outside it. Setting the
        /// same document again does nothing, so it is not released while still in use.
        /// </summary>
        private void SetCachedDoc(CachedDocument value)
        {
            CachedDocument oldValue;
            lock (Lock)
            {
                //prevent needless overwork
                if (CachedDoc == value)
                    return;
                oldValue = CachedDoc;
                CachedDoc = value;
            }
            if (oldValue != null)
            {
                oldValue.RemoveListener(this);
                oldValue.Release();
            }
            // A document that arrives after disposal is detached and released at once, so a
            // disposed item keeps no listener registered.
            if (IsDisposed)
            {
                value.RemoveListener(this);
                value.Release();
            }
        }

        protected bool IsDisposed { get; private set; }
    }
}
