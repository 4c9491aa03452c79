using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{

	/// <summary>
	/// Generates polygons from Topology.
	/// </summary>
	public class PolygonGenerator
	{
		public PolygonGenerator( Topology topology )
		{
			// The topology is kept as is; arc groups are rebuilt on every CreatePolygons call.
			_topology = topology;
		}
		
		public IEnumerable<Polygon> CreatePolygons()
		{
			CreateArcGroups();
			return CreatePolygonsFromArcGroups();
		}
		
		/// <summary>
		/// Organize all arcs into groups based on neighboring <xref href="ZalvaTro.Wayfinding.Area"/> of Topology;
		/// these groups are used to compute polygons. 
		/// </summary>
		private void CreateArcGroups()
		{
			// Cleared first so calling CreatePolygons more than once does not add the same arcs
			// twice.
			_arcGroups.Clear();
			foreach( Arc arc in _topology.Arcs )
			{
				GroupArcByLeftArea( arc );
				GroupArcByRightArea( arc );
			}
		}
		
		private void GroupArcByLeftArea( Arc arc )
		{
			if( arc.LeftArea != null )
			{
				// Reversing an arc turns its left area into the right one, so one grouping rule
				// can serve both sides.
				GroupArcByRightArea( arc.Reverse() );
			}
		}
		
		/// <summary>
		/// Attempts to find the arc group for the specified arc. Adds arc to the group, if found; otherwise it creates
		/// a new arc group.
		/// </summary>
		/// <param name="arc">Arc to find the arc group.</param>
		private void GroupArcByRightArea( Arc arc )
		{
			if( arc.RightArea != null )
			{
				// Groups are keyed by area identity (ReferenceEquals), not by value equality; each
				// area has exactly one group.
				ArcGroup arcGroup = FindArcGroup( arc.RightArea );
			
				if( arcGroup == null )
				{
					arcGroup = new ArcGroup( arc );
					_arcGroups.Add( arcGroup );
				}
				else
				{
					arcGroup.Add( arc );
				}
			}
		}
		
		private ArcGroup FindArcGroup( Area area )
		{
			return _arcGroups.FirstOrDefault( arcGroup => ReferenceEquals( arcGroup.Area, area ) );
		}
		
		/// <summary>
		/// One group may yield more than one polygon, so the results are flattened into a single
		/// list.
		/// </summary>
		private IEnumerable<Polygon> CreatePolygonsFromArcGroups()
		{
			List<Polygon> polygons = new List<Polygon>();
			foreach( ArcGroup arcGroup in _arcGroups )
			{
				polygons.AddRange( arcGroup.CreatePolygons() );
			}
			return polygons;
		}
		
		private readonly Topology _topology;
		private readonly List<ArcGroup> _arcGroups = new List<ArcGroup>();
	}
}
