/*
 * Builds the playable list for a content feed. Start turns each feed event into content through a
 * RowContentFactory, using content ids looked up in a ContentFeedCache, and begins asynchronous
 * resolution of any ContentFeedUnknownContent. ScheduledContent items go to the sequencer at once.
 * Unknown items are later replaced or removed as their callbacks arrive on the synchronizer's
 * thread, and the sequencer is refreshed after each one. Resources are loaded and Ready is raised
 * once a scheduled item exists or nothing is pending. The factory's requests are re-raised as this
 * class's own events, and disposing disposes any unknown items still in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Contracts;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using static Logging;
using Signage.ContentSets;
using Signage.Playlists;


namespace Signage.Contents;


internal class ContentFeedResolver : IDisposable
{
    private readonly PlaylistPlayerResourceLoader _resourceLoader;
    private readonly IEnumerable<Event> _feedData;
    private readonly ScheduledContent _scheduledContent;
    /// <summary>
    /// Receives the resolved ScheduledContent items each time the list changes.
    /// </summary>
    private readonly ContentSequencer<ScheduledContent> _sequencer;
    private readonly IPlayerContext _context;
    private readonly IPlayerSynchronizer _synchronizer;
    /// <summary>
    /// Holds factory output: ScheduledContent, ContentFeedUnknownContent awaiting resolution, and
    /// any other object the factory returns, kept in feed order.
    /// </summary>
    private readonly List<object> _contents;
    /// <summary>
    /// Moves from Starting to Ready, or to Waiting and then Ready. Only Waiting lets a later
    /// resolution trigger loading.
    /// </summary>
    private ResolveState _state;


    public ContentFeedResolver(IEnumerable<Event> feedData, ScheduledContent scheduledContent, ContentSequencer<ScheduledContent> sequencer, IPlayerContext context, IPlayerSynchronizer synchronizer, PlaylistPlayerResourceLoader resourceLoader)
    {
        _feedData = feedData ?? throw new ArgumentNullException(nameof(feedData));
        _scheduledContent = scheduledContent ?? throw new ArgumentNullException(nameof(scheduledContent));
        _sequencer = sequencer ?? throw new ArgumentNullException(nameof(sequencer));
        // Context is the only dependency not null-checked; it is passed on to the factory, the
        // cache and unknown-content resolution.
        _context = context;
        _synchronizer = synchronizer ?? throw new ArgumentNullException(nameof(synchronizer));

        // The count only sizes the list. The list can end up shorter because the factory may
        // return null and failed resolutions are removed.
        this._contents = new List<object>(feedData.Count());
        _resourceLoader = resourceLoader ?? throw new ArgumentNullException(nameof(resourceLoader));
    }


    public event EventHandler? Ready;
    protected virtual void OnReady(EventArgs e)
    {
        this.Ready?.Invoke(this, e);
    }
    private void TransitionToDependencyLoad()
    {
        // Loads resources for every entry currently in the list.
        _resourceLoader.LoadResources(_contents, false);

        // All content should be loaded now, so we're ready.
        _state = ResolveState.Ready;
        OnReady(EventArgs.Empty);
    }


    public void Start(bool resetSequencer)
    {
        _state = ResolveState.Starting;

        var rowContentFactory = new RowContentFactory(_scheduledContent, _sequencer, _context);
        rowContentFactory.ContentNeeded += this.RowContentFactory_ContentNeeded;
        rowContentFactory.ScheduledContentNeeded += this.RowContentFactory_ScheduledContentNeeded;

        var cache = new ContentFeedCache(_scheduledContent, _context);
        if (cache.IsNew)
        {
            Logger.Error($"Content feed cache did not already exist. Cursors will not work if there any apps.");
        }
        // Each event gets its content id from the cache before the factory creates its content.
        foreach (var eventItem in _feedData)
        {
            var contentId = cache.Get(eventItem);
            var content = rowContentFactory.CreateContent(eventItem, contentId);
            if (content != null)
            {
                _contents.Add(content);
            }
        }

        // Resolve all unknown content to the corresponding scheduled content.
        foreach (var unknownContent in _contents.OfType<ContentFeedUnknownContent>().ToList())
        {
            unknownContent.Resolve(_context, this.UnknownContentResolveCallback);
        }

        var feedContents = _contents.OfType<ScheduledContent>();
        // The flag passed is the inverse of resetSequencer. Updates from later resolutions always
        // pass true.
        _sequencer.SetContents(feedContents, !resetSequencer);

        var unknownContents = _contents.OfType<ContentFeedUnknownContent>();
        // For example, two scheduled items and one pending unknown item load immediately. Zero
        // scheduled items and one pending item wait. An empty feed loads an empty list.
        if (feedContents.Any() || !unknownContents.Any())
        {
            // Only transition if we have at least one content already ready, or none still unresolved.
            TransitionToDependencyLoad();
        }
        else
        {
            _state = ResolveState.Waiting;
        }
    }


    /// <summary>
    /// Forwards the factory's request with this resolver as the sender, so handlers can set the
    /// result on the shared args.
    /// </summary>
    private void RowContentFactory_ContentNeeded(object? sender, ContentNeededEventArgs e)
    {
        OnContentNeeded(e);
    }
    public event EventHandler<ContentNeededEventArgs>? ContentNeeded;
    protected virtual void OnContentNeeded(ContentNeededEventArgs e)
    {
        this.ContentNeeded?.Invoke(this, e);
    }

    private void RowContentFactory_ScheduledContentNeeded(object? sender, ScheduledContentNeededEventArgs e)
    {
        OnScheduledContentNeeded(e);
    }
    public event EventHandler<ScheduledContentNeededEventArgs>? ScheduledContentNeeded;
    protected virtual void OnScheduledContentNeeded(ScheduledContentNeededEventArgs e)
    {
        this.ScheduledContentNeeded?.Invoke(this, e);
    }

    private void UnknownContentResolveCallback(ContentFeedUnknownContent unknownContent, ScheduledContent? scheduledContent)
    {
        // Checked here to avoid marshalling after disposal, and checked again in the handler
        // because disposal can happen before the queued call runs.
        if (IsDisposed)
        {
            return;
        }

        // List and sequencer updates happen on the synchronizer's thread, so calls from other
        // threads are queued there.
        if (_synchronizer.InvokeRequired)
        {
            _synchronizer.BeginInvoke(new Action<ContentFeedUnknownContent, ScheduledContent?>(HandleUnknownContentResolved), unknownContent, scheduledContent);
        }
        else
        {
            HandleUnknownContentResolved(unknownContent, scheduledContent);
        }
    }
    private void HandleUnknownContentResolved(ContentFeedUnknownContent unknownContent, ScheduledContent? scheduledContent)
    {
        if (IsDisposed)
        {
            return;
        }

        // An index below zero means the item is no longer in the list, so nothing is changed.
        var index = _contents.IndexOf(unknownContent);
        if (index < 0)
        {
            Logger.Error($"HandleUnknownContentResolved: {nameof(_contents)} did not contain resolved content. Ignoring.");
            return;
        }

        if (scheduledContent == null)
        {
            // Remove content that failed to resolve.
            _contents.RemoveAt(index);
        }
        else
        {
            // Replace the unknown content with the resolved content.
            _contents[index] = scheduledContent;
        }

        var feedContents = _contents.OfType<ScheduledContent>();
        // The sequencer always receives the full current set of resolved items, not just the new
        // one.
        _sequencer.SetContents(feedContents, true);

        // If we were waiting, then this is the last content we were waiting for. If we weren't waiting, then it doesn't matter.
        if (this._state == ResolveState.Waiting)
        {
            TransitionToDependencyLoad();
        }

        // The unknown content has completed its job, and the resolved content has been injected into the content list,
        // so unknown content is no longer needed.
        unknownContent?.Dispose();
    }


    private enum ResolveState
    {
        Starting,
        Waiting,
        Ready
    }




    ~ContentFeedResolver()
    {
        Dispose(false);
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    public bool IsDisposed { get; private set; }
    /// <summary>
    /// IsDisposed is set first so that repeated calls, and callbacks checking it, stop early. The
    /// finalizer path only sets the flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }
        IsDisposed = true;

        if (disposing)
        {
            // We also have to clean up any unknown content.
            foreach (var unknown in _contents.OfType<ContentFeedUnknownContent>())
            {
                unknown.Dispose();
            }
        }
    }
}
