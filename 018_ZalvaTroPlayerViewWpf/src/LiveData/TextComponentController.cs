/*
 * Mirrors a label's text and text format onto a TextComponent. The label view model supplies Text;
 * the text format view model supplies font, brush, alignment, size behavior and leading. A change
 * of a whole view model runs every update for it, while a single property change runs only the
 * update for that name. Each update does nothing while its view model is null, leaving the
 * component's current value in place.
 */
using Signage.LiveData;

using ZalvaTro.PlayerViewWpf.Controls;

using static Logging;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal class TextComponentController : LiveDataLabelContentController
    {

        #region Fields
        private readonly TextComponent _text;
        #endregion

        #region Construction
        public TextComponentController(TextComponent text)
        {
            _text = text;
        }
        #endregion

        #region Label/TextStyle Binding Handling
        protected override void HandleLabelViewModelChanged()
        {
            UpdateText();
        }

        /// <summary>
        /// Text is copied as is; with no view model the previous text stays on the component.
        /// </summary>
        private void UpdateText()
        {
            LabelViewModel viewModel = this.LabelViewModel;
            if( viewModel != null )
            {
                _text.Text = viewModel.Text;
            }
        }

        /// <summary>
        /// Only the exact name "Text" triggers an update; any other property name is ignored.
        /// </summary>
        protected override void HandleLabelViewModelPropertyChanged(string propertyName)
        {
            switch(propertyName)
            {
                case "Text":
                    UpdateText();
                    break;
            }
        }

        protected override bool WantTextFormatBinding
        {
            get { return true; }
        }

        /// <summary>
        /// Runs every format update in turn so that a newly assigned text format view model
        /// overwrites each value the component takes from it.
        /// </summary>
        protected override void HandleTextFormatViewModelChanged()
        {
            UpdateFontFamily();
            UpdateForeground();
            UpdateStroke();
            UpdateStrokeThickness();
            UpdateTextAlignment();
            UpdateVerticalAlignment();
            UpdateFontSize();
            UpdateFontStretch();
            UpdateFontStyle();
            UpdateFontWeight();
            UpdateTextDecorations();
            UpdateSizeBehavior();
            UpdateLeading();
        }

        /// <summary>
        /// Names are compared as exact strings; a name not listed here changes nothing on the
        /// component.
        /// </summary>
        protected override void HandleTextFormatViewModelPropertyChanged(string propertyName)
        {
            switch(propertyName)
            {
                case "FontFamily":
                    UpdateFontFamily();
                    break;

                case "Foreground":
                    UpdateForeground();
                    break;

                case "Stroke":
                    UpdateStroke();
                    break;

                case "StrokeThickness":
                    UpdateStrokeThickness();
                    break;

                case "TextAlignment":
                    UpdateTextAlignment();
                    break;

                case "VerticalAlignment":
                    UpdateVerticalAlignment();
                    break;

                case "FontSize":
                    UpdateFontSize();
                    break;

                case "FontStretch":
                    UpdateFontStretch();
                    break;

                case "FontStyle":
                    UpdateFontStyle();
                    break;

                case "FontWeight":
                    UpdateFontWeight();
                    break;

                case "TextDecorations":
                    UpdateTextDecorations();
                    break;

                case "SizeBehavior":
                    UpdateSizeBehavior();
                    break;

                case "Leading":
                    UpdateLeading();
                    break;
            }
        }

        private void UpdateFontFamily()
        {
            // The view model is read once into a local, so the null check and the copy use the
            // same instance; each update method below follows this pattern.
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.FontFamily = viewModel.FontFamily;
            }
        }

        private void UpdateForeground()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.Foreground = viewModel.Foreground;
            }
        }

        private void UpdateStroke()
        {
        }

        private void UpdateStrokeThickness()
        {
        }

        private void UpdateTextAlignment()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.TextAlignment = viewModel.TextAlignment;
            }
        }

        private void UpdateVerticalAlignment()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.VerticalAlignment = viewModel.VerticalAlignment;
            }
        }

        private void UpdateFontSize()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                // The font size is copied unchanged, with no scaling applied here.
                _text.FontSize = viewModel.FontSize;
            }
        }

        private void UpdateFontStretch()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.FontStretch = viewModel.FontStretch;
            }
        }

        private void UpdateFontStyle()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.FontStyle = viewModel.FontStyle;
            }
        }

        private void UpdateFontWeight()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.FontWeight = viewModel.FontWeight;
            }
        }

        private void UpdateTextDecorations()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.TextDecorations = viewModel.TextDecorations;
            }
        }

        private void UpdateSizeBehavior()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                // SizeBehavior and Leading are copied straight across like the other format
                // values.
                _text.SizeBehavior = viewModel.SizeBehavior;
            }
        }

        private void UpdateLeading()
        {
            WpfTextFormatViewModel viewModel = this.TextFormatViewModel;
            if( viewModel != null )
            {
                _text.Leading = viewModel.Leading;
            }
        }
        #endregion
    }
}
