using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ContentManager.DataModel;
using ZalvaTro.Wayfinding;
using static Logging;

namespace ZalvaTro.Download.Wayfinding
{
	/// <summary>
	/// Describes all features across a route.
	/// </summary>
	public class RouteFeatureSet
	{
		public IEnumerable<RouteLegFeatureSet> Legs { get; }

		public Cost TotalCost { get; }

		public RouteFeatureSet(IEnumerable<RouteLegFeatureSet> legFeatureSets, Cost totalCost)
		{
			Legs = legFeatureSets;
			TotalCost = totalCost;
		}
	}

	/// <summary>
	/// Walks a route zone by zone, producing one leg per zone that has emitted points, plus a
	/// running cost. Its state is mutable, so a single builder should not run concurrently.
	/// </summary>
	public class RouteFeatureSetBuilder
	{
		#region Member Variables

		private readonly RoutePointEnumerator _enumerator;
		private readonly ICostCalculator _costCalculator;
		private readonly IPlayerContext _context;
		
		// Properties that change during an iteration
	
		private Cost _totalCost;
		private Cost _legCost = Cost.Zero;
		
		private RoutePoint _prevPoint;
		private RoutePointFeatureSet _prevPointFeatures;

		private RoutePoint _ingress;
		private RoutePoint _egress;

		private const string FeatureFieldFromPathName = "from";
		private const string FeatureFieldToPathName = "to";
		private const string FeatureFieldPathName = "path";
		private const string FeatureFieldLegWeightCostName = "legweightcost";
		private const string FeatureFieldTotWeightCostName = "weightcost";
		private const string FeatureFieldFloorCostName = "floorcost";
		private const string FeatureFieldZoneCostName = "zonecost";

		#endregion // Member Variables

		#region Constructor

		public RouteFeatureSetBuilder(RoutePointEnumerator enumerator, ICostCalculator costCalculator, IPlayerContext context)
		{
			_enumerator = enumerator ?? throw new ArgumentNullException(nameof(enumerator));
			_costCalculator = costCalculator;
			_context = context;
		}

		#endregion // Constructors

		#region Public Properties

		public RouteFeatureSetBuilderBehavior Behavior { get; set; }

		#endregion // Public Properties

		#region Public Methods

		public RouteFeatureSet CreateRouteFeatureSet()
		{
			// All iteration state is reset here, so the builder can be reused for another route.
			_legCost = Cost.Zero;
			_totalCost = Cost.Zero;
			_prevPoint = null;
			_prevPointFeatures = null;
			
			var legs = new List<RouteLegFeatureSet>();

			while (!_enumerator.IsComplete)
			{
				// The enumerator must be narrowed to the current zone before CurrentPoints is
				// read.
				_enumerator.RestrictToCurrentZone(); // be sure we're broken down to this level now, instead of enumerating directly into invalid state				
				var leg = CreateLegFeaturesForCurrentZone();

				// Only add the leg if we've encountered hits
				if (leg.Points.Any())
				{
					legs.Add(leg);
				}

				_enumerator.AdvanceNextZone();
			}

			return new RouteFeatureSet(legs, _totalCost);
		}

		#endregion // Public Methods

		#region Non-Public Methods
		
		/// <summary>
		/// Creates RoutePoint feature sets (one for each intersection) for an uninterrupted stream 
		/// of RoutePoints within the same zone on the same floor.
		/// </summary>
		private RouteLegFeatureSet CreateLegFeaturesForCurrentZone()
		{
			// The leg cost restarts for each zone, while _totalCost keeps accumulating.
			_legCost = Cost.Zero;

			var routePoints = _enumerator.CurrentPoints;
			
			ComputeIngressAndEgressForCurrentZone();
			// First() throws if a zone yields no points, so the enumerator must never produce an
			// empty zone.
			var firstPoint = routePoints.First();
			var location = firstPoint.Location;
			var leg = new RouteLegFeatureSet(location.FloorIndex, location.Zone);
			
			foreach (var routePoint in routePoints)
			{
				var isFirstPoint = routePoint == firstPoint;			
				// The order matters. Costs are updated before the features are written, so each
				// point records the cost up to and including itself. The previous point's "to"
				// field is also set before _prevPoint moves on.
				UpdateCosts(routePoint, isFirstPoint);
				ComputePrevPointIntersectionFeatures(routePoint);
				var currPointFeatures = MaybeCreateRoutePointFeatures(routePoint);

				if (currPointFeatures != null)
				{
					leg.AddPoint(currPointFeatures);
				}
				
				_prevPointFeatures = currPointFeatures;
				_prevPoint = routePoint;
			}
			
			return leg;
		}

		/// <summary>
		/// All RoutePoints are within the same routing zone, so when the floor is broken down into
		/// routing zones, and this frame instance only considers RoutePoints within the same routing
		/// zone, the determination of ingress and egress only depenend on the first and last elements
		/// of the zone's respective RoutePoints collection.
		/// </summary>
		private void ComputeIngressAndEgressForCurrentZone()
		{
			var routePoints = _enumerator.CurrentPoints;
			// The first zone of a route has no ingress and the last has no egress. Their first and
			// last points are treated as ordinary path points.
			_ingress = _enumerator.HasPrevPoints ? routePoints.First() : null;
			_egress = _enumerator.HasMorePoints ? routePoints.Last() : null;
		}

		/// <summary>
		/// Updates the cost at each leg, and summing the entire cost across all legs.
		/// </summary>
		private void UpdateCosts(RoutePoint currPoint, bool isFirst)
		{
			// The route's very first point has no predecessor, so it adds no cost.
			if (_prevPoint == null)
			{
				return;
			}

			var partialCost = _costCalculator.CostOf(_prevPoint.Location, currPoint.Location);

			if (isFirst)
			{
				// We shouldn't add the first weight, we should just set it to zero.
				
				partialCost = new Cost(0, partialCost.FloorMagnitude, partialCost.ZoneMagnitude);

			}
			
			_legCost += partialCost;
			_totalCost += partialCost;
		}

		/// <summary>
		/// Sets up the final "to" attribute payload for the leg that is complete. This needs
		/// to occur after the fact because we don't know the "to" value during RoutePointFeatureSet
		/// initialization.
		/// </summary>
		private void ComputePrevPointIntersectionFeatures(RoutePoint currPoint)
		{
			if (_prevPointFeatures == null)
			{
				return;
			}

			var prevRoutePoint = _prevPointFeatures.Point;
			
			// Only vertex points get from/to and intersection breadcrumbs. The values are filled
			// in once the following point is known.
			if (!prevRoutePoint.IsVertex)
			{
				return;
			}

			_prevPointFeatures.SetFieldValue(FeatureFieldFromPathName, prevRoutePoint.PathName);
			_prevPointFeatures.SetFieldValue(FeatureFieldToPathName, currPoint.PathName);

			if (prevRoutePoint.Breadcrumbs == null)
			{
				return;
			}

			foreach (var breadcrumb in prevRoutePoint.Breadcrumbs)
			{
				var value = breadcrumb.IntersectionValue(prevRoutePoint, currPoint);
				if (value != null)
				{
					_prevPointFeatures.SetBreadcrumbValue(breadcrumb.Name, value);
				}
			}
		}

		private RoutePointFeatureSet MaybeCreateRoutePointFeatures(RoutePoint routePoint)
		{
			if (!ShouldCreateRoutePointFeatures(routePoint))
			{
				return null;
			}
			
			var routePointFeatures = new RoutePointFeatureSet(routePoint, _context);
			WriteStockFieldValues(routePointFeatures, routePoint);
			WriteBreadcrumbs(routePointFeatures, routePoint);
			return routePointFeatures;
		}

		private bool ShouldCreateRoutePointFeatures(RoutePoint routePoint)
		{
			// AllRoutePoints emits every point. Otherwise only waymarks, and an egress that
			// carries an egress message, are emitted.
			if (Behavior == RouteFeatureSetBuilderBehavior.AllRoutePoints)
			{
				return true;
			}

			if (IsEgress(routePoint))
			{
				return HasEgressValue(routePoint);
			}

			// Just `Location.HasVariables` identifies a waymark point, Intersection identifies intersections,
			// so we're only interested in waymarks. RoutePoint flattens all points into a common data structure.
			
			return routePoint.Location.HasVariables;
		}

		private bool IsIngress(RoutePoint point)
		{
			return _ingress != null && point == _ingress;
		}

		private bool IsEgress(RoutePoint point)
		{
			return _egress != null && point == _egress;
		}

		/// <summary>
		/// The egress point may not have a destination message attached to it.
		/// </summary>
		private bool HasEgressValue(RoutePoint point)
		{
			// A null Breadcrumbs list means no egress message, as in WriteBreadcrumbs.
			return point.Breadcrumbs != null && point.Breadcrumbs.Any(bc => !string.IsNullOrEmpty(bc.EgressValue));
		}

		private void WriteStockFieldValues(RoutePointFeatureSet featureSet, RoutePoint routePoint)
		{
			featureSet.SetFieldValue(FeatureFieldPathName, routePoint.PathName);
			// Leg and total weights are stored as strings formatted with the current culture.
			featureSet.SetFieldValue(FeatureFieldLegWeightCostName, _legCost.Weight.ToString());
			featureSet.SetFieldValue(FeatureFieldTotWeightCostName, _totalCost.Weight.ToString());
			featureSet.SetFieldValue(FeatureFieldFloorCostName, _totalCost.FloorMagnitude.ToString());
			featureSet.SetFieldValue(FeatureFieldZoneCostName, _totalCost.ZoneMagnitude.ToString());
		}

		private void WriteBreadcrumbs(RoutePointFeatureSet featureSet, RoutePoint routePoint)
		{
			if (routePoint.Breadcrumbs == null)
			{
				return;
			}

			foreach (var breadcrumb in routePoint.Breadcrumbs)
			{
				WriteBreadcrumb(featureSet, breadcrumb, routePoint);
			}
		}

		/// <summary>
		/// This is the actual breadcrumb construction point. Each breadcrumb has the potential to be
		/// represented by each RoutePoint in a distinct way.
		/// </summary>
		private void WriteBreadcrumb(RoutePointFeatureSet featureSet, Breadcrumb breadcrumb, RoutePoint routePoint)
		{
			// Egress takes precedence over ingress. A null egress or ingress value leaves that
			// breadcrumb unset for the point; it does not fall back to PathValue.
			if (IsEgress(routePoint))
			{
				var egressValue = breadcrumb.EgressValue;
				if (egressValue != null)
				{
					featureSet.SetBreadcrumbValue(breadcrumb.Name, egressValue);
					return;
				}
			}
			else if (IsIngress(routePoint))
			{
				var ingressValue = breadcrumb.IngressValue;
				if (ingressValue != null)
				{
					featureSet.SetBreadcrumbValue(breadcrumb.Name, ingressValue);
					return;
				}
			}
			else
			{
				var value = breadcrumb.PathValue(routePoint);
				if (value != null)
				{
					featureSet.SetBreadcrumbValue(breadcrumb.Name, value);
				}
			}
		}

		#endregion // Non-Public Methods
	}

	/// <summary>
	/// Describes the intent to visit an individual floor.
	/// </summary>
	public class RouteLegFeatureSet
	{
		private readonly List<RoutePointFeatureSet> _points = new List<RoutePointFeatureSet>();

		public RouteLegFeatureSet(int floor, string zone)
		{
			Floor = floor;
			Zone = zone;
		}
		
		public int Floor { get; }

		public string Zone { get; }

		public IEnumerable<RoutePointFeatureSet> Points => _points;

		public void AddPoint(RoutePointFeatureSet point) => _points.Add(point);
	}

	public class RouteFeatureSetBuilderPointEventArgs : EventArgs
	{
		public RouteLegFeatureSet LegFeatures { get; }

		public RoutePointFeatureSet PointFeatures { get; }

		public RouteFeatureSetBuilderPointEventArgs(RouteLegFeatureSet legFeatures, RoutePointFeatureSet pointFeatures)
		{
			LegFeatures = legFeatures;
			PointFeatures = pointFeatures;
		}
	}
	
	/// <summary>
	/// Describes the intent to visit a particular destination.
	/// </summary>
	public class RoutePointFeatureSet
	{		
		public RoutePointFeatureSet(RoutePoint point, IPlayerContext context)
		{
			Point = point ?? throw new ArgumentNullException(nameof(point));
			
			Container = new LiveDataContainer
			{
				Context = context,
				Event = new Event()
			};
		}
		
		public bool HasBreadcrumbs { get; private set; }

		public RoutePoint Point { get; }

		public LiveDataContainer Container { get; }

		public void SetBreadcrumbValue(string name, string markup)
		{
			// The markup is evaluated against this point's own container. Fields set earlier, such
			// as path and costs, are therefore visible to it.
			var markupValue = new Evaluator().Value(markup, Container);
			SetFieldValue(name, markupValue);
			HasBreadcrumbs = true;
		}

		public void SetFieldValue(string name, string value)
		{
			Container.Event.SetValue(name, value);
		}

		public IEnumerable<string> FieldNames => Container.Event.FieldNames;
		
		public string ValueI18n(string name) => EventUtil.ValueI18n(Container.Event, name, Container.Context);
	}
}
