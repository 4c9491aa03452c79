using System;
using System.Collections.Generic;
using System.Linq;

using static Logging;

namespace ZalvaTro.Wayfinding
{
/// <summary>
/// Represents a map of paths and intersections in a graph suitable for pathfinding.
/// </summary>
/// <remarks>
/// The object itself is immutable and its paths and intersections cannot be
/// changed once the object has been created.
/// </remarks>
public class Graph
	{
	/// <summary>
	/// The graph is built once in the constructor; Route works on copies of _edges and _vertices,
	/// so queries never change this state.
	/// </summary>
	private readonly List<Path>			_paths;
	private readonly IntersectionRef[]	_intersectionRefs;
	private readonly ICostCalculator	_costCalculator;
	private readonly List<Edge>			_edges = new List<Edge>();
	private readonly List<MapLocation>	_vertices = new List<MapLocation>();

	public Graph
	(
	IEnumerable<Path>			paths,
	ICostCalculator				costCalculator,
	IEnumerable<IntersectionRef>	annotatedIntersections,
	IEnumerable<Asset>			egresses
	)
		{
		// Throw an argument exception if no paths were supplied.

		if (paths == null)
			throw new ArgumentNullException("paths");

		// A null annotatedIntersections or egresses is allowed and skipped, unlike paths and
		// costCalculator.
		if (costCalculator == null)
			throw new ArgumentNullException("costCalculator");

		_costCalculator = costCalculator;

		// Convert paths collection to a list of Path objects for ease of
		// processing each one independently.

		_paths = paths.ToList();

		// Compute the intersections that occur within the path list we were
		// given. NOTE: We do this by geometry, not by the map; so transition
		// points do not account for intersections!

		_intersectionRefs = ComputeIntersections(_paths);

		// If any annotated intersections were provided, find the closest
		// match among the computed intersections and update its data with
		// the match's. Remove the match from the list and keep going until
		// all annotated intersections have been matched with their closest
		// candidate match.

		if (annotatedIntersections != null)
			{
			// Must run before ComputeEdgesAndVertices so the annotated variables are already on
			// the intersection vertices that become graph vertices.
			AnnotateIntersections(annotatedIntersections);
			}

		// Collect the egress points that have to be connected to the graph.

		List<Asset>	egressList = new List<Asset>();
		
		if (egresses != null)
			{
			egressList.AddRange(egresses);
			}

		// Find all the edges and vertices in the source paths and at all their intersections.

		ComputeEdgesAndVertices();

		// Connect the egress points to the graph by either:
		//	a) Breaking the nearest edge (and adding vertices where necessary),
		//	   if the egress point isn't coincident with an endpoint of that edge.
		//
		//	OR
		//
		//	b) Creating an edge joining the egress point to the
		//	   matching endpoint that already exists in the graph.

		for (int i = 0; i < egressList.Count; i++)
			{
			// Each egress is attached to the edge list as already changed by earlier egresses, so
			// input order can change which edges get split.
			Asset	currEgress = egressList[i];

			IList<MapLocation>	newVertices;

			// Add the egress point to the graph.

			AddPointToGraph(currEgress.Location, currEgress.EgressId, _edges, out newVertices);

			// Save new vertices, if any were created.

			_vertices.AddRange(newVertices);

			// Connect this egress point to every following egress point
			// that shares its egress ID.

			for (int j = i + 1; j < egressList.Count; j++)
				{
				Asset	nextEgress = egressList[j];

				// Determine whether we should connect these two egress points.
				// Criteria: They must have the same egress ID and they must not
				// occupy the same location!

				if (!CanConnect(currEgress, nextEgress))
				  continue;

				// Build the path name for this egress connection; the IDs are
				// ordered so the name doesn't depend on the order of input.

				string				egressPathName = String.Join("-",
								new string[] { currEgress.EgressId, nextEgress.EgressId }.OrderBy(x => x));

				// Now add an edge between the two egress points.

				Edge				edge = new Edge(
								currEgress.Location,
								nextEgress.Location,
								egressPathName);
				// Each matching pair gets exactly one edge, because j starts after i; the edge
				// runs from the earlier egress to the later one in input order.
				_edges.Add(edge);
				}
			}
		}

	public IEnumerable<IntersectionRef> IntersectionRefs { get { return _intersectionRefs; } }

	/// <summary>
	/// Greedy matching: each computed intersection, in array order, takes its nearest remaining
	/// candidate, so an earlier intersection can take a candidate that a later one was closer to.
	/// </summary>
	private void AnnotateIntersections(IEnumerable<IntersectionRef> annotatedIntersections)
		{
		List<IntersectionRef>	candidates = annotatedIntersections.ToList();

		foreach (IntersectionRef intersection in _intersectionRefs)
			{
			// A null result means no remaining candidate shares the path/segment indices and floor
			// and zone.
			IntersectionRef	match = ClosestMatchingIntersection(intersection, candidates);

			// We don't require every intersection to have a match.

			if (match != null)
				{
				// Copy variables from Vertex to Vertex.

				intersection.Vertex.Variables = match.Vertex.Variables;

				// Remove the matched candidate from the list so we don't
				// select it again.

				candidates.Remove(match);
				}
			}
		}

	/// <summary>
	/// Returns null when candidates is empty or nothing matches; on equal distances the first
	/// candidate in list order is kept.
	/// </summary>
	private IntersectionRef ClosestMatchingIntersection(IntersectionRef source, List<IntersectionRef> candidates)
		{
		IntersectionRef	result = null;
		double			minDist = double.MaxValue;

		// Candidates must have the same path and segment indices, in either order, and the same
		// floor and zone.
		foreach (IntersectionRef candidate in candidates.Where(candidate => IsIntersectionMatch(candidate, source)))
			{
			// Squared distance is enough for ordering and avoids a square root.
			double	dist = Distance2(candidate.Vertex.Position, source.Vertex.Position);

			if (dist < minDist)
				{
				result = candidate;
				minDist = dist;
				}
			}

		return result;
		}

	private bool IsIntersectionMatch(IntersectionRef intersection1, IntersectionRef intersection2)
		{
		return intersection1.PathsAndSegmentsMatch(intersection2) &&
			   intersection1.Vertex.IsSameFloorAndZone(intersection2.Vertex);
		}

	/// <summary>
	/// Returns the squared distance; for (0,0) and (3,4) it gives 25, not 5.
	/// </summary>
	private static double Distance2(Base.PointD p1, Base.PointD p2)
		{
		double	deltaX = p2.X - p1.X;
		double	deltaY = p2.Y - p1.Y;

		return (deltaX * deltaX + deltaY * deltaY);
		}

	/// <summary>
	/// Joins p to the nearest walkable edge on its floor and zone, replacing that edge in 'edges'
	/// with its split pieces when p lands inside it. newVertices is empty when no edge qualifies,
	/// and p then stays unconnected.
	/// </summary>
	private void AddPointToGraph
	(
	MapLocation				p,
	string					pName,
	IList<Edge>				edges,
	out IList<MapLocation>	newVertices
	)
		{
		newVertices = new List<MapLocation>();

		// Get the index of the two points on the graph that make up the
		// closest segment to graph point 'p'. Also retrieve p's
		// nearest point on the graph (boundaryPoint) and its proximity
		// (segment type) to the segment given by the two point indeces.

		Edge				edge;

		int					index1;
		int					index2;
		MapLocation			boundaryPoint;
		SegmentPointType	segmentPointType;

		FindNearestSegment(
			edges,
			p,
			out edge,
			out index1,
			out index2,
			out boundaryPoint,
			out segmentPointType);

		// No edge on the same floor and zone was found.

		if (edge == null)
			return;

		// The point 'p' is going to have an edge created to it on the graph,
		// so it definitely needs to be a vertex.
		
		newVertices.Add(p);

		// If the nearest vertex to the open point lies right on an existing
		// vertex (door, or path end) we just create an edge from the open
		// point to the door or path end; no other changes are necessary.

		if (ReferenceEquals(boundaryPoint, edge.FromVertex) ||
			ReferenceEquals(boundaryPoint, edge.ToVertex))
			{
			// The new edge keeps the orientation of the edge it touches: it points into FromVertex
			// or out of ToVertex.
			Edge		newEdge;
			
			if (ReferenceEquals(boundaryPoint, edge.FromVertex))
				newEdge = new Edge(p, boundaryPoint, edge.PathName);
			else
				newEdge = new Edge(boundaryPoint, p, edge.PathName);

			edges.Add(newEdge);

			return;
			}

		// Create the edge from the boundary point to the new point.

		Edge		newEdgeSegment = new 	Edge(boundaryPoint, p, edge.PathName);

		// The stub takes the name of the path it joins, not pName.
		edges.Add(newEdgeSegment);

		// Remove the nearest edge from the graph, since it is replaced
		// below by the edges it is split into.

		edges.Remove(edge);

		// Add the boundary vertex, which is a point located somewhere on
		// the 'edge' we found (which was from the original graph structure)
		// that is closest to our open point 'p'.

		newVertices.Add(boundaryPoint);

		// Split the edge according to where the boundary point lies on
		// the nearest segment (index1 to index2).

		Edge[]		replaceEdges;

		// P1/P2 mean the nearest point is an existing segment point, so the edge is split at that
		// index with no new point inserted.
		if (segmentPointType == SegmentPointType.P1)
			{
			// The boundary point is the segment's first point; split there.

			replaceEdges = edge.Split(index1);
			}
		else if (segmentPointType == SegmentPointType.P2)
			{
			// The boundary point is the segment's second point; split there.

			replaceEdges = edge.Split(index2);
			}
		else
			{
			// Split the edge at the boundary point between the two
			// segment points.

			replaceEdges = edge.Split(index1, index2, boundaryPoint);
			}

		// The pieces go to the end of the list, so later searches see them after older edges.
		foreach (Edge currEdge in replaceEdges)
			{
			edges.Add(currEdge);
			}
		}

	/// <summary>
	/// Only non-transverse edges whose FromVertex shares p's floor and zone are searched. When
	/// nothing qualifies, edge and nearestPoint stay null and both indices stay -1.
	/// </summary>
	private static void FindNearestSegment
	(
	IEnumerable<Edge>	edges,
	MapLocation			p,
	out Edge			edge,
	out int				sourcePointIndex1,
	out int				sourcePointIndex2,
	out MapLocation		nearestPoint,
	out SegmentPointType nearestPointType
	)
		{
		if (p == null)
			throw new ArgumentNullException("p");

		double				minDistance = double.MaxValue;

		// Initialize out params.
		edge				= null;
		// For a segment found at pointIndex k, the indices become k-1 and k.
		sourcePointIndex1 	= -1;
		sourcePointIndex2 	= -1;
		nearestPoint 		= null;		// Nothing in the source has been found as the closest point yet.
		// Strict '<' keeps the first segment found when two are equally close.
		nearestPointType 	= SegmentPointType.Between;

		// Find the nearest path and segment point to p.

		foreach (Edge currEdge in edges)
			{
			// Do not look at transverse paths, since they can't be walked
			// on. 

			if (currEdge.IsTransverse)
				continue;

			// Do not look at any edges that appear on other floors — we only
			// wanna compute for edges on the same floor as our mapped point
			// (from location).

			if (!currEdge.FromVertex.IsSameFloorAndZone(p))
				continue;

			// Check each segment of the edge to find the closest one.

			for (int pointIndex = 1; pointIndex < currEdge.PointCount; pointIndex++)
				{
				// Build a temporary segment for our current position in the path.

				MapLocation	p1 = currEdge.PointAt(pointIndex - 1);
				MapLocation	p2 = currEdge.PointAt(pointIndex);

				Segment		segment = new Segment(p1, p2);

				MapLocation	closestPoint;

				SegmentPointType	spt;

				// Retrieve the closest point on the current segment to 'p'.

				double		currDistance = segment.Distance(
												p.Position,
												out closestPoint,
												out spt);

				// If the distance to the segment is less than distance to any other
				// we've seen so far, we've found our closest point.

				if (currDistance < minDistance)
					{
					minDistance = currDistance;

					// This is the current closest point on the current path's segment
					// to our open node position 'p'.

					edge				= currEdge;
					sourcePointIndex1	= pointIndex - 1;
					sourcePointIndex2	= pointIndex;

					// Set the nearest point on the source path to our open node.
					nearestPoint		= closestPoint;
					nearestPointType	= spt;
					}
				}
			}

		// Set the same floor and zone data as our point p to the nearest point.
		// We need to do this because we're making an edge from it to our point
		// p and they need to be on the same floor and zone.

		if (nearestPoint != null)
			{
			// This writes to the object returned by Segment.Distance; it is later used as an edge
			// vertex, so it must carry p's floor and zone for later floor and zone checks.
			nearestPoint.FloorIndex = p.FloorIndex;
			nearestPoint.Zone = p.Zone;
			}
		}

	// Determine whether the two given egress points can connect to provide a 
	// navigable terminal edge. They must not be at the same position in any way. 
	private static bool 	CanConnect(Asset e1, Asset e2)
		{
		// 1. Must have the same egress ID.
		// 2. Must not be at the same floor and zone, or we end up with
		//    an edge that just causes problems.

		if (String.IsNullOrEmpty(e1.EgressId) ||
			String.IsNullOrEmpty(e2.EgressId))
			return false;

		// Egress IDs are compared without case, using the current culture.
		if (!String.Equals(e1.EgressId, e2.EgressId, StringComparison.CurrentCultureIgnoreCase))
			return false;

		// Two egresses on the same floor and zone never get a linking edge; only pairs on
		// different floors or zones are joined.
		if (GraphKey.Matches(e1.Location, e2.Location))
			return false;
			
		return true;
		}

	/// <summary>
	/// Cuts each path into edges at every intersection on it, in order along the path. Paths with
	/// no segments are skipped.
	/// </summary>
	private void ComputeEdgesAndVertices()
		{
		// Each vertex is computed as:
		//
		// - Starting point of the terminal path
		// - Ending point of the terminal path
		// - An intersection on the path.
		//
		// This method computes the edges necessary to navigate
		// the graph and ensures each edge's vertex is accessible
		// from other vertices on the graph.

		// Loop through each path and discover any intersections that
		// fall on it; record them along with an associated edge.

		for (int pathIndex = 0; pathIndex < _paths.Count; pathIndex++)
			{
			// First make an edge from each path... minus any intersections.

			Path		path = _paths[pathIndex];

			// With no segments, Segments[0] below would throw.
			if (path.Segments.Length == 0)
				continue;

			// Setup both vertices based on the start of the path initially.

			MapLocation	p1 = path.Segments[0].P1;
			
			// Path start and end points are added as vertices for every path, so a point shared by
			// two paths appears twice in _vertices.
			_vertices.Add(p1);

			// Record the starting point of the path as the new potential edge
			// vertex.

			MapLocation			startPoint = p1;

			List<MapLocation>	points = new List<MapLocation> { startPoint };

			// Now check each segment for intersections on either point.

			for (int segmentIndex = 0; segmentIndex < path.Segments.Length; segmentIndex++)
				{
				// Each segment may have multiple intersections on it
				// should two paths overlap at different vertices in
				// the same segment.

				IList<IntersectionRef>	intersections = FindIntersections(
																pathIndex,
																segmentIndex);

				// Compute an edge for every intersection found.

				foreach (IntersectionRef interRef in intersections)
					{
					// Do not break the edge if the intersection is at the same
					// point as a vertex on the path.
					// Particulary, sometimes people will draw a perpendicular
					// path bisecting the segment but will construct it so the
					// vertex lies exactly on top of the path's vertex.
					if (interRef.Vertex.Position == startPoint.Position)
						{
						// Only the current sub-edge start is checked; the intersection is skipped,
						// not split there, and this point keeps its own variables.
						Logger.Warn("Wayfinder: An intersection and path point are at the same location (" + interRef.Vertex?.ToString() + "). This configuration is not recommended, as a route passing through this location can only use annotations from one of the points. Consider editing the path so that none of its nodes lie exactly on an intersection.");
						continue;
						}
					
					// End the current edge at the intersection.

					points.Add(interRef.Vertex);

					// Complete the edge with the last point before the intersection

					Edge		subEdge = new Edge(points, path.Name);

					_edges.Add(subEdge);

					// Start the next sub-edge with the intersection point.

					p1 = interRef.Vertex;
					// Both the intersection and the next segment end point are kept in the edge,
					// so sub-edges share the intersection object by reference; the router links
					// them through that shared object.
					startPoint = p1;

					points = new List<MapLocation> { startPoint };
					}

				// Add the latest point from the terminal path.

				startPoint = path.Segments[segmentIndex].P2;
				points.Add(startPoint);
				}
			
			// Add the edge finally with the ending point as the edge termination:
			// If the last edge start and endpoint are the same, we don't add this edge because it
			// would be a zero-length edge, which is effectively invalid.

			MapLocation			endPoint = path.Segments[path.Segments.Length - 1].P2;

			_vertices.Add(endPoint);
			
			// Compared with p1, the start of the last sub-edge. A closed path with no
			// intersections gets no edge at all.
			if (endPoint.Position != p1.Position)
				{
				Edge			pathEdge = new Edge(points, path.Name);

				_edges.Add(pathEdge);
				}
			}

		// Add intersections as vertices.

		foreach (IntersectionRef interRef in _intersectionRefs)
			{
			MapLocation		v = interRef.Vertex;

			_vertices.Add(v);
			}
		}

	/// <summary>
	/// Compares every pair of paths once (i &lt; j) on the same floor and zone, and every segment
	/// pair between them. Work grows with the product of segment counts.
	/// </summary>
	private static IntersectionRef[] ComputeIntersections(IList<Path> paths)
		{
		List<IntersectionRef>	intersections = new List<IntersectionRef>();

		// Now compute intersections for each path on the map.

		for (int path1Index = 0; path1Index < paths.Count - 1; path1Index++)
			{
			Path	path1 = paths[path1Index];

			for (int path2Index = path1Index + 1; path2Index < paths.Count; path2Index++)
				{
				Path	path2 = paths[path2Index];

				// It doesn't matter that we examine both the fromPath and the
				// toPath in terms of segment orders, because we are guaranteed
				// to always examine every possible combination without repeats,
				// since toPath index will always be greater than fromPath by 
				// at least 1. Only paths on the same floor and zone can intersect.
				
				if (!GraphKey.Matches(path1, path2))
					continue;

				// Examine every segment pair of the given path by taking each
				// segment of path1 and examining pair wise with every segment
				// on path2.

				for (int segment1Index = 0; segment1Index < path1.Segments.Length; segment1Index++)
					{
					Segment		segment1 = path1.Segments[segment1Index];

					for (int segment2Index = 0; segment2Index < path2.Segments.Length; segment2Index++)
						{
						Segment				segment2 = path2.Segments[segment2Index];

						MapLocation			intersection1;
						MapLocation			intersection2;

						Base.IntersectionType	type = Segment.Intersection(segment1, segment2, out intersection1, out intersection2);

						// An Overlap result adds two refs with the same indices and different
						// vertices.
						if (type == Base.IntersectionType.Point)
							{
							IntersectionRef	intersectionRef = new IntersectionRef(intersection1, path1Index, segment1Index, path2Index, segment2Index);

							intersections.Add(intersectionRef);
							}
						else if (type == Base.IntersectionType.Overlap)
							{
							IntersectionRef	intersectionRef1 = new IntersectionRef(intersection1, path1Index, segment1Index, path2Index, segment2Index);
							IntersectionRef	intersectionRef2 = new IntersectionRef(intersection2, path1Index, segment1Index, path2Index, segment2Index);

							intersections.Add(intersectionRef1);
							intersections.Add(intersectionRef2);
							}
						}
					}
				}
			}

		return intersections.ToArray();
		}

	/// <summary>
	/// Intersections on this segment, sorted by squared distance from the segment's P1, so
	/// sub-edges are cut in walking order.
	/// </summary>
	private List<IntersectionRef> FindIntersections(int pathIndex, int segmentIndex)
		{
		// Return all intersections occuring on the given path segment.
		List<IntersectionRef>	result = _intersectionRefs
										.Where(x => x.Contains(pathIndex, segmentIndex))
										.ToList();

		// Sort points in the result by proximity to the starting point
		// of the segment, which will ensure organization of the result
		// is sensible.

		Path				path = _paths[pathIndex];
		Segment 			segment = path.Segments[segmentIndex];

		result.Sort(
			delegate(IntersectionRef i1, IntersectionRef i2)
				{
				// Use the vertex property for proximity sorting.
				MapLocation 		loc1 = i1.Vertex;
				MapLocation 		loc2 = i2.Vertex;

				// Offsets from P1; for P1 (1,1) and a vertex (4,5) the key is 3*3+4*4 = 25.
				Base.PointD		p1 = new Base.PointD(loc1.X - segment.P1.X, loc1.Y - segment.P1.Y);
				Base.PointD		p2 = new Base.PointD(loc2.X - segment.P1.X, loc2.Y - segment.P1.Y);

				// Determine which point is closer to the origin and return an
				// appropriate comparison value.

				double			d1 = p1.X * p1.X + p1.Y * p1.Y;
				double			d2 = p2.X * p2.X + p2.Y * p2.Y;

				if (d1 < d2)
					return -1;

				if (d1 == d2)
					return 0;

				return 1;
				});

		return result;
		}

	public Route Route(MapLocation from, MapLocation to, IComparer<Cost> costComparer)
		{
		// Add any from vertex. Add any to vertex.

		List<Edge>		edges = new List<Edge>(_edges);
		// Copies so the from/to attachment splits never reach the shared graph; the Edge objects
		// themselves are shared.
		List<MapLocation>	vertices = new List<MapLocation>(_vertices);

		foreach (MapLocation p in new MapLocation[] { from, to })
			{
			IList<MapLocation>	newVertices;

			// Add the point to a copy of the graph.
			AddPointToGraph(p,
				(ReferenceEquals(p, from)) ? "from" : "to",
				edges,
				out newVertices);

			// If from or to is null, FindNearestSegment throws; if no edge is nearby the point is
			// not added and Route then returns null.
			vertices.AddRange(newVertices);
			}

		// Now compute the route that makes the most sense given the collection of
		// nodes (vertices) and edges.

		return Route(edges, vertices, from, to, costComparer);
		}
			
	/// <summary>
	/// Dijkstra over a list: each step scans all remaining vertices and all edges, so cost grows
	/// with vertices times edges. Returns null if toVertex cannot be reached.
	/// </summary>
	private Route Route
	(
	IEnumerable<Edge>		edges,
	IList<MapLocation>		vertices,
	MapLocation				fromVertex,
	MapLocation				toVertex,
	IComparer<Cost>			costComparer
	)
		{
		// record distances of selected vertices from the origin.

		var costs = new Dictionary<MapLocation, Cost>(vertices.Count);

		// record previous vertices.

		var previous = new Dictionary<MapLocation, MapLocation>(vertices.Count);

		foreach (MapLocation v in vertices)
			{
			// Keys use MapLocation.Equals, which compares place and variables, so equal but
			// distinct vertices share one entry.
			costs[v]		= Cost.MaxValue;
			previous[v] 	= null;
			}

		// Initialize the origin vertex to zero cost since we're already there.

		costs[fromVertex] = Cost.Zero;

		// record all vertices in an updateable list.

		var		vertexList = new List<MapLocation>(vertices);

		// record candidates at a neighboring location

		var			neighbors = new List<Edge>();

		Route			result = null;

		// Build the route.

		while (vertexList.Count > 0)
			{
			// Find the minimum cost vertex.

			MapLocation 	u = MinCost(vertexList, costs, costComparer);
			
			// Null means every remaining vertex still costs MaxValue under the comparer, so the
			// rest cannot be reached.
			if (u == null)
				break;

			// Check for exiting the loop because we reach the end (target)
			// of the route.

			if (ReferenceEquals(u, toVertex))
				{
				result = AssembleRoute(edges, previous, u);

				break;
				}

			// Remove this vertex from the list of remaining vertices.

			vertexList.Remove(u);
		
			// Find those neighbors of U that are still in the queue.

			FindNeighbors(edges, u, vertexList, neighbors);

			// Now for each neighbor, calculate a path to that neighbor
			// that is less than the existing path if any.

			foreach (Edge neighbor in neighbors)
				{
				// The edge cost is recomputed each time through the calculator; edges are treated
				// as two-way.
				Cost		alt = costs[u] + neighbor.Cost(_costCalculator);

				MapLocation	otherVertex = (ReferenceEquals(neighbor.FromVertex, u))
												? neighbor.ToVertex
												: neighbor.FromVertex;
				// Compare using the comparer specified by the caller.

				if (costComparer.Compare(alt, costs[otherVertex]) < 0)
					{
					costs[otherVertex]		= alt;
					previous[otherVertex]	= u;
					}
				}
			}

		return result;
		}

	/// <summary>
	/// Walks 'previous' back from u to the start, then finds an edge for each step of the route.
	/// </summary>
	private Route AssembleRoute(IEnumerable<Edge> edges, Dictionary<MapLocation, MapLocation> previous, MapLocation u)
		{
		// Build a path back to the origin.

		var		pointResult = new List<MapLocation>(previous.Keys.Count);

		while (previous[u] != null)
			{
			pointResult.Add(u);
			u = previous[u];
			}

		pointResult.Add(u);
		// pointResult now runs from start to u.
		pointResult.Reverse();

		// Convert the path into a collection of edges that represent
		// the path.

		Edge[]			edgeResult = new Edge[pointResult.Count - 1];

		// NOTE: Filter out the first point of joined edges along the route, because we don't
		// need two points for each join between two edges.

		List<RoutePoint>	filteredRouteList = new List<RoutePoint>();

		// Exclude the starting point.

		for (int i = 1; i < pointResult.Count; i++)
			{
			MapLocation		v1 = pointResult[i - 1];
			MapLocation		v2 = pointResult[i];

			// Find an edge whose vertices are v1 and v2, or v2 and v1.

			Edge			edge = edges.FirstOrDefault(e => e.HasVertices(v1, v2));

			// If we couldn't find an edge by identity, we instead find an edge with
			// the same coordinates on the same floor and zone values, which
			// means we are working with a fresh copy of vertex data with no 
			// object identity with our cached edge/vertex values.
			if (edge == null)
				{
				edge = edges.FirstOrDefault(e => e.HasVerticesInSamePlace(v1, v2));

				// Nothing was found? Skip this edge, no connection found.
				if (edge == null)
					{
					// The slot for this step stays null in edgeResult and its points are left out
					// of the route.
					Logger.Warn("Wayfinder: Could not find an edge from vertices (" + v1?.ToString() + ") and (" + v2?.ToString() + "). Check floor and zone of input data.");
					continue;
					}
				}

			edgeResult[i - 1] = edge;

			// Determine whether the edge seen here was found in the same order or
			// in reverse order.

			bool				isForward = ReferenceEquals(edge.FromVertex, v1);

			// Rearrange the points and assign 'isForward' property for each point based on
			// whether we need to go forward or in reverse. Take the opportunity to filter/xform
			// this list into RoutePoints.

			var			usePoints = edge.Points.Select((p, i) =>
											new RoutePoint(p, isForward, i == 0 || i == edge.PointCount - 1, edge.PathName));
			// Each point's isEnd flag is set by its index before reversing, so the flag stays on
			// the edge's two end points.
			if (!isForward)
				usePoints = usePoints.Reverse();

			// Skip the first point of every edge after the first, since it
			// repeats the last point of the previous edge.

			if (i > 1)
				usePoints = usePoints.Skip(1);

			// Only the first edge keeps its first point, so the join point between edges appears
			// once.
			filteredRouteList.AddRange(usePoints);
			}

		// Pass the original cost calculator along so we can 
		// reuse it for resorting routes.

		return new Route(pointResult.ToArray(), edgeResult, filteredRouteList.ToArray(), _costCalculator);
		}

	/// <summary>
	/// Uses reference identity for the vertex, so an edge with an equal but distinct end object is
	/// not a neighbour.
	/// </summary>
	private static void FindNeighbors(IEnumerable<Edge> edges, MapLocation v, List<MapLocation> candidates, List<Edge> result)
		{
		// Discover the neighboring vertices connected to 'v'.

		result.Clear();

		foreach (Edge edge in edges)
			{
			// A self-loop edge is only checked on its From side.
			if (ReferenceEquals(edge.FromVertex, v))
				{
				// Terminal 1 in the given segment connects to 'v', so 
				// we need to consider the opposite vertex in the 
				// segment 'S' since it connects to 'v' - thus it is a
				// neighbor of 'v'.

				if (candidates.Contains(edge.ToVertex))
					result.Add(edge);
				}
			else
			if (ReferenceEquals(edge.ToVertex, v))
				{
				// Terminal 2 in the given segment connects to 'v', so
				// we need to consider the opposite vertex in the
				// segment 'S' since it connects to 'v' - thus it is a
				// neighbor of 'v'.

				if (candidates.Contains(edge.FromVertex))
					result.Add(edge);
				}
			}
		}

	/// <summary>
	/// Returns null when no candidate costs less than Cost.MaxValue under the comparer.
	/// </summary>
	private static MapLocation MinCost(List<MapLocation> candidates, Dictionary<MapLocation, Cost> costs, IComparer<Cost> costComparer)
		{
		// Find the minimum vertex given a set of vertices and their
		// cost dictionary.

		MapLocation	result = null;
		Cost			minCost = Cost.MaxValue;

		foreach (MapLocation candidate in candidates)
			{
			if (costComparer.Compare(costs[candidate], minCost) < 0)
				{
				result = candidate;
				minCost = costs[candidate];
				}
			}

		return result;
		}
	}
}
