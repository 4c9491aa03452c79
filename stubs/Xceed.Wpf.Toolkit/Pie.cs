// Stand-in for Xceed.Wpf.Toolkit.Pie: a shape that fills the ellipse its bounds hold (the whole pie).
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
  public class Pie : Shape
  {
    protected override Geometry DefiningGeometry
    {
      get
      {
        var size= RenderSize;
        return new EllipseGeometry(new Rect(0, 0, size.Width, size.Height));
      }
    }
  }
}
