using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels.DynamicUrls;

namespace ContentManager.UI.DynamicUrls
{
    /// <summary>
    /// The URL browse dialog (013's) as 056's callers open it, from the view model alone: it gets the
    /// user settings the other callers hand the same dialog.
    /// </summary>
    public class UrlBrowseDialog : Wpf.DynamicUrls.UrlBrowseDialog
    {
        public UrlBrowseDialog(UrlBrowseViewModel viewModel)
            : base(viewModel, new UserSettings())
        {
        }
    }
}
