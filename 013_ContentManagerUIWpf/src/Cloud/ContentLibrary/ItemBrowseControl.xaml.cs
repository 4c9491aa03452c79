/*
 * Code-behind for a tree of folders and items. It forwards each TreeViewItem's expand, collapse
 * and select events to the ItemBrowseViewModel held in DataContext, passing along the
 * FolderViewModel or ItemViewModelBase bound to that node. Expansion goes through the view model's
 * async ExpandAsync, while collapse and selection are synchronous.
 */
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;

namespace ContentManager.UI.Wpf.Cloud.ContentLibrary
{
    public partial class ItemBrowseControl : UserControl
    {
        public ItemBrowseControl()
        {
            InitializeComponent();
        }

        // Event Handlers ////////////////////////////////////////////////////////

        private async void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                var folderViewModel = treeViewItem.DataContext as FolderViewModel;
                if (folderViewModel != null)
                {
                    // Only nodes bound to a FolderViewModel are expanded through the view model;
                    // nodes of any other type are left unhandled.
                    await (DataContext as ItemBrowseViewModel).ExpandAsync(folderViewModel);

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
                    var viewModel = DataContext as ItemBrowseViewModel;
                    viewModel.Collapse(folderViewModel);

                    e.Handled = true;
                }
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                var viewModel = DataContext as ItemBrowseViewModel;
                // A node whose DataContext is not an ItemViewModelBase sets SelectedItem to null.
                // The selected node is then scrolled into view.
                viewModel.SelectedItem = treeViewItem.DataContext as ItemViewModelBase;

                treeViewItem.BringIntoView();

                e.Handled = true;
            }
        }
    }
}
