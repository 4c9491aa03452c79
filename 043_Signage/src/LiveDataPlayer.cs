/*
 * Plays a paged list of events from a live data source. On a play request it resolves the header
 * and footer filter arguments, picks or creates a cursor, builds LiveDataPlayerAssets and starts
 * an asynchronous retrieval, then returns Wait. Data comes back through the assets' DataUpdated
 * event and is marshalled to the player's thread. It may pass through the cursor, which can reset
 * and shuffle it, and is then stored as the current LiveDataContainer. The first batch waits up to
 * 30 seconds for background images before the player starts, and later batches raise DataChanged
 * while playing. A retrieved busy background can start the player before data arrives, but no
 * sooner than one second after the play request.
 */
using static Logging;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using ContentManager.DataModel;
using Signage.Assets;
using Signage.Contents;
using Signage.Playlists;
using Signage.Scripts;
using System.Timers;
using Timer = System.Timers.Timer;
using ContentManager.Util;

namespace
 Signage.LiveData
{
    /// <summary>
    /// Event-list player for free-form live data layouts. Besides data retrieval it answers script
    /// statements, works out page length (including a video-based override) and supplies band
    /// geometry to the view.
    /// </summary>
    public class LiveDataPlayer : PagedContentPlayer<EventListContent>
    {
        #region Private Fields
        /// <summary>
        /// Guid.Empty means there is no fallback id. The constructor copies it from the initial
        /// state, and GetOrCreateCursor uses it as the cursor key when ScheduledContent is null.
        /// </summary>
        private readonly Guid FailedScheduledContentId = Guid.Empty; 

        /// <summary>
        /// Replaced on every play request. It is null when cursor properties are absent or
        /// FetchCount is below 1 on the shared path, and then HandleDataUpdated shows all events
        /// unpaged.
        /// </summary>
        private LiveDataCursor _cursor;
        /// <summary>
        /// True from a play request until the next data update is handled. It forces that update
        /// through even if unchanged and suppresses the background-update log line.
        /// </summary>
        private bool _wasDataRequested;
        /// <summary>
        /// Prevents a second background-image wait task from being started while one is already
        /// pending.
        /// </summary>
        private bool _isWaitingForBackgroundImages;
        /// <summary>
        /// False until the first data update is handled. It decides whether an update is the first,
        /// with its image wait, and it cancels busy-background starts once data exists.
        /// </summary>
        private bool _haveData = false;
        /// <summary>
        /// Backing field for LiveDataContainer. It stays null until the first data update is
        /// stored.
        /// </summary>
        private LiveDataContainer _liveDataContainer;
        /// <summary>
        /// UTC time of the latest play request. HandleBusyBackgroundRetrieved measures its
        /// one-second minimum from this moment.
        /// </summary>
        private DateTime _retrievalStartTimeUtc;
        #endregion
        #region Data Constants
        /// <summary>
        /// Argument keys that SendMessage and HandleSetArgument check; "Url" is also checked there
        /// as a literal.
        /// </summary>
        public const string ArgumentKeyHeaderFilter = "HeaderFilter";
        public const string ArgumentKeyFooterFilter = "FooterFilter";
        public const string ArgumentKeyFilter = "Filter";
        public const string ArgumentKeySort = "Sort";
        public const string ArgumentKeyDistinct = "Distinct";
        #endregion
        #region Construction and Destruction
        /// <summary>
        /// Rejects tabular layouts and the Exchange calendar data format by throwing
        /// ArgumentException. It then copies the swipe settings, decides whether continuous
        /// scrolling applies and, for content that is not a control panel, precomputes the
        /// duration-override flags used for paging and wrapping.
        /// </summary>
        public LiveDataPlayer(EventListContent content, InitialState state)
            : base(content, state)
        {
            if (content.Layout is TabularEventListLayout)
            {
                throw new ArgumentException("Tabular layouts are no longer supported. Contact DrateNia support for details.");
            }
            if (content.DataFormat is ExchangeCalendarDataFormat)
            {
                throw new ArgumentException("Unsupported live data request. Exchange calendar data format is not supported.");
            }

            // These setters raise change notifications only when the value differs from the
            // initial false.
            PaginateOnHorizontalSwipe = content.PaginateOnHorizontalSwipe;
            PaginateOnVerticalSwipe = content.PaginateOnVerticalSwipe;
            
            // Continuous scrolling is on only when the content asks for it. It is turned back off
            // when bands are tiled at designed size and any group-by band exists.
            bool isSupportedFreeFormBandHandling = false;
            if (content.IsPaginationContinuous)
            {
                isSupportedFreeFormBandHandling = true;
                // FreeFormLayout casts the layout, so this branch requires the content's layout to
                // be a FreeFormEventListLayout.
                var layout = FreeFormLayout;
                var transverseBehavior = layout.BandTransverseLayoutBehavior;
                if (transverseBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile || transverseBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal)
                {
                    if (layout.GroupByBands != null && layout.GroupByBands.Any())
                    {
                        Logger.Warn("Live Data warning: Continuous scrolling is not currently supported with tiled bands and group-by bands. Disabling continuous scroll.");
                        isSupportedFreeFormBandHandling = false;
                    }
                }
            }
            // The private setter raises IsContinuous plus both directional notifications when the
            // value changes.
            IsContinuous = isSupportedFreeFormBandHandling;
            if (!IsControlPanel)
            {
                // Looks for any item field whose converter is an ImageTextConverter using video
                // duration; the first match sets the flag and ends the scan.
                foreach (var fieldData in TypedContent.Layout.ItemData)
                {
                    var converter = fieldData.Converter as ImageTextConverter;
                    if (converter != null && converter.UseVideoDuration)
                    {
                        HasPossibleDurationOverride = true;
                        break;
                    }
                }

                // For example, with a video-duration field, a content Duration of zero and
                // UsePageDuration false, this is true. StartPossiblePageDurationOverride then
                // starts a zero-length page timer when no video duration is found.
                StopPagingIfHasDurationOverrideAndNoDuration =
                    HasPossibleDurationOverride
                    && TypedContent.Duration == TimeSpan.Zero
                    && !TypedContent.UsePageDuration;
                IgnoreElapsedOutTransition =
                    HasPossibleDurationOverride
                    && TypedContent.UseExactDuration;
                // CalculateCanWrap(true) evaluates wrapping as though a stop had already been
                // requested, independent of the current _stopRequested.
                IgnorePageElapsedOutTransition =
                    HasPossibleDurationOverride
                    && (CalculateCanWrap(true) || !IsNextCandidateDifferentOrIsSequenceRegion);
                // True only when all five conditions hold: a video override is possible, an
                // explicit page duration exists, the content duration is nonzero, exact duration
                // is off and there is no out transition.
                IgnoreContentDurationOverride =
                    HasPossibleDurationOverride
                    && HasExplicitPageDuration
                    && TypedContent.Duration != TimeSpan.Zero
                    && !TypedContent.UseExactDuration
                    && OutTransitionDuration == TimeSpan.Zero;
            }

            // Stored after the base constructor, so the value is available to GetOrCreateCursor on
            // play.
            FailedScheduledContentId = state.FailedScheduledContentId;
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// A plain cast of the base Assets. It is null before SetAssets runs and throws if Assets
        /// holds any other type.
        /// </summary>
        protected LiveDataPlayerAssets TypedAssets
        {
            get
            {
                return (LiveDataPlayerAssets)Assets;
            }
        }

        public void HandleFilterEnablement()
        {
            TypedAssets.HandleFilterEnablement();
        }

        /// <summary>
        /// Never returns null. Before any data arrives it builds a new empty container on each call
        /// without caching it.
        /// </summary>
        public LiveDataContainer LiveDataContainer
        {
            get
            {
                // Reads the field once into a local so the null check and the return see the same
                // reference.
                var liveDataContainer = _liveDataContainer;
                if (liveDataContainer == null)
                {
                    liveDataContainer = new LiveDataContainer();
                    liveDataContainer.EventList = new List<Event>(0);
                }

                return liveDataContainer;
            }
        }

        public int LayoutBackColorArgb
        {
            get
            {
                // The layout's background color packed as a 32-bit ARGB integer.
                return TypedContent.Layout.BackColor.ToArgb();
            }
        }

        #region Sorting and Filtering
        /// <summary>
        /// Replaced on every data update, including updates that are then ignored as unchanged.
        /// </summary>
        public GroupByCriteria GroupByCriteria { get; private set; }

        public bool HasGroupBy
        {
            get
            {
                // False when no criteria have been received yet.
                return GroupByCriteria?.HasItems ?? false;
            }
        }
        #endregion
        #endregion

        public bool IsControlPanel
        {
            get
            {
                // A control panel skips the duration-flag setup, is always a single page and falls
                // back to ContentDuration in ActualPageDuration.
                return Content is ControlPanelContent;
            }
        }


        #region Overrides
        /// <summary>
        /// The filters are updated first and the cursor is resolved before the assets are built,
        /// because the cursor's DataHashCode is passed to the assets. Returning Wait defers
        /// playback: HandleDataUpdated or the busy-background path calls Start later.
        /// </summary>
        protected override PlayRequestResult HandlePlayRequested()
        {
            // Update the filter status
            UpdateHeaderFilter();
            UpdateFooterFilter();

            // Get cursor
            _cursor = GetOrCreateCursor();

            // Get assets
            SetAssets(new LiveDataPlayerAssets(
                TypedContent, 
                Context, 
                HostRegionPlayer.RuntimeProperties.DesiredSize, 
                _cursor?.DataHashCode));
            // Set before retrieval starts so that the resulting update is handled even when it
            // reports no change.
            _wasDataRequested = true;
            _retrievalStartTimeUtc = DateTime.UtcNow;
            
            // The next sentence has the side-effect of having data changes automatically be
            // propogated to us. It would be better to do so without relying on the side
            // effect, but I don't see a good way to do it.
            TypedAssets.RetrieveAsync(SourceEvent, Arguments);
            // RetrieveAsync is not awaited here. Its results arrive through the DataUpdated
            // handler attached in HandleAssetsChanged.
            return PlayRequestResult.Wait;
        }

        /// <summary>
        /// Looks up a key in this order: the scheduled content's unique id, then the failed-content
        /// id, then an unshared cursor built just for this play, or null when the layout has no
        /// cursor properties.
        /// </summary>
        private LiveDataCursor GetOrCreateCursor()
        {
            if (ScheduledContent != null)
            {
                // The resulting context key has the form "<id>-LiveDataCursor", so players sharing
                // that id share one cursor and its position.
                return GetCursorIfNeeded(TypedContent.Layout.CursorProperties, Context, ScheduledContent.UniqueId, "LiveData");
            }

            if (FailedScheduledContentId != Guid.Empty)
            {
                return GetCursorIfNeeded(TypedContent.Layout.CursorProperties, Context, FailedScheduledContentId, "LiveData");
            }

            // A cursor created here is not stored in the context, so its position is not kept for
            // the next play.
            Logger.Warn("LiveDataPlayer: No contextual scheduled content for cursor. Creating new instance for this play.");
            if (TypedContent.Layout.CursorProperties != null)
            {
                return new LiveDataCursor(TypedContent.Layout.CursorProperties);
            }

            return null;
        }

        /// <summary>
        /// Returns a cursor shared through context.Objects, or null when fetching is off (no
        /// properties or FetchCount below 1). The key is built from uniqueId and keySuffix, so
        /// different callers can use separate cursors for the same id.
        /// </summary>
        internal static LiveDataCursor GetCursorIfNeeded(
            CursorProperties cursorProperties,
            IPlayerContext context,
            Guid uniqueId,
            string keySuffix)
        {
            // exclude cursor when fetch is off
            if (cursorProperties == null || cursorProperties.FetchCount < 1)
            {
                return null;
            }

            LiveDataCursor cursor;

            // if cursor was already created for this playlist, reuse it.
            var key = uniqueId + "-" + keySuffix + "Cursor";
            // If the key holds an object of another type, the error is logged and null is returned
            // without replacing that object.
            object cursorObject;
            if (context.Objects.TryGetValue(key, out cursorObject))
            {
                cursor = cursorObject as LiveDataCursor;
                if (cursor == null)
                {
                    Logger.ErrorFormat("{0}Player: Context object whose type is *not* LiveDataCursor already exists with cursor's key.", keySuffix);
                }
                else
                {
                    // The existing cursor object is kept. Only its properties are overwritten, and
                    // only when they differ from the ones passed in.
                    if (!cursorProperties.Equals(cursor.Properties))
                    {
                        cursor.Properties.Assign(cursorProperties);
                    }
                }
            }
            else
            {
                // A new cursor is registered under the key, so later calls with the same id and
                // suffix reuse it.
                cursor = new LiveDataCursor(cursorProperties);
                context.Objects[key] = cursor;
            }

            return cursor;
        }

        /// <summary>
        /// Detaches from the outgoing assets so their later data or busy-background events no
        /// longer reach this player.
        /// </summary>
        protected override void HandleAssetsChanging()
        {
            if (TypedAssets != null)
            {
                TypedAssets.DataUpdated -= TypedAssets_DataUpdated;
                TypedAssets.BusyBackgroundRetrieved -= TypedAssets_BusyBackgroundRetrieved;
            }
            base.HandleAssetsChanging();
        }
        /// <summary>
        /// Attaches to the incoming assets. This pairs with HandleAssetsChanging, so each asset
        /// instance has at most one subscription from this player.
        /// </summary>
        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.DataUpdated += TypedAssets_DataUpdated;
                TypedAssets.BusyBackgroundRetrieved += TypedAssets_BusyBackgroundRetrieved;
            }
            base.HandleAssetsChanged();
        }

        /// <summary>
        /// Ignored after disposal. The base handles the message first, and then both filters are
        /// recomputed from Arguments.
        /// </summary>
        public override void SendMessage(QueryContainer arguments)
        {
            if (IsDisposed)
            {
                return;
            }

            base.SendMessage(arguments);

            // Update the Header Filter
            UpdateHeaderFilter();

            // Update the Footer Filter
            UpdateFooterFilter();

            // Only refresh the data if we need to.
            if (arguments != null && (
                arguments.Pairs.ContainsKey(ArgumentKeyFilter) ||
                arguments.Pairs.ContainsKey(ArgumentKeySort) ||
                arguments.Pairs.ContainsKey("Url") ||
                arguments.Pairs.ContainsKey(ArgumentKeyDistinct) ||
                arguments.Pairs.ContainsKey(ArgumentKeyHeaderFilter) ||
                arguments.Pairs.ContainsKey(ArgumentKeyFooterFilter)))
            {
                // Data is fetched again when any of the six data-related keys is present, whether
                // or not its value changed. This call passes the message's own arguments, while
                // HandleSetArgument passes Arguments.
                TypedAssets.RetrieveDataAsync(SourceEvent, arguments);
            }
        }

        /// <summary>
        /// Header and footer filter changes only recompute the filter and raise a property change,
        /// with no refetch. Url, Filter, Sort and Distinct trigger a new data retrieval instead.
        /// </summary>
        protected override void HandleSetArgument(string name, string value)
        {
            if (IsDisposed)
            {
                return;
            }

            if (string.Equals(name, ArgumentKeyHeaderFilter, StringComparison.CurrentCultureIgnoreCase))
            {
                UpdateHeaderFilter();
                InvokePropertyChanged(HeaderFilterPropertyName);
            }
            else if (string.Equals(name, ArgumentKeyFooterFilter, StringComparison.CurrentCultureIgnoreCase))
            {
                UpdateFooterFilter();
                InvokePropertyChanged(FooterFilterPropertyName);
            }
            else if ((
                string.Equals(name, "Url", StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(name, ArgumentKeyFilter, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(name, ArgumentKeySort, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(name, ArgumentKeyDistinct, StringComparison.InvariantCultureIgnoreCase)))
            {
                // Regenerate the data
                if (TypedAssets != null)
                {
                    // TypedAssets is null before the first play request, so argument changes made
                    // that early do not start a retrieval.
                    TypedAssets.RetrieveDataAsync(SourceEvent, Arguments);
                }
            }
        }

        /// <summary>
        /// Returns false when the player is disposed or the arguments cannot be turned into seek
        /// arguments. When a handler of the seek request sets WantStop, the player stops with
        /// reason Elapsed.
        /// </summary>
        protected override bool SeekFromScript(string[] args)
        {
            if (IsDisposed)
            {
                return false;
            }

            SeekEventArgs seekEventArgs;
            var seekScriptHandler = new SeekScriptHandler(this);
            if (seekScriptHandler.TryCreate(args, out seekEventArgs))
            {
                OnSeekRequested(seekEventArgs);
                if (seekEventArgs.WantStop)
                {
                    Stop(ContentPlayerStopReason.Elapsed);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the video-based page length when one is found. Otherwise, if
        /// StopPagingIfHasDurationOverrideAndNoDuration was set in the constructor, it starts a
        /// zero-length timer; if neither applies, no timer is started.
        /// </summary>
        internal void StartPossiblePageDurationOverride()
        {
            TimeSpan pageLength;
            if (TryGetPageDurationOverride(out pageLength))
            {
                StartPageTimer(pageLength);
            }
            else if (StopPagingIfHasDurationOverrideAndNoDuration)
            {
                StartPageTimer(TimeSpan.Zero);
            }
        }
        #endregion
        #region Filtering and Sorting Parameters
        /// <summary>
        /// Resets HeaderFilter to null when the argument is absent, so removing the argument clears
        /// any earlier filter.
        /// </summary>
        private void UpdateHeaderFilter()
        {
            BooleanValue headerFilter = null;

            // Use the headerFilter argument
            string arg;
            if (Arguments != null && Arguments.Pairs.TryGetValue(ArgumentKeyHeaderFilter, out arg))
            {
                headerFilter = LiveDataRetriever.FilterFromArgument(arg);
            }

            HeaderFilter = headerFilter;
        }

        /// <summary>
        /// The parsed header filter from the latest UpdateHeaderFilter call; null when no header
        /// filter argument was present.
        /// </summary>
        public BooleanValue HeaderFilter { get; private set; }

        /// <summary>
        /// Identifies the <seealso cref="HeaderFilter"/> property.
        /// </summary>
        public const string HeaderFilterPropertyName = "HeaderFilter";

        /// <summary>
        /// Identifies the <seealso cref="FooterFilter"/> property.
        /// </summary>
        public const string FooterFilterPropertyName = "FooterFilter";

        /// <summary>
        /// Identifies the
        ///  <seealso cref="PaginateOnHorizontalSwipe"/> property.
        /// </summary>
        public const string PaginateOnHorizontalSwipePropertyName = "PaginateOnHorizontalSwipe";

        /// <summary>
        /// Identifies the <seealso cref="PaginateOnVerticalSwipe"/> property.
        /// </summary>
        public const string PaginateOnVerticalSwipePropertyName = "PaginateOnVerticalSwipe";

        /// <summary>
        /// Initialised from the content in the constructor; the setter keeps IsHorizontalContinuous
        /// notifications in step.
        /// </summary>
        private bool _paginateOnHorizontalSwipe = false;

        private bool _paginateOnVerticalSwipe = false;

        /// <summary>
        /// Also raises IsHorizontalContinuous, because that property is derived from this flag and
        /// IsContinuous.
        /// </summary>
        public bool PaginateOnHorizontalSwipe
        {
            get
            {
                return _paginateOnHorizontalSwipe;
            }
            set
            {
                if (_paginateOnHorizontalSwipe != value)
                {
                    _paginateOnHorizontalSwipe = value;
                    InvokePropertyChanged(PaginateOnHorizontalSwipePropertyName);
                    InvokePropertyChanged(IsHorizontalContinuousPropertyName);
                }
            }
        }

        /// <summary>
        /// Also raises IsVerticalContinuous for the same reason as the horizontal setter.
        /// </summary>
        public bool PaginateOnVerticalSwipe
        {
            get
            {
                return _paginateOnVerticalSwipe;
            }
            set
            {
                if (_paginateOnVerticalSwipe != value)
                {
                    _paginateOnVerticalSwipe = value;
                    InvokePropertyChanged(PaginateOnVerticalSwipePropertyName);
                    InvokePropertyChanged(IsVerticalContinuousPropertyName);
                }
            }
        }

        /// <summary>
        /// Horizontal wins when both swipe flags are set; with neither set, the orientation is
        /// Vertical.
        /// </summary>
        public BandLayoutOrientation ScrollOrientation
        {
            get
            {
                return PaginateOnHorizontalSwipe
                    ? BandLayoutOrientation.Horizontal
                    : BandLayoutOrientation.Vertical;
            }
        }

        private bool _isContinuous = false;

        /// <summary>
        /// Set only in the constructor, from the content's continuous pagination setting and the
        /// band checks there.
        /// </summary>
        public bool IsContinuous
        {
            get
            {
                return _isContinuous;
            }
            private set
            {
                if (_isContinuous != value)
                {
                    _isContinuous = value;
                    InvokePropertyChanged(IsContinuousPropertyName);
                    InvokePropertyChanged(IsVerticalContinuousPropertyName);
                    InvokePropertyChanged(IsHorizontalContinuousPropertyName);
                }
            }
        }

        /// <summary>
        /// A direct cast of the layout that throws InvalidCastException for any other layout type.
        /// </summary>
        public FreeFormEventListLayout FreeFormLayout
        {
            get
            {
                return (FreeFormEventListLayout)TypedContent.Layout;
            }
        }

        public EventListLayout Layout => TypedContent.Layout;

        /// <summary>
        /// True only when continuous scrolling is on and vertical swiping pages. Both this and the
        /// horizontal variant can be true at once.
        /// </summary>
        public bool IsVerticalContinuous
        {
            get
            {
                return _isContinuous && _paginateOnVerticalSwipe;
            }
        }

        public bool IsHorizontalContinuous
        {
            get
            {
                return _isContinuous && _paginateOnHorizontalSwipe;
            }
        }

        public const string IsContinuousPropertyName = "IsContinuous";

        public const string IsVerticalContinuousPropertyName = "IsVerticalContinuous";

        public const string IsHorizontalContinuousPropertyName = "IsHorizontalContinuous";

        /// <summary>
        /// Updates <seealso cref="FooterFilter"/>
        /// </summary>
        private void UpdateFooterFilter()
        {
            // Mirrors UpdateHeaderFilter: a missing argument sets FooterFilter back to null.
            BooleanValue footerFilter = null;

            // Use the FooterFilter argument
            string arg;
            if (Arguments != null && Arguments.Pairs.TryGetValue(ArgumentKeyFooterFilter, out arg))
            {
                footerFilter = LiveDataRetriever.FilterFromArgument(arg);
            }

            FooterFilter = footerFilter;
        }

        /// <summary>
        /// Gets the footer filter (if found during the most recent <seealso cref="UpdateFooterFilter()"/>)
        /// </summary>
        public BooleanValue FooterFilter { get; private set; }

        #endregion


        /// <summary>
        /// Points the cursor at the data and decides whether to rewind it. A new or first-seen hash
        /// loads the data and resets the cursor. With the same hash, it resets only at end of data
        /// when wrapping is off or shuffling is on; otherwise the cursor keeps its place. After a
        /// reset with shuffle properties, the order is shuffled, and lastItemHashCode is passed
        /// through to Shuffle.
        /// </summary>
        internal static void CurseData(
            IEnumerable<Event> data, 
            int dataHashCode,
            LiveDataCursor cursor, 
            ShuffleProperties shuffleProperties,
            int? lastItemHashCode)
        {
            // Set Data to cursor if needed
            bool doReset;
            // A null DataHashCode means the cursor has never been given data, so the incoming data
            // is loaded.
            if (cursor.DataHashCode == null || dataHashCode != cursor.DataHashCode.Value)
            {
                cursor.SetData(data, dataHashCode);
                doReset = true;
            }
            else
            {
                // For example, with the same hash, Eod true and CanWrap true without a shuffle,
                // there is no reset and the cursor is left to wrap. With a shuffle it resets, so
                // each pass gets a fresh order.
                doReset = cursor.Eod && (!cursor.Properties.CanWrap || shuffleProperties != null);
            }

            if (doReset)
            {
                cursor.Reset();

                if (shuffleProperties != null)
                {
                    cursor.Shuffle(shuffleProperties, lastItemHashCode);
                }
            }
        }

        #region Data Updates
        /// <summary>
        /// Retrieval raises this event off the player's thread, so the handler is posted back with
        /// BeginInvoke before it touches player state.
        /// </summary>
        private void TypedAssets_DataUpdated(object sender, LiveDataEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<LiveDataEventArgs>(HandleDataUpdated), e);
                return;
            }

            HandleDataUpdated(e);
        }

        /// <summary>
        /// Stores the group-by criteria, builds the container from either the cursor or the full
        /// data, and then either starts the background-image wait (first data) or signals the
        /// change.
        /// </summary>
        private void HandleDataUpdated(LiveDataEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            GroupByCriteria = e.GroupByCriteria;
            // An update is ignored only if it is unchanged, was not asked for by a play request
            // and data is already shown. Any update that follows a play request is always
            // processed.
            if (!e.DidChange && !_wasDataRequested && _haveData)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Live data update occurred, but the data is the same. Ignoring update.");
                }
                return;
            }

            LiveDataContainer liveDataContainer;
            // With a cursor, only the window returned by Fetch is shown. The shuffle properties
            // come from the layout, and no last-item hash is passed.
            if (_cursor != null && _cursor.Properties.FetchCount > 0)
            {
                CurseData(e.Data, e.DataHashCode, _cursor, TypedContent.Layout.ShuffleProperties, null);
                liveDataContainer = _cursor.Fetch();
                // The fetched container is given this player's context, as the no-cursor path does
                // through its constructor.
                liveDataContainer.Context = Context;
            }
            else
            {
                // Without a cursor, all events are copied into a new list.
                liveDataContainer = new LiveDataContainer(Context)
                {
                    EventList = new List<Event>(e.Data)
                };
                // Logged only for updates that were not requested by a play, meaning background
                // refreshes.
                if (!_wasDataRequested && Logger.IsInfoEnabled)
                {
                    LogBackgroundUpdate(liveDataContainer.EventList.Count());
                }
            }

            _liveDataContainer = liveDataContainer;
            _wasDataRequested = false;
            // Computed before _haveData is set, so it is true for exactly one update per player.
            bool isFirstData = !_haveData;
            _haveData = true;
            if (isFirstData)
            {
                // The first data does not start playback directly. DataChangedCallback runs later
                // from WaitForBackgroundImagesComplete.
                WaitForBackgroundImages();
                return;
            }

            // For later updates, DataChanged is raised while playing, or playback starts if it has
            // not started or stopped.
            DataChangedCallback();
        }

        /// <summary>
        /// The assets are passed as task state, so the task waits on the instance current at this
        /// call even if the assets are replaced later.
        /// </summary>
        private void WaitForBackgroundImages()
        {
            if (!_isWaitingForBackgroundImages && TypedAssets != null)
            {
                _isWaitingForBackgroundImages = true;
                object assets = TypedAssets;
                Task.Factory.StartNew(new Action<object>(WaitForBackgroundImagesTask), assets);
            }
        }

        /// <summary>
        /// Runs on a task, not the player's thread. A timeout after 30 seconds only logs a warning
        /// and proceeds, and exceptions are logged rather than thrown.
        /// </summary>
        private void WaitForBackgroundImagesTask(object state)
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                if (!((LiveDataPlayerAssets)state).WaitForBackgroundImages(TimeSpan.FromSeconds(30)))
                {
                    Logger.Warn("WaitForBackgroundImages: Operation timed out. Ignoring images and showing data anyway.");
                }

                // Posts completion back to the player's thread, where the flag is cleared and
                // playback starts or is notified.
                BeginInvoke(new Action(WaitForBackgroundImagesComplete));
            }
            catch (Exception ex)
            {
                Logger.Error("WaitForBackgroundImages: error.", ex);
            }
        }

        /// <summary>
        /// Clears the flag before the callback, so a later first-data path can start another wait.
        /// </summary>
        private void WaitForBackgroundImagesComplete()
        {
            _isWaitingForBackgroundImages = false;
            DataChangedCallback();
        }

        /// <summary>
        /// Builds a singular or plural sentence. For example, a count of 1 logs "There is 1 new
        /// event." and a count of 3 logs "There are 3 new events.".
        /// </summary>
        private void LogBackgroundUpdate(int eventCount)
        {
            string verb, noun;
            if (eventCount == 1)
            {
                verb = "is";
                noun = "event";
            }
            else
            {
                verb = "are";
                noun = "events";
            }

            Logger.Info("Updating new events while live data player is playing. There " + verb + " " + eventCount + " new " + noun + ".");
        }

        /// <summary>
        /// While playing, listeners get DataChanged. Otherwise Start is called unless the player
        /// has stopped, so data arriving after a stop does not restart it.
        /// </summary>
        private void DataChangedCallback()
        {
            if (IsDisposed)
            {
                return;
            }

            if (IsPlaying)
            {
                OnDataChanged(EventArgs.Empty);
                return;
            }

            if (!HasStopped)
            {
                Start();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the underlying player's data has changed.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Raised only from DataChangedCallback while the player is playing.
        /// </summary>
        protected virtual void OnDataChanged(EventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }

        #region Busy Background
        /// <summary>
        /// The busy background document held by the current assets; null before any assets are set.
        /// </summary>
        public CachedDocument BusyBackgroundImage
        {
            get
            {
                return TypedAssets?.BusyBackground;
            }
        }

        /// <summary>
        /// Always posted with BeginInvoke, because the assets may raise this event from another
        /// thread.
        /// </summary>
        private void TypedAssets_BusyBackgroundRetrieved(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            BeginInvoke(new Action(HandleBusyBackgroundRetrieved));
        }

        /// <summary>
        /// Shows the busy background no sooner than one second after the play request and only
        /// while data is still missing. For example, if the background arrives 0.3 s after the
        /// request, a one-shot timer fires 0.7 s later; if it arrives at 1.2 s, Start runs
        /// immediately.
        /// </summary>
        private void HandleBusyBackgroundRetrieved()
        {
            if (IsDisposed || _haveData)
            {
                return;
            }

            // Compared with the time recorded in HandlePlayRequested, so a second play request
            // resets this one-second window.
            var elapsed = DateTime.UtcNow - _retrievalStartTimeUtc;
            var remaining = TimeSpan.FromSeconds(1) - elapsed;
            if (remaining > TimeSpan.Zero)
            {
                // AutoReset false makes the timer fire once, and it is enabled only after the
                // Elapsed handler is attached.
                _busyBackgroundTimer = new Timer
                {
                    AutoReset = false,
                    Interval = remaining.TotalMilliseconds,
                    Enabled = false
                };
                _busyBackgroundTimer.Elapsed += BusyBackgroundTimer_Elapsed;
                _busyBackgroundTimer.Enabled = true;
            }
            else
            {
                Start();
            }
        }

        /// <summary>
        /// System.Timers fires on a thread-pool thread, so the handler posts itself back to the
        /// player's thread. It then disposes the timer and starts only if data still has not
        /// arrived.
        /// </summary>
        private void BusyBackgroundTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, ElapsedEventArgs>(BusyBackgroundTimer_Elapsed), sender, e);
                return;
            }

            DisposeBusyBackgroundTimer();
            if (!_haveData)
            {
                Start();
            }
        }
        #endregion

        /// <summary>
        /// Tries, in order, a media transport command, a field property assignment and
        /// HighlightRows, each raised as an event for the view. Any other statement goes to the
        /// base implementation.
        /// </summary>
        internal override bool ExecuteScript(ScriptStatement statement, PlayReason reason)
        {
            var fieldScriptHandler = new FieldScriptHandler(this, statement);

            FieldMediaTransportEventArgs transportArgs;
            if (fieldScriptHandler.TryCreateMediaTransportArgs(out transportArgs))
            {
                OnFieldTransportRequested(transportArgs);
                return true;
            }

            FieldPropertyEventArgs propertyArgs;
            if (fieldScriptHandler.TryCreatePropertyArgs(out propertyArgs))
            {
                OnFieldPropertyAssignmentRequested(propertyArgs);
                return true;
            }

            if (statement.MethodEquals("HighlightRows"))
            {
                // The statement's arguments are passed unchanged as the row identifiers to
                // highlight.
                IEnumerable<string> rows = statement.Args;
                OnHighlightRowsRequested(ContentManager.Util.FieldEventArgs.Create<IEnumerable<string>>(rows));
                return true;
            }

            return base.ExecuteScript(statement, reason);
        }

        /// <summary>
        /// Raised for media transport script statements aimed at a field.
        /// </summary>
        public event EventHandler<FieldMediaTransportEventArgs> FieldTransportRequested;

        protected virtual void OnFieldTransportRequested(FieldMediaTransportEventArgs e)
        {
            FieldTransportRequested?.Invoke(this, e);
        }

        public event EventHandler<FieldPropertyEventArgs> FieldPropertyAssignmentRequested;

        private void OnFieldPropertyAssignmentRequested(FieldPropertyEventArgs e)
        {
            FieldPropertyAssignmentRequested?.Invoke(this, e);
        }

        public event EventHandler<ContentManager.Util.FieldEventArgs<IEnumerable<string>>> HighlightRowsRequested;

        protected virtual void OnHighlightRowsRequested(ContentManager.Util.FieldEventArgs<IEnumerable<string>> e)
        {
            HighlightRowsRequested?.Invoke(this, e);
        }

        public event EventHandler<ContentManager.Util.FieldEventArgs<IEnumerable<IBand>>> CurrentPageItemBandsRequested;

        /// <summary>
        /// The sender is passed through, so listeners see whatever object the caller supplied.
        /// </summary>
        protected virtual void OnCurrentPageItemBandsRequested(object sender, ContentManager.Util.FieldEventArgs<IEnumerable<IBand>> e)
        {
            CurrentPageItemBandsRequested?.Invoke(sender, e);
        }

        public event EventHandler<MediaDurationEventArgs> MediaDurationRequested;

        protected virtual void OnMediaDurationRequested(object sender, MediaDurationEventArgs e)
        {
            MediaDurationRequested?.Invoke(sender, e);
        }

        /// <summary>
        /// Asks the view, through CurrentPageItemBandsRequested, for the current page's item bands.
        /// For each label with a video-duration converter and a media path that is not an image
        /// sequence or APNG, it asks for the media's duration and keeps the longest. For example,
        /// clips of 12 s and 20 s give 20 s. No listener, no bands or no durations give null.
        /// </summary>
        private TimeSpan? GetVideoDurationOverride()
        {
           if (!HasPossibleDurationOverride)
           {
               return null;
           }

            // The value stays null unless a listener fills it in, which makes the method return
            // null.
            var args = new ContentManager.Util.FieldEventArgs<IEnumerable<IBand>>();
            OnCurrentPageItemBandsRequested(this, args);
            var itemBands = args.Value;
            if (itemBands == null || !itemBands.Any())
            {
                return null;
            }

            TimeSpan maxDuration = TimeSpan.Zero;
            foreach (var band in itemBands)
            {
                foreach (var labelViewModel in band.ViewModel.LabelViewModels)
                {
                    var converter = labelViewModel.MediaConverter;
                    if (converter != null && converter.UseVideoDuration)
                    {
                        string mediaPath;
                        if (labelViewModel.TryGetMediaPath(out mediaPath) &&
                            ShouldMediaObeyVideoDuration(mediaPath))
                        {
                            var args2 = new MediaDurationEventArgs(mediaPath);
                            OnMediaDurationRequested(this, args2);
                            var imageDuration = args2.Duration;
                            if (imageDuration.HasValue)
                            {
                                maxDuration = imageDuration.Value > maxDuration ? imageDuration.Value : maxDuration;
                            }
                        }
                    }
                }
            }

            // A zero maximum is reported as null, so PageDuration falls back to its configured
            // values.
            return maxDuration == TimeSpan.Zero ? (TimeSpan?)null : maxDuration;
        }

        /// <summary>
        /// Image sequences and animated PNGs are excluded; only other media may set the page length
        /// from their duration.
        /// </summary>
        public static bool ShouldMediaObeyVideoDuration(string mediaPath)
        {
            return
                !ImageSequenceStrategy.IsFileImageSequence(mediaPath) &&
                !ImageSequenceStrategy.IsFileApng(mediaPath);
        }

        #endregion
        
        /// <summary>
        /// The order of precedence is: video override, then page duration settings, then the
        /// content duration when exact duration is off, and otherwise null. For example, with
        /// UsePageDuration false, exact off and Duration 45 s, each page lasts 45 s.
        /// </summary>
        protected override TimeSpan? PageDuration
        {
            get
            {
                TimeSpan? videoDuration = GetVideoDurationOverride();
                if (videoDuration != null)
                {
                    return videoDuration;
                }

                if (TypedContent.UsePageDuration)
                {
                    if (TypedContent.PageDuration > TimeSpan.Zero)
                    {
                        return TypedContent.PageDuration;
                    }

                    // With UsePageDuration set and no positive PageDuration, it falls back to
                    // Duration; if that is also zero, the result is 30 seconds.
                    return TypedContent.Duration > TimeSpan.Zero ? TypedContent.Duration : TimeSpan.FromSeconds(30);
                }
                else if (!TypedContent.UseExactDuration && TypedContent.Duration > TimeSpan.Zero)
                {
                    return TypedContent.Duration;
                }

                return null;
            }
        }

        /// <summary>
        /// Unlike PageDuration, this ignores the video override and the 30-second fallback. It
        /// returns zero unless an explicit page duration exists or the player is a control panel.
        /// </summary>
        protected override TimeSpan ActualPageDuration
        {
            get
            {
                if (TypedContent.UsePageDuration && TypedContent.PageDuration > TimeSpan.Zero)
                {
                    return TypedContent.PageDuration;
                }

                return IsControlPanel ? ContentDuration : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The same test as the first branch of ActualPageDuration; the constructor reads it for
        /// IgnoreContentDurationOverride.
        /// </summary>
        protected override bool HasExplicitPageDuration
        {
            get
            {
                return TypedContent.UsePageDuration && TypedContent.PageDuration > TimeSpan.Zero;
            }
        }

        /// <summary>
        /// _stopRequested is set outside this class; the constructor passes true instead to
        /// evaluate the stop case early.
        /// </summary>
        internal override bool DefaultCanWrap
        {
            get { return CalculateCanWrap(_stopRequested); }
        }

        /// <summary>
        /// All three clauses must hold. For example, with Duration zero and UsePageDuration false,
        /// wrapping is allowed. With Duration 60 s and UsePageDuration false, the last clause
        /// fails. With UsePageDuration true and PageDuration zero, the middle clause fails.
        /// </summary>
        private bool CalculateCanWrap(bool stopRequested)
        {
            return 
                (TypedContent.Duration == TimeSpan.Zero 
                || !stopRequested
                || IgnoreElapsedOutTransition) 
                && (
                    !TypedContent.UsePageDuration 
                    || TypedContent.PageDuration != TimeSpan.Zero)
                && (TypedContent.UsePageDuration 
                    || TypedContent.Duration <= TimeSpan.Zero);
        }

        /// <summary>
        /// Control panels always render as one page.
        /// </summary>
        protected override bool IsAlwaysSinglePage
        {
            get
            {
                return IsControlPanel;
            }
        }

        #region Child Players
        /// <summary>
        /// Looks up the detail content by id and pushes it with the selected event. A player built
        /// from that push has a SourceEvent and so counts as a details player. A missing detail
        /// content is logged and ignored.
        /// </summary>
        internal void ShowDetails(Event sourceEvent)
        {
            var detailContent = Context.DataHelper.FindContent(TypedContent.DetailContentUniqueId);
            if (detailContent == null)
            {
                Logger.Warn("No detail data with ID " + TypedContent.DetailContentUniqueId + " was found for content " + TypedContent + ". Ignoring.");
                return;
            }

            PushContent(detailContent, null, null, sourceEvent);
        }

        /// <summary>
        /// True when a detail content id is configured, even if FindContent later fails to resolve
        /// it.
        /// </summary>
        public bool HasDetailsPlayer
        {
            get
            {
                return TypedContent.DetailContentUniqueId != Guid.Empty;
            }
        }

        /// <summary>
        /// A non-null SourceEvent marks a player that was pushed by ShowDetails.
        /// </summary>
        public bool IsDetailsPlayer
        {
            get
            {
                return SourceEvent != null;
            }
        }

        /// <summary>
        /// Stops playing if this is a details player type and a details player was not pushed.
        /// </summary>
        public bool StopIfDetailsPlayer()
        {
            // A details player without its own detail content stops on user interaction, which
            // returns to the pushing player.
            if (IsDetailsPlayer && !HasDetailsPlayer)
            {
                Stop(ContentPlayerStopReason.UserInteraction);
                return true;
            }
            return false;
        }
        #endregion
        #region Geometry Convenience Members
        /// <summary>
        /// Gets the calculated with of a row, accounting for the property setting in the layout data model.
        /// </summary>
        public double BandWidthIncludingMargin
        {
            get
            {
                // For example, a 790-wide band with a right margin of 10 gives 800.
                return BandWidth + Layout.RightMargin;
            }
        }
        
        /// <summary>
        /// Gets the calculated with of a row, accounting for the property setting in the layout data model.
        /// </summary>
        public double BandWidth
        {
            get
            {
                // In Stretch mode the band fills the region minus the right margin; for example,
                // an 800-wide region with a margin of 10 gives 790. Other modes use the designed
                // band width.
                return FreeFormLayout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.Stretch
                    ? HostRegionPlayer.RuntimeProperties.Width - Layout.RightMargin
                    : FreeFormLayout.BandWidth;
            }
        }

        /// <summary>
        /// Gets the calculated height of a row, which acounts for the layout's property setting.
        /// </summary>
        public double BandHeightIncludingMargin(BandType bandType)
        {
            // Group-by bands add no gap; item bands add BandGapHeight.
            return bandType == BandType.GroupBy ? GroupByBandHeight : ItemBandHeightIncludingMargin;
        }

        /// <summary>
        /// Gets the calculated height of a row, regardless of the layout's property setting.
        /// </summary>
        public double BandHeight(BandType bandType)
        {
            return bandType == BandType.GroupBy ? GroupByBandHeight : ItemBandHeight;
        }

        private double GroupByBandHeight
        {
            get
            {
                // Only the first group-by band sets the height; with none, the height is 0.
                var groupByBand = Layout.GroupByBands.FirstOrDefault();
                return groupByBand == null ? 0 : groupByBand.Bounds.Height;
            }
        }

        private int ItemBandHeight
        {
            get
            {
                return FreeFormLayout.BandHeight;
            }
        }

        private int ItemBandHeightIncludingMargin
        {
            get
            {
                // For example, a band height of 60 with a gap of 8 gives 68 per item row.
                return ItemBandHeight + FreeFormLayout.BandGapHeight;
            }
        }
        
        /// <summary>
        /// Gets the calculated height of the header band as to be rendered.
        /// </summary>
        public int HeaderHeight
        {
            get
            {
                return TypedContent.Layout.TitleHeight;
            }
        }
        
        /// <summary>
        /// Gets the calculated height of the footer band as to be rendered.
        /// </summary>
        public int FooterHeight
        {
            get
            {
                return TypedContent.Layout.FooterHeight;
            }
        }

        /// <summary>
        /// Gets the Y-coordinate of the first event row, not including
        /// <seealso cref="HeaderHeight"/>.
        /// </summary>
        public int EventRowTop
        {
            get
            {
                // The gap between the title band and the first event row, measured without
                // HeaderHeight.
                return TypedContent.Layout.TitleGapHeight;
            }
        }
        #endregion
        #region Convenience Members
        public IEnumerable<ContentManager.DataModel.FieldData> HeaderBandData
        {
            get
            {
                return TypedContent.Layout.TitleData;
            }
        }

        public IEnumerable<ContentManager.DataModel.FieldData> ItemBandData
        {
            get
            {
                return TypedContent.Layout.ItemData;
            }
        }

        public IEnumerable<ContentManager.DataModel.FieldData> HighlightedItemBandData
        {
            get
            {
                return FreeFormLayout.HighlightedItemData;
            }
        }

        /// <summary>
        /// Continuous players get a scroll handler for their orientation, with horizontal chosen
        /// when horizontal swipe is on. Paged players get the base free-form handler.
        /// </summary>
        public FreeFormLayoutHandler CreateLayoutHandler(IElement pageContainer, ILiveDataMeasurer measurer) =>
            IsContinuous
                ? ScrollOrientation == BandLayoutOrientation.Horizontal 
                    ? new HorizontalContinuousScrollLayoutHandler(this, pageContainer, measurer)
                    : new VerticalContinuousScrollLayoutHandler(this, pageContainer, measurer)
                : new FreeFormLayoutHandler(this, pageContainer, measurer);


        #endregion

        #region Disposal
        /// <summary>
        /// Exists only while a busy background is waiting out the rest of its one-second minimum.
        /// </summary>
        private Timer _busyBackgroundTimer;

        /// <summary>
        /// Repeated calls return early. The timer is released only when disposing is true, before
        /// the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                DisposeBusyBackgroundTimer();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Used indirectly by <seealso cref="Dispose(bool)"/>.
        /// </summary>
        private void DisposeBusyBackgroundTimer()
        {
            // The field is cleared before the timer is disposed, so a later call finds nothing to
            // release and does not dispose it twice.
            var busyBackgroundTimer = _busyBackgroundTimer;
            _busyBackgroundTimer = null;
            if (busyBackgroundTimer != null)
            {
                // The handler is detached first so that an elapse already queued cannot call back
                // into the player through this timer.
                busyBackgroundTimer.Elapsed -= BusyBackgroundTimer_Elapsed;
                busyBackgroundTimer.Dispose();
            }
        }
        #endregion
    }
}
