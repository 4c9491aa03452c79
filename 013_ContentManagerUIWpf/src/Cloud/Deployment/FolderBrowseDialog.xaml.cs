/*
 * Shows the deployment folder browser as a modal window, either on its own or parented to a
 * WinForms control through ShowFromWinForms. The view model becomes DataContext and its control
 * view model loads when the window is Loaded. CloseRequested sets the dialog result and closes the
 * window, and OnClosed detaches that handler.
 */
using System;
using System.Threading;
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.Deployment;

namespace ContentManager.UI.Wpf.Cloud.Deployment
{
    public partial class FolderBrowseDialog : Window
    {
        public FolderBrowseDialog()
        {
            InitializeComponent();
        }

        public FolderBrowseDialog(FolderBrowseDialogViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
            viewModel.CloseRequested += ViewModel_CloseRequested;

            Loaded += ItemBrowseDialog_Loaded;
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            // The shared helper receives this window and the WinForms control, and its nullable
            // result is returned unchanged.
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        // Private ///////////////////////////////////////////////////////////////

        private async void ItemBrowseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The token source exists only for the length of the load and is disposed as soon as
            // LoadAsync finishes.
            using (var cancelTokenSource = new CancellationTokenSource())
            {
                await (DataContext as FolderBrowseDialogViewModel).ControlViewModel.LoadAsync(cancelTokenSource.Token);
            }
        }

        private void ViewModel_CloseRequested(object sender, Util.FieldEventArgs<bool> e)
        {
            DialogResult = e.Value;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            var viewModel = DataContext as FolderBrowseDialogViewModel;
            if (viewModel != null)
            {
                viewModel.CloseRequested -= ViewModel_CloseRequested;
            }

            base.OnClosed(e);
        }
    }
}
