/*
 * Shows the item browser in a modal window. The view model becomes DataContext, its control view
 * model starts loading once the window is Loaded, and its CloseRequested event sets the dialog
 * result and closes the window.
 */
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using System;
using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.ContentLibrary
{
    public partial class ItemBrowseDialog : Window
    {
        public ItemBrowseDialog()
        {
            InitializeComponent();
        }

        public ItemBrowseDialog(ItemBrowseDialogViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
            viewModel.CloseRequested += ViewModel_CloseRequested;
            Loaded += ItemBrowseDialog_Loaded;
        }

        private async void ItemBrowseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            await (DataContext as ItemBrowseDialogViewModel).ControlViewModel.LoadAsync();
        }

        private void ViewModel_CloseRequested(object sender, Util.FieldEventArgs<bool> e)
        {
            // The bool carried by the event becomes the result returned to the ShowDialog caller.
            DialogResult = e.Value;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            var viewModel = DataContext as ItemBrowseDialogViewModel;
            if (viewModel != null)
            {
                // Unsubscribing means the view model no longer holds a reference to the closed
                // window.
                viewModel.CloseRequested -= ViewModel_CloseRequested;
            }

            base.OnClosed(e);
        }
    }
}
