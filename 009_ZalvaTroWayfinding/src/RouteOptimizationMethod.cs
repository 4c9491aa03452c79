namespace ZalvaTro.Wayfinding;

/// <summary>
/// Chooses which cost is ranked first when comparing routes.
/// </summary>
public enum RouteOptimizationMethod
{
    /// <summary>
    /// Give highest priority to the number of zones (i.e., rooms) the route passes through.
    /// The route that passes through the fewest zones is preferred.
    /// </summary>
    FewestZones,

    /// <summary>
    /// Give highest priority to the total length of the segments of the route. The shortest
    /// path is preferred.
    /// </summary>
    Shortest,
}
