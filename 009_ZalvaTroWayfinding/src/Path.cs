using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	public class Path : IGraphKey, ICloneable
	{
		/// <summary>
		/// Constructs an empty path with no name or egress ID.
		/// </summary>
		public Path()
		{}

		/// <summary>
		/// Locations that define a path.
		/// </summary>
		public IEnumerable<MapLocation> Locations
		{
			get { return _locations; }
			set
			{
				// The setter copies the given sequence into the owned list rather than keeping a
				// reference; assigning null simply empties the path.
				_locations.Clear();
				if( value != null )
				{
					_locations.AddRange( value );
				}
			}
		}
		private readonly List<MapLocation> _locations = new List<MapLocation>();
		
		/// <summary>
		/// Gets the number of locations specified in the path.
		/// </summary>
		public int LocationCount
		{
			get { return _locations.Count; }
		}

		/// <summary>
		/// Adds a point to the end of the Locations.
		/// </summary>
		/// <param name="p">Point in 2D space.</param>
		/// <returns>Index of added point.</returns>
		public int AddPoint( ZalvaTro.Base.PointD p )
		{
			_locations.Add( new MapLocation( p.X, p.Y ) { FloorIndex = FloorIndex, Zone = Zone } );
			// Any change to the point list must drop the cached Segments array, otherwise Segments
			// would still describe the old shape.
			InvalidateSegments();
			return _locations.Count - 1;
		}

		public int InsertPoint( int index, ZalvaTro.Base.PointD p )
		{
			_locations.Insert( index, new MapLocation( p.X, p.Y ) { FloorIndex = FloorIndex, Zone = Zone } );
			InvalidateSegments();
			return index;
		}

		public void RemovePointAt( int index )
		{
			_locations.RemoveAt( index );
			InvalidateSegments();
		}

		public MapLocation PointAt( int index )
		{
			return _locations.ElementAt( index );
		}

		public void SetPoint( int index, ZalvaTro.Base.PointD value )
		{
			// Edits the existing MapLocation in place, so every Segment built on it also moves;
			// the cache is dropped anyway so the array matches again.
			_locations[index].Position = value;
			InvalidateSegments();
		}

		public int IndexOfSegment( Segment seg )
		{
			int result = -1;
			// Compares by Segment.Equals, which matches on place, so the first segment with the
			// same endpoints is returned; -1 when none matches.
			for( int i = 0; i < Segments.Length; ++i )
			{
				if( Segments[i].Equals( seg ) )
				{
					result = i;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Marks the Segments array as outdated after the Locations list
		/// has been modified.
		/// </summary>
		private void InvalidateSegments()
		{
			_segments = null;
		}

		/// <summary>
		/// Call this after changing Locations by a route that skips the point methods, such as the
		/// Locations setter, so floor, zone and segments follow the path again.
		/// </summary>
		public void Invalidate()
		{
			UpdateLocationZones();
			InvalidateSegments();
		}

		/// <summary>
		/// Pushes the path's floor and zone onto every location; the FloorIndex and Zone setters
		/// call this so locations never keep stale values.
		/// </summary>
		private void UpdateLocationZones()
		{
			foreach( MapLocation loc in _locations )
			{
				loc.FloorIndex = FloorIndex;
				loc.Zone = Zone;
			}
		}

		public int FloorIndex
		{
			get { return _floorIndex; }
			set
			{
				_floorIndex = value;
				UpdateLocationZones();
			}
		}
		private int _floorIndex;


		public string Zone
		{
			get { return _zone; }
			set
			{
				_zone = value;
				UpdateLocationZones();
			}
		}
		private string _zone;

		// <summary>
		// Optional ID to identify the egress on which this path was generated.
		// </summary>
		public string EgressId { get; set; }

		/// <summary>
		/// Name (or description) of this path.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Auto-calculated array created from the Locations.
		/// </summary>
		public Segment[] Segments
		{
			get
			{
				if( _segments == null )
				{
					// A path of n locations has n-1 segments; zero or one location gives an empty
					// array. Example: 4 locations give segments 0-1, 1-2 and 2-3.
					Segment[] segs = new Segment[_locations.Count > 0 ? _locations.Count - 1 : 0];
					for( int i = 1; i < _locations.Count; ++i )
					{
						// Segments share the MapLocation objects in _locations instead of copying
						// them.
						Segment s = new Segment( _locations[i-1], _locations[i] );
						segs[i-1] = s;
					}

					_segments = segs;
				}
				return _segments;
			}
		}


		/// <summary>
		/// Tests whether the segments adjacent to the specified pointIndex intersect any other segment of this path.
		/// </summary>
		/// <param name="pointIndex">Index of one of the points that define this Path.</param>
		/// <returns>Returns true if path is self-intersecting at the specified point.</returns>
		public bool IsSelfIntersectingAt( int pointIndex )
		{
			bool isSelfIntersecting = false;
			// Only the one or two segments touching the point are tested, which is enough after
			// that single point has moved.
			var neighborIndices = NeighboringSegmentsOfLocationAt( pointIndex );
			foreach( int segIdx in neighborIndices )
			{
				if( DoesSegmentIntersectOwnPath( segIdx ) )
				{
					isSelfIntersecting = true;
					break;
				}
			}

			return isSelfIntersecting;
		}

		/// <summary>
		/// Calculates the indices of the segments adjacent to the location at the provided index.
		/// </summary>
		/// <param name="locationIndex">Index of a location of this path.</param>
		/// <returns>Indices of the segments that start or end at the specified location.</returns>
		private IEnumerable<int> NeighboringSegmentsOfLocationAt( int locationIndex )
		{
			// With fewer than two locations there are no segments and the point cannot
			// self-intersect.
			if( _locations.Count < 2 )
			{
				return Enumerable.Empty<int>();
			}
		
			if( locationIndex == 0 )
			{
				return Enumerable.Repeat( 0, 1 );
			}
			
			// Both the last index and any larger index map to the final segment, Count - 2.
			if( locationIndex >= _locations.Count - 1 )
			{
				return Enumerable.Repeat( _locations.Count - 2, 1 );
			}
			
			return new int[]{ locationIndex - 1, locationIndex };
		}

		/// <summary>
		/// Test whether segment intersects path.
		/// </summary>
		/// <param name="testSegmentIndex">Index of segment to test against the path.</param>
		/// <returns>Returns true if any <i>other</i> segment of this same path intersects the specified test segment.</returns>
		private bool DoesSegmentIntersectOwnPath( int testSegmentIndex )
		{
			Segment[] segments = Segments;
			// The tested segment and its direct neighbours are left out because they always meet
			// it at a shared endpoint and would count as a hit.
			var neighborIndices =
				Enumerable.Repeat( testSegmentIndex, 1 ).Concat( NeighboringSegmentsOfSegmentAt( testSegmentIndex ) );
            Segment seg1 = segments[testSegmentIndex];
            for( int i = 0; i < segments.Length; ++i )
            {
                if( !neighborIndices.Contains( i ) )
                {
                    Segment seg2 = segments[i];
                    ZalvaTro.Base.IntersectionType intersection = Segment.Intersection( seg1, seg2 );
                    if( intersection != ZalvaTro.Base.IntersectionType.Disjoint )
                    {
                        return true;
                    }
                }
            }

            return false;
		}

		/// <summary>
		/// Calculates the array of segment indices adjacent to the segment at the provided index.
		/// </summary>
		/// <param name="segmentIndex">Index of a segment of this path.</param>
		/// <returns>Returns the array of distinct segments adjacent to the specified segment of this path.</returns>
		private IEnumerable<int> NeighboringSegmentsOfSegmentAt( int segmentIndex )
		{
			// Neighbours are the segments before and after. Example: with 5 segments, segment 2
			// has neighbours 1 and 3, and segment 4 has only 3.
			int numberOfSegments = _locations.Count - 1;
			if( numberOfSegments <= 0 )
			{
				return Enumerable.Empty<int>();
			}
            
            if( segmentIndex == 0 )
			{
				// A one-segment path has no neighbour to exclude.
				if( numberOfSegments == 1 )
				{
					return Enumerable.Empty<int>();
				}
				else
				{
					return Enumerable.Repeat( 1, 1 );
				}
			}

			if( segmentIndex >= numberOfSegments - 1 )
			{
				return Enumerable.Repeat( numberOfSegments - 2, 1 );
			}

			return new int[]{ segmentIndex - 1, segmentIndex + 1 };
		}


		/// <summary>
		/// Tests for equality between this Path and another Path.
		/// </summary>
        public override bool Equals( object obj )
        {
            if( ReferenceEquals( this, obj ) )
            {
                return true;
            }
            
            Path other = obj as Path;
            if( other == null )
            {
                return false;
            }
            
            // Equality compares the locations in order along with the metadata, and GetHashCode
            // hashes the same fields so the two stay consistent.
            return	EqualsHelpers.ListEquals( Locations, other.Locations ) &&
                EqualsHelpers.ObjectEquals( EgressId, other.EgressId ) &&
                EqualsHelpers.ObjectEquals( Zone, other.Zone ) &&
                EqualsHelpers.ObjectEquals( Name, other.Name ) &&
                FloorIndex == other.FloorIndex;
        }

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode( FloorIndex, EgressId, Zone, Name, HashHelper.GetHashCode( Locations ) );
		}

		public override string ToString()
		{
			return Name;
		}

		#region ICloneable Members

		public object Clone()
		{
			// Each MapLocation is cloned so editing the copy never moves points of the original.
			// FloorIndex and Zone are set after Locations in this initializer, so the cloned
			// locations get the path's floor and zone.
			return new Path
			{
				EgressId = EgressId,
				FloorIndex = FloorIndex,
				Locations = Locations.Select( loc => (MapLocation)loc.Clone() ),
				Name = Name,
				Zone = Zone
			};
		}

		#endregion

		/// <summary>
		/// Auto-calculated member incrementally updated from the Locations member.
		/// </summary>
		private Segment[] _segments = null;

	}
}
