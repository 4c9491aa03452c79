/*
 * Code-behind for a content tree view. It keeps the selected node in view and passes mouse presses
 * and moves to one drag helper, but only while the view model allows dragging. It also tells the
 * view model when the selected node is double-clicked.
 */
using ContentManager.UI.Controls;
using ContentManager.UI.ViewModels.DynamicUrls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentManager.UI.DynamicUrls
{
    /// <summary>
    /// Interaction logic for ContentBrowseControl.xaml
    /// </summary>
    public partial class ContentBrowseControl : UserControl
    {
        /// <summary>
        /// One instance receives both the button-down and the mouse-move calls, so both reach the
        /// same object in the order they occur.
        /// </summary>
        private readonly DragHelper _dragHelper = new DragHelper();

        public ContentBrowseControl()
        {
            InitializeComponent();
        }

        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // Only TreeViewItem senders are handled; for any other sender the event is left
            // unhandled and keeps routing.
            if (sender is TreeViewItem treeViewItem)
            {
                // At least expand all the node's parents in the tree.
                treeViewItem.BringIntoView();

                // Don't let the parent handlers see this event too.
                e.Handled = true;
            }
        }

        private void TreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The view model is read again on each event rather than cached, so a new DataContext
            // or a change to IsDragAllowed takes effect on the next press.
            if (DataContext is ContentBrowseViewModel viewModel && viewModel.IsDragAllowed)
            {
                _dragHelper.PreviewMouseLeftButtonDown(
                    sender,
                    e);
            }
        }

        private void TreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext is ContentBrowseViewModel viewModel && viewModel.IsDragAllowed)
            {
                // The view model's static IsDraggableItem is handed to the helper as a delegate
                // for it to call.
                _dragHelper.PreviewMouseMove(
                    sender,
                    e,
                    ContentBrowseViewModel.IsDraggableItem);
            }
        }

        private void TreeViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            var viewModel = DataContext as ContentBrowseViewModel;
            // Only a selected item raises the notification, so the view model acts on the item it
            // already holds as its selection.
            if (viewModel != null && treeViewItem.IsSelected)
            {
                viewModel.NotifyDoubleClickSelection();
            }
        }
    }
}
