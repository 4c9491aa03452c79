using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Fonts;

namespace ContentManager.UI.Forms
{
    /// <summary>
    /// Shows modal dialogs owned by the given control. ShowFontDialog returns a task, so its result
    /// is only available once it is awaited.
    /// </summary>
    public interface IDialogFactory
    {
        /// <summary>Shows the item browse dialog.</summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="owner">The owner.</param>
        bool? ShowItemBrowseDialog(ItemBrowseDialogViewModel viewModel, Control owner);

        /// <summary>Shows the URL browse dialog.</summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="userSettings">The user settings.</param>
        /// <param name="owner">The owner.</param>
        bool? ShowUrlBrowseDialog(UrlBrowseViewModel viewModel, IUserSettings userSettings, Control owner);

        /// <summary>Shows the color dialog.</summary>
        /// <param name="owner">The owner.</param>
        /// <param name="selectedColor">Color of the selected.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="title">The title.</param>
        Color? ShowColorDialog(Control owner, Color selectedColor, IUserSettings settings, string title = "");

        /// <summary>Shows the font dialog.</summary>
        /// <param name="owner">The owner.</param>
        /// <param name="context">The context.</param>
        /// <param name="textFormat">The text format.</param>
        /// <param name="effectData">The effect data.</param>
        Task<ViewModels.Fonts.FontDialogResult> ShowFontDialog(Control owner, IPlayerContext context, TextFormat textFormat, EffectData effectData);
    }
}
