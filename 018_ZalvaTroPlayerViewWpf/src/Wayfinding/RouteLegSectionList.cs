using System;
using System.Collections;
using System.Collections.Generic;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Download.Wayfinding;
using System.Linq;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// One or more path sections and zero or more egress sections which make up a route leg.
	/// </summary>
	internal class RouteLegSectionList : IEnumerable<RouteLegSection>
	{
		public IEnumerable<RouteLegSection> Paths
		{
			get
			{
				return _paths;
			}
		}

		public IEnumerable<RouteLegSection> Egresses
		{
			get
			{
				return _egresses;
			}
		}

		private readonly List<RouteLegSection> _paths = new List<RouteLegSection>();
		private readonly List<RouteLegSection> _egresses = new List<RouteLegSection>();
		private readonly List<RouteLegSection> _allSections = new List<RouteLegSection>();

		/// <summary>
		/// Create flyable line sections for each path between first and final nodes.
		/// </summary>
		/// <param name="leg">Leg providing geometry, pen, path/visited sections.</param>
		public RouteLegSectionList(RouteLeg leg)
		{
			// First() throws when the leg has no feature sets, so a leg needs at least one.
			var previousFeatureSet = leg.FeatureSets.First();
			AddPathSection(previousFeatureSet, leg);

			foreach (var currentFeatureSet in leg.FeatureSets.Skip(1))
			{
				// The pattern is path, egress, path, egress and so on. n feature sets give n paths
				// and n−1 egresses.
				AddEgressAndPathSections(previousFeatureSet, currentFeatureSet, leg);
				previousFeatureSet = currentFeatureSet;
			}
		}

		public int IndexOf(RouteLegSection section)
		{
			return _allSections.IndexOf(section);
		}

		public bool IsPathSection(RouteLegSection section)
		{
			return _paths.Contains(section);
		}

		public bool IsEgressSection(RouteLegSection section)
		{
			return _egresses.Contains(section);
		}

		#region private methods

		private void AddPathSection(RouteLegFeatureSet featureSet, RouteLeg leg)
		{
			// Path sections take every point of the feature set and raise breadcrumb events so
			// they can pause.
			var section = new RouteLegSection(leg, featureSet.Points, leg.Container.PathColor, leg.Container.PathPen)
			{
				WantBreadcrumbEvents = true
			};

			_paths.Add(section);
			_allSections.Add(section);
		}

		private void AddEgressAndPathSections(RouteLegFeatureSet fromFeatureSet, RouteLegFeatureSet toFeatureSet, RouteLeg leg)
		{
			// When representing an egress section, generate points from only the first
			// and last point of each feature set (the departing breadcrumb and incoming
			// one or final node).
			var pairedPoints = new[] { fromFeatureSet.Points.Last(), toFeatureSet.Points.First() };

			// An egress section wants no breadcrumb events, so none of its points pause.
			var section = new RouteLegSection(leg, pairedPoints, leg.Container.EgressColor, leg.Container.EgressPen)
			{
				WantBreadcrumbEvents = false
			};

			_egresses.Add(section);
			_allSections.Add(section);
			// The egress is added before the next path, so _allSections keeps drawing order for
			// IndexOf and enumeration.
			AddPathSection(toFeatureSet, leg);
		}
		#endregion

		#region IEnumerable
		public IEnumerator<RouteLegSection> GetEnumerator()
		{
			return _allSections.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}
