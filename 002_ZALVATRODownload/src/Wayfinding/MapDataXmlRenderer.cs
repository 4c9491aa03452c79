/*
 * Builds route, cost, feature and location documents as an in-memory XML tree and saves each one
 * to the stream when its End hook runs. The document and root are created per render; leg, point
 * and location elements are held in fields while their children are added. Leg and point elements
 * are attached to their parent only in their End hook, whereas location elements are attached at
 * once. Keys become element or attribute names, and element names are escaped to be legal XML.
 */
using System.IO;
using System.Xml;
using ContentManager.DataModel.Wayfinding;

namespace ZalvaTro.Download.Wayfinding;

public class MapDataXmlRenderer : MapDataRenderer
{
    /// <summary>
    /// `_doc` and `_root` live from a Start hook to the matching End hook; the element fields hold
    /// the one element currently being filled.
    /// </summary>
    private XmlDocument? _doc;
    private XmlElement? _root;
    private XmlElement? _legElement;

    private XmlElement? _pointElement;

    private XmlElement? _locationElement;

    #region Construct
    public MapDataXmlRenderer(MapDataRetriever retriever)
        : base(retriever)
    {
    }
    #endregion

    #region MapDataRenderer Implementation

    protected override void StartRoute(Stream stream)
    {
        // The stream is not used until `EndRoute`, because nothing is written before the whole
        // tree is built.
        StartDocument(RouteKey);
    }

    private void StartDocument(string rootElementName)
    {
        _doc = new XmlDocument();
        _root = _doc.CreateElement(rootElementName);
        _doc.AppendChild(_root);
    }

    /// <summary>
    /// Clears the fields before handing back the document, so the next render starts from a new
    /// tree.
    /// </summary>
    private XmlDocument? EndDocument()
    {
        XmlDocument? doc = _doc;
        _doc = null;
        _root = null;
        return doc;
    }

    protected override void EndRoute(Stream stream)
    {
        EndDocument()!.Save(stream);
    }

    #region Leg

    protected override void StartRouteLeg()
    {
        // The leg stays detached until `EndRouteLeg`; its index, zone and background URL become
        // attributes.
        _legElement = _doc!.CreateElement(LegKey);
    }

    protected override void WriteIndexToLeg(string key, int value)
    {
        _legElement!.SetAttribute(key, value.ToString());
    }

    protected override void WriteZoneToLeg(string key, string value)
    {
        _legElement!.SetAttribute(key, value);
    }

    protected override void WriteBackgroundUrlToLeg(string key, string value)
    {
        _legElement!.SetAttribute(key, value);
    }

    /// <summary>
    /// No wrapper element is needed: location elements go directly into the leg element.
    /// </summary>
    protected override void StartRouteLegLocations()
    {
    }

    /// <summary>
    /// Each point becomes a "Location" element with "X" and "Y" child elements whose text is the
    /// number in the current culture.
    /// </summary>
    protected override void WriteLocationToLeg(double x, double y)
    {
        XmlElement locationElement = _doc!.CreateElement(MapDataRenderer.LocationKey);
        AppendElement(locationElement, LocationXKey, x);
        AppendElement(locationElement, LocationYKey, y);

        _legElement!.AppendChild(locationElement);
    }

    protected override void EndRouteLegLocations()
    {
    }

    protected override void EndRouteLeg()
    {
        // The leg is attached only after all its attributes and locations are in place; the field
        // is cleared so a stray hook call fails instead of writing into a finished leg.
        _root!.AppendChild(_legElement!);
        _legElement = null;
    }

    /// <summary>
    /// Appends an element whose name is encoded to be a legal XML name.
    /// </summary>
    /// <param name="parent">Node all are appended to</param>
    /// <param name="name">Element name</param>
    /// <param name="value">Element inner text (value)</param>
    private void AppendElement(XmlElement parent, string name, object? value)
    {
        // `XmlConvert.EncodeName` escapes characters that XML names cannot hold; for example "Room
        // Name" becomes "Room_x0020_Name". A null value leaves the element empty.
        XmlElement element = _doc!.CreateElement(XmlConvert.EncodeName(name)!);
        if (value != null)
        {
            element.InnerText = value.ToString()!;
        }

        parent.AppendChild(element);
    }

    #endregion

    #region Cost

    protected override void StartCost(Stream stream, double weight, int floorMagnitude, int zoneMagnitude)
    {
        // The cost document is fully built here as a "Cost" root with three child elements;
        // `EndCost` only saves it.
        StartDocument(CostKey);

        AppendElement(_root!, CostWeightKey, weight);
        AppendElement(_root!, CostFloorsKey, floorMagnitude);
        AppendElement(_root!, CostZonesKey, zoneMagnitude);
    }

    protected override void EndCost(Stream stream)
    {
        EndDocument()!.Save(stream);
    }

    #endregion

    #region Features

    protected override void StartFeatures(Stream stream)
    {
        // Feature documents reuse the "Route" root name, with one "Floor" element per leg holding
        // "Feature" children.
        StartDocument(RouteKey);
    }

    protected override void StartFeaturesLeg()
    {
        _legElement = _doc!.CreateElement(LegKey);
    }

    protected override void StartFeaturesLegPoints()
    {
    }

    protected override void StartFeaturePoint(int floor, string zone)
    {
        // Floor and zone are attributes; each field added afterwards becomes a child element.
        _pointElement = _doc!.CreateElement(FeatureKey);
        _pointElement.SetAttribute(FeatureFloorKey, floor.ToString());
        _pointElement.SetAttribute(FeatureZoneKey, zone);
    }

    protected override void WritePropertyToFeaturePoint(string key, string value)
    {
        AppendElement(_pointElement!, key, value);
    }

    protected override void EndFeaturePoint()
    {
        _legElement!.AppendChild(_pointElement!);
        _pointElement = null;
    }

    protected override void EndFeaturesLegPoints()
    {
    }

    protected override void EndFeaturesLeg()
    {
        _root!.AppendChild(_legElement!);
        _legElement = null;
    }

    protected override void EndFeatures(Stream stream)
    {
        EndDocument()!.Save(stream);
    }

    #endregion

    #region Locations

    protected override void StartLocations(Stream stream)
    {
        StartDocument(LocationsKey);
    }

    protected override void StartLocation()
    {
        // Unlike legs and points, each location is attached to the root right away, so
        // `EndLocation` has nothing to do.
        _locationElement = _doc!.CreateElement(LocationKey);
        _root!.AppendChild(_locationElement);
    }

    protected override void WritePropertyToLocation(string key, string value)
    {
        AppendElement(_locationElement!, key, value);
    }

    protected override void EndLocation()
    {
    }

    protected override void EndLocations(Stream stream)
    {
        EndDocument()!.Save(stream);
    }
    #endregion
    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Nothing to release: the renderer holds no disposable object, and `EndDocument` already drops
    /// the tree.
    /// </summary>
    public override void Dispose()
    {
    }
    #endregion
}
