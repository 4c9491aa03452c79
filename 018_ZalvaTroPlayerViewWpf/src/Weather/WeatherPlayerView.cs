/*
 * Renders a weather content player as a DockPanel with an optional header band docked at the top
 * and a grid of forecast panels filling the rest. When the player starts or its Feed property
 * changes, the grid is cleared and rebuilt with one ConditionsView per forecast to show. Each
 * panel is then filled, starting at the content's item index and wrapping around the feed; a
 * language change refills the panels without rebuilding them. Gestures are hit-tested through
 * WeatherGestureHandler, which finds live-data labels under the point. Matched click behaviors run
 * here; otherwise the base view handles the gesture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.PlayerViewWpf.Gestures;
using Signage.Weather;
using FrameworkElement = System.Windows.FrameworkElement;
using System.Windows.Media;
using ZalvaTro.Download.Weather;

namespace ZalvaTro.PlayerViewWpf.Weather
{
    /// <summary>
    /// Builds the header strip from the layout's header item data. It creates a band view model of
    /// type Item sized to HeaderHeight, and gives each of its label view models a
    /// LiveDataLabelController inside one BandPanel. Disposal disposes that panel.
    /// </summary>
    internal class HeaderBand : IDisposable
    {
        private readonly LiveData.BandPanel _bandPanel;

        public FrameworkElement Element => _bandPanel;

        public HeaderBand(WeatherPlayerView playerView)
        {
            var bandTemplate = new Signage.LiveData.BandTemplate(playerView.TypedPlayer.Layout.HeaderItemData);
            var viewModel = LiveData.WpfLabelViewModel.CreateBandViewModel(Signage.LiveData.BandType.Item, bandTemplate,
                playerView.TypedPlayer.Context, playerView.TypedPlayer.Container);
            viewModel.Height = playerView.TypedPlayer.Layout.HeaderHeight;
            _bandPanel = new LiveData.BandPanel {Height = viewModel.Height};
            LiveData.WpfLabelViewModel.SetBandViewModel(_bandPanel, viewModel);

            foreach (var labelViewModel in viewModel.LabelViewModels)
            {
                var labelController = new LiveData.LiveDataLabelController(labelViewModel, _bandPanel);
                _bandPanel.AddLabel(labelController);
                labelController.Initialize();
            }
        }

        #region Disposable
        ~HeaderBand()
        {
            Dispose(disposing: false);
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                _bandPanel.Dispose();
            }

            IsDisposed = true;
        }
        #endregion
    }

    /// <summary>
    /// Hit-tests a panel's visual tree and passes each hit FrameworkElement that has a
    /// LiveDataLabelController to a callback. Gesture start registers the interactive behaviors of
    /// every hit label. Gesture completion stops at the first label whose behaviors match and
    /// exposes them in MatchingBehaviors.
    /// </summary>
    internal class WeatherGestureHandler
    {
        private readonly Visual _panel;

        /// <summary>
        /// Null until HandleGestureCompleted runs, and null if no label was hit. Otherwise it holds
        /// the result for the last label examined, which may be empty.
        /// </summary>
        public IEnumerable<InteractiveClickBehavior>? MatchingBehaviors { get; private set; }

        public WeatherGestureHandler(Visual panel)
        {
            _panel = panel;
        }

        public void HandleGestureStarted(IGestureStartInfo info)
        {
            info.GetPosition(_panel, out var hitX, out var hitY);
            var hitTestPosition = new Point(hitX, hitY);

            HitTestPanel(hitTestPosition, labelController =>
            {
                info.RegisterResponse(labelController.Label,
                    GestureUtils.HitTestInteractiveBehaviors(labelController.LabelViewModel.FieldData.ClickBehaviors));
                // Continue lets every label under the point register a response, not only the
                // topmost one.
                return HitTestResultBehavior.Continue;
            });
        }

        public void HandleGestureCompleted(GestureCompletedEventArgs e)
        {
            IEnumerable<InteractiveClickBehavior>? matchingBehaviors = null;

            // The completion position is in screen coordinates and is converted with
            // PointFromScreen. That call requires the panel to be connected to a
            // PresentationSource, which is why the view checks IsPanelValid first.
            HitTestPanel(_panel.PointFromScreen(e.HitTestPosition), labelController =>
            {
                var viewModel = labelController.LabelViewModel;

                matchingBehaviors = e.FindMatchingBehaviors(viewModel.FieldData.ClickBehaviors);

                if (matchingBehaviors.Any())
                {
                    e.Interaction.FieldValue = viewModel.FieldDataValue;
                    // Stop ends the hit test at the first label with matching behaviors, after its
                    // field value has been copied onto the interaction.
                    return HitTestResultBehavior.Stop;
                }

                return HitTestResultBehavior.Continue;
            });

            MatchingBehaviors = matchingBehaviors;
        }

        private void HitTestPanel(Point hitTestPosition, Func<LiveData.LiveDataLabelController, HitTestResultBehavior> callback)
        {
            // A null filter visits every visual, and results arrive topmost first. Hits without a
            // label controller simply continue.
            VisualTreeHelper.HitTest(_panel, null, result =>
                {
                    var behavior = HitTestResultBehavior.Continue;
                    if (result.VisualHit is FrameworkElement element)
                    {
                        var labelController = LiveData.LiveDataLabelController.GetLiveDataLabelController(element);
                        if (labelController != null) behavior = callback(labelController);
                    }

                    return behavior;
                },
                new PointHitTestParameters(hitTestPosition));
        }
    }

    public class WeatherPlayerView : TypedContentPlayerView<WeatherPlayer>
    {
        private HeaderBand? _headerBand;
        private DockPanel? _panel;
        private Grid? _conditionsGrid;

        /// <summary>
        /// Holds the panels in grid order, so list position equals column or row index.
        /// </summary>
        private readonly List<ConditionsView> _conditionsViews = new();

        public WeatherPlayerView(WeatherPlayer player, RegionPlayerView regionView) : base(player, regionView)
        {
        }

        protected override Task HandlePlayerStarting(Signage.Contents.StartingEventArgs e)
        {
            // Create and add the panel
            _panel = new DockPanel();
            if (!GpuIssueWorkaround.IsClippingDisabled)
                _panel.ClipToBounds = true;

            // Add optional header
            if (TypedPlayer.Layout.ShowHeader)
            {
                _headerBand = new HeaderBand(this);
                DockPanel.SetDock(_headerBand.Element, Dock.Top);
                _panel.Children.Add(_headerBand.Element);
            }

            // Add conditions grid
            _conditionsGrid = new Grid();
            // DockPanel's last child fills the remaining space by default, so the grid takes
            // whatever the header leaves.
            _panel.Children.Add(_conditionsGrid);

            // Add panel to the view
            Children.Add(_panel);

            // Populate the grid
            HandleFeedUpdated();

            return Task.CompletedTask;
        }

        protected override async Task HandlePlayerPropertyChanged(string propertyName)
        {
            // A feed change rebuilds the panels instead of going to the base class; every other
            // property change goes to the base.
            if (propertyName == nameof(TypedPlayer.Feed))
            {
                HandleFeedUpdated();
            }
            else
            {
                await base.HandlePlayerPropertyChanged(propertyName);
            }
        }

        protected override void HandleLanguageChanged(string newLanguage)
        {
            base.HandleLanguageChanged(newLanguage);
            PopulateForecastPanels();
        }

        /// <summary>
        /// Returns early when the view is disposed, has not started (grid is null) or has no feed;
        /// in those cases the existing panels stay as they are. The panel count is the smaller of
        /// the forecast count and the content's Items. For example, 7 forecasts with Items 4 give 4
        /// panels.
        /// </summary>
        private void HandleFeedUpdated()
        {
            // Check again to avoid racing notices from other threads
            if (IsDisposed || _conditionsGrid == null)
                return;

            var feed = TypedPlayer.Feed;
            if (feed == null)
                return;

            // Clearing first disposes the old views and removes their grid definitions, so
            // AddToGrid's new indexes start from 0 again.
            ClearConditionsGrid();

            // Add panels to grid
            var count = Math.Min(feed.ForecastCount, TypedPlayer.TypedContent.Items);
            for (int i = 0; i < count; i++)
            {
                var conditionsView = new ConditionsView(this);
                conditionsView.AddToGrid(_conditionsGrid, i);
                _conditionsViews.Add(conditionsView);
            }

            PopulateForecastPanels();
        }

        private void PopulateForecastPanels()
        {
            // Check again to avoid racing notices from other threads
            if (IsDisposed || _conditionsGrid == null)
                return;

            var feed = TypedPlayer.Feed;
            if (feed == null)
                return;

            // The first panel shows forecast ItemIndex - 1, capped at the last forecast; each
            // following panel advances by one and wraps modulo ForecastCount. Example: ItemIndex
            // 6, 5 forecasts and 3 panels give indexes 4, 0 and 1. With no forecasts, count is 0
            // and the modulo is never reached.
            var forecastIndex = Math.Min(TypedPlayer.TypedContent.ItemIndex - 1, feed.ForecastCount - 1);
            var count = Math.Min(_conditionsViews.Count, feed.ForecastCount);
            for (int i = 0; i < count; i++)
            {
                var conditionsView = _conditionsViews[i];
                conditionsView.SetForecast(feed, forecastIndex);
                forecastIndex += 1;
                forecastIndex %= feed.ForecastCount;
            }
        }

        /// <summary>
        /// A fresh handler is created for each gesture. It only registers responses on info, and
        /// the result still comes from the base class.
        /// </summary>
        public override GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
        {
            if (IsDisposed)
                return GestureStartedResult.None;

            if (IsPanelValid)
            {
                var handler = new WeatherGestureHandler(_panel);
                handler.HandleGestureStarted(info);
            }

            return base.HandleGestureStarted(info);
        }

        /// <summary>
        /// True only when the panel exists and is attached to a presentation source, which hit
        /// testing and PointFromScreen need.
        /// </summary>
        private bool IsPanelValid
        {
            get
            {
                return _panel != null && PresentationSource.FromVisual(_panel) != null;
            }
        }

        public override void HandleGestureCompleted(GestureCompletedEventArgs e)
        {
            if (IsDisposed)
                return;

            IEnumerable<InteractiveClickBehavior>? matchingInteractiveClickBehaviors;
            if (IsPanelValid)
            {
                var handler = new WeatherGestureHandler(_panel);
                handler.HandleGestureCompleted(e);
                matchingInteractiveClickBehaviors = handler.MatchingBehaviors;
            }
            else
            {
                matchingInteractiveClickBehaviors = null;
            }

            // Matched label behaviors take over the gesture, and the base class is called only
            // when none matched.
            if (matchingInteractiveClickBehaviors != null &&
                matchingInteractiveClickBehaviors.Any())
            {
                PerformInteractivityBehaviors(matchingInteractiveClickBehaviors, e);
            }
            else
            {
                base.HandleGestureCompleted(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // The header and the conditions panels are released before the base class disposes.
            if (disposing)
            {
                if (_headerBand != null)
                {
                    _headerBand.Dispose();
                    _headerBand = null;
                }
                ClearConditionsGrid();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposes every ConditionsView, then empties the grid's children and the list. It clears
        /// column definitions for the horizontal arrangement and row definitions otherwise,
        /// matching what AddToGrid adds.
        /// </summary>
        private void ClearConditionsGrid()
        {
            if (_conditionsGrid == null)
                return;

            foreach (var conditionsView in _conditionsViews)
            {
                conditionsView.Dispose();
            }

            _conditionsGrid.Children.Clear();
            _conditionsViews.Clear();

            if (TypedPlayer.Layout.PanelArrangement == WeatherConditionsLayout.Arrangement.Horizontal)
            {
                _conditionsGrid.ColumnDefinitions.Clear();
            }
            else
            {
                _conditionsGrid.RowDefinitions.Clear();
            }
        }
    }
}
