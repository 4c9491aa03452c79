/*
 * Base adorner that keeps its child visuals in a collection it reports to WPF's visual tree, and
 * turns on clipping once loaded.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Controls
{
  public abstract class AdornerBase : Adorner
  {
    protected AdornerBase(UIElement adornedElement) : base(adornedElement)
    {
      Loaded+= This_Loaded;
      Visuals= new VisualCollection(this);
    }

    private void This_Loaded(object sender, RoutedEventArgs e)
    {
      // Unsubscribing first makes the clip setting run only on the first load.
      Loaded-= This_Loaded;
      IsClipEnabled= true;
    }

    protected VisualCollection Visuals { get; }
    protected override int VisualChildrenCount => Visuals.Count;
    protected override Visual GetVisualChild(int index) => Visuals[index];
  }
}
