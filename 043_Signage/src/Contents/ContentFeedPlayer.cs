using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Wayfinding;
using Signage.Assets;
using Signage.ContentSets;
using Signage.LiveData;
using Signage.Playlists;
using Timer = System.Timers.Timer;

namespace Signage.Contents;

/// <summary>
/// Plays a <see cref="ContentFeedContent"/>.
/// </summary>
/// <remarks>
/// Created instances must be disposed.
/// </remarks>
internal class ContentFeedPlayer : ContentSetPlayer
{
    /// <summary>
    /// The state of the retrieval.
    /// </summary>
    private ContentFeedRetrievalState _state;

    private readonly IContentFeedCreator _feedCreator;
    private readonly ILiveDataRetrieverFactory _liveDataRetrieverFactory;
    private ContentFeedContent _feedContent;
    private LiveDataCursor _cursor;
    private LiveDataRetriever _retriever;
    private ContentFeedResolver _resolver;
    private ContentFeedData _currentData;
    private readonly IContentFeedUnableToPlayHandler _unableToPlayHandler;
    private PlayMessage _playMessage;
    private bool _hasStarted;
    private bool _hasExecutedOnUnableToPlay;
    private readonly IEnumerable<TriggeredBehavior> _triggers;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentFeedPlayer"/> class.
    /// </summary>
    /// <param name="scheduledContent">The <see cref="ScheduledContent"/> playable by this player.</param>
    /// <param name="feedCreator">Object that will create the feed and sequencer.</param>
    /// <param name="liveDataRetrieverFactory">Object used for creating <see cref="LiveDataRetriever"/> instances.</param>
    /// <param name="playerCreator">Object that create content players for events.</param>
    /// <param name="synchronizer">Object that allows synchronization with the player main thread when
    ///  updating views.</param>
    /// <param name="context">The context whereby the scheduled content is played.</param>
    /// <param name="unableToPlayHandler">Object that will handle a unable to play request when it occurs.</param>
    /// <param name="resourceLoader">The <see cref="PlaylistPlayerResourceLoader"/> used to load resources lazily.</param>
    /// <exception cref="ArgumentNullException"><paramref name="scheduledContent"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="feedCreator"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="liveDataRetrieverFactory"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="playerCreator"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="synchronizer"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="unableToPlayHandler"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="resourceLoader"/> is <see langword="null"/>.</exception>
    public ContentFeedPlayer(ScheduledContent scheduledContent,
        IContentFeedCreator feedCreator,
        ILiveDataRetrieverFactory liveDataRetrieverFactory,
        IContentPlayerCreator playerCreator,
        IPlayerSynchronizer synchronizer,
        IPlayerContext context,
        IContentFeedUnableToPlayHandler unableToPlayHandler,
        PlaylistPlayerResourceLoader resourceLoader)
        : this(scheduledContent,
            feedCreator,
            liveDataRetrieverFactory,
            playerCreator,
            synchronizer,
            new ScheduledContentContext(context, scheduledContent), 
            unableToPlayHandler,
            new ConditionEvaluator(resourceLoader)
        )
    {
        // The chained constructor already checks every other argument; resourceLoader is checked
        // only here, after the chained constructor has already built a ConditionEvaluator from it.
        ResourceLoader = resourceLoader ?? throw new ArgumentNullException(nameof(resourceLoader));
    }

    private ContentFeedPlayer(ScheduledContent scheduledContent,
        IContentFeedCreator feedCreator,
        ILiveDataRetrieverFactory liveDataRetrieverFactory,
        IContentPlayerCreator playerCreator,
        IPlayerSynchronizer synchronizer,
        IPlayerContext context,
        IContentFeedUnableToPlayHandler unableToPlayHandler,
        IConditionEvaluator conditionEvaluator)
        : base(Array.Empty<ScheduledContent>(), playerCreator, synchronizer, new ScheduledContentContext(context, scheduledContent), conditionEvaluator)
    {
        // The base player is given an empty content list; the feed items are supplied later, once
        // live data has been retrieved and resolved.
        ScheduledContent = scheduledContent ?? throw new ArgumentNullException(nameof(scheduledContent));
        _feedCreator = feedCreator ?? throw new ArgumentNullException(nameof(feedCreator));
        // Handlers are attached before Start is ever called, so a Created or Error raised during
        // Start is not lost.
        _feedCreator.Created += FeedCreator_Created;
        _feedCreator.Error += FeedCreator_Error;
        _liveDataRetrieverFactory = liveDataRetrieverFactory ?? throw new ArgumentNullException(nameof(liveDataRetrieverFactory));
        _unableToPlayHandler = unableToPlayHandler;
        // Play behaviors, click behaviors and the scheduled triggers are materialized once into a
        // single list so that Triggers returns the same objects on every call.
        _triggers = ScheduledContent.PlayBehaviors.Select(behavior => new TriggeredBehavior(new PlayTriggerEvent(), behavior))
            .Concat(ScheduledContent.ClickBehaviors.Select(behavior => TriggeredBehavior.CreateInteractive(behavior)))
            .Concat(ScheduledContent.TriggeredBehaviors)
            .ToList();
        ConditionEvaluator = conditionEvaluator ?? throw new ArgumentNullException(nameof(conditionEvaluator));
    }

    /// <summary>
    /// Gets the object that can load the <see cref="Resources"/>.
    /// </summary>
    private PlaylistPlayerResourceLoader ResourceLoader { get; }

    /// <summary>
    /// Gets the object that will evaluate conditions.
    /// </summary>
    private IConditionEvaluator ConditionEvaluator { get; }

    /// <summary>
    /// Gets the scheduled content that is played.
    /// </summary>
    public ScheduledContent ScheduledContent { get; }

    /// <summary>
    /// Gets the content that is actually being played, dynamically obtained from EDM.
    /// </summary>
    /// <remarks>
    /// This is not the same <see cref="ContentManager.DataModel.Content"/> as contained in <see cref="ScheduledContentPlayer.ScheduledContent"/> (if different).
    /// </remarks>
    public ContentFeedContent FeedContent {
        get { return _feedContent; }
    }

    protected override IEnumerable<TriggeredBehavior> Triggers => _triggers;

    /// <summary>
    /// Gets or sets a duration that overrides the duration of the content.
    /// </summary>
    public TimeSpan? OverridingContentDuration { get; set; }

    private void RaiseUnableToPlay(string message, bool isFatal)
    {
        RaiseUnableToPlay(CreateUnableToPlayArgs(message, isFatal));
    }

    private UnableToPlayEventArgs CreateUnableToPlayArgs(string message, bool isFatal)
    {
        // Play behaviors are forwarded only when nothing has started yet; setting _hasStarted here
        // means a later failure, or a later Resolver_Ready, no longer treats the content as first
        // started.
        var forwardPlayBehaviors = (_hasStarted == false) && _feedCreator.ForwardPlayBehaviors;
        _hasStarted = true;

        return new UnableToPlayEventArgs(ScheduledContent.Content, ScheduledContent, forwardPlayBehaviors
                ? ScheduledContent.PlayBehaviors
                : null,
            message, null, true, isFatal);
    }

    private void RaiseUnableToPlay(UnableToPlayEventArgs e)
    {
        if (Synchronizer.InvokeRequired)
        {
            // The handler is always run on the player thread, so it never runs concurrently with
            // view updates.
            Synchronizer.BeginInvoke(new Action<UnableToPlayEventArgs>(RaiseUnableToPlayInvoked), e);
        }
        else
        {
            RaiseUnableToPlayInvoked(e);
        }
    }

    private void RaiseUnableToPlayInvoked(UnableToPlayEventArgs e)
    {
        // The flag is read and then set before the handler is called, so the handler runs at most
        // once per player even if several failures arrive; any later failure is dropped.
        var hasExecutedOnUnableToPlay = _hasExecutedOnUnableToPlay;
        _hasExecutedOnUnableToPlay = true;

        if (hasExecutedOnUnableToPlay == false)
        {
            _unableToPlayHandler.HandleContentFeedUnableToPlay(e);
        }
    }

    /// <summary>
    /// Determines whether this player has an enabled absolute schedule for the specified time of day.
    /// </summary>
    public bool HasEnabledAbsoluteSchedule(TimeSpan timeOfDay)
    {
        // Int32.MaxValue is passed as the first argument to IsInEffect, and only the time of day
        // varies between calls.
        return ScheduledContent.HasAbsoluteSchedule && ScheduledContent.AbsoluteSchedule.IsInEffect(Int32.MaxValue, timeOfDay);
    }

    protected override void HandlePlayRequest(PlayMessage message)
    {
        if (IsDisposed)
        {
            return;
        }

        _playMessage = message;

        // With no retriever yet, this is the first play request; feed creation is kicked off, and
        // the content set player starts later from Resolver_Ready.
        if (_retriever == null)
        {
            // With an exact duration, the timer starts at the play request itself, so time spent
            // fetching data counts toward the duration; otherwise it starts in Resolver_Ready.
            if (ContentUseExactDuration)
            {
                StartDurationTimer();
            }

            _feedCreator.Start(Context, message.PlayerArguments);
            // Enforce hooking events after start, since Start will handle calling
            // OnContentAfterStart and maybe OnContentUnableToPlay, which must
            // both be called first.
            HookContextEvents();
            return;
        }

        // A repeated play request while data is still being retrieved only stores the message;
        // Resolver_Ready starts playback once retrieval is complete.
        if (_state == ContentFeedRetrievalState.Complete)
        {
            StartContentSetPlayer();
        }
    }

    private void StartContentSetPlayer()
    {
        // Restore sequencer position as late as possible.
        // The Variables of the context may not be set until start has been requested.
        RestoreSequencerPosition();
        base.HandlePlayRequest(_playMessage);
    }

    private void HookContextEvents()
    {
        if (Context != null)
        {
            Context.RuntimeVariableSet += Context_RuntimeVariableSet;
            Context.ResourcesChanged += Context_ResourcesChanged;
            Context.CloudLabelsChanged += Context_CloudLabelsChanged;
        }
    }

    private void UnhookContextEvents()
    {
        if (Context != null)
        {
            Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
            Context.ResourcesChanged -= Context_ResourcesChanged;
            Context.CloudLabelsChanged -= Context_CloudLabelsChanged;
        }
    }

    protected virtual void HandleRuntimeVariableSet(VariableSetEventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        if (_retriever != null)
        {
            if (ScheduledContent.Content is ContentFeedContent contentFeedContent)
            {
                string labelOrName = contentFeedContent.Label ?? contentFeedContent.Name;
                // Only a variable named "<label or name>.FilterEnabled", compared ignoring case,
                // re-resolves the content variables and toggles filtering; for example, label
                // "News" matches "news.filterenabled".
                if (e.Name.Equals($"{labelOrName}.FilterEnabled", StringComparison.InvariantCultureIgnoreCase))
                {
                    new ResolveVariablesVisitor(Context).DynamicVisit(contentFeedContent);
                    _retriever.IsFilteringEnabled = contentFeedContent.FilterEnabled;
                }
            }
        }
    }
    
    private void Context_RuntimeVariableSet(object sender, VariableSetEventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        HandleRuntimeVariableSet(e);
    }

    internal virtual void HandleLanguageChanged(string newLanguage)
    {
        ActiveContentPlayer?.HandleLanguageChanged(newLanguage);
    }

    private void Context_CloudLabelsChanged(object sender, EventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        HandleCloudLabelsChanged();
    }

    internal virtual void HandleCloudLabelsChanged()
    {
        ActiveContentPlayer?.HandleCloudLabelsChanged();
    }
    
    private void Context_ResourcesChanged(object sender, EventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        HandleResourcesChanged();
    }

    internal virtual void HandleResourcesChanged()
    {
        ActiveContentPlayer?.HandleResourcesChanged();
    }

    private void FeedCreator_Created(object sender, FieldEventArgs<ContentFeedContent> e)
    {
        var content = e.Value;
        if (Synchronizer.InvokeRequired)
        {
            Synchronizer.BeginInvoke(new Action<ContentFeedContent>(HandleContentFeedCreated), content);
        }
        else
        {
            HandleContentFeedCreated(content);
        }
    }

    private void HandleContentFeedCreated(ContentFeedContent feedContent)
    {
        if (IsDisposed)
        {
            return;
        }

        // A newly created feed replaces any previous retriever, so events from an old retriever
        // cannot reach this player.
        DisposeRetriever();

        _feedContent = feedContent;
        // The cursor is looked up before the retriever is created because its DataHashCode is
        // passed to the factory; with no cursor, null is passed.
        _cursor = LiveDataPlayer.GetCursorIfNeeded(_feedContent.Layout.CursorProperties, Context, ScheduledContent.UniqueId, "ContentFeed");
        _state = ContentFeedRetrievalState.Retrieving;
        _retriever = _liveDataRetrieverFactory.CreateLiveDataRetriever(_feedContent, Context, null, _cursor?.DataHashCode);
        _retriever.FatalError += Retriever_FatalError;
        _retriever.NoData += Retriever_NoData;
        _retriever.DataUpdated += Retriever_DataUpdated;

        // _playMessage must already be set; it is assigned in HandlePlayRequest before
        // _feedCreator.Start.
        LiveDataAssets.UpdateRetrieverFromArguments(_retriever, _playMessage.PlayerArguments);

        // Filters are reprocessed periodically at the feed's UpdateInterval, which lets refreshed
        // data arrive as further DataUpdated events.
        _retriever.ProcessFiltersPeriodically(_feedContent.UpdateInterval);
        var assetLocation = BaseAssets.GetLocationFromArguments(_playMessage.PlayerArguments);
        if (assetLocation == null)
        {
            _retriever.ExecuteAsync();
        }
        else
        {
            _retriever.ExecuteAsync(assetLocation);
        }
    }

    private void FeedCreator_Error(object sender, FieldEventArgs<string> e)
    {
        if (IsDisposed)
        {
            return;
        }

        RaiseUnableToPlay(e.Value, true);
    }

    private void Retriever_NoData(object sender, EventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        Logging.Logger.Warn("Content Feed: Feed retrieval was successful, but there was no data - possibly due to filters or joins.");
        RaiseUnableToPlay("No data when retrieving content feed.", false);
    }

    private void Retriever_DataUpdated(object sender, LiveDataEventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        if (Synchronizer.InvokeRequired)
        {
            Synchronizer.BeginInvoke(new Action<LiveDataEventArgs>(HandleDataUpdated), e);
        }
        else
        {
            HandleDataUpdated(e);
        }
    }

    private void HandleDataUpdated(LiveDataEventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        var currentData = new ContentFeedData(e, ScheduledContent, _cursor, _feedContent.Layout.ShuffleProperties,
            Context, ConditionEvaluator);
        // Data the feed identifies as mixer data is reported as unable to play, and the previous
        // _currentData is kept.
        if (currentData.LooksLikeMixerData)
        {
            RaiseUnableToPlay("Unsupported content feed request. Mixer data is not supported.", false);
            return;
        }

        _currentData = currentData;
        UpdateFeedUsingCurrentData();
    }

    private Event CurrentItem
    {
        get
        {
            // Null is returned for a negative or out-of-range index, or when no items exist yet,
            // such as on the first update.
            var candidateIndex = Sequencer.CandidateIndex;

            if (_currentItems == null || candidateIndex < 0 || candidateIndex >= _currentItems.Count)
            {
                return null;
            }

            return _currentItems[candidateIndex];
        }
    }

    private IList<Event> _currentItems;

    private void UpdateFeedUsingCurrentData(bool isContentItemLooping = false)
    {
        // The previously current item and item list are passed in, so the processed list can be
        // built relative to what was playing.
        _currentItems = _currentData.ProcessedItems(CurrentItem, _currentItems, isContentItemLooping);

        DisposeResolver();

        _resolver = new ContentFeedResolver(_currentItems, ScheduledContent, Sequencer, Context, Synchronizer, ResourceLoader);
        _resolver.ContentNeeded += Resolver_ContentNeeded;
        _resolver.ScheduledContentNeeded += Resolver_ScheduledContentNeeded;
        _resolver.Ready += Resolver_Ready;
        // The non-short-circuit | evaluates both operands; the flag is true while still
        // retrieving, or when the data is being looped.
        _resolver.Start(_state != ContentFeedRetrievalState.Complete | isContentItemLooping);
    }

    protected override void OnBeforePlay()
    {
        // True only when wrapping is allowed and the sequencer stands on its last candidate: with
        // 5 candidates, at index 4.
        if (IsCurrentDataAboutToLoop)
        {
            // We must stop the current content set player before we
            // start removing the current event data, since
            // the active item might be the one that's removed.
            OnContentSetStop();

            UpdateFeedUsingCurrentData(true);
            OnContentSetStart(true);
        }
    }

    private bool IsCurrentDataAboutToLoop
    {
        get
        {
            return (_currentData != null) &&
                   CurrentCanWrap && Sequencer.HasCandidate && Sequencer.CandidateIndex == Sequencer.CandidateCount - 1;
        }
    }

    private void Retriever_FatalError(object sender, RuntimeErrorEventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        Logging.Logger.Error("Content Feed: Error retrieving feed.", e.RuntimeError.Exception);
        RaiseUnableToPlay("Fatal error retrieving content feed.", true);
    }

    private void Resolver_ContentNeeded(object sender, ContentNeededEventArgs e)
    {
        OnContentNeeded(e);
    }

    protected virtual void OnContentNeeded(ContentNeededEventArgs e)
    {
        ContentNeeded?.Invoke(this, e);
    }

    /// <summary>
    /// Occurs when content must be assigned to a content item.
    /// </summary>
    public event EventHandler<ContentNeededEventArgs> ContentNeeded;

    private void Resolver_ScheduledContentNeeded(object sender, ScheduledContentNeededEventArgs e)
    {
        OnScheduledContentNeeded(e);
    }

    protected virtual void OnScheduledContentNeeded(ScheduledContentNeededEventArgs e)
    {
        ScheduledContentNeeded?.Invoke(this, e);
    }

    /// <summary>
    /// Occurs when scheduled content must be assigned to a content item.
    /// </summary>
    public event EventHandler<ScheduledContentNeededEventArgs> ScheduledContentNeeded;

    private void Resolver_Ready(object sender, EventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }

        if (_state != ContentFeedRetrievalState.Complete)
        {
            // Previous state must be retrieving.
            _state = ContentFeedRetrievalState.Complete;

            StartContentSetPlayer();

            if (_hasStarted == false)
            {
                _hasStarted = true;
                // Without an exact duration, the duration counts from the first successful start
                // rather than from the play request.
                if (!ContentUseExactDuration)
                {
                    StartDurationTimer();
                }

                // OnContentAfterStart is called indirectly through the StartContentSetPlayer method.
                // However, we haven't raised it for the first time, when this occurs.
                RaiseAfterStart();
            }
        }
    }

    /// <summary>
    /// Restores the last played position of the sequencer, either by loading this
    /// from the <see cref="PlayerContext.Objects"/> collection in the current context
    /// or more simply in the initial item within the sequencer as specified by its priority.
    /// </summary>
    private void RestoreSequencerPosition()
    {
        // Only an int stored under this content's key is restored; a missing key or a value of
        // another type leaves the sequencer where it is.
        if (RememberPosition &&
            Context.Objects.TryGetValue(LastPlayedIndexKey, out var objAsInteger) &&
            objAsInteger is int index)
        {
            Sequencer.SetCandidateIndex(index);
        }
    }

    private bool RememberPosition => _feedContent?.RememberPosition == true;

    /// <summary>
    /// Gets the context object property for the last played index.
    /// </summary>
    /// <remarks>
    /// Uses the <see cref="BaseLevel.UniqueId"/> of <see cref="ScheduledContent"/> concat with '-LastPlayedIndex'.
    /// </remarks>
    private string LastPlayedIndexKey => $"{ScheduledContent.UniqueId}-LastPlayedIndex";

    protected override void OnPlayerAfterStart(ContentSetPlayerStartEventArgs e)
    {
        base.OnPlayerAfterStart(e);
    }

    protected override void OnPlayerStarting(ContentSetPlayerStartEventArgs e)
    {
        // The position is stored before the base start, so the key reflects the item about to
        // play.
        StoreSequencerPosition();

        base.OnPlayerStarting(e);
    }

    /// <summary>
    /// Stores the currently playing position in the sequencer to the
    /// not-persisted <see cref="PlayerContext.Objects"/>.
    /// </summary>
    private void StoreSequencerPosition()
    {
        if (RememberPosition)
        {
            // At the last candidate the key is removed, so the next play starts from the beginning
            // instead of resuming at the end.
            if (Sequencer.AtLastCandidate)
            {
                Context.Objects.Remove(LastPlayedIndexKey);
            }
            else
            {
                Context.Objects[LastPlayedIndexKey] = Sequencer.CandidateIndex;
            }
        }
    }

    protected override bool RaiseSetEndedUnableToPlay()
    {
        // Reported only when no item has ever played and every candidate is in timeout; with 0
        // candidates the loop finds none, so this counts as all failed.
        if ((HasPlayedOneItem == false) && HaveAllContentsFailed)
        {
            RaiseUnableToPlay("All content feed items have failed.", false);
            return true;
        }

        return base.RaiseSetEndedUnableToPlay();
    }

    /// <summary>
    /// Determines whether all content in the feed has failed.
    /// </summary>
    private bool HaveAllContentsFailed
    {
        get
        {
            for (var i = 0; i < Sequencer.CandidateCount; i++)
            {
                if (ContentPlayer.IsContentInTimeOut(Sequencer.CandidateAt(i).Content, Context, null) == false)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// A positive override forces exact-duration mode even when the content itself does not use
    /// exact duration; a null or zero override does not.
    /// </summary>
    private bool ContentUseExactDuration => OverridingContentDuration > TimeSpan.Zero || ScheduledContent.Content.UseExactDuration;

    private void StartDurationTimer()
    {
        if (IsDisposed)
        {
            return;
        }

        // Returning here keeps a second start from replacing the timer and leaving the first one
        // subscribed and running.
        if (_durationTimer != null)
        {
            // This should never happen.
            Logging.Logger.Warn(this + ": Attempted to start duration timer when it was already started.");
            return;
        }

        // A set override wins even when it is zero; a duration of zero or less starts no timer, so
        // the feed never ends on time.
        var duration = OverridingContentDuration ?? ScheduledContent.Content.Duration;
        if (duration > TimeSpan.Zero)
        {
            // The interval is capped at Int32.MaxValue milliseconds, about 24.8 days, because
            // larger values are rejected by System.Timers.Timer.
            _durationTimer = new Timer(Math.Min(duration.TotalMilliseconds, Int32.MaxValue)) { AutoReset = true, Enabled = false };
            // CanWrap is set only when a timer is created, so the feed loops until the duration
            // ends.
            CanWrap = true;
            _durationTimer.Elapsed += DurationTimer_Elapsed;
            _durationTimer.Enabled = true;
        }
    }

    private void DurationTimer_Elapsed(object sender, EventArgs e)
    {
        // Elapsed is raised on a thread-pool thread; stopping and ending the set is moved to the
        // player thread.
        if (Synchronizer.InvokeRequired)
        {
            Synchronizer.BeginInvoke(new Action(HandleDurationTimerElapsed));
        }
        else
        {
            HandleDurationTimerElapsed();
        }
    }

    private void HandleDurationTimerElapsed()
    {
        if (IsDisposed)
        {
            return;
        }

        // The player is stopped first, then SetEnded is raised as if the last candidate had ended.
        Stop(ContentPlayerStopReason.RegionRequested);
        OnSetEnded(new ContentSetEndedEventArgs(ContentSetPlayerSetEndReason.LastCandidateEnded, true));
    }

    /// <summary>
    /// Raises the <see cref="ContentSetPlayer.SetEnded"/> event.
    /// </summary>
    /// <param name="e">An <see cref="ContentSetEndedEventArgs"/> that contains the event data.</param>
    protected override void OnSetEnded(ContentSetEndedEventArgs e)
    {
        DisposeDurationTimer();
        // Clearing the key means the next time this content is scheduled it begins from the first
        // item.
        Context.Objects.Remove(LastPlayedIndexKey);
        base.OnSetEnded(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            // Events are unhooked before the components are disposed, so no handler runs against a
            // half-disposed player.
            UnhookContextEvents();
            DisposeFeedCreator();
            DisposeResolver();
            DisposeRetriever();
            DisposeDurationTimer();
            DisposeResourceSetLoader();
        }

        base.Dispose(disposing);
    }

    private void DisposeResourceSetLoader()
    {
        ResourceLoader.Dispose();
    }

    private void DisposeFeedCreator()
    {
        _feedCreator.Created -= FeedCreator_Created;
        _feedCreator.Error -= FeedCreator_Error;
        (_feedCreator as IDisposable)?.Dispose();
    }

    private void DisposeResolver()
    {
        // The field is cleared before disposing, so code re-entered during Dispose sees null and
        // does not dispose twice.
        var resolver = _resolver;
        _resolver = null;
        if (resolver != null)
        {
            resolver.ContentNeeded -= Resolver_ContentNeeded;
            resolver.ScheduledContentNeeded -= Resolver_ScheduledContentNeeded;
            resolver.Ready -= Resolver_Ready;
            resolver.Dispose();
        }
    }

    private void DisposeRetriever()
    {
        var retriever = _retriever;
        _retriever = null;
        if (retriever != null)
        {
            retriever.FatalError -= Retriever_FatalError;
            retriever.NoData -= Retriever_NoData;
            retriever.DataUpdated -= Retriever_DataUpdated;
            retriever.Dispose();
        }
    }

    #region Duration countdown timer

    private Timer _durationTimer;

    private void DisposeDurationTimer()
    {
        var durationTimer = _durationTimer;
        _durationTimer = null;
        if (durationTimer != null)
        {
            durationTimer.Elapsed -= DurationTimer_Elapsed;
            durationTimer.Dispose();
        }
    }
    #endregion
}
