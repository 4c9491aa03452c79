/*
 * Lets the user pick a PNG file as a thumbnail and stores the chosen path as the view model's
 * dynamic URL. ShowDialog opens a standard file dialog prefilled with the current path and returns
 * that dialog's result unchanged.
 */
using System;
using System.Windows;
using ContentManager.UI.ViewModels.DynamicUrls;
using Microsoft.Win32;

namespace ContentManager.UI.Wpf.Cloud.Apps
{
    public class ThumbnailDialog : IUrlBrowseDialog
    {
        public ThumbnailDialog(UrlBrowseViewModel viewModel)
        {
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        private UrlBrowseViewModel ViewModel { get; }

        public Window Owner { get; set; }

        public bool? ShowDialog()
        {
            return Show();
        }

        private bool? Show()
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "Select Thumbnail",
                DefaultExt = ".png",
                Filter = "PNG files|*.png",
                CheckFileExists = true,
                FileName = ViewModel.DynamicUrl?.Path ?? string.Empty,
            };

            bool? dialogResult = dialog.ShowDialog();

            if (dialogResult == true)
            {
                // Only a confirmed choice updates the view model; a false or null result leaves
                // the existing URL in place.
                ViewModel.SetDynamicUrl(new DataModel.DynamicUrl(dialog.FileName));
            }

            return dialogResult;
        }
    }
}
