/*
 * Builds one ordered, filtered event list from a primary data source plus joined data sets, and
 * hands it out through the DataUpdated, NoData and FatalError events. ExecuteAsync creates fresh
 * items and starts the primary retrieval on a task. ItemInitiallyRetrieved then walks the join
 * items one at a time, and after the last one ProcessAllItemsCore joins, filters, deduplicates,
 * sorts, groups and shuffles the data. After that first full pass, ItemUpdated, the optional timer
 * and IsFilteringEnabled changes trigger reprocessing. Shared state is guarded by _lock, and
 * events are raised outside it. Execute wraps the whole flow as a blocking call on a second lock,
 * _syncLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Markup;
using ZalvaTro.Serialization;
using static Logging;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

namespace ZalvaTro.Download.LiveData;

public class LiveDataRetriever : IDisposable
{
    /// <summary>
    /// Matches text that starts with optional whitespace, an opening brace, optional whitespace and
    /// a double quote, which is the start of a JSON object with a quoted key.
    /// </summary>
    private static readonly Regex JsonRegex = new Regex(@"^\s*\{\s*""");
    
    public Guid UniqueId { get; } = Guid.NewGuid();

    private readonly IDataRetrieverProperties _properties;

    /// <summary>
    /// liveDataService and properties must be non-null or an ArgumentNullException is thrown. The
    /// other arguments may be null. A non-null dataHashCode seeds change detection, so if the first
    /// pass yields the same hash it reports DidChange as false.
    /// </summary>
    public LiveDataRetriever(
        ILiveDataService liveDataService, 
        ICachedDocumentRequester cachedDocumentRequester,
        IDataRetrieverProperties properties,
        IPlayerContext context, 
        Event sourceEvent,
        int? dataHashCode = null)
    {
        LiveDataService          = liveDataService ?? throw new ArgumentNullException(nameof(liveDataService));
        CachedDocumentRequester  = cachedDocumentRequester;
        Context                  = context;
        _properties              = properties ?? throw new ArgumentNullException(nameof(properties));
        // Keeps a clone rather than the caller's event; a null sourceEvent stays null.
        SourceEvent              = (Event)sourceEvent?.Clone();
        _dataHashCode            = dataHashCode;

        // A null GroupByBands becomes an empty array, so later code can call Any() and First() on
        // it without null checks.
        _groupByBands            = properties.GroupByBands ?? Array.Empty<EventListBand>();
        _shuffleProperties       = properties.ShuffleProperties;
        _staticRules.SortRules   = properties.SortRules;
        _staticRules.Filter      = properties.Filter;
        _staticRules.DistinctFields = properties.DistinctFields;
        UpdateGroupByCriteria();
        
        HasFallbackContent       = properties.HasFallbackContent;
        StaleDuration            = properties.StaleDuration;
        Label                    = properties.Label;
        _isFilteringEnabled      = properties.FilterEnabled;
    }

    /// <summary>
    /// Reprocesses data that has already been fetched on a timer; it does not start a new
    /// retrieval. A negative interval is logged and ignored. Zero stops and disposes any timer. A
    /// positive interval creates the timer, or changes the period of the existing one.
    /// </summary>
    public void ProcessFiltersPeriodically(TimeSpan interval)
    {
        if (interval < TimeSpan.Zero)
        {
            Logger.WarnFormat("{0}.ProcessFiltersPeriodically: Invalid update interval {1} given. Ignoring.",
                nameof(LiveDataRetriever), interval);
            return;
        }

        lock (_lock)
        {
            if (_isDisposed)
            {
                return;
            }
            
            if (interval > TimeSpan.Zero)
            {
                if (_timer == null)
                {
                    _timer = new Timer(interval.TotalMilliseconds);
                    _timer.Elapsed += Timer_Elapsed;
                    _timer.Start();
                }
                else
                {
                    _timer.Interval = interval.TotalMilliseconds;
                }
            }
            else
            {
                // The field is cleared under the lock before the old timer is torn down, so a tick
                // that arrives now sees no timer.
                var timer = _timer;
                _timer = null;
                DisposeTimer(timer);
            }
        }
    }

    private Timer _timer;
    /// <summary>
    /// Rules set at runtime through the public setters sit in _dynamicRules and take priority field
    /// by field over _staticRules from the properties. Setting a dynamic value back to null falls
    /// back to the static one.
    /// </summary>
    private readonly Rules _staticRules  = new();
    private readonly Rules _dynamicRules = new();
    /// <summary>
    /// Index of the join item now being retrieved. -1 means none has started, so the first
    /// pre-increment in RetrieveNextJoinedItemAsync yields 0.
    /// </summary>
    private int _currentJoinedDataSetIndex = -1;
    private LiveDataRetrieverItem _primaryItem;
    private LiveDataRetrieverJoinItem[] _joinItems;
    private readonly IEnumerable<EventListBand> _groupByBands;
    private readonly ShuffleProperties _shuffleProperties;
    internal readonly bool HasFallbackContent;
    internal readonly TimeSpan StaleDuration;
    internal readonly Event SourceEvent;

    /// <summary>
    /// Set once the primary item and every join item have been retrieved. Until then ItemUpdated
    /// does nothing, because the join chain triggers processing itself when it finishes.
    /// </summary>
    private bool _allItemsRetrieved;
    /// <summary>
    /// Hash of the last processed list, used to compute DidChange. A null value makes the next pass
    /// report a change.
    /// </summary>
    private int? _dataHashCode;
    private readonly object _lock = new();

    private bool _isFilteringEnabled = true;
    
    public bool IsFilteringEnabled
    {
        get
        {
            lock (_lock)
            {
                return _isFilteringEnabled;
            }
        }

        // ItemUpdated is called only when the value actually changes, and only after the lock is
        // released. The reprocessing it may start takes _lock on its own.
        set
        {
            bool sendUpdatedEvent = false;
            
            lock (_lock)
            {
                if (value != _isFilteringEnabled)
                {
                    _isFilteringEnabled = value;
                    sendUpdatedEvent = true;
                }
            }

            if (sendUpdatedEvent)
            {
                ItemUpdated();
            }
        }
    }
    
    /// <summary>
    /// Sort rules must be applied in order. When neither the dynamic nor the static rules are set,
    /// an empty sequence is returned, never null.
    /// </summary>
    public IEnumerable<EventListSortRule> SortRules
    {
        private get
        {
            lock (_lock)
            {
                return _dynamicRules.SortRules ?? _staticRules.SortRules ?? Enumerable.Empty<EventListSortRule>();    
            }
        }
        set
        {
            lock (_lock)
            {
                _dynamicRules.SortRules = value;    
            }
        }
    }
    
    public BooleanValue Filter
    {
        private get
        {
            lock (_lock)
            {
                return _dynamicRules.Filter ?? _staticRules.Filter;    
            }
        }
        set
        {
            lock (_lock)
            {
                _dynamicRules.Filter = value;    
            }
        }
    }
    
    public IEnumerable<string> DistinctFields
    {
        private get
        {
            lock (_lock)
            {
                return _dynamicRules.DistinctFields ?? _staticRules.DistinctFields;    
            }
        }
        set
        {
            lock (_lock)
            {
                _dynamicRules.DistinctFields = value;    
            }
        }
    }

    private readonly GroupByCriteria _groupByCriteria = new();
    private readonly object _syncLock = new();
    
    public string Label { get; } 
    public IPlayerContext Context { get; }
    protected internal ICachedDocumentRequester CachedDocumentRequester { get; }
    protected internal ILiveDataService LiveDataService { get; }

    // Convenient for attaching a user object to this (one less dictionary lookup) 
    // Not used by LiveDataRetriever itself.
    public object UserData { get; set; }

    /// <summary>
    /// Ticks before the first ExecuteAsync, or after Dispose, are ignored. Otherwise a tick acts
    /// like an item update.
    /// </summary>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        lock (_lock)
        {
            if (_isDisposed || _primaryItem == null)
            {
                return;
            }

            ItemUpdated();
        }
    }

    /// <summary>
    /// Rebuilds _groupByCriteria from the first group-by band only. A field item adds a field
    /// criterion. A markup item is parsed and only its NCalc and field expressions become criteria,
    /// and the parse error output is discarded.
    /// </summary>
    private void UpdateGroupByCriteria()
    {
        lock (_lock)
        {
            _groupByCriteria.Clear();

            if (_groupByBands.Any())
            {
                foreach (var band in _groupByBands.First().ItemData)
                {
                    switch (band)
                    {
                        case FreeFormFieldData itemData:
                            _groupByCriteria.Add(new GroupByField(itemData.FieldName));
                            break;

                        case FreeFormMarkupData markupData:
                            var syntax = Parsing.CreateParser().Syntax(markupData.Text, out _);

                            foreach (var component in syntax.Components.Where(IsValidGroupByComponent))
                            {
                                _groupByCriteria.Add(new GroupBySyntaxComponent(component));
                            }
                            break;
                    }
                }
            }
        }
    }
    
    private static bool IsValidGroupByComponent(SyntaxComponent c) => 
        c is NCalcExpression or FieldExpression;

    #region Execute()

    public IEnumerable<Event> Execute()
    {
        return Execute(null);
    }

    public IEnumerable<Event> Execute(double timeoutSeconds)
    {
        return Execute(null, timeoutSeconds);
    }

    /// <summary>
    /// Blocking wrapper around ExecuteAsync. It waits for the first DataUpdated, NoData or
    /// FatalError, up to timeoutSeconds (120 by default), and throws ApplicationException on
    /// timeout.
    /// </summary>
    private IEnumerable<Event> Execute(DynamicUrl url, double timeoutSeconds = 120.0)
    {
        DataUpdated += LiveDataRetriever_DataUpdated;
        FatalError  += LiveDataRetriever_FatalError;
        NoData      += LiveDataRetriever_NoData;

        // ExecuteAsync is started while _syncLock is held. A handler that fires quickly blocks on
        // _syncLock until Monitor.Wait releases it, so its Pulse cannot happen before the wait
        // begins.
        lock (_syncLock)
        {
            _done = false;
            ExecuteAsync(url);

            while (!_done)
            {
                // Wait releases _syncLock while it blocks and takes it back before returning. If
                // _done is still false afterwards, the wait timed out.
                System.Threading.Monitor.Wait(_syncLock, TimeSpan.FromSeconds(timeoutSeconds));
                
                if (!_done)
                {
                    throw new ApplicationException(
                        $"{nameof(LiveDataRetriever)}.{nameof(Execute)}() timed out after {timeoutSeconds} s.");
                }
            }

            // A fatal error rethrows the original exception when there is one. Otherwise its
            // message is wrapped in an ApplicationException.
            if (_syncResult is RuntimeErrorEventArgs runtimeError)
            {
                throw runtimeError.RuntimeError.Exception ??
                      new ApplicationException(runtimeError.RuntimeError.Message);
            }

            if (_syncResult is LiveDataEventArgs e)
            {
                return e.Data;
            }

            // Reached when the result was NoData, so an empty list is returned.
            return Array.Empty<Event>();
        }
    }

    /// <summary>
    /// The three handlers record which event arrived first and wake the waiting Execute call.
    /// </summary>
    private void LiveDataRetriever_DataUpdated(object sender, LiveDataEventArgs e)
    {
        lock (_syncLock)
        {
            _done = true;
            _syncResult = e;
            System.Threading.Monitor.Pulse(_syncLock);
        }
    }

    private void LiveDataRetriever_FatalError(object sender, RuntimeErrorEventArgs e)
    {
        lock (_syncLock)
        {
            _done = true;
            _syncResult = e;
            System.Threading.Monitor.Pulse(_syncLock);
        }
    }

    private void LiveDataRetriever_NoData(object sender, EventArgs e)
    {
        lock (_syncLock)
        {
            _done = true;
            _syncResult = e;
            System.Threading.Monitor.Pulse(_syncLock);
        }
    }
    
    private bool _done;
    private EventArgs _syncResult;
    
    #endregion

    public event EventHandler<RuntimeErrorEventArgs> FatalError;

    protected virtual void OnFatalError(RuntimeErrorEventArgs e)
    {
        FatalError?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the fatal error.
    /// </summary>
    /// <param name="ex">Exception describing the error.</param>
    public void RaiseFatalError(Exception ex)
    {
        OnFatalError(new RuntimeErrorEventArgs(new RuntimeError(ex)));
    }

    /// <summary>
    /// Raises the fatal error.
    /// </summary>
    /// <param name="message">Text message describing the error.</param>
    internal void RaiseFatalError(string message)
    {
        OnFatalError(new RuntimeErrorEventArgs(new RuntimeError(message)));
    }

    public void ExecuteAsync()
    {
        ExecuteAsync(null);
    }

    /// <summary>
    /// Replaces any previous primary item and join items with new ones built from the properties.
    /// Both the primary item and each join item get a clone of their join definition. The old items
    /// are disposed outside the lock, and the primary retrieval then starts on a thread-pool task.
    /// </summary>
    public void ExecuteAsync(DynamicUrl url)
    {
        var itemsToDispose = new List<LiveDataRetrieverItem>();
        lock (_lock)
        {
            if (_isDisposed)
            {
                return;
            }

            if (_primaryItem != null)
            {
                itemsToDispose.Add(_primaryItem);
            }
            if (_joinItems != null)
            {
                itemsToDispose.AddRange(_joinItems);
            }

            Join primaryJoin;
            // Only DetailEventListContent properties carry a join for the primary item; for any
            // other type it is null.
            if (_properties is DetailEventListContent { Join: var join })
            {
                primaryJoin = (Join)join?.Clone();
            }
            else
            {
                primaryJoin = null;
            }

            _primaryItem = 
                LiveDataService.CreateLiveDataRetrieverItem(
                    this, _properties.DynamicUrl, _properties.DataFormat, _properties.UpdateInterval, primaryJoin);
                
            // A new primary item and new join items are created on every call; the earlier ones
            // are disposed once the lock is released.
            _joinItems = _properties.Joins.Select(
                join => LiveDataService.CreateLiveDataRetrieverJoinItem(
                    this, (JoinedDataSet)join.Clone(), _properties.UpdateInterval)).ToArray();
        }

        foreach (var oldItem in itemsToDispose)
        {
            oldItem?.Dispose();
        }

        // The task reads _primaryItem again under the lock. If the retriever was disposed in the
        // meantime it does nothing, and if ExecuteAsync ran again it retrieves the newer item.
        Task.Factory.StartNew(() =>
        {
            LiveDataRetrieverItem item;
            
            lock (_lock)
            {
                if (_isDisposed || _primaryItem == null)
                {
                    return;
                }
                item = _primaryItem;
            }

            item.RetrieveAsync(url);
        });
    }

    internal LiveDataContainer CreateEventDataContainer()
    {
        return new LiveDataContainer
        {
            Context    = Context,
            ParentEvent = SourceEvent
        };
    }

    /// <summary>
    /// A report from the primary item restarts the join chain at index -1. A report from any other
    /// item leaves the index as it is. Either way the next join item is then retrieved, so each
    /// report moves the chain one step forward.
    /// </summary>
    internal void ItemInitiallyRetrieved(LiveDataRetrieverItem item)
    {
        lock (_lock)
        {
            if (_isDisposed) return;

            if (item == _primaryItem)
            {
                _currentJoinedDataSetIndex = -1;
            }
        }
        RetrieveNextJoinedItemAsync();
    }
    
    /// <summary>
    /// Reprocesses the data only when all items have been retrieved at least once.
    /// </summary>
    internal void ItemUpdated()
    {
        lock (_lock)
        {
            if (_isDisposed) return;

            if (_allItemsRetrieved)
            {
                ProcessAllItemsAsync();
            }
        }
    }

    /// <summary>
    /// Retrieves join item number ++_currentJoinedDataSetIndex. Once the index passes the last join
    /// item, all items count as retrieved and processing starts. With no joins, the first call
    /// (index 0, length 0) processes straight away.
    /// </summary>
    private void RetrieveNextJoinedItemAsync()
    {
        LiveDataRetrieverJoinItem item;
        lock (_lock)
        {
            if (_isDisposed) return;

            var index = ++_currentJoinedDataSetIndex;
            if (index < 0)
            {
                RaiseFatalError($"{nameof(_currentJoinedDataSetIndex)} < 0!");
                return;
            }

            if (index >= _joinItems.Length)
            {        
                _allItemsRetrieved = true;
                ProcessAllItemsAsync();
                return;
            }

            item = _joinItems[index];
        }
        
        // Retrieve is called outside the lock.
        item.Retrieve();
    }

    /// <summary>
    /// Processing runs on a task. Any exception is logged and then raised through FatalError, which
    /// also makes a waiting Execute rethrow it.
    /// </summary>
    private void ProcessAllItemsAsync()
    {
        Task.Factory.StartNew(() =>
        {
            try
            {
                ProcessAllItemsCore();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while retrieving data.", ex); //Log this as well as calling RaiseFatalError, to ensure we know
                RaiseFatalError(ex);    //More fundamental error
            }
        });
    }

    /// <summary>
    /// Takes a snapshot of the primary data and applies, in this order: joins, OriginalRow
    /// numbering, condition and filter rules (when filtering is enabled), distinct fields, sorting
    /// and grouping, hashing, shuffling, and final Row numbering. NoData is raised when the primary
    /// item has no data or the result is empty. Otherwise DataUpdated is raised, and both events
    /// fire outside _lock.
    /// </summary>
    private void ProcessAllItemsCore()
    {
        LiveDataEventArgs eventArgs = null;
        lock (_lock)
        {
            if (_isDisposed)
            {
                return;
            }
            
            var eventDataContainer = CreateEventDataContainer();
            // The primary item's DataCopy is processed, not the item's own list.
            eventDataContainer.EventList = _primaryItem.DataCopy;

            if (eventDataContainer.EventList != null)
            {
                //Multiple joins
                foreach (var joinItem in _joinItems)
                {
                    LiveDataService.LiveDataEvaluator.JoinCombine(
                        joinItem.Join, eventDataContainer.EventList, joinItem.DataCopy, Context, eventDataContainer);
                }

                // OriginalRow records each event's position after the joins and before any
                // filtering or sorting.
                SetEventOriginalRowIndex(eventDataContainer.EventList);

                if (IsFilteringEnabled)
                {
                    // Per-row conditions in the condition field are applied first. The Filter rule
                    // then runs on what is left.
                    eventDataContainer.EventList = ConditionallyFilteredData(eventDataContainer);

                    if (Filter != null)
                    {
                        // Row is renumbered over the conditionally filtered list before the Filter
                        // rule is evaluated on it.
                        SetEventRowIndex(eventDataContainer.EventList);

                        eventDataContainer.EventList = 
                            LiveDataService.LiveDataEvaluator.FilteredData(eventDataContainer, Filter);
                    }
                }

                if (DistinctFields != null && DistinctFields.Any())
                {
                    var distinctEventCalculator = new DistinctEventCalculator(DistinctFields);
                    eventDataContainer.EventList = distinctEventCalculator.Calculated(eventDataContainer.EventList);
                }
                
                // Sorting runs when there are group-by bands, or when there is no shuffle and at
                // least one sort rule. So a shuffle replaces rule-based sorting unless grouping
                // needs it.
                if (_groupByBands.Any() || (_shuffleProperties == null && SortRules != null && SortRules.Any()))
                {
                    UpdateGroupByCriteria();
                    var eventComparisonSession = new EventComparisonSession(eventDataContainer, SortRules, _groupByCriteria);
                        
                    eventDataContainer.EventList.Sort(eventComparisonSession.EventComparison);
                    SortGroupsIfNecessary(eventDataContainer, eventComparisonSession);
                }
                    
                // The hash is taken before shuffling, so a reshuffle alone never sets DidChange.
                int hashCode = HashHelper.GetHashCode(eventDataContainer.EventList);

                bool didChange = !_dataHashCode.HasValue || hashCode != _dataHashCode.Value;
                _dataHashCode = hashCode;

                if (_shuffleProperties != null)
                {
                    Shuffle(eventDataContainer.EventList, _shuffleProperties);
                }

                // Row is renumbered last so it matches the order the events are handed out in.
                if (eventDataContainer.EventList.Count > 0)
                {
                    SetEventRowIndex(eventDataContainer.EventList);
                    eventArgs = new LiveDataEventArgs(eventDataContainer.EventList, _groupByCriteria, didChange, hashCode);
                }
            }
        }

        if (eventArgs == null)
        {
            OnNoData(EventArgs.Empty);
        }
        else
        {
            OnDataUpdated(eventArgs);
        }
    }

    private static void SetEventRowIndex(IReadOnlyList<Event> list)
    {
        for (int rowIndex = 0; rowIndex < list.Count; rowIndex++)
        {
            list[rowIndex].Row = rowIndex;
        }
    }

    private static void SetEventOriginalRowIndex(IReadOnlyList<Event> list)
    {
        for (int rowIndex = 0; rowIndex < list.Count; rowIndex++)
        {
            list[rowIndex].OriginalRow = rowIndex;
        }
    }

    /// <summary>
    /// Groups are reordered only when there are events, group-by criteria exist, and no group-by
    /// field appears in the sort rules. When it does appear, the rule-based sort already orders the
    /// groups.
    /// </summary>
    private void SortGroupsIfNecessary(LiveDataContainer container, EventComparisonSession eventComparisonSession)
    {
        if (container.EventList.Count > 0 && _groupByCriteria.HasItems && !IsGroupByFieldInSortRules)
        {
            SortGroups(container, eventComparisonSession);
        }
    }

    /// <summary>
    /// Field names are compared without regard to case, so a group-by field "City" matches a sort
    /// rule on "city".
    /// </summary>
    private bool IsGroupByFieldInSortRules =>
        _groupByCriteria.FieldNames.Any(groupByFieldName =>
            SortRules.Any(sortRule =>
                groupByFieldName.Equals(sortRule.FieldName, StringComparison.InvariantCultureIgnoreCase)));

    private void SortGroups(LiveDataContainer container, EventComparisonSession eventComparisonSession)
    {
        var groupBrackets = ComputeGroupBrackets(container, eventComparisonSession);
        SortGroupBrackets(groupBrackets, container, eventComparisonSession);
        container.EventList =
            groupBrackets.SelectMany(groupBracket => groupBracket.Events(container)).ToList();
    }

    /// <summary>
    /// Expects a list already sorted so that equal group keys are adjacent, and at least one event.
    /// It returns runs of equal keys as inclusive index ranges. For example, keys A,A,B,B,B,C give
    /// brackets (0,1), (2,4) and (5,5).
    /// </summary>
    private List<GroupBracket> ComputeGroupBrackets(LiveDataContainer container, EventComparisonSession eventComparisonSession)
    {
        var groupBrackets     = new List<GroupBracket>();
        var groupBracketStart = 0;

        int i;
        for (i = 1; i < container.EventList.Count; i++)
        {
            var ev = container.EventList[i];

            var isInsideBracket = true;
            for (var j = 0; isInsideBracket && j < _groupByCriteria.Count; j++)
            {
                isInsideBracket = eventComparisonSession.GroupByComparison(container.EventList[groupBracketStart], ev) == 0;
            }

            if (!isInsideBracket)
            {
                groupBrackets.Add(new GroupBracket(groupBracketStart, i - 1));
                groupBracketStart = i;
            }
        }

        // Closes the last run. With i equal to Count after the loop, it ends at the last index.
        groupBrackets.Add(new GroupBracket(groupBracketStart, i - 1));
        return groupBrackets;
    }

    /// <summary>
    /// Orders whole groups by comparing the first event of each bracket. The events inside each
    /// group keep their order.
    /// </summary>
    private static void SortGroupBrackets(
        List<GroupBracket> groupBrackets, LiveDataContainer container, EventComparisonSession eventComparisonSession)
    {
        groupBrackets.Sort((bracket1, bracket2) =>
        {
            var ev1 = container.EventList[bracket1.StartIndex];
            var ev2 = container.EventList[bracket2.StartIndex];

            // We compare using text-mode, because we do not want to sort numbers or dates semantically, 
            // but rather exactly like how the events will be rendered. I.e. textualiter.
            return eventComparisonSession.TextComparisonBasedOnSortRules(ev1, ev2);
        });
    }

    private static void Shuffle(IList<Event> list, ShuffleProperties shuffleProperties)
    {
        CollectionsUtil.Shuffle(list);
    }

    /// <summary>
    /// Shuffles, then avoids repeating the previous first item. If the new first element's hash
    /// equals lastItemHashCode and there are at least two elements, the first and last elements are
    /// swapped. For example, a previous first X and a shuffle result of [X,Y,Z] give [Z,Y,X].
    /// </summary>
    public static void Shuffle(IList<Event> list, ShuffleProperties shuffleProperties, int? lastItemHashCode)
    {
        Shuffle(list, shuffleProperties);
        
        if (lastItemHashCode != null && list.Count > 1 && list.First().GetHashCode() == lastItemHashCode)
        {
            // Ensure first element is different from the previous first element.
            var lastIndex = list.Count - 1;
            
            var tmp = list[0];
            list[0]         = list[lastIndex];
            list[lastIndex] = tmp;
        }
    }

    /// <summary>
    /// Runs only if at least one event has the condition field. Events whose condition text is
    /// empty or whitespace are kept. Other events are kept only if their condition evaluates to
    /// true.
    /// </summary>
    private List<Event> ConditionallyFilteredData(LiveDataContainer container)
    {
        var list = container.EventList;

        if (Event.UniqueFieldNames(container.EventList).Contains(ConditionFieldName, Event.Comparer))
        {
            list = new List<Event>(container.EventList.Count);

            foreach (var chartEvent in container.EventList)
            {
                var condition = GetCondition(chartEvent, ConditionFieldName);

                // The current event is placed on the container so the evaluator resolves field
                // references against this row.
                container.Event = chartEvent;

                bool conditionMatches = true;
                
                if (condition != null)
                {
                    conditionMatches = LiveDataService.LiveDataEvaluator.BooleanResult(condition, container);
                }
                
                if (conditionMatches)
                {
                    list.Add(chartEvent);
                }
            }
        }

        return list;
    }

    private const string ConditionFieldName = "_zalvatro_condition";
    public const string DisableFilteringParameter = "_zalvatro_disablefiltering";

    public static BooleanValue GetCondition(Event eventItem, string conditionFieldName)
    {
        return GetCondition(eventItem.Value(conditionFieldName));
    }

    /// <summary>
    /// Empty or whitespace text gives null. Text that looks like a JSON object is parsed as a
    /// serialized condition. Any other text becomes an expression rule that must equal true.
    /// </summary>
    public static BooleanValue GetCondition(string conditionText)
    {
        BooleanValue condition = null;

        if (!string.IsNullOrWhiteSpace(conditionText))
        {
            if (JsonRegex.IsMatch(conditionText))
            {
                // Json format
                ContentFeedJsonSerializer.TryParseJsonString(conditionText, out condition);
            }
            else
            {
                // Support nCalc expressions. Evaluate to boolean using truth table.
                condition = new EventListFilterRule
                {
                    MarkupData = new FreeFormMarkupData
                    {
                        Text = conditionText
                    },
                    Operator = EventListFilterOperator.Equals,
                    Value = new FilterRuleLiteralValue(true)
                };
            }
        }

        return condition;
    }
    
    public event EventHandler NoData;

    protected virtual void OnNoData(EventArgs e)
    {
        NoData?.Invoke(this, e);
    }

    
    public event EventHandler<LiveDataEventArgs> DataUpdated;

    protected virtual void OnDataUpdated(LiveDataEventArgs e)
    {
        DataUpdated?.Invoke(this, e);
    }

    private const string RowsNodeName = "Rows";
    private const string RowNodeName = "row";

    /// <summary>
    /// Writes a "Rows" root element with one "row" child per event. Field names are encoded with
    /// XmlConvert.EncodeName, so names such as "first name" still form valid XML names. Values go
    /// into attributes or child elements depending on useAttributes.
    /// </summary>
    public static XmlDocument LiveDataAsXml(IEnumerable<Event> data, bool useAttributes)
    {
        var document = new XmlDocument();

        var rowsElement = document.CreateElement(RowsNodeName);
        document.AppendChild(rowsElement);

        foreach (var item in data)
        {
            var rowElement = document.CreateElement(RowNodeName);

            foreach (var fieldName in item.FieldNames)
            {
                if (useAttributes)
                {
                    rowElement.SetAttribute(XmlConvert.EncodeName(fieldName), item.Value(fieldName));
                }
                else
                {
                    var fieldNode = document.CreateElement(XmlConvert.EncodeName(fieldName));
                    fieldNode.InnerText = item.Value(fieldName);
                    rowElement.AppendChild(fieldNode);
                }
            }

            rowsElement.AppendChild(rowElement);
        }

        return document;
    }

    #region Rules

    /// <summary>
    /// Text starting with "{&amp;exp:" (any case) becomes a markup expression that must equal
    /// "True". Any other non-blank text is read as field name/value pairs. Blank text gives null,
    /// meaning no filter.
    /// </summary>
    public static BooleanValue FilterFromArgument(string filterText)
    {
        if (string.IsNullOrWhiteSpace(filterText))
        {
            return null;
        }

        return filterText.StartsWith("{&exp:", StringComparison.CurrentCultureIgnoreCase) ? 
            FilterFromMarkupExpression(filterText) : FilterFromNameValuePairs(filterText);
    }

    private static EventListFilterRule FilterFromMarkupExpression(string filterArg)
    {
        return new()
        {
            MarkupData = new FreeFormMarkupData
            {
                Text = filterArg
            },
            Operator = EventListFilterOperator.Equals,
            Value    = new FilterRuleLiteralValue(bool.TrueString)
        };
    }

    /// <summary>
    /// The whole text is unescaped, split into pairs, and each name and value is unescaped again.
    /// Pairs that do not split into exactly two parts are skipped. Asterisks choose the operator.
    /// For example, "*York*" becomes Contains "York", "*son" becomes EndsWith "son", "Jo*" becomes
    /// StartsWith "Jo", and "Oslo" becomes Equals. A lone "*" becomes Contains "".
    /// </summary>
    private static BooleanValue FilterFromNameValuePairs(string filterText)
    {
        var rules = new List<EventListFilterRule>();

        foreach (var namevalue in Uri.UnescapeDataString(filterText).Split(DynamicUrl.QueryPairSeparator))
        {
            var li = namevalue.Split(DynamicUrl.NameValueSeparator);

            if (li.Length == 2)
            {
                var rule = new EventListFilterRule
                {
                    FieldName = Uri.UnescapeDataString(li[0])
                };
                var value = Uri.UnescapeDataString(li[1]);

                if (value.StartsWith("*"))
                {
                    if (value.EndsWith("*"))
                    {
                        value         = value.Length > 1 ? value.Substring(1, value.Length - 2) : string.Empty;
                        rule.Operator = EventListFilterOperator.Contains;
                    }
                    else
                    {
                        value         = value.Substring(1);
                        rule.Operator = EventListFilterOperator.EndsWith;
                    }
                }
                else if (value.EndsWith("*"))
                {
                    rule.Operator = EventListFilterOperator.StartsWith;
                    value         = value.Substring(0, value.Length - 1);
                }
                else
                {
                    rule.Operator = EventListFilterOperator.Equals;
                }

                rule.Value = new FilterRuleLiteralValue(value);
                rules.Add(rule);
            }
        }

        return BooleanValue.MigrateFilterRules(rules);
    }

    /// <summary>
    /// Splits the unescaped text into field names. A trailing '-' makes a rule descending, and a
    /// trailing '+' or no suffix makes it ascending. For example, "price-" sorts descending on
    /// price and "name" ascending on name. Blank entries are skipped, and blank input returns null.
    /// </summary>
    public static IEnumerable<EventListSortRule> SortRulesFromArgument(string sortArg)
    {
        if (string.IsNullOrWhiteSpace(sortArg))
        {
            return null;
        }

        var sorts = Uri.UnescapeDataString(sortArg).Split(DynamicUrl.QueryPairSeparator);
        var rules = new List<EventListSortRule>(sorts.Length);

        foreach (var name in sorts)
        {
            var fieldName = name.Trim();

            if (fieldName.Length > 0)
            {
                var order = EventListSortOrder.Ascending;
                switch (fieldName[^1])
                {
                    case '-':
                        fieldName = fieldName[..^1];
                        order     = EventListSortOrder.Descending;
                        break;

                    case '+':
                        fieldName = fieldName[..^1];
                        break;
                }

                rules.Add(new EventListSortRule(order, fieldName));
            }
        }

        return rules;
    }
    
    /// <summary>
    /// Returns null for blank input, which leaves the static distinct fields in effect. Otherwise
    /// the unescaped text is split into field names.
    /// </summary>
    public static IEnumerable<string> DistinctFromArgument(string distinctArg)
    {
        return string.IsNullOrWhiteSpace(distinctArg) ?
            null : Uri.UnescapeDataString(distinctArg).Split(DynamicUrl.QueryPairSeparator);
    }

    #endregion // Rules

    /// <summary>
    /// The finalizer path does nothing, because Dispose(false) only acts when disposing is true.
    /// </summary>
    ~LiveDataRetriever()
    {
        Dispose(false);
    }
    
    private bool _isDisposed;
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the first call has any effect. The timer and items are taken and the disposed flag is
    /// set under the lock. Disposal itself happens after the lock is released, and later callbacks
    /// see _isDisposed and return.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            var itemsToDispose = new List<LiveDataRetrieverItem>();

            System.Timers.Timer timer;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                timer = _timer;
                _timer = null;
                if (_primaryItem != null)
                {
                    itemsToDispose.Add(_primaryItem);
                    _primaryItem = null;
                }
                if (_joinItems != null)
                {
                    itemsToDispose.AddRange(_joinItems);
                    _joinItems = null;
                }
                _isDisposed = true;
            }

            DisposeTimer(timer);
            foreach (var item in itemsToDispose)
            {
                item?.Dispose();
            }
        }
    }

    /// <summary>
    /// The Elapsed handler is removed before disposal, so this retriever is no longer subscribed to
    /// the timer.
    /// </summary>
    private void DisposeTimer(System.Timers.Timer timer)
    {
        if (timer != null)
        {
            timer.Elapsed -= Timer_Elapsed;
            timer.Dispose();
        }
    }

    /// <summary>
    /// A null property means "not set", so the dynamic-over-static fallback can tell it apart from
    /// an empty list.
    /// </summary>
    private class Rules
    {
        public BooleanValue                 Filter         { get; set; }
        public IEnumerable<EventListSortRule> SortRules    { get; set; }          // Multiple rules. Must apply in order!
        public IEnumerable<string>            DistinctFields { get; set; }
    }
}
