/*
 * Hit-tests points in actual coordinates against area polygons that are generated once from a
 * topology, and finds the marker view model that belongs to an area. FindMarkerForArea walks the
 * topology's area attribute names in order and pairs each name with the polygon's attribute value
 * at the same index. It returns the first marker whose source data holds that attribute with an
 * equal value, ignoring case. Two flags record whether any marker was examined and whether any had
 * the attribute name, which separates "no usable markers" from "no matching value".
 */
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using Signage.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class AreaContainer
    {
        public IEnumerable<string> AreaAttributeNames => _topology.AreaAttributeNames;

        private readonly Topology _topology;
        /// <summary>
        /// Built once in the constructor from the topology.
        /// </summary>
        private readonly List<ZalvaTro.Wayfinding.Polygon> _polygons;

        private IEnumerable<MarkerViewModel>? _markerViewModels;

        public AreaContainer(Topology topology)
        {
            _topology = topology;
            _polygons = new PolygonGenerator(topology).CreatePolygons().ToList();
        }

        /// <summary>
        /// Returns the first polygon, in generation order, that contains the point, or null. Where
        /// areas overlap, the earliest polygon wins.
        /// </summary>
        public ZalvaTro.Wayfinding.Polygon? HitTestAreas(PointD actualPoint)
        {
            return _polygons.FirstOrDefault(polygon => polygon.Contains(actualPoint));
        }

        /// <summary>
        /// Reset at the start of each FindMarkerForArea call. It becomes true once any marker
        /// carrying GeneratedMapMarkerData has been examined.
        /// </summary>
        public bool DidTestMarker { get; private set; }

        public bool DidFindMarkerWithMatchingAttributeName { get; private set; }

        /// <summary>
        /// Attribute names are tried in topology order, so a match on an earlier name wins even if
        /// a later name would also match. Polygon attribute values are read by the same index as
        /// the names. The marker list is held in a field only during this call, so
        /// FindMarkerWithAttribute must run only from inside this method.
        /// </summary>
        public MarkerViewModel? FindMarkerForArea(ZalvaTro.Wayfinding.Polygon polygon, IEnumerable<MarkerViewModel> markerViewModels)
        {
            _markerViewModels = markerViewModels;
            DidTestMarker = false;
            DidFindMarkerWithMatchingAttributeName = false;

            MarkerViewModel? markerViewModel = null;
            var attributeNameIndex = 0;
            foreach (var attributeName in _topology.AreaAttributeNames)
            {
                var attributeValue = polygon.AttributeValueAt(attributeNameIndex);
                markerViewModel = FindMarkerWithAttribute(attributeName, attributeValue);
                if (markerViewModel != null) break;
                attributeNameIndex += 1;
            }
            _markerViewModels = null;

            return markerViewModel;
        }

        /// <summary>
        /// The first marker in enumeration order wins. Two null values compare as equal under
        /// string.Equals.
        /// </summary>
        private MarkerViewModel? FindMarkerWithAttribute(string attributeName, string attributeValue)
        {
            MarkerViewModel? match = null;
            foreach (var viewModel in _markerViewModels!)
            {
                if (TryGetMarkerAttribute(viewModel, attributeName, out var potentialMatchingAttributeValue) &&
                    string.Equals(attributeValue, potentialMatchingAttributeValue, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    match = viewModel;
                    break;
                }
            }

            return match;
        }

        private bool TryGetMarkerAttribute(MarkerViewModel markerViewModel, string attributeName,
            out string? attributeValue)
        {
            // We only support finding the location of points in a static map,
            // in which case the data object will be a GeneratedMapMarkerData object.
            if (markerViewModel.Data is not GeneratedMapMarkerData data)
            {
                attributeValue = null;
                return false;
            }

            // Set before the lookup, so it stays true even when the marker lacks the attribute
            // name.
            DidTestMarker = true;
            var found = data.Source.TryGetValue(attributeName, out attributeValue);
            if (found) DidFindMarkerWithMatchingAttributeName = true;

            return found;
        }
    }
}
