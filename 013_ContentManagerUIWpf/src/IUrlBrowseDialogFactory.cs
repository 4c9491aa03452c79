using ContentManager.UI.ViewModels.DynamicUrls;

namespace ContentManager.UI.Wpf
{
    /// <summary>
    /// Defines the interface for a factory that creates implementations of <see cref="IUrlBrowseDialog"/>.
    /// </summary>
    public interface IUrlBrowseDialogFactory
    {
        /// <summary>
        /// Creates a new instance of type <see cref="IUrlBrowseDialog"/>.
        /// </summary>
        /// <param name="viewModel">The <see cref="UrlBrowseViewModel"/> to assign to the new instance.</param>
        /// <returns>A new instance of type <see cref="IUrlBrowseDialog"/>.</returns>
        IUrlBrowseDialog Create(UrlBrowseViewModel viewModel);
    }
}
