using System.Collections.Generic;

namespace ZalvaTro.Wayfinding
{
	public class RoutePointEnumerator : System.ICloneable
	{
		/// <summary>
		/// Constructs a route point enumerator.
		/// </summary>
		/// <param name="route">Route whose points are enumerated.</param>
		/// <exception cref="System.ArgumentNullException">Exception thrown if route argument is null.</exception>
		public RoutePointEnumerator( Route route )
		{
			if( route == null )
			{
				throw new System.ArgumentNullException(nameof(route));
			}
			_route = route;
			// Reset sets the first range to cover the whole route.
			Reset();
		}
		
		private RoutePoint[] Points
		{
			get { return _route.Points; }
		}

		
		public IEnumerable<RoutePoint> RawPoints
		{
			get { return Points; }
		}


		#region Construction

		public ICostCalculator CostCalculator
		{
			get { return _route.CostCalculator; }
		}

		private readonly Route _route;

		#endregion

		#region Global 

		/// <summary>
		/// Resets internal indices to start another enumeration.
		/// </summary>
		public void Reset()
		{
			_startIndex = 0;
			// Until restricted, the current range runs from the start to the end of the array.
			_nextStartIndex = Points.Length;
		}

		/// <summary>
		/// Returns true if no points remain in the collection.
		/// </summary>
		public bool IsComplete
		{
			get { return _startIndex >= Points.Length; }
		}

		/// <summary>
		/// Returns "false" if start index is at the beginning of the collection. 
		/// </summary>
		public bool HasPrevPoints
		{
			get { return _startIndex > 0; }
		}

		/// <summary>
		/// Returns "false" if end index has reached or crossed the end of the collection. 
		/// </summary>
		public bool HasMorePoints
		{
			get { return _nextStartIndex < Points.Length; }
		}

		#endregion

		#region Working with current points

		/// <summary>
		/// Gets first point in the current range of this enumerator.
		/// </summary>
		public RoutePoint StartPoint
		{
			get
			{
				if( IsComplete )
				{
					throw new System.InvalidOperationException("Route enumerator is complete; no current point.");
				}
				return Points[_startIndex];
			}
		}

		/// <summary>
		/// Gets current range of points in this enumerator.
		/// </summary>
		public IEnumerable<RoutePoint> CurrentPoints
		{
			get
			{
				if( !IsComplete )
				{
					for( int i = _startIndex; i < _nextStartIndex; ++i )
					{
						yield return Points[i];
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of points to be accessed by the "CurrentPoints" property.
		/// </summary>
		public int CurrentPointCount
		{
			get {
			    // Clamped at zero because advancing the start can move it past a range end set
			    // earlier.
			    return IsComplete ? 0 : System.Math.Max(0, _nextStartIndex - _startIndex);
			}
		}

		
		/// <summary>
		/// Modifies current range so that it doesn't extend to another floor.
		/// </summary>
		public void RestrictToCurrentFloor()
		{
			if( !IsComplete )
			{
				// Ends the range where the floor first changes. Example: floors [1,1,2,2] starting
				// at 0 gives range end 2.
				_nextStartIndex = NextFloorIndex;
			}
		}

		/// <summary>
		/// Advances to next floor in the enumeration.
		/// </summary>
		public void AdvanceNextFloor()
		{
			if( !IsComplete )
			{
				// Moves the start only; the range end keeps its old value until restricted again.
				_startIndex = NextFloorIndex;
			}
		}

		/// <summary>
		/// Gets the index of the point in the array whose floor is
		/// different from the floor of this enumerator's current point.
		/// </summary>
		private int NextFloorIndex
		{
			get {
			    if( IsComplete )
			    {
			        return _startIndex;
			    }
			    // At least one step is always taken, so the result is greater than _startIndex, or
			    // Points.Length when the floor never changes.
			    int nextFloorIndex = _startIndex;
			    RoutePoint point = Points[nextFloorIndex];
			    int firstFloor = point.Location.FloorIndex;
			    do
			    {
			        ++nextFloorIndex;
			        if( nextFloorIndex >= Points.Length )
			        {
			            break;
			        }
			        point = Points[nextFloorIndex];
			    } while( point.Location.FloorIndex == firstFloor );
			    return nextFloorIndex;
			}
		}

		/// <summary>
		/// Modifies current range so that it doesn't extend to another zone.
		/// </summary>
		public void RestrictToCurrentZone()
		{
			if( !IsComplete )
			{
				_nextStartIndex = NextZoneIndex;
			}
		}

		/// <summary>
		/// Advances to next zone in the enumeration.
		/// </summary>
		public void AdvanceNextZone()
		{
			if( !IsComplete )
			{
				_startIndex = NextZoneIndex;
			}
		}

		/// <summary>
		/// Gets the index of the point in the array whose zone is
		/// different from the zone of this enumerator's current point.
		/// </summary>
		private int NextZoneIndex
		{
			get
			{
			    if( IsComplete )
			    {
			        return _startIndex;
			    }

			    int nextZoneIndex = _startIndex;
			    RoutePoint point = Points[nextZoneIndex];
			    MapLocation firstLocation = point.Location;
			    do
			    {
			        ++nextZoneIndex;
			        if( nextZoneIndex >= Points.Length )
			        {
			            break;
			        }
			        point = Points[nextZoneIndex];
			    } while( GraphKey.Matches( point.Location, firstLocation ) );
			    return nextZoneIndex;
			}
		}

		/// <summary>
		/// Jumps to the last floor contained by this enumerator instance.
		/// </summary>

		public void SeekToLastFloor()
		{
			// Unlike the other moves there is no completion check, so an empty route fails on the
			// array access in LastFloorIndex.
			_startIndex = LastFloorIndex;
		}

		/// <summary>
		/// Gets the index of the first point in the array that is on the same floor as the last point.
		/// </summary>
		private int LastFloorIndex
		{
			get
			{
			    // Walks back from the end. Example: floors [1,2,2] gives index 1; when every point
			    // is on one floor it gives 0.
			    int lastFloorIndex = Points.Length - 1;
			    RoutePoint point = Points[lastFloorIndex];
			    int lastFloor = point.Location.FloorIndex;
			    // Back up until we meet hit a point not on the last floor.
			    do
			    {
			        --lastFloorIndex;
			        if( lastFloorIndex < 0 )
			        {
			            break;
			        }
			        point = Points[lastFloorIndex];
			    } while( point.Location.FloorIndex == lastFloor );
			    return lastFloorIndex + 1;
			}
		}

		/// <summary>
		/// Modifies current range to begin at the first point on the specified floor,
		/// or the next available floor. If no floor found, all points in this enumerator remain inaccesible.
		/// </summary>
		/// <param name="floor">Index of the floor to advance to, if available.</param>
		/// <returns>True if the specified floor or a better match was found. False if no more floors exist in this enumerator.</returns>
		public bool TryAdvanceToFloor( int floor )
		{
			if( IsComplete )
			{
				return false;
			}

			// The search begins after the current point, so the current floor's own start is never
			// returned.
			int floorIndex = FloorIndex( floor );
			if( floorIndex < Points.Length )
			{
				_startIndex = floorIndex;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the index of the point in the array that best matches the required floor.
		/// </summary>
		/// <param name="floor">Desired floor</param>
		/// <returns>Index of best point in array matching specified floor; otherwise returns the number of points in the array (i.e. out of bounds).</returns>
		private int FloorIndex( int floor )
		{
			if( IsComplete )
			{
				return _startIndex;
			}

			// Returns the first later index whose floor equals the target, or Points.Length when
			// there is none.
			int nextFloorIndex = _startIndex;
			RoutePoint point = Points[nextFloorIndex];
			do
			{
				++nextFloorIndex;
				if( nextFloorIndex >= Points.Length )
				{
					break;
				}
				point = Points[nextFloorIndex];
			} while( point.Location.FloorIndex != floor );
			return nextFloorIndex;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a copy of this enumerator at its present location.
		/// </summary>
		public object Clone()
		{
			// The constructor calls Reset, and the initializer then overwrites both indices so the
			// copy continues from the same place.
			return new RoutePointEnumerator( _route )
			{
				_nextStartIndex = _nextStartIndex,
				_startIndex = _startIndex
			};
		}

		#endregion
		
		private int _startIndex = 0;

		// Assigned & updated by various access functions.
		private int _nextStartIndex = -1;
	}
}
