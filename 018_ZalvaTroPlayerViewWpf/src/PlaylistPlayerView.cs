/*
 * Hosts the visual side of a playlist player as a WPF transition panel. It listens to the
 * PlaylistPlayer: when its TemplatePlayer or AppPlayer changes, it builds a matching
 * TemplatePlayerView or AppPlayerView, keeps the view being replaced as the "previous" one, and
 * disposes the players of the pair before that. When a child is played it runs a fade or a panel
 * transition from the previous view to the current one, then disposes the previous players and
 * removes its helper panels. It also builds region content views by matching each content player's
 * type, hides tickers during a screen flush, routes gestures, and exposes itself to descendants
 * through an inherited attached property.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Apps;
using ZalvaTro.PlayerViewWpf.Charts;
using ZalvaTro.PlayerViewWpf.Clock;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.PlayerViewWpf.Images;
using ZalvaTro.PlayerViewWpf.LiveData;
using ZalvaTro.PlayerViewWpf.Office;
using ZalvaTro.PlayerViewWpf.Pdf;
using ZalvaTro.PlayerViewWpf.Progressive;
using ZalvaTro.PlayerViewWpf.Rss;
using ZalvaTro.PlayerViewWpf.ScreenFlush;
using ZalvaTro.PlayerViewWpf.Text;
using ZalvaTro.PlayerViewWpf.TV;
using ZalvaTro.PlayerViewWpf.Video;
using ZalvaTro.PlayerViewWpf.Weather;
using ZalvaTro.PlayerViewWpf.Wayfinding;
using ZalvaTro.PlayerViewWpf.WebMaps;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.PlayerCache;
using ZalvaTro.PlayerViewWpf.Browser;
using Signage.Apps;
using Signage.Browser;
using Signage.Charts;
using Signage.Clock;
using Signage.Contents;
using Signage.Flash;
using Signage.Image;
using Signage.LiveData;
using Signage.Office;
using Signage.Pdf;
using Signage.Playlists;
using Signage.Progressive;
using Signage.Rss;
using Signage.ScreenFlush;
using Signage.Templates;
using Signage.Text;
using Signage.TV;
using Signage.Video;
using Signage.Weather;
using Signage.Wayfinding;
using Signage.WebMaps;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf
{
    /// <summary>
    /// Panel holding at most one current template or app view, plus the previous pair kept alive
    /// until a transition between them finishes.
    /// </summary>
    public class PlaylistPlayerView :
        TransitionPanel,
        IContentPlayerViewCreator,
        IPlaylistPlayerView,
        IDisposable
    {
        /// <summary>
        /// Attached property whose value flows down the element tree, so any descendant can find
        /// its enclosing PlaylistPlayerView.
        /// </summary>
        public static readonly DependencyProperty PlaylistPlayerViewProperty;

        private readonly PlaylistPlayer _playlistPlayer;
        private AppPlayerView _appPlayerView;
        private TemplatePlayerView _templatePlayerView;
        /// <summary>
        /// The previous views stay as children after a replacement so a transition can run from
        /// them; their players are disposed once the transition completes or the next replacement
        /// happens.
        /// </summary>
        private AppPlayerView _prevAppPlayerView;
        private TemplatePlayerView _prevTemplatePlayerView;
        private FrameworkElement _dummyPanel;
        /// <summary>
        /// Label sized to this panel, used as the target of an out-transition; it stays until an
        /// in-transition completes or a child plays without a transition.
        /// </summary>
        private FrameworkElement _outPanel;
        /// <summary>
        /// Exists only while a screen flush runs; its FlushCompleted event turns tickers back on.
        /// </summary>
        private ScreenFlushPlayerView _screenFlushPlayerView;

        static PlaylistPlayerView()
        {
            // Inherits makes descendants report this value unless they set their own; the default
            // is null.
            PlaylistPlayerViewProperty = DependencyProperty.RegisterAttached(nameof(PlaylistPlayerView), typeof (PlaylistPlayerView), typeof (FrameworkElement), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        }

        public PlaylistPlayerView(PlaylistPlayer playlistPlayer)
        {
            // Setting the inherited property on itself is what lets every child element resolve
            // this view through GetPlaylistPlayerView.
            PlaylistPlayerView.SetPlaylistPlayerView(this, this);
            // Required for the ManipulationStarted events that OnManipulationStarted uses for
            // gestures.
            IsManipulationEnabled = true;
            _playlistPlayer = playlistPlayer ?? throw new ArgumentNullException(nameof(playlistPlayer));
            _playlistPlayer.PropertyChanged += PlaylistPlayer_PropertyChanged;
            _playlistPlayer.TemplatePlayed += PlaylistPlayer_ChildPlayed;
            _playlistPlayer.AppPlayed += PlaylistPlayer_ChildPlayed;
            _playlistPlayer.ScreenFlushRequested += PlaylistPlayer_ScreenFlushRequested;
            _playlistPlayer.RedrawBackgroundColor += PlaylistPlayer_RedrawBackgroundColor;
            // Sizes the panel from whatever player is already active before any child view exists.
            UpdateSize();
            ShowTickers = true;
        }

        /// <summary>
        /// Takes the size from the template player's runtime properties first. For an app player it
        /// uses the original size of its nested playlist's template. If neither applies, the size
        /// is left unchanged.
        /// </summary>
        private void UpdateSize()
        {
            TemplatePlayer tp = _playlistPlayer.TemplatePlayer;
            if (tp is not null)
            {
                Width = tp.RuntimeProperties.Width;
                Height = tp.RuntimeProperties.Height;
                return;
            }

            AppPlayer ap = _playlistPlayer.AppPlayer;
            if (ap is not null)
            {
                // An app player whose nested playlist has no template yet leaves the size as it
                // was; the BeforeStart hook in HandleAppPlayerChanged calls this again once the
                // nested template plays.
                if (ap.PlaylistPlayer?.TemplatePlayer is not null)
                {
                    Width = ap.PlaylistPlayer.TemplatePlayer.OriginalWidth;
                    Height = ap.PlaylistPlayer.TemplatePlayer.OriginalHeight;
                    // The visual is redrawn only when the new size differs from the size last laid
                    // out.
                    if (ActualHeight != Height || ActualWidth != Width)
                    {
                        InvalidateVisual();
                    }
                }
            }
        }

        public PlaylistPlayer PlaylistPlayer
        {
            get => _playlistPlayer;
        }

        IPlaylistPlayer IPlaylistPlayerView.Player
        {
            get => PlaylistPlayer;
        }

        public IAnyPlayer AnyPlayer
        {
            get => PlaylistPlayer;
        }

        public AppPlayerView AppPlayerView
        {
            get => _appPlayerView;
        }

        public TemplatePlayerView TemplatePlayerView
        {
            get => _templatePlayerView;
        }

        ITemplatePlayerView IPlaylistPlayerView.TemplatePlayerView
        {
            get => TemplatePlayerView;
        }

        /// <summary>
        /// Only the TemplatePlayer and AppPlayer property changes matter here. Any other property
        /// name is ignored, and nothing is done once this view is disposed.
        /// </summary>
        private void PlaylistPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(PlaylistPlayer.TemplatePlayer):
                    HandleTemplatePlayerChanged();
                    break;
                case nameof(PlaylistPlayer.AppPlayer):
                    HandleAppPlayerChanged();
                    break;
            }
        }

        /// <summary>
        /// Replaces the current view with an AppPlayerView for the new app player, or with nothing
        /// when the app player became null. A template view and an app view are never current at
        /// the same time.
        /// </summary>
        private void HandleAppPlayerChanged()
        {
            if (_playlistPlayer.AppPlayer is not null)
            {
                // Once the app starts, a template played by its nested playlist resizes this
                // panel, because the nested template's size is only known then.
                _playlistPlayer.AppPlayer.BeforeStart += (_, _) =>
                {
                    if (_playlistPlayer.AppPlayer?.PlaylistPlayer is not null)
                    {
                        _playlistPlayer.AppPlayer.PlaylistPlayer.TemplatePlayed += (_, _) => UpdateSize();
                    }
                };
            }

            // Disposes the players of the views from two replacements ago before the current views
            // shift into the previous slots; otherwise those players would lose their last
            // reference here.
            _prevTemplatePlayerView?.Player.Dispose();
            _prevAppPlayerView?.Player.Dispose();
            _prevTemplatePlayerView = _templatePlayerView;
            _prevAppPlayerView = _appPlayerView;
            // An app player replaces any template view, so the template view moves to the previous
            // slot and the current slot is cleared.
            _templatePlayerView = null;
            if (_playlistPlayer.AppPlayer is not null)
            {
                _appPlayerView = new AppPlayerView(_playlistPlayer.AppPlayer, this);
                _appPlayerView.Disposed += AppPlayerView_Disposed;
                // The new view is added next to the previous one so both are children during the
                // transition.
                Children.Add(_appPlayerView);
            }
            else
            {
                _appPlayerView = null;
            }

            // AppPlayerViewChanged is always raised. TemplatePlayerViewChanged is raised only when
            // a template view was just displaced, since only then did TemplatePlayerView change
            // from non-null to null.
            OnAppPlayerViewChanged(EventArgs.Empty);
            if (_prevTemplatePlayerView is not null)
            {
                OnTemplatePlayerViewChanged(EventArgs.Empty);
            }

            UpdateSize();
        }

        /// <summary>
        /// Mirror of HandleAppPlayerChanged for templates. It also sets the panel background from
        /// the template's PlayerBackColor and wires the new view's transfer, transition-out, size
        /// and disposal events.
        /// </summary>
        private void HandleTemplatePlayerChanged()
        {
            _prevTemplatePlayerView?.Player.Dispose();
            _prevAppPlayerView?.Player.Dispose();
            _prevTemplatePlayerView = _templatePlayerView;
            _prevAppPlayerView = _appPlayerView;
            _appPlayerView = null;
            Brush backgroundBrush = null;
            if (_playlistPlayer.TemplatePlayer is not null)
            {
                try
                {
                    // If the colour conversion or any step of the property chain throws, the error
                    // is logged and the background stays null; the view is still created.
                    backgroundBrush = new SolidColorBrush(ColorUtil.Convert(_playlistPlayer.TemplatePlayer.ScheduledTemplate.Template.PlayerBackColor));
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error creating background window.", ex);
                }

                _templatePlayerView = new TemplatePlayerView(_playlistPlayer.TemplatePlayer, this);
                _templatePlayerView.ContentPlayerViewTransferred += TemplatePlayerView_ContentPlayerViewTransferred;
                _templatePlayerView.TransitioningOut += TemplatePlayerView_TransitioningOut;
                _templatePlayerView.SizeChanged += TemplatePlayerView_SizeChanged;
                _templatePlayerView.Disposed += TemplatePlayerView_Disposed;
                Children.Add(_templatePlayerView);
            }
            else
            {
                _templatePlayerView = null;
            }

            // Assigned even when null, so a template without a usable colour, or no template at
            // all, clears the previous background.
            Background = backgroundBrush;
            OnTemplatePlayerViewChanged(EventArgs.Empty);
            if (_prevAppPlayerView is not null)
            {
                OnAppPlayerViewChanged(EventArgs.Empty);
            }

            UpdateSize();
        }

        private void TemplatePlayerView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        public event EventHandler TemplatePlayerViewChanged;

        protected virtual void OnTemplatePlayerViewChanged(EventArgs e)
        {
            TemplatePlayerViewChanged?.Invoke(this, e);
        }

        public event EventHandler AppPlayerViewChanged;

        protected virtual void OnAppPlayerViewChanged(EventArgs e)
        {
            AppPlayerViewChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Moves a content view handed off between players into the region of the current template
        /// view that belongs to the destination player.
        /// </summary>
        private void TemplatePlayerView_ContentPlayerViewTransferred(object sender, ContentPlayerViewTransferEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // If there is no current template view or no region for e.ToPlayer, the controller is
            // null and the hand-off is only logged.
            RegionPlayerViewController destRpvController = _templatePlayerView?.RegionControllerByPlayer(e.ToPlayer);
            if (destRpvController is null)
            {
                Logging.Logger.Error("Content player view \"" + e.ContentView?.ToString() + "\" was transferred to \"" + e.ToPlayer?.ToString() + "\", but there was no template player view to transfer to.");
                return;
            }

            destRpvController.RegionView.SetContentView(e.ContentView);
            // Clearing the args' ContentView marks the view as taken by the destination region.
            e.ContentView = null;
        }

        /// <summary>
        /// Returns false when there is no view at all, when a previous player is reported but no
        /// previous view exists, or when both previous views exist and neither holds prevPlayer. If
        /// only one previous view exists, the third check passes whatever player is reported.
        /// </summary>
        private bool VerifyTemplatePlayedSanity(IAnyPlayer prevPlayer)
        {
            if (_templatePlayerView is null &&
                _prevTemplatePlayerView is null &&
                _appPlayerView is null &&
                _prevAppPlayerView is null)
            {
                return false; // playlist player view is in invalid state
            }

            if (_prevTemplatePlayerView is null && _prevAppPlayerView is null && prevPlayer is not null)
            {
                Logging.Logger.Error("Received PrevPlayerRemoved event for \"" + prevPlayer + ",\" but it had no corresponding view.");
                return false;
            }

            // Both conditions must hold together; for example, with a previous template view whose
            // player matches and a previous app view whose player does not, the check passes.
            if (_prevTemplatePlayerView is not null && !ReferenceEquals(_prevTemplatePlayerView.Player, prevPlayer) &&
                _prevAppPlayerView is not null && !ReferenceEquals(_prevAppPlayerView.Player, prevPlayer))
            {
                Logging.Logger.Error("Received PrevPlayerRemoved event for \"" +
                             prevPlayer + "\"\"" +
                             " but player from the corresponding view \"" + _prevTemplatePlayerView + "\" didn't match.");
                return false;
            }

            return true; // all is well
        }

        /// <summary>
        /// Runs for both TemplatePlayed and AppPlayed and starts the visual change from the
        /// previous view to the current one.
        /// </summary>
        private void PlaylistPlayer_ChildPlayed(object sender, FieldEventArgs<IAnyPlayer> e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (!VerifyTemplatePlayedSanity(e.Value))
            {
                return;
            }

            UpdateSize();
            bool inTransition = false;
            // A fade is checked only on the template view, since it fades the old and new template
            // views into each other instead of using the panel transition.
            TransitionData tData = _templatePlayerView?.Player.ComputeInTransitionData();
            if (tData is not null && tData.IsFade)
            {
                HandleTemplateFadeInTransition(tData);
                inTransition = true;
            }

            // Without a fade, any other in-transition data from the current template or app view
            // is run as a panel transition.
            if (!inTransition)
            {
                inTransition = HandleNonInternalInTransition();
            }

            if (inTransition)
            {
                // Clearing the reported previous player after a transition has started signals
                // that the previous player is kept until that transition completes.
                e.Value = null;
            }
            else
            {
                // With no in-transition, the out panel left by an earlier out-transition would
                // otherwise stay on screen, so it is removed right away.
                if (_outPanel is not null)
                {
                    Children.Remove(_outPanel);
                    _outPanel = null;
                }
            }
        }

        /// <summary>
        /// Read by ticker views to decide their visibility. It is false only between a screen flush
        /// request and its FlushCompleted.
        /// </summary>
        public bool ShowTickers { get; private set; }

        /// <summary>
        /// Hides tickers in the current template view and in the templates of nested apps for the
        /// length of the flush. The flush view gets no region view.
        /// </summary>
        private void PlaylistPlayer_ScreenFlushRequested(object sender, ScreenFlushRequestedEventArgs e)
        {
            ShowTickers = false;
            RefreshTickersInTemplatePlayerView(_templatePlayerView);
            _screenFlushPlayerView = new ScreenFlushPlayerView(e.Player, null);
            _screenFlushPlayerView.FlushCompleted += ScreenFlushPlayerView_FlushCompleted;
        }

        /// <summary>
        /// Unsubscribes from the view that raised the event, then shows the tickers again through
        /// the same walk of the tree.
        /// </summary>
        private void ScreenFlushPlayerView_FlushCompleted(object sender, EventArgs e)
        {
            ((ScreenFlushPlayerView)sender).FlushCompleted -= ScreenFlushPlayerView_FlushCompleted;
            ShowTickers = true;
            RefreshTickersInTemplatePlayerView(_templatePlayerView);
        }

        /// <summary>
        /// Walks a fixed nesting: Canvas children of the template view, RegionPlayerViewBorder
        /// children holding a RegionPlayerView, then that region's content views. Elements of any
        /// other shape are skipped, and a null view does nothing.
        /// </summary>
        private static void RefreshTickersInTemplatePlayerView(Panel templatePlayerView)
        {
            if (templatePlayerView is null)
            {
                return;
            }

            foreach (UIElement ce in templatePlayerView.Children)
            {
                if (ce is not Canvas c)
                {
                    continue;
                }

                foreach (UIElement re in c.Children)
                {
                    RegionPlayerView rpv = (re as RegionPlayerViewBorder)?.Child as RegionPlayerView;
                    if (rpv is null)
                    {
                        continue;
                    }

                    foreach (UIElement cpv in rpv.Children)
                    {
                        // Windowed tickers refresh their own visibility; an app view is searched
                        // for a Viewbox holding a nested PlaylistPlayerView.
                        if (cpv is WindowedScrollingTextPlayerView wstpv)
                        {
                            wstpv.SetTickerVisibility();
                        }
                        else if (cpv is AppPlayerView apv)
                        {
                            foreach (UIElement ape in apv.Children)
                            {
                                if ((ape as Viewbox)?.Child is not PlaylistPlayerView plpv)
                                {
                                    continue;
                                }

                                // Recurses into each nested template view, so tickers at any depth
                                // of app-in-template nesting are reached.
                                foreach (UIElement tpvChild in plpv.Children)
                                {
                                    if (tpvChild is TemplatePlayerView tpv)
                                    {
                                        RefreshTickersInTemplatePlayerView(tpv);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current template's PlayerBackColor. It replaces the background only when the
        /// current background is a SolidColorBrush of a different colour; a null background, for
        /// example after a failed conversion in HandleTemplatePlayerChanged, stays null.
        /// </summary>
        private void PlaylistPlayer_RedrawBackgroundColor(object sender, EventArgs e)
        {
            Color newColor = ColorUtil.Convert(_playlistPlayer.TemplatePlayer.ScheduledTemplate.Template.PlayerBackColor);
            if (Background is SolidColorBrush currentColor &&
                currentColor.Color != newColor)
            {
                Background = new SolidColorBrush(newColor);
            }
        }

        /// <summary>
        /// Saves the new and previous template views at start time in State, so the progress and
        /// completion handlers can tell whether the views were replaced mid-fade.
        /// </summary>
        private void HandleTemplateFadeInTransition(TransitionData transitionData)
        {
            var trans = new PlayerViewTransition
            {
                State = Tuple.Create(_templatePlayerView, _prevTemplatePlayerView)
            };
            trans.Complete += FadeIn_Complete;
            trans.Progress += FadeIn_Progress;
            // Starts now in UTC and runs for the template's in-transition duration.
            trans.StartIn(DateTime.UtcNow, transitionData.Duration);
        }

        /// <summary>
        /// Splits one progress value between the two views. For example, at 0.25 the old view
        /// receives 0.75 and the new view 0.25.
        /// </summary>
        private void FadeIn_Progress(object sender, FieldEventArgs<double> e)
        {
            if (IsDisposed)
            {
                return;
            }

            var trans = (PlayerViewTransition)sender;
            if (CheckFadeInState(trans, out TemplatePlayerView nTPV, out TemplatePlayerView oTPV))
            {
                oTPV?.HandlePlaylistFadeOutProgress(1 - e.Value);
                nTPV?.HandleFadeInProgress(e.Value);
            }
        }

        /// <summary>
        /// Returns true only if both views saved at fade start are still the current and previous
        /// template views. Otherwise it logs which one differs, and the caller leaves both views
        /// untouched.
        /// </summary>
        private bool CheckFadeInState(PlayerViewTransition fadeIn, out TemplatePlayerView newView, out TemplatePlayerView oldView)
        {
            var t = (Tuple<TemplatePlayerView, TemplatePlayerView>)fadeIn.State;
            newView = t.Item1;
            oldView = t.Item2;
            bool isNewViewMatched = ReferenceEquals(newView, _templatePlayerView);
            bool isOldViewMatched = ReferenceEquals(oldView, _prevTemplatePlayerView);
            if (isNewViewMatched && isOldViewMatched)
            {
                return true;
            }

            Logging.Logger.ErrorFormat("PlaylistPlayerView.CheckFadeInState failed. isNewViewMatched = {0}, isOldViewMatched = {1}", isNewViewMatched, isOldViewMatched);
            return false;
        }

        private void FadeIn_Complete(object sender, EventArgs e)
        {
            var trans = (PlayerViewTransition)sender;
            // Handlers are detached before the disposal check, so the transition releases this
            // view even when it has already been disposed.
            trans.Complete -= FadeIn_Complete;
            trans.Progress -= FadeIn_Progress;
            if (IsDisposed)
            {
                return;
            }

            if (CheckFadeInState(trans, out TemplatePlayerView nTPV, out TemplatePlayerView oTPV))
            {
                oTPV?.HandlePlaylistFadeOutComplete();
                nTPV?.HandleFadeInComplete();
                // Disposal of the previous players and panel cleanup is queued on the dispatcher,
                // so it runs after the fade-complete handlers of both views have returned.
                Dispatcher.BeginInvoke(new Action(HandleFadeInCompleteInvoked));
            }
        }

        private void HandleFadeInCompleteInvoked()
        {
            if (IsDisposed)
            {
                return;
            }

            // A fade does not go through OnTransitionCompleted, so the previous players are
            // disposed here instead.
            _prevTemplatePlayerView?.Player.Dispose();
            _prevAppPlayerView?.Player.Dispose();
            // Passing true also removes the out panel, as after any completed in-transition.
            HandleTransitionComplete(true);
        }

        /// <summary>
        /// Runs the base panel transition into the current template view, or the current app view
        /// if there is no template view. It returns false without a transition when neither view
        /// supplies in-transition data, and otherwise returns the result of TryPerformTransition.
        /// </summary>
        private bool HandleNonInternalInTransition()
        {
            TransitionData tData = null;
            FrameworkElement fElement = null;
            if (_templatePlayerView is not null)
            {
                tData = _templatePlayerView.Player.ComputeInTransitionData();
                fElement = _templatePlayerView;
            }
            else if (_appPlayerView is not null)
            {
                tData = _appPlayerView.Player.ComputeInTransitionData(out _);
                fElement = _appPlayerView;
            }

            if (tData == null)
            {
                return false;
            }

            // The outgoing element is the previous template view, else the previous app view; the
            // lambda below prefers the out panel when one exists.
            FrameworkElement previousElement = null;
            if (_prevTemplatePlayerView is not null)
            {
                previousElement = _prevTemplatePlayerView;
            }
            else if (_prevAppPlayerView is not null)
            {
                previousElement = _prevAppPlayerView;
            }

            return TryPerformTransition(tData, fElement ?? DummyPanel, () =>
            {
                // When a previous view exists but no out panel, the brush factory returns null; in
                // every other case it supplies a bitmap-cached brush.
                if (_prevTemplatePlayerView is not null || _prevAppPlayerView is not null)
                {
                    if (_outPanel is null)
                    {
                        return null;
                    }
                }

                return new BitmapCacheBrush
                {
                    BitmapCache = new BitmapCache()
                };
            }, () => _outPanel ?? previousElement ?? DummyPanel, true);
        }

        /// <summary>
        /// Runs the current view's out-transition from that view to the out panel. That panel then
        /// remains a child until the next in-transition completes.
        /// </summary>
        private void TemplatePlayerView_TransitioningOut(object sender, TemplatePlayerTransitionOutEventArgs e)
        {
            TransitionData tData = null;
            FrameworkElement element = null;
            if (_templatePlayerView is not null)
            {
                tData = _templatePlayerView.Player.ComputeOutTransitionData();
                element = _templatePlayerView;
            }
            else if (_appPlayerView is not null)
            {
                tData = _appPlayerView.Player.ComputeOutTransitionData(out _);
                element = _appPlayerView;
            }

            if (tData is null)
            {
                return;
            }

            // Reading OutPanel creates and adds the label if needed; false marks this as an
            // out-transition, which HandleTransitionComplete uses to keep the out panel.
            TryPerformTransition(tData, OutPanel, null, () => element, false);
        }

        /// <summary>
        /// Created on first read and tagged with the current template or app view through their
        /// attached properties. Each read after that returns the same Canvas until
        /// HandleTransitionComplete clears it.
        /// </summary>
        private FrameworkElement DummyPanel
        {
            get
            {
                if (_dummyPanel is null)
                {
                    _dummyPanel = new Canvas();
                    if (_templatePlayerView is not null)
                    {
                        TemplatePlayerView.SetTemplateView(_dummyPanel, _templatePlayerView);
                    }
                    else if (_appPlayerView is not null)
                    {
                        AppPlayerView.SetAppPlayerView(_dummyPanel, _appPlayerView);
                    }

                    Children.Add(_dummyPanel);
                }

                return _dummyPanel;
            }
        }

        /// <summary>
        /// Sized to the panel's laid-out size at creation; later size changes do not resize an
        /// existing out panel.
        /// </summary>
        private FrameworkElement OutPanel
        {
            get
            {
                if (_outPanel is null)
                {
                    _outPanel = new Label
                    {
                        Width = ActualWidth,
                        Height = ActualHeight
                    };

                    if (_templatePlayerView is not null)
                    {
                        TemplatePlayerView.SetTemplateView(_outPanel, _templatePlayerView);
                    }
                    else if (_appPlayerView is not null)
                    {
                        AppPlayerView.SetAppPlayerView(_outPanel, _appPlayerView);
                    }

                    Children.Add(_outPanel);
                }

                return _outPanel;
            }
        }

        /// <summary>
        /// Disposes the player of the view that was the outgoing side of the finished transition,
        /// but only if it is one of the previous views. It then cleans up the helper panels before
        /// letting the base class finish.
        /// </summary>
        protected override void OnTransitionCompleted(TransitionPanelTransitionEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            DependencyObject oldObject = e.OldObject;
            if (_prevTemplatePlayerView is not null && ReferenceEquals(oldObject, _prevTemplatePlayerView))
            {
                _prevTemplatePlayerView.Player.Dispose();
            }
            else if (_prevAppPlayerView is not null && ReferenceEquals(oldObject, _prevAppPlayerView))
            {
                _prevAppPlayerView.Player.Dispose();
            }

            HandleTransitionComplete(e.IsInTransition);
            base.OnTransitionCompleted(e);
        }

        private void HandleTransitionComplete(bool isInTransition)
        {
            // After an out-transition the out panel is the element just transitioned to, so it is
            // removed only when an in-transition completes.
            if (isInTransition && _outPanel is not null)
            {
                Children.Remove(_outPanel);
                _outPanel = null;
            }

            if (_dummyPanel is not null)
            {
                // The dummy panel may already be gone from Children, so removal is guarded; the
                // field is cleared either way so the next read creates a new one.
                if (Children.Contains(_dummyPanel))
                {
                    Children.Remove(_dummyPanel);
                }

                _dummyPanel = null;
            }
        }

        /// <summary>
        /// Computed on each read from the Viewbox scaling applied to this panel.
        /// </summary>
        public double ScaleFactor
        {
            get => Presentation.ViewboxScaleFactor(this);
        }

        /// <summary>
        /// Mouse and raw touch start gestures only when Windows touch cannot be used; otherwise
        /// OnManipulationStarted does, so one physical action starts one gesture.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!GestureUtils.CanUseWindowsTouch)
            {
                HandleGestureStarted(new GestureStartInfo(e));
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            if (!GestureUtils.CanUseWindowsTouch)
            {
                HandleGestureStarted(new GestureStartInfo(e));
            }

            base.OnTouchDown(e);
        }

        protected override void OnManipulationStarted(System.Windows.Input.ManipulationStartedEventArgs e)
        {
            if (GestureUtils.CanUseWindowsTouch)
            {
                HandleGestureStarted(new GestureStartInfo(e));
            }

            base.OnManipulationStarted(e);
        }

        public event EventHandler<FieldEventArgs<IGestureStartInfo>> PreviewGestureStarted;

        protected virtual void OnPreviewGestureStarted(FieldEventArgs<IGestureStartInfo> e)
        {
            PreviewGestureStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Lets listeners of PreviewGestureStarted see the gesture first, then passes it to a new
        /// GestureDispatcher for this panel. Nothing happens after disposal.
        /// </summary>
        public void HandleGestureStarted(IGestureStartInfo info)
        {
            if (IsDisposed)
            {
                return;
            }

            OnPreviewGestureStarted(new FieldEventArgs<IGestureStartInfo>(info));
            var gestureHandler = new GestureDispatcher(this);
            gestureHandler.HandleGestureStarted(info);
        }

        public bool InteractionLoggingEnabled { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer only marks the view disposed; players and event handlers are released only
        /// through Dispose().
        /// </summary>
        ~PlaylistPlayerView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: later calls return at the guard. IsDisposed is set before any release, so
        /// handlers raised during teardown return early.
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
                _playlistPlayer.PropertyChanged -= PlaylistPlayer_PropertyChanged;
                _playlistPlayer.TemplatePlayed -= PlaylistPlayer_ChildPlayed;
                _playlistPlayer.AppPlayed -= PlaylistPlayer_ChildPlayed;
                // Plugin disposal is delegated to the playlist player while its events are being
                // detached.
                _playlistPlayer.DisposePlugins();
                _playlistPlayer.RedrawBackgroundColor -= PlaylistPlayer_RedrawBackgroundColor;
                // Disposes the players of all four views, current and previous, that are still
                // held.
                _templatePlayerView?.Player.Dispose();
                _appPlayerView?.Player.Dispose();
                _prevTemplatePlayerView?.Player.Dispose();
                _prevAppPlayerView?.Player.Dispose();
            }
        }

        /// <summary>
        /// Detaches from a disposed app view, removes it from the panel if it is still there, and
        /// clears whichever slot, current or previous, still points to it.
        /// </summary>
        private void AppPlayerView_Disposed(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            var apv = (AppPlayerView)sender;
            apv.Disposed -= AppPlayerView_Disposed;
            if (Children.Contains(apv))
            {
                Children.Remove(apv);
            }

            if (ReferenceEquals(apv, _prevAppPlayerView))
            {
                _prevAppPlayerView = null;
            }

            if (ReferenceEquals(apv, _appPlayerView))
            {
                _appPlayerView = null;
            }
        }

        /// <summary>
        /// Same cleanup for a template view; all four subscriptions made in
        /// HandleTemplatePlayerChanged are removed.
        /// </summary>
        private void TemplatePlayerView_Disposed(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            var tmpView = (TemplatePlayerView)sender;
            tmpView.TransitioningOut -= TemplatePlayerView_TransitioningOut;
            tmpView.ContentPlayerViewTransferred -= TemplatePlayerView_ContentPlayerViewTransferred;
            tmpView.SizeChanged -= TemplatePlayerView_SizeChanged;
            tmpView.Disposed -= TemplatePlayerView_Disposed;
            if (Children.Contains(tmpView))
            {
                Children.Remove(tmpView);
            }

            if (ReferenceEquals(tmpView, _prevTemplatePlayerView))
            {
                _prevTemplatePlayerView = null;
            }

            if (ReferenceEquals(tmpView, _templatePlayerView))
            {
                _templatePlayerView = null;
            }
        }

        /// <summary>
        /// Builds the content view for a region's active content player. Cases are tested top to
        /// bottom and the first match wins, so ITextTicker is checked before TextPlayer. A null
        /// player gives null with a warning; an unsupported or unknown type throws
        /// ArgumentException.
        /// </summary>
        public ContentPlayerView CreatePlayerView(RegionPlayerView regionView)
        {
            if (regionView is null)
            {
                throw new ArgumentNullException(nameof(regionView));
            }

            ContentPlayer contentPlayer = regionView.Player.ActiveContentPlayer;
            ContentPlayerView contentView;
            switch (contentPlayer)
            {
                //
                // Text
                //
                case ITextTicker _:
                    {
                        // Note: Below the scenes with ticker regions, we're using the player/views that external sigange
                        // app was using.
                        if (regionView.Player.ScheduledRegion.Region.PlayAsSeparateProcess && !_playlistPlayer.IsPreviewing)
                        {
                            // The windowed ticker is used only for regions set to play as a
                            // separate process and only outside preview; preview always uses the
                            // in-process ScrollingTextPlayerView.
                            contentView = new WindowedScrollingTextPlayerView(contentPlayer, regionView);
                        }
                        else
                        {
                            contentView = new ScrollingTextPlayerView(contentPlayer, regionView);
                        }

                        break;
                    }
                //
                // Digital Clock
                //
                case DigitalClockPlayer digitalClockPlayer:
                    {
                        contentView = new DigitalClockPlayerView(digitalClockPlayer, regionView);
                        break;
                    }
                //
                // Live Data
                //
                case LiveDataPlayer liveDataPlayer:
                    {
                        // Only the free-form event list layout is accepted; any other layout type
                        // throws.
                        if (!(liveDataPlayer.TypedContent.Layout is FreeFormEventListLayout))
                        {
                            throw new ArgumentException("Layout of type " + liveDataPlayer.TypedContent.Layout.GetType().Name + " is no longer supported.");
                        }

                        contentView = new LiveDataPlayerView(liveDataPlayer, regionView);
                        break;
                    }
                //
                // Office File
                //
                case MicrosoftOfficePlayer officePlayer when officePlayer.IsContentXps:
                    {
                        contentView = new XpsDocumentView(officePlayer, regionView);
                        break;
                    }
                //
                // Power Point Stream (presenter mode)
                //
                case PowerPointSssPlayer sssPlayer:
                    {
                        contentView = new PowerPointPlayerSssView(sssPlayer, regionView);
                        break;
                    }
                //
                // Screen Flush
                //
                case ScreenFlushPlayer player:
                    {
                        contentView = new ScreenFlushPlayerView(player, regionView);
                        break;
                    }
                // Flash content always throws instead of producing a view.
                case FlashPlayer:
                    {
                        throw new ArgumentException($"Cannot create content player view. Unsupported content player type: \"{contentPlayer.GetType()}\".");
                    }
                //
                // Video
                //
                case VideoPlayer videoPlayer:
                    {
                        contentView = CreateVideoPlayerView(videoPlayer, regionView);
                        break;
                    }
                //
                // Text
                //
                case TextPlayer textPlayer:
                    {
                        contentView = new TextPlayerView(textPlayer, regionView);
                        break;
                    }
                case AppPlayer appPlayer:
                    {
                        contentView = new AppPlayerView(appPlayer, regionView);
                        break;
                    }
                //
                // Syndicated
                //
                case SyndicatedPlayer syndicatedPlayer:
                    {
                        contentView = new SyndicatedPlayerView(syndicatedPlayer, regionView);
                        break;
                    }
                case ImagePlayer imagePlayer:
                    {
                        contentView = new ImagePlayerView(imagePlayer, regionView);
                        break;
                    }
                case PdfPlayer pdfPlayer:
                    {
                        contentView = new PdfPlayerView(pdfPlayer, regionView);
                        break;
                    }
                //
                // Weather
                //
                case WeatherPlayer weatherPlayer:
                    {
                        contentView = new WeatherPlayerView(weatherPlayer, regionView);
                        break;
                    }
                case OdometerPlayer odometerPlayer:
                    {
                        contentView = new SlotTopperPlayerView(odometerPlayer, regionView);
                        break;
                    }
                //
                // TV
                //
                case TvPlayer tvPlayer:
                    {
                        // Every tuner type, listed or not, gets a HauppaugePlayerView with the
                        // preview flag.
                        contentView = tvPlayer.TypedContent.TunerType switch
                        {
                            TvContent.TunerTypeEnum.Hcw => new HauppaugePlayerView(tvPlayer, regionView, _playlistPlayer.IsPreviewing),
                            TvContent.TunerTypeEnum.CustomResolution => new HauppaugePlayerView(tvPlayer, regionView, _playlistPlayer.IsPreviewing),
                            TvContent.TunerTypeEnum.Factory => new HauppaugePlayerView(tvPlayer, regionView, _playlistPlayer.IsPreviewing),
                            TvContent.TunerTypeEnum.Conexant => new HauppaugePlayerView(tvPlayer, regionView, _playlistPlayer.IsPreviewing),
                            _ => new HauppaugePlayerView(tvPlayer, regionView, _playlistPlayer.IsPreviewing)
                        };

                        break;
                    }
                case ChartPlayer chartPlayer:
                    {
                        contentView = new ChartPlayerView(chartPlayer, regionView);
                        break;
                    }
                case HtmlPlayer htmlPlayer:
                    {
                        contentView = new HtmlPlayerView(htmlPlayer, regionView);
                        break;
                    }
                // Word and Excel players share the same Office view type.
                case MicrosoftWordPlayer wordPlayer:
                    {
                        contentView = new MicrosoftOfficePlayerOvView(wordPlayer, regionView);
                        break;
                    }
                case ExcelPlayer excelPlayer:
                    {
                        contentView = new MicrosoftOfficePlayerOvView(excelPlayer, regionView);
                        break;
                    }
                case MapPlayer mapPlayer:
                    {
                        contentView = new MapPlayerView(mapPlayer, regionView);
                        break;
                    }
                case WebMapsPlayer mapPlayer:
                    {
                        contentView = new WebMapsPlayerView(mapPlayer, regionView);
                        break;
                    }
                default:
                    {
                        // A null player is the only unmatched case that does not throw.
                        if (contentPlayer is null)
                        {
                            Logging.Logger.Warn("Active content player was null for region \"" + regionView.Player.ScheduledRegion.Region.Name + "\". No view was created");
                            contentView = null;
                        }
                        else
                        {
                            throw new ArgumentException("Cannot create content player view. Unknown content player type: \"" + contentPlayer.GetType() + "\".");
                        }

                        break;
                    }
            }

            return contentView;
        }

        /// <summary>
        /// Chooses the video view by the player's type: VLC, a COM server view that also receives
        /// the preview flag, or the default VideoPlayerView for every other value.
        /// </summary>
        private ContentPlayerView CreateVideoPlayerView(VideoPlayer vp, RegionPlayerView regionView)
        {
            ContentPlayerView result;
            switch (vp.PlayerType)
            {
                case VideoPlayerType.Vlc:
                    {
                        result = new VlcPlayerView(vp, regionView);
                        break;
                    }
                case VideoPlayerType.ComServer:
                    {
                        result = new ComServerVideoPlayerView(vp, regionView, _playlistPlayer.IsPreviewing);
                        break;
                    }
                default:
                    {
                        result = new VideoPlayerView(vp, regionView);
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Returns the nearest enclosing PlaylistPlayerView through inheritance, or null when the
        /// element is not inside one.
        /// </summary>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static PlaylistPlayerView GetPlaylistPlayerView(FrameworkElement obj)
        {
            return (PlaylistPlayerView)obj.GetValue(PlaylistPlayerViewProperty);
        }

        /// <summary>
        /// Private, so only the constructor sets the value, on the view itself.
        /// </summary>
        private static void SetPlaylistPlayerView(FrameworkElement obj, PlaylistPlayerView value)
        {
            obj.SetValue(PlaylistPlayerViewProperty, value);
        }
    }
}
