/*
 * Opens WPF dialogs from WinForms code, with a WinForms control as the modal owner. Each method
 * builds the dialog, and for fonts its view model, shows it, and turns the outcome into a nullable
 * result. The color and font dialogs return null when cancelled. The font dialog first downloads
 * custom fonts asynchronously and returns null if that download is cancelled.
 */
using System;
using System.Threading.Tasks;
using ContentManager.UI.Forms;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Fonts;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using ContentManager.UI.Wpf.Dialogs;
using ContentManager.UI.Wpf.DynamicUrls;
using ZalvaTro.UtilWpf;
using Signage;
using FormsClr = System.Drawing.Color;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace ContentManager.UI.Wpf
{
    public class DialogFactory : IDialogFactory
    {
        public bool? ShowItemBrowseDialog(ItemBrowseDialogViewModel viewModel, System.Windows.Forms.Control owner)
        {
            var dlg = new ItemBrowseDialog(viewModel);
            return Presentation.ShowDialogFromWinForms(dlg, owner);
        }

        public bool? ShowUrlBrowseDialog(UrlBrowseViewModel viewModel,
            UI.Shared.Settings.IUserSettings userSettings, System.Windows.Forms.Control owner)
        {
            var dlg = new UrlBrowseDialog(viewModel, userSettings);
            return Presentation.ShowDialogFromWinForms(dlg, owner);
        }

        public FormsClr? ShowColorDialog(System.Windows.Forms.Control owner, FormsClr selectedColor,
            UI.Shared.Settings.IUserSettings settings, string title = "")
        {
            var dlg = new ColorPickerDialog
            {
                SelectedColorGdi = selectedColor.IsEmpty ? FormsClr.Red : selectedColor
            };
            if (!string.IsNullOrEmpty(title))
            {
                dlg.Title = title;
            }
            // Custom colors are loaded before showing and written back only on OK, so edits made
            // in a cancelled dialog are discarded.
            dlg.CustomColors = settings.CustomColors46;
            var result = dlg.ShowFromWinForms(owner);
            if (result.HasValue && result.Value)
            {
                settings.CustomColors46 = dlg.CustomColors;
                return dlg.SelectedColorGdi;
            }
            return null;
        }

        public async Task<FontDialogResult> ShowFontDialog(System.Windows.Forms.Control owner, ZalvaTro.Download.Context.IPlayerContext context, ContentManager.DataModel.TextFormat textFormat, ContentManager.DataModel.EffectData effectData)
        {
            var active = new WpfFontInfo(textFormat, context);
            var fcvm = new FontChooserViewModel
            {
                SelectedFontFamily = new ZalvaTro.UtilWpf.ViewModels.Fonts.FontFamilyExtended(active.FontFamily),
                SelectedFontSize = (int)Presentation.PixelsToPoints(active.FontSize),
                SelectedTextDecorations = active.TextDecorations
            };
            fcvm.SetSelectedFamilyTypeface(
                fontStretch: active.FontStretch,
                fontStyle: active.FontStyle,
                fontWeight: active.FontWeight);

            if (effectData != null)
            {
                fcvm.EffectViewModel.SetSelectedEffectData(effectData.Name, effectData.Attributes);
            }
            try
            {
                // The custom fonts must be downloaded before the dialog is built. Cancellation
                // returns null without showing anything, and any other exception propagates to the
                // caller.
                await DialogHelper.DownloadCustomFontsUsingSimpleTaskDialog(fcvm.CustomFontFamilies, context, Signage.Settings.DownloadService, owner.FindForm());
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            var dlg = new FontDialog(fcvm);
            var result = dlg.ShowFromWinForms(owner);
            // GetValueOrDefault treats a null dialog result the same as cancel.
            return result.GetValueOrDefault() ? new FontDialogResult(fcvm) : null;
        }
    }
}
