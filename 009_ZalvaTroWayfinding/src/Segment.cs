using System;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	#region Segment class

	/// <summary>
	/// Pair of locations representing a linear segment of space.
	/// </summary>
	public class Segment
	{

		// Location 1 and 2 for a segment.
		public readonly MapLocation P1;
		public readonly MapLocation P2;

		/// <summary>
		/// Constructs a Segment from a point to a point.
		///
		/// Implementation does not create copies of arguments or verify,
		/// so removal or changes to passed in points will effect the segment.
		/// </summary>
		/// <param name="p1">The beginning of the segment.</param>
		/// <param name="p2">The end of the segment.</param>
		public Segment( MapLocation p1, MapLocation p2 )
		{
			if( p1 == null ) throw new ArgumentNullException( nameof(p1) );
			if( p2 == null ) throw new ArgumentNullException( nameof(p2) );

			P1 = p1;
			P2 = p2;
		}

		/// <summary>
		/// Tests for equality between this Segment and another.
		/// 
		/// Must have same position, floor index.
		/// </summary>
		public override bool Equals( object obj )
		{
            // Points are compared in order, so a reversed segment is not equal. Hashing uses the
            // same place codes to stay consistent.
            return	obj is Segment other &&
                    P1.IsSamePlace( other.P1 ) &&
					P2.IsSamePlace( other.P2 );
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode( P1.GetPlaceHashCode(), P2.GetPlaceHashCode() );
		}

		/// <summary>
		/// Returns the vector from point P1 to P2 (B - A).
		/// </summary>
		public PointD Vector
		{
			get { return new PointD( P2.Position.X - P1.Position.X, P2.Position.Y - P1.Position.Y ); }
		}
		
		#region Distance

		/// <summary>
		/// Returns the shortest distance between a point and any point on this segment.
		/// This function also returns a point on the segment which is closest to the
		/// passed in point. If the point is off of an end, the corresponding endpoint is returned,
		/// or if the point is a projection between the endpoints, a new point created and returned.
		/// </summary>
		public double Distance( PointD p, out MapLocation segmentP, out SegmentPointType type )
		{
			PointD tmpP = new PointD( p.X - P1.X, p.Y - P1.Y );
			PointD u = Vector;

			double dotpu = MathUtil.Dot( tmpP, u );
			// Projects p onto the line. A factor of 0 or below snaps to P1, 1 or above snaps to
			// P2, and anything between makes a new point. Example: P1(0,0), P2(10,0), p(4,3) gives
			// (4,0) and distance 3.
			if( dotpu <= 0.0 )
			{
				segmentP = P1;
				type = SegmentPointType.P1;
			}
			else
			{
				// Square of length of this line.
				double dotuu = MathUtil.Dot( u, u );
				if( dotuu <= dotpu )
				{
					segmentP = P2;
					type = SegmentPointType.P2;
				}
				else
				{
					// Convert to unit segment dot product.
					double uLen = dotpu / dotuu;
					segmentP = new MapLocation( P1.X + (uLen * u.X), P1.Y + (uLen * u.Y), P1.FloorIndex, P1.Zone );
					type = SegmentPointType.Between;
				}
			}
			
			// Create collision vector and return length in order
			// to determine collision distance threshold.
			return MathUtil.Distance( p, segmentP.Position );
		}

		#endregion

		public bool Contains( MapLocation p )
		{
			// Assumes p is already on the segment's line and only checks the range on one axis,
			// using Y when the segment is vertical.
			if( P1.X != P2.X )
			{
				if( P1.X <= p.X && p.X <= P2.X )
				{
					return true;
				}
				if( P1.X >= p.X && p.X >= P2.X )
				{
					return true;
				}
			}
			else
			{
				if( P1.Y <= p.Y && p.Y <= P2.Y )
				{
					return true;
				}
				if( P1.Y >= p.Y && p.Y >= P2.Y )
				{
					return true;
				}
			}
			return false;
		}
		
		#region Intersection
		
		#region Intersection utility methods

		/// <summary>
		/// Returns whether two segments intersect.
		/// 
		/// Parallel lines do not intersect.
		/// </summary>
		/// <param name="s1">First segment to intersect.</param>
		/// <param name="s2">Second segment to intersect.</param>
		/// <returns><see cref="ZalvaTro.Base.IntersectionType.Disjoint"/>: Indicates no intersection; parallel segments do
		/// not intersect.
        ///
		/// <see cref="ZalvaTro.Base.IntersectionType.Point"/>: Indicates a single point of intersection.
        ///
		/// <see cref="ZalvaTro.Base.IntersectionType.Overlap"/>: Indicates the segments are co-linear
		/// and overlap along a section of space.</returns>
		public static ZalvaTro.Base.IntersectionType Intersection( Segment s1, Segment s2 )
		{
			MapLocation intersection, intersectionEndpoint;
			return Intersection( s1, s2, out intersection, out intersectionEndpoint );
		}
		
		/// <summary>
		/// Returns whether and where two segments intersect.
		/// 
		/// Parallel lines do not intersect.
		/// </summary>
		/// <param name="s1">First segment to intersect.</param>
		/// <param name="s2">Second segment to intersect.</param>
		/// <param name="intersectionPoint">Point where segments intersect, or null if they do not intersect.</param>
		/// <param name="intersectionEndpoint">If Overlap is returned, output endpoint of overlap; otherwise output is null.</param>
		/// <returns><see cref="ZalvaTro.Base.IntersectionType.Disjoint"/>: Indicates no intersection; parallel segments do
		/// not intersect.
        ///
		/// <see cref="ZalvaTro.Base.IntersectionType.Point"/>: Indicates a single point of intersection.
        ///
		/// <see cref="ZalvaTro.Base.IntersectionType.Overlap"/>: Indicates the segments are co-linear
		/// and intersection returned is the segment of space along which both segments run.</returns>
		public static ZalvaTro.Base.IntersectionType Intersection( Segment s1, Segment s2, out MapLocation intersectionPoint, out MapLocation intersectionEndpoint )
		{
			PointD r = s1.Vector, s = s2.Vector;
			// Solve for where segments intersect.
			PointD diff = new PointD( s1.P1.X - s2.P1.X, s1.P1.Y - s2.P1.Y );
			
			double rXs = ZalvaTro.Base.MathUtil.Perp( r, s );
			// Near-zero cross product means parallel or collinear; the 1e-8 tolerance keeps
			// near-parallel lines out of the division below.
			if( Math.Abs( rXs ) < 1e-8f )
			{
				// Parallel but offset lines never meet. These cross products are compared with
				// exact zero, not the tolerance.
				if( ZalvaTro.Base.MathUtil.Perp( r, diff ) != 0 || ZalvaTro.Base.MathUtil.Perp( s, diff ) != 0 )
				{
					// Parallel Lines
					intersectionPoint = null;
					intersectionEndpoint = null;
					return IntersectionType.Disjoint;
				}

				// Collinear lines, produce only intersection, no
				// individual point of intersection.
				double d1 = ZalvaTro.Base.MathUtil.Dot( r, r );
				double d2 = ZalvaTro.Base.MathUtil.Dot( s, s );
				// Two zero-length segments count as meeting only when they share the same
				// MapLocation object, not merely the same coordinates.
				if( d1 == 0 && d2 == 0 )
				{
					intersectionEndpoint = null;
					if( !ReferenceEquals( s1.P1, s2.P1 ) )
					{
						intersectionPoint = null;
						return IntersectionType.Disjoint;
					}
					
					intersectionPoint = s1.P1;
					return IntersectionType.Point;
				}
				else if( d1 == 0 )
				{
					intersectionEndpoint = null;
					if(s2.Contains( s1.P1 ))
					{
						intersectionPoint = s1.P1;
						return IntersectionType.Point;
					}
					
					intersectionPoint = null;
					return IntersectionType.Disjoint;
				}
				else if( d2 == 0 )
				{
					intersectionEndpoint = null;
					if(s1.Contains( s2.P1 ))
					{
						intersectionPoint = s2.P1;
						return IntersectionType.Point;
					}
					
					intersectionPoint = null;
					return IntersectionType.Disjoint;
				}

				PointD p2 = new PointD( s1.P2.X - s2.P1.X, s1.P2.Y - s2.P1.Y );
				double t0, t1;
				// Make sure direction of line affects which segment is intersect/endpiont
				if( s.X != 0.0 )
				{
					t0 = diff.X / s.X;
					t1 = p2.X / s.X;
				}
				else
				{
					t0 = diff.Y / s.Y;
					t1 = p2.Y / s.Y;
				}
				if( t0 > t1 )
				{
					var tmp = t0;
					t0 = t1;
					t1 = tmp;
				}

                // If intersection is completely outside range no intersection exists.
				if( t0 > 1.0 || t1 < 0.0 )
				{
					intersectionPoint = null;
					intersectionEndpoint = null;
					return IntersectionType.Disjoint;
				}

				if( t0 < 0.0 ) t0 = 0.0;
				if( t1 > 1.0 ) t1 = 1.0;
				PointD i = PointD.Add( s2.P1.Position, new SizeD( t0 * s.X, t0 * s.Y ) );
				intersectionPoint = new MapLocation( i.X, i.Y, s2.P1.FloorIndex, s2.P1.Zone );
				if( t0 == t1 )
				{
					intersectionEndpoint = null;
					return IntersectionType.Point;
				}

				PointD i2 = PointD.Add( s2.P1.Position, new SizeD( t1 * s.X, t1 * s.Y ) );
				intersectionEndpoint = new MapLocation( i2.X, i2.Y, s2.P1.FloorIndex, s2.P1.Zone );
				return IntersectionType.Overlap;
			}

			// Solve for first segment.
			double t = ZalvaTro.Base.MathUtil.Perp( s, diff ) / rXs;
			if( t < 0 || t > 1 )
			{
				intersectionPoint = null;
				intersectionEndpoint = null;
				return IntersectionType.Disjoint;
			}

			double u = ZalvaTro.Base.MathUtil.Perp( r, diff ) / rXs;
			if( u < 0 || u > 1 )
			{
				intersectionPoint = null;
				intersectionEndpoint = null;
				return IntersectionType.Disjoint;
			}

			// If there was an intersection, calculate intersection point.
			PointD p = PointD.Add( s1.P1.Position, new SizeD( t * r.X, t * r.Y ) );
			intersectionPoint = new MapLocation( p.X, p.Y, s1.P1.FloorIndex, s1.P1.Zone );
			intersectionEndpoint = null;
			return IntersectionType.Point;
		}

		#endregion
		
		#endregion
	}
	#endregion
}
