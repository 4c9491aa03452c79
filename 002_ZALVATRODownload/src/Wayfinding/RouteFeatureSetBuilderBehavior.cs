/*
 * Chooses whether a route feature set is built from breadcrumbs only or all route points.
 */
namespace ZalvaTro.Download.Wayfinding;

public enum RouteFeatureSetBuilderBehavior
{
    BreadcrumbsOnly,
    AllRoutePoints,
}
