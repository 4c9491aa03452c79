/*
 * Turns wayfinding data into output documents through a fixed sequence of overridable hooks, so
 * each output format only supplies the writing. `RenderRoute`, `RenderCost`, `RenderFeatures` and
 * `RenderLocations` each call a Start hook, walk their data while calling nested hooks, then call
 * the matching End hook. The base hooks do nothing, and subclasses override them to write
 * elements. The shared retriever supplies content, floor data, context, cost calculator and route
 * costs. The key constants name the elements and properties that subclasses write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;

using ZalvaTro.Wayfinding;

using Asset = ZalvaTro.Wayfinding.Asset;
using Path = ZalvaTro.Wayfinding.Path;

namespace ZalvaTro.Download.Wayfinding;

public abstract class MapDataRenderer : IDisposable
{
    #region Fields

    /// <summary>
    /// Never null: the constructor throws `ArgumentNullException` instead of accepting a missing
    /// retriever.
    /// </summary>
    protected readonly MapDataRetriever _retriever;

    /// <summary>
    /// Names used by subclasses for elements and properties; several share a value ("Floor" for
    /// `LegKey` and `FeatureFloorKey`, "Zone" for `LegZoneKey` and `FeatureZoneKey`), so changing
    /// one does not change the others.
    /// </summary>
    public const string LocationKey = "Location";
    public const string LocationXKey = "X";
    public const string LocationYKey = "Y";

    public const string RouteKey = "Route";

    public const string CostKey = "Cost";
    public const string CostWeightKey = "Weight";
    public const string CostFloorsKey = "Floors";
    public const string CostZonesKey = "Zones";

    public const string LegsKey = "Legs";
    public const string LegKey = "Floor";
    public const string LegIndexKey = "Index";
    public const string LegZoneKey = "Zone";
    public const string LegBackgroundUrlKey = "BackgroundUrl";

    public const string FeaturesKey = "Features";
    public const string FeatureKey = "Feature";
    public const string FeatureFloorKey = "Floor";
    public const string FeatureZoneKey = "Zone";

    public const string LocationsKey = "Locations";
    #endregion

    #region Construct

    public MapDataRenderer(MapDataRetriever retriever)
    {
        _retriever = retriever ?? throw new ArgumentNullException(nameof(retriever));
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Each renderer decides what it must release; the base holds nothing disposable itself.
    /// </summary>
    public abstract void Dispose();
    #endregion

    /// <summary>
    /// Emits one leg per zone: each pass narrows the iterator to its current zone, renders that leg
    /// from `StartPoint` and `CurrentPoints`, then advances. The loop stops when `IsComplete` is
    /// true, so an iterator that is already complete yields an empty route container.
    /// </summary>
    public void RenderRoute(RoutePointEnumerator iterator, Stream stream)
    {
        StartRoute(stream);

        while (!iterator.IsComplete)
        {
            iterator.RestrictToCurrentZone();
            RenderRouteLeg(iterator);
            iterator.AdvanceNextZone();
        }

        EndRoute(stream);
    }

    #region Cost

    /// <summary>
    /// Only the route's cost triple is rendered; the Start hook receives all three numbers and the
    /// End hook just closes the document.
    /// </summary>
    public void RenderCost(Route route, Stream stream)
    {
        StartCost(stream, route.Cost.Weight, route.Cost.FloorMagnitude, route.Cost.ZoneMagnitude);
        EndCost(stream);
    }
    #endregion

    #region Features

    /// <summary>
    /// A null iterator still produces a complete but empty features document, because both Start
    /// and End hooks run regardless.
    /// </summary>
    public void RenderFeatures(RoutePointEnumerator? iterator, Stream stream)
    {
        StartFeatures(stream);

        if (iterator != null)
        {
            // Features are built with the retriever's current cost calculator and player context,
            // so changing `CostCalculator` on the retriever changes what is rendered here.
            var factory = new RouteFeatureSetBuilder(iterator, _retriever.CostCalculator, _retriever.Context);
            RouteFeatureSet features = factory.CreateRouteFeatureSet();

            foreach (RouteLegFeatureSet leg in features.Legs)
            {
                RenderLegFeatures(leg);
            }
        }
        EndFeatures(stream);
    }

    /// <summary>
    /// Legs are written even when none of their points pass the breadcrumb filter, which yields a
    /// leg with an empty points container.
    /// </summary>
    private void RenderLegFeatures(RouteLegFeatureSet legFeatures)
    {
        StartFeaturesLeg();
        RenderCommonLegProperties(legFeatures.Floor, legFeatures.Zone);
        StartFeaturesLegPoints();

        var breadcrumbs = legFeatures.Points.Where(pf => pf.HasBreadcrumbs);
        foreach (RoutePointFeatureSet breadcrumb in breadcrumbs)
        {
            RenderPointFeatures(breadcrumb);
        }

        EndFeaturesLegPoints();
        EndFeaturesLeg();
    }

    /// <summary>
    /// Every field of the point is written with its localized value, in the order `FieldNames`
    /// supplies them.
    /// </summary>
    private void RenderPointFeatures(RoutePointFeatureSet featureSet)
    {
        StartFeaturePoint(featureSet.Point.Location.FloorIndex, featureSet.Point.Location.Zone);

        foreach (var fieldName in featureSet.FieldNames)
        {
            var fieldValue = featureSet.ValueI18n(fieldName);
            WritePropertyToFeaturePoint(fieldName, fieldValue);
        }

        EndFeaturePoint();
    }
    #endregion
    #region Locations

    /// <summary>
    /// Renders every asset on the floor data as one location. When `wantCost` is true, each
    /// location also carries its route cost from the you-are-here point.
    /// </summary>
    public void RenderLocations(Stream stream, bool wantCost)
    {
        StartLocations(stream);

        IEnumerable<Asset> assets = _retriever.FloorData.Assets.Select(a => a.ToImpl());

        foreach (Asset asset in assets)
        {
            StartLocation();

            // A fresh dictionary per asset keeps one asset's keys from leaking into the next;
            // `Event.Comparer` decides which keys count as the same.
            var data = new Dictionary<string, string>(Event.Comparer);

            // Asset data is filled first, so cost keys written next replace any asset attribute
            // with the same name.
            _retriever.GetAssetData(asset, data);

            // When `wantCost` is false, no route is computed. If a route cannot be found, the
            // warning is logged and the location is still rendered, just without cost entries.
            if (wantCost && !_retriever.GetRouteCostData(asset, _retriever.CostComparer, data))
            {
                Logging.Logger.Warn("ContentDataRetriever.MapLocations couldn't retrieve route for asset \"" + asset + "\".");
            }

            foreach (var pair in data)
            {
                WritePropertyToLocation(pair.Key, pair.Value);
            }

            EndLocation();
        }

        EndLocations(stream);
    }
    #endregion

    #region Leg Rendering

    /// <summary>
    /// The leg's floor and zone come from the first point of the current zone, and every point of
    /// that zone is written as an X/Y pair.
    /// </summary>
    private void RenderRouteLeg(RoutePointEnumerator iterator)
    {
        StartRouteLeg();
        RenderCommonLegProperties(iterator.StartPoint.Location.FloorIndex, iterator.StartPoint.Location.Zone);

        StartRouteLegLocations();
        foreach (RoutePoint point in iterator.CurrentPoints)
        {
            WriteLocationToLeg(point.Location.X, point.Location.Y);
        }
        EndRouteLegLocations();

        EndRouteLeg();
    }

    /// <summary>
    /// The floor index doubles as a position in `FloorUrls`: with three URLs, floor 2 picks the
    /// third one, while floor 3 gets no background attribute. Index and zone are always written;
    /// the background URL is written only when one is found.
    /// </summary>
    private void RenderCommonLegProperties(int floor, string zone)
    {
        DynamicUrl? dynamicUrl = _retriever.Content.FloorUrls != null && floor < _retriever.Content.FloorUrls.Count()
                                     ? _retriever.Content.FloorUrls.ElementAt(floor)
                                     : null;

        WriteIndexToLeg(LegIndexKey, floor);
        WriteZoneToLeg(LegZoneKey, zone);

        if (dynamicUrl != null)
        {
            WriteBackgroundUrlToLeg(LegBackgroundUrlKey, dynamicUrl.ToUrlString(_retriever.Context));
        }
    }
    #endregion

    #region Hooks

    /// <summary>
    /// Default hooks do nothing, so a subclass overrides only the ones its format needs; call order
    /// and nesting are fixed by the public Render methods above.
    /// </summary>
    protected virtual void StartRoute(Stream stream)
    {
    }

    protected virtual void StartRouteLeg()
    {
    }

    protected virtual void WriteIndexToLeg(string key, int value)
    {
    }

    protected virtual void WriteZoneToLeg(string key, string value)
    {
    }

    protected virtual void WriteBackgroundUrlToLeg(string key, string value)
    {
    }

    protected virtual void WriteLocationToLeg(double x, double y)
    {
    }

    protected virtual void StartRouteLegLocations()
    {
    }

    protected virtual void EndRouteLegLocations()
    {
    }

    protected virtual void EndRouteLeg()
    {
    }

    protected virtual void EndRoute(Stream stream)
    {
    }

    #region Cost

    protected virtual void StartCost(Stream stream, double weight, int floorMagnitude, int zoneMagnitude)
    {
    }

    protected virtual void EndCost(Stream stream)
    {
    }
    #endregion

    #region Features

    protected virtual void StartFeatures(Stream stream)
    {
    }

    protected virtual void StartFeaturesLeg()
    {
    }

    protected virtual void StartFeaturesLegPoints()
    {
    }

    protected virtual void StartFeaturePoint(int floor, string zone)
    {
    }

    protected virtual void WritePropertyToFeaturePoint(string key, string value)
    {
    }

    protected virtual void EndFeaturePoint()
    {
    }

    protected virtual void EndFeaturesLegPoints()
    {
    }

    protected virtual void EndFeaturesLeg()
    {
    }

    protected virtual void EndFeatures(Stream stream)
    {
    }
    #endregion

    #region Locations

    protected virtual void StartLocations(Stream stream)
    {
    }

    protected virtual void StartLocation()
    {
    }

    protected virtual void WritePropertyToLocation(string key, string value)
    {
    }
    protected virtual void EndLocation()
    {
    }

    protected virtual void EndLocations(Stream stream)
    {
    }
    #endregion
    #endregion

}
