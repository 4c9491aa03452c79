/*
 * Hosts a deployment view model in a dialog window and connects the window's life cycle to it.
 * When the window loads it starts the view model's asynchronous work, and closing the window for
 * any reason calls Cancel. The view model's error and close-request events are handled on the UI
 * thread: errors appear in a message box, and a close request sets DialogResult and closes the
 * window.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Application = System.Windows.Application;

using ContentManager.Util;

using ContentManager.UI.ViewModels.Deployment;

namespace ContentManager.UI.Wpf.Deployment
{
    /// <summary>
    /// Interaction logic for SingleDeploymentDialog.xaml
    /// </summary>
    public partial class SingleDeploymentDialog
    {
        #region constructors
        
        /// <summary>
        /// Only builds the XAML. No DataContext is set and no handlers are attached, so the
        /// handlers below never run for a window made this way.
        /// </summary>
        public SingleDeploymentDialog()
        {
            InitializeComponent();
        }

        public SingleDeploymentDialog(DeploymentDialogViewModel viewModel) : this()
        {
            // A null view model throws before any handler is attached, so the window is never left
            // half wired.
            this.DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            this.Loaded += this.Dialog_Loaded;
            this.Closing += this.Dialog_Closing;
            viewModel.Error += ViewModel_Error;
            viewModel.CloseRequested += ViewModel_CloseRequested;
        }
        #endregion


        #region methods

        /// <summary>
        /// Because this handler is async void, an exception from StartAsync is rethrown on the
        /// dispatcher rather than returned to a caller.
        /// </summary>
        private async void Dialog_Loaded(Object sender, RoutedEventArgs e)
        {
            await ((DeploymentDialogViewModel)this.DataContext).StartAsync();
        }

		/// <summary>
		/// Runs on every close, including the one made by ViewModel_CloseRequested, so Cancel is
		/// also called after a normal finish.
		/// </summary>
		private void Dialog_Closing(Object sender, CancelEventArgs e)
        {
            ((DeploymentDialogViewModel)this.DataContext).Cancel();
		}

        private void ViewModel_Error(Object sender, FieldEventArgs<String> e)
        {
            // Dispatcher.Invoke moves the call onto the UI thread, so the view model may raise
            // Error from a background thread.
            Dispatcher.Invoke(() => MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
        }

        private void ViewModel_CloseRequested(Object sender, FieldEventArgs<Boolean> e)
        {
            // Unsubscribing first means any later close request from the view model is ignored
            // once closing has begun.
            Dispatcher.Invoke(() =>
            {
                ((DeploymentDialogViewModel)this.DataContext).CloseRequested -= this.ViewModel_CloseRequested;
                // DialogResult can only be set on a window shown with ShowDialog.
                this.DialogResult = e.Value;
                this.Close();
            });
        }

        #endregion
    }
}
