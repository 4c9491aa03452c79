/*
 * Builds one live-data label element from a label view model, fills it with media, HTML or
 * formatted-text content, and pauses or resumes media as the label's surroundings change. The
 * constructor reads format-specific settings and binds layout properties, while Initialize creates
 * the first content. The BindTo methods subscribe to a band, a live-data view model and a page.
 * Each of their change notifications recomputes the label's Visibility and the IsMediaActive flag,
 * and that flag plays or pauses the media. Media Started, Ended and Failed events are re-raised
 * from the controller. Dispose unhooks every subscription and disposes the content, the label and
 * the label view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewWpf.Controls;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    /// <summary>
    /// The controller owns the Label it creates and also disposes the LabelViewModel handed to it,
    /// so callers must not keep using that view model after Dispose.
    /// </summary>
    internal class LiveDataLabelController
        : IDisposable
    {
        #region Creators
        /// <summary>
        /// A null labelViewModel throws, but band is stored unchecked. No content exists until
        /// Initialize runs, or until a Media change arrives for a Media label.
        /// </summary>
        public LiveDataLabelController(LabelViewModel labelViewModel, FrameworkElement band)
        {
            LabelViewModel = labelViewModel ?? throw new ArgumentNullException(nameof(labelViewModel));
            Band = band;
            Label = new LiveDataLabel();
            _borderController = new BorderComponentController(Label.Border);

            // Format is read once here. PlayWhenLoaded follows the converter's initial state only
            // for media, and HTML and text content always count as play-when-loaded.
            Format = LabelViewModel.Format;
            switch (Format)
            {
                case LiveDataLabelFormat.Media:
                {
                    ImageTextConverter converter = LabelViewModel.MediaConverter;

                    // Content is still null at this point, so the IsMuted and ScaleMode setters
                    // apply nothing yet. HandleContentChanged pushes both values onto each new
                    // media component.
                    IsMuted = converter.IsMuted;
                    PlayWhenLoaded = converter.InitialMediaState == ContentManager.DataModel.MediaState.Play;
                    ScaleMode = converter.ScaleMode;
                    break;
                }

                case LiveDataLabelFormat.Html:
                {
                    HtmlTextConverter converter = LabelViewModel.HtmlConverter;

                    PreferredBrowser = converter.PreferredBrowser;
                    PlayWhenLoaded = true;
                    break;
                }

                default:
                    PlayWhenLoaded = true;
                    break;
            }

            SetLabelBindings();
        }
        #endregion

        #region Initialization
        private readonly BorderComponentController _borderController;

        public LabelViewModel LabelViewModel { get; }
        public IPlayerContext Context => LabelViewModel.Context;
        public FrameworkElement Band { get; }
        public LiveDataLabel Label { get; }
        ElementComponent? Content => Label.Content;
        public LiveDataLabelFormat Format { get; set; }

        private void SetLabelBindings()
        {
            // Storing the controller on the element lets code that holds only the element find it
            // through GetLiveDataLabelController. Dispose clears this value again.
            LiveDataLabelController.SetLiveDataLabelController(Label, this);
            LabelViewModel.PropertyChanged += LabelViewModel_PropertyChanged;

            // Background is copied rather than bound, and LabelViewModel_PropertyChanged copies it
            // again on each Background notification.
            UpdateBackground();
            BindLabelProperty(FrameworkElement.WidthProperty, nameof(LabelViewModel.Width));
            BindLabelProperty(FrameworkElement.HeightProperty, nameof(LabelViewModel.Height));
            BindLabelProperty(Panel.ZIndexProperty, nameof(LabelViewModel.ZIndex));
            BindLabelProperty(Canvas.LeftProperty, nameof(LabelViewModel.Left));
            BindLabelProperty(Canvas.TopProperty, nameof(LabelViewModel.Top));
            UpdateTextFormatViewModel();
        }

        private void UpdateTextFormatViewModel()
        {
            // This runs again on every TextFormat change, so frame and effect bindings follow the
            // current format object. A format that is not WPF-specific skips those bindings, and
            // the border controller receives null.
            WpfTextFormatViewModel? textFormatViewModel = LabelViewModel.TextFormat as WpfTextFormatViewModel;
            if (textFormatViewModel is not null)
            {
                textFormatViewModel.SetFrameBindings(Label);
                textFormatViewModel.SetEffectDataBinding(Label);
            }
            _borderController.BindToTextFormatViewModel(textFormatViewModel);
        }

        /// <summary>
        /// None of the callers pass targetNullValue, so each binding gets
        /// DependencyProperty.UnsetValue, and a null source value gets no substitute.
        /// </summary>
        private void BindLabelProperty(DependencyProperty property, string propertyName, object targetNullValue = null)
        {
            Binding binding = new Binding
            {
                Source = LabelViewModel,
                Path = new PropertyPath(propertyName),
                TargetNullValue = targetNullValue ?? DependencyProperty.UnsetValue
            };
            BindingOperations.SetBinding(Label, property, binding);
        }

        private void LabelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This guard keeps a late notification from rebuilding content or rebinding a label
            // that is already disposed.
            if (IsDisposed)
                return;

            switch (e.PropertyName)
            {
                case nameof(WpfLabelViewModel.Background):
                    UpdateBackground();
                    break;

                case nameof(LabelViewModel.Media):
                    // Only Media-format labels rebuild their content when Media changes. Text and
                    // HTML content are not recreated here.
                    if (Format == LiveDataLabelFormat.Media)
                        RefreshContent();
                    break;

                case nameof(LabelViewModel.TextFormat):
                    UpdateTextFormatViewModel();
                    break;
            }
        }

        private void UpdateBackground()
        {
            // Only WpfLabelViewModel carries a brush. A null brush becomes Transparent, so an
            // earlier brush never lingers, and other view models leave Background untouched.
            if (LabelViewModel is WpfLabelViewModel labelViewModel)
                Label.Background = labelViewModel.Background ?? Brushes.Transparent;
        }

        /// <summary>
        /// This must run after construction to create the first content. Calling it again discards
        /// the current content and builds new content.
        /// </summary>
        public void Initialize()
        {
            RefreshContent();
        }

        private void RefreshContent()
        {
            // ClearContent has to run first because each Create method assigns _contentController.
            // In the reverse order, the newly created controller would be disposed and the new
            // component's events unhooked.
            ClearContent();
            Label.Content = CreateContent(Label);
            // This runs after the assignment because ApplyScaleMode, ApplyIsMuted, Play and Pause
            // all act on Label.Content.
            HandleContentChanged();
        }

        private ElementComponent? CreateContent(FrameworkElement owner)
        {
            // Any format other than Media or Html falls back to formatted text.
            return Format switch
            {
                LiveDataLabelFormat.Media => CreateMediaContent(owner),
                LiveDataLabelFormat.Html => CreateHtmlContent(),
                _ => CreateTextContent(),
            };
        }

        private ElementComponent CreateTextContent()
        {
            FormattedTextComponent component = new FormattedTextComponent();
            _contentController = new TextComponentController(component);
            _contentController.BindToLabelViewModel(LabelViewModel);
            return component;
        }

        private ElementComponent CreateHtmlContent()
        {
            HtmlComponent component;

            // Only BrowserKind.Edge selects ChromeHtmlComponent, and every other value uses
            // BuiltinHtmlComponent.
            if (PreferredBrowser == BrowserKind.Edge)
            {
                component = new ChromeHtmlComponent();
            }
            else
            {
                component = new BuiltinHtmlComponent();
            }

            _contentController = new HtmlComponentController(component);
            _contentController.BindToLabelViewModel(LabelViewModel);
            return component;
        }

        private void HandleContentChanged()
        {
            // Scale mode and mute are applied before Initialize. Playback starts only when the
            // label is both active and set to play when loaded. For example, a label in a hidden
            // band group has IsMediaActive false and is paused even if PlayWhenLoaded is true.
            if (Content is MediaComponent mediaComponent)
            {
                ApplyScaleMode();
                ApplyIsMuted();
                mediaComponent.Initialize();

                if (IsMediaActive && PlayWhenLoaded)
                {
                    Play();
                }
                else
                {
                    Pause();
                }
            }
        }

        /// <summary>
        /// Every message gets the same prefix, and nothing is formatted unless debug logging is
        /// enabled.
        /// </summary>
        private static void LogDebug(string message, params object[] parameters)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.DebugFormat("LDV LDLC " + message, parameters);
            }
        }

        /// <summary>
        /// This returns null when there is neither a media path nor an image source, or when
        /// creation throws. Exceptions are logged and reported through Failed instead of being
        /// rethrown, which leaves the label empty.
        /// </summary>
        private MediaComponent? CreateMediaContent(FrameworkElement owner)
        {
            MediaComponent? component = null;
            try
            {
                if (LabelViewModel.CanRetrieveMedia)
                {
                    LogDebug("CreateMediaContent {0}", LabelViewModel.FieldDataValue);
                }
                if (LabelViewModel.TryGetMediaPath(out string mediaPath))
                {
                    LogDebug("CreateMediaContent TryGetMediaPath {0}", mediaPath);
                    // The converter's preferred player is passed along, and MediaComponent decides
                    // between a video and an image sequence from the path.
                    component = MediaComponent.CreateVideoOrImageSequence(owner, mediaPath, LabelViewModel.MediaConverter.PreferredPlayer);
                    // When the converter uses video duration and the path qualifies, playback is
                    // limited to one pass on both the component and the view model.
                    // MediaContent_Ended then hides the label.
                    if (LabelViewModel.MediaConverter.UseVideoDuration && LiveDataPlayer.ShouldMediaObeyVideoDuration(mediaPath))
                    {
                        component.MaxPlayCount = 1;
                        LabelViewModel.MaxPlayCount = 1;
                        LogDebug("CreateMediaContent MaxPlayCount {0}", mediaPath);
                    }
                }
                else
                {
                    // When no path is available, a WPF view model may still supply an image
                    // directly. The shouldFreeze value it returns is passed on unchanged.
                    if (LabelViewModel is WpfLabelViewModel wpfLabelViewModel
                      && wpfLabelViewModel.TryGetMediaAsImageSource(out System.Windows.Media.ImageSource imageSource, out bool shouldFreeze))
                    {
                        component = new ImageComponent(imageSource, shouldFreeze);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("LiveDataLabelController.CreateMediaContent failed.", ex);
                RaiseFailed(ex);
            }

            if (component != null)
            {
                // ClearContent removes these three handlers by checking Label.Content, so they are
                // only removed if this component becomes the label's content.
                component.Started += MediaContent_Started;
                component.Ended += MediaContent_Ended;
                component.Failed += MediaContent_Failed;
                // A freshly created media component resets the resume flag. Its first activation
                // then follows PlayWhenLoaded, whatever state the previous component was left in.
                _playWhenActive = PlayWhenLoaded;

                // A content controller exists only when a component was created. Otherwise
                // _contentController stays null, as ClearContent left it.
                _contentController = new MediaContentController(component);
                _contentController.BindToLabelViewModel(LabelViewModel);
            }

            return component;
        }

        public bool PlayWhenLoaded { get; set; }

        private ImageScaleMode _scaleMode = ImageScaleMode.Letterbox;
        public ImageScaleMode ScaleMode
        {
            get => _scaleMode;
            set
            {
                // The setter reapplies only on a real change. HandleContentChanged applies the
                // current value to every new component regardless.
                if (_scaleMode != value)
                {
                    _scaleMode = value;
                    ApplyScaleMode();
                }
            }
        }

        private void ApplyScaleMode()
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.ScaleMode = ScaleMode;
            }
        }

        private bool _isMuted;
        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                // Unlike ScaleMode, this setter reapplies even when the value is unchanged.
                _isMuted = value;
                ApplyIsMuted();
            }
        }

        private void ApplyIsMuted()
        {
            // Muting reaches only VideoComponent content, so image-based media ignore it.
            if (Content is VideoComponent videoComponent)
            {
                videoComponent.SetIsMuted(IsMuted);
            }
        }

        public BrowserKind PreferredBrowser { get; set; }

        /// <summary>
        /// The flag starts true, so content created before any BindTo call plays according to
        /// PlayWhenLoaded. Assigning the same value does nothing, so HandleIsMediaActiveChanged
        /// runs only on real transitions.
        /// </summary>
        private bool _isMediaActive = true;
        public bool IsMediaActive
        {
            get => _isMediaActive;
            set
            {
                if (_isMediaActive != value)
                {
                    _isMediaActive = value;
                    HandleIsMediaActiveChanged(value);
                }
            }
        }

        /// <summary>
        /// This records whether media was playing when the label became inactive, so that
        /// reactivation resumes only what was playing before.
        /// </summary>
        private bool _playWhenActive = true;

        private void HandleIsMediaActiveChanged(bool isMediaActive)
        {
            try
            {
                // Suppose a video is playing and the band switches groups: deactivation stores
                // true and pauses, and reactivation plays again. If the video was already paused,
                // false is stored and it stays paused.
                if (isMediaActive)
                {
                    if (_playWhenActive)
                    {
                        Play();
                    }
                }
                else
                {
                    // Non-media content records true, which is harmless because Play and Pause do
                    // nothing without a MediaComponent.
                    _playWhenActive = (Content is not MediaComponent mediaComponent)
                        || (mediaComponent.CurrentState == MediaComponentState.Play);

                    Pause();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failing component does not throw
                // back into whichever PropertyChanged raiser triggered the change.
                Logging.Logger.Error("LiveDataLabelController.HandleIsMediaActiveChanged failed.", ex);
            }
        }

        /// <summary>
        /// The public transport commands act on the current MediaComponent and do nothing for other
        /// content. They do not update _playWhenActive.
        /// </summary>
        public void Play()
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.Play();
            }
        }

        public void Stop()
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.Stop();
            }
        }

        public void Pause()
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.Pause();
            }
        }

        public void TogglePlay()
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.TogglePlay();
            }
        }

        public void SeekTo(TimeSpan position)
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.SeekTo(position);
            }
        }

        public void SeekBy(TimeSpan position)
        {
            if (Content is MediaComponent mediaComponent)
            {
                mediaComponent.SeekBy(position);
            }
        }

        /// <summary>
        /// Balance, mute toggling and volume apply only to VideoComponent content.
        /// </summary>
        public void SetBalance(double value)
        {
            if (Content is VideoComponent videoComponent)
            {
                videoComponent.SetBalance(value);
            }
        }

        public void ToggleMute()
        {
            if (Content is VideoComponent videoComponent)
            {
                videoComponent.ToggleMute();
            }
        }

        public void SetVolume(double value)
        {
            if (Content is VideoComponent videoComponent)
            {
                videoComponent.SetVolume(value);
            }
        }

        private void MediaContent_Started(object? sender, EventArgs e)
        {
            OnStarted(e);
        }

        private void MediaContent_Ended(object? sender, EventArgs e)
        {
            // Hidden keeps the label's layout space, unlike the Collapsed that ApplyVisibility
            // uses. A later ApplyVisibility call can make the label Visible again.
            if (LabelViewModel.MediaConverter.UseVideoDuration)
            {
                Label.Visibility = Visibility.Hidden;
            }
            OnEnded(e);
        }

        private void MediaContent_Failed(object? sender, FieldEventArgs<Exception> e)
        {
            RaiseFailed(e.Value);
        }

        protected void RaiseFailed(Exception ex)
        {
            // If the label has no dispatcher, the failure is not raised.
            System.Windows.Threading.Dispatcher? dispatcher = Label.Dispatcher;
            if (dispatcher is null)
                return;
            
            if (!dispatcher.CheckAccess())
            {
                // BeginInvoke queues the raise on the label's thread without waiting. Because
                // disposal may happen before the queued call runs, RaiseFailedInvoked checks
                // IsDisposed again.
                dispatcher.BeginInvoke(new Action<Exception>(RaiseFailedInvoked), ex);
                return;
            }

            RaiseFailedInvoked(ex);
        }

        private void RaiseFailedInvoked(Exception ex)
        {
            if (IsDisposed)
                return;

            OnFailed(FieldEventArgs.Create(ex));
        }

        /// <summary>
        /// Started, Ended and Failed are raised with this controller as the sender, not the media
        /// component.
        /// </summary>
        public event EventHandler? Started;

        protected virtual void OnStarted(EventArgs e)
        {
            Started?.Invoke(this, e);
        }

        public event EventHandler? Ended;

        protected virtual void OnEnded(EventArgs e)
        {
            Ended?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<Exception>>? Failed;

        protected virtual void OnFailed(FieldEventArgs<Exception> e)
        {
            Failed?.Invoke(this, e);
        }

        private LiveDataViewModel? _liveDataViewModel;

        /// <summary>
        /// The previous source is unhooked before the new one is stored, so only one subscription
        /// exists at a time. Passing null removes any pagination restriction, and both visibility
        /// and activity are recomputed immediately.
        /// </summary>
        public void BindToLiveDataViewModel(LiveDataViewModel? liveDataViewModel)
        {
            UnhookLiveDataViewModel();
            _liveDataViewModel = liveDataViewModel;
            if (_liveDataViewModel is not null)
            {
                _liveDataViewModel.PropertyChanged += LiveDataViewModel_PropertyChanged;
            }

            ApplyVisibility();
            ApplyIsMediaActive();
        }

        private void UnhookLiveDataViewModel()
        {
            if (_liveDataViewModel is not null)
            {
                _liveDataViewModel.PropertyChanged -= LiveDataViewModel_PropertyChanged;
            }
        }

        private void LiveDataViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            switch (e.PropertyName)
            {
                // Only the page flag that matches the label's own direction matters. For example,
                // a Back label ignores HasNextPage changes.
                case nameof(LiveDataViewModel.HasPrevPage)
                  when DoesLabelPaginate(PaginationKind.Back):
                    HandleLiveDataPaginateDataChanged();
                    break;

                case nameof(LiveDataViewModel.HasNextPage)
                  when DoesLabelPaginate(PaginationKind.Forward):
                    HandleLiveDataPaginateDataChanged();
                    break;
            }
        }

        private bool DoesLabelPaginate(PaginationKind kindToMatch)
        {
            // This returns false for any label whose FieldData is not PaginationData.
            return LabelViewModel.FieldData is PaginationData paginationData
                && paginationData.Kind == kindToMatch;
        }

        private BandViewModel? _bandViewModel;

        /// <summary>
        /// The same unhook, store, subscribe and recompute sequence as BindToLiveDataViewModel is
        /// used here, with null meaning that no group restriction applies.
        /// </summary>
        public void BindToBandViewModel(BandViewModel? bandViewModel)
        {
            UnhookBandViewModel();
            _bandViewModel = bandViewModel;
            if (_bandViewModel is not null)
            {
                _bandViewModel.PropertyChanged += BandViewModel_PropertyChanged;
            }

            ApplyVisibility();
            ApplyIsMediaActive();
        }

        private void UnhookBandViewModel()
        {
            if (_bandViewModel is not null)
            {
                _bandViewModel.PropertyChanged -= BandViewModel_PropertyChanged;
            }
        }

        private void BandViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            // Of the band's notifications, only VisibilityGroup changes trigger work.
            if (e.PropertyName == nameof(BandViewModel.VisibilityGroup))
            {
                HandleBandVisibilityGroupChanged();
            }
        }

        private void HandleBandVisibilityGroupChanged()
        {
            ApplyVisibility();
            ApplyIsMediaActive();
        }

        private void HandleLiveDataPaginateDataChanged()
        {
            ApplyVisibility();
            ApplyIsMediaActive();
        }

        private void ApplyVisibility()
        {
            // Collapsed removes the label from layout. Both the group condition and the pagination
            // condition must hold for the label to be Visible.
            Label.Visibility = IsVisibleDueToGroupVisibility
                            && IsVisibleDueToPagination
                             ? Visibility.Visible
                             : Visibility.Collapsed;
        }

        void ApplyIsMediaActive()
        {
            // Page activity affects only playback. A label on an inactive page can stay Visible
            // while its media is paused.
            IsMediaActive = IsVisibleDueToGroupVisibility
                         && IsVisibleDueToPagination
                         && IsActiveDueToPage;
        }

        private bool IsVisibleDueToGroupVisibility
        {
            get
            {
                BandViewModel? bandViewModel = _bandViewModel;
                if (bandViewModel is null)
                    return true;

                // With no band, the label is always visible. Otherwise it is visible only when the
                // band's current group equals the group the band assigns to this label.
                return bandViewModel.VisibilityGroup == bandViewModel.VisibilityGroupForLabel(LabelViewModel);
            }
        }

        private bool IsVisibleDueToPagination
        {
            get
            {
                if (_liveDataViewModel is not null
                  && LabelViewModel.FieldData is PaginationData paginationData)
                {
                    // A Back label depends on HasPrevPage, and every other kind depends on
                    // HasNextPage. Labels without pagination data, or without a live-data view
                    // model, always pass this check.
                    return paginationData.Kind == PaginationKind.Back
                        ? _liveDataViewModel.HasPrevPage
                        : _liveDataViewModel.HasNextPage;
                }

                return true;
            }
        }

        private LiveDataPage? _liveDataPage;

        public void BindToLiveDataPage(LiveDataPage? liveDataPage)
        {
            // The page also feeds ApplyVisibility here, although visibility does not depend on the
            // page.
            UnhookLiveDataPage();
            _liveDataPage = liveDataPage;
            if (_liveDataPage is not null)
            {
                _liveDataPage.PropertyChanged += LiveDataPage_PropertyChanged;
            }

            ApplyVisibility();
            ApplyIsMediaActive();
        }

        private void UnhookLiveDataPage()
        {
            if (_liveDataPage is not null)
            {
                _liveDataPage.PropertyChanged -= LiveDataPage_PropertyChanged;
            }
        }

        private void LiveDataPage_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            if (e.PropertyName == nameof(LiveDataPage.IsActive))
            {
                HandleLiveDataPageIsActiveChanged();
            }
        }

        private void HandleLiveDataPageIsActiveChanged()
        {
            // Visibility is not recomputed here because it does not depend on page activity.
            ApplyIsMediaActive();
        }

        private bool IsActiveDueToPage
        {
            get
            {
                LiveDataPage? liveDataPage = _liveDataPage;
                return (liveDataPage is null) || liveDataPage.IsActive;
            }
        }
        #endregion

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer only marks the controller as disposed. Managed objects are not touched
        /// from the finalizer thread.
        /// </summary>
        ~LiveDataLabelController()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // This log entry comes before LabelViewModel.Dispose. Once the view model is
                // disposed, the same check in ClearContent skips its log entry.
                if ((LabelViewModel is not null)
                  && !LabelViewModel.IsDisposed
                  && Format == LiveDataLabelFormat.Media)
                {
                    LogDebug("Disposing {0}", LabelViewModel.FieldDataValue);
                }

                // All external subscriptions are removed first, so no band, page or live-data
                // notification reaches the controller while it is being torn down.
                UnhookLiveDataPage();
                UnhookLiveDataViewModel();
                UnhookBandViewModel();

                Label.ClearValue(LiveDataLabelControllerProperty);
                _borderController.Dispose();
                LabelViewModel.PropertyChanged -= LabelViewModel_PropertyChanged;
                LabelViewModel.Dispose();
                // ClearContent runs after the view model is disposed. It disposes the content
                // controller and detaches the media handlers, and then Label.Dispose finishes the
                // teardown.
                ClearContent();
                WpfTextFormatViewModel.ClearEffectDataBinding(Label);
                Label.Dispose();
            }

            // This flag is set last, but every event handler checks it, so notifications arriving
            // afterwards are ignored.
            IsDisposed = true;
        }

        LiveDataLabelContentController? _contentController;

        private void ClearContent()
        {
            if ((LabelViewModel is not null)
                 && !LabelViewModel.IsDisposed
                 && Format == LiveDataLabelFormat.Media)
            {
                LogDebug("ClearContent {0}", LabelViewModel.FieldDataValue);
            }

            // The field is cleared before Dispose is called, so it never refers to a disposed
            // controller, even if that Dispose throws.
            LiveDataLabelContentController? contentController = _contentController;
            _contentController = null;
            contentController?.Dispose();

            // Unhooking stops an old media component from raising Started, Ended or Failed through
            // this controller once it has been replaced.
            if (Label.Content is MediaComponent mediaComponent)
            {
                mediaComponent.Started -= MediaContent_Started;
                mediaComponent.Ended -= MediaContent_Ended;
                mediaComponent.Failed -= MediaContent_Failed;
            }
            Label.Content = null;
        }


        /// <summary>
        /// The attached property defaults to null, so GetLiveDataLabelController returns null for
        /// any element that has no controller stored on it.
        /// </summary>
        public static readonly DependencyProperty LiveDataLabelControllerProperty
           = DependencyProperty.RegisterAttached(
               nameof(LiveDataLabelController),
               typeof(LiveDataLabelController),
               typeof(FrameworkElement),
               new PropertyMetadata(null));
        public static LiveDataLabelController? GetLiveDataLabelController(FrameworkElement element)
        {
            return (LiveDataLabelController?)element.GetValue(LiveDataLabelControllerProperty);
        }

        public static void SetLiveDataLabelController(FrameworkElement element, LiveDataLabelController? value)
        {
            element.SetValue(LiveDataLabelControllerProperty, value);
        }
    }
}
