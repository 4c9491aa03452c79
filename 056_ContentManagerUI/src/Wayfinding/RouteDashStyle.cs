/*
 * Line styles for drawing a route, from solid to dash-dot-dot patterns.
 */
namespace ContentManager.UI.Wayfinding
{
    internal enum RouteDashStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }
}
