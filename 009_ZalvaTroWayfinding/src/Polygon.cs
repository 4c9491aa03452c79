/*
 * Stores a closed polygon's vertices and a list of attribute strings, and answers point-in-polygon
 * queries. The constructor copies the points into an array and computes their axis-aligned
 * bounding box once; Contains uses that box as a quick reject before an even-odd crossing test.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// Closed polygon geometry, defined in 2D space.
	/// Created from the graph of a map.
	/// </summary>
	public class Polygon
	{
		public Polygon( IEnumerable<PointD> points, IEnumerable<string> attributeValues )
		{
			if( points.Count() < 3 )
			{
				throw new ArgumentException( "Must provide at least three points to Polygon ctor.", nameof(points) );
			}
			
			_points = points.ToArray();
			_boundingBox = ComputeBoundingBox();
			_attributeValues.AddRange( attributeValues );
		}

		private RectangleD ComputeBoundingBox()
		{
			PointD pt = _points[0];

			double minX = pt.X, maxX = pt.X;
			double minY = pt.Y, maxY = pt.Y;
			foreach( PointD pt2 in _points.Skip( 1 ) )
			{
				minX = Math.Min( pt2.X, minX );
				maxX = Math.Max( pt2.X, maxX );
				minY = Math.Min( pt2.Y, minY );
				maxY = Math.Max( pt2.Y, maxY );
			}
			return RectangleD.FromLTRB( minX, minY, maxX, maxY );
		}

		public IEnumerable<PointD> Points
		{
			get { return _points; }
		}

		public IEnumerable<string> AttributeValues
		{
			get { return _attributeValues; }
		}

		public string AttributeValueAt( int index )
		{
			return _attributeValues[index];
		}
		
		/// <summary>
		/// Tests whether point is inside polygon.
		/// Based on algorithm at http://en.wikipedia.org/wiki/Point_in_polygon
		/// </summary>
		/// <remarks>
		/// Points on boundary test positive.
		/// </remarks>
		public bool Contains( PointD p )
		{
			if( !_boundingBox.Contains( p ) )
			{
				return false;
			}
			
			bool inside = false;
			// j trails i, so each pass tests the edge from the previous vertex to the current one,
			// starting with the closing edge from the last vertex back to the first.
			for( int i = 0, j = _points.Length - 1; i < _points.Length; j = i++ )
			{
				// Counts only edges straddling the horizontal line through p whose crossing lies
				// right of p. For example, with square (0,0),(2,0),(2,2),(0,2) and p=(1,1), only
				// the x=2 edge qualifies, giving one flip, so inside.
				if( ((_points[i].Y > p.Y) != (_points[j].Y > p.Y)) &&
				    (p.X < (_points[j].X - _points[i].X) * (p.Y - _points[i].Y) / (_points[j].Y - _points[i].Y) + _points[i].X))
				{
					inside = !inside;
				}
			}
			
			return inside;
		}
		
		private readonly PointD[] _points;
		private readonly RectangleD _boundingBox;
		private readonly List<string> _attributeValues = new List<string>();
	}
}
