/*
 * Applies optional point-mapping functions, in place, to every node location and arc inner point
 * of a topology. Execute walks the arcs in order, mapping each arc's From and To nodes before its
 * inner points. A node shared by several arcs is mapped only once per run, tracked in a visited
 * list that each run clears first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding;

public class TopologyTransformer
{
    private readonly Topology _topology;
    private readonly List<Node> _visitedNodes = [];

    public TopologyTransformer(Topology topology)
    {
        _topology = topology;
    }

    public Func<PointD, PointD>? NodeLocationVisited { get; set; }

    public Func<PointD, PointD>? ArcInnerPointVisited { get; set; }

    public void Execute()
    {
        _visitedNodes.Clear();

        foreach (var arc in _topology.Arcs)
        {
            VisitNode(arc.From);
            VisitNode(arc.To);
            VisitArc(arc);
        }
    }

    private void VisitNode(Node node)
    {
        // Do nothing, if the node has already been visited.
        if (_visitedNodes.Contains(node))
            return;
        _visitedNodes.Add(node);

        if (NodeLocationVisited is not null)
            node.Location = NodeLocationVisited(node.Location);
    }

    private void VisitArc(Arc arc)
    {
        if (ArcInnerPointVisited is not null)
            arc.InnerPoints = arc.InnerPoints.Select(innerPoint => ArcInnerPointVisited(innerPoint)).ToList();
    }
}
