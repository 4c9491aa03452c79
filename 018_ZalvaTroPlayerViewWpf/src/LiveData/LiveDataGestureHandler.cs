/*
 * Routes a pointer or touch gesture over a live data player view to the labels and bands under it.
 * The constructor hit-tests the dock panel at the gesture's start point and keeps any quick index
 * label controller found there. TestForPagingCapture later decides whether a swipe should page the
 * data, using that controller and a second hit test. Complete hit-tests the end point and offers
 * the gesture to each hit label and then to each hit band, stopping once e.Handled is set. Before
 * acting on a gesture, a handler takes ownership of the interactivity event through the player
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;
using Signage.LiveData;
using ZalvaTro.PlayerViewWpf.Gestures;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    /// <summary>
    /// Handles gestures for a LiveDataPlayerView
    /// </summary>
    internal class LiveDataGestureHandler
    {
        private readonly LiveDataPlayerView _playerView;
        private readonly DockPanel _dockPanel;
        private readonly IGestureStartInfo _info;

        /// <summary>
        /// Both are read from the player view on every access rather than cached.
        /// </summary>
        private LiveDataPlayer Player { get { return _playerView.TypedPlayer; } }
        private LiveDataViewModel ViewModel { get { return _playerView.ViewModel; } }

        /// <summary>
        /// Set only in the constructor from the start-point hit test; null means the gesture did
        /// not start on such a label, which TestForPagingCapture relies on.
        /// </summary>
        public LiveDataLabelController QuickIndexLabelController { get; private set; }

        public bool HasTestedForPagingCapture { get; private set; }
        /// <summary>
        /// Stays false unless TestForPagingCapture finds swipe paging enabled and nothing
        /// interactive under the start point.
        /// </summary>
        public bool ShouldCapturePaging { get; private set; }

        public LiveDataGestureHandler(LiveDataPlayerView playerView, DockPanel dockPanel, IGestureStartInfo info)
        {
            if (playerView == null)
                throw new ArgumentNullException("playerView");
            if (dockPanel == null)
                throw new ArgumentNullException("dockPanel");
            if (info == null)
                throw new ArgumentNullException("info");

            _playerView = playerView;
            _info = info;
            _dockPanel = dockPanel;
            
            var hitHandler = new GestureStartHitTestHandler(playerView, info);
            double x, y;
            // The start position is read relative to the dock panel, so no screen conversion is
            // needed here, unlike the later hit tests.
            info.GetPosition(dockPanel, out x, out y);
            HitTestDockPanel(new Point(x, y), hitHandler);
            QuickIndexLabelController = hitHandler.QuickIndexLabelController;
        }

        private void HitTestDockPanel(Point hitTestPosition, ILiveDataHitTestHandler handler)
        {
            // WPF visits the visuals under the point from topmost down, and the handler's return
            // value decides whether the walk goes on. An element with a label controller is
            // offered only as a label, even if it also carries a band view model; elements with
            // neither are passed over.
            VisualTreeHelper.HitTest(
                _dockPanel,
                null,
                result =>
                {
                    var element = result.VisualHit as FrameworkElement;
                    if (element != null)
                    {
                        var labelController = LiveDataLabelController.GetLiveDataLabelController(element);
                        if (labelController != null)
                        {
                            return handler.HandleLabelHit(labelController);
                        }
                        var bandViewModel = WpfLabelViewModel.GetBandViewModel(element);
                        if (bandViewModel != null)
                        {
                            return handler.HandleBandHit(element, bandViewModel);
                        }
                    }
                    return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(hitTestPosition));
        }

        public void TestForPagingCapture(GestureProgressEventArgs e)
        {
            if (QuickIndexLabelController == null)
            {
                // With swipe paging off in both directions, the hit test is skipped and
                // ShouldCapturePaging keeps its value.
                if (Player.PaginateOnHorizontalSwipe || Player.PaginateOnVerticalSwipe)
                {
                    var hitHandler = new GestureProgressHitTestHandler(_playerView, e);
                    // StartPosition is in screen coordinates and must be converted into dock panel
                    // space before hit testing.
                    HitTestDockPanel(_dockPanel.PointFromScreen(e.StartPosition), hitHandler);

                    ShouldCapturePaging = hitHandler.HitElement == null;
                }
            }
            // Set even when the checks above were skipped, so callers can tell the test has run.
            HasTestedForPagingCapture = true;
        }

        public void Complete(GestureCompletedEventArgs e)
        {
            var hitHandler = new GestureCompleteHitTestHandler();
            HitTestDockPanel(_dockPanel.PointFromScreen(e.HitTestPosition), hitHandler);
            // Labels take precedence over bands; bands are tried only if no label handled the
            // gesture.
            foreach (var label in hitHandler.HitLabels)
            {
                HandleLabelGestureCompleted(label, e);
                if (e.Handled)
                    break;
            }
            if (!e.Handled)
            {
                foreach (var band in hitHandler.HitBands)
                {
                    HandleBandGestureCompleted(band, e);
                    if (e.Handled)
                        break;
                }
            }
        }

        private void HandleLabelGestureCompleted(FrameworkElement label, GestureCompletedEventArgs e)
        {
            var labelController = LiveDataLabelController.GetLiveDataLabelController(label);
            // A hit label should carry a controller; if it does not, the error is logged and the
            // gesture is left unhandled.
            if (labelController == null)
            {
                Logging.Logger.Error("HandleLabelGestureCompleted: labelController was null.");
                return;
            }

            var viewModel = labelController.LabelViewModel;
            var bandElement = labelController.Band;

            var paginationData = viewModel.FieldData as PaginationData;
            if (paginationData != null)
            {
                // Pagination labels react only to touch: the field value and pagination kind are
                // recorded on the interaction before the view model pages.
                if (e.GestureType == GestureType.Touch)
                {
                    _playerView.TakeOwnershipOfInteractivityEvent(e);

                    var kind = paginationData.Kind;
                    e.Interaction.FieldValue = viewModel.FieldDataValue;
                    e.Interaction.LabelPagination = kind;

                    ViewModel.HandlePageClick(kind);
                }
            }
            else
            {
                var bandViewModel = WpfLabelViewModel.GetBandViewModel(bandElement);
                // A touch on a label in a header or footer band with highlight behavior toggles
                // that label's highlight, and the band's resulting filter is applied to the data.
                if (_playerView.IsHeaderOrFooterBand(bandElement) && e.GestureType == GestureType.Touch && bandViewModel.HasHighlightedLabelBehavior)
                {
                    _playerView.TakeOwnershipOfInteractivityEvent(e);

                    e.Interaction.ToggleFieldValue = viewModel.FieldDataValue;
                    bandViewModel.ToggleHighlightedLabel(viewModel);
                    ViewModel.ApplyHighlightFilter(bandViewModel.HighlightedFilter);
                }
                else if (!String.IsNullOrEmpty(viewModel.FieldDataValue))
                {
                    // Values from several hit labels are joined with "|": an existing "A" plus a
                    // label value "B" gives "A|B".
                    if (String.IsNullOrEmpty(e.Interaction.FieldValue))
                        e.Interaction.FieldValue = viewModel.FieldDataValue;
                    else
                        e.Interaction.FieldValue = e.Interaction.FieldValue + "|" + viewModel.FieldDataValue;
                }
            }

            // Click behaviors are checked for every label whatever happened above, and where they
            // run depends on the kind of band holding the label.
            var matches = e.FindMatchingBehaviors(viewModel.FieldData.ClickBehaviors);
            if (matches.Any())
            {
                _playerView.TakeOwnershipOfInteractivityEvent(e);
                if (_playerView.IsHeaderBand(bandElement))
                {
                    ViewModel.PerformHeaderInteractivityBehaviors(matches);
                }
                else if (_playerView.IsFooterBand(bandElement))
                {
                    ViewModel.PerformFooterInteractivityBehaviors(matches);
                }
                else
                {
                    // A negative index means the band is not an item band on the current page, so
                    // the behaviors run as group-by behaviors. For an item band, DataIndex is
                    // added: with DataIndex 20 and page index 3, the behaviors run for item 23.
                    var itemIndex = _playerView.IndexOfItemBandOnCurrentPage(bandElement);
                    if (itemIndex >= 0)
                    {
                        ViewModel.PerformInteractivityBehaviors(matches, ViewModel.DataIndex + itemIndex);
                    }
                    else
                    {
                        ViewModel.PerformGroupByBehaviors(matches);
                    }
                }
            }
        }

        private void HandleBandGestureCompleted(FrameworkElement band, GestureCompletedEventArgs e)
        {
            // Bands that are not item bands on the current page are ignored entirely.
            var itemIndex = _playerView.IndexOfItemBandOnCurrentPage(band);
            if (itemIndex < 0)
                return;
            // The highlight moves to the band for any gesture type, before the touch and non-touch
            // paths split.
            ViewModel.SetHighlightedIndex(itemIndex);
            if (e.GestureType == GestureType.Touch)
            {
                bool showDetails;
                IEnumerable<InteractiveClickBehavior> matchingBehaviors;
                // For touch, the view model decides whether details open and which behaviors
                // match. The event is claimed only if one of those applies; otherwise it stays
                // unhandled and the loop in Complete moves to the next band.
                ViewModel.HandleBandTouch(ViewModel.DataIndex + itemIndex, out showDetails, out matchingBehaviors);
                if (showDetails || (matchingBehaviors != null && matchingBehaviors.Any()))
                {
                    _playerView.TakeOwnershipOfInteractivityEvent(e);

                    e.Interaction.ShowDetails = showDetails;
                    return;
                }
            }
            else
            {
                // Other gesture types match against the free-form layout's click behaviors rather
                // than a label's.
                var matches = e.FindMatchingBehaviors(Player.FreeFormLayout.ClickBehaviors);
                if (matches.Any())
                {
                    _playerView.TakeOwnershipOfInteractivityEvent(e);
                    // As in the tap path, DataIndex is added to turn the page-relative index into
                    // a dataset index.
                    ViewModel.PerformInteractivityBehaviors(matches, ViewModel.DataIndex + itemIndex);
                }
            }
        }
    }
}
