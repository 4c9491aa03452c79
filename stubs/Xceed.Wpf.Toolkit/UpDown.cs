// Stand-ins for Xceed.Wpf.Toolkit's IntegerUpDown and DateTimePicker: a TextBox holding a bounded integer, and one
// holding a date and time.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
  public class IntegerUpDown : TextBox
  {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value", typeof(int?), typeof(IntegerUpDown),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        (d, e) => ((IntegerUpDown)d).Text = e.NewValue == null ? string.Empty : e.NewValue.ToString(),
        (d, v) => v == null ? null : (object)Math.Max(((IntegerUpDown)d).Minimum, Math.Min(((IntegerUpDown)d).Maximum, (int)v))));

    public int Minimum { get; set; } = int.MinValue;
    public int Maximum { get; set; } = int.MaxValue;

    public int? Value
    {
      get { return (int?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      Value = int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int value) ? value : (int?)null;
    }
  }

  public class DateTimePicker : TextBox
  {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value", typeof(DateTime?), typeof(DateTimePicker),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        (d, e) => ((DateTimePicker)d).Text = e.NewValue == null ? string.Empty : ((DateTime)e.NewValue).ToString("g", CultureInfo.CurrentCulture)));

    public DateTime? Value
    {
      get { return (DateTime?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      Value = DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime value) ? value : (DateTime?)null;
    }
  }
}
