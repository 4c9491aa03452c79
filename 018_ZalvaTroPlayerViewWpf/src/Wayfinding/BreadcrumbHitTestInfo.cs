/*
 * Carries a breadcrumb route point feature set that was hit, plus an optional index within it that
 * can be set later. A null breadcrumb is rejected.
 */
using ZalvaTro.Download.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class BreadcrumbHitTestInfo
    {
        public RoutePointFeatureSet Breadcrumb { get; }
        public int? BreadcrumbIndex { get; set; }

        public BreadcrumbHitTestInfo(RoutePointFeatureSet breadcrumb)
        {
            if (breadcrumb == null)
                throw new System.ArgumentNullException(nameof(breadcrumb));

            Breadcrumb = breadcrumb;
        }
    }
}
