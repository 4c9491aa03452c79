/*
 * Models map topology for wayfinding: an Arc is a polyline between two Nodes with optional inner
 * points and an Area on each side. Point index 0 is From, the last index is To, and inner points
 * sit between them. A closed arc, whose From and To are the same node, describes a polygon ring.
 * ArcGroup gathers arcs sharing one RightArea and chains them end to start into Polygons. Area and
 * Asset hold editable string attribute lists, and Breadcrumb resolves direction-specific path and
 * intersection text, falling back to Default values and wildcard path names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	public class Arc
	{
		/// <summary>
		/// Only the points between From and To; the node locations are never stored here, so inner
		/// index i is arc point index i + 1.
		/// </summary>
		private readonly List<PointD> _innerPoints;

		public Node From { get; private set; }

		public Node To { get; private set; }

		public IEnumerable<PointD> InnerPoints
		{
			get
			{
				return _innerPoints;
			}
			// Clears and refills the existing list rather than replacing it, so the field can stay
			// readonly.
			internal set
			{
				_innerPoints.Clear();
				_innerPoints.AddRange(value);
			}
		}

		/// <summary>
		/// The constructor copies the inner points into a new list, but the copy still shares the
		/// same From and To Node objects and the same Area references.
		/// </summary>
		public Arc Copy()
		{
			return new Arc(From, To, _innerPoints, LeftArea, RightArea);
		}

		/// <summary>
		/// Walking the arc backwards puts each side's area on the opposite hand, so LeftArea and
		/// RightArea are swapped along with the endpoints.
		/// </summary>
		public Arc Reverse()
		{
			return new Arc(To, From, Enumerable.Reverse(_innerPoints), RightArea, LeftArea);
		}

		public Area LeftArea { get; internal set; }

		public Area RightArea { get; internal set; }

		/// <summary>
		/// Counts the two nodes plus the inner points, so a closed arc counts its shared node
		/// twice; for example, 3 inner points give 5.
		/// </summary>
		public int AllPointsCount => _innerPoints.Count + 2;

		public IEnumerable<PointD> AllPoints => Enumerable.Repeat(From.Location, 1).Concat(_innerPoints).Concat(Enumerable.Repeat(To.Location, 1));

		/// <summary>
		/// Maps an arc point index to a location: 0 is From, AllPointsCount - 1 is To, and anything
		/// else reads inner point index - 1.
		/// </summary>
		public PointD PointAt(int pointIndex)
		{
			if (IsFrom(pointIndex))
			{
				return From.Location;
			}
			if (IsTo(pointIndex))
			{
				return To.Location;
			}
			return _innerPoints[pointIndex - 1];
		}

		/// <summary>
		/// A closed arc's To repeats From, so it is counted once: 3 inner points give 4 when closed
		/// and 5 when open.
		/// </summary>
		public int DistinctPointsCount
		{
			get
			{
				int count = _innerPoints.Count + 1;
				if (!IsClosed)
				{
					count++;
				}
				return count;
			}
		}

		public IEnumerable<PointD> DistinctPoints
		{
			get
			{
				IEnumerable<PointD> enumerable = Enumerable.Repeat(From.Location, 1).Concat(_innerPoints);
				if (!IsClosed)
				{
					enumerable = enumerable.Concat(Enumerable.Repeat(To.Location, 1));
				}
				return enumerable;
			}
		}

		/// <summary>
		/// Builds fresh Nodes from the first and last points and keeps the rest as inner points;
		/// this path does not apply the closed-arc minimum that the node-based constructor
		/// enforces.
		/// </summary>
		public Arc(IEnumerable<PointD> allPoints)
		{
			if (allPoints.Count() < 2)
			{
				throw new ArgumentException("Arc ctor: must provide at least two points.", "allPoints");
			}
			From = new Node(allPoints.First());
			To = new Node(allPoints.Last());
			// Takes everything except the first and last point; for 4 points that is
			// Skip(1).Take(2), the two middle points.
			_innerPoints = allPoints.Skip(1).Take(allPoints.Count() - 2).ToList();
		}

		public Arc(Node from, Node to)
			: this(from, to, Enumerable.Empty<PointD>())
		{
		}

		public Arc(Node from, Node to, IEnumerable<PointD> innerPoints)
			: this(from, to, innerPoints, null, null)
		{
		}

		/// <summary>
		/// A closed ring needs at least two inner points, because From plus two more is the fewest
		/// that can enclose a triangle.
		/// </summary>
		public Arc(Node from, Node to, IEnumerable<PointD> innerPoints, Area leftArea, Area rightArea)
		{
			From = from;
			To = to;
			_innerPoints = innerPoints.ToList();
			if (IsClosed && _innerPoints.Count < 2)
			{
				throw new ArgumentException("Invalid arc: from and to nodes are the same, indicating a closed figure, but there is/are only " + _innerPoints.Count + " inner point(s).", "innerPoints");
			}
			LeftArea = leftArea;
			RightArea = rightArea;
		}

		/// <summary>
		/// Compares the two Node objects with ==, so the result depends on whether both ends hold
		/// the same node instance or compare equal.
		/// </summary>
		public bool IsClosed => From == To;

		public bool IsNodeAt(int arcPointIndex)
		{
			if (!IsFrom(arcPointIndex))
			{
				return IsTo(arcPointIndex);
			}
			return true;
		}

		/// <summary>
		/// True only for indexes strictly between the ends; with AllPointsCount 5, indexes 1 to 3
		/// qualify.
		/// </summary>
		public bool IsInnerPointAt(int arcPointIndex)
		{
			if (arcPointIndex > 0)
			{
				return arcPointIndex < AllPointsCount - 1;
			}
			return false;
		}

		private bool IsFrom(int arcPointIndex)
		{
			return arcPointIndex == 0;
		}

		private bool IsTo(int arcPointIndex)
		{
			return arcPointIndex == AllPointsCount - 1;
		}

		/// <summary>
		/// N inner points split the path into N + 1 segments, one more than the number of inner
		/// points.
		/// </summary>
		public int SegmentCount => _innerPoints.Count + 1;

		/// <summary>
		/// Pairs consecutive points from AllPoints lazily; for a closed arc the last segment ends
		/// back at From, which closes the ring.
		/// </summary>
		public IEnumerable<ArcSegment> Segments
		{
			get
			{
				IEnumerable<PointD> source = AllPoints;
				PointD firstPoint = source.First();
				foreach (PointD currPoint in source.Skip(1))
				{
					yield return new ArcSegment(firstPoint, currPoint);
					firstPoint = currPoint;
				}
			}
		}

		/// <summary>
		/// ElementAt walks the lazy point sequence, so each call costs time proportional to the
		/// index.
		/// </summary>
		public ArcSegment SegmentAt(int segmentIndex)
		{
			if (segmentIndex < 0 || segmentIndex >= SegmentCount)
			{
				throw new ArgumentOutOfRangeException("segmentIndex");
			}
			IEnumerable<PointD> source = AllPoints;
			return new ArcSegment(source.ElementAt(segmentIndex), source.ElementAt(segmentIndex + 1));
		}

		/// <summary>
		/// Returns the index of the first segment whose intersection with the given segment is
		/// anything but Disjoint, or -1 if none is.
		/// </summary>
		public int FindIntersectingSegment(ArcSegment segment)
		{
			int result = -1;
			int index = 0;
			foreach (ArcSegment segment2 in Segments)
			{
				if (ArcSegment.Intersection(segment2, segment) != IntersectionType.Disjoint)
				{
					result = index;
					break;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// A strict less-than keeps the earliest segment when distances tie; every arc has at least
		/// one segment, so an index is found whenever a segment distance is below double.MaxValue.
		/// </summary>
		public int FindNearestSegment(PointD p, out double distance)
		{
			distance = double.MaxValue;
			int result = -1;
			int index = 0;
			foreach (ArcSegment segment in Segments)
			{
				double segmentDistance = segment.Distance(p);
				if (segmentDistance < distance)
				{
					result = index;
					distance = segmentDistance;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// Indexes refer to DistinctPoints, which skips To on a closed arc; the out value is a
		/// squared distance and no square root is taken.
		/// </summary>
		public int FindNearestPoint(PointD point, out double distance2)
		{
			int result = -1;
			distance2 = double.MaxValue;
			int index = 0;
			foreach (PointD distinctPoint in DistinctPoints)
			{
				double dx = point.X - distinctPoint.X;
				double dy = point.Y - distinctPoint.Y;
				double squaredDistance = dx * dx + dy * dy;
				if (squaredDistance < distance2)
				{
					result = index;
					distance2 = squaredDistance;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// Tests only the one or two segments touching the point, each against every non-adjacent
		/// segment; the segments are built into an array once so both loops share it.
		/// </summary>
		public bool IsSelfIntersectingAt(int pointIndex)
		{
			bool result = false;
			IEnumerable<int> enumerable = NeighboringSegmentsOfPointAt(pointIndex);
			ArcSegment[] segments = Segments.ToArray();
			foreach (int item in enumerable)
			{
				if (DoesSegmentIntersectOwnPath(item, segments))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// True when exactly one side is the given area and the other side is null, whichever side
		/// that is.
		/// </summary>
		public bool IsExclusivelyFor(Area area)
		{
			if (LeftArea != area || RightArea != null)
			{
				if (LeftArea == null)
				{
					return RightArea == area;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// On a closed arc, an index at or past the distinct count (the To slot) wraps to 0 because
		/// To is the same place as From; on an open arc, an index past the end clamps to To.
		/// </summary>
		private int ScrubPointIndex(int pointIndex)
		{
			if (IsClosed)
			{
				if (pointIndex >= DistinctPointsCount)
				{
					pointIndex = 0;
				}
			}
			else if (pointIndex >= AllPointsCount)
			{
				pointIndex = AllPointsCount - 1;
			}
			return pointIndex;
		}

		/// <summary>
		/// For a closed arc, point 0 joins the first and last segments; for example, with 4
		/// segments it returns 0 and 3. An inner point i joins segments i - 1 and i.
		/// </summary>
		public IEnumerable<int> NeighboringSegmentsOfPointAt(int pointIndex)
		{
			pointIndex = ScrubPointIndex(pointIndex);
			if (pointIndex == 0)
			{
				if (IsClosed)
				{
					return new int[2] { 0, SegmentCount - 1 };
				}
				return Enumerable.Repeat(0, 1);
			}
			if (pointIndex == AllPointsCount - 1)
			{
				return Enumerable.Repeat(SegmentCount - 1, 1);
			}
			return new int[2] { pointIndex - 1, pointIndex };
		}

		/// <summary>
		/// The segment and its neighbours share endpoints with it, so they are left out; otherwise
		/// every segment would count as crossing its own path.
		/// </summary>
		private bool DoesSegmentIntersectOwnPath(int testSegmentIndex, ArcSegment[] segments)
		{
			IEnumerable<int> enumerable = Enumerable.Repeat(testSegmentIndex, 1).Concat(NeighboringSegmentsOfSegmentAt(testSegmentIndex));
			ArcSegment segment = segments[testSegmentIndex];
			for (int i = 0; i < segments.Length; i++)
			{
				if (!enumerable.Contains(i))
				{
					ArcSegment segment2 = segments[i];
					if (ArcSegment.Intersection(segment, segment2) != IntersectionType.Disjoint)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// On a closed ring, segment 0 and the last segment count as neighbours of each other; an
		/// open arc with one segment has no neighbours.
		/// </summary>
		private IEnumerable<int> NeighboringSegmentsOfSegmentAt(int segmentIndex)
		{
			if (segmentIndex == 0)
			{
				if (IsClosed)
				{
					return new int[2] { 1, SegmentCount - 1 };
				}
				if (SegmentCount == 1)
				{
					return Enumerable.Empty<int>();
				}
				return Enumerable.Repeat(1, 1);
			}
			if (segmentIndex >= SegmentCount - 1)
			{
				if (IsClosed)
				{
					return new int[2] { SegmentCount - 2, 0 };
				}
				return Enumerable.Repeat(SegmentCount - 2, 1);
			}
			return new int[2] { segmentIndex - 1, segmentIndex + 1 };
		}

		/// <summary>
		/// Inserting at inner index segmentIndex splits that segment; the new point's arc index is
		/// segmentIndex + 1, so splitting segment 0 gives index 1.
		/// </summary>
		internal int InsertPointAt(int segmentIndex, PointD value)
		{
			if (segmentIndex < 0 || segmentIndex >= SegmentCount)
			{
				throw new IndexOutOfRangeException("Invalid segmentIndex: " + segmentIndex);
			}
			_innerPoints.Insert(segmentIndex, value);
			return segmentIndex + 1;
		}

		/// <summary>
		/// Node is a reference type here, so moving From or To changes that Node in place, and any
		/// other arc holding the same Node sees the move.
		/// </summary>
		internal void SetPointAt(int arcPointIndex, PointD value)
		{
			if (IsFrom(arcPointIndex))
			{
				From.X = value.X;
				From.Y = value.Y;
			}
			else if (IsTo(arcPointIndex))
			{
				To.X = value.X;
				To.Y = value.Y;
			}
			else
			{
				_innerPoints[arcPointIndex - 1] = value;
			}
		}

		/// <summary>
		/// A closed ring must keep at least two inner points, so any index is removable once it has
		/// three or more; on an open arc, only inner points can go.
		/// </summary>
		public bool CanRemovePointAt(int pointIndex)
		{
			if (IsClosed)
			{
				return _innerPoints.Count > 2;
			}
			return IsInnerPointAt(pointIndex);
		}

		internal void RemovePointAt(int pointIndex)
		{
			if (IsClosed)
			{
				RemovePointFromClosed(pointIndex);
			}
			else
			{
				RemovePointFromOpen(pointIndex);
			}
		}

		private void RemovePointFromClosed(int pointIndex)
		{
			if (!IsClosed)
			{
				throw new InvalidOperationException("Arc.RemovePointFromClosed: IsClosed is false.");
			}
			if (_innerPoints.Count < 3)
			{
				throw new InvalidOperationException("Arc.RemovePointFromClosed: closed figure only has " + _innerPoints.Count + " inner points, so point cannot be removed.");
			}
			if (IsInnerPointAt(pointIndex))
			{
				RemoveInnerPointAt(pointIndex);
				return;
			}
			if (IsFrom(pointIndex) || IsTo(pointIndex))
			{
				// Removing the shared node of a ring promotes the first inner point to a new Node
				// used as both From and To, which keeps the arc closed.
				From = (To = new Node(_innerPoints[0]));
				_innerPoints.RemoveAt(0);
				return;
			}
			throw new ArgumentOutOfRangeException("pointIndex", "Arc.RemovePointFromClosed: point index must refer to inner point, From node, or To node.");
		}

		private void RemovePointFromOpen(int pointIndex)
		{
			if (IsClosed)
			{
				throw new InvalidOperationException("Arc.RemovePointFromOpen: IsClosed is true.");
			}
			RemoveInnerPointAt(pointIndex);
		}

		private void RemoveInnerPointAt(int arcPointIndex)
		{
			int innerIndex = arcPointIndex - 1;
			if (innerIndex < 0 || innerIndex >= _innerPoints.Count)
			{
				throw new ArgumentOutOfRangeException("arcPointIndex", "Arc.RemoveInnerPointAt: point index must refer to inner point.");
			}
			_innerPoints.RemoveAt(innerIndex);
		}

		/// <summary>
		/// Sums (x2 - x1) * (y2 + y1) over every edge, including the edge from the last point back
		/// to the first, and treats a positive total as clockwise.
		/// </summary>
		public static bool IsClockwise(IEnumerable<PointD> points)
		{
			if (points.Count() < 3)
			{
				throw new ArgumentException("Arc.IsClockwise: must provide at least three points.", "points");
			}
			double sum = 0.0;
			PointD previous = points.Last();
			foreach (PointD point in points)
			{
				sum += (point.X - previous.X) * (point.Y + previous.Y);
				previous = point;
			}
			return sum > 0.0;
		}

		/// <summary>
		/// Reorders points to clockwise if needed, uses the first as both ends of a closed arc, and
		/// keeps the rest as inner points; for three points, that gives two inner points, the
		/// closed-arc minimum. The area is set on the right side.
		/// </summary>
		public static Arc CreatePolygon(IEnumerable<PointD> points, Area area)
		{
			if (points.Count() < 3)
			{
				throw new ArgumentException("Arc.CreatePolygon: must provide at least three points.", "points");
			}
			if (!IsClockwise(points))
			{
				points = points.Reverse();
			}
			Node node = new Node(points.First());
			return new Arc(node, node, points.Skip(1))
			{
				RightArea = area
			};
		}
	}
	/// <summary>
	/// Collects arcs that all have one Area on their right and stitches them into closed rings;
	/// CreatePolygons empties the set as it goes.
	/// </summary>
	internal class ArcGroup
	{
		private readonly Area _area;
		private readonly HashSet<Arc> _arcs = new HashSet<Arc>();

		public Area Area => _area;

		public ArcGroup(Arc arc)
		{
			_area = arc.RightArea;
			_arcs.Add(arc);
		}

		public void Add(Arc arc)
		{
			if (arc.RightArea != Area)
			{
				throw new ArgumentException("ArcGroup.Add: arc.RightArea does not match this group's Area.", "arc");
			}
			_arcs.Add(arc);
		}

		public IEnumerable<Polygon> CreatePolygons()
		{
			List<Polygon> list = new List<Polygon>();
			while (_arcs.Any())
			{
				list.Add(NextPolygon());
			}
			return list;
		}

		/// <summary>
		/// Takes any arc and keeps appending the arc whose From is the last arc's To until the
		/// chain returns to the starting node; a dead end throws, because the ring cannot close.
		/// </summary>
		private Polygon NextPolygon()
		{
			List<Arc> list = new List<Arc> { _arcs.First() };
			_arcs.Remove(list.First());
			Node from = list.First().From;
			while (true)
			{
				Arc antecedent = list.Last();
				if (antecedent.To == from)
				{
					break;
				}
				Arc item = NextArc(antecedent);
				if (item == null)
				{
					throw new InvalidOperationException("ArcGroup.CreatePolygon: A connecting arc was not found. Topology data is corrupt.");
				}
				list.Add(item);
				_arcs.Remove(item);
			}
			return CreatePolygon(list);
		}

		private Arc NextArc(Arc antecedent)
		{
			if (antecedent.IsClosed)
			{
				return null;
			}
			return _arcs.FirstOrDefault((Arc arc) => arc.From == antecedent.To);
		}

		/// <summary>
		/// Each arc's From equals the previous arc's To, so Skip(1) drops it to avoid duplicates;
		/// arcs A (n1, p, n2) and B (n2, n1) give p, n2, n1.
		/// </summary>
		private Polygon CreatePolygon(List<Arc> connectedArcs)
		{
			return new Polygon(connectedArcs.SelectMany((Arc arc) => arc.AllPoints.Skip(1)), Area.AttributeValues);
		}
	}
	public partial class ArcSegment
	{
		/// <summary>
		/// Segments are directed: Equals requires P1 to match P1 and P2 to match P2, so a reversed
		/// segment is not equal.
		/// </summary>
		public readonly PointD P1;

		public readonly PointD P2;

		public ArcSegment(PointD p1, PointD p2)
		{
			P1 = p1;
			P2 = p2;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ArcSegment arcSegment))
			{
				return false;
			}
			if (P1 == arcSegment.P1)
			{
				return P2 == arcSegment.P2;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(P1, P2);
		}

		/// <summary>
		/// Calls the fuller overload and discards its nearest-point and on-segment outputs.
		/// </summary>
		public double Distance(PointD p)
		{
			PointD nearestPoint;
			SegmentPointType onSegment;
			return Distance(p, out nearestPoint, out onSegment);
		}

		public static IntersectionType Intersection(ArcSegment s1, ArcSegment s2)
		{
			PointD intersectionPoint;
			PointD snapAdjustment;
			return Intersection(s1, s2, out intersectionPoint, out snapAdjustment);
		}
	}
	public class Area
	{
		public int AttributeValueCount => _attributeValues.Count;

		public Area()
			: this(0)
		{
		}

		/// <summary>
		/// Starts with the given number of attribute slots, each holding an empty string.
		/// </summary>
		internal Area(int attributeCount)
			: this(Enumerable.Repeat(string.Empty, attributeCount))
		{
		}

		private readonly List<string> _attributeValues = new List<string>();

		public Area(IEnumerable<string> attributeValues)
		{
			_attributeValues.AddRange(attributeValues);
		}

		public IEnumerable<string> AttributeValues
		{
			get
			{
				return _attributeValues;
			}
			// Assigning null empties the list rather than storing null.
			set
			{
				_attributeValues.Clear();
				if (value != null)
				{
					_attributeValues.AddRange(value);
				}
			}
		}

		public string AttributeValueAt(int index)
		{
			return _attributeValues[index];
		}

		/// <summary>
		/// A null value is stored as an empty string.
		/// </summary>
		internal void AddAttributeValue(string value)
		{
			_attributeValues.Add(value ?? string.Empty);
		}

		internal void RemoveAttributeValueAt(int index)
		{
			_attributeValues.RemoveAt(index);
		}

		internal void SetAttributeValueAt(int index, string value)
		{
			_attributeValues[index] = value;
		}
	}
	public class Asset : ICloneable
	{
		/// <summary>
		/// Members are virtual so derived assets can replace how location and attributes are
		/// stored.
		/// </summary>
		public virtual MapLocation Location { get; set; }

		public virtual IEnumerable<string> Attributes
		{
			get
			{
				return _attributes;
			}
			set
			{
				_attributes.Clear();
				if (value != null)
				{
					_attributes.AddRange(value);
				}
			}
		}

		public virtual string AttributeAt(int index)
		{
			return _attributes[index];
		}

		public virtual void AddAttribute(string attribute)
		{
			_attributes.Add(attribute);
		}

		public virtual void RemoveAttributeAt(int index)
		{
			_attributes.RemoveAt(index);
		}

		public virtual string EgressId { get; set; }

		/// <summary>
		/// Uses a comma as the separator unless the current culture's currency decimal separator is
		/// a comma, in which case it uses a semicolon; empty egress ids and attributes are left
		/// out.
		/// </summary>
		public override string ToString()
		{
			char c = ((System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator != ",") ? ',' : ';');
			string text = ((Location == null) ? "(null)" : Location.ToString());
			if (!string.IsNullOrEmpty(EgressId))
			{
				text = text + c + EgressId;
			}
			if (Attributes != null && Attributes.Any())
			{
				text = text + c + string.Join(c.ToString(), Attributes);
			}
			return text;
		}

		/// <summary>
		/// Two assets are equal when their attribute lists, locations and egress ids all match, as
		/// judged by EqualsHelpers.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is Asset other))
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}
			if (EqualsHelpers.ListEquals(Attributes, other.Attributes) && EqualsHelpers.ObjectEquals(Location, other.Location))
			{
				return EqualsHelpers.ObjectEquals(EgressId, other.EgressId);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(Location, EgressId, HashHelper.GetHashCode(Attributes));
		}

		/// <summary>
		/// The location is cloned, and the setter copies the attribute strings into the new asset's
		/// own list.
		/// </summary>
		public virtual object Clone()
		{
			return new Asset
			{
				EgressId = EgressId,
				Location = (MapLocation)Location?.Clone(),
				Attributes = Attributes
			};
		}

		private readonly List<string> _attributes = new List<string>();
	}
	/// <summary>
	/// Holds the text for one named point, per direction, and per pair of paths meeting at an
	/// intersection.
	/// </summary>
	public class Breadcrumb
	{
		public readonly string Name;

		private List<IntersectionConnection> _connections;

		public const string WildcardPathName = "*";

		/// <summary>
		/// One slot per BreadcrumbDirection value, indexed by the enum's integer value; an unset
		/// slot is null.
		/// </summary>
		private readonly string[] _directionalValues = new string[Enum.GetValues(typeof(BreadcrumbDirection)).Length];

		public static readonly string DefaultPathNamePrefix = "Path ";

		public Breadcrumb(string name)
		{
			Name = name;
		}

		private static BreadcrumbDirection BoolToDir(bool isForward)
		{
			if (!isForward)
			{
				return BreadcrumbDirection.Backward;
			}
			return BreadcrumbDirection.Forward;
		}

		private string DirectionalValue(BreadcrumbDirection dir)
		{
			return _directionalValues[(int)dir];
		}

		internal void SetDirectionalValue(BreadcrumbDirection dir, string value)
		{
			_directionalValues[(int)dir] = value;
		}

		/// <summary>
		/// Uses the Forward or Backward text for the route point's direction, or the Default text
		/// when that slot is null.
		/// </summary>
		public string PathValue(RoutePoint rp)
		{
			return DirectionalValue(BoolToDir(rp.IsForward)) ?? DirectionalValue(BreadcrumbDirection.Default);
		}

		/// <summary>
		/// Reads only the Backward slot, without the Default fallback that IngressValue applies to
		/// the Forward slot.
		/// </summary>
		public string EgressValue => DirectionalValue(BreadcrumbDirection.Backward);

		public string IngressValue
		{
			get
			{
				return DirectionalValue(BreadcrumbDirection.Forward) ?? DirectionalValue(BreadcrumbDirection.Default);
			}
		}

		private void EnsureConnectionsCreated()
		{
			if (_connections == null)
			{
				_connections = new List<IntersectionConnection>();
			}
		}

		private IntersectionConnection FindConnection(string fromPathName, string toPathName)
		{
			if (_connections == null)
			{
				return null;
			}
			return _connections.FirstOrDefault((IntersectionConnection x) => x.Matches(fromPathName, toPathName));
		}

		/// <summary>
		/// Reuses a connection whose names match, so repeated calls for the same path pair fill one
		/// direction table.
		/// </summary>
		internal void SetIntersectionValue(string fromPathName, BreadcrumbDirection fromDir, string toPathName, BreadcrumbDirection toDir, string value)
		{
			EnsureConnectionsCreated();
			IntersectionConnection intersectionConnection = FindConnection(fromPathName, toPathName);
			if (intersectionConnection == null)
			{
				intersectionConnection = new IntersectionConnection(fromPathName, toPathName);
				_connections.Add(intersectionConnection);
			}
			intersectionConnection.SetValue(fromDir, toDir, value);
		}

		/// <summary>
		/// Looks up connections from most to least specific: exact pair, the from path to any path,
		/// any path to the to path, then "*" to "*". Missing ones are skipped.
		/// </summary>
		private List<IntersectionConnection> ClosestPairs(string fromPathName, string toPathName)
		{
			List<IntersectionConnection> list = new List<IntersectionConnection>();
			IntersectionConnection intersectionConnection = FindConnection(fromPathName, toPathName);
			if (intersectionConnection != null)
			{
				list.Add(intersectionConnection);
			}
			intersectionConnection = FindConnection(fromPathName, "*");
			if (intersectionConnection != null)
			{
				list.Add(intersectionConnection);
			}
			intersectionConnection = FindConnection("*", toPathName);
			if (intersectionConnection != null)
			{
				list.Add(intersectionConnection);
			}
			intersectionConnection = FindConnection("*", "*");
			if (intersectionConnection != null)
			{
				list.Add(intersectionConnection);
			}
			return list;
		}

		/// <summary>
		/// Takes the first non-null value, trying the connections from most to least specific;
		/// within each connection, ClosestValue applies its own direction fallbacks.
		/// </summary>
		public string IntersectionValue(RoutePoint fromPoint, RoutePoint toPoint)
		{
			if (_connections == null)
			{
				return null;
			}
			BreadcrumbDirection from = BoolToDir(fromPoint.IsForward);
			BreadcrumbDirection to = BoolToDir(toPoint.IsForward);
			string result = null;
			foreach (IntersectionConnection item in ClosestPairs(fromPoint.PathName, toPoint.PathName))
			{
				if (item != null)
				{
					result = item.ClosestValue(from, to);
					if (result != null)
					{
						break;
					}
				}
			}
			return result;
		}

		private class IntersectionConnection
		{
			public readonly string FromPathName;

			public readonly string ToPathName;

			/// <summary>
			/// A table indexed [from, to] by the integer values of BreadcrumbDirection.
			/// </summary>
			private readonly string[,] _values = new string[Enum.GetValues(typeof(BreadcrumbDirection)).Length, Enum.GetValues(typeof(BreadcrumbDirection)).Length];

			public IntersectionConnection(string fromPathName, string toPathName)
			{
				FromPathName = fromPathName;
				ToPathName = toPathName;
			}

			public void SetValue(BreadcrumbDirection from, BreadcrumbDirection to, string value)
			{
				_values[(int)from, (int)to] = value;
			}

			public string Value(BreadcrumbDirection from, BreadcrumbDirection to)
			{
				return _values[(int)from, (int)to];
			}

			/// <summary>
			/// Falls back in this order: exact directions, then the from direction with Default,
			/// then Default with the to direction, then Default for both.
			/// </summary>
			public string ClosestValue(BreadcrumbDirection from, BreadcrumbDirection to)
			{
				string result = Value(from, to);
				if (result != null)
				{
					return result;
				}
				result = Value(from, BreadcrumbDirection.Default);
				if (result != null)
				{
					return result;
				}
				result = Value(BreadcrumbDirection.Default, to);
				if (result != null)
				{
					return result;
				}
				return Value(BreadcrumbDirection.Default, BreadcrumbDirection.Default);
			}

			/// <summary>
			/// Compares names case-insensitively; a stored name such as "3" also matches "Path 3",
			/// unless the stored name already starts with the prefix.
			/// </summary>
			private static bool PathNamesMatch(string breadcrumbPathName, string testPathName)
			{
				if (string.Equals(breadcrumbPathName, testPathName, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
				if (breadcrumbPathName.StartsWith(DefaultPathNamePrefix, StringComparison.CurrentCultureIgnoreCase))
				{
					return false;
				}
				return string.Equals(DefaultPathNamePrefix + breadcrumbPathName, testPathName, StringComparison.CurrentCultureIgnoreCase);
			}

			public bool Matches(string fromPathName, string toPathName)
			{
				if (PathNamesMatch(FromPathName, fromPathName))
				{
					return PathNamesMatch(ToPathName, toPathName);
				}
				return false;
			}
		}
	}
}
