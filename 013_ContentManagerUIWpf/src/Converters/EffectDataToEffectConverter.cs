using System;
using System.Globalization;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels.Effects;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Turns a field's effect data (drop shadow, blur, multiply) into the WPF effect it names.
    /// </summary>
    public class EffectDataToEffectConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return value is EffectData data ? EffectUtils.EffectFromData(data.Name, data.Attributes) : null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
