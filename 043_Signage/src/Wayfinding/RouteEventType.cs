/*
 * Route events: a starting floor or a breadcrumb.
 */
namespace Signage.Wayfinding {
   public enum RouteEventType { 
      StartFloor,
      Breadcrumb
   }
}
