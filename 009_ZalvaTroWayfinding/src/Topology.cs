/*
 * Holds an editable set of arcs and the areas they border, plus a list of area attribute names
 * whose count each area's attribute values must match. The constructor derives the area list from
 * each arc's left and right areas, while AddUnsharedArea creates an area together with a polygon
 * arc around it. Point edits are passed straight to the arc; CanRemoveArcPointAt and
 * FindIntersectionWith test changed segments against the other arcs. Adding or removing an
 * attribute name updates every area's value list by the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding;

public class Topology
{
    public IEnumerable<Arc> Arcs => _arcs;

    public IEnumerable<Area> Areas => _areas;

    public int AreaCount => _areas.Count;

    public Area AreaAt(int index) => _areas[index];

    private readonly List<Arc> _arcs = [];
    private readonly List<Area> _areas = [];
    /// <summary>
    /// Position in this list is the index of the matching value in each area, which
    /// AddAreaAttribute and RemoveAreaAttributeAt keep aligned.
    /// </summary>
    private readonly List<string> _areaAttributeNames = [];

    public Topology()
    {
    }

    public Topology(IEnumerable<Arc> arcs, IEnumerable<string> areaAttributeNames)
    {
        _arcs.AddRange(arcs);
        _areaAttributeNames.AddRange(areaAttributeNames);

        // Areas appear in order of first reference; an area bordered by several arcs is added
        // once, and a null side is skipped.
        foreach (Arc arc in _arcs)
        {
            EnsureArcAreaAdded(arc.LeftArea);
            EnsureArcAreaAdded(arc.RightArea);
        }
    }

    private void EnsureArcAreaAdded(Area? area)
    {
        // IndexOf is a linear scan, so building from many arcs grows quadratically.
        if (area is not null && _areas.IndexOf(area) < 0)
            _areas.Add(area);
    }

    public Arc ArcAt(int index) => _arcs[index];

    public int IndexOfArc(Arc arc) => _arcs.IndexOf(arc);

    public int InsertArcPoint(Arc arc, int segmentIndex, PointD value)
    {
        return arc.InsertPointAt(segmentIndex, value);
    }

    public void SetArcPoint(Arc arc, int pointIndex, PointD value)
    {
        arc.SetPointAt(pointIndex, value);
    }

    public bool CanRemoveArcPointAt(Arc arc, int pointIndex)
    {
        // The removal is tried on a copy, so the real arc is never changed by this check.
        if (!arc.CanRemovePointAt(pointIndex)) return false;

        // Clone the arc and remove the point.
        Arc arcClone = arc.Copy();
        arcClone.RemovePointAt(pointIndex);

        // Ensure that the changes do not cause an intersection.
        var segments = arcClone.Segments.ToList();
        // The original arc is excluded because the clone is not in _arcs; otherwise the shortened
        // arc would be tested against its own old segments.
        return FindIntersectionWith(segments, Enumerable.Repeat(arc, 1)) is null;
    }

    public void RemoveArcPoint(Arc arc, int pointIndex)
    {
        arc.RemovePointAt(pointIndex);
    }

    public IEnumerable<string> AreaAttributeNames => _areaAttributeNames;

    public int AreaAttributeCount => _areaAttributeNames.Count;

    public int IndexOfAreaAttribute(string attributeName) => _areaAttributeNames.IndexOf(attributeName);

    public void AddAreaAttribute(string attributeName)
    {
        // Duplicates are rejected before anything is changed.
        if (IndexOfAreaAttribute(attributeName) >= 0)
            throw new ArgumentException(FormattableString.Invariant($"{nameof(Topology)}.{nameof(AddAreaAttribute)}: attribute \"{attributeName}\" already exists."));

        _areaAttributeNames.Add(attributeName);

        // Example: with 2 names before the call, the count is now 3, so every area must still hold
        // 2 values before receiving its new empty one.
        int oldAttributeCount = AreaAttributeCount - 1;
        foreach (Area area in _areas)
        {
            if (area.AttributeValueCount != oldAttributeCount)
                throw new InvalidOperationException(FormattableString.Invariant($"{nameof(AddAreaAttribute)}: area {area} has attribute count {area.AttributeValueCount}, but expected attribute count of {oldAttributeCount}."));

            // Each existing area starts the new attribute with an empty value.
            area.AddAttributeValue(string.Empty);
        }
    }

    public void RenameAreaAttributeAt(int attributeIndex, string attributeName)
    {
        // Only the name changes; area values stay at the same index.
        _areaAttributeNames[attributeIndex] = attributeName;
    }

    public void RemoveAreaAttributeAt(int attributeIndex)
    {
        _areaAttributeNames.RemoveAt(attributeIndex);

        // Example: removing one of 3 names leaves 2, so every area must hold 3 values before the
        // one at attributeIndex is dropped.
        int oldAttributeCount = AreaAttributeCount + 1;
        foreach (Area area in _areas)
        {
            if (area.AttributeValueCount != oldAttributeCount)
                throw new InvalidOperationException(FormattableString.Invariant($"{nameof(RemoveAreaAttributeAt)}: area {area} has attribute count {area.AttributeValueCount}, but expected attribute count of {oldAttributeCount}."));

            area.RemoveAttributeValueAt(attributeIndex);
        }
    }

    /// <summary>
    /// The area is registered first so the polygon arc can be built referring to it; it is created
    /// with the current attribute count.
    /// </summary>
    public Area AddUnsharedArea(IEnumerable<PointD> points)
    {
        // Create a new area.
        Area area = CreateArea();

        // Since this area does not share an arc with an existing area, create one out of whole cloth.
        AddArc(Arc.CreatePolygon(points, area));

        return area;
    }

    public void RemoveAreaAt(int areaIndex)
    {
        // Remove references to the area that is being removed...
        var area = _areas[areaIndex];
        _areas.RemoveAt(areaIndex);

        // Remove arcs that only border the area that is being removed.
        foreach (var arc in _arcs.Where(arc => arc.IsExclusivelyFor(area)).ToList())
            _arcs.Remove(arc);
    }

    private void AddArc(Arc arc)
    {
        _arcs.Add(arc);
    }

    private Area CreateArea()
    {
        Area area = new(AreaAttributeCount);
        _areas.Add(area);

        return area;
    }

    /// <summary>
    /// Returns null, index -1 and double.MaxValue when no arc reports a point, such as with no
    /// arcs; the strict comparison keeps the earliest arc on ties.
    /// </summary>
    public Arc? FindNearestArcPoint(PointD point, out int pointIndex, out double distance2)
    {
        Arc? nearestArc = null;
        pointIndex = -1;
        distance2 = double.MaxValue;

        foreach (var arc in Arcs)
        {
            int tmpPointIndex = arc.FindNearestPoint(point, out double tmpDistance2);
            if (tmpPointIndex >= 0 && tmpDistance2 < distance2)
            {
                nearestArc = arc;
                pointIndex = tmpPointIndex;
                distance2 = tmpDistance2;
            }
        }

        return nearestArc;
    }

    /// <summary>
    /// Same scan as FindNearestArcPoint but over segments; on equal distances the first arc in list
    /// order wins.
    /// </summary>
    public Arc? FindNearestArcSegment(PointD point, out int segmentIndex, out double distance)
    {
        Arc? nearestArc = null;
        segmentIndex = -1;
        distance = double.MaxValue;

        foreach (var arc in Arcs)
        {
            int tmpSegmentIndex = arc.FindNearestSegment(point, out double tmpDistance);
            if (tmpSegmentIndex >= 0 && tmpDistance < distance)
            {
                nearestArc = arc;
                segmentIndex = tmpSegmentIndex;
                distance = tmpDistance;
            }
        }

        return nearestArc;
    }

    public Arc? FindIntersectionWith(Arc arc, int arcPointIndex)
    {
        // Only the segments next to the given point are tested, not the whole arc.
        var segments = arc
            .NeighboringSegmentsOfPointAt(arcPointIndex)
            .Select(segmentIndex => arc.SegmentAt(segmentIndex))
            .ToList();

        return FindIntersectionWith(segments, Enumerable.Repeat(arc, 1));
    }

    private Arc? FindIntersectionWith(IEnumerable<ArcSegment> segments, IEnumerable<Arc> excludedArcs)
    {
        // Except drops the excluded arcs by equality; arcs are scanned in list order and the first
        // one crossing any of the segments is returned, or null if none does.
        var otherArcs = Arcs.Except(excludedArcs);
        foreach (var otherArc in otherArcs)
        {
            foreach (var otherSegment in segments)
            {
                if (otherArc.FindIntersectingSegment(otherSegment) >= 0)
                    return otherArc;
            }
        }

        return null;
    }
}
