using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalvaTro.UtilWpf.Converters;

/// <summary>True shows the element; false or no value collapses it.</summary>
public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is Visibility visibility && visibility == Visibility.Visible;
}

/// <summary>
/// Negates a boolean both ways: a radio button checked when its sibling's property is false (ascending when not
/// descending).
/// </summary>
public class InvertedBooleanConverter : IValueConverter
{
    private static readonly InvertedBooleanConverter Instance = new();

    /// <summary>Binds the target's property two-way to the negation of the data context's <paramref name="path"/>.</summary>
    public static void ApplyBinding(DependencyObject target, DependencyProperty property, string path)
    {
        BindingOperations.SetBinding(target, property, new Binding(path)
        {
            Converter = Instance,
            Mode = BindingMode.TwoWay,
        });
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool flag ? !flag : Binding.DoNothing;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool flag ? !flag : Binding.DoNothing;
}

/// <summary>
/// An enum value to "is it the parameter's value" (a menu item or radio button checked for one choice); checking it
/// sets the value to the parameter. The parameter may be the enum value or its name.
/// </summary>
public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || parameter == null)
        {
            return false;
        }
        return Equals(value, ToEnum(parameter, value.GetType()));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is true && parameter != null)
        {
            var enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return enumType.IsEnum ? ToEnum(parameter, enumType) : parameter;
        }
        return Binding.DoNothing;
    }

    private static object ToEnum(object parameter, Type enumType)
    {
        return parameter is string name && enumType.IsEnum ? Enum.Parse(enumType, name) : parameter;
    }
}

/// <summary>False shows the element; true collapses it (the application's InverseBooleanToVisibilityConverter).</summary>
public class InverseBooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => !(value is Visibility visibility && visibility == Visibility.Visible);
}
