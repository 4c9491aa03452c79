/*
 * Writes route, cost, feature and location data as JSON by streaming tokens straight into the
 * caller's stream as the base renderer's hooks fire. Each document opens a new `Utf8JsonWriter` in
 * a Start hook, and the matching End hook closes the outer container and disposes the writer.
 * Every hook in between writes through that one shared writer. Hooks therefore must run inside a
 * Start/End pair, in the nesting order the base class drives.
 */
using System;
using System.IO;
using System.Text.Json;
using ZalvaTro.Wayfinding;

namespace ZalvaTro.Download.Wayfinding;

internal class MapDataJsonRenderer : MapDataRenderer
{
    /// <summary>
    /// Bound to one document's stream from a Start hook until its End hook and null in between;
    /// each hook dereferences it, so a hook called outside a Start/End pair throws a
    /// `NullReferenceException`.
    /// </summary>
    private Utf8JsonWriter? _writer;

    #region Construct

    public MapDataJsonRenderer(MapDataRetriever retriever)
        : base(retriever)
    {
    }

    #endregion

    #region MapDataRenderer Overrides

    /// <summary>
    /// A route document is a top-level array holding one object per leg.
    /// </summary>
    protected override void StartRoute(Stream stream)
    {
        StartDocument(stream);
        _writer!.WriteStartArray();
    }

    /// <summary>
    /// The writer uses default options, so the output is compact JSON with no indentation, encoded
    /// as UTF-8.
    /// </summary>
    private void StartDocument(Stream stream)
    {
        _writer = new Utf8JsonWriter(stream);
    }

    /// <summary>
    /// Ending a document goes through `Dispose`, because disposing a `Utf8JsonWriter` flushes its
    /// buffered bytes into the stream; skipping it could leave the stream short or empty.
    /// </summary>
    private void EndDocument()
    {
        Dispose();
    }

    /// <summary>
    /// The stream argument is not used here, since the writer was already bound to the stream in
    /// `StartRoute`.
    /// </summary>
    protected override void EndRoute(Stream stream)
    {
        _writer!.WriteEndArray();
        EndDocument();
    }

    #region Leg

    protected override void StartRouteLeg()
    {
        _writer!.WriteStartObject();
    }

    /// <summary>
    /// The index is written as a JSON number, while the zone and the background URL below are
    /// written as strings.
    /// </summary>
    protected override void WriteIndexToLeg(string key, int value)
    {
        _writer!.WritePropertyName(key);
        _writer.WriteNumberValue(value);
    }

    protected override void WriteZoneToLeg(string key, string value)
    {
        _writer!.WritePropertyName(key);
        _writer.WriteStringValue(value);
    }

    protected override void WriteBackgroundUrlToLeg(string key, string value)
    {
        _writer!.WritePropertyName(key);
        _writer.WriteStringValue(value);
    }

    #endregion

    /// <summary>
    /// Opens the "Locations" array inside the current leg object; it must be closed by
    /// `EndRouteLegLocations` before `EndRouteLeg` closes the object.
    /// </summary>
    protected override void StartRouteLegLocations()
    {
        _writer!.WritePropertyName(MapDataRenderer.LocationsKey);
        _writer.WriteStartArray();
    }

    /// <summary>
    /// Each point becomes an object such as {"X":3.5,"Y":7} for x = 3.5 and y = 7.
    /// </summary>
    protected override void WriteLocationToLeg(double x, double y)
    {
        _writer!.WriteStartObject();

        _writer.WritePropertyName(MapDataRenderer.LocationXKey);
        _writer.WriteNumberValue(x);

        _writer.WritePropertyName(MapDataRenderer.LocationYKey);
        _writer.WriteNumberValue(y);

        _writer.WriteEndObject();
    }

    protected override void EndRouteLegLocations()
    {
        _writer!.WriteEndArray();
    }

    protected override void EndRouteLeg()
    {
        _writer!.WriteEndObject();
    }

    /// <summary>
    /// A cost document is a single object filled entirely here, e.g.
    /// {"Weight":12.5,"Floors":1,"Zones":2}; `EndCost` only closes it and flushes.
    /// </summary>
    protected override void StartCost(Stream stream, double weight, int floorMagnitude, int zoneMagnitude)
    {
        StartDocument(stream);
        _writer!.WriteStartObject();

        _writer.WritePropertyName(CostWeightKey);
        _writer.WriteNumberValue(weight);

        _writer.WritePropertyName(CostFloorsKey);
        _writer.WriteNumberValue(floorMagnitude);

        _writer.WritePropertyName(CostZonesKey);
        _writer.WriteNumberValue(zoneMagnitude);
    }

    protected override void EndCost(Stream stream)
    {
        _writer!.WriteEndObject();
        EndDocument();
    }

    #region Features

    /// <summary>
    /// A features document is a top-level array of leg objects, each carrying a "Features" array of
    /// point objects.
    /// </summary>
    protected override void StartFeatures(Stream stream)
    {
        StartDocument(stream);
        _writer!.WriteStartArray();
    }

    protected override void StartFeaturesLeg()
    {
        _writer!.WriteStartObject();
    }

    protected override void StartFeaturesLegPoints()
    {
        _writer!.WritePropertyName(MapDataRenderer.FeaturesKey);
        _writer.WriteStartArray();
    }

    /// <summary>
    /// Opens a point object with its floor and zone; `WritePropertyToFeaturePoint` then adds field
    /// values as string properties until `EndFeaturePoint` closes it.
    /// </summary>
    protected override void StartFeaturePoint(int floor, string zone)
    {
        _writer!.WriteStartObject();
        _writer.WritePropertyName("Floor");
        _writer.WriteNumberValue(floor);
        _writer.WritePropertyName("Zone");
        _writer.WriteStringValue(zone);
    }

    protected override void WritePropertyToFeaturePoint(string key, string value)
    {
        _writer!.WritePropertyName(key);
        _writer.WriteStringValue(value);
    }

    protected override void EndFeaturePoint()
    {
        _writer!.WriteEndObject();
    }

    protected override void EndFeaturesLegPoints()
    {
        _writer!.WriteEndArray();
    }

    protected override void EndFeaturesLeg()
    {
        _writer!.WriteEndObject();
    }

    protected override void EndFeatures(Stream stream)
    {
        _writer!.WriteEndArray();
        EndDocument();
    }

    #endregion

    #region Locations

    /// <summary>
    /// A locations document is an array of flat objects whose property values are all strings.
    /// </summary>
    protected override void StartLocations(Stream stream)
    {
        StartDocument(stream);
        _writer!.WriteStartArray();
    }

    protected override void StartLocation()
    {
        _writer!.WriteStartObject();
    }

    protected override void WritePropertyToLocation(string key, string value)
    {
        _writer!.WritePropertyName(key);
        _writer.WriteStringValue(value);
    }
    protected override void EndLocation()
    {
        _writer!.WriteEndObject();
    }

    protected override void EndLocations(Stream stream)
    {
        _writer!.WriteEndArray();
        EndDocument();
    }

    #endregion
    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// The field is cleared before the writer is disposed, so a second call, or a call after a
    /// document already ended, finds null and does nothing.
    /// </summary>
    public override void Dispose()
    {
        Utf8JsonWriter? writer = _writer;
        _writer = null;
        writer?.Dispose();
    }
    #endregion
}
