/*
 * Thin entry point over a Graph: BestRoute hands route search to it, and SortRoutes drops null
 * routes and orders the rest by cost using the given comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding;

public class Wayfinder
{
    private readonly Graph _graph;

    public Wayfinder(Graph graph)
    {
        _graph = graph ?? throw new ArgumentNullException(nameof(graph));
    }

    public Route? BestRoute(MapLocation fromLocation, MapLocation toLocation, IComparer<Cost> costComparer)
    {
        return _graph.Route(fromLocation, toLocation, costComparer);
    }

    public IList<Route> SortRoutes(IEnumerable<Route?> routes, IComparer<Cost> costComparer)
    {
        // OrderBy is stable, so routes of equal cost keep their input order.
        return routes.Where(x => x is not null).OrderBy(x => x!.Cost, costComparer).ToArray()!;
    }
}
