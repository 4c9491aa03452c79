/*
 * Route commands: clear, show, breadcrumb seeking, pause and resume.
 */
namespace Signage.Wayfinding {
	public enum RouteCommandAction { 
      Clear,
      Show,
      SeekBreadcrumbIndex,
      SeekPreviousBreadcrumb,
      SeekNextBreadcrumb,
      Pause,
      Resume
   }
}
