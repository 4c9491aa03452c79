/*
 * Flattens a Topology into a TopologyRef in which arcs refer to nodes and areas by index. Walking
 * the arcs assigns each node and area an index the first time it appears. The resulting Nodes and
 * Areas arrays therefore hold only what some arc references, in order of first use. CreateArcRefs
 * has to run before ToRef projects _nodes and _areas, since those lists are filled as a side
 * effect.
 */
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel.Wayfinding
{
    public class TopologyRefBuilder
    {
        readonly Topology _topology;
        readonly List<ArcRef> _arcRefs = new List<ArcRef>();
        readonly List<Area> _areas = new List<Area>();
        readonly List<Node> _nodes = new List<Node>();

        public TopologyRefBuilder(Topology topology)
        {
            _topology = topology;
        }

        public TopologyRef ToRef()
        {
            CreateArcRefs();
            return new TopologyRef
                              {
                                  Arcs = _arcRefs.ToArray(),
                                  AreaAttributeNames = _topology.AreaAttributeNames.ToArray(),
                                  Areas = _areas.Select(area => CreateAreaRef(area)).ToArray(),
                                  Nodes = _nodes.Select(node => CreateNodeRef(node)).ToArray()
                              };
        }

        void CreateArcRefs()
        {
            // Clearing all three lists lets ToRef be called repeatedly without stale indices.
            _arcRefs.Clear();
            _areas.Clear();
            _nodes.Clear();
            foreach (Arc arc in _topology.Arcs)
                _arcRefs.Add(CreateArcRef(arc));
        }

        ArcRef CreateArcRef(Arc arc)
        {
            // Initializer members run in the order written, so a new From node gets its index
            // before the To node.
            return new ArcRef
                       {
                           FromNodeIndex = NodeIndex(arc.From),
                           InnerPoints = arc.InnerPoints.ToArray(),
                           ToNodeIndex = NodeIndex(arc.To),
                           LeftAreaIndex = AreaIndex(arc.LeftArea),
                           RightAreaIndex = AreaIndex(arc.RightArea)
                       };
        }

        int NodeIndex(Node node)
        {
            // IndexOf matches by Equals, so equal nodes share one index, and the linear search
            // makes the whole pass quadratic in node count. Example: arcs n1→n2 then n2→n3 give
            // nodes [n1, n2, n3], and the second arc gets indices 1 and 2.
            int index = _nodes.IndexOf(node);
            if (index < 0)
            {
                _nodes.Add(node);
                index = _nodes.Count - 1;
            }
            return index;
        }

        int AreaIndex(Area area)
        {
            // A missing area becomes -1, which TopologyBuilder turns back into null.
            if (area == null)
                return -1;
            int index = _areas.IndexOf(area);
            if (index < 0)
            {
                _areas.Add(area);
                index = _areas.Count - 1;
            }
            return index;
        }

        AreaRef CreateAreaRef(Area area)
        {
            return new AreaRef
                       {
                           AttributeValues = area.AttributeValues.ToArray()
                       };
        }

        NodeRef CreateNodeRef(Node node)
        {
            return new NodeRef
            {
                Location = node.Location
            };
        }
    }
}
