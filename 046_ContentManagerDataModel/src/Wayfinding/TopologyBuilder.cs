/*
 * Turns an index-based TopologyRef into a Topology of linked Node, Area and Arc objects. Nodes and
 * areas are created first so that each arc can look up its endpoints and sides by index. All three
 * lists are rebuilt on every ToTopology call, so each call yields fresh objects.
 */
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using Arc = ZalvaTro.Wayfinding.Arc;
using Node = ZalvaTro.Wayfinding.Node;
using Area = ZalvaTro.Wayfinding.Area;
namespace ContentManager.DataModel.Wayfinding
{
	public class TopologyBuilder
	{
	    readonly TopologyRef _topologyRef;
        readonly List<Arc> _arcs = new List<Arc>();
        readonly List<Area> _areas = new List<Area>();
        readonly List<Node> _nodes = new List<Node>();

        public TopologyBuilder(TopologyRef topologyRef)
		{
			_topologyRef = topologyRef;
		}

	    public Topology ToTopology()
	    {
            CreateArcs();
	        return new Topology(_arcs, _topologyRef.AreaAttributeNames);
	    }

        void CreateArcs()
	    {
            // Nodes and areas must exist before the arcs, because CreateArc indexes into _nodes
            // and _areas.
            CreateNodes();
		    CreateAreas();
            _arcs.Clear();
            foreach (ArcRef arcRef in _topologyRef.Arcs)
				_arcs.Add(CreateArc(arcRef));
	    }

        void CreateNodes()
	    {
	        _nodes.Clear();
            _nodes.AddRange(_topologyRef.Nodes.Select(nodeRef => CreateNode(nodeRef)));
	    }

        Node CreateNode(NodeRef nodeRef)
	    {
	        return new Node(nodeRef.Location);
	    }

        void CreateAreas()
	    {
	        _areas.Clear();
            _areas.AddRange(_topologyRef.Areas.Select(areaRef => CreateArea(areaRef)));
	    }

        Area CreateArea(AreaRef areaRef)
	    {
	        return new Area(areaRef.AttributeValues);
	    }

        Arc CreateArc(ArcRef arcRef)
	    {
	        // Node indices are not checked; an index outside _nodes throws
	        // ArgumentOutOfRangeException.
	        Node fromNode = NodeFromIndex(arcRef.FromNodeIndex);
	        Node toNode = NodeFromIndex(arcRef.ToNodeIndex);
	        Area leftArea = AreaFromIndex(arcRef.LeftAreaIndex);
	        Area rightArea = AreaFromIndex(arcRef.RightAreaIndex);
            return new Arc(fromNode, toNode, arcRef.InnerPoints, leftArea, rightArea);
	    }

        Node NodeFromIndex(int nodeIndex)
	    {
	        return _nodes[nodeIndex];
	    }

        Area AreaFromIndex(int areaIndex)
	    {
	        // A negative index means there is no area on that side and gives null; for example,
	        // LeftAreaIndex -1 leaves the left area null.
	        return areaIndex < 0 ? null : _areas[areaIndex];
	    }
    }
}
