using System;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Base;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Details of an event arriving at a breadcrumb along a <see cref="RouteLegSection"/>.
	/// </summary>
	internal class RouteLegSectionPointEvent
	{
		public RoutePointFeatureSet FeatureSet { get; }
		public int Index { get; }
		public bool IsArriving { get; }
		public bool IsDeparting { get; }

		/// <summary>
		/// Get whether fly-a-long animation should pause at this breadcrumb.
		/// </summary>
		/// <value>True if animation will pause (until unpaused in code) when it reaches breadcrumb.</value>
		public bool PausesRoute { get; }

		private RouteLegSectionPointEvent(RoutePointFeatureSet featureSet, int index, bool isArriving,
			bool isDeparting, bool pausesRoute)
		{
			FeatureSet = featureSet;
			Index = index;
			IsArriving = isArriving;
			IsDeparting = isDeparting;
			PausesRoute = pausesRoute;
		}

		/// <summary>
		/// Create a breadcrumb event with <see cref="PausesRoute"/> set to False and
		/// <see cref="IsArriving"/> and <see cref="IsDeparting"/> both set to True.
		/// </summary>
		/// <param name="featureSet">Breadcrumb WFS with calculated X, Y.</param>
		/// <param name="index">Index of breadcrumb, if this was applied to an animation.
		/// Does not apply to section endpoints.</param>
		/// <returns>Immutable instance.</returns>
		public static RouteLegSectionPointEvent CreateInstantaneous(RoutePointFeatureSet featureSet, int index)
		{
			// Both flags true: the line passes the point without stopping.
			return new RouteLegSectionPointEvent(featureSet, index, true, true, false);
		}

		/// <summary>
		/// Create a breadcrumb event with <see cref="PausesRoute"/> set to False and
		/// <see cref="IsArriving"/> set to True, <see cref="IsDeparting"/> set to false.
		/// </summary>
		/// <param name="featureSet">Breadcrumb WFS with calculated X, Y.</param>
		/// <param name="index">Index of breadcrumb, if this was applied to an animation.
		/// Does not apply to section endpoints.</param>
		/// <returns>Immutable instance.</returns>
		public static RouteLegSectionPointEvent CreateArriving(RoutePointFeatureSet featureSet, int index)
		{
			return new RouteLegSectionPointEvent(featureSet, index, true, false, false);
		}

		/// <summary>
		/// Create a breadcrumb event with <see cref="PausesRoute"/> set to False and
		/// <see cref="IsArriving"/> set to False, <see cref="IsDeparting"/> set to true.
		/// </summary>
		/// <param name="featureSet">Breadcrumb WFS with calculated X, Y.</param>
		/// <param name="index">Index of breadcrumb, if this was applied to an animation.
		/// Does not apply to section endpoints.</param>
		/// <returns>Immutable instance.</returns>
		public static RouteLegSectionPointEvent CreateDeparting(RoutePointFeatureSet featureSet, int index)
		{
			return new RouteLegSectionPointEvent(featureSet, index, false, true, false);
		}

		/// <summary>
		/// Create a breadcrumb event with <see cref="PausesRoute"/> set to True and
		/// <see cref="IsArriving"/> set to True, <see cref="IsDeparting"/> set to false.
		/// </summary>
		/// <param name="featureSet">Breadcrumb WFS with calculated X, Y.</param>
		/// <param name="index">Index of breadcrumb, if this was applied to an animation.
		/// Does not apply to section endpoints.</param>
		/// <returns>Immutable instance.</returns>
		public static RouteLegSectionPointEvent CreatePaused(RoutePointFeatureSet featureSet, int index)
		{
			// Arriving but not departing. The departing event is created later, on Resume.
			return new RouteLegSectionPointEvent(featureSet, index, true, false, true);
		}

		public override int GetHashCode()
		{
			// The feature set is left out of hashing, so the hash stays consistent with Equals.
			return HashHelper.GetHashCode(Index, IsArriving, IsDeparting, PausesRoute);
		}

		public override bool Equals(object obj)
		{
			var pointObj = obj as RouteLegSectionPointEvent;
			
			// Equality ignores FeatureSet. Two events with the same index and flags are equal even
			// for different points.
			return pointObj != null && Index == pointObj.Index && IsArriving == pointObj.IsArriving &&
				IsDeparting == pointObj.IsDeparting && PausesRoute == pointObj.PausesRoute;
		}
	}
}
