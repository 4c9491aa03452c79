/*
 * Code-behind for a WPF dialog that edits an app's content feed through
 * AppContentFeedSelectionViewModel. The public constructor chains to the private one, which loads
 * the XAML. It then creates a preview player service for this window, makes the view model the
 * DataContext, initializes it with preview data and attaches the preview panel. Drag and drop
 * reorders feed items or adds content browse items, either at a target item or on the list itself.
 * Closing the window cleans up the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentManager.UI.Controls;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Preview;
using GalaSoft.MvvmLight;

namespace ContentManager.UI.Apps
{
    /// <summary>
	/// Interaction logic for AppContentFeedParameterDialog.xaml
	/// </summary>
	public partial class AppContentFeedParameterDialog : Window
    {
        private readonly DragHelper _listBoxDragHelper = new DragHelper();
        
        public AppContentFeedParameterDialog(AppContentFeedSelectionViewModel viewModel)
            : this()
        {
            var playlistPlayerService = Wpf.Preview.PreviewUtil.CreatePlaylistPlayerServiceWpf(this);

            // A null view model is rejected before the DataContext or preview are set up.
            ViewModel = viewModel ?? throw new ArgumentException("A view model must be supplied.", "viewModel");
            DataContext = ViewModel;

            var initData = new PreviewInitializationData(playlistPlayerService, 
                PreviewControllerFactoryHost.HostedFactory, 
                new PreviewDataFactory());
            
            // ContentPreviewViewModel is read only after Initialize has received the preview
            // services.
            viewModel.Initialize(initData);

            PreviewPanel.SetViewModel(ViewModel.ContentPreviewViewModel);
        }
        
        private AppContentFeedParameterDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Treats the view model's Closing event as acceptance of the dialog.
        /// </summary>
        private void ViewModel_Closing(object sender, EventArgs e)
        {
            DetachEventHandlers();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Passes this window and the WinForms control to a shared presentation helper and returns
        /// its nullable result.
        /// </summary>
        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        private AppContentFeedSelectionViewModel ViewModel { get; set; }
        
        /// <summary>
        /// Runs on every close, including after OK, so the view model is always cleaned up.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.Cleanup();
            DetachEventHandlers();
        }

        private void DetachEventHandlers()
        {
        }
        
        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                if (element.DataContext is ContentFeedItem targetListBoxItem)
                {
                    ContentFeedItem movedListBoxItem;
                    // A dragged feed item means a reorder. Otherwise a content browse item is
                    // inserted relative to the target item.
                    if (TryGetData(e, out movedListBoxItem))
                    {
                        // re-order items with the listbox
                        ViewModel.MoveContentFeedItem(movedListBoxItem, targetListBoxItem);
                    }
                    else
                    {
                        ContentBrowseItem contentBrowseItem;
                        if (TryGetData(e, out contentBrowseItem))
                        {
                            // Add the item to the feed
                            ViewModel.AddContentFeedItem(contentBrowseItem, targetListBoxItem);
                        }
                    }
                }
            }

            // Marking the drop handled stops handlers further up the element tree, such as the
            // list-level drop, from adding the item a second time.
            e.Handled = true;
        }
        
        /// <summary>
        /// A drop on the list outside any item adds the browse item without a target. Other
        /// payloads are ignored.
        /// </summary>
        private void ListBox_Drop(object sender, DragEventArgs e)
        {
            ContentBrowseItem contentBrowseItem;
            if (TryGetData(e, out contentBrowseItem))
            {
                ViewModel.AddContentFeedItem(contentBrowseItem);
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _listBoxDragHelper.PreviewMouseLeftButtonDown(sender, e);
        }

        private void ListBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            _listBoxDragHelper.PreviewMouseMove(sender, e, null);
        }

        private bool TryGetData<T>(DragEventArgs e, out T data) where T : class
        {
            // Looks the payload up by exact type; a missing or differently typed payload yields
            // null and false.
            data = e.Data.GetData(typeof(T)) as T;
            return data != null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // OK only closes with a true result; Window_Closing then cleans up.
            DialogResult = true;
            Close();
        }
    }
}
