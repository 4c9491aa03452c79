/*
 * Edits a content feed list with a live preview and drag-and-drop. The constructor creates a
 * playlist service tied to this window, wraps it in preview initialization data, initializes the
 * view model with it and gives the resulting preview view model to the preview panel. Dropping
 * onto an existing item either moves a dragged feed item or inserts browsed content relative to
 * that item. Dropping onto the list itself adds browsed content with no target item. Closing the
 * window calls Cleanup on the view model.
 */
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Controls;
using ContentManager.UI.Wpf.Preview;
using PreviewUtil = ContentManager.UI.Wpf.Preview.PreviewUtil;
using ZalvaTro.UtilWpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.Apps
{
    public partial class AppContentFeedParameterDialog : Window
    {
        /// <summary>
        /// One helper instance receives both the mouse-down and mouse-move events of list items.
        /// </summary>
        private readonly DragHelper _listBoxDragHelper = new DragHelper();

        private AppContentFeedParameterDialog()
        {
            InitializeComponent();
        }

        public AppContentFeedParameterDialog(AppContentFeedSelectionViewModel viewModel) : this()
        {
            var playlistService = PreviewUtil.CreatePlaylistPlayerServiceWpf(this);
            // A null view model raises ArgumentException; the playlist service above has already
            // been created by then.
            ViewModel = viewModel ?? throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            DataContext = ViewModel;
            var initData = new PreviewInitializationData(playlistService, PreviewControllerServiceHost.Current, new PreviewDataFactory(), false);
            // Initialize runs before ContentPreviewViewModel is read and passed to the preview
            // panel.
            viewModel.Initialize(initData);
            PreviewPanel.SetViewModel(ViewModel.ContentPreviewViewModel);
               
        }

        private void ViewModel_Closing(object sender, EventArgs e)
        {
            DetachEventHandlers();
            DialogResult = true;
            Close();
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        #region ViewModel

        private AppContentFeedSelectionViewModel ViewModel { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs on every close path, including the OK button, so Cleanup is called once per window
        /// close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.Cleanup();
            DetachEventHandlers();
        }

        private void DetachEventHandlers()
        {
         
        }

        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            // Feed items are tested first, so a reordering drag moves the item; only otherwise is
            // the data tried as browsed content to add at the target item.
            if (sender is FrameworkElement item) 
            {
                if (item.DataContext is ContentFeedItem itemData)
                {
                    if (TryGetData(e, out ContentFeedItem data))
                    {
                        ViewModel.MoveContentFeedItem(data, itemData);
                    }
                    else
                    {
                        if (TryGetData(e, out ContentBrowseItem content))
                        {
                            ViewModel.AddContentFeedItem(content, itemData);
                        }
                    }
                }
            }
            // Marked handled even when nothing matched, so the drop does not also bubble to
            // ListBox_Drop and add the content a second time when the item sits inside that list
            // box.
            e.Handled = true;
        }

        private void ListBox_Drop(object sender, DragEventArgs e)
        {
            // Data of any other type is ignored here.
            if (TryGetData(e, out ContentBrowseItem content))
            {
                ViewModel.AddContentFeedItem(content);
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
            // GetData yields null when the format is missing, and the as cast yields null for
            // another type, so either case returns false with data set to null.
            data = e.Data.GetData(typeof(T)) as T;
            return data != null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true records acceptance for the caller of ShowFromWinForms
            // before the window closes.
            DialogResult = true;
            Close();
        }
        #endregion
    }
}
