using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.UI.ViewModels.Cloud.Admin;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf.Cloud.Admin
{
    /// <summary>
    /// Dialog for editing a user
    /// </summary>
    public partial class UserDialog : Window
    {
        /// <summary>
        /// Requires a view model; closing is driven by its CloseRequested event, which always sets
        /// DialogResult to true before closing.
        /// </summary>
        public UserDialog(EditUserViewModel viewModel) : this()
        {
            if (viewModel == null)
            {
                throw new ArgumentException(message: $"A view model must be supplied.", paramName: nameof(viewModel));
            }
            
            this.DataContext = viewModel;

            // Subscribe to the close request event
            viewModel.CloseRequested += ViewModel_CloseRequested;
        }

        private UserDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event handler for when a request to close the dialog is made (from the view model)
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ViewModel_CloseRequested(object? sender, EventArgs e)
        {
            // The handler unsubscribes itself so the view model holds no reference to a closed
            // window.
            if (sender is EditUserViewModel viewModel)
            {
                // Unsubscribe ...
                viewModel.CloseRequested -= ViewModel_CloseRequested;

                // Close the dialog
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
