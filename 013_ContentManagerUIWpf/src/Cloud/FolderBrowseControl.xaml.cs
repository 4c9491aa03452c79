/*
 * Code-behind for a folder tree that routes each TreeViewItem's expand and collapse to static
 * FolderBrowseViewModel methods, passing the node's FolderViewModel. Selection is recorded on the
 * FolderBrowseViewModel in DataContext. All three handlers run synchronously and mark the event
 * handled once they act on it.
 */
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud;

namespace ContentManager.UI.Wpf.Cloud
{
    public partial class FolderBrowseControl : UserControl
    {
        public FolderBrowseControl()
        {
            InitializeComponent();
        }

        // Event Handlers ////////////////////////////////////////////////////////

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                var folderViewModel = treeViewItem.DataContext as FolderViewModel;
                if (folderViewModel != null)
                {
                    // Expand is static, so no view model instance is needed here; nodes not bound
                    // to a FolderViewModel are left unhandled.
                    FolderBrowseViewModel.Expand(folderViewModel);

                    // Marking the routed event handled stops ancestor TreeViewItems from
                    // processing the same expansion as it bubbles up.
                    e.Handled = true;
                }
            }
        }

        private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                var folderViewModel = treeViewItem.DataContext as FolderViewModel;
                if (folderViewModel != null)
                {
                    FolderBrowseViewModel.Collapse(folderViewModel);

                    e.Handled = true;
                }
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                var viewModel = DataContext as FolderBrowseViewModel;
                // A node whose DataContext is not a FolderViewModel sets the selection to null.
                viewModel.SelectedItem = treeViewItem.DataContext as FolderViewModel;

                treeViewItem.BringIntoView();

                e.Handled = true;
            }
        }
    }
}
