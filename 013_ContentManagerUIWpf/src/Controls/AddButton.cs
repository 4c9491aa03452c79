/*
 * A button with a bindable Text property, styled by a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
  public class AddButton : Button
  {
    public static readonly DependencyProperty TextProperty=
      DependencyProperty.Register(nameof(Text), typeof(string), typeof(AddButton));


    static AddButton()
    {
      // Without this override the control would fall back to the plain Button style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(AddButton), 
        new FrameworkPropertyMetadata(typeof(AddButton)));
    }


    public string Text
    {
      get => GetValue(TextProperty) as string;
      set => SetValue(TextProperty, value);
    }
  }
}
