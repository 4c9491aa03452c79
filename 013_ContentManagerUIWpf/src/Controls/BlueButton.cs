/*
 * A button with bindable text and two image sources, named for the enabled and disabled states,
 * styled by a default style keyed to its own type. The class only stores these values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Controls
{
  public class BlueButton : Button
  {
    public static readonly DependencyProperty TextProperty=
      DependencyProperty.Register(nameof(Text), typeof(string), typeof(BlueButton));

    /// <summary>
    /// Both image properties have no default value, so they read null until set.
    /// </summary>
    public static readonly DependencyProperty SourceEnabledProperty=
      DependencyProperty.Register(nameof(SourceEnabled), typeof(ImageSource), typeof(BlueButton));

    public static readonly DependencyProperty SourceDisabledProperty=
      DependencyProperty.Register(nameof(SourceDisabled), typeof(ImageSource), typeof(BlueButton));


    static BlueButton()
    {
      // Makes the theme look up a BlueButton style instead of the plain Button style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(BlueButton), 
        new FrameworkPropertyMetadata(typeof(BlueButton)));
    }


    public string Text
    {
      get => GetValue(TextProperty) as string;
      set => SetValue(TextProperty, value);
    }

    public ImageSource SourceEnabled
    {
      get => GetValue(SourceEnabledProperty) as ImageSource;
      set => SetValue(SourceEnabledProperty, value);
    }

    public ImageSource SourceDisabled
    {
      get => GetValue(SourceDisabledProperty) as ImageSource;
      set => SetValue(SourceDisabledProperty, value);
    }
  }
}
