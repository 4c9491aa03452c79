/*
 * Pan and zoom actions, covering fitting, points, breadcrumbs and rectangles.
 */
namespace Signage.Wayfinding {
   public enum PanZoomCommandAction { 
      ScaleToFit,
      PanTo,
      PanToBreadcrumb,
      ZoomAboutPoint,
      ZoomBy,
      ZoomTo,
      ZoomToPoint,
      ZoomToBreadcrumb,
      ZoomToRect
   }
}
