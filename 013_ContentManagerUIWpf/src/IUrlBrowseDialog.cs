using System.Windows;
using ContentManager.UI.ViewModels.DynamicUrls;

namespace ContentManager.UI.Wpf
{
    /// <summary>
    /// Defines the interface for a view used to browse URLs for apps and widgets.
    /// </summary>
    public interface IUrlBrowseDialog
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        bool? ShowDialog();

        /// <summary>
        /// The parent of the dialog.
        /// </summary>
        Window Owner { get; set; }
    }
}
