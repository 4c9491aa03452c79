/*
 * Abstract content control that is focusable and carries three bindable values: a default image
 * brush, a default color brush and a UIElement for the background. The class itself only stores
 * these values and does nothing else with them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Controls
{
  public abstract class BackgroundContentControl : ContentControl
  {
    /// <summary>
    /// Registered with no default value, so each of these properties reads null until it is set.
    /// </summary>
    public static readonly DependencyProperty DefaultBackgroundImageProperty=
      DependencyProperty.Register(nameof(DefaultBackgroundImage), typeof(Brush), typeof(BackgroundContentControl));

    public static readonly DependencyProperty DefaultBackgroundColorProperty=
      DependencyProperty.Register(nameof(DefaultBackgroundColor), typeof(Brush), typeof(BackgroundContentControl));

    public static readonly DependencyProperty BackgroundContainerProperty=
      DependencyProperty.Register(nameof(BackgroundContainer), typeof(UIElement), typeof(BackgroundContentControl));


    protected BackgroundContentControl()
    {
      // Set in the constructor so every derived control can take keyboard focus by default.
      Focusable= true;
    }


    public Brush DefaultBackgroundImage
    {
      get => GetValue(DefaultBackgroundImageProperty) as Brush;
      set => SetValue(DefaultBackgroundImageProperty, value);
    }

    public Brush DefaultBackgroundColor
    {
      get => GetValue(DefaultBackgroundColorProperty) as Brush;
      set => SetValue(DefaultBackgroundColorProperty, value);
    }

    public UIElement BackgroundContainer
    {
      get => GetValue(BackgroundContainerProperty) as UIElement;
      set => SetValue(BackgroundContainerProperty, value);
    }
  }
}
