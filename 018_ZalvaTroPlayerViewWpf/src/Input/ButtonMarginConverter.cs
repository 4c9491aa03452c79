/*
 * Turns a button tag and a spacing value into a Thickness margin for a WPF multi-binding, giving
 * each button a left gap, a top gap, both or neither. The tags -1 and -2 stand for the cancel and
 * submit buttons. ConvertBack throws, so the binding works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalvaTro.PlayerViewWpf.Input
{
    class ButtonMarginConverter : IMultiValueConverter
    {
        public const int CanceledTag = -1;
        public const int SubmittedTag = -2;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2)
                throw new ArgumentException("Expected two values: Button tag of type int and number spacing of type double.");

            // The tag is parsed from its string form, so a boxed int or a numeric string both
            // work. Any other text throws FormatException.
            var tag = Int32.Parse(values[0].ToString());
            // An unresolved binding yields UnsetValue, which is treated as no spacing.
            var spacing = values[1] == DependencyProperty.UnsetValue ? 0D : (double)values[1];

            Thickness result = new Thickness(0);

            // The two switches combine per tag. For example, tag 5 gets both Left and Top, tag 2
            // gets Left only, tag 4 and CanceledTag get Top only, and tag 1 keeps a zero margin.
            switch (tag)
            {
                case SubmittedTag:
                case 0:
                case 2:
                case 3:
                case 5:
                case 6:
                case 8:
                case 9:
                    result.Left = spacing;
                    break;
            }

            switch (tag)
            {
                case CanceledTag:
                case SubmittedTag:
                case 0:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    result.Top = spacing;
                    break;
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
