// Stand-in for Xceed.Wpf.Toolkit.Primitives.ValueRangeTextBox and MaskedTextBox: a TextBox whose text is kept
// as its Value (the player's configuration controls read ValueProperty back when an entry has an error).
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
  public class ValueRangeTextBox : TextBox
  {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value", typeof(object), typeof(ValueRangeTextBox),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public object Value
    {
      get { return GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var box = (ValueRangeTextBox)d;
      string text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
      if (box.Text != text) { box.Text = text; }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      if ((Value == null ? string.Empty : Value.ToString()) != Text) { Value = Text; }
    }
  }
}

namespace Xceed.Wpf.Toolkit
{
  public class MaskedTextBox : Primitives.ValueRangeTextBox
  {
    public string Mask { get; set; }
  }
}
