/*
 * Records where two paths cross: the crossing vertex plus each path and the segment on it, all
 * required non-null and set once in the constructor. Equals compares the two path-segment pairs in
 * stored order, while Matches also accepts them swapped, so path A segment s with path B segment t
 * matches path B segment t with path A segment s.
 */
using System;

namespace ZalvaTro.Wayfinding
{
public class Intersection
	{
	public readonly MapLocation 	Vertex;
	public readonly Path				Path1;
	public readonly Segment				Segment1;
	public readonly Path				Path2;
	public readonly Segment				Segment2;

	public Intersection
	(
	MapLocation vertex,
	Path		path1,
	Segment		segment1,
	Path		path2,
	Segment		segment2
	)
		{
		if (vertex == null)
			throw new ArgumentNullException("vertex");

		if (path1 == null)
			throw new ArgumentNullException("path1");

		if (segment1 == null)
			throw new ArgumentNullException("segment1");

		if (path2 == null)
			throw new ArgumentNullException("path2");

		if (segment2 == null)
			throw new ArgumentNullException("segment2");

		Vertex		= vertex;
		Path1		= path1;
		Segment1	= segment1;
		Path2		= path2;
		Segment2	= segment2;
		}

	public override bool Equals(object obj)
		{
		Intersection	that = obj as Intersection;

		return (that != null && EqualsExactly(that));
		}

	private bool EqualsExactly(Intersection that)
		{
		// Vertex is not compared here and is not part of GetHashCode.
		return 	Path1.Equals(that.Path1) && 
				Segment1.Equals(that.Segment1) &&
				Path2.Equals(that.Path2) && 
				Segment2.Equals(that.Segment2);
		}

	private bool EqualsOpposite(Intersection that)
		{
		return 	Path1.Equals(that.Path2) && 
				Segment1.Equals(that.Segment2) &&
				Path2.Equals(that.Path1) && 
				Segment2.Equals(that.Segment1);
		}

	public bool Matches(Intersection that)
		{
		return (EqualsExactly(that) || EqualsOpposite(that));
		}

	/// <summary>
	/// Hashes the same four members, in the same order, that EqualsExactly compares, so
	/// intersections that Equals treats as equal get equal hashes.
	/// </summary>
	public override int GetHashCode()
		{
		return Base.HashHelper.GetHashCode(Path1, Segment1, Path2, Segment2);
		}

	public override string ToString()
		{
		return Path1.Name + " and " + Path2.Name + " at (" + Vertex?.ToString() + ")";
		}
	}
}
