using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentManager.UI.Wpf.Controls;
using ContentManager.UI.ViewModels.DynamicUrls;

namespace ContentManager.UI.Wpf.DynamicUrls;

/// <summary>
/// Selects dynamic content that is being used in a signage layout and displays a preview.
/// </summary>
public partial class ContentBrowseControl
{
   private readonly DragHelper _dragHelper = new DragHelper();

   public ContentBrowseControl()
   {
      InitializeComponent();
   }

   #region Event Handlers

   /// <summary>
   /// Requests the selected tree view item to come into view when selected.
   /// </summary>
   /// <param name="sender"></param>
   /// <param name="e"></param>
   private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
   {
      // Only tree items handle this, and marking it handled keeps the routed event from bringing
      // parent items into view as well.
      if (sender is TreeViewItem item)
      {
         item.BringIntoView();
         e.Handled = true;
      }
   }

   /// <summary>
   /// Drag starts only when the view model allows it; otherwise the mouse events pass through
   /// untouched.
   /// </summary>
   private void TreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
   {
      if (DataContext is ContentBrowseViewModel viewModel)
      {
         if (viewModel.IsDragAllowed)
            _dragHelper.PreviewMouseLeftButtonDown(sender, e);
      }
   }

   private void TreeViewPreviewMouseMove(object sender, MouseEventArgs e)
   {
      if (DataContext is ContentBrowseViewModel viewModel)
      {
         if (viewModel.IsDragAllowed)
            _dragHelper.PreviewMouseMove(sender, e, ContentBrowseViewModel.IsDraggableItem);
      }
   }

   private void TreeViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
   {
      // Only the selected item reacts, since the bubbling event is also raised on parent items.
      if (sender is TreeViewItem selectedItem && DataContext is ContentBrowseViewModel contentBrowseViewModel && selectedItem.IsSelected)
      {
         contentBrowseViewModel.NotifyDoubleClickSelection();
      }
   }

   #endregion
}
