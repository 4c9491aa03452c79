using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ZalvaTro.Wayfinding.Tests
{
	public class WayfindingTests
	{
		private static Path MakePath(string name, string zone, params double[] xy)
		{
			var path = new Path { Name = name };
			for (int i = 0; i < xy.Length; i += 2)
				path.AddPoint(new Base.PointD(xy[i], xy[i + 1]));
			path.Zone = zone;
			return path;
		}

		private static Asset Egress(string id, double x, double y, string zone)
		{
			return new Asset { EgressId = id, Location = new MapLocation(x, y, 0, zone) };
		}

		private static Wayfinder MakeWayfinder(IEnumerable<Path> paths, IEnumerable<Asset> egresses = null)
		{
			return new Wayfinder(new Graph(paths, DefaultCostCalculator.Instance, null, egresses));
		}

		[Fact]
		public void BestRoute_CrossesAtIntersectionOfTwoPaths()
		{
			// "H" and "V" cross at (5,0); the walk goes (1,1) -> (1,0) -> (5,0) -> (5,4) -> (6,4).
			var wayfinder = MakeWayfinder(new[] { MakePath("H", null, 0, 0, 10, 0), MakePath("V", null, 5, -5, 5, 5) });
			var from = new MapLocation(1, 1);
			var to = new MapLocation(6, 4);

			Route route = wayfinder.BestRoute(from, to, new DefaultCostComparer(RouteOptimizationMethod.Shortest));

			Assert.NotNull(route);
			Assert.Same(from, route.Points.First().Location);
			Assert.Same(to, route.Points.Last().Location);
			Assert.Contains(route.Points, p => p.Location.X == 5 && p.Location.Y == 0);
			Assert.Equal(10.0, route.Cost.Weight, 9);
			Assert.Equal(new[] { "H", "V" }, route.Points.Select(p => p.PathName).Distinct().ToArray());
		}

		[Fact]
		public void BestRoute_IsNullWhenNoEdgeJoinsTheTwoPoints()
		{
			// Two zones with no egress between them, and a floor with no paths at all.
			var wayfinder = MakeWayfinder(new[] { MakePath("A", "A", 0, 0, 10, 0), MakePath("B", "B", 0, 5, 10, 5) });
			var comparer = new DefaultCostComparer(RouteOptimizationMethod.Shortest);

			Assert.Null(wayfinder.BestRoute(new MapLocation(1, 1, 0, "A"), new MapLocation(2, 6, 0, "B"), comparer));
			Assert.Null(wayfinder.BestRoute(new MapLocation(1, 1, 0, "A"), new MapLocation(2, 1, 3, "A"), comparer));
		}

		// Zone A is a long U corridor; zone B is a short corridor reached through egresses d1 and d2.
		// Staying in A costs (42, 0, 0); the detour through B costs (18 + 2*sqrt(2), 0, 2).
		[Theory]
		[InlineData(RouteOptimizationMethod.MinimizeFloorsThenZonesThenDistance, 42.0, 0)]
		[InlineData(RouteOptimizationMethod.Shortest, 20.828427124746, 2)]
		public void BestRoute_FollowsTheOptimizationMethod(RouteOptimizationMethod method, double weight, int zones)
		{
			var paths = new[] { MakePath("U", "A", 0, 0, 0, 20, 10, 20, 10, 0), MakePath("S", "B", 0, 0, 10, 0) };
			var egresses = new[] { Egress("d1", 0, 1, "A"), Egress("d1", 1, 0, "B"), Egress("d2", 10, 1, "A"), Egress("d2", 9, 0, "B") };
			var wayfinder = MakeWayfinder(paths, egresses);

			Route route = wayfinder.BestRoute(new MapLocation(-1, 5, 0, "A"), new MapLocation(11, 5, 0, "A"), new DefaultCostComparer(method));

			Assert.NotNull(route);
			Assert.Equal(weight, route.Cost.Weight, 6);
			Assert.Equal(zones, route.Cost.ZoneMagnitude);
			Assert.Equal(zones > 0, route.Points.Any(p => p.Zone == "B"));
		}

		[Fact]
		public void SortRoutes_DropsNullsAndOrdersByCost()
		{
			var wayfinder = MakeWayfinder(new[] { MakePath("H", null, 0, 0, 10, 0) });
			var comparer = new DefaultCostComparer(RouteOptimizationMethod.Shortest);
			Route longer = wayfinder.BestRoute(new MapLocation(0, 1), new MapLocation(9, 1), comparer);
			Route shorter = wayfinder.BestRoute(new MapLocation(0, 1), new MapLocation(3, 1), comparer);

			Assert.Equal(new[] { shorter, longer }, wayfinder.SortRoutes(new[] { longer, null, shorter }, comparer));
		}

		[Fact]
		public void CostCalculator_CountsFloorsAndZonesAndSumsSteps()
		{
			ICostCalculator calc = DefaultCostCalculator.Instance;

			// A floor change adds the floors crossed and no distance.
			Cost stairs = calc.CostOf(new MapLocation(0, 0, 2, "X"), new MapLocation(3, 4, 5, "Y"));
			Assert.Equal((0.0, 3, 1), (stairs.Weight, stairs.FloorMagnitude, stairs.ZoneMagnitude));

			Cost walk = calc.CostOf(new[] { new MapLocation(0, 0), new MapLocation(3, 4), new MapLocation(3, 10) });
			Assert.Equal((11.0, 0, 0), (walk.Weight, walk.FloorMagnitude, walk.ZoneMagnitude));
			Assert.Same(Cost.Zero, calc.CostOf(new[] { new MapLocation(1, 1) }));
		}

		[Theory]
		// Floors dominate zones, zones dominate distance.
		[InlineData(RouteOptimizationMethod.MinimizeFloorsThenZonesThenDistance, 500, 0, 1, 10, 1, 0, -1)]
		[InlineData(RouteOptimizationMethod.MinimizeFloorsThenZonesThenDistance, 500, 1, 0, 10, 1, 1, -1)]
		[InlineData(RouteOptimizationMethod.MinimizeFloorsThenZonesThenDistance, 5, 1, 1, 10, 1, 1, -1)]
		// Shortest looks only at the distance.
		[InlineData(RouteOptimizationMethod.Shortest, 500, 0, 0, 10, 1, 1, 1)]
		public void CostComparer_RanksByMethod(RouteOptimizationMethod method, double w1, int f1, int z1, double w2, int f2, int z2, int expected)
		{
			var comparer = new DefaultCostComparer(method);

			Assert.Equal(expected, Math.Sign(comparer.Compare(new Cost(w1, f1, z1), new Cost(w2, f2, z2))));
			Assert.Equal(-expected, Math.Sign(comparer.Compare(new Cost(w2, f2, z2), new Cost(w1, f1, z1))));
		}

		[Fact]
		public void CostComparer_MaxValueSortsLast_AndUnknownMethodThrows()
		{
			var comparer = new DefaultCostComparer(RouteOptimizationMethod.Shortest);
			Assert.Equal(1, comparer.Compare(Cost.MaxValue, new Cost(double.MaxValue, int.MaxValue, int.MaxValue)));
			Assert.Equal(-1, comparer.Compare(Cost.Zero, Cost.MaxValue));
			Assert.Equal(0, comparer.Compare(Cost.MaxValue, Cost.MaxValue));

			var unknown = new DefaultCostComparer((RouteOptimizationMethod)99);
			Assert.Equal(1, unknown.Compare(Cost.MaxValue, Cost.Zero));
			Assert.Throws<ArgumentException>(() => unknown.Compare(Cost.Zero, Cost.Zero));
		}

		[Fact]
		public void Path_PointsAddedAfterFloorAndZoneTakeThem()
		{
			var path = new Path { FloorIndex = 2, Zone = "East" };
			path.AddPoint(new Base.PointD(0, 0));
			path.InsertPoint(0, new Base.PointD(1, 1));

			Assert.All(path.Locations, l => Assert.Equal((2, "East"), (l.FloorIndex, l.Zone)));
		}

		[Fact]
		public void Graph_RejectsMissingPathsOrCalculator()
		{
			Assert.Throws<ArgumentNullException>(() => new Graph(null, DefaultCostCalculator.Instance, null, null));
			Assert.Throws<ArgumentNullException>(() => new Graph(new Path[0], null, null, null));
			Assert.Throws<ArgumentNullException>(() => new Wayfinder(null));
		}
	}
}
