using System;
using System.Globalization;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Turns a field's decorations text (underline, strikethrough...) into WPF text decorations.
    /// </summary>
    public class TextDecorationsConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return FontUtil.TextDecorationsFromText(value as string);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
