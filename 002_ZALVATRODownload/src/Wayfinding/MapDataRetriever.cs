/*
 * Answers map and wayfinding queries for one map content item: routes from its you-are-here
 * location, asset attribute data, route cost data and map markers built from events. A `Wayfinder`
 * over a graph of the floor data's paths, intersections and egresses is built lazily on first
 * routing use and cached. Replacing `CostCalculator` drops the cache so the next query rebuilds
 * the graph. Static helpers read the reset, optimization and path-draw options from query
 * arguments. The renderers call `GetAssetData` and `GetRouteCostData` to fill per-location
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;

using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ContentManager.Util;

using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

using Asset = ZalvaTro.Wayfinding.Asset;
using Event = ContentManager.DataModel.Event;
using IntersectionRef = ZalvaTro.Wayfinding.IntersectionRef;
using MapLocation = ZalvaTro.Wayfinding.MapLocation;
using Path = ZalvaTro.Wayfinding.Path;

namespace ZalvaTro.Download.Wayfinding;

public class MapDataRetriever
{
    /// <summary>
    /// Null until a routing method needs it, and reset to null whenever the cost calculator
    /// changes.
    /// </summary>
    private Wayfinder? _wayfinder;
    private ICostCalculator _costCalculator = DefaultCostCalculator.Instance;

    /// <summary>
    /// Query-argument keys read by the static helpers below.
    /// </summary>
    private const string ArgumentKeyReset = "_reset";
    private const string ArgumentKeyOptimize = "_optimize";
    private const string ArgumentKeyPathDraw = "_draw";
    public const string ArgumentKeyOnLoad = "_onload";

    public MapContent Content { get; }
    public FloorData FloorData { get; }
    public IPlayerContext Context { get; }
    /// <summary>
    /// Starts from the content's own optimization method; callers may replace it.
    /// </summary>
    public IComparer<Cost> CostComparer { get; set; }

    /// <summary>
    /// Keys that `GetAssetData` and `GetRouteCostData` write into location dictionaries.
    /// </summary>
    public const string MapLocationXNodeName = "X";
    public const string MapLocationYNodeName = "Y";
    public const string MapLocationZoneNodeName = "Zone";
    public const string MapLocationFloorNodeName = "Floor";
    public const string MapLocationEgressNodeName = "Egress";
    public const string MapLocationWeightCostNodeName = "WeightCost";
    public const string MapLocationFloorCostNodeName = "FloorCost";
    public const string MapLocationZoneCostNodeName = "ZoneCost";

    #region Construct
    public MapDataRetriever(MapContent content, IPlayerContext context)
        : this(content, content.FloorData, context)
    {
        // Checked after the chained constructor has already assigned `content.FloorData`, so
        // missing floor data is rejected here rather than failing later at the first routing or
        // asset call.
        if (FloorData == null)
        {
            throw new ArgumentException("Can't create map data retriever: no floor data associated with content.");
        }
    }

    public MapDataRetriever(MapContent content, FloorData floorData, IPlayerContext context)
    {
        Content = content;
        FloorData = floorData;
        Context = context;

        // Built once from the content's optimization method; later changes to
        // `content.OptimizationMethod` do not reach this comparer.
        CostComparer = new DefaultCostComparer(content.OptimizationMethod);
    }
    #endregion

    public ICostCalculator CostCalculator
    {
        get => _costCalculator;
        set
        {
            // Interface values compare by reference here, so assigning the same instance keeps the
            // cached wayfinder while any other instance forces a rebuild.
            if (_costCalculator != value)
            {
                _costCalculator = value;
                _wayfinder = null;
            }
        }
    }

    private void EnsureWayfinderExists()
    {
        if (_wayfinder == null)
        {
            // Each sequence is materialized with `ToList`, so the graph gets fixed lists and the
            // conversions run only once per build.
            IEnumerable<Path> paths = FloorData.Paths.Select(path => path.ToImpl()).ToList();
            IEnumerable<IntersectionRef> intersections = FloorData.Intersections.Select(intersection => intersection.ToImpl()).ToList();
            IEnumerable<Asset> egresses = FloorData.AllEgresses().Select(egress => egress.ToImpl()).ToList();

            // The graph captures the cost calculator in effect at build time, which is why the
            // setter must invalidate `_wayfinder`.
            var graph = new Graph(paths, CostCalculator, intersections, egresses);

            _wayfinder = new Wayfinder(graph);
        }
    }

    /// <summary>
    /// Returns null without building the wayfinder when the content has no you-are-here location;
    /// otherwise routes from that location.
    /// </summary>
    public Route? Route(MapLocation mapLocation, IComparer<Cost> costComparer)
    {
        if (Content.YouAreHereLocation == null)
        {
            return null;
        }

        MapLocation from = Content.YouAreHereLocation.ToImpl();
        return Route(from, mapLocation, costComparer);
    }

    public Route? Route(MapLocation from, MapLocation to, IComparer<Cost> costComparer)
    {
        EnsureWayfinderExists();
        return _wayfinder!.BestRoute(from, to, costComparer);
    }

    /// <summary>
    /// Routes from the you-are-here location to each marker and keeps some of them according to
    /// `pathDrawBehavior`. The result is empty when there is no you-are-here location, when no
    /// route is found, or for a behavior none of the branches handles.
    /// </summary>
    public IEnumerable<Route?> Routes(IEnumerable<MapLocation?> mapLocations, IComparer<Cost> costComparer, FloorData.MultiplePathDrawBehavior pathDrawBehavior)
    {
        EnsureWayfinderExists();

        MapLocation? you = Content.YouAreHereLocation?.ToImpl();
        if (you == null)
        {
            return Enumerable.Empty<Route?>();
        }

        IList<Route?> routes = new List<Route?>();

        // Null locations are logged and skipped, and targets with no route are dropped, so the
        // list passed to sorting holds only found routes.
        foreach (MapLocation? location in mapLocations)
        {
            if (location == null)
            {
                Logging.Logger.Warn("Marker has null location. Ignoring.");
            }
            else
            {
                Route? route = _wayfinder!.BestRoute(you, location, costComparer);

                if (route != null)
                {
                    routes.Add(route);
                }
            }
        }

        routes = _wayfinder!.SortRoutes(routes, costComparer);

        var resultRoutes = new List<Route?>();

        if (routes.Any())
        {
            // `ShortestPath` keeps only the first route after sorting.
            if (pathDrawBehavior == FloorData.MultiplePathDrawBehavior.ShortestPath)
            {
                resultRoutes.Add(routes[0]);
            }
            else if (pathDrawBehavior == FloorData.MultiplePathDrawBehavior.AllPaths)
            {
                // Add all routes we computed
                resultRoutes.AddRange(routes);
            }
            else if (pathDrawBehavior == FloorData.MultiplePathDrawBehavior.AllFromBest)
            {
                /**
                 * First find the floor that the shortest path is on. Since these are sorted in ascending order,
                 * the first is the shortest
                 **/
                Route? shortestRoute = routes[0];

                // The last point of the best route is its destination; its floor decides which of
                // the two branches below runs.
                MapLocation floorDestination = shortestRoute!.Points[^1].Location;
                // When the best destination is on the you-are-here floor, every route ending on
                // that same floor is kept. For example, with you on floor 1, best route ending on
                // floor 1, and others ending on floors 1 and 2, only the floor-1 routes remain.
                if (floorDestination.IsSameFloor(you))
                {
                    // shortest route starts on the same floor
                    foreach (Route? route in routes)
                    {
                        if (route!.Points[^1].Location.IsSameFloor(floorDestination))
                        {
                            resultRoutes.Add(route);
                        }
                    }
                }
                else
                {
                    // shortest route starts on a different floor.
                    var iterator = new RoutePointEnumerator(shortestRoute);
                    // The start of the last floor's section is where the best route arrives on its
                    // destination floor.
                    iterator.SeekToLastFloor();
                    MapLocation intermediate = iterator.StartPoint.Location;

                    // This goes from the you-are-here location to the arrival point; the
                    // per-target legs below are appended to it.
                    Route? intermediateRoute = this.Route(intermediate, costComparer);

                    resultRoutes.Add(shortestRoute);

                    // Add all routes that have the same floor as the shortest path
                    foreach (MapLocation? location in mapLocations)
                    {
                        // The best route's own destination is excluded because that route was
                        // already added; locations on other floors are ignored.
                        if (location != null && !location.Equals(floorDestination))
                        {
                            if (location.IsSameFloor(floorDestination))
                            {
                                Route? route = _wayfinder!.BestRoute(intermediate, location, costComparer);
                                if (route != null)
                                {
                                    // Each extra result is the shared path to the arrival point
                                    // joined with `+` to a leg from that point to the target. This
                                    // keeps all same-floor targets on the same approach.
                                    resultRoutes.Add(intermediateRoute! + route);
                                }
                            }
                        }

                    }
                }

            }
        }

        return resultRoutes;
    }

    /// <summary>
    /// Only the presence of the "_reset" key matters; its value is ignored.
    /// </summary>
    public static bool IsResetRequest(QueryContainer? arguments)
    {
        return arguments?.Pairs != null && arguments.Pairs.ContainsKey(ArgumentKeyReset);
    }

    /// <summary>
    /// Returns null both when "_optimize" is absent and when its text does not parse, after logging
    /// the parse error. Parsing ignores case, and as with any `Enum.Parse`, numeric text is also
    /// accepted.
    /// </summary>
    public static IComparer<Cost>? CostComparerFromArguments(QueryContainer? arguments)
    {
        IComparer<Cost>? costComparer;

        if (arguments?.Pairs != null && arguments.Pairs.ContainsKey(ArgumentKeyOptimize))
        {
            string method = arguments.Pairs[ArgumentKeyOptimize];
            try
            {
                costComparer = new DefaultCostComparer((RouteOptimizationMethod) Enum.Parse(typeof (RouteOptimizationMethod), method, true));
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error parsing optimization method text \"" + method + "\"", ex);
                costComparer = null;
            }
        }
        else
        {
            return null;
        }

        return costComparer;
    }

    /// <summary>
    /// Same pattern as the optimization parser: absent key and unparsable text both give null, and
    /// only the latter is logged.
    /// </summary>
    public static FloorData.MultiplePathDrawBehavior? PathDrawBehaviorFromArguments(QueryContainer? arguments)
    {
         FloorData.MultiplePathDrawBehavior? pathDrawBehavior;

         if (arguments?.Pairs != null && arguments.Pairs.ContainsKey(ArgumentKeyPathDraw))
         {
             string drawBehavior = arguments.Pairs[ArgumentKeyPathDraw];
             try
             {
                 pathDrawBehavior = (FloorData.MultiplePathDrawBehavior) Enum.Parse(typeof (FloorData.MultiplePathDrawBehavior), drawBehavior, true);
             }
             catch (Exception ex)
             {
                 Logging.Logger.Error("Error parsing path draw text \"" + drawBehavior + "\"", ex);
                 pathDrawBehavior = null;
             }
         }
         else
         {
             return null;
         }

         return pathDrawBehavior;
    }

    internal void GetAssetData(Asset asset, IDictionary<string, string> data)
    {
        GetAssetData(asset, data, FloorData);
    }

    /// <summary>
    /// Writes coordinates, zone, floor and egress first, then the floor data's attributes, then the
    /// location's variables. Later writes replace earlier ones with the same key, so a variable
    /// named "X" overrides the coordinate. Numbers are formatted with the current culture, so 3.5
    /// may appear as "3,5".
    /// </summary>
    internal static void GetAssetData(Asset asset, IDictionary<string, string> data, FloorData floorData)
    {
        data[MapLocationXNodeName] = asset.Location.X.ToString();
        data[MapLocationYNodeName] = asset.Location.Y.ToString();
        data[MapLocationZoneNodeName] = asset.Location.Zone;
        data[MapLocationFloorNodeName] = asset.Location.FloorIndex.ToString();
        data[MapLocationEgressNodeName] = asset.EgressId;

        foreach (string name in floorData.AssetAttributeNames)
        {
            // A missing attribute is stored as an empty string, so every attribute name always
            // appears as a key.
            string? value = floorData.AttributeValue(asset, name);
            if (value == null)
            {
                value = string.Empty;
            }

            data[name] = value;
        }
        foreach (KeyValuePair<string, string> variableAttribute in asset.Location.Variables)
        {
            data[variableAttribute.Key] = variableAttribute.Value;
        }
    }

    /// <summary>
    /// Returns false and leaves `data` untouched when no route exists, including when the content
    /// has no you-are-here location; otherwise it adds the three cost entries.
    /// </summary>
    internal bool GetRouteCostData(Asset asset, IComparer<Cost> costComparer, IDictionary<string, string> data)
    {
        Route? route = Route(asset.Location, costComparer);

        if (route == null)
        {
            return false;
        }

        data[MapLocationWeightCostNodeName] = route.Cost.Weight.ToString();
        data[MapLocationFloorCostNodeName] = route.Cost.FloorMagnitude.ToString();
        data[MapLocationZoneCostNodeName] = route.Cost.ZoneMagnitude.ToString();
        return true;
    }

    /// <summary>
    /// Returns null unless both axis fields resolve and both values parse as numbers. The floor
    /// defaults to 0 when its field is empty or unparsable, and the zone is taken as-is.
    /// </summary>
    public GeneratedMapMarkerData? MarkerFromEvent(Event ev)
    {
        GeneratedMapMarkerData? generatedMarkerData = null;

        string? xFieldName = FindAxisFieldName(Content.XFieldName, ev, "x");
        string? yFieldName = FindAxisFieldName(Content.YFieldName, ev, "y");

        if (!string.IsNullOrEmpty(xFieldName) && !string.IsNullOrEmpty(yFieldName) &&
            I18n.TryParseDouble(ev.ValueI18n(xFieldName, Context), out double x) &&
            I18n.TryParseDouble(ev.ValueI18n(yFieldName, Context), out double y))
        {
            var floor = 0;

            string floorString = ev.ValueI18n(FloorData.FloorFieldName, Context);
            // The explicit reset makes a failed parse yield 0 regardless of what the out parameter
            // received.
            if (!string.IsNullOrEmpty(floorString) && !I18n.TryParseInt(floorString, null, out floor))
            {
                floor = 0;
            }

            var zone = ev.ValueI18n(FloorData.ZoneFieldName, Context);
            var mapLocation = new ContentManager.DataModel.MapLocation(x, y, floor, zone);

            var markerData = new GeneratedMapMarkerData { Location = mapLocation };
            markerData.Format = Content.FindMarkerTextFormat();
            markerData.FieldName = Content.MarkerFieldName;
            markerData.Source = ev;

            generatedMarkerData = markerData;
        }

        return generatedMarkerData;
    }

    /// <summary>
    /// Uses the preferred name if the event has that field, otherwise the default name if the event
    /// has it, otherwise null. For example, preferred "Lat" missing and "x" present gives "x".
    /// </summary>
    private static string? FindAxisFieldName(string preferred, Event ev, string defaultFieldName)
    {
        string? fieldName = preferred;
        if (string.IsNullOrEmpty(fieldName) || !ev.HasFieldName(fieldName))
        {
            fieldName = defaultFieldName;
        }
        if (!ev.HasFieldName(fieldName))
        {
            fieldName = null;
        }

        return fieldName;
    }
}
