/*
 * Names the system attribute kinds a location exporter handles: coordinates, floor, zone and
 * egress.
 */
namespace ContentManager.UI.Wayfinding
{
    internal enum LocationExporterSystemAttributeKind
    {
        Coordinates,
        Floor,
        Zone,
        Egress
    }
}
