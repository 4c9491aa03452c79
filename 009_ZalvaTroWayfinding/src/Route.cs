using System;
using System.Linq;
using System.Collections.Generic;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// A route is a series of vertices and edges through multiple floors of a map, from a variety of path-segments stitched
	/// together prior to the creation of a Route.
	/// </summary>
	public class Route
	{
		public Route( MapLocation[] vertices, Edge[] edges, RoutePoint[] points, ICostCalculator costCalculator )
		{
			if( costCalculator == null )
			{
				// Cost needs the calculator, so it is required here; the arrays are kept without
				// copying or checks.
				throw new ArgumentNullException( nameof(costCalculator) );
			}
			
			_vertices = vertices;
			_edges = edges;
			Points = points;
			CostCalculator = costCalculator;
		}

		/// <summary>
		/// The joined route uses the left operand's cost calculator; the right one's is dropped.
		/// </summary>
		public static Route operator +( Route x, Route y )
		{
			MapLocation[] v = SmartJoin( x._vertices, y._vertices );
			Edge[] e = SmartJoin( x._edges, y._edges );
			RoutePoint[] c = SmartJoin( x.Points, y.Points );
			
			return new Route( v, e, c, x.CostCalculator );
		}

		/// <summary>
		/// The the two vertex arrays passed to this function are aligned at their ends,
		/// only adjoin the ends once.
		/// </summary>
		private static T[] SmartJoin<T>( T[] x, T[] y )
		{
			List<T> joined = new List<T>();
			
			if( x != null && x.Length > 0 )
			{
				joined.AddRange( x );
			}
			
			if( y != null && y.Length > 0 )
			{
				if( joined.Count > 0 )
				{
					// x's last element is compared against y's first. When
					// they are equal, y's first element is left out. Example: [A,B] + [B,C] gives
					// [A,B,C].
					T lowerX = joined[joined.Count - 1];
	                T lowerY = y[0];
				
					if( lowerX.Equals( lowerY ) )
					{
						for( int i = 1; i < y.Length; ++i )
						{
							joined.Add( y[i] );
						}
					}
					else
					{
						joined.AddRange( y );
					}
				}
				else
				{
					joined.AddRange( y );
				}
			}
				
			return joined.ToArray();
		}

		/// <summary>
		/// Ordered set of points, including start/end as well as breadcrumbs along the way, that make up the route.
		/// </summary>
		public RoutePoint[] Points { get; }

		public ICostCalculator CostCalculator { get; }

		/// <summary>
		/// The cost of traveling the route.
		/// </summary>
		public Cost Cost
		{
			get
			{
				// The cost is computed once on first read and then cached; Points is read-only so
				// the cache does not go stale.
				if( _cost == null )
				{
					_cost = CostCalculator.CostOf( Points.Select( x => x.Location ) );
				}
				return _cost;
			}
		}

		private readonly MapLocation[] _vertices;
		
		private readonly Edge[] _edges;

		private Cost _cost;
	}
}
