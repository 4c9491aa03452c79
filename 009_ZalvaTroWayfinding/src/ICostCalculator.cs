/*
 * Contract for computing a Cost over a location sequence or pair.
 */
using System.Collections.Generic;

namespace ZalvaTro.Wayfinding;

public interface ICostCalculator
{
    Cost CostOf(IEnumerable<MapLocation> locations);
    Cost CostOf(MapLocation location1, MapLocation location2);
}
