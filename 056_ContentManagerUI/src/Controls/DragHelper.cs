/*
 * Starts a WPF drag-and-drop move once the left button, pressed over an element, has travelled
 * past the system drag threshold. The host forwards its preview mouse-down and mouse-move events
 * in that order, and the stored press point links the two calls. CloseDialogMessage only carries a
 * nullable dialog result.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ContentManager.UI.Controls
{
    internal class CloseDialogMessage
    {
        private readonly bool? _dialogResult;

        public CloseDialogMessage(bool? dialogResult)
        {
            _dialogResult = dialogResult;
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
        }
    }

    public class DragHelper
    {
        private bool IsDragging { get; set; }
        private Point? _startDragDropPoint;
        /// <summary>
        /// Must run before PreviewMouseMove; without a stored press point no drag starts.
        /// </summary>
        public void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startDragDropPoint = e.GetPosition(null);  // gets mouse position relative to top-left of the app window
        }

        public void PreviewMouseMove(object sender, MouseEventArgs e, Predicate<object> itemCheckPredicate)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _startDragDropPoint != null && !IsDragging)
            {
                Point position = e.GetPosition(null);  // !! Note the list item position vs. previous mouse position, or it'll DragDrop every MouseMove event!
                // Either axis over its threshold is enough: if the horizontal threshold were 4, a
                // move of 5 pixels right and 0 down would start the drag.
                if (Math.Abs(position.X - _startDragDropPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _startDragDropPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    IsDragging = true;
                    FrameworkElement ctrl = e.OriginalSource as FrameworkElement;  // control that contains the dragged content
                    FrameworkElement parent = ctrl;
                    if (parent != null)
                    {
                        // A null predicate lets any data context be dragged; otherwise the
                        // element's DataContext must pass it.
                        if ((itemCheckPredicate ==null) || (itemCheckPredicate(parent.DataContext)))
                        {
                            DragDrop.DoDragDrop(parent, parent.DataContext, DragDropEffects.Move);
                        }
                    }

                    // DoDragDrop blocks until the drop ends, so clearing the point here means a
                    // new press is needed before another drag.
                    _startDragDropPoint = null;
                    IsDragging = false;
                }
            }
        }

    }
}
