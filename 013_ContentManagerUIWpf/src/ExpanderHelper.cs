using System.Windows;

namespace ContentManager.UI.Wpf;

/// <summary>
/// Clip, set in markup on an expander or its content, is passed to the element's ClipToBounds.
/// </summary>
public static class ExpanderHelper
{
    public static readonly DependencyProperty ClipProperty = DependencyProperty.RegisterAttached(
        "Clip", typeof(bool), typeof(ExpanderHelper),
        new PropertyMetadata(false, (d, e) => ((UIElement)d).ClipToBounds = (bool)e.NewValue));

    public static bool GetClip(DependencyObject element) => (bool)element.GetValue(ClipProperty);

    public static void SetClip(DependencyObject element, bool value) => element.SetValue(ClipProperty, value);
}
