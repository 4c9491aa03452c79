/*
 * Keeps one document, addressed by a DynamicUrl, loaded and up to date, and raises listener
 * callbacks when its content changes or an update fails. Content comes from a stream given to the
 * constructor, from a local copy found by Initialize, or from a download run through
 * CachedDocumentDownload, either synchronously or asynchronously. Each download ends in
 * HandleDownloadCompleted or HandleDownloadFailed. These load content through a strategy created
 * once from StrategyInfo, pass it to SetContent, which lets listeners veto it and commits any
 * pending permanent copy, record statistics, and finish in CompleteUpdate, which re-arms the
 * refresh timer. Mutable state is guarded by _lock. Callers construct the document and then call
 * Initialize, because only CheckTimer starts periodic refreshes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using static Logging;
using Timer = System.Timers.Timer;

namespace ZalvaTro.Download.Cache
{
    public class CachedDocument : IDisposable
    {
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Records why the timer was last armed, so Timer_Elapsed knows whether to recompute the
        /// schedule or start a refresh.
        /// </summary>
        private enum TimerElapsedReason
        {
            FailureTimeoutExpired, UpdateIntervalExpired
        }

        /// <summary>
        /// Zero interval: CheckTimer arms a timer only for intervals above zero, so a document
        /// using this value is never refreshed on a schedule.
        /// </summary>
        public static readonly TimeSpan NeverStale = TimeSpan.Zero;
        /// <summary>
        /// Starts at MinValue, so the first CheckTimer sees a large negative remainder and starts
        /// an update at once.
        /// </summary>
        public DateTime LastCheckTime { get; private set; } = DateTime.MinValue;
        private DateTime _lastFailedUpdateTime = DateTime.MinValue;
        private DateTime _lastSuccessfulUpdateTime = DateTime.MinValue;

        /// <summary>
        /// Length of the pause in scheduled updates once MaxAllowedConsecutiveFailures failures in
        /// a row have been recorded.
        /// </summary>
        private readonly TimeSpan _failureTimeoutDuration = TimeSpan.FromMinutes(15);

        private string _localPath;
        /// <summary>
        /// Set from the service's commit result; when true, Dispose deletes the file at _localPath.
        /// </summary>
        private bool _ownsLocalFile;
        private string _shortcutPath;

        /// <summary>
        /// Kept so Dispose can report the final path, shortcut, modification date and ETag back to
        /// the info this document was loaded from.
        /// </summary>
        private InitialLocalCopyInfo _initialInfo;

        private TimeSpan _updateInterval = NeverStale;
        private readonly List<ICachedDocumentListener> _listeners = new List<ICachedDocumentListener>();

        private Timer _timer;
        private TimerElapsedReason _elapsedReason = TimerElapsedReason.UpdateIntervalExpired;
        private DateTime? _lastModifiedDate;
        /// <summary>
        /// Becomes true after the first successful update and never resets; only then do 401, 403
        /// and 404 responses disable scheduled refreshes.
        /// </summary>
        private bool _hasOneSuccessfulRetrieval;

        private int _consecutiveFailureCount = 0;
        private const int MaxAllowedConsecutiveFailures = 5;
        private bool _updateIntervalCheckDisabled = false;
        /// <summary>
        /// Latched by a 410 Gone response; once set, no retrieval path or timer runs again for this
        /// document.
        /// </summary>
        private bool _isHttpStatusGone = false;

        private readonly ICachedDocumentService _service;

        /// <summary>
        /// Throws on a null service, url, strategyInfo or downloadService; context may be null
        /// here. When strategyInfo allows any strategy and the URL is content, the Content strategy
        /// info is used instead.
        /// </summary>
        public CachedDocument(
            ICachedDocumentService service,
            DynamicUrl url,
            TimeSpan updateInterval,
            IPlayerContext context,
            IDownloadService downloadService,
            StrategyInfo strategyInfo)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            ArgumentNullException.ThrowIfNull(url, nameof(url));
            ArgumentNullException.ThrowIfNull(strategyInfo, nameof(strategyInfo));
            _downloadService  = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            StrategyInfo      = strategyInfo.AllowAny && url.IsContent ? Cache.StrategyInfo.Content : strategyInfo;
            DynamicUrl        = (DynamicUrl) url.Clone();
            // _updateInterval still equals NeverStale at this point, so SetUpdateIntervalInternal
            // takes any non-negative value as the starting interval.
            SetUpdateIntervalInternal(updateInterval);
            Context = context;
        }

        /// <summary>
        /// Loads content from a caller-supplied stream. The stream is written to a random temp file
        /// and then moved into the content cache. The stream itself is not disposed here, so the
        /// caller keeps ownership of it.
        /// </summary>
        public CachedDocument(
            ICachedDocumentService service,
            DynamicUrl url,
            TimeSpan updateInterval,
            IPlayerContext context,
            IDownloadService downloadService,
            StrategyInfo strategyInfo,
            Stream stream)
            : this(service, url, updateInterval, context, downloadService, strategyInfo)
        {
            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (FileStream tempStream = new FileStream(tempPath, FileMode.Create))
            {
                // Rewinds a seekable stream that has already been read, so the whole document is
                // copied. A non-seekable stream is copied from wherever it currently stands.
                if (stream.CanSeek && stream.Position > 0)
                    stream.Position = 0;
                stream.CopyTo(tempStream);
                tempStream.Flush();
            }

            string localPath = Paths.LocalContentCachePath();
            string fileName = DynamicUrlUtil.GetDescriptiveFileName(url, context, null, Paths.LocalContentCachePath());
            string destinationPath = Path.Combine(localPath, fileName);
            // An existing cache file with the same descriptive name is replaced.
            File.Move(tempPath, destinationPath, overwrite: true);

            SetContentFromInitialLocalCopy(new InitialLocalCopyInfo(destinationPath));
        }

        public StrategyInfo          StrategyInfo { get; }
        public virtual BaseStrategy  Strategy     { get; private set; }

        /// <summary>
        /// Zero while no strategy exists, for example before any content has loaded or after
        /// Dispose.
        /// </summary>
        public int Version => Strategy?.Version ?? 0;

        public string LocalPath
        {
            get
            {
                lock (_lock)
                    return _localPath;
            }
        }

        /// <summary>
        /// Drops the registered local copy and forgets the path. Because _localPath becomes null, a
        /// later Dispose will not delete the file, even if this document owned it.
        /// </summary>
        public void ClearFromDisk()
        {
            lock (_lock)
            {
                DiscardLocalCopy();
                _localPath = null;
            }
        }

        /// <summary>
        /// Prefers a temporary copy already handed over through TakeTemporaryLocalCopy. It asks the
        /// service for a permanent copy only when permanent storage is allowed. A load error is
        /// logged and not rethrown, so CheckTimer still runs and will schedule or start a download.
        /// </summary>
        public void Initialize()
        {
            InitialLocalCopyInfo initialCopy = FindInitialTemporaryLocalCopy();
            if (initialCopy == null && CanStorePermanently)
                initialCopy = _service.FindInitialPermanentLocalCopy(this);

            if (initialCopy != null)
            {
                try
                {
                    SetContentFromInitialLocalCopy(initialCopy);
                }
                catch (Exception ex)
                {
                    Logger.Error("CachedDocument: Error loading from local file at \"" +
                                 initialCopy.SourcePath + "\".", ex);
                }
            }

            CheckTimer();
        }

        private InitialLocalCopyInfo FindInitialTemporaryLocalCopy()
        {
            // The second argument is passed as null, unlike in the other path that builds this
            // info.
            if (_localCopy is TemporaryLocalCopy temporaryLocalCopy &&
                !string.IsNullOrEmpty(temporaryLocalCopy.SourcePath))
            {
                return new InitialLocalCopyInfo(
                    temporaryLocalCopy.SourcePath,
                    null,
                    temporaryLocalCopy.MimeType,
                    temporaryLocalCopy.DesiredExtension,
                    temporaryLocalCopy.LastModifiedDate,
                    temporaryLocalCopy.ETag);
            }
            return null;
        }

        /// <summary>
        /// The stream is closed after loading unless the strategy returned that same stream as the
        /// content. Statistics reuse the current LastCheckTime rather than now, so a check time set
        /// by TakeTemporaryLocalCopy still governs when the next refresh is due.
        /// </summary>
        private void SetContentFromInitialLocalCopy(InitialLocalCopyInfo info)
        {
            _initialInfo = info ?? throw new ArgumentNullException(nameof(info));
            object content = null;
            FileStream stream = new FileStream(info.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                var details = new StrategyDetails { Extension = info.Extension, MimeType = info.MimeType };
                content     = EnsureStrategy(details).LoadFromStream(stream, DynamicUrl);
            }
            finally { if (!ReferenceEquals(stream, content)) stream.Dispose(); }

            SetContent(content);

            lock (_lock)
            {
                UpdateStatistics(true, info.MimeType, LastCheckTime, info.LastModifiedDate, info.ETag);
                _localPath = info.SourcePath;
            }
        }

        /// <summary>
        /// Measured from the last success. Before any success or first failure it is measured from
        /// DateTime.MinValue, so it is very large.
        /// </summary>
        public TimeSpan Age => DateTime.UtcNow - _lastSuccessfulUpdateTime;

        public virtual bool LastUpdateSuccessful { get; private set; }

        /// <summary>
        /// Only RetrieveAsync sets _cancelTokenSource, and CompleteUpdate clears it, so this flag
        /// covers asynchronous retrievals alone.
        /// </summary>
        private bool IsRetrieving
        {
            get
            {
                lock (_lock)
                    return _cancelTokenSource != null;
            }
        }

        public TimeSpan UpdateInterval
        {
            get
            {
                lock (_lock)
                    return _updateInterval;
            }
            set
            {
                lock (_lock)
                {
                    var oldValue = _updateInterval;
                    // The internal setter may ignore the value, so the comparison below uses the
                    // stored result and not the requested value.
                    SetUpdateIntervalInternal(value);

                    // Only do this if we're changing the interval.
                    if (oldValue != _updateInterval)
                        CheckTimer();
                }
            }
        }

        /// <summary>
        /// Throws on a negative interval. Otherwise the interval can only shrink, unless it is
        /// still NeverStale. For example, with a current value of 10 minutes, a proposal of 5
        /// minutes is stored, while 20 minutes or zero leave 10 minutes in place.
        /// </summary>
        private void SetUpdateIntervalInternal(TimeSpan value)
        {
            if (value < TimeSpan.Zero)
                throw new ArgumentException("Update interval can't be less than zero.");

            lock (_lock)
            {
                // If we currently have an update interval that represents an infinite time span,
                // save the proposed value. Otherwise save the proposed value only if it
                // isn't infinite and is less than our current value.
                if (_updateInterval == NeverStale || (value != NeverStale && value < _updateInterval))
                    _updateInterval = value;
            }
        }

        /// <summary>
        /// Arms the timer for whichever comes first: the end of the failure timeout, or the point
        /// where LastCheckTime plus the interval has passed. If neither is in the future, it stops
        /// the timer and starts an update immediately. A zero interval, a Gone status or an async
        /// retrieval in progress stops the timer instead.
        /// </summary>
        private void CheckTimer()
        {
            if (!_service.CanCheckTimer)
                return;

            lock (_lock)
            {
                if (IsDisposed)
                    return;

                if (_updateInterval > TimeSpan.Zero &&
                    !_isHttpStatusGone &&
                    !IsRetrieving)
                {
                    // Create a timer with a value appropriate to when the content goes stale. Timer will stop elapsing when this object is disposed.
                    DateTime now = DateTime.UtcNow;
                    // Example: last check at 10:00, a 30 minute interval and now 10:20 give a 10
                    // minute remainder, so the timer is set to 600000 ms.
                    TimeSpan updateIntervalRemainder = LastCheckTime + _updateInterval - now;
                    TimeSpan? failureTimeoutRemainder = RemainingFailureTimeoutDuration(now);

                    if (failureTimeoutRemainder != null || updateIntervalRemainder > TimeSpan.Zero)
                    {
                        // The remaining failure timeout takes precedence over the remaining update interval.
                        double milliUntilTimeout = (failureTimeoutRemainder ?? updateIntervalRemainder).TotalMilliseconds;

                        bool setInterval;
                        if (_timer == null)
                        {
                            // AutoReset keeps the timer firing at the same interval until it is
                            // disposed or its interval is changed here.
                            _timer = new Timer { AutoReset = true };
                            _timer.Elapsed += Timer_Elapsed;
                            setInterval = true;
                        }
                        else
                            setInterval = failureTimeoutRemainder != null || milliUntilTimeout < _timer.Interval;

                        if (setInterval)
                        {
                            // System.Timers.Timer rejects intervals above Int32.MaxValue
                            // milliseconds, which is about 24.8 days.
                            milliUntilTimeout = Math.Min(milliUntilTimeout, int.MaxValue);
                            _timer.Interval = milliUntilTimeout;
                            _elapsedReason = failureTimeoutRemainder != null
                                                 ? TimerElapsedReason.FailureTimeoutExpired
                                                 : TimerElapsedReason.UpdateIntervalExpired;
                        }

                        _timer.Start();
                        return;
                    }

                    DisposeTimer();
                    // Runs with _lock held. DisposeTimer and RetrieveAsync take the same lock
                    // again, which Monitor allows on one thread.
                    UpdateAsync();
                    return;
                }

                DisposeTimer();
            }
        }

        /// <summary>
        /// Swaps the field under the lock and disposes outside it. Unsubscribing first stops a
        /// disposed timer from calling Timer_Elapsed.
        /// </summary>
        private void DisposeTimer()
        {
            Timer timer;
            lock (_lock)
            {
                timer  = _timer;
                _timer = null;
            }

            if (timer != null)
            {
                timer.Elapsed -= Timer_Elapsed;
                timer.Dispose();
            }
        }

        public DynamicUrl DynamicUrl { get; }

        public IPlayerContext Context { get; }

        private string LocalCopyDirectory => _service.LocalCopyDirectory;

        public virtual bool HasContent => Strategy?.HasContent(this) ?? false;

        /// <summary>
        /// Requires Strategy to be non-null; every caller runs EnsureStrategy first. A listener
        /// Failure discards the local copy and leaves the content unchanged. A Pending result while
        /// a permanent copy awaits commit keeps that copy and returns true without applying the
        /// content yet. Otherwise the copy is committed before the content is assigned and Changed
        /// is raised.
        /// </summary>
        private bool SetContent(object newValue)
        {
            if (IsDisposed)
            {
                Logger.Error("SetContent: Failed to set content. Document is disposed.");
                return false;
            }

            BaseStrategy strategy = Strategy;
            object oldValue = strategy.Content;

            var result = CachedDocumentChangingResult.Success;
            NotifyChanging(oldValue, newValue, ref result);
            if (result == CachedDocumentChangingResult.Failure)
            {
                Logger.Error("SetContent: Failed to set content. CachedDocumentChanging returned Failure.");
                DiscardLocalCopy();
                return false;
            }

            lock (_lock)
            {
                if (result == CachedDocumentChangingResult.Pending && _localCopy is PermanentLocalCopy)
                {
                    if (Logging.IsDebugEnabled)
                        Logger.Debug("CachedDocument: Retaining pending local copy at " + _localCopy.SourcePath);
                    return true;
                }
            }

            if (!CommitPermanentLocalCopy())
                return false;

            strategy.Content = newValue;
            NotifyChanged(newValue);
            return true;
        }

        /// <summary>
        /// The strategy is created once. The details of whichever call comes first decide its type,
        /// and later details are ignored.
        /// </summary>
        private BaseStrategy EnsureStrategy(StrategyDetails details)
        {
            lock (_lock)
                return Strategy ?? (Strategy = StrategyInfo.CreateStrategy(details));
        }

        /// <summary>
        /// Listeners see the outcome of earlier listeners through result. Once any listener sets
        /// Failure, the rest are skipped. A listener that throws is logged and treated as having
        /// left result unchanged.
        /// </summary>
        private void NotifyChanging(object current, object proposed, ref CachedDocumentChangingResult result)
        {
            foreach (ICachedDocumentListener listener in Listeners())
            {
                if (IsDisposed)
                    break;

                if (result == CachedDocumentChangingResult.Failure)
                    return;

                try
                {
                    listener.CachedDocumentChanging(this, current, proposed, ref result);
                }
                catch (Exception ex)
                {
                    Logger.Error("listener.CachedDocumentChanging raised an error. Ignoring.", ex);
                }
            }
        }

        private void NotifyChanged(object content)
        {
            // The service can suppress change notifications altogether.
            if (!_service.CanNotifyChanged)
                return;

            foreach (ICachedDocumentListener listener in Listeners())
            {
                if (IsDisposed)
                    return;

                try
                {
                    listener.CachedDocumentChanged(this, content);
                }
                catch (Exception ex)
                {
                    Logger.Error("listener.CachedDocumentChanged raised an error. Ignoring.", ex);
                }
            }
        }

        private void NotifyError(Exception error)
        {
            // Listeners always receive a non-null exception, including failures that had no
            // exception, such as SetContent returning false.
            if (error == null)
                error = new CachedDocumentUpdateException();

            foreach (ICachedDocumentListener listener in Listeners())
            {
                if (IsDisposed)
                    return;

                try
                {
                    listener.CachedDocumentError(this, error);
                }
                catch (Exception ex)
                {
                    Logger.Error("listener.CachedDocumentError raised an error. Ignoring.", ex);
                }
            }
        }

        /// <summary>
        /// Non-null only while the last update failed, at least MaxAllowedConsecutiveFailures
        /// failures have occurred in a row, and the timeout has not yet run out. Example: fifth
        /// failure at 10:00 and now 10:05 gives 10 minutes remaining; from 10:15 on it gives null.
        /// </summary>
        private TimeSpan? RemainingFailureTimeoutDuration(DateTime now)
        {
            lock (_lock)
            {
                TimeSpan? retval = null;
                if (LastUpdateSuccessful == false &&
                    _consecutiveFailureCount >= MaxAllowedConsecutiveFailures)
                {
                    TimeSpan remaining = _lastFailedUpdateTime + _failureTimeoutDuration - now;
                    if (remaining > TimeSpan.Zero)
                        retval = remaining;
                }

                return retval;
            }
        }

        public bool IsInFailureTimeout(DateTime now)
        {
            return RemainingFailureTimeoutDuration(now) != null;
        }

        public virtual string MimeType { get; private set; }

        /// <summary>
        /// Custom URLs never qualify. Otherwise a URL qualifies if permanent storage is wanted, or
        /// if it caches data and its deployment behavior is not Interactive.
        /// </summary>
        private bool CanStorePermanently =>
            !DynamicUrl.IsCustomUrl &&
            (WantStorePermanently ||
             DynamicUrl.CacheData &&
             DynamicUrl.DeploymentBehavior != DeploymentBehavior.Interactive);

        private bool CanStoreTemporarily => DynamicUrl.CanCache();

        public void PreferPermanentStorage() => _wantStorePermanently = true;

        public bool WantStorePermanently
        {
            get
            {
                if (DynamicUrl.IsCustomUrl)
                    return false;

                BaseStrategy strategy;
                bool strategyWantsStorePermanently;
                lock (_lock)
                {
                    strategy                   = Strategy;
                    strategyWantsStorePermanently = _wantStorePermanently;
                }

                // Once a strategy exists, its WantStoreOnDisk decides, and the flag set by
                // PreferPermanentStorage is ignored.
                return strategy?.WantStoreOnDisk ?? strategyWantsStorePermanently;
            }
        }

        public void AddListener(ICachedDocumentListener listener)
        {
            if (listener != null)
            {
                lock (_lock)
                {
                    if (!_listeners.Contains(listener))
                        _listeners.Add(listener);
                }
            }
        }

        public void RemoveListener(ICachedDocumentListener listener)
        {
            if (listener != null)
            {
                lock (_lock)
                    _listeners.Remove(listener);
            }
        }

        /// <summary>
        /// Returns a snapshot, so listeners can add or remove listeners during a callback without
        /// changing the list being enumerated.
        /// </summary>
        private IEnumerable<ICachedDocumentListener> Listeners()
        {
            lock (_lock)
                return _listeners.ToList();
        }

        public virtual void UpdateAsync() => RetrieveAsync();

        /// <summary>
        /// Runs the download on the calling thread. It does not set _cancelTokenSource, so
        /// IsRetrieving stays false during the call. Exceptions from Execute reach the caller after
        /// the download object is disposed.
        /// </summary>
        public void RetrieveSync()
        {
            CachedDocumentDownload documentDownload;
            lock (_lock)
            {
                if (IsDisposed || _isHttpStatusGone || IsRetrieving)
                    return;

                documentDownload = PrepareDownload();
            }

            try
            {
                CachedDocumentDownloadResult result = documentDownload.Execute();
                HandleDownloadCompleted(result);
            }
            finally { documentDownload.Dispose(); }
        }

        /// <summary>
        /// Must be called with _lock held. LastCheckTime is stamped before the download starts, so
        /// staleness counts from the attempt. The conditional request values come from a pending
        /// permanent copy when one exists, and otherwise from the last successful update.
        /// </summary>
        private CachedDocumentDownload PrepareDownload()
        {
            LastCheckTime = DateTime.UtcNow;
            PermanentLocalCopy permanentLocalCopy = _localCopy as PermanentLocalCopy;

            return new CachedDocumentDownload(DynamicUrl, Context, _downloadService, LocalCopyDirectory)
            {
                IfModifiedSince = permanentLocalCopy == null ? _lastModifiedDate : permanentLocalCopy.LastModifiedDate,
                IfNoneMatch     = permanentLocalCopy == null ? _eTag : permanentLocalCopy.ETag,
                StrategyInfo    = StrategyInfo,
                UdpTtl          = _updateInterval
            };
        }

        /// <summary>
        /// The disposal, Gone and in-progress checks and the token registration happen under one
        /// lock, so at most one async retrieval runs at a time.
        /// </summary>
        private async Task RetrieveAsync()
        {
            CachedDocumentDownload documentDownload;
            CancellationTokenSource cancelTokenSource;
            lock (_lock)
            {
                if (IsDisposed || _isHttpStatusGone || IsRetrieving)
                    return;

                cancelTokenSource = _cancelTokenSource = new CancellationTokenSource();
                documentDownload  = PrepareDownload();
            }

            try
            {
                CachedDocumentDownloadResult result = await documentDownload
                                                           .ExecuteAsync(cancelTokenSource.Token)
                                                           .ConfigureAwait(false);

                HandleDownloadCompleted(result);
            }
            catch (DynamicUrlDownloadException dex)
            {
                // Only this exception type carries a status code, so only here can Gone or an
                // authorization or not-found status change the retrieval flags.
                HandleDownloadFailed(dex);
            }
            catch (OperationCanceledException)
            {
                // A canceled retrieval records no statistics and raises no error callbacks.
                if (Logging.IsDebugEnabled)
                    Logger.Debug($"{nameof(CachedDocument)}: Retrieval of {DynamicUrl} was canceled.");
            }
            catch (Exception ex)
            {
                // An unexpected error skips statistics and listener error callbacks, but
                // CompleteUpdate still clears the retrieval and re-arms the timer.
                Logger.Error($"{nameof(CachedDocument)}: Retrieval of {DynamicUrl} yielded an unexpected exception. Ignoring.", ex);
                CompleteUpdate(false);
            }
            finally
            {
                documentDownload.Dispose();
            }
        }

        /// <summary>
        /// A 304 counts as success and leaves content, MIME type and statistics other than the
        /// check time as they were. Processing errors are turned into a failure with that
        /// exception. After disposal nothing is recorded, but CompleteUpdate still runs.
        /// </summary>
        private void HandleDownloadCompleted(CachedDocumentDownloadResult result)
        {
            bool success;
            if (IsDisposed)
            {
                success = false;
            }
            else
            {
                Exception error;
                if (result.NotModified)
                {
                    if (Logging.IsDebugEnabled)
                        Logger.Debug(
                            $"The data at \"{result.DynamicUrl}\" hasn't changed (received 304 response code). Keeping existing cached document. Last modification: {_lastModifiedDate}.");

                    success = true;
                    error   = null;
                }
                else
                {
                    try
                    {
                        // A download that produced a reader is loaded from the reader, and no
                        // local copy is made. Otherwise the stream path may store a copy on disk.
                        object content = result.Reader != null
                                             ? ProcessDownloadedReader(result)
                                             : ProcessDownloadedStream(result);

                        if (result.MimeType != null)
                            MimeType = result.MimeType;

                        success = SetContent(content);
                        error   = null;
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        error   = ex;
                    }
                }

                UpdateStatisticsAndNotify(success, error, result.MimeType, result.LastModifiedDate, result.ETag);
            }

            CompleteUpdate(success);
        }

        /// <summary>
        /// Checks the status code before recording the failure.
        /// </summary>
        private void HandleDownloadFailed(DynamicUrlDownloadException dex)
        {
            if (!IsDisposed)
            {
                CheckUpdateIntervalDisabled(dex.ResponseStatusCode);
                UpdateStatisticsAndNotify(false, dex, dex.MimeType, dex.LastModifiedDate, null);
            }

            CompleteUpdate(false);
        }

        /// <summary>
        /// Gone sticks through |= and blocks every later retrieval. After at least one success,
        /// 401, 403 or 404 disables timer-driven refreshes. Any other status code clears that flag
        /// again, and so does a later successful update.
        /// </summary>
        private void CheckUpdateIntervalDisabled(HttpStatusCode? statusCode)
        {
            bool priorIsHttpStatusGone = _isHttpStatusGone;
            _isHttpStatusGone |= statusCode == HttpStatusCode.Gone;
            if (!priorIsHttpStatusGone && _isHttpStatusGone)
                Logger.Info($"Http status of {statusCode} encountered. Disabling all retrievals from now on.");

            if (statusCode != null && _hasOneSuccessfulRetrieval)
            {
                bool prior = _updateIntervalCheckDisabled;
                _updateIntervalCheckDisabled = statusCode == HttpStatusCode.Unauthorized ||
                                               statusCode == HttpStatusCode.Forbidden ||
                                               statusCode == HttpStatusCode.NotFound;

                if (!prior && _updateIntervalCheckDisabled)
                    Logger.Info($"CachedDocument has at least one successful result but now has Http status of {statusCode}. Disabling update interval retrievals from now on.");
            }
        }

        /// <summary>
        /// Returns without recording anything once the document has been disposed.
        /// </summary>
        private void UpdateStatisticsAndNotify(bool success, Exception error, string mimeType, DateTime? lastModifiedDate, string eTag)
        {
            if (IsDisposed)
                return;

            // The returned text describes the failure, including whether the failure timeout has
            // now begun, and is appended to the logged message.
            string desc = UpdateStatistics(success, mimeType, DateTime.UtcNow, lastModifiedDate, eTag);
            if (error != null)
            {
                string msg = "CachedDocument: Error downloading or processing content from \"" + DynamicUrl + "\".";
                if (!string.IsNullOrEmpty(desc))
                    msg += " " + desc;
                Logger.Error(msg, error);
            }

            if (!success)
                NotifyError(error);
        }

        /// <summary>
        /// The token source is cleared before CheckTimer, because CheckTimer does nothing while
        /// IsRetrieving is true. Change listeners are notified if the service asks for it or the
        /// strategy reports that a change notification is needed.
        /// </summary>
        private void CompleteUpdate(bool success)
        {
            CancellationTokenSource tokenSource;
            lock (_lock)
            {
                tokenSource        = _cancelTokenSource;
                _cancelTokenSource = null;
            }
            tokenSource?.Dispose();

            bool notify = _service.CompleteUpdate(success) || Strategy?.ChangeNotificationNeeded == true;
            CheckTimer();
            if (notify)
                NotifyChanged(Strategy?.Content);
        }

        private object ProcessDownloadedReader(CachedDocumentDownloadResult downloadResult)
        {
            var details = new StrategyDetails { MimeType = downloadResult.MimeType };
            return EnsureStrategy(details).LoadFromReader(downloadResult.Reader);
        }

        /// <summary>
        /// Storage is chosen in order: permanent if wanted, temporary if the URL can be cached,
        /// otherwise the raw download stream. A stream opened here is closed after loading, unless
        /// it is the download's own stream, was returned as the content, or the strategy needs its
        /// source stream kept open.
        /// </summary>
        private object ProcessDownloadedStream(CachedDocumentDownloadResult downloadResult)
        {
            var details  = new StrategyDetails {MimeType = downloadResult.MimeType, Extension = downloadResult.DesiredExtension};
            var strategy = EnsureStrategy(details);

            Stream stream;
            if (WantStorePermanently)
                stream = StorePermanently(downloadResult);
            else if (CanStoreTemporarily)
                stream = StoreTemporarily(downloadResult);
            else
                stream = downloadResult.Stream;

            object content = null;
            try { content = strategy.LoadFromStream(stream, DynamicUrl); }
            finally
            {
                if (!ReferenceEquals(stream, downloadResult.Stream) &&
                    !ReferenceEquals(stream, content) &&
                    !strategy.NeedSourceStream)
                    stream.Dispose();
            }
            return content;
        }

        /// <summary>
        /// Falls back to the download's stream when no temporary copy can be made or creating one
        /// fails. Registering the new copy disposes the previous one.
        /// </summary>
        private Stream StoreTemporarily(CachedDocumentDownloadResult downloadResult)
        {
            Stream stream;
            if (downloadResult.CanCreateTemporaryCopy)
            {
                try
                {
                    TemporaryLocalCopy localCopy = downloadResult.CreateTemporaryCopy();
                    RegisterLocalCopy(localCopy);
                    stream = localCopy.Open();
                }
                catch (Exception ex)
                {
                    Logger.Error($"{nameof(CachedDocument)}: Error creating temporary local copy for \"{DynamicUrl}\". Attempting to use downloaded stream instead.", ex);
                    stream = null;
                }
            }
            else
                stream = null;

            return stream ?? downloadResult.Stream;
        }

        /// <summary>
        /// Always tries to create a permanent copy first. It then prefers the rewound download
        /// stream, because that stream is already open, and opens the copy file only when rewinding
        /// is unavailable or fails. The download stream is the last resort.
        /// </summary>
        private Stream StorePermanently(CachedDocumentDownloadResult downloadResult)
        {
            PermanentLocalCopy localCopy = CreatePermanentLocalCopy(downloadResult);
            Stream stream;
            if (CanStorePermanently && downloadResult.Stream.CanSeek)
            {
                try
                {
                    downloadResult.Stream.Seek(0, SeekOrigin.Begin);
                    stream = downloadResult.Stream;
                }
                catch (Exception ex)
                {
                    Logger.Warn("CachedDocument: Error rewinding downloaded stream. Using cached file.", ex);
                    stream = null;
                }
            }
            else
                stream = null;

            if (stream == null)
            {
                if (localCopy != null)
                {
                    try { stream = localCopy.Open(); }
                    catch (Exception ex)
                    {
                        Logger.Warn("CachedDocument: Error opening permanent local copy. Attempting to use downloaded stream instead.", ex);
                        stream = null;
                    }
                }

                if (stream == null)
                    stream = downloadResult.Stream;
            }

            return stream;
        }

        public void Release() => _service.Release(this);

        /// <summary>
        /// A Content-Disposition download is copied even when permanent storage is not allowed. The
        /// argument is true only in that case. Errors are logged and give null, so the caller falls
        /// back to another stream.
        /// </summary>
        private PermanentLocalCopy CreatePermanentLocalCopy(CachedDocumentDownloadResult downloadResult)
        {
            PermanentLocalCopy localCopy;
            if (CanStorePermanently || downloadResult.IsFromContentDisposition)
            {
                try
                {
                    localCopy = downloadResult.CreatePermanentCopy(!CanStorePermanently && downloadResult.IsFromContentDisposition);
                    RegisterLocalCopy(localCopy);
                }
                catch (Exception ex)
                {
                    string msg = "CachedDocument: Error creating permanent local copy for location \"" + DynamicUrl + "\"";
                    if (downloadResult.CanCreateTemporaryCopy)
                        msg += " using temporary file \"" + downloadResult.TempPath + "\"";
                    Logger.Error(msg, ex);
                    localCopy = null;
                }
            }
            else
                localCopy = null;

            return localCopy;
        }

        public void UpdateFromPermanentLocalCopy() => UpdateFromPermanentLocalCopyInternal(true);

        /// <summary>
        /// Reloads content from a permanent copy that is still pending and returns quietly if there
        /// is none. Reading the copy's metadata and opening it happen under the lock, while parsing
        /// happens outside it. Statistics are updated only if SetContent accepts the content.
        /// Timer_Elapsed passes false because it decides the next step itself.
        /// </summary>
        private void UpdateFromPermanentLocalCopyInternal(bool checkTimer)
        {
            object content       = null;
            string sourcePath    = null;
            DateTime? lastModifiedDate = null;
            string eTag          = null;

            Stream stream = null;
            bool success;
            var details = new StrategyDetails();
            try
            {
                BaseStrategy strategy;
                lock (_lock)
                {
                    if (!(_localCopy is PermanentLocalCopy localCopy))
                        return;

                    details.Extension = localCopy.DesiredExtension;
                    details.MimeType  = localCopy.MimeType;
                    lastModifiedDate  = localCopy.LastModifiedDate;
                    eTag              = localCopy.ETag;
                    sourcePath        = localCopy.SourcePath;
                    stream            = localCopy.Open();
                    strategy          = EnsureStrategy(details);
                }

                content = strategy.LoadFromStream(stream, DynamicUrl);
                success = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"CachedDocument: Error opening permanent local copy at {sourcePath}.", ex);
                success = false;
            }
            finally
            {
                // Skips closing when the strategy returned the stream itself as the content. On
                // the early return the stream is still null.
                if (!ReferenceEquals(stream, content))
                    stream?.Dispose();
            }

            if (success)
            {
                if (Logging.IsDebugEnabled)
                    Logger.Debug("CachedDocument: Setting content from permanent local copy.");

                if (SetContent(content))
                {
                    UpdateStatistics(true, details.MimeType, DateTime.UtcNow, lastModifiedDate, eTag);
                    if (checkTimer)
                        CheckTimer();
                }
            }
        }

        /// <summary>
        /// Hands the temporary copy to the caller, who then owns it. Clearing the field stops
        /// RegisterLocalCopy and Dispose from disposing it here. Returns null when the held copy is
        /// permanent or absent.
        /// </summary>
        public TemporaryLocalCopy GiveTemporaryLocalCopy()
        {
            lock (_lock)
            {
                var localCopy = _localCopy as TemporaryLocalCopy;
                if (localCopy != null)
                    _localCopy = null;

                return localCopy;
            }
        }

        /// <summary>
        /// Takes ownership of the given copy and disposes any copy held before. With a null copy,
        /// the current copy is kept and only the check time is set.
        /// </summary>
        public void TakeTemporaryLocalCopy(TemporaryLocalCopy tempCopy, DateTime lastCheckTime)
        {
            lock (_lock)
            {
                if (tempCopy != null)
                    RegisterLocalCopy(tempCopy);

                LastCheckTime = lastCheckTime;
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Activated cached document at " + DynamicUrl + "\ttemp path = " + tempCopy?.SourcePath);
            }
        }

        /// <summary>
        /// Updates "last check" and <see cref="MimeType"/>-properties and returns failed attempt description.
        /// </summary>
        private string UpdateStatistics(
            bool wasSuccessful,
            string mimeType,
            DateTime lastCheckTime,
            DateTime? lastModifiedDate,
            string eTag)
        {
            string retval;
            lock (_lock)
            {
                // LastUpdateSuccessful is set first, because IsInFailureTimeout below reads it.
                LastUpdateSuccessful = wasSuccessful;
                LastCheckTime = lastCheckTime;
                if (wasSuccessful)
                {
                    _consecutiveFailureCount = 0;
                    _lastSuccessfulUpdateTime = lastCheckTime;
                    if (mimeType != null)
                        MimeType = mimeType;
                    if (lastModifiedDate != null)
                       _lastModifiedDate = lastModifiedDate.Value;
                    _eTag = eTag;
                    retval = null;
                    // A success lifts any disable caused by a 401, 403 or 404 response.
                    _updateIntervalCheckDisabled = false;
                    _hasOneSuccessfulRetrieval = true;
                }
                else
                {
                    if ( _consecutiveFailureCount == 0 && _lastSuccessfulUpdateTime == DateTime.MinValue )
                        // We want to start tracking the update interval starting now,
                        // since we don't have anything successful to go off of.
                        // If previous successes are recorded,
                        // follow the old method where failures immediately take effect as the initial attempt.
                        // But when there isn't a successful start time yet, fall back to failure time.
                        _lastSuccessfulUpdateTime = lastCheckTime;

                    // Example: the fifth failure in a row at 10:00 makes IsInFailureTimeout true
                    // until 10:15, and the returned text reports the pause.
                    _lastFailedUpdateTime = lastCheckTime;
                    _consecutiveFailureCount++;

                    retval = "Failed to update dynamic content at " + _lastFailedUpdateTime +
                             ". Failure count number " + _consecutiveFailureCount + ".";

                    if (IsInFailureTimeout(lastCheckTime))
                        retval += " Exceeded maximum allowable consecutive failures. Updates for this document have been disabled for " + TimeUtil.FriendlyTimeSpan(_failureTimeoutDuration) + ".";
                }
            }

            return retval;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Gone, a disabled interval check or a running async
        /// retrieval stops the timer. When the failure timeout has ended, CheckTimer recomputes the
        /// schedule, which may start an update at once. Otherwise it reloads any pending permanent
        /// copy, then downloads unless a strategy exists and reports no new version.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            BaseStrategy strategy;
            lock (_lock)
            {
                if (IsDisposed)
                    return;

                if (_isHttpStatusGone || _updateIntervalCheckDisabled || IsRetrieving)
                {
                    DisposeTimer();
                    return;
                }

                if (_elapsedReason == TimerElapsedReason.FailureTimeoutExpired)
                {
                    CheckTimer();
                    return;
                }

                LastCheckTime = DateTime.UtcNow;
            }

            UpdateFromPermanentLocalCopyInternal(false);

            lock (_lock)
            {
                if (IsDisposed)
                    return;

                LastCheckTime = DateTime.UtcNow;
                strategy      = Strategy;
            }

            // A null strategy does not match this pattern, so a document with no strategy always
            // goes on to download.
            if (strategy is {NewVersionDetected: false})
                return;

            UpdateAsync();
        }

        private void DiscardLocalCopy() => RegisterLocalCopy(null);

        /// <summary>
        /// Replaces the held copy under the lock and disposes the previous one outside it. A null
        /// argument simply discards the current copy.
        /// </summary>
        private void RegisterLocalCopy(LocalCopy localCopy)
        {
            LocalCopy prior;
            lock (_lock)
            {
                prior        = _localCopy;
                _localCopy = localCopy;
            }

            prior?.Dispose();
        }

        /// <summary>
        /// Returns true when no permanent copy is pending. The service's result gives the final
        /// local path, whether the file is a temp file this document owns, and the shortcut path.
        /// On failure the copy is put back, unless another copy was registered in the meantime.
        /// Otherwise the copy object is disposed once the commit attempt ends.
        /// </summary>
        private bool CommitPermanentLocalCopy()
        {
            PermanentLocalCopy localCopy;
            lock (_lock)
            {
                if (!(_localCopy is PermanentLocalCopy localCopyPending))
                    return true;

                _localCopy = null;     // The commit doesn't make it available as a permanent local copy
                localCopy   = localCopyPending;
            }

            try
            {
                CachedDocumentCommitResult result = _service.Commit(this, localCopy);

                lock (_lock)
                {
                    _localPath    = result.LocalPath;
                    _ownsLocalFile = result.IsTemp;
                    _shortcutPath = result.ShortcutPath;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error committing pending local copy \"" + localCopy.SourcePath + "\".", ex);

                lock (_lock)
                {
                    if (_localCopy == null)
                    {
                        _localCopy = localCopy;     // Restore the pending local copy
                        localCopy   = null;
                    }
                }

                return false;
            }
            finally { localCopy?.Dispose(); }
        }

        private LocalCopy _localCopy;

        private readonly object _lock = new object();

        private string _eTag;
        private bool _wantStorePermanently;
        /// <summary>
        /// Non-null while an async retrieval runs; this is what IsRetrieving tests.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer path releases nothing; cleanup happens only through Dispose().
        /// </summary>
        ~CachedDocument() => Dispose(false);

        public override string ToString()
        {
            return
                $"Cached document. Strategy: {Strategy}. Strategy info: {StrategyInfo}. MIME type: \"{MimeType}\". Has content: {HasContent}.";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IsDisposed is set under the lock, so handlers that check it stop early. The owned temp
        /// file is deleted after the local copy is discarded. An image strategy's native image is
        /// disposed before the strategy itself, and the initial copy info is then told the final
        /// path, shortcut, modification date and ETag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                DisposeTimer();

                string deleteTempFileName = null;
                BaseStrategy strategy;

                lock (_lock)
                {
                    _listeners.Clear();
                    if (_ownsLocalFile &&
                        !string.IsNullOrWhiteSpace(_localPath) &&
                        File.Exists(_localPath))
                        deleteTempFileName = _localPath;

                    _cancelTokenSource = null;

                    strategy = Strategy;
                    Strategy = null;
                    IsDisposed = true;
                }

                DiscardLocalCopy();

                if (!string.IsNullOrEmpty(deleteTempFileName))
                {
                    try
                    {
                        File.Delete(deleteTempFileName);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error while deleting temporary file \"" + deleteTempFileName + "\".", ex);
                    }
                }

                var imageStrategy = strategy as ImageStrategy;
                (imageStrategy?.NativeImage as IDisposable)?.Dispose();
                strategy?.Dispose();

                _initialInfo?.DocumentDisposed(
                    _localPath,
                    _shortcutPath,
                    _lastModifiedDate,
                    _eTag);
            }
        }
    }
}
