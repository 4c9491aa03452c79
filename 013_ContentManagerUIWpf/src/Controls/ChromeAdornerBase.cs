/*
 * Adorner that creates a T control, binds it to the adorned element and stretches it over the
 * arranged area.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
  public abstract class ChromeAdornerBase<T> : AdornerBase where T : Control, new()
  {
    protected ChromeAdornerBase(UIElement control) : base(control)
    {
      var chrome= new T();

      // Bindings inside the chrome resolve against the adorned element.
      chrome.DataContext= control;

      Chrome= chrome;

      Visuals.Add(Chrome);
    }


    public T Chrome { get; }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      Chrome.Arrange(new(arrangeBounds));
      return arrangeBounds;
    }
  }
}
