/*
 * Plays an ordered set of scheduled content one item at a time: a ContentSequencer picks each
 * playable candidate, and ordinary content gets a ContentPlayer from the injected creator. Play,
 * Advance and Rewind post a PlayMessage through the current SynchronizationContext.
 * HandlePlayRequestCore then chooses a paused item to resume, a rewind target, or the sequencer's
 * next candidate, and PlayContent hands categories, mixers and content feeds to events instead of
 * creating a player. Events from the active player are relayed outward, and a Stopped event with
 * an ordinary reason starts the next item. Failures fall back to alternate content, an
 * absolute-schedule check or simply the next item. The sequencer position, the active player, the
 * paused, rewind and specific-played bookmarks and the pending user-input request are state shared
 * by all these paths.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using Signage.Contents;
using static Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Signage.ContentSets
{
    /// <summary>
    /// Holds at most one active ContentPlayer at a time and owns it: replacing or disposing this
    /// set disposes the held player, while RemoveContentPlayer hands it over undisposed. Content
    /// feed failures arrive through HandleContentFeedUnableToPlay, the
    /// IContentFeedUnableToPlayHandler member, and are marshalled onto the synchronizer before
    /// recovery runs.
    /// </summary>
    public class ContentSetPlayer : IDisposable, IContentFeedUnableToPlayHandler
    {
        /// <summary>
        /// Used only in PlayContentAfterUserInput, to build a player for content that is not a
        /// category, mixer or content feed; the constructor rejects null.
        /// </summary>
        private readonly IContentPlayerCreator _creator;


        #region GenerateTransactionIds

        /// <summary>
        /// Called by the constructor, and by OnContentSetStart when generateIds is true. Resetting
        /// HasRaisedStopEvent together with the new ids lets the new transaction raise its own stop
        /// event.
        /// </summary>
        protected void GenerateTransactionIds()
        {
            this.TransactionId = PlayLogItem.NewTransactionId();
            this.TransactionGuid = Guid.NewGuid();
            this.HasRaisedStopEvent = false;
        }

        public long TransactionId { get; private set; }

        public Guid TransactionGuid { get; private set; }

        #endregion

        /// <summary>
        /// scheduledContents is checked before anything else, but creator and synchronizer are
        /// checked only after the sequencer has been built and loaded, so a null creator still
        /// throws after that work. playerContext and conditionEvaluator are passed on without a
        /// null check.
        /// </summary>
        public ContentSetPlayer(IEnumerable<ScheduledContent> scheduledContents, IContentPlayerCreator creator, IPlayerSynchronizer synchronizer, IPlayerContext playerContext, IConditionEvaluator conditionEvaluator)
        {
            if (scheduledContents == null)
            {
                throw new ArgumentNullException("scheduledContents");
            }

            GenerateTransactionIds();
            this.Sequencer = new ContentSequencer<ScheduledContent>(playerContext, conditionEvaluator);
            this.Sequencer.SetContents(scheduledContents, false);

            _creator = creator ?? throw new ArgumentNullException("creator");

            this.Synchronizer = synchronizer ?? throw new ArgumentNullException("synchronizer");
            this.Context = playerContext;
        }

        #region HasRaisedStopEvent

        public bool HasRaisedStopEvent { get; set; }

        #endregion

        #region Indexes

        /// <summary>
        /// Set only in RaiseSetEnded when the sequencer reports WrapNotAllowed. The setter is
        /// private and nothing here clears it, so once it is true ApplicableStopTriggers returns
        /// every stop trigger for the rest of this object's life.
        /// </summary>
        protected bool DidDurationNaturallyElapse { get; private set; }


        /// <summary>
        /// Acts as the default answer for CurrentCanWrap; CanWrapNeeded subscribers may replace it
        /// on every read.
        /// </summary>
        protected internal bool CanWrap { get; set; }

        protected internal Event SourceEvent { get; set; }
        
        /// <summary>
        /// Holds the content list and the current position. PeekCandidate works on a clone so that
        /// looking ahead never moves this instance.
        /// </summary>
        private protected ContentSequencer<ScheduledContent> Sequencer { get; }

        public int CurrentIndex => this.Sequencer.CandidateIndex;

        public int CandidateCount => this.Sequencer.CandidateCount;

        /// <summary>
        /// Indexes into the sequencer's candidates, which can differ from the full Contents list
        /// that IterateScheduledContent walks.
        /// </summary>
        public ScheduledContent? CandidateAt(int index) => this.Sequencer.CandidateAt(index);

        protected internal bool AtFirstCandidate => this.Sequencer.AtFirstCandidate;

        protected internal bool AtLastCandidate => this.Sequencer.AtLastCandidate;

        protected internal void RestartSequence()
        {
            this.Sequencer.Restart();
        }

        #endregion

        #region Players

        protected IPlayerSynchronizer Synchronizer { get; }

        protected IPlayerContext Context { get; }

        /// <summary>
        /// Set true by the first AfterStart event and never cleared, because the setter is private.
        /// Until then, every Starting event raises ContentSetStart, so two Starting events before
        /// the first AfterStart raise it twice.
        /// </summary>
        protected bool HasPlayedOneItem { get; private set; }

        /// <summary>
        /// True as soon as SetContentPlayer stores a player, even before that player's Play has
        /// been called or has succeeded.
        /// </summary>
        public bool IsPlaying => this.ActiveContentPlayer != null;

        /// <summary>
        /// Gets the <see cref="Contents.ContentPlayer"/> that is initialized and playing, if any, or <c>null</c> otherwise.
        /// </summary>
        protected internal ContentPlayer? ActiveContentPlayer { get; private set; }

        /// <summary>
        /// Gets the <see cref="ScheduledContent"/> from the current <see cref="ActiveContentPlayer"/>, or <c>null</c> if
        /// <see cref="ActiveContentPlayer"/> is <c>null</c>.
        /// </summary>
        protected internal ScheduledContent? ActiveScheduledContent => this.ActiveContentPlayer?.ScheduledContent;

        /// <summary>
        /// Gets the <see cref="Content"/> from the current <see cref="ActiveContentPlayer"/>, or <c>null</c> if
        /// <see cref="ActiveContentPlayer"/> is <c>null</c>.
        /// </summary>
        protected internal Content? ActiveContent => this.ActiveContentPlayer?.Content;

        /// <summary>
        /// Detaches the active player without disposing it, so the caller takes ownership. The
        /// field is cleared before unhooking so that IsPlaying is already false. Returns null when
        /// nothing is playing.
        /// </summary>
        internal ContentPlayer? RemoveContentPlayer()
        {
            var temp = this.ActiveContentPlayer;
            this.ActiveContentPlayer = null;
            UnhookEvents(temp);
            return temp;
        }

        /// <summary>
        /// The old player is disposed even when this set is already disposed. In that case the
        /// method returns without storing or hooking cp, so IsPlaying stays false.
        /// </summary>
        internal void SetContentPlayer(ContentPlayer? cp)
        {
            DisposeContentPlayer();

            if (this.IsDisposed)
            {
                return;
            }

            this.ActiveContentPlayer = cp;
            HookEvents(cp);
        }

        /// <summary>
        /// Subscribes the same ten handlers that UnhookEvents removes. Both lists must stay in
        /// step, or a replaced player keeps calling back into this set.
        /// </summary>
        private void HookEvents(ContentPlayer? cp)
        {
            if (cp != null)
            {
                cp.PushRequested += ContentPlayer_PushRequested;
                cp.Paused += ContentPlayer_Paused;
                cp.BeforeStart += ContentPlayer_BeforeStart;
                cp.Starting += ContentPlayer_Starting;
                cp.AfterStart += ContentPlayer_AfterStart;
                cp.TransitioningOut += ContentPlayer_TransitioningOut;
                cp.Stopping += ContentPlayer_Stopping;
                cp.Stopped += ContentPlayer_Stopped;
                cp.RuntimeError += ContentPlayer_RuntimeError;
                cp.UnableToPlay += ContentPlayer_UnableToPlay;
            }
        }

        /// <summary>
        /// The field is cleared and the handlers are removed before Dispose, so events that the
        /// player raises while disposing never reach this set, and IsPlaying is already false.
        /// </summary>
        private void DisposeContentPlayer()
        {
            var temp = this.ActiveContentPlayer;
            this.ActiveContentPlayer = null;

            if (temp != null)
            {
                UnhookEvents(temp);
                temp.Dispose();
            }
        }

        private void UnhookEvents(ContentPlayer? cp)
        {
            if (cp != null)
            {
                cp.PushRequested -= ContentPlayer_PushRequested;
                cp.Paused -= ContentPlayer_Paused;
                cp.BeforeStart -= ContentPlayer_BeforeStart;
                cp.Starting -= ContentPlayer_Starting;
                cp.AfterStart -= ContentPlayer_AfterStart;
                cp.TransitioningOut -= ContentPlayer_TransitioningOut;
                cp.Stopping -= ContentPlayer_Stopping;
                cp.Stopped -= ContentPlayer_Stopped;
                cp.RuntimeError -= ContentPlayer_RuntimeError;
                cp.UnableToPlay -= ContentPlayer_UnableToPlay;
            }
        }

        #region ContentPlayer_RuntimeError

        /// <summary>
        /// Relays a player's runtime error unchanged. The same event also carries errors this class
        /// builds itself in the failure paths.
        /// </summary>
        private void ContentPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
            this.OnRuntimeError(e);
        }

        public event EventHandler<RuntimeErrorEventArgs>? RuntimeError;

        protected virtual void OnRuntimeError(RuntimeErrorEventArgs e)
        {
            this.RuntimeError?.Invoke(this, e);
        }

        #endregion


        /// <summary>
        /// Raised from PlayContentAfterUserInput after a new player is stored. The value can be
        /// null when the creator returned no player or the request had no content.
        /// </summary>
        public event EventHandler<FieldEventArgs<ContentPlayer?>>? ContentPlayerChanged;

        protected virtual void OnContentPlayerChanged(FieldEventArgs<ContentPlayer?> e)
        {
            this.ContentPlayerChanged?.Invoke(this, e);
        }

        #endregion

        #region ContentPlayer_Paused

        /// <summary>
        /// Keeps resume data only when the paused player's item is still the sequencer's current
        /// item. HandlePlayRequestCore takes it on the next play request and passes the same
        /// arguments and state to the new player.
        /// </summary>
        private void ContentPlayer_Paused(object? sender, PauseEventArgs e)
        {
            var scheduledContent = e.ContentPlayer.ScheduledContent;
            if (scheduledContent != null && scheduledContent == this.Sequencer.Current)
            {
                this._pausedContentInfo = new PausedContentInfo(scheduledContent, e.ContentPlayer.Arguments, e.State);
            }
            else
            {
                Logger.Warn(nameof(ContentSetPlayer) + ": paused player did not match sequencer's current item.");
            }
        }

        #endregion

        #region ContentPlayer_BeforeStart

        public event EventHandler<ContentSetPlayerStartEventArgs>? PlayerBeforeStart;

        protected virtual void OnPlayerBeforeStart(ContentSetPlayerStartEventArgs e)
        {
            this.PlayerBeforeStart?.Invoke(this, e);
        }

        #endregion

        #region ContentPlayer_Starting

        public event EventHandler<ContentSetPlayerStartEventArgs>? PlayerStarting;

        protected virtual void OnPlayerStarting(ContentSetPlayerStartEventArgs e)
        {
            this.PlayerStarting?.Invoke(this, e);
        }

        #endregion

        #region ContentPlayer_AfterStart

        public event EventHandler<ContentSetPlayerStartEventArgs>? PlayerAfterStart;

        protected virtual void OnPlayerAfterStart(ContentSetPlayerStartEventArgs e)
        {
            this.PlayerAfterStart?.Invoke(this, e);
        }

        #endregion

        #region ContentPlayer_TransitioningOut

        public event EventHandler<ContentSetPlayerTransitionOutEventArgs>? PlayerTransitioningOut;

        protected virtual void OnPlayerTransitioningOut(ContentSetPlayerTransitionOutEventArgs e)
        {
            this.PlayerTransitioningOut?.Invoke(this, e);
        }

        #endregion

        #region ContentPlayer_Stopping

        public event EventHandler<ContentSetPlayerStopEventArgs>? PlayerStopping;

        protected virtual void OnPlayerStopping(ContentSetPlayerStopEventArgs e)
        {
            this.PlayerStopping?.Invoke(this, e);
        }

        #endregion

        #region ContentPlayer_Stopped

        public event EventHandler<ContentSetPlayerStopEventArgs>? PlayerStopped;

        protected virtual void OnPlayerStopped(ContentSetPlayerStopEventArgs e)
        {
            this.PlayerStopped?.Invoke(this, e);
        }

        #endregion

        #region PlayerPushRequested

        private void ContentPlayer_PushRequested(object sender, PushEventArgs e)
        {
            this.OnPlayerPushRequested(e);
        }

        public event EventHandler<PushEventArgs>? PlayerPushRequested;

        protected virtual void OnPlayerPushRequested(PushEventArgs e)
        {
            this.PlayerPushRequested?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Stale events are dropped with an error log: events after disposal, and events from a
        /// player that is no longer the active one, for example one detached by RemoveContentPlayer
        /// but still running.
        /// </summary>
        private void ContentPlayer_BeforeStart(object? sender, BeforeStartEventArgs e)
        {
            if (this.IsDisposed)
            {
                Logger.Error($"{this}: ContentPlayer_BeforeStart called when disposed. Sender: {sender}");
                return;
            }
            else if (!ReferenceEquals(sender, this.ActiveContentPlayer))
            {
                Logger.Error($"{this}: ContentPlayer_BeforeStart: Event raised by player which is different than current player. Sender: {sender} Current content player: {this.ActiveContentPlayer}");
                return;
            }

            OnPlayerBeforeStart(new ContentSetPlayerStartEventArgs(e));
        }

        /// <summary>
        /// Same guards as BeforeStart. The first Starting event of the set also raises
        /// ContentSetStart, with generateIds left false, so the transaction ids from the
        /// constructor or the last regeneration are kept.
        /// </summary>
        private void ContentPlayer_Starting(object? sender, Contents.StartingEventArgs e)
        {
            if (this.IsDisposed)
            {
                Logger.Error($"{this}: ContentPlayer_Starting called when disposed. Sender: {sender}");
                return;
            }
            else if (!ReferenceEquals(sender, this.ActiveContentPlayer))
            {
                Logger.Error($"{this}: ContentPlayer_Starting: Event raised by player which is different than current player. Sender: {sender} Current content player: {this.ActiveContentPlayer}");
                return;
            }

            if (!this.HasPlayedOneItem)
            {
                OnContentSetStart();
            }

            OnPlayerStarting(new ContentSetPlayerStartEventArgs(e));
        }

        /// <summary>
        /// HasPlayedOneItem is set before the relay, so a PlayerAfterStart subscriber already sees
        /// that the set has started.
        /// </summary>
        private void ContentPlayer_AfterStart(object? sender, AfterStartEventArgs e)
        {
            if (this.IsDisposed)
            {
                Logger.Error($"{this}: ContentPlayer_Started called when disposed. Sender: {sender}");
                return;
            }
            else if (!ReferenceEquals(sender, this.ActiveContentPlayer))
            {
                Logger.Error($"{this}: ContentPlayer_Started: Event raised by player which is different than current player. Sender: {sender} Current content player: {this.ActiveContentPlayer}");
                return;
            }

            this.HasPlayedOneItem = true;
            OnPlayerAfterStart(new ContentSetPlayerStartEventArgs(e));
        }

        /// <summary>
        /// Unlike the start events, the transitioning-out, stopping and stopped relays have no
        /// disposed or sender check.
        /// </summary>
        private void ContentPlayer_TransitioningOut(object? sender, TransitionOutEventArgs e)
        {
            OnPlayerTransitioningOut(new ContentSetPlayerTransitionOutEventArgs(e));
        }

        private void ContentPlayer_Stopping(object? sender, StopEventArgs e)
        {
            OnPlayerStopping(new ContentSetPlayerStopEventArgs(e));
        }

        /// <summary>
        /// The stop is always relayed first, even after disposal. Only the follow-up work of
        /// releasing the player and advancing is skipped once disposed.
        /// </summary>
        private void ContentPlayer_Stopped(object? sender, StopEventArgs e)
        {
            OnPlayerStopped(new ContentSetPlayerStopEventArgs(e));

            if (this.IsDisposed)
            {
                return;
            }

            // The active player is released only if there is none, or if it plays the same Content
            // instance as the player that stopped. A Stopped event for other content therefore
            // leaves a newer active player in place.
            ContentPlayer? temp = null;
            if (this.ActiveContentPlayer == null || ReferenceEquals(this.ActiveContentPlayer.Content, e.ContentPlayer.Content))
            {
                temp = this.ActiveContentPlayer;
                this.ActiveContentPlayer = null;
            }

            if (temp != null)
            {
                UnhookEvents(temp);
            }

            // Stops requested by a region, a template or a specific play leave the next step to
            // the requester. Any other stop advances only if the result shows that no other path
            // has already taken over. Setting NextItemPlayed on the shared result tells whoever
            // inspects it, such as CanPlayAfterStop in a caller, that the next item has already
            // started.
            if (e.Reason != ContentPlayerStopReason.RegionRequested
                && e.Reason != ContentPlayerStopReason.TemplateRequested
                && e.Reason != ContentPlayerStopReason.SpecificPlayRequested
                && CanPlayAfterStop(e.Result)
               )
            {
                Play();
                e.Result.NextItemPlayed = true;
            }
        }

        /// <summary>
        /// Raised for failures reported through HandleContentFeedUnableToPlay, kept apart from
        /// PlayerUnableToPlay, which covers this set's own players.
        /// </summary>
        internal event EventHandler<ContentSetPlayerUnableToPlayEventArgs>? ContentFeedPlayerUnableToPlay;

        /// <summary>
        /// Gathers the behaviours of triggers whose event is a PlayTriggerEvent. With the base
        /// Triggers, which is empty, the list is empty and only SourceEvent carries information.
        /// </summary>
        protected void RaiseAfterStart()
        {
            var interactiveClicks = Triggers.Where(trigger => trigger.Event is PlayTriggerEvent)
                                            .Select(trigger => trigger.Behavior)
                                            .ToList();
            OnAfterStart(new ContentSetPlayerAfterStartEventArgs(interactiveClicks, this.SourceEvent));
        }

        internal event EventHandler<ContentSetPlayerAfterStartEventArgs>? AfterStart;

        private protected virtual void OnAfterStart(ContentSetPlayerAfterStartEventArgs e)
        {
            this.AfterStart?.Invoke(this, e);
        }        

        #region OnContentFeedPlayerUnableToPlay

        protected virtual void OnContentFeedPlayerUnableToPlay(ContentSetPlayerUnableToPlayEventArgs e)
        {
            this.ContentFeedPlayerUnableToPlay?.Invoke(this, e);
        }

        /// <summary>
        /// Entry point for a content feed's failure. Off the synchronizer thread, the call is
        /// queued with BeginInvoke and returns at once; on it, the failure is handled inline.
        /// </summary>
        public void HandleContentFeedUnableToPlay(UnableToPlayEventArgs e)
        {
            if (this.Synchronizer.InvokeRequired)
            {
                this.Synchronizer.BeginInvoke(new Action<UnableToPlayEventArgs>(HandleContentFeedUnableToPlayInvoked), e);
            }
            else
            {
                HandleContentFeedUnableToPlayInvoked(e);
            }
        }

        /// <summary>
        /// Subscribers may set ScheduledContentToPlay and Duration on the args;
        /// HandleAlternateContentFailed reads those values after raising this event.
        /// </summary>
        internal event EventHandler<ContentSetPlayerNeedAbsoluteScheduleCheck> NeedAbsoluteScheduleCheck;
        private void OnNeedAbsoluteScheduleCheck(ContentSetPlayerNeedAbsoluteScheduleCheck e)
        {
            this.NeedAbsoluteScheduleCheck?.Invoke(this, e);
        }

        /// <summary>
        /// Subscribers see the failure synchronously. The recovery through
        /// ExecuteHandleUnableToPlayTask always runs later, after this handler has returned.
        /// </summary>
        private void HandleContentFeedUnableToPlayInvoked(UnableToPlayEventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            ContentSetPlayerUnableToPlayEventArgs e1 = new ContentSetPlayerUnableToPlayEventArgs(e);
            OnContentFeedPlayerUnableToPlay(e1);
            ExecuteHandleUnableToPlayTask(e1);
        }

        #endregion

        #region ContentPlayer_UnableToPlay

        public event EventHandler<ContentSetPlayerUnableToPlayEventArgs>? PlayerUnableToPlay;

        protected virtual void OnPlayerUnableToPlay(ContentSetPlayerUnableToPlayEventArgs e)
        {
            this.PlayerUnableToPlay?.Invoke(this, e);
        }

        /// <summary>
        /// Marshals the PlayerUnableToPlay event onto the synchronizer thread, queueing it
        /// asynchronously when called from another thread.
        /// </summary>
        protected void RaisePlayerUnableToPlay(ContentSetPlayerUnableToPlayEventArgs e)
        {
            if (this.Synchronizer.InvokeRequired)
            {
                this.Synchronizer.BeginInvoke(new Action<ContentSetPlayerUnableToPlayEventArgs>(OnPlayerUnableToPlay), e);
            }
            else
            {
                OnPlayerUnableToPlay(e);
            }
        }

        /// <summary>
        /// Handles a failure reported by this set's own player. It is announced first, and the
        /// player is disposed only later in HandleUnableToPlay, so the player is not torn down
        /// inside its own event.
        /// </summary>
        private void ContentPlayer_UnableToPlay(object? sender, UnableToPlayEventArgs playerArgs)
        {
            if (this.IsDisposed)
            {
                return;
            }

            ContentSetPlayerUnableToPlayEventArgs e = new ContentSetPlayerUnableToPlayEventArgs(playerArgs);
            OnPlayerUnableToPlay(e);
            ExecuteHandleUnableToPlayTask(e);
        }

        /// <summary>
        /// A task is started only to call BeginInvoke, so HandleUnableToPlay always runs in a later
        /// synchronizer turn. If the synchronizer reports that it cannot invoke, no recovery runs
        /// at all. Exceptions are logged and never reach the caller.
        /// </summary>
        private void ExecuteHandleUnableToPlayTask(ContentSetPlayerUnableToPlayEventArgs setArgs)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (this.Synchronizer.CanInvoke)
                    {
                        this.Synchronizer.BeginInvoke(new Action<ContentSetPlayerUnableToPlayEventArgs>(this.HandleUnableToPlay), setArgs);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected exception.", ex);
                }
            });
        }

        /// <summary>
        /// Runs on the synchronizer. It disposes the failed player, then plays the alternate
        /// content if the args carry any. The alternate's failure callback is
        /// HandleAlternateContentFailed, with the same setArgs as its argument, so an alternate
        /// that fails ends up in the same path as having no alternate.
        /// </summary>
        private void HandleUnableToPlay(ContentSetPlayerUnableToPlayEventArgs setArgs)
        {
            if (this.IsDisposed)
            {
                return;
            }

            DisposeContentPlayer();

            // Try alternate content.
            var altContent = setArgs.AlternateContent;
            if (altContent == null)
            {
                HandleAlternateContentFailed(setArgs);
            }
            else
            {
                PlayContent(new PlayRequest(altContent,
                                            setArgs.AlternateScheduledContent,
                                            null,
                                            null,
                                            setArgs.AlternatePlayBehaviors,
                                            this.HandleAlternateContentFailed,
                                            setArgs,
                                            false,
                                            TimeSpan.Zero
                                           )
                           );
            }
        }

        /// <summary>
        /// The cast requires a ContentSetPlayerUnableToPlayEventArgs; both callers pass one. The
        /// original content's failure is raised as a runtime error and registered as fatal, using
        /// its message and dynamic URL path. Then either absolute-scheduled content chosen by a
        /// NeedAbsoluteScheduleCheck subscriber plays, or Play moves on to the next item.
        /// </summary>
        private void HandleAlternateContentFailed(object arg)
        {
            ContentSetPlayerUnableToPlayEventArgs setArgs = (ContentSetPlayerUnableToPlayEventArgs)arg;

            var playerArgs = setArgs.ContentPlayerArgs;

            RuntimeError runtimeError = new RuntimeError(playerArgs.Message);
            OnRuntimeError(new RuntimeErrorEventArgs(runtimeError));
            ContentPlayer.RegisterFatalError(playerArgs.Content, runtimeError.Message, playerArgs.DynamicUrlPath);

            var e = new ContentSetPlayerNeedAbsoluteScheduleCheck(playerArgs.ScheduledContent);

            // Try to show absolute scheduled content
            if (playerArgs.ScheduledContent?.HasAbsoluteSchedule ?? false)
            {
                OnNeedAbsoluteScheduleCheck(e);
            }

            if (e.ScheduledContentToPlay is not null)
            {
                PlaySpecificContent(e.ScheduledContentToPlay.Content, e.ScheduledContentToPlay, null, e.Duration);
            }
            else
            {
                Play();
            }
        }

        #endregion

        #region Advance

        /// <summary>
        /// Stopping with SpecificPlayRequested keeps the Stopped handler from advancing on its own,
        /// so exactly one Play happens here, and only if nothing else took over during the stop.
        /// </summary>
        public void Advance()
        {
            if (CanPlayAfterStop(Stop(ContentPlayerStopReason.SpecificPlayRequested)))
            {
                Play();
            }
        }

        #endregion

        #region Rewind

        /// <summary>
        /// Skips OnBeforePlay, unlike Play. The advance amount of -1 makes PostPlayMessage and
        /// HandlePlayRequestCore walk backwards and allows the rewind bookmark to be used.
        /// </summary>
        public void Rewind()
        {
            if (CanPlayAfterStop(Stop(ContentPlayerStopReason.SpecificPlayRequested)))
            {
                PostPlayMessage(new PlayMessage(-1, null));
            }
        }

        #endregion
       
        #region Stop

        /// <summary>
        /// Any single flag blocks playing. For example, a result with PlaylistInterrupted set but
        /// NextItemPlayed clear still returns false.
        /// </summary>
        private static bool CanPlayAfterStop(StopResult result)
        {
            return !result.NextItemPlayed
                   &&  !result.PlaylistInterrupted
                   &&  !result.DidSequenceRegionEnd
                   && !result.AbsoluteScheduledContentFeedPlayed
                   ;
        }

        #endregion

        #region Play

        /// <summary>
        /// OnBeforePlay runs synchronously on the caller's thread; the play itself happens only
        /// when the posted message is processed. Advance amount 0 counts as forward, because the
        /// checks use &gt;= 0.
        /// </summary>
        public void Play()
        {
            OnBeforePlay();
            PostPlayMessage(new PlayMessage(0, null));
        }

        /// <summary>
        /// Called by <see cref="ContentSetPlayer"/> to indicate that play may manually start for the first item.
        /// This allows <see cref="ContentSetPlayer"/> to do any pre-play operations like set the current item
        /// and other initial bookkeeping.
        /// </summary>
        /// <remarks>
        /// This is called in the UI thread before <see cref="Play"/> is posted with <see cref="SynchronizationContext"/>.
        /// </remarks>
        protected virtual void OnBeforePlay()
        {
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Signals that the <see cref="ContentSetPlayer"/> may now login to and initialize its content feeds.
        /// </summary>
        public void Initialize()
        {
            // The base HandleInitialized does nothing; derived players add their feed set-up
            // there.
            HandleInitialized();
        }

        /// <summary>
        /// Called when <see cref="Initialize"/> has been called.
        /// </summary>
        protected virtual void HandleInitialized()
        {
        }

        #endregion

        #region CanWrapNeeded

        public event EventHandler<FieldEventArgs<bool>>? CanWrapNeeded;

        protected virtual void OnCanWrapNeeded(FieldEventArgs<bool> e)
        {
            this.CanWrapNeeded?.Invoke(this, e);
        }

        /// <summary>
        /// Each read raises CanWrapNeeded with CanWrap as the starting value, and returns whatever
        /// Value holds after every subscriber has run, so the last subscriber that writes wins.
        /// With no subscribers it returns CanWrap.
        /// </summary>
        protected bool CurrentCanWrap
        {
            get
            {
                FieldEventArgs<bool> e = FieldEventArgs.Create(this.CanWrap);
                OnCanWrapNeeded(e);
                return e.Value;
            }
        }

        #endregion

        #region PostPlayMessage

        /// <summary>
        /// The seek towards a specifically played item happens immediately, before posting. When
        /// SynchronizationContext.Current is null, nothing is posted, so the seek takes effect but
        /// no item plays.
        /// </summary>
        private void PostPlayMessage(PlayMessage message)
        {
            SeekBasedOnPreviousPlayedItem(message.AdvanceAmount >= 0);
            SynchronizationContext.Current?.Post(arg => HandlePlayRequest((PlayMessage)arg), message);
        }

        /// <summary>
        /// Handles the actual playing of the next item.
        /// </summary>
        /// <param name="message"></param>
        protected virtual void HandlePlayRequest(PlayMessage message)
        {
            try
            {
                HandlePlayRequestCore(message);
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(ContentSetPlayer)}.{nameof(HandlePlayRequest)} error", ex);
            }
        }

        /// <summary>
        /// Runs once the posted message is processed. The choice is made in order: resume a paused
        /// item, then use the rewind bookmark, then ask the sequencer for the next playable
        /// candidate. If the sequencer has none, the set ends.
        /// </summary>
        private void HandlePlayRequestCore(PlayMessage message)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // Read once, up front, because every read raises CanWrapNeeded.
            bool canWrap = this.CurrentCanWrap;
            IDictionary<object, object>? state = null;
            ScheduledContent? candidate = null;
            QueryContainer? args = message.PlayerArguments;

            // The pause bookmark is taken and cleared even when the request is ignored just below,
            // so a play request that arrives while a player exists discards the resume data.
            var pausedContentInfo = this._pausedContentInfo;
            this._pausedContentInfo = null;

            // Only one player may be active. A second request is dropped rather than replacing the
            // running item.
            if (this.ActiveContentPlayer != null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logger.Debug($"{this}: Content player already exists during HandlePlayRequest. Ignoring play request.");
                }

                return;
            }

            if (pausedContentInfo != null)
            {
                // Resumes only if the sequencer has not moved since the pause; otherwise the data
                // is dropped and a normal candidate is chosen.
                if (pausedContentInfo.ScheduledContent == this.Sequencer.Current)
                {
                    candidate = pausedContentInfo.ScheduledContent;
                    args = pausedContentInfo.Arguments;
                    state = pausedContentInfo.State;
                }
                else
                {
                    Logger.Warn($"{nameof(ContentSetPlayer)}: Current item is not the same as paused state item. Ignoring.");
                }
            }
            else if (this._rewindScheduledContent != null && this._rewindScheduledContent == this.Sequencer.Current && message.AdvanceAmount < 0)
            {
                // Used only when moving backwards while the sequencer still sits on the bookmarked
                // item, and cleared so that it applies only once.
                candidate = this._rewindScheduledContent;
                this._rewindScheduledContent = null;
            }

            if (candidate == null)
            {
                // Unlike PeekCandidate, this moves the real sequencer, and NextCandidateCallback
                // is consulted for each item as the iteration runs.
                ContentSequencerIteratorResult<ScheduledContent> result = NextCandidate(this.Sequencer, message.AdvanceAmount >= 0, canWrap);
                candidate = result.Candidate;

                // if candidate is null, play is complete, no need to try to fall through to any fail-safes
                if (candidate == null)
                {
                    //if true, Unable to play should trigger alternate playback
                    if (!RaiseSetEndedUnableToPlay())
                    {
                        // A derived class returning true from RaiseSetEndedUnableToPlay takes
                        // over, and SetEnded is not raised.
                        RaiseSetEnded(result.Reason, message.AdvanceAmount >= 0);
                    }

                    return;
                }
            }

            // A failure calls HandlePlayRequestFailure, which just calls Play, so a broken item is
            // followed by the next one. The advance direction is carried into the request as a
            // flag that is true only when moving backwards.
            PlayContent(new PlayRequest(candidate.Content,
                                        candidate,
                                        args,
                                        state,
                                        null,
                                        this.HandlePlayRequestFailure,
                                        null,
                                        message.AdvanceAmount < 0,
                                        TimeSpan.Zero
                                       )
                       );
        }
        /// <summary>
        /// Base implementation declines, so an exhausted sequence always raises SetEnded unless a
        /// derived class returns true.
        /// </summary>
        protected virtual bool RaiseSetEndedUnableToPlay()
        {
            return false;
        }
      

        /// <summary>
        /// Maps the sequencer's stop reason to the reason reported with SetEnded. Only
        /// WrapNotAllowed counts as the set naturally reaching its end. It sets
        /// DidDurationNaturallyElapse, which makes every stop trigger apply, not only the
        /// Always ones.
        /// </summary>
        private void RaiseSetEnded(ContentSequencerIteratorReason iterResult, bool goForward)
        {
            ContentSetPlayerSetEndReason reason;
            switch (iterResult)
            {
                // Completed and NoCandidates both report NoCandidates, so a subscriber cannot tell
                // the two apart.
                case ContentSequencerIteratorReason.Completed: 
                    reason = ContentSetPlayerSetEndReason.NoCandidates;
                    break;
                
                // A callback stopping the iteration is logged as an error and reported as
                // LastCandidateFailed.
                case ContentSequencerIteratorReason.CallbackStopped: 
                    Logger.Error($"{this}: Reached {nameof(SetEnded)} with iterator result of {ContentSequencerIteratorReason.CallbackStopped}.");
                    reason = ContentSetPlayerSetEndReason.LastCandidateFailed;
                    break;
                
                case ContentSequencerIteratorReason.NoCandidates:
                    // This can happen on start up when none of the content set has anything to play. For example,
                    // it can happen if new schedule detection is enabled.
                    reason = ContentSetPlayerSetEndReason.NoCandidates;
                    break;
                
                case ContentSequencerIteratorReason.WrapNotAllowed:
                    DidDurationNaturallyElapse = true;
                    reason = ContentSetPlayerSetEndReason.LastCandidateEnded;
                    break;

                // Any other reason is logged and treated as LastCandidateEnded, but unlike
                // WrapNotAllowed it leaves DidDurationNaturallyElapse unchanged.
                default:
                    Logger.ErrorFormat($"{nameof(ContentSetPlayer)}: Unknown {{0}} value: {{1}}", nameof(ContentSequencerIteratorReason), iterResult);
                    reason = ContentSetPlayerSetEndReason.LastCandidateEnded;
                    break;
            }

            OnSetEnded(new ContentSetEndedEventArgs(reason, goForward));
        }

        /// <summary>
        /// The argument is ignored; the failed item is skipped by starting the next play.
        /// </summary>
        private void HandlePlayRequestFailure(object arg)
        {
            Play();
        }

        #endregion

        #region PeekCandidate

        /// <summary>
        /// Iterates all scheduled content objects in this player.
        /// </summary>
        /// <param name="ignore">(optional) A scheduled category to ignore and not recursively iterate.</param>
        /// <param name="callback">Called for each scheduled content object.</param>
        /// <returns><c>true</c> if completed, <c>false</c> if stopped before completion by a callback.</returns>
        protected internal bool IterateScheduledContent(ScheduledCategory? ignore, Func<ScheduledContent, ContentSetPlayer, bool> callback)
        {
            // Walks the sequencer's full Contents, not only the current candidates.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            return IterateScheduledContent(ignore, this.Sequencer.Contents, callback);
        }

        /// <summary>
        /// Calls the callback for every item at one level, categories included, and only then
        /// descends into the categories, in their order. For [A, Cat(B, C), D] the order is A, Cat,
        /// D, B, C. The ignored category is neither visited nor descended into, and the ignore
        /// applies only at the top level because recursion passes null. The first false from the
        /// callback stops the whole walk and is returned.
        /// </summary>
        private bool IterateScheduledContent(ScheduledCategory? ignore, IEnumerable<ScheduledContent> scs, Func<ScheduledContent, ContentSetPlayer, bool> callback)
        {
            bool completed = true;
            List<ScheduledCategory> toRecurse = new List<ScheduledCategory>();
            foreach (var sc in scs)
            {
                if (sc is ScheduledCategory scheduledCategory)
                {
                    if (ReferenceEquals(scheduledCategory, ignore))
                    {
                        continue;
                    }

                    toRecurse.Add(scheduledCategory);
                }

                completed = callback(sc, this);
                if (!completed)
                {
                    break;
                }
            }

            if (completed)
            {
                foreach (var c in toRecurse)
                {
                    completed = IterateScheduledContent(null, c.ScheduledContents, callback);
                    if (!completed)
                    {
                        break;
                    }
                }
            }

            return completed;
        }

        protected internal ScheduledContent? PeekCandidate()
        {
            return PeekCandidate(true);
        }

        private ScheduledContent? PeekCandidate(bool goForward)
        {
            // Cloning lets the lookahead run the same iteration without moving the real position.
            // It still raises CanWrapNeeded through CurrentCanWrap.
            var sequencer = (ContentSequencer<ScheduledContent>)this.Sequencer.Clone();
            return NextCandidate(sequencer, goForward, this.CurrentCanWrap).Candidate;
        }

        private ContentSequencerIteratorResult<ScheduledContent> NextCandidate(ContentSequencer<ScheduledContent> sequencer, bool goForward, bool canWrap)
        {
            return sequencer.IterateCandidates(goForward, canWrap, this.NextCandidateCallback);
        }

        /// <summary>
        /// Returns true for items to pass over, which here means unplayable ones. A derived class
        /// can add its own rules but should keep this base check.
        /// </summary>
        protected virtual bool NextCandidateCallback(ScheduledContent sc)
        {
            return IsCandidateUnplayable(sc);
        }

        /// <summary>
        /// An item counts as unplayable when it has no content or when its content is in a timeout
        /// for this player's context.
        /// </summary>
        protected bool IsCandidateUnplayable(ScheduledContent sc)
        {
            return sc.Content == null || ContentPlayer.IsContentInTimeOut(sc.Content, this.Context, null);
        }
        #endregion

        #region SeekBasedOnPreviousPlayedItem

        /// <summary>
        /// Consumes the one-shot item set by PlaySpecificContent, clearing it first so it is
        /// matched only once. The sequencer is moved to the first item that is the same item or one
        /// of its enclosing categories. When going backwards and no rewind target exists, that item
        /// also becomes the rewind target.
        /// </summary>
        private void SeekBasedOnPreviousPlayedItem(bool goForward)
        {
            ScheduledContent? schedContentToMatch = this._specificScheduledContentPlayed;
            this._specificScheduledContentPlayed = null; // DO NOT TRY TO PREVIOUSLY PLAYED ITEM TWICE.


            if (schedContentToMatch == null)
            {
                return;
            }

            ScheduledContent? match = this.Sequencer.Contents.FirstOrDefault(x => CheckScheduledContentMatch(schedContentToMatch, x));



            if (match != null)
            {
                this.Sequencer.Seek(match);
                // An existing rewind target is kept, so the earliest bookmark wins.
                if (!goForward && this._rewindScheduledContent == null)
                {
                    this._rewindScheduledContent = this.Sequencer.Current;
                }
            }
        }

        /// <summary>
        /// Matches on UniqueId, or on any enclosing parent whose UniqueId matches. The walk goes up
        /// only while the parent is a ScheduledCategory. For example, an item X inside category C
        /// matches the sequencer entry C, but a parent above the first non-category ancestor is
        /// never checked.
        /// </summary>
        private static bool CheckScheduledContentMatch(ScheduledContent schedContentToMatch, ScheduledContent sc)
        {
            bool isMatch = sc.UniqueId == schedContentToMatch.UniqueId;

            if (!isMatch)
            {
                for (ILevel? parent = schedContentToMatch.Parent; parent is ScheduledCategory && !isMatch; parent = parent.Parent)
                {
                    if (sc.UniqueId == parent.UniqueId && parent is ScheduledContent)
                    {
                        isMatch = true;
                    }
                }
            }

            return isMatch;
        }

        #endregion

        #region Stop

        /// <summary>
        /// With no active player nothing is stopped, and a result with only PlayerDisposed set is
        /// returned.
        /// </summary>
        protected internal StopResult Stop(ContentPlayerStopReason reason)
        {
            ContentPlayer? p = this.ActiveContentPlayer;
            if (p == null)
            {
                return new StopResult { PlayerDisposed = true };
            }

            return p.Stop(reason);
        }

        #endregion

        #region PlaySpecificContent

        internal void PlaySpecificContent(Content c, ScheduledContent sc, QueryContainer? arguments)
        {
            PlaySpecificContent(c, sc, arguments, TimeSpan.Zero);
        }

        /// <summary>
        /// Both bookmarks are reset first. An item that is not a top-level sequencer entry,
        /// compared by UniqueId, is remembered so that the next PostPlayMessage can seek to it or
        /// to its enclosing category. Nothing plays if the stop shows that another path has already
        /// taken over.
        /// </summary>
        protected internal void PlaySpecificContent(Content c, ScheduledContent sc, QueryContainer? arguments, TimeSpan duration)
        {
            this._specificScheduledContentPlayed = null;
            this._rewindScheduledContent = null;


            if (!this.Sequencer.Contents.Any(x => x.UniqueId == sc.UniqueId))
            {
                this._specificScheduledContentPlayed = sc;
            }

            Logger.Debug($"PlaySpecificContent stopping current content item {ActiveContent} new content {c}");
            if (CanPlayAfterStop(Stop(ContentPlayerStopReason.SpecificPlayRequested)))
            {
                if (sc != null)
                {
                    // After the seek, if the sequencer landed exactly on sc there is nothing to
                    // rewind to. Otherwise the item the sequencer is left on becomes the rewind
                    // target.
                    this.Sequencer.Seek(sc);
                    this._rewindScheduledContent = (this.Sequencer.Current == sc) ? null : this.Sequencer.Current;
                }

                PlayContent(new PlayRequest(c,
                                            sc,
                                            arguments,
                                            null,
                                            null,
                                            this.PlaySpecificContentFailure,
                                            null,
                                            false,
                                                    duration)
                           );
            }
        }

        /// <summary>
        /// The argument is ignored; a failed specific play falls back to the normal next item.
        /// </summary>
        private void PlaySpecificContentFailure(object arg)
        {
            Play();
        }

        #endregion


        /// <summary>
        /// Carries the reason the sequence ran out and whether play was moving forward.
        /// </summary>
        public event EventHandler<ContentSetEndedEventArgs>? SetEnded;

        protected virtual void OnSetEnded(ContentSetEndedEventArgs e)
        {
            this.SetEnded?.Invoke(this, e);
        }

        #region PlayContent

        /// <summary>
        /// Preparation decides among three outcomes: continue playing now, stop here because
        /// another path such as a category handler or a user-input prompt owns the request, or run
        /// the request's failure callback. Any other value throws.
        /// </summary>
        private void PlayContent(PlayRequest request)
        {
            var nextStep = PlayContentPrepareForPlayRequest(request);
            switch (nextStep)
            {
                case PlayContentPrepareForPlayRequestNextStep.DisplayUserInput:
                    PlayContentAfterUserInput(request);
                    break;

                case PlayContentPrepareForPlayRequestNextStep.Return:
                    return;

                case PlayContentPrepareForPlayRequestNextStep.InvokeFailureCallback:
                    request.InvokeFailureCallback();
                    return;

                default:
                    throw new UnreachableException();
            }
        }

        /// <summary>
        /// Clean-up of the pending input and the old player runs in its own try, so an error there
        /// is only logged and play still proceeds.
        /// </summary>
        private PlayContentPrepareForPlayRequestNextStep PlayContentPrepareForPlayRequest(PlayRequest request)
        {
            var nextStep = PlayContentPrepareForPlayRequestNextStep.Return;
            try
            {
                AbortUserInputRequest();
                DisposeContentPlayer();
            }
            catch (Exception ex)
            {
                Logger.Error($"{this}: Unexpected error preparing for PlayContent.", ex);
            }

            try
            {
                // A category never gets a player here; a CategoryPlayed subscriber must mark it
                // handled, or the failure callback runs.
                if (request.ScheduledContent is ScheduledCategory scheduled)
                {
                    CategoryPlayEventArgs e = new CategoryPlayEventArgs(scheduled, request);
                    OnCategoryPlayed(e);
                    if (e.Handled)
                    {
                        nextStep = PlayContentPrepareForPlayRequestNextStep.Return;
                    }
                    else
                    {
                        nextStep = PlayContentPrepareForPlayRequestNextStep.InvokeFailureCallback;
                    }
                }
                else if (request.Content != null && request.Content.PrePlayUserInput != null)
                {
                    // The returned task is not awaited. The synchronous part stores the pending
                    // request and raises UserInputRequested before this returns. Play then
                    // continues in HandleUserInputSubmitted, or in CancelUserInput when the input
                    // is cancelled or the timeout fires.
                    RequestUserInput(request);
                    nextStep = PlayContentPrepareForPlayRequestNextStep.Return;
                }
                else
                {
                    nextStep = PlayContentPrepareForPlayRequestNextStep.DisplayUserInput;
                }
            }
            catch (Exception ex)
            {
                // Any error while routing the request is raised as a runtime error and registered
                // as a fatal error for the content, then treated like a failed play.
                Logger.Error($"{this}: Unexpected error attempting to play content.", ex);
                DisposeContentPlayer();
                RuntimeError runtimeError = new RuntimeError(ex);
                OnRuntimeError(new RuntimeErrorEventArgs(runtimeError));
                if (request.Content != null)
                {
                    ContentPlayer.RegisterFatalError(request.Content, runtimeError.Message, null);
                }
                nextStep = PlayContentPrepareForPlayRequestNextStep.InvokeFailureCallback;
            }

            return nextStep;
        }

        /// <summary>
        /// Variables are resolved on both the scheduled content and the content, with a context
        /// that wraps the scheduled content when there is one. Mixers and content feeds succeed
        /// only if their event is marked Handled. Other content gets a player from the creator and
        /// succeeds if Play returns true, or if no player exists.
        /// </summary>
        private void PlayContentAfterUserInput(PlayRequest request)
        {
            bool success;
            try
            {
                if (request.Content != null)
                {
                    // Without scheduled content, the player's own context is used unchanged.
                    IPlayerContext variableContext = request.ScheduledContent == null
                        ? this.Context
                        : new ScheduledContentContext(this.Context, request.ScheduledContent);
                    var visitor = new ResolveVariablesVisitor(variableContext);
                    visitor.DynamicVisit(request.ScheduledContent);
                    visitor.DynamicVisit(request.Content);
                }

                if (request.Content is MixerContent mixer)
                {
                    MixerPlayEventArgs e = new MixerPlayEventArgs(ScheduledContentForSetPlayRequest(request), mixer, request);
                    OnMixerPlayed(e);
                    success = e.Handled;
                }
                else if (request.Content is ContentFeedContent cfc)
                {
                    ContentFeedPlayEventArgs e = new ContentFeedPlayEventArgs(ScheduledContentForSetPlayRequest(request), cfc, request);
                    OnContentFeedPlayed(e);
                    success = e.Handled;
                }
                else
                {
                    // With null content no player is created, so success rests on whatever
                    // ActiveContentPlayer already holds, and none counts as success.
                    if (request.Content != null)
                    {
                        ContentPlayer? player = this._creator.CreatePlayer(request, this.Context);
                        if (player != null)
                        {
                            player.SourceEvent = this.SourceEvent;
                        }
                        SetContentPlayer(player);
                    }

                    var temp = this.ActiveContentPlayer;
                    OnContentPlayerChanged(FieldEventArgs.Create(temp));
                    // A ContentPlayerChanged subscriber may have disposed this set; returning here
                    // also skips the failure callback.
                    if (this.IsDisposed)
                    {
                        return;
                    }
                    success = temp == null || temp.Play();         
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{this}: Unexpected error attempting to play content.", ex);
                DisposeContentPlayer();
                RuntimeError runtimeError = new RuntimeError(ex);
                OnRuntimeError(new RuntimeErrorEventArgs(runtimeError));
                if (request.Content != null)
                {
                    ContentPlayer.RegisterFatalError(request.Content, runtimeError.Message, null);
                }
                success = false;
            }

            if (!success)
            {
                request.InvokeFailureCallback();
            }
        }

        /// <summary>
        /// Mixer and feed handlers always get a ScheduledContent when content exists: bare content
        /// is wrapped in a new one.
        /// </summary>
        private static ScheduledContent ScheduledContentForSetPlayRequest(PlayRequest request)
        {
            var result = request.ScheduledContent;
            if (result == null && request.Content != null)
            {
                result = new ScheduledContent();
                result.Content = request.Content;
            }
            return result;
        }


        #region User Input

        /// <summary>
        /// Any earlier pending request is aborted, raising UserInputAborted, before the new one is
        /// stored. A timeout starts only for a positive TimeoutSecs: 30 gives a 30 second delay,
        /// while 0 waits until input is submitted or cancelled.
        /// </summary>
        private async Task RequestUserInput(PlayRequest request)
        {
            AbortUserInputRequest();
            this._pendingRequest = request;
            OnUserInputRequested(new UserInputEventArgs(request.Content, request.Arguments));

            TimeSpan timeout = TimeSpan.FromSeconds(request.Content.PrePlayUserInput.TimeoutSecs);
            if (timeout > TimeSpan.Zero)
            {
                this._userInputTimeout = new ResettableDelay(timeout);
                await StartUserInputTimeout(this._userInputTimeout.Task);
            }
        }

        /// <summary>
        /// When the delay completes on a live set, the pending input is cancelled, which skips to
        /// the next item. Any exception from the awaited task is swallowed, and the field is
        /// cleared.
        /// </summary>
        private async Task StartUserInputTimeout(Task timeoutTask)
        {
            try
            {
                await timeoutTask;
                if (!this.IsDisposed)
                {
                    _userInputTimeout = null;
                    CancelUserInput();
                }
            }
            catch
            {
                _userInputTimeout = null;
            }
        }

        /// <summary>
        /// The field is cleared before TryCancel, so later code never sees a delay that is being
        /// cancelled.
        /// </summary>
        private void DiscardUserInputTimeout()
        {
            var temp = this._userInputTimeout;
            this._userInputTimeout = null;
            if (temp != null)
            {
                temp.TryCancel();
            }
        }

        /// <summary>
        /// UserInputAborted is raised only if a request was actually pending, and its timeout is
        /// discarded with it.
        /// </summary>
        private void AbortUserInputRequest()
        {
            var temp = this._pendingRequest;
            this._pendingRequest = null;

            if (temp != null)
            {
                DiscardUserInputTimeout();
                OnUserInputAborted(new UserInputEventArgs(temp.Content, temp.Arguments));
            }
        }

        /// <summary>
        /// The timeout is discarded even when no request is pending. With a pending request, the
        /// content waiting for input is abandoned and Play moves on to the next item.
        /// </summary>
        internal void CancelUserInput()
        {
            if (this.IsDisposed)
            {
                return;
            }

            DiscardUserInputTimeout();

            var request = this._pendingRequest;

            if (request == null)
            {
                Logger.Warn($"{this}: User input received but content set player wasn't expecting any. Ignoring.");
                return;
            }

            AbortUserInputRequest();
            Play();
        }

        /// <summary>
        /// Clears the pending request directly instead of through AbortUserInputRequest, so no
        /// UserInputAborted is raised, then resumes the stored request where preparation stopped.
        /// </summary>
        internal void HandleUserInputSubmitted()
        {
            if (this.IsDisposed)
            {
                return;
            }

            DiscardUserInputTimeout();
            var request = this._pendingRequest;

            if (request == null)
            {
                Logger.Warn($"{this}: User input received but content set player wasn't expecting any. Ignoring.");
                return;
            }

            this._pendingRequest = null;
            PlayContentAfterUserInput(request);
        }

        /// <summary>
        /// Restarts the countdown on user activity; does nothing when no timeout is running.
        /// </summary>
        internal void RegisterUserInputActivity()
        {
            if (this.IsDisposed)
            {
                return;
            }

            var tempReset = this._userInputTimeout;
            if (tempReset != null)
            {
                tempReset.TryReset();
            }
        }


        /// <summary>
        /// Event to announce that the content player is in a state where a content
        /// needs user input, and the player is waiting for it.
        /// </summary>
        public event EventHandler<UserInputEventArgs>? UserInputRequested;

        protected virtual void OnUserInputRequested(UserInputEventArgs e)
        {
            this.UserInputRequested?.Invoke(this, e);
        }

        /// <summary>
        /// The an event marking the content player as no longer expecting user input
        /// due to a timeout occurring.
        /// </summary>
        public event EventHandler<UserInputEventArgs>? UserInputAborted;

        protected virtual void OnUserInputAborted(UserInputEventArgs e)
        {
            this.UserInputAborted?.Invoke(this, e);
        } 

        #endregion

        /// <summary>
        /// Subscribers decide whether a category plays, by setting Handled; an unhandled category
        /// runs the request's failure callback.
        /// </summary>
        internal event EventHandler<CategoryPlayEventArgs>? CategoryPlayed;

        private protected virtual void OnCategoryPlayed(CategoryPlayEventArgs e)
        {
            this.CategoryPlayed?.Invoke(this, e);
        }

        internal event EventHandler<ContentFeedPlayEventArgs>? ContentFeedPlayed;

        private protected virtual void OnContentFeedPlayed(ContentFeedPlayEventArgs e)
        {
            this.ContentFeedPlayed?.Invoke(this, e);
        }

        internal event EventHandler<MixerPlayEventArgs>? MixerPlayed;

        private protected virtual void OnMixerPlayed(MixerPlayEventArgs e)
        {
            MixerPlayed?.Invoke(this, e);
        }

        /// <summary>
        /// Result of PlayContentPrepareForPlayRequest, acted on by the switch in PlayContent.
        /// </summary>
        private enum PlayContentPrepareForPlayRequestNextStep
        {
            Return,
            InvokeFailureCallback,
            DisplayUserInput,
        }
        #endregion

        #region OnContentSetStart

        /// <summary>
        /// Written by the Paused handler and taken and cleared by the next HandlePlayRequestCore.
        /// </summary>
        private PausedContentInfo? _pausedContentInfo;
        /// <summary>
        /// One-shot: set by PlaySpecificContent for items outside the top level, consumed by
        /// SeekBasedOnPreviousPlayedItem.
        /// </summary>
        private ScheduledContent? _specificScheduledContentPlayed;
        /// <summary>
        /// Item to replay on the next backward play request while the sequencer still sits on it.
        /// </summary>
        private ScheduledContent? _rewindScheduledContent;
        /// <summary>
        /// Request waiting for pre-play user input; non-null only between RequestUserInput and a
        /// submit, cancel or abort.
        /// </summary>
        private PlayRequest? _pendingRequest;
        private ResettableDelay? _userInputTimeout;

        /// <summary>
        /// Snapshot of a paused item. The scheduled content is required; arguments and state may be
        /// null and are passed through unchanged.
        /// </summary>
        private sealed class PausedContentInfo
        {
            public readonly ScheduledContent ScheduledContent;
            public readonly QueryContainer? Arguments;
            public readonly IDictionary<object, object>? State;

            public PausedContentInfo(ScheduledContent scheduledContent, QueryContainer? arguments, IDictionary<object, object>? state)
            {
                this.ScheduledContent = scheduledContent ?? throw new ArgumentNullException("scheduledContent");
                this.Arguments = arguments;
                this.State = state;
            }
        }

        /// <summary>
        /// The Starting handler calls this with the default false, so the first item keeps the
        /// existing transaction ids. Passing true starts a new transaction before the event is
        /// raised.
        /// </summary>
        protected virtual void OnContentSetStart(bool generateIds = false)
        {
            if (generateIds)
            {
                GenerateTransactionIds();
            }

            this.ContentSetStart?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs>? ContentSetStart;
        #endregion

        #region OnContentSetStop

        protected virtual void OnContentSetStop()
        {
            this.ContentSetStop?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs>? ContentSetStop;

        #endregion

        /// <summary>
        /// Used in this class's log messages; it names the active player and its host region, or
        /// says no player.
        /// </summary>
        public override string ToString()
        {
            ContentPlayer? active = ActiveContentPlayer;
            string whatPlaying;

            if (active != null)
            {
                whatPlaying = $"{active} in {active.HostRegionPlayer}";
            }
            else
            {
                whatPlaying = "no player";
            }

            return $"Content set player with {whatPlaying}";
        }

        #region Triggers

        /// <summary>
        /// Gets the triggers behaviors for the scheduled content set.
        /// </summary>
        protected virtual IEnumerable<TriggeredBehavior> Triggers => Enumerable.Empty<TriggeredBehavior>();

        /// <summary>
        /// Gets all played stop triggers.
        /// </summary>
        public IEnumerable<TriggeredBehavior> AllStopTriggers => this.Triggers.Where(trigger => trigger.Event is StopTriggerEvent);

        /// <summary>
        /// Filters Triggers by event type only, with no condition applied.
        /// </summary>
        public IEnumerable<TriggeredBehavior> VariableTriggers => this.Triggers.Where(trigger => trigger.Event is VariableTriggerEvent);

        /// <summary>
        /// Gets the stop triggers that apply. Stop triggers that apply depend not only
        /// on the <see cref="StopTriggerEvent.InvokeCondition"/>, but also the status of 
        /// the object such as if the neighbor content set has played to completion or
        /// if the starting object has not played to completion. 
        /// Note: While it would be as measurable as <see cref="AllStopTriggers"/>.<c>Cast&lt;StopTriggerEvent&gt;().Where(...)</c> it is provided as a convenience
        /// to prevent consumers from having to know anything about the internals or have to check an abstract for an abstract base class.
        /// <para/>
        /// </summary>
        /// <remarks>For example, if the neighbor content set has not played to completion, roll off triggered behaviors do not apply.</remarks>
        public IEnumerable<TriggeredBehavior> ApplicableStopTriggers => this.AllStopTriggers.Where(trigger => DoesStopTriggerEventApply((StopTriggerEvent)trigger.Event));

        /// <summary>
        /// Without a natural end of the set, only stop triggers marked Always apply.
        /// </summary>
        private bool DoesStopTriggerEventApply(StopTriggerEvent ste)
        {
            return DidDurationNaturallyElapse || ste.InvokeCondition == StopTriggerInvokeCondition.Always;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Gets if this object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer path skips player and input clean-up, but it still marks the set disposed
        /// and raises Disposed, on the finalizer thread.
        /// </summary>
        ~ContentSetPlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        /// <param name="disposing"><c>true</c> when called by <see cref="Dispose()"/>, and <c>false</c> when called by the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return at once, so Disposed is raised only once.
            if (this.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // User input is aborted first, raising UserInputAborted, then the timeout and the
                // player are released. IsDisposed is set only afterwards, so handlers that run
                // during this clean-up still see a live set.
                AbortUserInputRequest();
                DiscardUserInputTimeout();
                DisposeContentPlayer();
            }
            
            this.IsDisposed = true;
            OnDisposed(System.EventArgs.Empty);
        }

        public event EventHandler? Disposed;

        protected virtual void OnDisposed(EventArgs e)
        {
            this.Disposed?.Invoke(this, e);
        }

        #endregion
    }
}
