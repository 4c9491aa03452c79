using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Gestures;
using Signage;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Routes one gesture on a playlist view to the player views under its start point, innermost
    /// first. The start is offered to each view until one captures it; progress then goes to the
    /// captor, or to every view until one captures; completion and cancellation go to the captor,
    /// or to every view until one handles the completion. A new dispatcher serves each gesture.
    /// </summary>
    internal class GestureDispatcher
    {
        /// <summary>Swipe speed threshold, in DIPs per second.</summary>
        private const double SwipeSpeedThreshold = 500;

        private readonly PlaylistPlayerView _playlistView;
        private readonly List<IPlayerView> _views = new List<IPlayerView>();
        private GestureProvider? _provider;
        private IPlayerView? _captor;

        public GestureDispatcher(PlaylistPlayerView playlistView)
        {
            _playlistView = playlistView ?? throw new ArgumentNullException(nameof(playlistView));
        }

        public void HandleGestureStarted(IGestureStartInfo info)
        {
            info.GetPosition(_playlistView, out var x, out var y);
            CollectViewsAt(new Point(x, y));

            foreach (var view in _views)
            {
                if (view.HandleGestureStarted(info) == GestureStartedResult.Capture)
                {
                    _captor = view;
                    break;
                }
            }

            if (_views.Count == 0)
                return;

            _provider = new GestureProvider
            {
                DragThresholDips = new PointD(ControlMetrics.Instance.DragThresholdX, ControlMetrics.Instance.DragThresholdY),
                SwipeSpeedThresholdDipsPerSec = SwipeSpeedThreshold
            };
            _provider.GestureProgress += Provider_GestureProgress;
            _provider.GestureCompleted += Provider_GestureCompleted;
            _provider.GestureCanceled += Provider_GestureCanceled;
            _provider.Start(info, _playlistView);
        }

        private void CollectViewsAt(Point point)
        {
            VisualTreeHelper.HitTest(_playlistView, null, result =>
            {
                for (var d = result.VisualHit; d != null; d = VisualTreeHelper.GetParent(d))
                {
                    if (d is IPlayerView view && !_views.Contains(view))
                        _views.Add(view);
                    if (ReferenceEquals(d, _playlistView))
                        break;
                }
                return HitTestResultBehavior.Stop;
            }, new PointHitTestParameters(point));
        }

        private IEnumerable<IPlayerView> Targets => _captor != null ? new[] { _captor } : _views;

        private void Provider_GestureProgress(object sender, GestureProgressEventArgs e)
        {
            foreach (var view in Targets)
            {
                if (view.HandleGestureProgress(e) == GestureProgressResult.Capture)
                {
                    _captor = view;
                    break;
                }
            }
        }

        private void Provider_GestureCompleted(object sender, GestureCompletedEventArgs e)
        {
            foreach (var view in Targets)
            {
                view.HandleGestureCompleted(e);
                if (e.Handled)
                    break;
            }
            Release();
        }

        private void Provider_GestureCanceled(object sender, GestureCanceledEventArgs e)
        {
            foreach (var view in Targets)
            {
                view.HandleGestureCanceled(e);
            }
            Release();
        }

        private void Release()
        {
            if (_provider == null)
                return;
            _provider.GestureProgress -= Provider_GestureProgress;
            _provider.GestureCompleted -= Provider_GestureCompleted;
            _provider.GestureCanceled -= Provider_GestureCanceled;
            _provider.Dispose();
            _provider = null;
        }
    }
}
