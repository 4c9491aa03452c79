/*
 * Shows a live-data player's content in WPF: a DockPanel holds a header band, a footer band and a
 * canvas whose pages are driven by one of four page managers, chosen when the player starts. The
 * constructor builds the view model and subscribes to player requests for media control, current
 * item bands and media durations. HandlePlayerStarting then builds the visual tree and page
 * manager, and HandlePlayerAfterStart creates the first page before it listens for data, header
 * and footer events. Gestures move from Started through Progress to Completed or Canceled, sharing
 * _gestureHandler and _quickIndexControl. Printing either renders the panel as shown, paginates
 * the data, or stores its text or HTML in a playlist variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewWpf.Bindings;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.UtilWpf;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Signage.Contents;
using Signage.LiveData;
using Signage.Playlists;
using Signage.Video;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    public class LiveDataPlayerView : TypedContentPlayerView<LiveDataPlayer>
    {
        /// <summary>
        /// Keys looked up in the lower-cased print arguments; a "literal" key selects PrintLiteral,
        /// and the others are read from the Printer's own argument dictionary in Print.
        /// </summary>
        private const string LiteralKey = "literal";
        private const string VariableKey = "variable";
        private const string FormatKey = "format";
        private const string EscapeKey = "escape";

        private QuickIndexControl _quickIndexControl;
        /// <summary>
        /// Solid brush built once from the player's ARGB layout colour; it fills the dock panel, is
        /// passed to the print paginator and has its opacity changed on fades.
        /// </summary>
        private readonly Brush _layoutBackgroundColor;
        private DockPanel _dockPanel;
        private WpfBand _headerBand;
        private WpfBand _footerBand;
        /// <summary>
        /// Canvas that hosts the pages; it is created in the constructor because the layout handler
        /// and every page manager wrap this same instance.
        /// </summary>
        private readonly Canvas _scrollContainer;
        /// <summary>
        /// One shared binding to PageBackground, so that every panel given it through
        /// SetPageBackgroundBinding follows the same brush; a null brush shows as transparent.
        /// </summary>
        private readonly Binding _pageBackgroundBinding;
        private BasePageManager _pageManager;
        /// <summary>
        /// Last image given to SetPageBackground, kept so that a repeat call with the same image
        /// does nothing.
        /// </summary>
        private CachedDocument _pageBackgroundCachedImage;

        #region Background brushes

        private const string HeaderBackgroundPropertyName = nameof(HeaderBackground);
        private Brush _headerBackground;
        private const string PageBackgroundPropertyName = nameof(PageBackground);
        private Brush _pageBackground;
        private const string FooterBackgroundPropertyName = nameof(FooterBackground);
        private Brush _footerBackground;
        /// <summary>
        /// Frozen image that the three background brushes cut slices from; it is also handed to the
        /// print paginator.
        /// </summary>
        private ImageSource _backgroundSource;

        #endregion

        /// <summary>
        /// Handler for the gesture in progress; it is only set for real gestures, not hit tests,
        /// and is cleared when the gesture completes or is canceled.
        /// </summary>
        private LiveDataGestureHandler _gestureHandler;


        internal LiveDataViewModel ViewModel { get; }

        internal BandLayoutOrientation PlayerScrollOrientation { get; }

        public LiveDataPlayerView(LiveDataPlayer player, RegionPlayerView regionView) : base(player, regionView)
        {
            // Built before CreateLayoutHandler runs, because that method wraps this canvas in a
            // WpfPageContainer.
            _scrollContainer = new Canvas();
            // Clipping is skipped when the GPU workaround disables it, so content may then draw
            // outside the canvas bounds.
            if (!GpuIssueWorkaround.IsClippingDisabled)
            {
                _scrollContainer.ClipToBounds = true;
            }
            PlayerScrollOrientation = TypedPlayer.ScrollOrientation;

            // PageManager to manage page layout parameter
            FreeFormLayoutHandler layoutHandler = CreateLayoutHandler();
            ViewModel = new LiveDataViewModel(player, layoutHandler);

            _layoutBackgroundColor = new SolidColorBrush(Bindings.ColorConverter.ArgbToColor(TypedPlayer.LayoutBackColorArgb));

            Background = Brushes.Transparent;

            // TargetNullValue makes bound panels transparent while _pageBackground is null, which
            // is the case before a background image is set or when it cannot be converted.
            _pageBackgroundBinding = new Binding(nameof(PageBackground)) { Source = this,  TargetNullValue = Brushes.Transparent};

            // These four player events are subscribed here and removed again in
            // UnhookPlayerEvents, which runs on stop and on dispose.
            player.FieldTransportRequested += Player_FieldTransportRequested;
            player.FieldPropertyAssignmentRequested += Player_FieldPropertyAssignmentRequested;
            player.CurrentPageItemBandsRequested += Player_CurrentPageItemBandsRequested;
            player.MediaDurationRequested += Player_MediaDurationRequested;
        }

        /// <summary>
        /// True while a page manager exists and reports itself busy. During that time page requests
        /// are vetoed and variable changes are ignored.
        /// </summary>
        private bool IsPaging => _pageManager != null && _pageManager.IsBusy;

        public Brush HeaderBackground => _headerBackground;

        public Brush PageBackground => _pageBackground;

        public Brush FooterBackground => _footerBackground;

        protected override Task HandlePlayerStarting(StartingEventArgs e)
        {
            // Each start builds a new dock panel filled with the layout colour; header and footer
            // bands are added before the scroll canvas.
            _dockPanel = new DockPanel { Background = _layoutBackgroundColor, LastChildFill = true };
            if (!GpuIssueWorkaround.IsClippingDisabled)
            {
                _dockPanel.ClipToBounds = true;
            }

            // Header and Footer Bands
            WpfBandCreator bandCreator = new WpfBandCreator(ViewModel);

            _headerBand = (WpfBand) bandCreator.CreateHeaderBand();
            _dockPanel.Children.Add(_headerBand.Panel);

            // The band panel's background tracks HeaderBackground. InvokePropertyChanged in
            // SetPageBackground updates it whenever the image changes.
            _headerBand.Panel.SetBinding(Canvas.BackgroundProperty, new Binding(HeaderBackgroundPropertyName)
            {
                Source = this
            });

            _footerBand = (WpfBand) bandCreator.CreateFooterBand();
            _dockPanel.Children.Add(_footerBand.Panel);

            _footerBand.Panel.SetBinding(Canvas.BackgroundProperty, new Binding(FooterBackgroundPropertyName)
            {
                Source = this
            });

            SetPageBackgroundBinding(_scrollContainer);

            // Chooses the page manager by priority: continuous scrolling first, then swipe paging
            // in either direction, then a transition when the player computes one, and otherwise a
            // plain single page.
            if (TypedPlayer.IsContinuous)
            {
                _pageManager = new ContinuouslyScrollingPageManager(this, _scrollContainer);
            }
            else if (TypedPlayer.PaginateOnHorizontalSwipe || TypedPlayer.PaginateOnVerticalSwipe)
            {
                _pageManager = new DiscretelyScrollingPageManager(this, _scrollContainer);
            }
            else
            {
                TransitionData inTransitionData = Player.ComputeInTransitionData(out _);
                _pageManager = inTransitionData != null ? new TransitioningPageManager(this, _scrollContainer, inTransitionData) : (BasePageManager) new SinglePageManager(this, _scrollContainer);
            }

            // The page manager is unhooked from these in Dispose before it is disposed itself.
            _pageManager.CurrentPageReady += PageManager_CurrentPageReady;
            _pageManager.PageGestureCompleted += PageManager_PageGestureCompleted;

            ViewModel.PageRequested += ViewModel_PageRequested;
            ViewModel.AutoPageTimerElapsed += ViewModel_AutoPageTimerElapsed;

            // Added last so that LastChildFill gives the scroll canvas whatever space the two
            // bands leave.
            _dockPanel.Children.Add(_scrollContainer);

            Children.Add(_dockPanel);

            return Task.CompletedTask;
        }

        internal void SetPageBackgroundBinding(FrameworkElement panel)
        {
            panel.SetBinding(Panel.BackgroundProperty, _pageBackgroundBinding);
        }

        /// <summary>
        /// Once a page is ready, this restarts auto paging and band highlighting and raises
        /// VisibleEventsChanged; it does nothing after disposal.
        /// </summary>
        private void PageManager_CurrentPageReady(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            HandleCurrentPageReady();
        }

        private void HandleCurrentPageReady()
        {
            ViewModel.StartAutoPaging();
            ViewModel.StartBandHighlightAnimation();
            OnVisibleEventsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// When a page swipe finishes, the header and footer are refreshed for the new page before
        /// auto paging and highlighting resume.
        /// </summary>
        private void PageManager_PageGestureCompleted(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            UpdateHeaderBandValues();
            UpdateFooterBandValues();
            HandleCurrentPageReady();
        }

        protected override void HandlePlayerAfterStart(AfterStartEventArgs e)
        {
            base.HandlePlayerAfterStart(e);
            // Forces a layout pass, so that sizes are current before the first page is measured
            // and built.
            UpdateLayout();
            ViewModel.InitializePageStatistics();
            CreateCurrentPage();
            // These handlers are attached only after the first page exists, so data events raised
            // while it is being created do not reach them.
            ViewModel.HeaderEventChanged += ViewModel_HeaderEventChanged;
            ViewModel.FooterEventChanged += ViewModel_FooterEventChanged;
            ViewModel.DataInvalidated += ViewModel_DataInvalidated;
        }

        protected override void HandlePlayerPausing(IDictionary<object, object> state)
        {
        }

        /// <summary>
        /// Cancels any page request still pending before the events are unhooked, so no page work
        /// is started for a stopping player.
        /// </summary>
        protected override Task HandlePlayerStopping(StopEventArgs e)
        {
            if (_pageManager != null)
            {
                _pageManager.CancelPendingPageRequest();
            }
            UnhookPlayerEvents();

            return base.HandlePlayerStopping(e);
        }

        protected override void HandlePrintRequested(PrintFromScriptEventArgs e)
        {
            // Extract arguments
            IDictionary<string, string> args = new Dictionary<string, string>(Event.Comparer);
            if (e.Arguments != null && e.Arguments.Length == 1)
            {
                string[] pairs = e.Arguments[0].Split(',');
                foreach (string pair in pairs)
                {
                    string[] pairKeyValue = pair.Split('=');
                    if (pairKeyValue.Length < 1)
                    {
                        continue;
                    }
                    string pairValue = null;
                    if (pairKeyValue.Length > 1)
                    {
                        pairValue = pairKeyValue[1];
                    }
                    pairValue ??= string.Empty;

                    args[pairKeyValue[0].ToLowerInvariant()] = Base.Text.RemoveQuotes(pairValue);
                }
            }

            // The parsed pairs only decide which path runs; both paths pass the raw argument array
            // on to Printer.
            if (args.ContainsKey(LiteralKey))
            {
                PrintLiteral(e.Arguments);
            }
            else
            {
                Print(e.Arguments);
            }
        }

        /// <summary>
        /// Starts a task that hands the print work to the dispatcher thread, running it straight
        /// away if the task is already on that thread and queuing it with BeginInvoke otherwise.
        /// Errors are logged, not thrown.
        /// </summary>
        private void Print(string[] arguments)
        {   
            if (IsDisposed) {
                return;
            }

            // Looked up before the task starts, so the variable is written to the playlist player
            // that owns this region at the time of the request.
            PlaylistPlayer owningPlaylistPlayer = Player.HostRegionPlayer.TemplatePlayer.PlaylistPlayer;
            Task.Factory.StartNew(() =>
            {
                Action runThisOnUiThread = () =>
                {
                    try
                    {
                        using (Printer printer = new Printer(Player.Context, arguments))
                        {
                            // The paginator is given the region's scheduled width and height, not
                            // the on-screen size, together with the layout colour and background
                            // image.
                            using (LiveDataDocumentPaginator paginator = new LiveDataDocumentPaginator(ViewModel, _layoutBackgroundColor,
                                _backgroundSource, new Size(HostRegionPlayer.ScheduledRegion.Region.Width, HostRegionPlayer.ScheduledRegion.Region.Height), printer))
                            {
                                // When the arguments name a variable, nothing is printed. The data
                                // is extracted and stored in that variable instead.
                                if (printer.Arguments.ContainsKey(VariableKey))
                                {
                                    // Extract text and assign it to the given variable.
                                    string variableName = printer.Arguments[VariableKey];
                                    // A missing or empty name is logged and replaced with an empty
                                    // string, so SetVariable still runs.
                                    if (string.IsNullOrEmpty(variableName))
                                    {
                                        Logger.Warn("Missing variable name in Print parameters.");
                                        variableName = string.Empty;
                                    }

                                    string format = "text";
                                    // The format check ignores case. Any value other than "html",
                                    // or no format at all, extracts plain text.
                                    if (printer.Arguments.ContainsKey(FormatKey) && printer.Arguments[FormatKey].ToLowerInvariant() == "html")
                                    {
                                        format = "html";
                                    }
                                    string variableValue = format == "html" ? paginator.ExtractAllHtml() : paginator.ExtractAllText();

                                    if (printer.Arguments.ContainsKey(EscapeKey))
                                    {
                                        // If the escape value does not parse as a bool, escape
                                        // stays false and the value is stored unencoded; "true"
                                        // HTML-encodes it, for example "<b>" becomes "&lt;b&gt;".
                                        bool.TryParse(printer.Arguments[EscapeKey].ToLowerInvariant(), out var escape);
                                        if (escape)
                                        {
                                            variableValue = WebUtility.HtmlEncode(variableValue);
                                        }
                                    }

                                    owningPlaylistPlayer.SetVariable(variableName, variableValue);
                                }
                                else
                                {
                                    // Print to the current default printer.
                                    printer.Print(paginator);
                                }
                            }
                        }
                    }
                    catch (Exception printException)
                    {
                        Logger.Error("Error printing live data.", printException);
                    }
                };

                if (Dispatcher.CheckAccess())
                {
                    runThisOnUiThread();
                }
                else
                {
                    Dispatcher.BeginInvoke(runThisOnUiThread);
                }
            });
        }

        /// <summary>
        /// Prints the dock panel exactly as it is rendered. If called off the dispatcher thread, it
        /// re-queues itself there with the same arguments and returns.
        /// </summary>
        private void PrintLiteral(string[] arguments)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string[]>(PrintLiteral), arguments);
                return;
            }

            try
            {
                using (Printer printer = new Printer(Player.Context, arguments))
                {
                    // The printer's orientation is matched to the panel's rendered size before the
                    // panel is paginated.
                    printer.AutoAdjustOrientation(_dockPanel.RenderSize);
                    using (UIElementDocumentPaginator paginator = new UIElementDocumentPaginator(_dockPanel, printer))
                    {
                        // With no page to print, the method logs and returns; the using blocks
                        // still dispose the paginator and printer.
                        if (paginator.PageCount == 0)
                        {
                            Logger.Warn("Ignoring print request. No image to print.");
                            return;
                        }

                        printer.Print(paginator);
                    }
                }
            }
            catch (Exception printException)
            {
                Logger.Error("Error printing Live Data (literal).", printException);
            }
        }

        /// <summary>
        /// Ignored after disposal or before a page exists. Otherwise the property is applied to
        /// every matching label controller on the targeted bands.
        /// </summary>
        private void Player_FieldPropertyAssignmentRequested(object sender, FieldPropertyEventArgs e)
        {
            if (IsDisposed || _pageManager == null || !_pageManager.HasCurrentPage)
            {
                return;
            }

            var labelControllers = LabelControllersFromFieldEventArgs(e);
            foreach (var labelController in labelControllers)
            {
                HandleMediaPropertyAssignmentRequest(labelController, e);
            }
        }

        private void HandleMediaPropertyAssignmentRequest(LiveDataLabelController labelController, FieldPropertyEventArgs e)
        {
            switch (e.Property)
            {
                case FieldProperty.Balance:
                    // Balance and Volume expect a boxed double and Mute a boxed bool; any other
                    // boxed type makes the unboxing cast throw InvalidCastException. Unknown
                    // properties are ignored.
                    labelController.SetBalance((double) e.Value);
                    break;

                case FieldProperty.Mute:
                    labelController.IsMuted = (bool) e.Value;
                    break;

                case FieldProperty.ToggleMute:
                    labelController.ToggleMute();
                    break;

                case FieldProperty.Volume:
                    labelController.SetVolume((double) e.Value);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same guards and band lookup as property requests, then runs the transport
        /// operation on every matching label controller.
        /// </summary>
        private void Player_FieldTransportRequested(object sender, FieldMediaTransportEventArgs e)
        {
            if (IsDisposed || _pageManager == null || !_pageManager.HasCurrentPage)
            {
                return;
            }

            var labelControllers = LabelControllersFromFieldEventArgs(e);
            foreach (var labelController in labelControllers)
            {
                HandleMediaTransportRequest(labelController, e);
            }
        }

        private void HandleMediaTransportRequest(LiveDataLabelController labelController, FieldMediaTransportEventArgs e)
        {
            switch (e.Operation)
            {
                case MediaTransportOperation.Pause:
                    labelController.Pause();
                    break;

                case MediaTransportOperation.Play:
                    labelController.Play();
                    break;

                case MediaTransportOperation.Stop:
                    labelController.Stop();
                    break;

                case MediaTransportOperation.TogglePlay:
                    labelController.TogglePlay();
                    break;

                case MediaTransportOperation.SeekTo:
                    // Both seek operations pass e.Data through unchanged; the label controller
                    // interprets it.
                    labelController.SeekTo(e.Data);
                    break;

                case MediaTransportOperation.SeekBy:
                    labelController.SeekBy(e.Data);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the media duration from the Windows Shell property system. Every failure is logged
        /// and leaves e.Duration unset: a path that does not parse, a null shell object, or a
        /// missing property or value.
        /// </summary>
        private static void Player_MediaDurationRequested(object sender, MediaDurationEventArgs e)
        {
            ShellObject shellFile;
            try
            {
                shellFile = ShellObject.FromParsingName(e.MediaPath);
            }
            catch (ShellException)
            {
                Logger.WarnFormat("Cannot read media at path: {0}", e.MediaPath);
                return;
            }

            using (shellFile)
            {
                if (shellFile == null)
                {
                    Logger.WarnFormat("Cannot read media at path: {0}", e.MediaPath);
                    return;
                }

                IShellProperty prop = shellFile.Properties.GetProperty(SystemProperties.System.Media.Duration);

                if (prop == null || prop.ValueAsObject == null)
                {
                    Logger.WarnFormat("Cannot read duration for media at path: {0}", e.MediaPath);
                    return;
                }
                // The property holds an unsigned 64-bit count of 100-nanosecond units, the same
                // unit TimeSpan.FromTicks expects. For example, 50,000,000 becomes 5 seconds.
                var t = (ulong) prop.ValueAsObject;
                e.Duration = TimeSpan.FromTicks((long) t);
            }
        }

        /// <summary>
        /// Lazily maps each targeted band to its first label whose field label matches e.Label,
        /// ignoring case. Bands that are not WpfBand, or that have no match, are skipped.
        /// </summary>
        private IEnumerable<LiveDataLabelController> LabelControllersFromFieldEventArgs(LiveDataFieldEventArgs e)
        {
            return ItemBandsFromFieldEventArgs(e)
                .OfType<WpfBand>()
                .Select(band => LabelControllerFromFieldEventArgs(e, band))
                .Where(labelController => labelController != null);
        }

        private IEnumerable<IBand> ItemBandsFromFieldEventArgs(LiveDataFieldEventArgs e)
        {
            // A control-panel player only looks at its header band; any other player looks at the
            // item bands on the current page.
            return TypedPlayer.IsControlPanel ? ControlPanelItemBand() : LiveDataItemBandsFromFieldEventArgs(e);
        }

        private IEnumerable<IBand> ControlPanelItemBand()
        {
            if (_headerBand != null)
            {
                return new []{ _headerBand };
            }

            return Enumerable.Empty<IBand>();
        }

        /// <summary>
        /// When band indexes are given, only those bands are used; a null or empty list means every
        /// item band on the current page.
        /// </summary>
        private IEnumerable<IBand> LiveDataItemBandsFromFieldEventArgs(LiveDataFieldEventArgs e)
        {
            var itemBands = _pageManager.CurrentPageItemBands;

            return e.BandIndexes != null && e.BandIndexes.Any() 
                    ? CreateItemBands(itemBands, e.BandIndexes) 
                    : itemBands;
        }

        /// <summary>
        /// Out-of-range indexes are dropped and order and duplicates are kept. With 5 bands, the
        /// indexes [1, 7, -1, 3, 3] give the bands at 1, 3 and 3, so the band at 3 is handled
        /// twice.
        /// </summary>
        private IEnumerable<IBand> CreateItemBands(IEnumerable<IBand> itemBands, IEnumerable<int> bandIndexes)
        {
            var itemBandCount = itemBands.Count();
            IEnumerable<int> validBandIndexes = bandIndexes.Where(bandIndex => bandIndex >= 0 && bandIndex < itemBandCount);
            List<IBand> itemBandsForIndexes = new List<IBand>();
            foreach (int bandIndex in validBandIndexes)
            {
                itemBandsForIndexes.Add(itemBands.ElementAt(bandIndex));
            }

            return itemBandsForIndexes;
        }

        private LiveDataLabelController LabelControllerFromFieldEventArgs(LiveDataFieldEventArgs e, WpfBand band)
        {
            return band.LabelControllers.FirstOrDefault(labelController => string.Equals(labelController.LabelViewModel.FieldData.Label, e.Label, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Removes every player and view-model subscription made in the constructor,
        /// HandlePlayerStarting and HandlePlayerAfterStart. After disposal it does nothing.
        /// </summary>
        private void UnhookPlayerEvents()
        {
            if (IsDisposed)
            {
                return;
            }

            TypedPlayer.FieldTransportRequested -= Player_FieldTransportRequested;
            TypedPlayer.FieldPropertyAssignmentRequested -= Player_FieldPropertyAssignmentRequested;
            TypedPlayer.CurrentPageItemBandsRequested -= Player_CurrentPageItemBandsRequested;
            TypedPlayer.MediaDurationRequested -= Player_MediaDurationRequested;

            ViewModel.HeaderEventChanged -= ViewModel_HeaderEventChanged;
            ViewModel.FooterEventChanged -= ViewModel_FooterEventChanged;
            ViewModel.DataInvalidated -= ViewModel_DataInvalidated;
            ViewModel.AutoPageTimerElapsed -= ViewModel_AutoPageTimerElapsed;
            ViewModel.PageRequested -= ViewModel_PageRequested;
        }

        /// <summary>
        /// Cuts a single background image into header, page and footer brushes and raises property
        /// changes so the bound panels update. A null image, or one that cannot be converted,
        /// clears all three brushes.
        /// </summary>
        private void SetPageBackground(CachedDocument cachedImage)
        {
            if (_pageBackgroundCachedImage == cachedImage)
            {
                return;
            }

            _pageBackgroundCachedImage = cachedImage;
            _backgroundSource = cachedImage == null ? null : WpfImageConverter.SourceFrom(cachedImage);
            if (_backgroundSource == null)
            {
                _headerBackground =_pageBackground = _footerBackground = null;
            }
            else
            {
                // Freezing makes the image immutable, so the three brushes and the print path can
                // share it, including from other threads.
                _backgroundSource.Freeze();
                int headerBandHeight = TypedPlayer.HeaderHeight;
                int footerBandHeight = TypedPlayer.FooterHeight;
                _headerBackground = CreateBackgroundBrush(_backgroundSource, new Rect(0, 0, _backgroundSource.Width,
                    headerBandHeight));
                // Worked example with a 1080-pixel image, header 100, footer 80 and EventRowTop
                // 10: the header gets y 0–100, the page gets 900 pixels starting at y 110, and the
                // footer gets y 1000–1080. When header plus footer exceed the image height, the
                // page height is clamped to 0.
                double pageHeight = _backgroundSource.Height - footerBandHeight - headerBandHeight;
                if (pageHeight < 0)
                {
                    pageHeight = 0;
                }
                _pageBackground = CreateBackgroundBrush(_backgroundSource, new Rect(0, headerBandHeight + TypedPlayer.EventRowTop, _backgroundSource.Width, pageHeight));
                _footerBackground = CreateBackgroundBrush(_backgroundSource, new Rect(0, _backgroundSource.Height - footerBandHeight, _backgroundSource.Width, footerBandHeight));
            }
            InvokePropertyChanged(HeaderBackgroundPropertyName);
            InvokePropertyChanged(PageBackgroundPropertyName);
            InvokePropertyChanged(FooterBackgroundPropertyName);
        }

        /// <summary>
        /// An absolute Viewbox selects a pixel rectangle of the image, and Stretch.None with
        /// top-left alignment and no tiling shows that slice unscaled in the panel's top-left
        /// corner.
        /// </summary>
        internal static ImageBrush CreateBackgroundBrush(ImageSource backgroundSource, Rect rect)
        {
            return new ImageBrush
            {
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ImageSource = backgroundSource,
                Stretch = Stretch.None,
                TileMode = TileMode.None,
                Viewbox = rect,
                ViewboxUnits = BrushMappingMode.Absolute,
            };
        }

        /// <summary>
        /// Vetoes a page request by setting Value to false while the page manager is busy;
        /// otherwise it leaves the value unchanged.
        /// </summary>
        private void ViewModel_PageRequested(object sender, FieldEventArgs<bool> e)
        {
            if (IsPaging)
            {
                e.Value = false;
            }
        }

        /// <summary>
        /// e.Value is passed to AutoPaginate on every current-page, header and footer band view
        /// model, and then the page manager refreshes the current page's values.
        /// </summary>
        private void ViewModel_AutoPageTimerElapsed(object sender, FieldEventArgs<int> e)
        {
            if (IsDisposed || _pageManager == null || !_pageManager.HasCurrentPage)
            {
                return;
            }

            foreach (var band in AllBandViewModels)
            {
                band.AutoPaginate(e.Value);
            }

            _pageManager.UpdateCurrentPageValues();
        }

        /// <summary>
        /// Each managed page gets its own layout handler, built the same way as the view model's
        /// handler but bound to that page.
        /// </summary>
        internal FreeFormLayoutHandler CreateLayoutHandlerManagingPage(LiveDataPage page)
        {
            FreeFormLayoutHandler layoutHandler = CreateLayoutHandler();
            layoutHandler.ManagePage(ViewModel, page, new WpfBandCreator(ViewModel));
            return layoutHandler;
        }

        private FreeFormLayoutHandler CreateLayoutHandler()
        {
            return TypedPlayer.CreateLayoutHandler(new WpfPageContainer(_scrollContainer), new WpfLiveDataMeasurer(TypedPlayer.Context));
        }

        /// <summary>
        /// The busy image is used when a non-control-panel player has no data or zero rows; control
        /// panels always use the normal background. Header and footer are refreshed only when
        /// PrepareCurrentPage reports success.
        /// </summary>
        private void CreateCurrentPage()
        {
            SetPageBackground(!TypedPlayer.IsControlPanel && (!ViewModel.HasData || ViewModel.DataCount == 0)
                ? TypedPlayer.BusyBackgroundImage
                : TypedPlayer.BackgroundImage);

            if (_pageManager.PrepareCurrentPage())
            {
                UpdateHeaderBandValues();
                UpdateFooterBandValues();
            }
        }

        private void Player_CurrentPageItemBandsRequested(object sender, FieldEventArgs<IEnumerable<IBand>> e)
        {
            // Answers with null before HandlePlayerStarting has created a page manager.
            e.Value = _pageManager?.CurrentPageItemBands;
        }

        /// <summary>
        /// Current-page bands come first, if a page exists, followed by the header and footer view
        /// models. The sequence is lazy and is rebuilt on every read.
        /// </summary>
        private IEnumerable<BandViewModel> AllBandViewModels
        {
            get
            {
                var bandViewModels = _pageManager != null && _pageManager.HasCurrentPage
                    ? _pageManager.CurrentPageAllBands.Select(x => x.ViewModel)
                    : Enumerable.Empty<BandViewModel>();

                if (_headerBand != null)
                {
                    bandViewModels = bandViewModels.Concat(new[] {_headerBand.ViewModel});
                }

                if (_footerBand != null)
                {
                    bandViewModels = bandViewModels.Concat(new[] {_footerBand.ViewModel});
                }

                return bandViewModels;
            }
        }

        #region Header & Footer @Data events

        private void UpdateHeaderBandValues(VariableSetEventArgs variableSetEventArgs = null)
        {
            if (_headerBand != null)
            {
                BandViewModel bandViewModel = _headerBand.ViewModel;
                if (bandViewModel != null)
                {
                    // The view model's Container is switched to the header event before its values
                    // are read, because the footer update uses the same Container.
                    ViewModel.SetContainerEventToHeaderEvent();
                    bandViewModel.UpdateFieldDataValues(ViewModel.Container, variableSetEventArgs);
                }
            }
        }

        private void UpdateFooterBandValues(VariableSetEventArgs variableSetEventArgs = null)
        {
            if (_footerBand != null)
            {
                BandViewModel bandViewModel = _footerBand.ViewModel;
                if (bandViewModel != null)
                {
                    ViewModel.SetContainerEventToFooterEvent();
                    bandViewModel.UpdateFieldDataValues(ViewModel.Container, variableSetEventArgs);
                }
            }
        }

        #endregion

        #region VisibleEventsChange

        public event EventHandler VisibleEventsChanged;

        /// <summary>
        /// Raises the <see cref="VisibleEventsChanged"/> event.
        /// </summary>
        protected virtual void OnVisibleEventsChanged(EventArgs e)
        {
            VisibleEventsChanged?.Invoke(this, e);
        }

        #endregion

        private void ViewModel_HeaderEventChanged(object sender, EventArgs e)
        {
            UpdateHeaderBandValues();
        }

        private void ViewModel_FooterEventChanged(object sender, EventArgs e)
        {
            UpdateFooterBandValues();
        }

        /// <summary>
        /// Resource-only changes are ignored. A variable change refreshes the values in place
        /// unless paging is in progress, and every other reason rebuilds the current page.
        /// </summary>
        private void ViewModel_DataInvalidated(object sender, DataInvalidationEventArgs e)
        {
            if (IsDisposed || e.InvalidationReason == DataInvalidationReason.ResourcesChanged)
            {
                return;
            }
            
            if (e.InvalidationReason == DataInvalidationReason.VariableChanged)
            {
                if (IsPaging)
                {
                    return;
                }

                UpdateHeaderBandValues(e.VariableChangeEventArgs);
                UpdateFooterBandValues(e.VariableChangeEventArgs);
                if (_pageManager != null)
                {
                    _pageManager.HandleVariableChanged(e.VariableChangeEventArgs);
                }

                // The player must be a TypedContentPlayer<EventListContent> or this cast throws.
                // If the content label is "Menu", a change to "menu.filterenabled" (any case)
                // triggers filter handling.
                string contentLabel = ResolveVariablesVisitor.GetContentLabel(((TypedContentPlayer<EventListContent>) TypedPlayer).TypedContent);

                if (e.VariableChangeEventArgs?.Name != null && e.VariableChangeEventArgs.Name.Equals(contentLabel + ".FilterEnabled", StringComparison.InvariantCultureIgnoreCase))
                {
                    TypedPlayer.HandleFilterEnablement();
                }
            }
            else
            {
                CreateCurrentPage();
            }
        }

        #region Gestures

        /// <summary>
        /// For a hit test, the page manager still sees the gesture start, but auto paging keeps
        /// running, no quick-index control is shown and _gestureHandler is left as it was. A
        /// quick-index label captures the gesture in both cases; anything not captured here falls
        /// back to the base class.
        /// </summary>
        public override GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
        {
            if (IsDisposed || !IsDockPanelValid || _pageManager == null)
            {
                return GestureStartedResult.None;
            }

            if (!info.IsHitTest)
            {
                _gestureHandler = null;
            }

            _pageManager.StartGesture(info);

            GestureStartedResult ret = GestureStartedResult.None;

            if (!info.Handled)
            {
                if (!info.IsHitTest)
                {
                    ViewModel.StopAutoPaging();
                    ViewModel.StopBandHighlightAnimation();
                }

                LiveDataGestureHandler gestureHandler =
                    new LiveDataGestureHandler(this, _dockPanel, info);
                if (gestureHandler.QuickIndexLabelController != null)
                {
                    if (!info.IsHitTest)
                    {
                        LiveDataLabel label = gestureHandler.QuickIndexLabelController.Label;
                        QuickIndexData data = (QuickIndexData) gestureHandler.QuickIndexLabelController.LabelViewModel.FieldData;

                        info.GetPosition(label, out var left, out var top); // Include Band offsets
                        _quickIndexControl = new QuickIndexControl(this, label, data, new Point(left, top));
                    }
                    ret = GestureStartedResult.Capture;
                }
                else if (TypedPlayer.IsDetailsPlayer) {
                    // Details players ask to receive swipes so that a swipe can reach
                    // CompleteGestureHandler and stop the player.
                    info.RegisterResponse(this, HitTestGestureTypes.Swipe);
                }

                if (!info.IsHitTest)
                {
                    _gestureHandler = gestureHandler;
                }
            }

            if (ret == GestureStartedResult.None) {
                ret = base.HandleGestureStarted(info);
            }

            return ret;
        }

        /// <summary>
        /// True only while the dock panel exists and is connected to a PresentationSource, meaning
        /// it is in a displayed visual tree; gestures are refused otherwise.
        /// </summary>
        private bool IsDockPanelValid => _dockPanel != null && PresentationSource.FromVisual(_dockPanel) != null;

        public override GestureProgressResult HandleGestureProgress(GestureProgressEventArgs e)
        {
            if (IsDisposed || !IsDockPanelValid || _pageManager == null)
            {
                return GestureProgressResult.None;
            }

            if (_gestureHandler == null)
            {
                return base.HandleGestureProgress(e);
            }

            // The paging-capture test runs once per gesture, on the first progress event. After a
            // capture, every later progress event goes to the page manager.
            if (!_gestureHandler.HasTestedForPagingCapture)
            {
                _gestureHandler.TestForPagingCapture(e);
                if (_gestureHandler.ShouldCapturePaging)
                {
                    _pageManager.CapturePageGesture();
                }
            }

            if (_pageManager.IsPageGestureCaptured)
            {
                _pageManager.ProgressGesture(e);
                return GestureProgressResult.Capture;
            }

            if (_quickIndexControl != null)
            {
                _quickIndexControl.HandleGestureProgress(e);
                return GestureProgressResult.Capture;
            }
            return GestureProgressResult.None;
        }

        /// <summary>
        /// Completion goes to exactly one target: a captured page gesture first, then an open
        /// quick-index control, and otherwise the gesture handler. _gestureHandler is always
        /// cleared afterwards.
        /// </summary>
        public override void HandleGestureCompleted(GestureCompletedEventArgs e)
        {
            if (IsDisposed || e.Handled || _pageManager == null)
            {
                _gestureHandler = null;
                return;
            }

            ViewModel.StopAutoPaging();
            ViewModel.StopBandHighlightAnimation();

            if (_pageManager.IsPageGestureCaptured)
            {
                CompletePageGesture(e);
            }
            else if (_quickIndexControl != null)
            {
                CompleteQuickIndexGesture(e);
            }
            else
            {
                CompleteGestureHandler(e);
            }

            _gestureHandler = null;
            base.HandleGestureCompleted(e);
        }

        private void CompletePageGesture(GestureCompletedEventArgs e)
        {
            if (_pageManager.CompleteGesture(e))
            {
                TakeOwnershipOfInteractivityEvent(e);
            }
        }

        private void CompleteQuickIndexGesture(GestureCompletedEventArgs e)
        {
            TakeOwnershipOfInteractivityEvent(e);
            // The data is read before RemoveQuickIndexControl clears _quickIndexControl; the field
            // name and the text the view model resolves are then written into the interaction.
            QuickIndexData quickIndexData = _quickIndexControl.Data;
            RemoveQuickIndexControl();
            e.Interaction.QuickIndexFieldName = quickIndexData.FieldName;
            e.Interaction.QuickIndexText = ViewModel.HandleQuickIndexEnd(quickIndexData);
        }

        private void CompleteGestureHandler(GestureCompletedEventArgs e)
        {
            if (IsDockPanelValid && _gestureHandler != null)
            {
                _gestureHandler.Complete(e);
            }

            // If this is a details player and it stops, the gesture is marked handled.
            if (!IsDisposed && TypedPlayer.StopIfDetailsPlayer())
            {
                e.Handled = true;
            }
        }

        internal bool IsHeaderOrFooterBand(FrameworkElement band)
        {
            // Matches by reference against the band panels, so the header and footer bands must
            // already exist, which means HandlePlayerStarting has run.
            return ReferenceEquals(band, _headerBand.Panel) || ReferenceEquals(band, _footerBand.Panel);
        }

        internal bool IsHeaderBand(FrameworkElement band)
        {
            return ReferenceEquals(band, _headerBand.Panel);
        }

        internal bool IsFooterBand(FrameworkElement band)
        {
            return ReferenceEquals(band, _footerBand.Panel);
        }

        internal int IndexOfItemBandOnCurrentPage(FrameworkElement bandPanel)
        {
            return _pageManager.IndexOfItemBandOnCurrentPage(bandPanel);
        }

        private void RemoveQuickIndexControl()
        {
            if (_quickIndexControl != null)
            {
                _quickIndexControl.Remove();
                _quickIndexControl = null;
            }
        }

        /// <summary>
        /// The handler is cleared first, so even a disposed view drops it; a captured page gesture
        /// is canceled, or else any quick-index control is removed.
        /// </summary>
        public override void HandleGestureCanceled(GestureCanceledEventArgs e)
        {
            _gestureHandler = null;

            if (IsDisposed || _pageManager == null)
            {
                return;
            }

            if (_pageManager.IsPageGestureCaptured)
            {
                _pageManager.CancelGesture(e);
            }
            else if (_quickIndexControl != null)
            {
                RemoveQuickIndexControl();
            }

            base.HandleGestureCanceled(e);
        }

        #endregion Gestures

        /// <summary>
        /// The fade opacity is applied to every brush this view owns (background, layout colour,
        /// band and canvas backgrounds) and to each label, and then passed on to the page manager
        /// for its pages.
        /// </summary>
        protected override void HandleFadeOpacityChanged()
        {
            ApplyFadeOpacityToBackground();

            double opacity = FadeOpacity;
            Presentation.SetBrushOpacity(_layoutBackgroundColor, opacity);
            if (_headerBand != null)
            {
                SetFadeOpacityOnBand(_headerBand, opacity);
            }
            if (_footerBand != null)
            {
                SetFadeOpacityOnBand(_footerBand, opacity);
            }
            Presentation.SetBrushOpacity(_scrollContainer.Background, opacity);
            if (_pageManager != null)
            {
                _pageManager.FadeOpacity = opacity;
            }
        }

        private void SetFadeOpacityOnBand(WpfBand band, double opacity)
        {
            Presentation.SetBrushOpacity(band.Panel.Background, opacity);
            foreach (var label in band.Panel.Children.OfType<LiveDataLabel>())
            {
                label.FadeOpacity = opacity;
            }
        }

        /// <summary>
        /// Managed cleanup removes the quick-index control, disposes both bands and the page
        /// manager after unhooking its events, and detaches player events; the view model is
        /// disposed in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveQuickIndexControl();

                _headerBand?.Dispose();
                _footerBand?.Dispose();

                if (_pageManager != null)
                {
                    _pageManager.PageGestureCompleted -= PageManager_PageGestureCompleted;
                    _pageManager.CurrentPageReady -= PageManager_CurrentPageReady;
                    _pageManager.Dispose();
                }

                UnhookPlayerEvents();
            }

            ViewModel.Dispose();

            base.Dispose(disposing);
        }
    }
}
