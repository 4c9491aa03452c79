/*
 * Shows a FontChooser in a window, either as a font dialog or as an effect dialog. Each factory
 * method sets which page of the view model is visible and that page's header, then builds the
 * dialog with a matching title. OK sets DialogResult to true, which closes a dialog shown modally.
 */
using System.Windows;

using ZalvaTro.UtilWpf;

using ContentManager.UI.ViewModels.Fonts;

namespace ContentManager.UI.Wpf.Dialogs
{
    /// <summary>
    /// Displays a FontChooser in a dialog window.  Caller must set ViewModel.  There are factory methods to simplify this.
    /// </summary>
    public partial class FontDialog : Window
    {
        public FontDialog(FontChooserViewModel viewModel)
        {
            this.InitializeComponent();
            // Must come after InitializeComponent, because _fontChooser is created by it.
            _fontChooser.SetViewModel(viewModel);
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public static FontDialog CreateEffectDialog(FontChooserViewModel viewModel)
        {
            // The factories change the view model passed in, so these page settings stay with it
            // if it is used again.
            viewModel.IsEffectPageVisible = true;
            viewModel.IsFontPageVisible = false;
            viewModel.EffectPageHeader = "Properties";
            return new FontDialog(viewModel) { Title = "Effect" };
        }

        public static FontDialog CreateFontDialog(FontChooserViewModel viewModel)
        {
            // Mirrors CreateEffectDialog: the font page is shown and the effect page hidden.
            viewModel.IsFontPageVisible = true;
            viewModel.IsEffectPageVisible = false;
            viewModel.FontPageHeader = "Properties";
            return new FontDialog(viewModel) { Title = "Font" };
        }
    }
}
