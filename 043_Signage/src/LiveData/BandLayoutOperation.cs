using System;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using static Logging;

namespace Signage.LiveData
{
    /// <summary>Encapsulates logic for the layout of bands, which interface with IBandLayoutHandlers.</summary>
    public class BandLayoutOperation
    {
        /// <summary>Used to denote that you do not want to specify an end index when performing a band layout operation.</summary>
        public const int NoEndIndex = -1;

        /// <summary>
        /// The player supplies the group-by criteria, sort rules, item band data and the
        /// IsContinuous and HasGroupBy flags that decide which layout paths are taken.
        /// </summary>
        private readonly LiveDataPlayer _player;
        private readonly ILiveDataContainerProvider _containerProvider;
        private readonly BandTemplate _groupByBandTemplate;
        private readonly BandTemplate _itemsBandTemplate;

        private IBandLayoutHandler _handler;
        private int _startIndex;
        private LiveDataRect _prevBounds;
        private BandType _prevBandType;
        private BandLayoutDirection _direction;

        private LiveDataContainer Container
        {
            get { return _containerProvider.Container; }
        }

        /// <summary>True if this operation is for appending to the end of a preexisting set of bands LiveDataLayout.</summary>
        public bool IsAppending { get; set; }

        /// <summary>The number of GroupBy bands produced by the most recent layout.</summary>
        public int GroupByBandCount
        {
            get { return _lastPageLayoutResult.GroupByBandCount; }
        }

        /// <summary>The number of Item bands produced by the most recent layout.</summary>
        public int ItemBandCount
        {
            get { return _lastPageLayoutResult.ItemBandCount; }
        }

        /// <summary>
        /// Starts as an empty result so GroupByBandCount and ItemBandCount read zero before any
        /// layout has run.
        /// </summary>
        private PageLayoutResult _lastPageLayoutResult = new PageLayoutResult();

        /// <summary>Constructs a BandLayoutOperation for use with this LiveDataPlayer for LiveDataLayout events in the specified container.</summary>
        /// <param name="player">The LiveDataPlayer that will use this operation.</param>
        /// <param name="containerProvider">The provider of LiveDataContainer that holds the data and context for its evaluation.</param>
        /// <exception cref="System.ArgumentNullException">if arguments are null.</exception>
        public BandLayoutOperation(LiveDataPlayer player, ILiveDataContainerProvider containerProvider)
        {
            if (player == null)
                throw new ArgumentNullException("player");
            if (containerProvider == null)
                throw new ArgumentNullException("containerProvider");

            _player = player;
            _containerProvider = containerProvider;
            IsAppending = false;

            var groupByBand = player.TypedContent.Layout.GroupByBands.FirstOrDefault();
            _groupByBandTemplate = (groupByBand == null) ? null : new BandTemplate(groupByBand.ItemData);
            _itemsBandTemplate = new BandTemplate(player.ItemBandData, player.HighlightedItemBandData);
            // Lazy, so the comparison session is built on first use, when Container and the
            // player's sort and group-by rules are read, not at construction.
            _eventComparisonSession = new Lazy<EventComparisonSession>(() => new EventComparisonSession(Container, _player.Layout.SortRules, _player.GroupByCriteria));
        }

        private readonly Lazy<EventComparisonSession> _eventComparisonSession;
        private EventComparisonSession EventComparisonSession
        {
            get { return _eventComparisonSession.Value; }
        }

        /// <summary>Prepares the operation for laying out bands.</summary>
        /// <param name="handler">Interacts with BandViewModels that the layout operation creates.</param>
        /// <param name="startIndex">Zero-based index into the layout's events.</param>
        /// <param name="prevBounds">The bounds of the previous band, or LiveDataRect.Empty if this is the first band being laid out.</param>
        /// <param name="prevBandType">The type of the previous band, or Item if this is the first band being laid out.</param>
        /// <param name="bandLayoutDirection">The direction in which new bands are laid out.</param>
        /// <exception cref="System.ArgumentException">If handler is null.</exception>
        private void Initialize(IBandLayoutHandler handler, int startIndex, LiveDataRect prevBounds, BandType prevBandType, BandLayoutDirection bandLayoutDirection)
        {
            // Throws ArgumentException rather than ArgumentNullException, which is what the public
            // methods document.
            if (handler == null)
                throw new ArgumentException("handler");

            _handler = handler;
            _startIndex = startIndex;
            _prevBounds = prevBounds;
            _prevBandType = prevBandType;
            _direction = bandLayoutDirection;
            // BeforeLayout runs here and AfterLayout runs in Complete, so every layout that gets
            // past Initialize brackets its band requests with the two calls.
            _handler.BeforeLayout();
        }

        private void Complete(PageLayoutResult pageLayoutResult)
        {
            // The counts exposed by GroupByBandCount and ItemBandCount come from this result, so
            // they describe only the most recent layout or page measurement.
            _lastPageLayoutResult = pageLayoutResult;
            _handler.AfterLayout();
        }

        /// <summary>Lays out bands between the specified event indices (inclusive).</summary>
        /// <param name="startIndex">Zero-based index of first event to be laid out.</param>
        /// <param name="endIndex">Zero-based index of the last event to be laid out, or <see cref="NoEndIndex"/>.</param>
        /// <param name="handler">Interacts with BandViewModels that the layout operation creates.</param>
        /// <exception cref="ArgumentException">If handler is null.</exception>
        public void LayOutBandsForward(int startIndex, int endIndex, IBandLayoutHandler handler)
        {
            LayOutBandsForward(startIndex, endIndex, LiveDataRect.Empty, BandType.Item, handler);
        }

        /// <summary>Lays out bands between the specified event indices (inclusive).</summary>
        /// <param name="startIndex">Zero-based index of first event to be laid out.</param>
        /// <param name="endIndex">Zero-based index of the last event to be laid out, or <see cref="NoEndIndex"/>.</param>
        /// <param name="prevBounds">The bounds of the previous band, or <see cref="LiveDataRect.Empty"/> if this is the first band being laid out.</param>
        /// <param name="prevBandType">The type of the previous band, or Item if this is the first band being laid out.</param>
        /// <param name="handler">Interacts with BandViewModels that the layout operation creates.</param>
        public void LayOutBandsForward(int startIndex, int endIndex, LiveDataRect prevBounds, BandType prevBandType, IBandLayoutHandler handler)
        {
            var layoutResult = new PageLayoutResult();

            var lastEventIndex = Container.EventList.Count - 1;
            // With no events the method returns before Initialize, so the handler gets neither
            // BeforeLayout nor AfterLayout and the previous counts stay unchanged.
            if (lastEventIndex < 0)
                return;

            Initialize(handler, startIndex, prevBounds, prevBandType, BandLayoutDirection.Forward);

            // A negative endIndex such as NoEndIndex, or one past the list, is clamped to the last
            // event; with 5 events, endIndex 9 becomes 4.
            if (endIndex < 0 || endIndex > lastEventIndex)
                endIndex = lastEventIndex;

            for (int i = _startIndex; i <= endIndex; i++)
            {
                // Layout stops at the first event whose bands the handler refuses, so the bands
                // added form an unbroken run from startIndex.
                if (LayOutBandsForwardAtIndex(i, layoutResult) == false)
                    break;
            }

            Complete(layoutResult);
        }

        private bool LayOutBandsForwardAtIndex(int index, PageLayoutResult layoutResult)
        {
            // The group heading must be requested before its item so that it takes the place just
            // after the previous band and the item is placed below it.
            var groupByRequest = RequestGroupByBandIfNeeded(index);
            if (groupByRequest != null && groupByRequest.Accepted == false)
            {
                DisposeOfRequest(groupByRequest);
                return false;
            }

            var itemRequest = RequestBandCreation(BandType.Item, index);

            if (groupByRequest != null)
            {
                // In paged (non-continuous) mode a heading whose item moved to a new tile would be
                // left behind, so the heading is requested again on a new tile and the item
                // re-placed after it.
                if (!_player.IsContinuous)
                {
                    if (itemRequest.Accepted && itemRequest.DidTile)
                    {
                        groupByRequest.WantNewTile = true;
                        TryCreationRequest(groupByRequest);

                        if (!groupByRequest.Accepted)
                        {
                            DisposeOfRequest(groupByRequest);
                            DisposeOfRequest(itemRequest);
                            return false;
                        }

                        // The item is re-requested relative to the heading's new bounds, reusing
                        // the same BandViewModel instead of building another one.
                        _prevBounds = groupByRequest.BandViewModel.Bounds;

                        itemRequest = new BandCreationRequest(itemRequest.BandViewModel, _prevBounds, _direction, index);
                        TryCreationRequest(itemRequest);
                    }

                    // A heading is only added together with its item; if the item does not fit,
                    // both are discarded so no heading is left dangling at the end of a page.
                    if (itemRequest.Accepted == false)
                    {
                        DisposeOfRequest(groupByRequest);
                        DisposeOfRequest(itemRequest);
                        return false;
                    }
                }

                // In continuous mode the heading is added even if the item is then refused, so it
                // can end the run on its own.
                _handler.AddBand(groupByRequest);
                layoutResult.GroupByBandCount++;
            }

            if (itemRequest.Accepted == false)
            {
                DisposeOfRequest(itemRequest);
                return false;
            }

            _handler.AddBand(itemRequest);
            // Each accepted band becomes the anchor that the next request is positioned against.
            _prevBounds = itemRequest.BandViewModel.Bounds;
            layoutResult.ItemBandCount++;
            return true;
        }

        private BandCreationRequest RequestGroupByBandIfNeeded(int index)
        {
            BandCreationRequest groupByRequest = null;

            if (LayoutNeedsGroupBy(index))
            {
                groupByRequest = RequestBandCreation(BandType.GroupBy, index);
                // Bounds advance only on acceptance, so a refused heading leaves the item anchored
                // to the last accepted band.
                if (groupByRequest.Accepted)
                    _prevBounds = groupByRequest.BandViewModel.Bounds;
            }

            return groupByRequest;
        }

        private bool LayoutNeedsGroupBy(int index)
        {
            if (_player.HasGroupBy == false)
                return false;

            // A heading directly after another heading from the previous run is not repeated.
            if (index == _startIndex && _prevBounds.IsEmpty == false && _prevBandType == BandType.GroupBy)
                return false;

            if (_direction == BandLayoutDirection.Forward)
            {
                // Going forward, the first event always gets a heading, and so does the first
                // event of a fresh paged layout; otherwise a heading is needed only when the group
                // changes from the previous event.
                if (index != 0 && (IsAppending || index != _startIndex || _player.IsContinuous))
                    return IsStartingNewGroup(index);
                return true;
            }
            else
            {
                // Going backward, headings belong above their group, so one is needed when this
                // event differs from the next; the last event never triggers one here, and the
                // topmost heading is added separately.
                return index < Container.EventList.Count - 1 && IsStartingNewGroup(index);
            }
        }

        // Variant of LayoutNeedsGroupBy() called when layout is per page and not per band
        private bool PageCountNeedsGroupBy(int index, int currPageStartRow)
        {
            if (_player.HasGroupBy == false)
                return false;

            // Zero means this event is the first row of the current page.
            var currPageRowCount = index - currPageStartRow;

            // In paged mode every page starts with a heading, even mid-group, so the group name
            // repeats at the top of each page; continuous layout only adds one when the group
            // changes.
            if (index != 0 && (currPageRowCount != 0 || _player.IsContinuous))
                return IsStartingNewGroup(index);
            return true;
        }

        private bool IsStartingNewGroup(int index)
        {
            Event otherEvent;
            if (_direction == BandLayoutDirection.Forward)
            {
                if (index <= 0)
                    return false;
                // Compares with the neighbour laid out just before this event, the previous one
                // forward or the next one backward.
                otherEvent = Container.EventList[index - 1];
            }
            else
            {
                if (index >= Container.EventList.Count - 1)
                    return false;
                otherEvent = Container.EventList[index + 1];
            }

            var thisEvent = Container.EventList[index];
            var groupByComparison = EventComparisonSession.GroupByComparison(thisEvent, otherEvent);
            return (groupByComparison != 0);
        }

        private BandCreationRequest RequestBandCreation(BandType bandType, int dataIndex)
        {
            // Setting the container's current event comes first, since the band's labels take
            // their values from the container when initialized.
            Container.Event = Container.EventList[dataIndex];

            var bandViewModel = new BandViewModel(bandType, bandType == BandType.GroupBy ? _groupByBandTemplate : _itemsBandTemplate, _handler.Measurer.LabelFactory)
                {CanRetrieveMedia = false};

            _handler.InitializeBandViewModel(bandViewModel);
            bandViewModel.Initialize(Container);

            var request = new BandCreationRequest(bandViewModel, _prevBounds, _direction, dataIndex);
            TryCreationRequest(request);
            return request;
        }

        private void TryCreationRequest(BandCreationRequest request)
        {
            request.Accepted = _handler.HandleCreationRequest(request);
        }

        // ReSharper disable once MemberCanBePrivate.Global
        /// <summary>Lays out bands between the specified event indices (inclusive).</summary>
        /// <param name="startIndex">Zero-based index of first event to be laid out.</param>
        /// <param name="endIndex">Zero-based index of the last event to be laid out, or <see cref="NoEndIndex"/>.</param>
        /// <param name="prevBounds">The bounds of the previous band, or <see cref="LiveDataRect.Empty"/> if this is the first band being laid out.</param>
        /// <param name="prevBandType">The type of the previous band, or Item if this is the first band being laid out.</param>
        /// <param name="handler">Interacts with BandViewModels that the layout operation creates.</param>
        public void LayOutBandsReverse(int startIndex, int endIndex, LiveDataRect prevBounds, BandType prevBandType, IBandLayoutHandler handler)
        {
            // Reverse layout is only supported for continuous players; paged layout always runs
            // forward.
            if (_player.IsContinuous == false)
                throw new InvalidOperationException("LayOutBandsReverse cannot be invoked unless IsContinuous is true.");

            Initialize(handler, startIndex, prevBounds, prevBandType, BandLayoutDirection.Reverse);

            var layoutResult = new PageLayoutResult();

            if (endIndex < 0)
                endIndex = 0;

            int i;
            for (i = _startIndex; i >= endIndex; i--)
            {
                if (LayOutBandsReverseAtIndex(i, layoutResult) == false)
                    break;
            }

            // Layout needs a topmost GroupBy band once all events down to the first one have been laid out
            if (i == -1 && _player.HasGroupBy && Container.EventList.Count > 0)
            {
                LayOutTopmostBandReverse(layoutResult);
            }

            Complete(layoutResult);
        }

        private bool LayOutTopmostBandReverse(PageLayoutResult layoutResult)
        {
            var groupByRequest = RequestBandCreation(BandType.GroupBy, 0);
            if (groupByRequest.Accepted)
            {
                _handler.AddBand(groupByRequest);
                _prevBounds = groupByRequest.BandViewModel.Bounds;
                layoutResult.GroupByBandCount++;
                return true;
            }
            else
            {
                DisposeOfRequest(groupByRequest);
                return false;
            }
        }

        private bool LayOutBandsReverseAtIndex(int index, PageLayoutResult layoutResult)
        {
            if (LayoutNeedsGroupBy(index))
            {
                // Going backward, the heading placed between this event and the next belongs to
                // the next event's group, so it is built from index + 1.
                var groupByRequest = RequestBandCreation(BandType.GroupBy, index + 1);
                if (groupByRequest.Accepted == false)
                {
                    DisposeOfRequest(groupByRequest);
                    return false;
                }
                _handler.AddBand(groupByRequest);
                _prevBounds = groupByRequest.BandViewModel.Bounds;
                layoutResult.GroupByBandCount++;
            }

            var itemRequest = RequestBandCreation(BandType.Item, index);
            if (itemRequest.Accepted == false)
            {
                DisposeOfRequest(itemRequest);
                return false;
            }
            _handler.AddBand(itemRequest);
            _prevBounds = itemRequest.BandViewModel.Bounds;
            layoutResult.ItemBandCount++;
            return true;
        }

        /// <summary>
        /// A null event list counts as empty, so measuring pages then yields no pages.
        /// </summary>
        private int EventCount => Container.EventList != null ? Container.EventList.Count : 0;

        /// <summary>
        /// Walks all events page by page, counting headings and items per page; bands are only
        /// measured and always disposed, never added to the handler.
        /// </summary>
        public PageLayoutResultSet MeasurePages(IBandLayoutHandler handler)
        {
            Initialize(handler, 0, LiveDataRect.Empty, BandType.Item, BandLayoutDirection.Forward);

            var layoutResultSet = new PageLayoutResultSet();

            bool needsNewPage = true;
            int currPageStartRow = 0;
            bool wasLastBandAnItem = true;

            for (int i = 0; i < EventCount;)
            {
                if (needsNewPage)
                {
                    // If a fresh page took no item at all, the row cannot fit on any page, so
                    // measuring stops instead of opening empty pages for ever.
                    if (!wasLastBandAnItem)
                        break;

                    // Each page starts with no previous bounds so its first band is placed at the
                    // top.
                    _prevBounds = LiveDataRect.Empty;
                    currPageStartRow = i;

                    layoutResultSet.AddPage(new PageLayoutResult());
                    needsNewPage = false;
                    wasLastBandAnItem = false;
                }

                // Has a groupBy and evaluates to true that a new group banner needs to be shown
                if (PageCountNeedsGroupBy(i, currPageStartRow))
                {
                    var groupByRequest = RequestBandCreation(BandType.GroupBy, i);
                    if (groupByRequest.Accepted)
                    {
                        _prevBounds = groupByRequest.BandViewModel.Bounds;
                        layoutResultSet.Last().GroupByBandCount++;
                    }
                    else
                        needsNewPage = true;

                    // The measured request is thrown away whether or not it fit; only the counts
                    // are kept.
                    DisposeOfRequest(groupByRequest);
                }

                if (!needsNewPage)
                {
                    var itemRequest = RequestBandCreation(BandType.Item, i);
                    if (itemRequest.Accepted)
                    {
                        _prevBounds = itemRequest.BandViewModel.Bounds;
                        wasLastBandAnItem = true;
                        // The index advances only when the item fits; otherwise the same event is
                        // retried on a new page, heading included.
                        ++i;
                        layoutResultSet.Last().ItemBandCount++;
                    }
                    else
                        needsNewPage = true;

                    DisposeOfRequest(itemRequest);
                }
            }
            // The counts kept from measuring are those of the first page, or zero when there are
            // none.
            Complete(layoutResultSet.FirstOrDefault() ?? new PageLayoutResult());
            return layoutResultSet;
        }

        /// <summary>Lays out forward from endIndex attempting to locate the lowest index that results in a stack of at least
        /// endIndex - index + 1 item bands, which is the maximum number of non-overtiled item bands possible with the specified last row.</summary>
        /// <returns>Index of the start of the attempted page, or -1 if index can't be found at which the end of the last item band fits.</returns>
        /// <param name="endIndex">The zero-based index of the event at the end of a page.</param>
        /// <param name="handler">Interacts with BandViewModels that the layout operation creates.</param>
        /// <exception cref="ArgumentException">If handler is null.</exception>
        public int StartIndexOfPageEndingWith(int endIndex, IBandLayoutHandler handler)
        {
            int result = -1;

            // Starts from a one-row page and grows it upwards one row at a time; each step runs a
            // full forward layout, so cost grows with the square of the page length.
            int startIndex = endIndex;
            while (true)
            {
                LayOutBandsForward(startIndex, endIndex, handler);

                // can't fit end item band
                if (ItemBandCount < (endIndex - startIndex + 1))
                    break;

                result = startIndex;
                if (startIndex == 0)
                    break;

                --startIndex;
            }

            if (result < 0)
            {
                Logger.Error("StartIndexOfPageEndingWith: no item rows fit with requested endIndex = " + endIndex);
            }

            return result;
        }

        /// <summary>Releases handler's references that could prevent garbage collection and destroys handler.</summary>
        private static void DisposeOfRequest(BandCreationRequest request)
        {
            // Disposing the view model disposes all its labels, so the request must not be used
            // afterwards.
            request.BandViewModel.Dispose();
        }
    }
}
