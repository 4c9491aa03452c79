using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;
using Signage.Contents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;

namespace Signage.LiveData
{
    /// <summary>
    /// ViewModel that corresponds to LiveDataPlayer.
    /// Manages the state of the LiveDataPlayer and serves as a work area during view updates.
    /// </summary>
    public class LiveDataViewModel : ILiveDataContainerProvider, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// IBandLayoutHandler with WPF dependencies removed.
        /// Used by BandLayoutOperation to measure events.
        /// </summary>
        readonly IBandLayoutHandler _layoutHandler;

        /// <summary>
        /// When HighlightedIndices is set, PropertyChanged will be called with this property name.
        /// </summary>
        public const string HighlightedIndicesPropertyName = "HighlightedIndices";
        readonly IEnumerable<int> _autoPageDurations;


        /// <summary>
        /// IsFilteringFromHighlightedLabel indicates that a Filter argument was assigned for the purpose
        /// of allowing the user to click a highlighted label and find an entry with the same value elsewhere.
        /// </summary>
        bool _isFilteringFromHighlightedLabel;

        const String PauseStateKeyViewModelCurrentIndex = "ViewModelCurrentIndex";

        /// <summary>
        /// Event Constructor.
        /// </summary>
        /// <param name="player">Event player.</param>
        /// <param name="layoutHandler">Handler for WPF layout actions.</param>
        public LiveDataViewModel(LiveDataPlayer player, IBandLayoutHandler layoutHandler)
        {
            Player = player;
            _layoutHandler = layoutHandler;

            // This container is a placeholder until UpdateData swaps in the player's container
            // when the player starts or its data changes.
            Container = new LiveDataContainer(player.Context);

            EventListLayout typedContentLayout = Player.TypedContent.Layout;

            // Union removes duplicate FieldData, so a field listed in several bands counts once.
            // Group-by bands add their item fields to the same pool.
            IEnumerable<FieldData> layoutFieldData =
                typedContentLayout.ItemData.Union(typedContentLayout.TitleData)
                .Union(typedContentLayout.FooterData)
                .Union(typedContentLayout.GroupByBands.SelectMany(x => x.ItemData));
            if (typedContentLayout is FreeFormEventListLayout freeFormLayout)
            {
                layoutFieldData = layoutFieldData.Union(freeFormLayout.HighlightedItemData);
                MultiHighlightEnabled = freeFormLayout.MultiHighlightEnabled;
            }

            // Only automatic pagination with a positive PageDuration starts a timer. Distinct
            // means fields that share a duration share one timer. For example, durations 5000,
            // 5000 and 8000 give two timers. ToArray fixes the set once, so later layout edits
            // don't change it.
            _autoPageDurations = layoutFieldData
                .Select(x => x.Pagination).OfType<FreeFormItemPaginationAutomatic>()
                .Select(x => x.PageDuration)
                .Where(x => x > 0)
                .Distinct()
                .ToArray();

            player.Starting += Player_Starting;
            player.Stopping += Player_Stopping;
            player.Pausing += Player_Pausing;
            player.DataChanged += Player_DataChanged;
            player.SeekRequested += Player_SeekRequested;
            player.HighlightRowsRequested += Player_HighlightRowsRequested;
            player.PropertyChanged += Player_PropertyChanged;
            player.PageCountRequested += Player_PageCountRequested;
            player.Context.ResourcesChanged += Context_ResourcesChanged;
            player.Context.RuntimeVariableSet += Context_RuntimeVariableSet;
            player.Context.CloudLabelsChanged += Context_CloudLabelsChanged;

            // Assign the footer and header events.
            UpdateSourceEvent();
            SetContainerEventToHeaderEvent();
            SetContainerEventToFooterEvent();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="viewModel">An already existing ViewModel to copy from.</param>
        public LiveDataViewModel(LiveDataViewModel viewModel)
        {
            Player = viewModel.Player;
            _layoutHandler = viewModel._layoutHandler;
            Container = (LiveDataContainer)viewModel.Container.Clone();
            _highlightedIndices = viewModel._highlightedIndices;
            _isFilteringFromHighlightedLabel = viewModel._isFilteringFromHighlightedLabel;
            HasPrevPage = viewModel.HasPrevPage;
            HasNextPage = viewModel.HasNextPage;
            // The quick index is cloned and the Container is cloned. The highlight list is shared
            // by reference. Copies get no player event subscriptions.
            QuickIndex = viewModel._quickIndex == null ? null
                : (QuickIndexViewModel)viewModel._quickIndex.Clone();
            MultiHighlightEnabled = viewModel.MultiHighlightEnabled;
        }

        public virtual bool MultiHighlightEnabled { get; private set; }

        /// <summary>
        /// Creates a BandLayoutOperation.
        /// </summary>
        /// <returns>The BandLayoutOperation.</returns>
        public BandLayoutOperation CreateBandLayoutOperation()
        {
            return new BandLayoutOperation(Player, this);
        }

        /// <summary>
        /// Pushes the index of the top-left band shown to be the current index.
        /// Also pushes a given page index and visible item band count based on starting index.
        /// </summary>
        /// <param name="startIndex">The index of the top-left band shown to be the current index.</param>
        /// <param name="pageIndex">The page index based on startIndex and item count of the page.</param>
        /// <returns>An opaque value to be supplied to PopIndeces when restoring the indeces.</returns>
        public Object PushIndices(int startIndex, int pageIndex)
        {
            int oldCurrentIndex = Container.CurrentIndex;
            int oldPageIndex = Container.PageIndex;
            int oldVisibleRowCount = Container.VisibleRowCount;
            Container.CurrentIndex = startIndex;
            Container.PageIndex = pageIndex;
            // The band count changes only when the pushed page index has a measured layout.
            // Otherwise the old count stays, and is still restored by PopIndeces.
            if (0 <= Container.PageIndex && Container.PageIndex < _pageLayoutResults.Count)
            {
                Container.VisibleRowCount = _pageLayoutResults[PageIndex].ItemBandCount;
            }

            return Tuple.Create(oldCurrentIndex, oldPageIndex, oldVisibleRowCount);
        }

        /// <summary>
        /// Pops the previously pushed indeces.
        /// </summary>
        /// <param name="pushToken">The value returned from the PushIndices operation.</param>
        public void PopIndeces(Object pushToken)
        {
            // The token must be the tuple created by PushIndices: (current index, page index,
            // visible row count). Any other value is logged and ignored.
            Tuple<int, int, int> oldIndices = pushToken as Tuple<int, int, int>;
            if (oldIndices == null)
            {
                Logger.ErrorFormat("LiveDataViewModel: Attempted to restore indeces with invalid token {0}.", pushToken);
                return;
            }

            Container.CurrentIndex = oldIndices.Item1;
            Container.PageIndex = oldIndices.Item2;
            Container.VisibleRowCount = oldIndices.Item3;
        }

        #region Properties
        /// <summary>
        /// The scrollable, timer-based view/player.
        /// </summary>
        public LiveDataPlayer Player { get; }

        /// <summary>
        /// The imported live data container. Provides the event list, data, current event, and live data services.
        /// </summary>
        public LiveDataContainer Container { get; private set; }

        #region HighlightedIndices Property
        IList<int> _highlightedIndices = new List<int>();
        /// <summary>
        /// List of indices that should be highlighted.
        /// </summary>
        public IList<int> HighlightedIndices
        {
            get
            {
                return _highlightedIndices;
            }
            set
            {
                // A null value matches an empty or null current list. Otherwise the counts must be
                // equal and the elements equal in order. A match returns early, so no
                // PropertyChanged is raised and Container.Data is not written.
                bool isMatch = value == null ? (_highlightedIndices == null || _highlightedIndices.Count == 0)
                    : value.Count == (_highlightedIndices == null ? 0 : _highlightedIndices.Count);
                if (isMatch && value != null && value.Count > 0)
                {
                    for (int i = 0; isMatch && i < value.Count; i++)
                    {
                        isMatch = value[i] == _highlightedIndices[i];
                    }
                }
                if (isMatch)
                {
                    return;
                }
                _highlightedIndices = value;
                Container.Data[@"_HighlightedIndices"] = value;
                InvokePropertyChanged(HighlightedIndicesPropertyName);
            }
        }
        #endregion HighlightedIndices Property

        /// <summary>
        /// If the event list is empty, no data was loaded and thus the player can't be bound.
        /// This returns FALSE in that situation.
        /// </summary>
        public bool HasData
        {
            get
            {
                // A control panel always counts as having data, even without an event list.
                return Player.IsControlPanel || Container.EventList != null;
            }
        }

        #region DataIndex Property
        /// <summary>
        /// Index of the data list represented by the first event (or first visible row) in the player.
        /// </summary>
        public int DataIndex
        {
            get
            {
                return Container.CurrentIndex;
            }
            private set
            {
                Container.CurrentIndex = value;
            }
        }
        #endregion DataIndex Property

        #region PageIndex Property
        /// <summary>
        /// Index of the page showing in the player.
        /// </summary>
        public int PageIndex
        {
            get
            {
                return Container.PageIndex;
            }
            set
            {
                Container.PageIndex = value;
            }
        }
        #endregion PageIndex Property


        #region CharactersPerLine Property
        //All the properties for item bands, regardless of whether .NET was involved in resizing or not.

        #region ItemBandCount Property
        /// <summary>
        /// The maximum number of visible rows that will show on the current page.
        /// </summary>
        public int VisibleItemBandCount
        {
            get
            {
                return Container.VisibleRowCount;
            }
            set
            {
                Container.VisibleRowCount = value;

                UpdateHasPrevPage();
                UpdateHasNextPage();
            }
        }
        #endregion ItemBandCount Property

        #region DataCount Property
        /// <summary>
        /// Count of all the rows in the current event list.
        /// </summary>
        public int DataCount
        {
            get
            {
                return Container.EventList == null ? 0 : Container.EventList.Count;
            }
        }
        #endregion DataCount Property

        #region ParentEvent Property
        /// <summary>
        /// Entire event list view.
        /// </summary>
        public ContentManager.DataModel.Event ParentEvent
        {
            get
            {
                return Container.ParentEvent;
            }
        }
        #endregion ParentEvent Property
        #endregion CharactersPerLine Property

        /// <summary>
        /// Return the event (or row of data) at the given index.
        /// </summary>
        /// <param name="index">Index to find an event at.</param>
        /// <returns>The event at the given index, or null.</returns>
        public ContentManager.DataModel.Event EventAt(int index)
        {
            return Container.EventList[index];
        }

        /// <summary>
        /// Indexer of data.
        /// Use this method to retrieve a specific data entry (such as "_CurrentEvent") by key.
        /// To determine which data items are availabe, expand the Container.Data property.
        /// </summary>
        /// <param name="key">Data key.</param>
        /// <returns>Data object.</returns>
        public object Data(String key)
        {
            return Container.Data[key];
        }

        /// <summary>
        /// Setter of data.
        /// Use this method to set a specific data entry (such as "_CurrentEvent") by key.
        /// </summary>
        /// <param name="key">Data key.</param>
        /// <param name="value">Data value.</param>
        public void SetData(String key, object value)
        {
            Container.Data[key] = value;
        }
        #endregion Properties

        #region Event Handling Methods
        /// <summary>
        /// Player Starting event.
        /// </summary>
        void Player_Starting(object sender, Signage.Contents.StartingEventArgs e)
        {
            // Update the player's data.
            UpdateData(Player.LiveDataContainer);
        }

        /// <summary>
        /// Player Stopping event.
        /// </summary>
        void Player_Stopping(object sender, Signage.Contents.StopEventArgs e)
        {
            StopAutoPaging();
            StopBandHighlightAnimation();

        }

        /// <summary>
        /// Player Pausing event.
        /// </summary>
        void Player_Pausing(object sender, Signage.Contents.PauseEventArgs e)
        {
            e.State[PauseStateKeyViewModelCurrentIndex] = DataIndex;
        }

        /// <summary>
        /// Updates container with new data container.
        /// </summary>
        /// <param name="container">The new data container.</param>
        void UpdateData(LiveDataContainer container)
        {
            if (IsDisposed)
            {
                return;
            }

            // Determine the starting/restored position for the CurrentIndex.
            // Default to the first item band unless a paused position is restored.
            int currentIndex = 0;

            // Container is replaced before the header, footer and source event are assigned,
            // because they read from Container.
            Container = container;

            object oViewModelCurrentIndex;
            if (Player.PausedState != null
                && Player.PausedState.TryGetValue(PauseStateKeyViewModelCurrentIndex, out oViewModelCurrentIndex))
            {
                // The key is removed once it is read, so a later data change won't restore the old
                // position again.
                Player.PausedState.Remove(PauseStateKeyViewModelCurrentIndex);

                if (oViewModelCurrentIndex is int viewModelCurrentIndex)
                {
                    currentIndex = viewModelCurrentIndex;
                    // A restored index outside the current list, which can happen if the data
                    // shrank during the pause, is logged and replaced with 0.
                    if (currentIndex < 0 || currentIndex >= DataCount)
                    {
                        Logger.Error("LiveDataViewModel: restored CurrentIndex value of " + currentIndex
                            + " was outside collection range. Ignoring.");
                        currentIndex = 0;
                    }
                }
                else
                {
                    Logger.Error("LiveDataViewModel: ViewModelCurrentIndex value was not an int.");
                }
            }

            container.CurrentIndex = currentIndex;

            UpdateSourceEvent();
            SetContainerEventToHeaderEvent();
            SetContainerEventToFooterEvent();
            InvalidateData(DataInvalidationReason.EventsChanged);
        }

        /// <summary>
        /// Player DataChanged event.
        /// </summary>
        void Player_DataChanged(object sender, EventArgs e)
        {
            UpdateData(Player.LiveDataContainer);
        }

        /// <summary>
        /// Player PropertyChanged event.
        /// </summary>
        void Player_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SourceEvent":
                    UpdateSourceEvent();
                    break;
                case "HeaderFilter":
                    SetContainerEventToHeaderEvent();
                    OnHeaderEventChanged(EventArgs.Empty);
                    break;
                case "FooterFilter":
                    SetContainerEventToFooterEvent();
                    OnFooterEventChanged(EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Player HighlightRowsRequested event.
        /// </summary>
        void Player_HighlightRowsRequested(object sender, ContentManager.Util.FieldEventArgs<IEnumerable<String>> e)
        {
            if (IsDisposed)
            {
                return;
            }

            int vs = VisibleItemBandCount;
            List<int> rowNumbers = new List<int>(vs);
            foreach ( String s in e.Value )
            {
                // "*" replaces anything gathered so far with every visible row, and stops the
                // loop. For example, DataIndex 10 and 4 visible bands give 10, 11, 12 and 13.
                if ( "*" == s )
                {
                    rowNumbers = new List<int>();
                    for ( int i = 1; i <= vs; i++ )
                        rowNumbers.Add( i + DataIndex - 1 );

                    break;
                }

                int rowNumber;
                // Row numbers are 1-based within the visible page. Row 1 is DataIndex. Values
                // outside 1 to VisibleItemBandCount, and anything that isn't a number, are logged
                // and skipped.
                if ( int.TryParse( s, out rowNumber ) && 0 < rowNumber && rowNumber <= vs )
                {
                    rowNumbers.Add( DataIndex + rowNumber - 1 );
                }
                else
                {
                    Logger.Warn( String.Format( "Invalid band index to highlight supplied: \"{0}\". Ignoring.", s ) );
                }
            }

            HighlightedIndices = rowNumbers;
        }

        /// <summary>
        /// Player SeekRequested event.
        /// </summary>
        void Player_SeekRequested(object sender, SeekEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // No event has been stored.
            if (Container.EventList == null)
            {
                return;
            }

            if (CanPage)
            {
                switch (e.Operation)
                {
                    case SeekOperation.FieldNameValue:
                        SeekFieldNameValuePairs(e.FieldNameValuePairs);
                        break;

                    case SeekOperation.FirstPage:
                        SetDataIndex(0, DataInvalidationReason.Paging);
                        break;

                    case SeekOperation.LastPage:
                        SeekLastPage();
                        break;

                    case SeekOperation.NextPage:
                        e.WantStop |= SeekNextPage(e.CanWrap);
                        break;

                    case SeekOperation.PrevPage:
                        SeekPrevPage(e.CanWrap);
                        break;
                }
            }
        }

        /// <summary>
        /// Player PageCountRequested event.
        /// </summary>
        void Player_PageCountRequested(object sender, FieldEventArgs<int> e)
        {
            if (VisibleItemBandCount == 0)
            {
                e.Value = 1;
            }
            else
            {
                // This is ceiling division. For example, 23 rows with 10 bands per page gives (23
                // + 9) / 10 = 3 pages. Zero bands reports one page so the division can't divide by
                // zero.
                e.Value = (DataCount + VisibleItemBandCount - 1) / VisibleItemBandCount;
            }
        }

        /// <summary>
        /// Sets the current data index.
        /// </summary>
        /// <param name="dataIndex"></param>
        public void SetDataIndex(int dataIndex, DataInvalidationReason reason)
        {
            SetDataIndexAndVisibleItemBandCount(dataIndex, -1, reason);
        }

        /// <summary>
        /// Sets the current data index and visible item band count.
        /// </summary>
        /// <param name="dataIndex"></param>
        /// <param name="visibleItemBandCount">
        /// Set to less than zero to use the already-calculated
        /// value from the current page index's PageLayoutResult.
        /// </param>
        public void SetDataIndexAndVisibleItemBandCount(int dataIndex, int visibleItemBandCount, DataInvalidationReason reason)
        {
            if (dataIndex < 0)
            {
                Logger.WarnFormat("LiveDataViewModel.SetDataIndex: value of {0} is out of range. Using zero instead.", dataIndex);
                dataIndex = 0;
            }

            // Nothing happens when the index is unchanged, unless a band count is given
            // explicitly. The explicit count forces a refresh even at the same index.
            if (DataIndex != dataIndex || visibleItemBandCount >= 0)
            {
                DataIndex = dataIndex;

                // Calculate the new page index, given the current data index.
                PageIndex = _pageLayoutResults.PageIndexOfRow(dataIndex);

                if (visibleItemBandCount >= 0)
                {
                    VisibleItemBandCount = visibleItemBandCount;
                }
                else
                {
                    if (0 <= PageIndex && PageIndex < _pageLayoutResults.Count)
                    {
                        VisibleItemBandCount = _pageLayoutResults[PageIndex].ItemBandCount;
                    }
                }

                InvalidateData(reason);

                // This runs only after the index, page and band count are updated, and only when
                // something actually changed.
                Player.StartPossiblePageDurationOverride();
            }
        }

        /// <summary>
        /// Sets the last page starting index.
        /// </summary>
        void SeekLastPage()
        {
            int lastStartIndex = StartIndexOfLastPage();
            // A negative start index from the layout operation means there is no page to go to, so
            // the index is left unchanged.
            if (0 <= lastStartIndex)
            {
                SetDataIndex(lastStartIndex, DataInvalidationReason.Paging);
            }
        }

        int StartIndexOfLastPage()
        {
            return StartIndexOfPageEndingWith(DataCount - 1);
        }

        void SeekPrevPage(bool canWrap)
        {
            int prevStartIndex = StartIndexOfPrevPage(canWrap);
            if (0 <= prevStartIndex)
            {
                SetDataIndex(prevStartIndex, DataInvalidationReason.Paging);
            }
        }

        public int StartIndexOfPrevPage(bool canWrap)
        {
            if (Container.EventList == null)
            {
                return -1;
            }

            if (Container.HasPrevPage)
            {
                // Math.Min keeps the end index inside the list if DataIndex is past its end. The
                // start is then found by measuring backwards, because page sizes vary.
                int endIndex = Math.Min(DataIndex - 1, DataCount - 1);
                return StartIndexOfPageEndingWith(endIndex);
            }
            else if (canWrap)
            {
                return StartIndexOfLastPage();
            }
            else
            {
                return -1;
            }
        }

        int StartIndexOfPageEndingWith(int endIndex)
        {
            return CreateBandLayoutOperation().StartIndexOfPageEndingWith(endIndex, _layoutHandler);
        }

        /// <summary>
        /// Sets the next page starting index.
        /// </summary>
        /// <param name="canWrap"></param>
        /// <returns>True if the end was reached without wrapping, otherwise false.</returns>
        bool SeekNextPage(bool canWrap)
        {
            // This assumes the current page holds VisibleItemBandCount rows. For example, index 20
            // with 10 bands moves to 30. If that is past the data, it either wraps to 0 or returns
            // true so the caller can stop.
            int nextPageStartIndex = DataIndex + VisibleItemBandCount;
            if (nextPageStartIndex < DataCount)
            {
                SetDataIndex(nextPageStartIndex, DataInvalidationReason.Paging);
                return false;
            }
            else if (canWrap)
            {
                SetDataIndex(0, DataInvalidationReason.Paging);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Context ResourcesChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Context_ResourcesChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            InvalidateData(DataInvalidationReason.ResourcesChanged);
        }

        void Context_RuntimeVariableSet(object sender, VariableSetEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            InvalidateData(DataInvalidationReason.VariableChanged, e);
        }

        void Context_CloudLabelsChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            InvalidateData(DataInvalidationReason.VariableChanged);
        }

        public event EventHandler<DataInvalidationEventArgs> DataInvalidated;

        protected virtual void OnDataInvalidated(DataInvalidationEventArgs e)
        {
            DataInvalidated?.Invoke(this, e);
        }

        void InvalidateData(DataInvalidationReason reason, VariableSetEventArgs variableSetEventArgs = null)
        {

            // Calls from other threads are re-queued on the player's thread with the same
            // arguments. The work runs later, not before this method returns.
            if (Player.InvokeRequired)
            {
                Player.BeginInvoke(new Action<DataInvalidationReason, VariableSetEventArgs>(InvalidateData), reason, variableSetEventArgs);
                return;
            }

            // If the paging values and band count might really change, invalidate the calculations.
            if (reason == DataInvalidationReason.EventsChanged
                || reason == DataInvalidationReason.ResourcesChanged
                || reason == DataInvalidationReason.VariableChanged)
            {
                StopAutoPaging();
                StopBandHighlightAnimation();

                // Don't keep indices highlighted after a content refresh.
                HighlightedIndices = null;
            }

            if (reason == DataInvalidationReason.EventsChanged)
            {
                UpdatePageLayoutResults();
            }

            // HasPrevPage and HasNextPage are refreshed for every reason, including Paging and
            // Seek, because the current index may have moved.
            UpdateHasPrevPage();
            UpdateHasNextPage();

            OnDataInvalidated(new DataInvalidationEventArgs(reason, variableSetEventArgs));
        }

        void SeekFieldNameValuePairs(IDictionary<String, String> fieldNameValuePairs)
        {
            Boolean found = false;
            int foundIndex = -1;
            for (int i = 0; i < DataCount; i++)
            {
                ContentManager.DataModel.Event ev = EventAt(i);
                Boolean isMatch = true;
                foreach (String key in fieldNameValuePairs.Keys)
                {
                    String searchValue = fieldNameValuePairs[key];
                    String eventValue = EventUtil.ValueI18n(ev, key, Container.Context);
                    // Every key must match, ignoring case under the current culture. A missing
                    // field value (null) never matches. With an empty dictionary, row 0 matches.
                    isMatch &= eventValue != null
                        && String.Equals(searchValue, eventValue, StringComparison.CurrentCultureIgnoreCase);

                    if (!isMatch)
                    {
                        break;
                    }
                }
                if (isMatch)
                {
                    found = true;
                    foundIndex = i;
                    break;
                }
            }

            if (found)
            {
                SetDataIndex(foundIndex, DataInvalidationReason.Seek);
            }
            else
            {
                // If no row matches, the list goes back to the start with a Paging reason instead
                // of Seek.
                SetDataIndex(0, DataInvalidationReason.Paging);
            }
        }

        void SeekQuickIndexValue(String fieldName, String value)
        {
            Boolean found = false;
            int foundIndex = -1;
            for (int i = 0; i < DataCount; i++)
            {
                ContentManager.DataModel.Event ev = EventAt(i);
                String eventValue = EventUtil.ValueI18n(ev, fieldName, Container.Context);
                if (eventValue != null)
                {
                    // Only the first value.Length characters of each row are compared, so this is
                    // a prefix match. It assumes rows are sorted on this field. The first row that
                    // sorts after the prefix makes the seek land on the row before it, but never
                    // below 0.
                    int compareTo = string.Compare(value, 0, eventValue, 0, value.Length, StringComparison.CurrentCultureIgnoreCase);
                    if (compareTo == 0)
                    {
                        found = true;
                        foundIndex = i;
                        break;
                    }
                    else if (compareTo < 0)
                    {
                        found = true;
                        foundIndex = i - 1;
                        if (foundIndex < 0)
                        {
                            foundIndex = 0;
                        }
                        break;
                    }
                }
            }

            if (found)
            {
                SetDataIndex(foundIndex, DataInvalidationReason.Seek);
            }
            else
            {
                // If no row reaches the prefix, it sorts after every row, so the list jumps to the
                // last page.
                SeekLastPage();
            }
        }

        bool CanPage
        {
            get
            {
                FieldEventArgs<bool> e = new FieldEventArgs<bool>(true);
                OnPageRequested(e);
                return e.Value;
            }
        }

        public event EventHandler<FieldEventArgs<bool>> PageRequested;
        protected virtual void OnPageRequested(FieldEventArgs<bool> e)
        {
            PageRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Initializes the parent event's value based on the player's SourceEvent value.
        /// </summary>
        void UpdateSourceEvent()
        {
            Container.ParentEvent = Player.SourceEvent;
        }
        #endregion Event Handling Methods

        #region Public Helper Methods
        /// <summary>
        /// Called when quick indexing begins. Nothing needs to be done at this point.
        /// </summary>
        /// <param name="qid">Set to null (in a particular player) to ignore quick indexing behaviors.</param>
        public void HandleQuickIndexBegin(QuickIndexData qid)
        {
        }

        /// <summary>
        /// Seeks from the value pointed to by the recently updated quick index character.
        /// </summary>
        /// <param name="qid"></param>
        public string HandleQuickIndexEnd(QuickIndexData qid)
        {
            String seekValue = null;

            if (QuickIndex == null)
            {
                Logger.Error("QuickIndex was null during HandleQuickIndexEnd.");
            }
            else
            {
                if (Container.EventList != null)
                {
                    seekValue = QuickIndex.Text;
                    SeekQuickIndexValue(qid.FieldName, seekValue);
                }
            }

            return seekValue;
        }

        /// <summary>
        /// Processes the page being paged.
        /// </summary>
        /// <param name="pk"></param>
        public void HandlePageClick(PaginationKind pk)
        {
            if (IsDisposed)
            {
                return;
            }

            // No event has been stored.
            if (Container.EventList == null)
            {
                return;
            }

            if (CanPage)
            {
                switch (pk)
                {
                    case PaginationKind.Back:
                        SeekPrevPage(false);
                        break;

                    case PaginationKind.Forward:
                        SeekNextPage(false);
                        break;

                    default:
                        return;
                }
            }
        }
        #endregion Public Helper Methods

        #region HeaderEvent Helpers
        /// <summary>
        /// Sets container's event container cache to the specified index in the event list.
        /// </summary>
        /// <param name="index"></param>
        public void SetContainerEvent(int index)
        {
            Container.SetEvent(index);
        }

        /// <summary>
        /// This returns the first of the visible events filtered through the player's HeaderFilter value.
        /// If HeaderFilter is undefined, the current Event is used.
        /// </summary>
        public ContentManager.DataModel.Event HeaderEvent
        {
            get
            {
                return GetEventForFilterAndIndex(Player.HeaderFilter);
            }
        }

        /// <summary>
        /// This returns the first of the visible events filtered through the player's FooterFilter value.
        /// If FooterFilter is not defined, the HeaderFilter value is used.
        /// </summary>
        public ContentManager.DataModel.Event FooterEvent
        {
            get
            {
                return GetEventForFilterAndIndex(Player.FooterFilter ?? Player.HeaderFilter);
            }
        }

        ContentManager.DataModel.Event GetEventForFilterAndIndex(BooleanValue filter)
        {
            List<ContentManager.DataModel.Event> evList = null;
            if ( filter == null)
            {
                int count = Container.EventList.Count;
                // With no filter, this takes the rows from DataIndex to the end, so the first
                // visible row is the result. An empty list, or an index past the end, gives null.
                if ( 0 < count && DataIndex < count )
                {
                    evList = Container.EventList.GetRange(DataIndex, count - DataIndex );
                }
            }
            else
            {
                evList = Settings.DownloadService.LiveDataEvaluator.FilteredData(Container, filter);
            }

            return ( evList == null || evList.Count <= 0 ) ? (ContentManager.DataModel.Event)null : evList[0];
        }

        /// <summary>
        /// Sets the container's event to the one at the HeaderEvent's index.
        /// </summary>
        public void SetContainerEventToHeaderEvent()
        {
            if (DataCount > 0)
            {
                Container.Event = HeaderEvent;
            }
        }

        /// <summary>
        /// Sets the container's event to the one at the FooterEvent's index.
        /// </summary>
        public void SetContainerEventToFooterEvent()
        {
            if (DataCount > 0)
            {
                Container.Event = FooterEvent ?? HeaderEvent;
            }
        }

        /// <summary>
        /// HeaderEvent changed.
        /// </summary>
        public event EventHandler HeaderEventChanged;

        /// <summary>
        /// Raises the HeaderEventChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnHeaderEventChanged(EventArgs e)
        {
            HeaderEventChanged?.Invoke(this, e);
        }

        /// <summary>
        /// FooterEvent changed.
        /// </summary>
        public event EventHandler FooterEventChanged;

        /// <summary>
        /// Raises the FooterEventChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFooterEventChanged(EventArgs e)
        {
            FooterEventChanged?.Invoke(this, e);
        }
        #endregion HeaderEvent Helpers

        /// <summary>
        /// Assign a filter to the player based on some text associated with the highlighted label.
        /// Allows the user to click a filter to find values with the same name elsewhere.
        /// </summary>
        /// <param name="filterText"></param>
        public void ApplyHighlightFilter(string filterText)
        {
            String filterValue = null;
            Boolean textNotEmpty = !String.IsNullOrEmpty(filterText);
            if (textNotEmpty || _isFilteringFromHighlightedLabel)
            {
                // An empty text only clears the Filter argument if this class set it before. The
                // clear is sent as an empty string rather than null.
                filterValue = textNotEmpty ? "{&exp:" + filterText + "}" : null;
                // An empty string is sent, never null, when no filter is applied.
                Player.SetArgument("Filter", filterValue ?? String.Empty);
            }
            _isFilteringFromHighlightedLabel = textNotEmpty;
        }

        /// <summary>
        /// The events the current page will display by default.
        /// </summary>
        public IEnumerable<ContentManager.DataModel.Event> VisibleEvents
        {
            get
            {
                List<ContentManager.DataModel.Event> evs
                        = new List<ContentManager.DataModel.Event>();
                if (!IsDisposed)
                {
                    int dataIndex = DataIndex;

                    // Retrieve the next VisibleItemBandCount events past the DataIndex value.
                    int myDataCount = Math.Min(dataIndex + VisibleItemBandCount, DataCount);
                    for (int i = dataIndex; i < myDataCount; i++)
                    {
                        ContentManager.DataModel.Event ev = EventAt(i);
                        evs.Add(ev);
                    }
                }

                return evs;
            }
        }

        #region HasPrevPage Property
        bool _hasPrevPage;

        /// <summary>
        /// When HasPrevPage changes, PropertyChanged will fire with this property name.
        /// </summary>
        public const string HasPrevPagePropertyName = "HasPrevPage";

        /// <summary>
        /// Gets whether a previous page exists.
        /// </summary>
        public bool HasPrevPage
        {
            get
            {
                return _hasPrevPage;
            }
            set
            {
                if (_hasPrevPage != value)
                {
                    _hasPrevPage = value;
                    InvokePropertyChanged(HasPrevPagePropertyName);
                }
            }
        }
        #endregion HasPrevPage Property

        #region HasNextPage Property
        bool _hasNextPage;

        /// <summary>
        /// When HasNextPage changes, PropertyChanged will fire with this property name.
        /// </summary>
        public const string HasNextPagePropertyName = "HasNextPage";

        /// <summary>
        /// Gets whether a next page exists.
        /// </summary>
        public bool HasNextPage
        {
            get
            {
                return _hasNextPage;
            }
            set
            {
                if (_hasNextPage != value)
                {
                    _hasNextPage = value;
                    InvokePropertyChanged(HasNextPagePropertyName);
                }
            }
        }
        #endregion HasNextPage Property


        public LiveDataContainer CreateContainer( ContentManager.DataModel.Event ev)
        {
            LiveDataContainer container = Player.CreateEventDataContainer();

            // With a null event, the container from CreateEventDataContainer is returned without
            // any of this view model's state copied into it.
            if ( ev != null)
            {
                container.EventList = Container.EventList;
                container.Data = Container.Data;
                container.Event = ev;
                container.ParentEvent = Player.SourceEvent;
                container.Context = Player.Context;
                container.PageIndex = Container.PageIndex;
                container.VisibleRowCount = Container.VisibleRowCount;
                container.CurrentIndex = Container.CurrentIndex;
            }

            return container;
        }

        /// <summary>
        /// Ensures the PropertyChanged event is invoked on the player's thread.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void InvokePropertyChanged(String propertyName)
        {
            if (Player.InvokeRequired)
            {
                Player.BeginInvoke(new Action<String>(InvokePropertyChanged), propertyName);
                return;
            }
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        #region QuickIndex Property
        QuickIndexViewModel _quickIndex;

        /// <summary>
        /// When QuickIndex changes, PropertyChanged will fire with this property name.
        /// </summary>
        public const string QuickIndexPropertyName = "QuickIndex";

        public QuickIndexViewModel QuickIndex
        {
            get
            {
                return _quickIndex;
            }
            set
            {
                if (_quickIndex != value)
                {
                    _quickIndex = value;
                    InvokePropertyChanged(QuickIndexPropertyName);
                }
            }
        }
        #endregion QuickIndex Property

        #region Band Highlight Animation Members

        BandHighlightAnimator _bandHighlightAnimator;

        /// <summary>
        /// Starts highlighting item bands.
        /// </summary>
        public void StartBandHighlightAnimation()
        {
            if (!Player.TypedContent.Animation.HighlightBands)
            {
                return;
            }

            BandHighlightAnimator animator = CreateBandHighlightAnimator();
            // The -1 is passed as given. Its meaning belongs to BandHighlightAnimator.
            animator.Execute(-1);
        }

        public void ResetBandHighlightAnimation(int bandIndex)
        {
            if (!Player.TypedContent.Animation.HighlightBands)
            {
                return;
            }

            BandHighlightAnimator animator = CreateBandHighlightAnimator();
            animator.ResetAutoHighlight(bandIndex);
        }

        BandHighlightAnimator CreateBandHighlightAnimator()
        {
            // The animator is created lazily with the band count at that moment. It keeps that
            // count until it is stopped and disposed.
            if (_bandHighlightAnimator == null)
            {
                _bandHighlightAnimator = new BandHighlightAnimator(Player, Player.TypedContent.Animation, VisibleItemBandCount);
                _bandHighlightAnimator.Finished += BandHighlightAnimator_Finished;
                _bandHighlightAnimator.BandHighlighted += BandHighlightAnimator_BandHighlighted;
            }
            return _bandHighlightAnimator;
        }

        void BandHighlightAnimator_BandHighlighted(object sender, FieldEventArgs<int> e)
        {
            if (IsDisposed)
            {
                return;
            }

            // The list is cleared first, so re-highlighting the same band still changes the value
            // and raises PropertyChanged. If it were assigned directly, the equality check in the
            // setter would swallow the repeat.
            HighlightedIndices = null;

            // e.Value is a band offset on the current page. Adding DataIndex turns it into a list
            // index. For example, DataIndex 20 and band 3 give event 23.
            int eventIndex = DataIndex + e.Value;

            HighlightedIndices = new List<int>(new[] { eventIndex });

            if (Player.TypedContent.Animation.HighlightBandsInteractive)
            {
                Boolean didShowDetails;
                IEnumerable<InteractiveClickBehavior> matchingBehaviors;

                HandleBandTouch(eventIndex, out didShowDetails, out matchingBehaviors);
            }
        }

        void BandHighlightAnimator_Finished(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            StopBandHighlightAnimation();
        }

        /// <summary>
        /// Ends band highlighting animations.
        /// </summary>
        public void StopBandHighlightAnimation()
        {
            DisposeBandHighlightAnimator();
        }

        void DisposeBandHighlightAnimator()
        {
            if (_bandHighlightAnimator != null)
            {
                _bandHighlightAnimator.Finished -= BandHighlightAnimator_Finished;
                _bandHighlightAnimator.BandHighlighted -= BandHighlightAnimator_BandHighlighted;
                _bandHighlightAnimator.Dispose();
                _bandHighlightAnimator = null;
            }
        }
        #endregion Band Highlight Animation Members


        #region Automatic Page Indexing Members
        List<System.Timers.Timer> _autoPageTimers;

        /// <summary>
        /// Starts the automatic paging timers.
        /// </summary>
        public void StartAutoPaging()
        {
            StopAutoPaging();

            if (_autoPageDurations.Any())
            {
                _autoPageTimers = new List<System.Timers.Timer>(_autoPageDurations.Count());
                foreach (int intervalMilliseconds in _autoPageDurations)
                {
                    int myIntervalMilliseconds = intervalMilliseconds;
                    // Durations under one second are raised to 1000 ms and logged. Durations of
                    // zero or less were already dropped in the constructor, so this only catches
                    // values from 1 to 999.
                    if (myIntervalMilliseconds < 1000)
                    {
                        myIntervalMilliseconds = 1000;
                        Logger.Warn(String.Format(
                            "AutoPagination duration was set to {0} milliseconds. It cannot be set to less than 1000 milliseconds (1 second)",
                            intervalMilliseconds));
                    }

                    System.Timers.Timer t = new System.Timers.Timer(myIntervalMilliseconds);
                    t.Elapsed += AutoPageTimer_Elapsed;
                    _autoPageTimers.Add(t);
                    t.Start();
                }
            }
        }

        /// <summary>
        /// Stops the automatic paging timers.
        /// </summary>
        public void StopAutoPaging()
        {
            DisposeAutoPageTimers();
        }


        void AutoPageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer t = (System.Timers.Timer)sender;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is
            // marshalled to the player's thread before any state is touched. A tick can arrive
            // after disposal, which HandleAutoPageTimerElapsed checks for.
            Player.BeginInvoke(new Action<System.Timers.Timer>(HandleAutoPageTimerElapsed), t);
        }

        void HandleAutoPageTimerElapsed(System.Timers.Timer timer)
        {
            if (IsDisposed)
            {
                return;
            }

            // The timer Interval is at least 1000 ms, so a layout duration below one second
            // arrives here raised to 1000, not as the value set in the layout.
            int setDuration = (int)timer.Interval;
            OnAutoPageTimerElapsed(new FieldEventArgs<int>(setDuration));
        }

        public event EventHandler<FieldEventArgs<int>> AutoPageTimerElapsed;

        protected virtual void OnAutoPageTimerElapsed(FieldEventArgs<int> e)
        {
            AutoPageTimerElapsed?.Invoke(this, e);
        }

        void DisposeAutoPageTimers()
        {
            if (_autoPageTimers != null)
            {
                foreach (System.Timers.Timer t in _autoPageTimers)
                {
                    t.Elapsed -= AutoPageTimer_Elapsed;
                    t.Dispose();
                }
                _autoPageTimers = null;
            }
        }
        #endregion Automatic Page Indexing Members

        #region HandleBandTouch
        public void HandleBandTouch(int eventIndex, out bool didShowDetails,
            out IEnumerable<InteractiveClickBehavior> matchingBehaviors)
        {
            matchingBehaviors = null;

            if (Player.HasDetailsPlayer)
            {
                ContentManager.DataModel.Event ev = (0 <= eventIndex && eventIndex < DataCount) ? EventAt(eventIndex) : null;
                didShowDetails = ev != null;
                if (didShowDetails)
                {
                    Player.ShowDetails(ev);
                }
            }
            else
            {
                didShowDetails = false;
            }

            IEnumerable<InteractiveClickBehavior> clickBehaviors = Player.FreeFormLayout.ClickBehaviors;
            if (clickBehaviors != null)
            {
                matchingBehaviors = clickBehaviors.Where(x => x.Gesture == GestureType.Touch);

                if (matchingBehaviors.Any())
                {
                    PerformInteractivityBehaviors(matchingBehaviors, eventIndex);
                }
            }
        }

        public void PerformHeaderInteractivityBehaviors(IEnumerable<InteractiveClickBehavior> behaviors)
        {
            PerformInteractivityBehaviors(behaviors, EventIndexHeader);
        }

        public void PerformGroupByBehaviors(IEnumerable<InteractiveClickBehavior> behaviors)
        {
            PerformInteractivityBehaviors(behaviors, 
                EventIndexGroupBy);
        }

        public void PerformFooterInteractivityBehaviors(IEnumerable<InteractiveClickBehavior> behaviors)
        {
            PerformInteractivityBehaviors(behaviors, EventIndexFooter);
        }

        /// <summary>
        /// These negative values mark clicks on header, footer and group-by bands. They can't clash
        /// with real row indices, which are never negative.
        /// </summary>
        const int EventIndexHeader = -1;
        const int EventIndexGroupBy = -3;
        const int EventIndexFooter = -2;
        /// <summary>
        /// The name says on-page, but non-negative values are used as absolute indices into the
        /// event list. HandleBandTouch passes absolute indices.
        /// </summary>
        public void PerformInteractivityBehaviors(IEnumerable<InteractiveClickBehavior> behaviors, int itemBandIndexOnCurrentPage)
        {
            LiveDataContainer container;
            if (Player.IsControlPanel)
            {
                container = Player.Container;
            }
            else
            {
                ContentManager.DataModel.Event ev = null;
                if (itemBandIndexOnCurrentPage == EventIndexHeader)
                {
                    ev = HeaderEvent;
                }
                else if (itemBandIndexOnCurrentPage == EventIndexFooter)
                {
                    ev = FooterEvent;
                }
                else if (itemBandIndexOnCurrentPage == EventIndexGroupBy)
                {
                    // GroupBy overlay does not refresh the data at this time.
                }
                else if (0 <= itemBandIndexOnCurrentPage && itemBandIndexOnCurrentPage < DataCount)
                {
                    ev = EventAt(itemBandIndexOnCurrentPage);
                }
                else
                {
                    ev = null;
                    Logger.Warn("A band with index " + itemBandIndexOnCurrentPage + " was clicked, but there is/are only "
                        + DataCount + " event(s) showing currently.");
                }
                container = CreateContainer(ev);
            }

            foreach (InteractiveClickBehavior cb in behaviors)
            {
                Player.PerformInteractivityBehavior(cb, container);
            }
        }
        #endregion HandleBandTouch

        /// <summary>
        /// A layout result for each page in the event list.
        /// </summary>
        PageLayoutResultSet _pageLayoutResults = new PageLayoutResultSet();

        /// <summary>
        /// Determines the first ItemBandCount.
        /// Initializes HasPrevPage and HasNextPage.
        /// </summary>
        public void InitializePageStatistics()
        {
            UpdatePageLayoutResults();
            UpdateHasPrevPage();
            UpdateHasNextPage();

            // Consider the row count of the first page the maximum value.
            PageLayoutResult firstPageResult = _pageLayoutResults.FirstOrDefault();
            VisibleItemBandCount = (firstPageResult == null) ? 0 : firstPageResult.ItemBandCount;
        }

        void UpdatePageLayoutResults()
        {
            BandLayoutOperation operation = CreateBandLayoutOperation();
            _pageLayoutResults = operation.MeasurePages(_layoutHandler);

            // Update the value used by DataTemplates.
            SetData("_TotalPages", _pageLayoutResults.Count);
        }

        /// <summary>
        /// This mirrors the container's flags so that PropertyChanged fires only when they change.
        /// </summary>
        void UpdateHasPrevPage()
        {
            HasPrevPage = Container.HasPrevPage;
        }

        void UpdateHasNextPage()
        {
            HasNextPage = Container.HasNextPage;
        }

        /// <summary>
        /// Sets the highlighted index to the given band.
        /// </summary>
        /// <param name="bandIndex"></param>
        public void SetHighlightedIndex(int bandIndex)
        {
            if (bandIndex >= 0)
            {
                IList<int> highlightedIndices;

                if (MultiHighlightEnabled)
                {
                    // The current list is copied, so the new list won't equal the old one by
                    // reference, and the setter sees a real change.
                    highlightedIndices = HighlightedIndices == null
                        ? new List<int>()
                        : new List<int>(HighlightedIndices);
                    // The toggle works on absolute event indices. The list is kept in ascending
                    // order by inserting before the first larger entry. For example, with [3, 7],
                    // adding 5 gives [3, 5, 7], and choosing 7 again removes it.
                    int eventIndex = DataIndex + bandIndex;
                    int highlightedIndex = highlightedIndices.IndexOf(eventIndex);
                    if (highlightedIndex < 0)
                    {
                        // Add
                        int i = 0;
                        while (i < highlightedIndices.Count && highlightedIndices[i] < eventIndex)
                        {
                            i++;
                        }
                        highlightedIndices.Insert(i, eventIndex);
                    }
                    else
                    {
                        // Remove
                        highlightedIndices.RemoveAt(highlightedIndex);
                    }
                }
                else
                {
                    highlightedIndices = new List<int> { DataIndex + bandIndex };
                }

                HighlightedIndices = highlightedIndices;
                ResetBandHighlightAnimation(bandIndex);
            }
        }


        /// <summary>
        /// Updates the current page values using the paging layout
        /// and the new current time.
        /// </summary>
        /// <param name="layoutHandler"></param>
        public void UpdatePageValues(FreeFormLayoutHandler layoutHandler)
        {
            UpdatePageValues(layoutHandler, null);
        }

        /// <summary>
        /// Updates the current page values using the paging layout
        /// and the new current time.
        /// </summary>
        /// <param name="layoutHandler"></param>
        /// <param name="variableSetEventArgs"></param>
        public void UpdatePageValues(FreeFormLayoutHandler layoutHandler, VariableSetEventArgs variableSetEventArgs)
        {
            UpdatePageValues(layoutHandler, variableSetEventArgs, DataIndex);
        }

        void UpdatePageValues(FreeFormLayoutHandler layoutHandler, VariableSetEventArgs variableSetEventArgs, int startIndex)
        {
            if (HasData)
            {
                layoutHandler.UpdatePageValues(startIndex, DataCount, Container, variableSetEventArgs);
            }
        }

        #region IDisposable Implementation
        public Boolean IsDisposed { get; private set; }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~LiveDataViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            // Unsubscribing from the player and context lets the player release this view model.
            // The finalizer path skips it, because managed objects may already be gone.
            if (disposing)
            {
                DisposeAutoPageTimers();
                DisposeBandHighlightAnimator();

                Player.Starting -= Player_Starting;
                Player.Stopping -= Player_Stopping;
                Player.Pausing -= Player_Pausing;
                Player.DataChanged -= Player_DataChanged;
                Player.SeekRequested -= Player_SeekRequested;
                Player.HighlightRowsRequested -= Player_HighlightRowsRequested;
                Player.PropertyChanged -= Player_PropertyChanged;
                Player.PageCountRequested -= Player_PageCountRequested;
                Player.Context.ResourcesChanged -= Context_ResourcesChanged;
                Player.Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
                Player.Context.CloudLabelsChanged -= Context_CloudLabelsChanged;

                // The layout handler is disposed here even though the constructor received it. Any
                // copy made with the copy constructor shares the same handler.
                if (_layoutHandler is IDisposable dl)
                {
                    dl.Dispose();
                }
            }

            IsDisposed = true;
        }
        #endregion IDisposable Implementation
    }
}
