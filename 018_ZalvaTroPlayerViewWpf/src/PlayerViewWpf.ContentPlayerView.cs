/*
 * Ties one WPF panel to one ContentPlayer. The constructor subscribes to the player's events and
 * its context's events. Most of the private handlers return early once the view is disposed, move
 * to the UI thread where needed, and forward to a virtual Handle method that derived views
 * override. When the player's out transition is a fade, the view runs that fade itself and stops
 * the player when the fade completes. SynchronizeWith pairs this view with the view of another
 * region in the same template that plays the same content, and watches the other region players
 * until one does. Dispose(true) calls VerifyAccess, so it must run on the UI thread, and it
 * removes the constructor's subscriptions and the synchronization hooks before the view is marked
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Bindings;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.PlayerViewWpf.Performers;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewWpf.LiveData;
using ZalvaTro.PlayerViewWpf.Transitions;
using Signage.Contents;
using Signage.Performers;
using Signage.Regions;
using ZalvaTro.Contracts.Players;

namespace ZalvaTro.PlayerViewWpf
{
    // PlayerViewWpf.ContentPlayerView.cs
    // Base class for "views" of ContentPlayers. This class attaches to a ContentPlayer so that it automatically
    // stays in sync. Derived classes implement specific views such as HTML5. This can be used in templates so that
    // content transitions occur within a template.
    //
    // An attempt is made to set standard behavior so derived classes don't have to do any manual event handling.
    // For example, when the content has finished playing the content view raises the Stopped event.
    //
    // In the sections below are derived events and functions which may be overridden by derived classes.
    public abstract class ContentPlayerView : TransitionPanel, IPlayerView, IContentPlayerView, IAnyPlayerView, INotifyPropertyChanged, IDisposable, IPlayerViewHost
    {
        /// <summary>
        /// Attached property holding the owning content view. The constructor sets it on the view
        /// itself, so GetContentView on this view returns the view.
        /// </summary>
        public static readonly DependencyProperty ContentViewProperty =
            DependencyProperty.RegisterAttached(
                "ContentView",
                typeof(ContentPlayerView),
                typeof(FrameworkElement),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Null while content is playing. RaiseStopped sets it to the stop time and
        /// Player_AfterStart clears it, so Stopped fires at most once per start, however many
        /// Stopping events arrive.
        /// </summary>
        private DateTime? _whenStoppedUtc;

        /// <summary>
        /// Assigned only in the constructor, and only when the player's out transition is a fade.
        /// When it is non-null, Player_TransitioningOut runs this view's own fade instead of
        /// raising TransitioningOut.
        /// </summary>
        private readonly TransitionData? _fadeOutData;
        /// <summary>
        /// The fader created by HandlePlayerTransitioningOut. No code here sets it back to null.
        /// While it is set, HandleFadeOutProgress ignores values from the template, and a second
        /// transition-out only logs an error.
        /// </summary>
        private PlayerViewTransition? _fadeOut;
        /// <summary>
        /// Holds the fade opacity that both fade directions write. Its Changed event drives
        /// HandleFadeOpacityChanged, which by default copies the value into Opacity.
        /// </summary>
        private readonly OpacityProperty _opacityProperty;
        /// <summary>
        /// The popup opened by a PopupListPerformer, or null. Player_PerformerExecute toggles it,
        /// and it is cleared when the popup reports it was disposed.
        /// </summary>
        private PopupListPerformerView? _popupListView;

        /// <summary>
        /// The content SynchronizeWith searches for in the other regions of the template, compared
        /// with == against each view's Player.Content. When it is null, no synchronization is
        /// active.
        /// </summary>
        private ContentManager.DataModel.Content? _synchronizedContent;

        /// <summary>
        /// Regions from the current template hooked up to [_synchronizedContent]. This is set while we are waiting for the current
        /// page to [_synchronizedContent] to appear when that happens we subscribe to the Stopped event of the content player
        /// to become unsynchronized again.
        /// </summary>
        private List<RegionPlayerView>? _hookedRegionPlayerViews;

        protected ContentPlayerView(
            ContentPlayer player,
            RegionPlayerView regionView)
        {
            // Player is set first because the fade, binding and subscription steps below all read
            // it.
            Player = player;
            // The Changed handler is attached here and detached in Dispose(true).
            _opacityProperty = new OpacityProperty();
            _opacityProperty.Changed += OpacityProperty_Changed;

            // Performance improvement: Normally we use cut-off mode. Certain situations need to disable cut-off for certain
            // content types though. Seen when performing animations and 3D transformations in particular. Setting this to
            // false serves the purpose of disabling cut-off of the content. 
            // Reference: https://docs.microsoft.com/en-us/previous-versions/dotnet/framework/wpf/graphics-multimedia/wpf-3d-graphics-rendering-optimization
            if (!GpuIssueWorkaround.IsClippingDisabled)
            {
                // Clipping is skipped when the GPU workaround disables it, so content may draw
                // outside the panel in that mode.
                ClipToBounds = true;
            }

            // The template binding below builds its path starting from the region-view attached
            // property set on the next line, so both attached values are in place when the binding
            // is created.
            SetContentView(this, this);
            RegionPlayerView.SetRegionView(this, regionView);

            // The template view "owns" this content view, pass our content view along to the template view.
            SetBinding(
                TemplatePlayerView.TemplateViewProperty,
                new Binding($"{RegionPlayerView.RegionViewProperty.Name}.{TemplatePlayerView.TemplateViewProperty.Name}")
                {
                    Source = this
                });

            // Shows the player's BackgroundImage as the panel background through the cached-image
            // converter. A null image gives a transparent brush.
            SetBinding(
                Panel.BackgroundProperty,
                new Binding("BackgroundImage")
                {
                    Source = player,
                    Converter = new CachedImageToBrushConverter(CachedImageType.ContentBackground),
                    TargetNullValue = Brushes.Transparent
                });


            {
                // Only fade transitions are kept. Any other kind leaves FadeInData null, and
                // IsFadeInFromTemplate stays false.
                var fadeIn = player.ComputeInTransitionData(out var fromTemplate);
                if (fadeIn != null && fadeIn.IsFade)
                {
                    FadeInData = fadeIn;
                    IsFadeInFromTemplate = fromTemplate;
                }
            }

            {
                // The same filter for the out transition. A non-fade transition leaves
                // _fadeOutData null, so TransitioningOut is raised to subscribers instead of
                // fading here.
                var fadeOut = player.ComputeOutTransitionData(out var fromTemplate);
                if (fadeOut != null && fadeOut.IsFade)
                {
                    _fadeOutData = fadeOut;
                }
            }

            // We do this so consumer isn't regularly using PropertyChanged event. They can just watch for
            // specific property changes.
            player.PropertyChanged += Player_PropertyChanged;
            // Each handler below is removed again in Dispose(true). The two lists must stay in
            // step, or the player keeps this disposed view alive.
            player.Pausing += Player_Pausing;
            player.Starting += Player_Starting;
            player.AfterStart += Player_AfterStart;
            player.TransitioningOut += Player_TransitioningOut;
            player.Stopping += Player_Stopping;
            player.UnableToPlay += Player_UnableToPlay;
            player.PrintRequested += Player_PrintRequested;
            player.PerformerExecute += Player_PerformerExecute;

            // Context may be null. The three context handlers are attached only when it is not,
            // and Dispose checks the same condition before detaching them.
            if (Player.Context != null)
            {
                Player.Context.ResourcesChanged += Context_ResourcesChanged;
                Player.Context.RuntimeVariableSet += Context_RuntimeVariableSet;
                Player.Context.CloudLabelsChanged += Context_CloudLabelsChanged;
            }
        }

        /// <summary>
        /// Player becomes null after Dispose, so this returns null then instead of throwing.
        /// </summary>
        public IPlayerContext Context => Player?.Context;

        public IRegionPlayerViewHost RegionViewHost => RegionView;

        protected RegionPlayerView RegionView => RegionPlayerView.GetRegionView(this);

        protected internal RegionPlayer HostRegionPlayer => RegionView.Player;

        protected RegionPlayerPropertySet RegionPlayerRuntimeProperties 
            => HostRegionPlayer.RuntimeProperties;

        // Object containing all the state we need to run the content. 
        public ContentPlayer Player { get; private set; }
        /// <summary>
        /// Explicit interface members expose the same player under the contract types.
        /// </summary>
        IContentPlayer IContentPlayerView.Player => Player;
        public IAnyPlayer AnyPlayer => Player;

        protected double FadeOpacity => _opacityProperty.Value;

        public TransitionData? FadeInData { get; }

        public bool IsFadeInFromTemplate { get; }

        public event EventHandler<EventArgs>? AfterStart;

        protected virtual void OnAfterStart(EventArgs e)
        {
            var handler = AfterStart;
            handler?.Invoke(this, e);
        }

        public event EventHandler<ContentPlayerViewStopEventArgs>? Stopped;
        /// <summary>
        /// Adapts a plain EventHandler to the typed Stopped event through a delegate to
        /// value.Invoke. Remove works because delegates with the same target and method compare
        /// equal.
        /// </summary>
        event EventHandler IContentPlayerView.Stopped
        {
            add => Stopped += value.Invoke;
            remove => Stopped -= value.Invoke;
        }

        protected virtual void OnStopped(ContentPlayerViewStopEventArgs e)
        {
            var handler = Stopped;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// The only place Stopped is raised. The timestamp guard drops repeat stops until the next
        /// AfterStart.
        /// </summary>
        private void RaiseStopped(StopEventArgs e)
        {
            if (_whenStoppedUtc != null)
            {
                return;
            }

            _whenStoppedUtc = DateTime.UtcNow;
            OnStopped(new ContentPlayerViewStopEventArgs(e));
        }
 
        /// <summary>
        /// Toggles the popup for a PopupListPerformer. The first execution opens a popup, and the
        /// next one disposes it instead of opening a second. Other performer types are ignored.
        /// </summary>
        private void Player_PerformerExecute(object? sender, FieldEventArgs<InteractionPerformer> e)
        {
            if (e.Value is PopupListPerformer p)
            {
                if (_popupListView != null)
                {
                    DisposePopupListView();
                }
                else
                {
                    _popupListView = new PopupListPerformerView(p, RegionView);
                    _popupListView.Disposed += PopupListView_Disposed;
                }
            }
        }

        /// <summary>
        /// The field is cleared only when the disposed popup is the current one, so a popup that
        /// was already replaced cannot null out its successor.
        /// </summary>
        private void PopupListView_Disposed(object? sender, EventArgs e)
        {
            var view = (PopupListPerformerView)sender!;
            view.Disposed -= PopupListView_Disposed;
            if (view == _popupListView)
            {
                _popupListView = null;
            }
        }

        /// <summary>
        /// The field is cleared before Dispose. This keeps it null even if the Disposed handler
        /// runs during the call.
        /// </summary>
        private void DisposePopupListView()
        {
            var view = _popupListView;
            _popupListView = null;
            view?.Dispose();
        }

        #region Event Handling for Specific Content Types

        private void Player_Pausing(object? sender, PauseEventArgs e)
        {
            if (IsDisposed) return;
            HandlePlayerPausing(e.State);
        }

        /// <summary>
        /// Default does nothing. The state dictionary comes straight from the player's
        /// PauseEventArgs.
        /// </summary>
        protected virtual void HandlePlayerPausing(IDictionary<object, object> state)
        {
        }

        private void Player_Starting(object? sender, StartingEventArgs e)
        {
            if (IsDisposed)
                return;

            HandlePlayerStarting(e);
        }

        private void Player_PrintRequested(object? sender, PrintFromScriptEventArgs e)
        {
            if (IsDisposed)
                return;

            HandlePrintRequested(e);
        }

        /// <summary>
        /// The status of [Starting] is not guaranteed in this call and could have been cancelled by [PlayerView].
        /// For work that needs to happen only when a player is started, use a safer hook like [HandlePlayerAfterStart].
        /// </summary>
        protected virtual Task HandlePlayerStarting(StartingEventArgs e)
        {
            // Player_Starting does not await the returned task, so the player's start never waits
            // for work an override does here.
            return Task.CompletedTask;
        }

        protected virtual void HandlePrintRequested(PrintFromScriptEventArgs e)
        {
        }

        private void Player_AfterStart(object? sender, AfterStartEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // Clears the stopped marker so the next Stopping of this run raises Stopped again.
            _whenStoppedUtc = null;

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger?.DebugFormat("Content player for \"{0}\" is ready.", Player.ScheduledContent);
            }

            // The derived hook runs before the public AfterStart event, so subscribers see the
            // derived view's setup already done.
            HandlePlayerAfterStart(e);

            OnAfterStart(EventArgs.Empty);
        }

        protected virtual void HandlePlayerAfterStart(AfterStartEventArgs e)
        {
        }

        private void Player_TransitioningOut(object? sender, TransitionOutEventArgs e)
        {
            if (IsDisposed) return;

            // Three outcomes: with fade-out data the view fades itself; otherwise TransitioningOut
            // is raised, queued to the UI thread when the call arrives from another thread.
            if (_fadeOutData != null)
            {
                HandlePlayerTransitioningOut(e);
            }
            else if (!CheckAccess())
            {
                // BeginInvoke queues the call, so off-thread callers return before subscribers
                // run.
                Dispatcher.BeginInvoke(
                    new Action<TransitionOutEventArgs>(OnTransitioningOut),
                    e);
            }
            else
            {
                OnTransitioningOut(e);
            }
        }

        public event EventHandler<TransitionOutEventArgs>? TransitioningOut;

        protected virtual void OnTransitioningOut(TransitionOutEventArgs e)
        {
            var handler = TransitioningOut;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Only one fader is created per view. A repeat call logs and returns without touching
        /// PlayerShouldTime.
        /// </summary>
        protected virtual void HandlePlayerTransitioningOut(TransitionOutEventArgs e)
        {
            if (_fadeOut != null)
            {
                Logging.Logger?.Error("ContentPlayerView.HandlePlayerTransitioningOut: Fader already created.");
                return;
            }

            // Setting PlayerShouldTime to false hands timing to the fader. The player stops later,
            // in HandleFadeOutCompleteInvoked, rather than by its own timer.
            e.PlayerShouldTime = false;

            _fadeOut = new PlayerViewTransition();
            _fadeOut.Complete += FadeOut_Complete;
            _fadeOut.Progress += FadeOut_Progress;
            // The fade starts at the player's given start time and runs for its duration.
            _fadeOut.StartOut(e.StartTimeUtc, e.Duration);
        }

        private void FadeOut_Progress(object sender, FieldEventArgs<double> e)
        {
            // Passes the fader, not this view, as the owner of the value. HandleFadeOutProgress
            // and the fade-in methods pass this view.
            _opacityProperty.SetValue(sender, e.Value);
        }

        private void FadeOut_Complete(object? sender, EventArgs e)
        {
            // The handlers are detached first so a finished fader holds no reference to the view.
            // The stop is then queued, so it runs later on the UI thread.
            var fader = (PlayerViewTransition)sender!;
            fader.Complete -= FadeOut_Complete;
            fader.Progress -= FadeOut_Progress;
            Dispatcher.BeginInvoke(HandleFadeOutCompleteInvoked);
        }

        private void HandleFadeOutCompleteInvoked()
        {
            // The view may have been disposed between queuing and running. In that case Player is
            // null and the stop is skipped.
            if (IsDisposed)
            {
                return;
            }

            // Elapsed is the stop reason because the fade ran in place of the player's own timing.
            Player.Stop(ContentPlayerStopReason.Elapsed);
        }


        /// <summary>
        /// Template-driven fade-out values apply only while this view has no fader of its own.
        /// </summary>
        internal virtual void HandleFadeOutProgress(double value)
        {
            if (_fadeOut == null)
            {
                // The content view is being used in a template, let's give it the [value]
                _opacityProperty.SetValue(this, value);
            }
        }

        internal virtual void HandleFadeOutComplete()
        {
        }

        /// <summary>
        /// Each fade-in step writes the opacity with this view as owner.
        /// </summary>
        internal virtual void HandleFadeInProgress(double value)
        {
            _opacityProperty.SetValue(this, value);
        }

        internal virtual void HandleFadeInComplete()
        {
            // Clearing this view's value at the end of the fade-in stops any fade-in value from
            // lingering.
            _opacityProperty.ClearValue(this);
        }

        private void OpacityProperty_Changed(object sender, FieldEventArgs<double> e)
        {
            HandleFadeOpacityChanged();
        }

        /// <summary>
        /// Derived views can override this to put the fade somewhere other than the panel's
        /// Opacity, for example with ApplyFadeOpacityToBackground.
        /// </summary>
        protected virtual void HandleFadeOpacityChanged()
        {
            Opacity = FadeOpacity;
        }

        protected void ApplyFadeOpacityToBackground()
        {
            // Applies the fade value to the background brush rather than the panel.
            Presentation.SetBrushOpacity(Background, FadeOpacity);
        }

        private void Player_Stopping(object? sender, StopEventArgs e)
        {
            if (IsDisposed) return;

            HandlePlayerStopping(e);
        }

        /// <summary>
        /// The default raises Stopped. Because RaiseStopped is private, an override that skips the
        /// base call means Stopped never fires. Player_Stopping does not await the returned task.
        /// </summary>
        protected virtual Task HandlePlayerStopping(StopEventArgs e)
        {
            RaiseStopped(e);
            return Task.CompletedTask;
        }

        private void Player_UnableToPlay(object? sender, UnableToPlayEventArgs e)
        {
            if (IsDisposed) return;

            HandlePlayerUnableToPlay(e);
        }

        protected virtual void HandlePlayerUnableToPlay(UnableToPlayEventArgs e)
        {
        }


        #endregion

        #region Event Handling for Common PlayerView Items

        private void Player_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            HandlePlayerPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// By the INotifyPropertyChanged convention, a null or empty name means all properties
        /// changed.
        /// </summary>
        protected virtual Task HandlePlayerPropertyChanged(string? propertyName)
        {
            return Task.CompletedTask;
        }

        private void Context_ResourcesChanged(object? sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            // Context events can arrive on any thread. Off the UI thread the handler is queued
            // through the dispatcher; on it, the handler runs inline.
            if (!CheckAccess())
                Dispatcher.BeginInvoke(HandleResourcesChanged);
            else
                HandleResourcesChanged();
        }

        protected virtual void HandleResourcesChanged()
        {
        }

        private void Context_RuntimeVariableSet(object? sender, VariableSetEventArgs e)
        {
            if (IsDisposed)
                return;

            if (!CheckAccess())
                Dispatcher.BeginInvoke(new Action<VariableSetEventArgs>(HandleRuntimeVariableSet), e);
            else
                HandleRuntimeVariableSet(e);
        }

        /// <summary>
        /// Overrides should call the base method, or language changes stop reaching
        /// HandleLanguageChanged.
        /// </summary>
        protected virtual void HandleRuntimeVariableSet(VariableSetEventArgs e)
        {
            if (e.IsName(Channel.SystemVariableNameLanguage))
            {
                HandleLanguageChanged(e.NewValue);
            }
        }

        private void Context_CloudLabelsChanged(object? sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            if (!CheckAccess())
                Dispatcher.BeginInvoke(HandleCloudLabelsChanged);
            else
                HandleCloudLabelsChanged();
        }

        protected virtual void HandleCloudLabelsChanged()
        {
        }

        protected virtual void HandleLanguageChanged(string? newLanguage)
        {
        }

        #endregion

        #region Synchronized Event Handling

        /// <summary>
        /// The other region's content view that plays the synchronized content. SetSynchronizedView
        /// is its only writer, apart from Dispose.
        /// </summary>
        private ContentPlayerView? SynchronizedView { get; set; }

        /// <summary>
        /// This function acts as a notification/sync point with other regions - telling them that we are going to start
        /// playing new generated content and would like their approval before we actually do. This call allows [Context]
        /// to traverse UI from the same template searching for [content]. If found, no waiting will occur, therefore no
        /// Shutdown event will be sent. If not found within the given template, each RegionPlayer listening for it will
        /// results in the shutdown event being sent.
        /// </summary>
        protected void SynchronizeWith(Content? c)
        {
            if (IsDisposed)
                return;

            // Throws when called off the UI thread. The region views and their event lists are
            // touched only there.
            VerifyAccess();

            _synchronizedContent = c;

            // Sets property [SynchronizedView] to null, and if [SynchronizedView] is currently being used, then
            // unhooks the event and tells the [RegionView] to re-render using [common] (in actuality [this] currently)
            SetSynchronizedView(null);

            if (_synchronizedContent == null)
                return;

            // Every region view of the template that hosts this region, including this region's
            // own view, which the loops skip.
            var views = TemplatePlayerView.GetTemplateView(RegionView).RegionViews;

            var foundInCurrentView = false;

            // If multiple regions have the [content] then they just share the one, therefore no one in this template is
            // blocked playing the desired [content].
            foreach (var view in views)
            {
                if (view == RegionView)
                    continue;

                CheckForSynchronizedContent(view);

                // Stops at the first match, so at most one other view is synchronized even when
                // several regions play the content.
                if (SynchronizedView != null)
                {
                    foundInCurrentView = true;
                    break;
                }
            }

            // Drops the hooks from any earlier call. This runs after the search, so a match found
            // now leaves no hooks, and a failed search re-hooks in the loop below.
            UnhookRegionPlayersForSynchronizedContent(true);

            if (!foundInCurrentView)
            {
                // With no match, every other region player is watched. Example: regions A (this),
                // B and C, and content X not showing in B or C. A hooks B and C. When C starts X,
                // C's view becomes synchronized and both hooks are removed.
                _hookedRegionPlayerViews = new List<RegionPlayerView>();

                foreach (var view in views)
                {
                    if (view == RegionView)
                        continue;

                    view.Player.ContentPlayerChanged += HookedRegionPlayer_ContentPlayerChanged;
                    _hookedRegionPlayerViews.Add(view);
                }
            }
        }

        private void UnhookRegionPlayersForSynchronizedContent(bool disposing)
        {
            // Returns once disposed, which is why Dispose calls it before setting IsDisposed.
            if (IsDisposed)
            {
                return;
            }

            VerifyAccess();

            if (_hookedRegionPlayerViews != null)
            {
                // With disposing false the list is dropped without detaching handlers. Every call
                // here passes true.
                if (disposing)
                {
                    foreach (var view in _hookedRegionPlayerViews)
                    {
                        view.Player.ContentPlayerChanged -= HookedRegionPlayer_ContentPlayerChanged;
                    }
                }

                _hookedRegionPlayerViews = null;
            }
        }

        // See comments in function [SynchronizeWith].
        // This is called from all region players in the template except the one we are about to start.
        private void HookedRegionPlayer_ContentPlayerChanged(object? sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            VerifyAccess();

            var regionPlayer = (RegionPlayer)sender!;

            // Finds the hooked view whose player raised the event. The list is assumed non-null
            // while these handlers are attached.
            var view = _hookedRegionPlayerViews!.FirstOrDefault(x => x.Player == regionPlayer);

            if (view == null)
            {
                Logging.Logger?.Warn("Couldn't find hooked view for region player that raised ContentChanged event.");
            }
            else
            {
                CheckForSynchronizedContent(view);
            }

            // A match ends the search, so all region-player hooks are removed at once.
            if (SynchronizedView != null)
            {
                UnhookRegionPlayersForSynchronizedContent(true);
            }
        }

        /// <summary>
        /// Only detaches from the synchronized view's region player and leaves SynchronizedView
        /// set. SetSynchronizedView assigns the new value right after calling it.
        /// </summary>
        private void UnhookSynchronizedContentPlayer(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            VerifyAccess();

            if (SynchronizedView != null)
            {
                if (disposing)
                {
                    SynchronizedView.HostRegionPlayer.ContentPlayerChanged -= SynchronizedRegionPlayer_ContentPlayerChanged;
                }
            }
        }

        private void CheckForSynchronizedContent(RegionPlayerView regionView)
        {
            if (IsDisposed)
                return;

            // A region with no content view has nothing to compare and is passed over.
            var view = regionView.ContentView;

            if (view != null && view.Player.Content == _synchronizedContent)
            {
                SetSynchronizedView(view);
            }
        }

        private void SetSynchronizedView(ContentPlayerView? view)
        {
            if (IsDisposed)
            {
                return;
            }

            VerifyAccess();

            // Reassigning the same view would subscribe its region player a second time, so this
            // returns early.
            if (SynchronizedView == view)
                return;

            // Order: detach from the old view, notify with the old view, assign, attach to the new
            // view, notify with the new view. Overrides of the Changing hook still see the old
            // view in SynchronizedView.
            UnhookSynchronizedContentPlayer(true);
            HandleSynchronizedViewChanging(SynchronizedView);

            SynchronizedView = view;

            if (SynchronizedView != null)
            {
                SynchronizedView.HostRegionPlayer.ContentPlayerChanged += SynchronizedRegionPlayer_ContentPlayerChanged;
            }

            HandleSynchronizedViewChanged(view);
        }

        // When our sync'ed player changes, we will call SynchronizeWith again. This will not
        // only re-evaluate whether we synchronized with the correct content, but also hook handlers back up to
        // all the currently playing players.
        private void SynchronizedRegionPlayer_ContentPlayerChanged(object? sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            VerifyAccess();

            ((RegionPlayer)sender!).ContentPlayerChanged -= SynchronizedRegionPlayer_ContentPlayerChanged;
            // Re-running SynchronizeWith clears the pairing, then either pairs with a view still
            // playing the content or hooks all the other region players again.
            SynchronizeWith(_synchronizedContent);
        }

        internal LiveDataPlayerView? AssociatedLiveDataPlayerView()
        {
            VerifyAccess();

            // Null unless the synchronized view is a live-data view.
            return SynchronizedView as LiveDataPlayerView;
        }

        protected virtual void HandleSynchronizedViewChanging(ContentPlayerView? view)
        {
        }

        protected virtual void HandleSynchronizedViewChanged(ContentPlayerView? view)
        {
        }

        #endregion

        public virtual GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
        {
            if (! IsDisposed)
            {
                // Registers a hit-test response built from the player's interaction trigger
                // events. Both paths return None, leaving gesture control to other handlers.
                info.RegisterResponse(this, GestureUtils.HitTestTriggerEvents(Player.InteractionTriggers.Select(trigger => trigger.Event)));
            }

            return GestureStartedResult.None;
        }

        public virtual GestureProgressResult HandleGestureProgress(
            GestureProgressEventArgs e)
        {
            return GestureProgressResult.None;
        }

        public virtual void HandleGestureCanceled(
            GestureCanceledEventArgs e)
        {
        }

        public virtual void HandleGestureCompleted(
            GestureCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // A gesture already taken by another view is left alone, so its behaviors run only
            // once.
            if (e.Handled)
                return;

            // Only triggers that match the completed gesture run their behaviors, in the order
            // FindMatchingTriggers returns them.
            var matches = e.FindMatchingTriggers(Player.Triggers);

            if (matches.Any())
            {
                PerformInteractivityBehaviors(matches.Select(trigger => trigger.Behavior), e);
            }
        }

        protected void PerformInteractivityBehaviors(
            IEnumerable<InteractiveClickBehavior> behaviors,
            GestureCompletedEventArgs e)
        {
            // Uses the player's own live-data container. The three-argument overload lets callers
            // pass a different one.
            PerformInteractivityBehaviors(behaviors, e, Player.Container);
        }

        protected void PerformInteractivityBehaviors(
            IEnumerable<InteractiveClickBehavior> behaviors,
            GestureCompletedEventArgs e,
            LiveDataContainer container)
        {
            // Ownership is taken before any behavior runs, so the event is marked handled even if
            // a behavior disposes this view.
            TakeOwnershipOfInteractivityEvent(e);

            var i = 1;
            var count = behaviors.Count();
            // A local copy of the player is kept because Dispose sets Player to null, and a
            // behavior can dispose this view during the loop.
            var player = Player;

            foreach (var behavior in behaviors)
            {
                player.PerformInteractivityBehavior(behavior, container);

                // Example: with 3 behaviors, if the view is disposed after the first, i is 1 and
                // less than 3, so the log reports 2 skipped and the loop ends. Disposal after the
                // last behavior gives i equal to count and logs nothing.
                if (IsDisposed && i < count)
                {
                    Logging.Logger?.WarnFormat(
                        "Current view for ({0}) has been disposed - remaining {1} behaviors will not execute.",
                        player.Content,
                        count - i);

                    break;
                }

                i++;
            }
        }

        // This is a separate function to allow subclasses to gather additional information
        // (like more current values of the player for example) depending on their state
        // before sending the information out to the system.
        internal virtual void TakeOwnershipOfInteractivityEvent(GestureCompletedEventArgs e)
        {
            // Marks the gesture handled and stamps it with this content's name, unique id and,
            // when present, the region name. Interaction is assumed non-null here.
            e.Handled = true;
            var player = Player;
            if (player != null)
            {
                e.Interaction!.ContentName = player.Content.Name;
                e.Interaction.Guid = player.Content.UniqueId;

                var region = player.HostRegionPlayer.ScheduledRegion.Region;
                if (region != null)
                {
                    e.Interaction.RegionName = region.Name;
                }
            }
        }

        internal ImageSource? ImageSourceFromFileOrResource(string name)
        {
            return ImageSourceFromFileOrResource(name, name);
        }

        internal ImageSource? ImageSourceFromFileOrResource(string fileName, string resourcePath)
        {
            var context = Player?.Context;
            // A blank name skips the file lookup. DynamicUrlUtil resolves the name against the
            // player's context as a file, not a directory.
            var filePath = string.IsNullOrWhiteSpace(fileName)
                               ? null
                               : DynamicUrlUtil.FindFileOrDirectory(
                                   fileName,
                                   context,
                                   forFile: true,
                                   forDirectory: false);

            ImageSource? source = null;

            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    var bi = new System.Windows.Media.Imaging.BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(filePath);
                    // OnLoad decodes the whole image during EndInit, so the file is read up front
                    // rather than on first render.
                    bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    source = bi;
                }
                catch (Exception ex)
                {
                    // A load failure is logged and falls through to the built-in resource instead
                    // of propagating.
                    Logging.Logger?.Error(
                        $"Failed to load image resource at \"{filePath}\". Using built-in resource instead.",
                        ex);
                }
            }

            // If nothing was found on Disk (including a fallback), load the image from the resource
            return source ?? ImageSourceFromResource(resourcePath);
        }

        internal static System.Windows.Media.Imaging.BitmapImage ImageSourceFromResource(string path)
        {
            System.Windows.Media.Imaging.BitmapImage source = new();

            source.BeginInit();
            source.UriSource = new Uri($"pack://application:,,,/ZalvaTro.PlayerViewWpf;component/Resources/{path}");
            source.EndInit();
            return source;
        }

        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static ContentPlayerView? GetContentView(FrameworkElement obj)
        {
            // Casts the stored value. Elements without the property return null.
            return (ContentPlayerView)obj.GetValue(ContentViewProperty);
        }

        private static void SetContentView(DependencyObject obj, ContentPlayerView? value)
        {
            obj.SetValue(ContentViewProperty, value);
        }

        /// <summary>
        /// Most handlers and sync helpers return early when this is set. Dispose sets it after its
        /// cleanup.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        ~ContentPlayerView()
        {
            // The finalizer path skips unsubscribing and UI-thread work, but still resets state
            // and raises Disposed.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            // These calls must run before IsDisposed is set, because the unhook helpers return
            // early once it is true. Their VerifyAccess also ties Dispose(true) to the UI thread.
            if (disposing)
            {
                _opacityProperty.Changed -= OpacityProperty_Changed;
                Player.PropertyChanged -= Player_PropertyChanged;
                Player.Pausing -= Player_Pausing;
                Player.Starting -= Player_Starting;
                Player.AfterStart -= Player_AfterStart;
                Player.TransitioningOut -= Player_TransitioningOut;
                Player.Stopping -= Player_Stopping;
                Player.UnableToPlay -= Player_UnableToPlay;
                Player.PrintRequested -= Player_PrintRequested;
                Player.PerformerExecute -= Player_PerformerExecute;

                if (Player.Context != null)
                {
                    Player.Context.ResourcesChanged -= Context_ResourcesChanged;
                    Player.Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
                    Player.Context.CloudLabelsChanged -= Context_CloudLabelsChanged;
                }

                UnhookRegionPlayersForSynchronizedContent(true);
                UnhookSynchronizedContentPlayer(true);
                DisposePopupListView();

                // Clean up the View. Since PlayerView.Dispose is called first, [this] will already be location = null - the below call doesn't do much.
                TemplatePlayerView.SetTemplateView(this, null);
            }

            // Logs before Player is nulled. The guard reports NULL if Player is already null.
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger?.DebugFormat(
                    "Dispose for {0} {1}",
                    GetType().Name,
                    Player != null ? Player.Content.Name : "NULL");
            }

            IsDisposed = true;
            // The player outlives the view, which is why every handler on it is detached above.
            Player = null!; // ContentPlayers can be reused, PlayerView's can't
            PropertyChanged = null;
            _whenStoppedUtc = null;
            SynchronizedView = null;
            _synchronizedContent = null;
            
            // Disposed fires once, then the list is cleared so subscribers are released.
            OnDisposed(EventArgs.Empty);
            Disposed = null;
        }

        public event EventHandler? Disposed;

        private void OnDisposed(EventArgs e)
        {
            var handler = Disposed;
            handler?.Invoke(this, e);
        }

        protected void InvokePropertyChanged(string? propertyName)
        {
            // Raises PropertyChanged on the UI thread only, queuing the call when invoked from
            // another thread.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<string?>(InvokePropertyChanged),
                    propertyName);
            }
            else
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Explicit host members expose the panel's children and screen-coordinate conversion to
        /// the player-view host contract.
        /// </summary>
        UIElementCollection IPlayerViewHost.Children => Children;

        Point IPlayerViewHost.PointToScreen(Point point)
        {
            return PointToScreen(point);
        }
    }
}
