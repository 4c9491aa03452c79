/*
 * Starts a Move drag-and-drop once the mouse, with the left button held, moves past the system
 * drag thresholds from where the button was pressed. The drag carries the DataContext of the
 * element under the mouse. Callers forward both preview mouse events, and a press must come first
 * to record the start point.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.Controls
{
    public class DragHelper
    {
        private Point? _startDragDropPoint;
        bool IsDragging { get; set; }

        public void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing null measures the position against the root element, so the start point and
            // later move points share one coordinate space.
            _startDragDropPoint = e.GetPosition(null);
        }

        public void PreviewMouseMove(object sender, MouseEventArgs e, Predicate<object> itemCheckPredicate)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                _startDragDropPoint != null &&
                !IsDragging)
            {
                var position = e.GetPosition(null);
                // For example, with a horizontal threshold of 4, moving from X 10 to X 15
                // (difference 5) starts the drag, while moving to X 13 does not.
                if (Math.Abs(position.X - _startDragDropPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _startDragDropPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    IsDragging = true;
                    StartOperation(e);
                    // DoDragDrop blocks until the drop ends. Clearing the start point afterwards
                    // means a new press is needed before another drag.
                    _startDragDropPoint = null;
                    IsDragging = false;
                }
            }

            void StartOperation(MouseEventArgs args)
            {
                if (args.OriginalSource is FrameworkElement control)
                {
                    // A null predicate accepts any element; otherwise the DataContext must pass
                    // the check.
                    if (itemCheckPredicate == null || itemCheckPredicate(control.DataContext))
                    {
                        DragDrop.DoDragDrop(control, control.DataContext, DragDropEffects.Move);
                    }
                }
            }
        }
    }
}
