/*
 * A modal window bound to a MappingViewModel that closes itself when the view model sends a
 * CloseDialogMessage on its MessengerId. The constructor registers with the messenger and hooks
 * Closed. Closing the window unregisters and unhooks, so the messenger no longer holds a strong
 * reference to it.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.UI.ViewModels.Charts;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf.Charts
{
    /// <summary>
    /// Interaction logic for MappingDialog.xaml
    /// </summary>
    public partial class MappingDialog : Window
    {
        public MappingDialog()
        {
            this.InitializeComponent();
        }

        public MappingDialog(MappingViewModel viewModel) : this()
        {
            this.DataContext = viewModel;

            // Register for dialog close messages from the view model
            StrongReferenceMessenger.Default.Register<MappingDialog, CloseDialogMessage, Guid>(this,
                viewModel.MessengerId,
                (r, m) =>
                {
                    r.HandleCloseDialogMessage(m);
                });

            // Close means unregister
            this.Closed += This_Closed;
        }

        private void Cleanup()
        {
            StrongReferenceMessenger.Default.UnregisterAll(this);
            // The Closed handler is removed as well, so the window keeps no link back to itself
            // after Cleanup.
            this.Closed -= this.This_Closed;
        }

        private void This_Closed(object? sender, EventArgs e)
        {
            Cleanup();
        }

        /// <summary>
        /// Handles the close dialog message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void HandleCloseDialogMessage(CloseDialogMessage message)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog, as
            // LayoutDialog does; a null Result leaves the dialog open.
            this.DialogResult = message.Result;
            if (this.DialogResult.HasValue)
            {
                this.Close();
            }
        }
    }
}
