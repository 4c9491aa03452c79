/*
 * Multi-binding converter that picks the header text for a fields editor from up to three bound
 * values: the ChartType, an orientation flag and an optional description. A non-blank description
 * always wins. Otherwise the label depends on whether the chart is a pie and on the flag. Any
 * missing or wrongly typed input falls back to "Axis".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ContentManager.DataModel;

namespace ContentManager.UI.Wpf.Charts.Converters
{
    public class FieldsHeaderConverter : IMultiValueConverter
    {
        public object Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // A bound value of the wrong type, such as a binding that has not resolved yet, makes
            // a cast throw; the empty catch turns that into the "Axis" fallback.
            try
            {
                // A null array or fewer than two values skips straight to the "Axis" fallback.
                if (values is { Length: > 1 })
                {
                    var type = (ChartType)values[0]!;
                    var horizontal = (bool)values[1]!;
                    // The third value is optional, and a null there passes the cast; both cases
                    // fall through to the label logic. For example, (Pie, false, null) gives
                    // "Value".
                    var description = values.Length > 2 ? (string)values[2]! : "";
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        return description;
                    }

                    if (horizontal)
                    {
                        return type == ChartType.Pie ? "Data Points" : "Category (X)";
                    }
                    
                    return type == ChartType.Pie ? "Value" : "Value (Y)";
                }
            }
            catch
            {
            }

            return "Axis";
        }

        public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
