/*
 * Event data that carries a required, non-null upload dialog view model and a nullable
 * DialogResult that handlers can set.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
    public class UploadDialogEventArgs : EventArgs
    {
        public UploadDialogEventArgs(UploadDialogViewModel viewModel)
        {
            ViewModel = viewModel ?? throw new ArgumentNullException("viewModel");
        }

        public UploadDialogViewModel ViewModel { get; private set; }

        public bool? DialogResult { get; set; }
    }
}
