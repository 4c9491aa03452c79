/*
 * Canvas that hosts MoveResizeContent items and coordinates their selection and drags. It
 * subscribes to each content child's selection and bounds events, and redraws a single selection
 * adorner around the bounding rectangle of the selected items. Clicks on the empty background
 * start a rubber band and ask listeners to clear the selection. Transfer settings and resize start
 * and stop pass to listeners through events, which the thumbs reach through GetTransferInfo,
 * StartResizing and StopResizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.Util;
using Point = System.Windows.Point;

namespace ContentManager.UI.Wpf.Controls
{
    public class MutableCanvas : Canvas
    {
        private Point? _dragStartPoint;
        private SelectionAdorner _selection;

        public MutableCanvas()
        {
            // A transparent background keeps empty areas hit-testable, so background clicks reach
            // OnMouseDown.
            Background = Brushes.Transparent;
            ClipToBounds = true;

            Unloaded += This_Unloaded;
        }

        private void This_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_selection != null)
            {
                // Dropping the adorner on unload lets the Selection getter build a fresh one on
                // the next access.
                this.RemoveAdorner(_selection);
                _selection = null;
            }
        }

        public SelectionAdorner Selection
        {
            get
            {
                if (_selection == null)
                {
                    // The adorner is created lazily and stays collapsed until UpdateSelection
                    // finds selected items; the second AddAdorner argument is 1 here and 2 for the
                    // rubber band.
                    _selection = new SelectionAdorner(this) { Visibility = Visibility.Collapsed };
                    this.AddAdorner(_selection, 1);
                }
                return _selection;
            }
        }

        /// <summary>
        /// Only visible MoveResizeContent children count, and each access builds a new list, so
        /// callers get a snapshot.
        /// </summary>
        public IEnumerable<IDragElement> ContentItems => Children.OfType<MoveResizeContent>().Where(c => c.IsVisible).ToList();
        public IEnumerable<IDragElement> SelectedItems => ContentItems.Where(c => c.IsSelected).ToList();
        public IEnumerable<IDragElement> NonSelectedItems => ContentItems.Except(SelectedItems).ToList();

        public event EventHandler DeselectAllRequested;

        private void OnDeselectAllRequested(EventArgs e)
        {
            DeselectAllRequested?.Invoke(this, e);
        }

        public void DeselectAll()
        {
            // SelectedItems is a copied list, so changing IsSelected, which triggers
            // UpdateSelection, does not disturb the loop.
            foreach (IDragElement element in SelectedItems)
            {
                element.IsSelected = false;
            }
        }

        public event EventHandler<FieldEventArgs<TransferInfo>> TransferInfoRequested;

        private void OnTransferInfoRequested(FieldEventArgs<TransferInfo> e)
        {
            TransferInfoRequested?.Invoke(this, e);
        }

        public TransferInfo GetTransferInfo()
        {
            // The result comes from whichever handler fills Value; StartDrag throws when it ends
            // up null.
            FieldEventArgs<TransferInfo> e = new FieldEventArgs<TransferInfo>();
            OnTransferInfoRequested(e);
            return e.Value;
        }

        public event EventHandler ResizeStarting;

        private void OnResizeStarting(EventArgs e)
        {
            ResizeStarting?.Invoke(this, e);
        }

        public void StartResizing()
        {
            OnResizeStarting(EventArgs.Empty);
        }

        public event EventHandler ResizeStopped;

        private void OnResizeStopped(EventArgs e)
        {
            ResizeStopped?.Invoke(this, e);
        }

        public void StopResizing()
        {
            // Markers shown while snapping are hidden before listeners are told that the resize
            // stopped.
            Selection.Selection.HideMarkers();
            OnResizeStopped(EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Only presses on the canvas itself, not on a child, start a rubber band; the canvas
            // raises a request rather than deselecting on its own.
            if (ReferenceEquals(e.Source, this))
            {
                _dragStartPoint = e.GetPosition(this);
                OnDeselectAllRequested(EventArgs.Empty);
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Releasing the left button ends tracking, so a move without a press never draws a
                // rubber band.
                _dragStartPoint = null;
            }
            if (_dragStartPoint.HasValue)
            {
                AdornerExtensions.AddAdorner(this, new RubberbandAdorner(this, _dragStartPoint), 2);
                e.Handled = true;
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // Unsubscribing a removed item and refreshing the frame keeps a removed selected item
            // from staying inside the selection rectangle.
            if (visualRemoved is MoveResizeContent removed)
            {
                removed.IsSelectedChanged -= Content_IsSelectedChanged;
                removed.BoundsChanged -= Content_BoundsChanged;
                UpdateSelection();
            }
            if (visualAdded is MoveResizeContent added)
            {
                added.IsSelectedChanged += Content_IsSelectedChanged;
                added.BoundsChanged += Content_BoundsChanged;
            }
        }

        private void Content_IsSelectedChanged(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        private void Content_BoundsChanged(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            var selectedItems = SelectedItems.ToList();
            if (selectedItems.Any())
            {
                Rect boundingRectangle = GetBoundingRectangle(selectedItems);

                SetLeft(Selection.Selection, boundingRectangle.Left);
                SetTop(Selection.Selection, boundingRectangle.Top);
                Selection.Selection.Width = boundingRectangle.Width;
                Selection.Selection.Height = boundingRectangle.Height;

                Selection.Visibility = Visibility.Visible;
            }
            else
            {
                Selection.Visibility = Visibility.Collapsed;
            }
        }

        internal static Rect GetBoundingRectangle(IEnumerable<IDragElement> items)
        {
            double minLeft = double.MaxValue;
            double minTop = double.MaxValue;
            double maxRight = double.MinValue;
            double maxBottom = double.MinValue;
            // Each item is cast to FrameworkElement and measured by its Canvas.Left and Canvas.Top
            // and its Width and Height properties. Example: items at (10,20) sized 50x30 and at
            // (40,5) sized 20x100 give left 10, top 5, right 60 and bottom 105, so the result is
            // Rect(10, 5, 50, 100).
            foreach (FrameworkElement content in items)
            {
                minLeft = Math.Min(GetLeft(content), minLeft);
                minTop = Math.Min(GetTop(content), minTop);
                maxRight = Math.Max(GetLeft(content) + content.Width, maxRight);
                maxBottom = Math.Max(GetTop(content) + content.Height, maxBottom);
            }
            return new Rect(new Point(minLeft, minTop), new Point(maxRight, maxBottom));
        }
    }
}
