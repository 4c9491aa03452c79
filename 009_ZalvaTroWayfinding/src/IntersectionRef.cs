using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// Refers to paths and segments by index, so it stays correct only while the path list order is
	/// unchanged.
	/// </summary>
	[Serializable]
public class IntersectionRef : ICloneable
	{
	public IntersectionRef()
		{
		// Indices start at -1, so IsValid is false until all four are set.
		ClearIndeces();
		}

	public IntersectionRef(
		MapLocation		vertex,
		int				path1Index,
		int				segment1Index,
		int 			path2Index,
		int				segment2Index)
		{
		if (vertex == null)
			throw new ArgumentNullException("vertex");

		Path1Index 		= path1Index;
		Segment1Index	= segment1Index;
		Path2Index 		= path2Index;
		Segment2Index	= segment2Index;
			
		Vertex			= vertex;
		}

	public IntersectionRef(Intersection x, IEnumerable<Path> paths)
			{
			if (paths == null)
				throw new ArgumentNullException("paths");

			if (x == null)
				throw new ArgumentNullException("x");

			ClearIndeces();

			Vertex = x.Vertex;
				
			// Scan through the given set of paths and find the first match
			// for each of the two paths in the given intersection by identity.
			// We use path objects to find matches, because names may clash if
			// two floors use the same path name for different paths.
			// As we find matches we store the index of the path and the
			// index of the segment within it.
			int			pathIndex = 0;
				// Indices count from the order of 'paths'. A path not found keeps -1, and the ref
				// is then invalid; use TryCreate to check.
				foreach (Path p in paths)
					{
				if (Path1Index < 0 && ReferenceEquals(p, x.Path1))
						{
						Path1Index 		= pathIndex;
						// IndexOfSegment's result is stored as is; IsValid rejects a negative one.
						Segment1Index	= p.IndexOfSegment(x.Segment1);
						}

				if (Path2Index < 0 && ReferenceEquals(p, x.Path2))
						{
						Path2Index 		= pathIndex;
						Segment2Index	= p.IndexOfSegment(x.Segment2);
						}

				// If we found both paths we can exit the loop.
				if (Path1Index >= 0 && Path2Index >= 0)
					break;

				++pathIndex;
				}
		}

	private void ClearIndeces()
		{
		Path1Index = Path2Index = Segment1Index = Segment2Index = -1;
		}

	public virtual bool IsValid
		{
		get { return 	Vertex != null &&
						Path1Index >= 0 &&
						Path2Index >= 0 &&
						Segment1Index >= 0 &&
						Segment2Index >= 0; }
		}

	public virtual MapLocation Vertex { get; set; }
		public virtual int Path1Index { get; set; }
		public virtual int Path2Index { get; set; }
		public virtual int Segment1Index { get; set; }
		public virtual int Segment2Index { get; set; }

	public virtual Intersection Deref(IEnumerable<Path> paths)
		{
		if (!IsValid)
			throw new InvalidOperationException("Attempted to dereference an invalid intersection ref.");

		// ElementAt walks the sequence, so a non-list costs time linear in the index.
		Path		path1 = paths.ElementAt(Path1Index);
		Segment		segment1 = path1.Segments[Segment1Index];

		Path		path2 = paths.ElementAt(Path2Index);
		Segment		segment2 = path2.Segments[Segment2Index];

		return new Intersection(Vertex, path1, segment1, path2, segment2);
		}

	// Returns a copy of this intersection referenced to the
	// destination set of paths.
	public virtual IntersectionRef Reref(IEnumerable<Path> srcPaths, IEnumerable<Path> destPaths)
		{
		// Turns a ref in one path list into a ref in another by going through the actual objects.
		return new IntersectionRef(Deref(srcPaths), destPaths);
		}

	public virtual bool Contains(int pathIndex, int segmentIndex)
		{
		return
			(Path1Index == pathIndex && Segment1Index == segmentIndex) ||
			(Path2Index == pathIndex && Segment2Index == segmentIndex);
		}

	public virtual bool IsSamePlace(IntersectionRef that)
		{
		return 	PathsAndSegmentsMatch(that) &&
				VerticesMatch(that);
		}

	public bool PathsAndSegmentsMatch(IntersectionRef that)
		{
		// Check for matches between the two paths
		// in the intersection.
		return (PathsAndSegmentsMatchExactly(that) || PathsAndSegmentsMatchOpposite(that));
		}

	// Match path/segment indeces
	bool PathsAndSegmentsMatchExactly(IntersectionRef that)
		{
		return
			(Path1Index == that.Path1Index &&
			Segment1Index == that.Segment1Index &&
			Path2Index == that.Path2Index &&
			Segment2Index == that.Segment2Index);
		}

	// Match path/segment indeces but flipped so they're opposite; path1 is matched to path2 and
	// path2 is matched to path1. Same also goes for matching segment indeces.
	bool PathsAndSegmentsMatchOpposite(IntersectionRef that)
		{
		return
			(Path1Index == that.Path2Index &&
			Segment1Index == that.Segment2Index &&
			Path2Index == that.Path1Index &&
			Segment2Index == that.Segment1Index);
		}

	public bool VerticesMatch(IntersectionRef that)
		{
		if (Vertex == null)
			return (that.Vertex == null);

		// Throws if 'that' is null while this Vertex is null.
		return (that != null && Vertex.IsSamePlace(that.Vertex));
		}

	public static bool TryCreate(Intersection x, IEnumerable<Path> paths, out IntersectionRef result)
		{
		result = new IntersectionRef(x, paths);

		if (result.IsValid)
			return true;

		result = null;

		return false;
		}

	public override bool Equals(object obj)
		{
		IntersectionRef		that = obj as IntersectionRef;

		if (that == null)
			return false;

		// Check for identity first so that we eliminate superfluous
		// comparisons.
		if (ReferenceEquals(this, obj))
			return true;

		// Index order must match exactly, unlike PathsAndSegmentsMatch.
		return (PathsAndSegmentsMatchExactly(that) && Base.EqualsHelpers.ObjectEquals(Vertex, that.Vertex));
		}

	public override int GetHashCode()
		{
		return Base.HashHelper.GetHashCode(Vertex, Path1Index, Segment1Index, Path2Index, Segment2Index);
		}

	public virtual System.Object Clone()
		{
		return new IntersectionRef(
			(Vertex == null) ? null : (MapLocation)Vertex.Clone(), 
			Path1Index, 
			Segment1Index, 
			Path2Index, 
			Segment2Index);
		}
	}

// Stores a distance between 2 intersections along their respective paths and segments.
// Distance can be infinity, meaning the intersections are on paths that don't coincide. 
public class IntersectionRefDistance : IComparable<IntersectionRefDistance>
	{
	private readonly int 	_segmentIndexDistance;
	private readonly double 	_vertexDistance;

	/// <summary>
	/// Sorts after every finite distance; two infinities compare equal.
	/// </summary>
	public static readonly IntersectionRefDistance Infinity = new IntersectionRefDistance(int.MaxValue, double.PositiveInfinity);

	private IntersectionRefDistance(int segmentIndexDistance, double vertexDistance)
		{
		_segmentIndexDistance = segmentIndexDistance;
		_vertexDistance = vertexDistance;
		}

	public bool IsInfinity
		{
		get { return (ReferenceEquals(this, Infinity) || Double.IsPositiveInfinity(_vertexDistance)); }
		}

	public static IntersectionRefDistance Create(IntersectionRef x1, IntersectionRef x2)
		{
		// We don't allow comparing across floors or zones.

		if (!x1.Vertex.IsSameFloorAndZone(x2.Vertex))
			return IntersectionRefDistance.Infinity;

		int				dist;

		// Works only for refs on the same path pair, in either order; otherwise returns Infinity.
		// Same indices at (2,5) and (4,3) give 2+2 = 4.
		if (x1.Path1Index == x2.Path1Index &&
			x1.Path2Index == x2.Path2Index)
			{
			dist = Math.Abs(x1.Segment1Index - x2.Segment1Index) +
						Math.Abs(x1.Segment2Index - x2.Segment2Index);
			}
		else if (x1.Path1Index == x2.Path2Index &&
			x1.Path2Index == x2.Path1Index)
			{
			dist = Math.Abs(x1.Segment1Index - x2.Segment2Index) +
						Math.Abs(x1.Segment2Index - x2.Segment1Index);
			}
		else
			return Infinity;
			
		// We also need to consider the geometric distance between the 
		// two vertices, for the purposes of sub-sorting equal segment
		// distances.

		double	vertexDistance = Base.MathUtil.Distance(x1.Vertex.Position, x2.Vertex.Position);

		return new IntersectionRefDistance(dist, vertexDistance);
		}

	public int CompareTo(IntersectionRefDistance other)
		{
		if (IsInfinity)
			return other.IsInfinity ? 0 : 1;

		if (other.IsInfinity)
			return -1;

		// Segment steps decide first; straight-line distance only breaks ties.
		int		result = _segmentIndexDistance.CompareTo(other._segmentIndexDistance);

		if (result == 0)
			result = _vertexDistance.CompareTo(other._vertexDistance);

		return result;
		}
	}
}
