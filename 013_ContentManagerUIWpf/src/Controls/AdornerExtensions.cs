/*
 * Extension methods that add an adorner to the adorner layer above a visual, optionally setting
 * its z-order, or remove it from that layer.
 */
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Media;

namespace  ContentManager.UI.Wpf.Controls
{
  public static class AdornerExtensions
  {
    public static void AddAdorner(this Visual visual, Adorner adorner, int? zIndex= null)
    {
      var layer= AdornerLayer.GetAdornerLayer(visual);
      // With no adorner layer above the visual, the adorner is silently not added.
      if(layer is not null)
      {
        // The z-order is set by reflection after adding; if that method isn't found, the step is
        // skipped.
        layer.Add(adorner);

        //hack for accessing an internal function
        if(zIndex.HasValue)
          layer.GetType()
            .GetMethod("SetAdornerZOrder", BindingFlags.Instance | BindingFlags.NonPublic)?
            .Invoke(layer, [adorner, zIndex.Value]);
      }
    }

    public static void RemoveAdorner(this Visual visual, Adorner adorner) =>
      AdornerLayer.GetAdornerLayer(visual)?.Remove(adorner);
  }
}
