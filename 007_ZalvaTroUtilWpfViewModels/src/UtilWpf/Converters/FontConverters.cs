using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ZalvaTro.UtilWpf.Converters;

/// <summary>A font stretch kept as text (a view model's "Condensed", "Normal"...) to WPF's FontStretch and back.</summary>
public class FontStretchConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => FontUtil.FontStretchFromText(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is FontStretch stretch ? stretch.ToString() : null!;
}

/// <summary>A font style kept as text ("Italic", "Normal"...) to WPF's FontStyle and back.</summary>
public class FontStyleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => FontUtil.FontStyleFromText(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is FontStyle style ? style.ToString() : null!;
}

/// <summary>A font weight kept as text ("Bold", "Normal"...) to WPF's FontWeight and back.</summary>
public class FontWeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => FontUtil.FontWeightFromText(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is FontWeight weight ? weight.ToString() : null!;
}
