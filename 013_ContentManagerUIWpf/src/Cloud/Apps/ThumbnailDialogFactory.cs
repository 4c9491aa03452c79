using ContentManager.UI.ViewModels.DynamicUrls;

namespace ContentManager.UI.Wpf.Cloud.Apps
{
    /// <summary>
    /// Defines a concrete factory for creating <see cref="ThumbnailDialog"/> instances.
    /// </summary>
    public class ThumbnailDialogFactory : IUrlBrowseDialogFactory
    {
        /// <summary>
        /// Creates an instance of <see cref="ThumbnailDialog"/>.
        /// </summary>
        /// <param name="viewModel">The <see cref="UrlBrowseViewModel"/> to assign to the new instance.</param>
        /// <returns>A new instance of <see cref="ThumbnailDialog"/>.</returns>
        public IUrlBrowseDialog Create(UrlBrowseViewModel viewModel)
        {
            // Every call builds a new dialog; the caller owns it and sets Owner before showing it.
            return new ThumbnailDialog(viewModel);
        }
    }
}
