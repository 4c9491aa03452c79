/*
 * Shows a timed popup of buttons. Performing it starts two independent retrievals, the button
 * captions and an optional background image, and the popup starts only after both have reported
 * in. Each retrieval sets its flag under a shared lock and calls CheckCanStart. On the host
 * player's thread, that check raises Start and arms a timer when there are captions, or finishes
 * and disposes when there are none. When the timer elapses the popup finishes, and performing it
 * again while started stops it instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using Signage.Playlists;
using Signage.Regions;
using System.Timers;
using System.Threading.Tasks;

namespace Signage.Performers
{
    public class PopupListPerformer : InteractionPerformer, IDisposable
    {
        private System.Timers.Timer _popupTimer;
        /// <summary>
        /// Default popup lifetime is 10 seconds. The timer reads Duration only when the popup
        /// starts, so later changes do not affect a running popup.
        /// </summary>
        private TimeSpan _duration = TimeSpan.FromSeconds(10);
        private CachedDocument _backgroundImage;
        /// <summary>
        /// Protected so subclasses can fill their own captions before calling
        /// OnButtonCaptionsRetrieved.
        /// </summary>
        protected List<string> _buttonCaptions;

        internal PopupListPerformer(IPlayer hostPlayer, ListClickBehavior behavior, PlayReason reason)
            : base(hostPlayer, behavior, reason)
        {
        }

        /// <summary>
        /// This behavior is expected to be of compatible type.
        /// </summary>
        public ListClickBehavior ListBehavior { get { return (ListClickBehavior)Behavior; } }

        private readonly object _lock = new object();
        public CachedDocument BackgroundImage { get { lock (_lock) { return _backgroundImage; } } }
        /// <summary>
        /// Returns a read-only wrapper over the current list, not a copy.
        /// </summary>
        public IList<string> ButtonCaptions { get { lock (_lock) { return _buttonCaptions.AsReadOnly(); } } }

        /// <summary>
        /// Builds captions synchronously, one per address, so indexes match HandleItemClick. An
        /// address with its own text keeps it. An empty text with parsable region and content ids
        /// on a region host takes the name of the first scheduled content in that region whose id
        /// or content id matches. Anything else becomes an empty string.
        /// </summary>
        protected virtual void RetrieveButtonCaptionsAsync()
        {
            _buttonCaptions = ((PopupListClickBehavior)Behavior).Addresses.Select(ca =>
            {
                string result = ca.Text;
                if (string.IsNullOrEmpty(result) && Guid.TryParse(ca.RegionId, out var regionId)
                && Guid.TryParse(ca.ContentId, out var contentId) && HostPlayer is RegionPlayer)
                {
                    var scheduledContent = HostTemplatePlayer.ScheduledTemplate.FindScheduledContent(regionId);
                    scheduledContent?.IterateScheduledContents((ScheduledContent sc, out bool keepGoing) =>
                    {
                        if (contentId == sc.UniqueId || contentId == sc.ContentUniqueId)
                        {
                            result = sc.Name;
                            // Stops iterating at the first match.
                            keepGoing = false;
                        }
                        else keepGoing = true;
                    });
                }
                return result ?? string.Empty;
            }).ToList();
            OnButtonCaptionsRetrieved();
        }

        protected void OnButtonCaptionsRetrieved()
        {
            lock (_lock)
            {
                _captionsHandled = true;
                CheckCanStart();
            }
        }

        private bool _started, _imageHandled, _captionsHandled;
        /// <summary>
        /// Can be called from any thread, including while the caller holds _lock.
        /// </summary>
        private void CheckCanStart()
        {
            if (IsDisposed) return;

            // Here we get to delay the start until we've retrieved our data (background, etc.)
            if (HostPlayer.InvokeRequired)
            {
                // Moves the check to the host player's thread, where it runs again from the top.
                HostPlayer.BeginInvoke((Action)CheckCanStart);
                return;
            }

            bool hasCaptions;
            lock (_lock)
            {
                // An existing timer means the popup has already started, so repeated calls do
                // nothing.
                if (_popupTimer != null) return;

                // Both the background and the captions must have been handled; whichever finishes
                // last triggers the start.
                if (!(_imageHandled && _captionsHandled))
                    return;

                hasCaptions = _buttonCaptions != null && _buttonCaptions.Count > 0;
            }

            if (hasCaptions)
            {
                OnStart(EventArgs.Empty);
                lock (_lock)
                {
                    // Disposal can happen during Start handlers, and checking again here avoids
                    // arming a timer for a disposed popup.
                    if (IsDisposed)
                        return;

                    _popupTimer = new System.Timers.Timer();
                    // Timer.Interval is capped at int.MaxValue milliseconds, about 24.8 days, so a
                    // longer Duration is clamped. Example: the default 10 seconds gives 10000 ms.
                    _popupTimer.Interval = Math.Min(Duration.TotalMilliseconds, int.MaxValue);
                    _popupTimer.Elapsed += PopupTimer_Elapsed;
                    _popupTimer.Start();
                }
            }
            else
            {
                // With no captions the popup is never shown: it finishes and disposes itself at
                // once.
                OnFinished(EventArgs.Empty);
                Dispose();
            }
        }

        public event EventHandler Start;
        protected virtual void OnStart(EventArgs e)
        {
            Start?.Invoke(this, e);
        }

        private void PopupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            HandlePopupTimerElapsed(e);
        }

        /// <summary>
        /// Runs on the host's thread. The handler is detached so a repeating timer does not finish
        /// the popup again, and a disposed popup reports nothing.
        /// </summary>
        private void HandlePopupTimerElapsed(ElapsedEventArgs e)
        {
            if (HostPlayer.InvokeRequired)
            {
                HostPlayer.BeginInvoke((Action<ElapsedEventArgs>)HandlePopupTimerElapsed, e);
                return;
            }

            lock (_lock)
            {
                if (IsDisposed)
                    return;
                if (_popupTimer != null)
                    _popupTimer.Elapsed -= PopupTimer_Elapsed;
            }

            OnFinished(EventArgs.Empty);
        }

        /// <summary>
        /// The index must fall within the behavior's address list or ElementAt throws. It lines up
        /// with the captions because they are built one per address.
        /// </summary>
        public virtual void HandleItemClick(int index)
        {
            var address = ((PopupListClickBehavior)Behavior).Addresses.ElementAt(index);
            PlayContent(address);
        }
        public TimeSpan Duration
        {
            get { lock (_lock) { return _duration; } }
            set { lock (_lock) { _duration = value; } }
        }

        protected override void PerformLocal()
        {
            // If this performer is triggered again after it has started, treat it as a stop.
            lock (_lock)
            {
                // The flag is checked and set under the lock, so of two quick performs only the
                // first starts the retrievals.
                if (_started)
                {
                    Stop();
                    return;
                }
                _started = true;
            }

            RetrieveButtonCaptionsAsync();
            // Both retrievals may complete on other threads and in either order.
            RetrieveBackgroundAsync();
        }

        private void RetrieveBackgroundAsync()
        {
            var url = ListBehavior.Background;
            if (!DynamicUrl.IsNullOrEmpty(url))
            {
                Settings.DownloadService
                .RequestCachedDocument(url, HostPlayer.Context, StrategyInfo.Any)
                .RetrieveOnceAsync(BackgroundImageRetrieved);
            }
            else // no background
            {
                // Marks the background as handled on a task-pool thread rather than inline.
                Task.Factory.StartNew(NoBackgroundToRetrieve);
            }
        }

        /// <summary>
        /// Stores whatever document is delivered and counts the background as handled. Results for
        /// a disposed performer or a disposed host are dropped, and then the popup never starts.
        /// </summary>
        private void BackgroundImageRetrieved(CachedDocument image, Exception error)
        {
            if (IsDisposed)
                return;

            lock (_lock)
            {
                if (HostPlayer == null || HostPlayer.IsDisposed)
                    return;

                _backgroundImage = image;
                _imageHandled = true;
                CheckCanStart();
            }
        }

        private void NoBackgroundToRetrieve()
        {
            if (IsDisposed)
                return;

            lock (_lock)
            {
                if (HostPlayer == null || HostPlayer.IsDisposed)
                    return;

                _backgroundImage = null;
                _imageHandled = true;
                CheckCanStart();
            }
        }

        #region IDisposable
        ~PopupListPerformer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Takes the image and the timer out under the lock and releases them outside it, so
        /// callbacks see null afterwards; the base call then sets IsDisposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            CachedDocument cachedDoc;
            System.Timers.Timer popupTimer;
            lock (_lock)
            {
                cachedDoc = _backgroundImage;
                _backgroundImage = null;
                popupTimer = _popupTimer;
                _popupTimer = null;
            }
            cachedDoc?.Release();

            if (popupTimer != null)
            {
                // Detaches the handler and disposes the timer so that no further ticks arrive.
                popupTimer.Elapsed -= PopupTimer_Elapsed;
                popupTimer.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
