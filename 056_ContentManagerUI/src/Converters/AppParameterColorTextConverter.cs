namespace ContentManager.UI.Converters
{
    using static ContentManager.Util.Forms;
    using ZalvaTro.UtilWpf.ViewModels;
    using static Logging;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converts values into <see cref="string"/> references.
    /// </summary>
    public class AppParameterColorTextConverter
        : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns <see langword="null"/>, the valid value is null.</returns>
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            object result = null;

            // Non-string values give null, as do strings that fail to parse, which are logged.
            if ( value is string stringValue )
            {
                try
                {
                    Color color = ColorUtil.Convert( stringValue.ColorFromText() );
                    // Inverts each channel when the colour is mostly opaque, e.g. R=200 becomes
                    // 55; translucent colours fall back to black.
                    Color opposite = color.A >= 160 ? Color.FromRgb( ( byte ) ~color.R, ( byte ) ~color.G, ( byte ) ~color.B ) : Colors.Black;
                    // The contrast colour is always made fully opaque, even when the source is
                    // not.
                    opposite.A = 255;

                    result = ColorUtil.ColorToString( opposite );
                }
                catch ( Exception ex )
                {
                    string message = string.Format( "Failure parsing color value: name={0}", stringValue );
                    Logger.Warn( message, ex );
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns <see langword="null"/>, the valid value is null.</returns>
        /// <exception cref="NotSupportedException"/>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
