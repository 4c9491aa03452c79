/*
 * Maps a bool to the resource path of a success or failure icon. Null or non-bool input gives no
 * image, and converting back is not supported.
 */
using System;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class BoolToSuccessFailImageConverter : WpfConverter
    {
        private const string SuccessImage = "/ContentManager.UI.Wpf;component/Resources/Success.png";
        private const string FailureImage = "/ContentManager.UI.Wpf;component/Resources/Fail.png";

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // "as bool?" yields null for anything but a boxed bool, which leaves image null.
            var b = value as bool?;
            object image = null;
            if (b.HasValue)
            {
                image = b.Value ? SuccessImage : FailureImage;
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
