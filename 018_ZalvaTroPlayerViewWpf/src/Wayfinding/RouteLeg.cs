/*
 * Draws one leg of a wayfinding route as a series of sections plus an arrowhead, reveals the
 * sections one at a time while a leg animation runs, and reports breadcrumb points to listeners.
 * The constructor builds the section list and points the arrowhead at the last section, because
 * the reveal limit starts at int.MaxValue. StartAnimation creates a RouteLegAnimation. Each of its
 * section-started events moves the reveal limit forward and retargets the arrowhead, and its
 * Completed event detaches it and raises AnimationCompleted. Sections call
 * RaiseBreadcrumbOccurred, which works out the breadcrumb's index, the total count and the time to
 * the next breadcrumb, stopping at the animation's end breadcrumb.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Media;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.UtilWpf;
using Signage.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class RouteLeg
    {
        public RouteLeg(IEnumerable<RouteLegFeatureSet> featureSets, RouteContainer container)
        {
            if (featureSets == null) throw new ArgumentNullException("featureSets");
            // An empty sequence is rejected, so a leg always has at least one feature set.
            if (!featureSets.Any()) throw new ArgumentException("Feature sets must contain at least one element.", "featureSets");

            // The sequence is copied into an array, so later changes to the caller's sequence do
            // not reach this leg.
            FeatureSets = featureSets.ToArray();
            Container = container;

            _arrowhead = new RouteArrowhead(container);
            _sections = new RouteLegSectionList(this);

            // _toSectionIndex is still int.MaxValue here, so the arrowhead goes to the last
            // section and a leg that is not animating is drawn in full.
            HandleToSectionIndexChanged();
        }


        public RouteLegFeatureSet[] FeatureSets { get; }
        public RouteContainer Container { get; }

        #region SECTION VISIBILITY
        /// <summary>
        /// Highest section index to draw. int.MaxValue means every section. Each time a section
        /// animation starts, it is set to the animation's current section.
        /// </summary>
        private int _toSectionIndex = int.MaxValue;
        #endregion

        #region LENGTH
        public double Length
        {
            get
            {
                // Sum of the section lengths, each measured in device coordinates.
                return _sections.Sum(x => x.Length);
            }
        }
        #endregion

        #region RENDERING
        public void Render(DrawingContext dc)
        {
            foreach (var section in VisibleSections)
                section.Render(dc);

            // The arrowhead is drawn after the sections so it sits on top of them.
            _arrowhead.Render(dc);
        }

        private IEnumerable<RouteLegSection> VisibleSections
        {
            get
            {
                // Min is taken before adding 1, so int.MaxValue cannot overflow. With 4 sections
                // and _toSectionIndex 1, count is min(1,3)+1 = 2. With int.MaxValue, count is 3+1
                // = 4. With no sections, count is 0.
                var count = Math.Min(_toSectionIndex, _sections.Count() - 1) + 1;
                return _sections.Take(count);
            }
        }
        #endregion

        #region CONTAINER
        internal System.Windows.Point DeviceLocation(RoutePointFeatureSet routePoint)
        {
            return Container.ActualToDevice(routePoint);
        }

        internal void InvalidateContainer()
        {
            Container.InvalidateVisual();
        }
        #endregion

        #region ARROWHEAD
        private void UseArrowheadFromSection(RouteLegSection section)
        {
            _arrowhead.Section = section;
        }
        #endregion

        #region ANIMATION
        private bool IsAnimating
        {
            get { return _animation != null; }
        }

        public void StartAnimation(RouteAnimationTiming timing, TimeSpan breadcrumbDelay, RoutePointFeatureSet endBreadcrumb)
        {
            // A second start is refused and logged, so only one leg animation is attached at a
            // time.
            if (IsAnimating)
            {
                Logging.Logger.Error("RouteLeg.StartAnimation: already animating.");
                return;
            }

            // The handlers are attached before Start because Start raises SectionAnimationStarted
            // for section 0 synchronously. Attaching them later would miss that event and leave
            // every section visible.
            _animation = new RouteLegAnimation(_sections, timing, breadcrumbDelay, endBreadcrumb);
            _animation.Completed += AnimationManager_Completed;
            _animation.SectionAnimationStarted += AnimationManager_SectionAnimationStarted;
            _animation.Start();
        }

        public void PauseAnimation()
        {
            // The field is read once, so the null check and the call use the same instance.
            var animation = _animation;
            if (animation == null)
            {
                Logging.Logger.Warn("RouteLeg.PauseAnimation: not animating. Ignoring request.");
                return;
            }

            animation.Pause();
        }

        public void ResumeAnimation()
        {
            var animation = _animation;
            if (animation == null)
            {
                Logging.Logger.Warn("RouteLeg.ResumeAnimation: not animating. Ignoring request.");
                return;
            }

            animation.Resume();
        }

        private void AnimationManager_Completed(object sender, EventArgs e)
        {
            // Events from an animation that is no longer current are ignored.
            if (sender == _animation)
            {
                // The animation is detached before AnimationCompleted is raised, so a listener can
                // start a new animation without hitting the already-animating guard.
                RemoveAnimationManager();
                OnAnimationCompleted(e);
            }
        }

        private void AnimationManager_SectionAnimationStarted(object sender, EventArgs e)
        {
            if (sender == _animation)
            {
                // The reveal limit follows the section the animation has just started.
                _toSectionIndex = _animation.CurrentSectionIndex;
                HandleToSectionIndexChanged();
            }
        }

        private void HandleToSectionIndexChanged()
        {
            int toSectionIndex = Math.Min(_toSectionIndex, _sections.Count() - 1);
            // Indexes past the end, including int.MaxValue, give the last section; negative ones leave the arrowhead without a section.
            RouteLegSection newArrowheadSection = (0 <= toSectionIndex && toSectionIndex < _sections.Count())
                                                  ? _sections.ElementAt(toSectionIndex)
                                                  : null;
            UseArrowheadFromSection(newArrowheadSection);
            // A redraw is requested so that the newly visible section and the moved arrowhead
            // appear.
            InvalidateContainer();
        }

        internal void RaiseBreadcrumbOccurred(RouteLegSectionPointEvent pointEvent, RouteLegSectionAnimation animation)
        {
            var breadcrumb = pointEvent.FeatureSet;
            // The breadcrumb index is null when the point is not among this leg's breadcrumbs. The
            // time to the next breadcrumb is null unless the point is being departed.
            OnRouteEventOccurred(RouteEventArgs.CreateBreadcrumb(breadcrumb, AllBreadcrumbs.Count(), IndexOfBreadcrumb(breadcrumb), pointEvent.IsArriving, pointEvent.IsDeparting, TimeToNextBreadcrumb(pointEvent, animation)));
        }

        private TimeSpan? TimeToNextBreadcrumb(RouteLegSectionPointEvent pointEvent, RouteLegSectionAnimation animation)
        {
            TimeSpan? timespan = null;
            // The time is only computed for departures, because it measures the wait from leaving
            // this breadcrumb to reaching the next.
            if (pointEvent.IsDeparting)
            {
                var breadcrumb = pointEvent.FeatureSet;
                var nextBreadcrumb = NextBreadcrumb(breadcrumb, animation.Section);
                if (nextBreadcrumb != null)
                    timespan = animation.TimeToBreadcrumb(breadcrumb, nextBreadcrumb);
            }

            return timespan;
        }

        /// <summary>
        /// The next breadcrumb is looked for first in the rest of the given section and then as the
        /// first breadcrumb of each later section. The search stops at the animation's end section
        /// and point. For example, with the end at point 3 of section 2, a next breadcrumb at index
        /// 4 of section 2 gives null.
        /// </summary>
        private RoutePointFeatureSet NextBreadcrumb(RoutePointFeatureSet breadcrumb, RouteLegSection section)
        {
            int sectionIndex = _sections.IndexOf(section);
            if (sectionIndex < 0)
            {
                Logging.Logger.Error("RouteLeg.NextBreadcrumb: given section wasn't found in this leg's sections.");
                return null;
            }

            int sectionBreadcrumbIndex = section.IndexOfPoint(breadcrumb);
            if (sectionBreadcrumbIndex < 0)
            {
                Logging.Logger.Error("RouteLeg.NextBreadcrumb: given point wasn't found in given section.");
                return null;
            }

            int endSectionIndex, endPointIndex;
            GetEndBreadcrumbIndeces(out endSectionIndex, out endPointIndex);
            // The end indexes are -1 when no animation is running, and a non-positive end section
            // index puts no limit on the search.
            if (endSectionIndex > 0 && sectionIndex > endSectionIndex)
                return null;

            // try remaining breadcrumbs in this section
            int nextBreadcrumbIndex = IndexOfBreadcrumbAfter(sectionBreadcrumbIndex, section);
            if (nextBreadcrumbIndex >= 0)
            {
                // Inside the end section, a breadcrumb past the end point is never reached, so
                // none follows.
                if (sectionIndex == endSectionIndex && endPointIndex > 0)
                {
                    if (nextBreadcrumbIndex > endPointIndex)
                        return null;
                }

                return section.PointAt(nextBreadcrumbIndex);
            }

            // look for first breadcrumb in other sections
            for (int i = sectionIndex + 1; i < _sections.Count(); i++)
            {
                // Sections beyond the end section are not animated, so the search stops there.
                if (endSectionIndex > 0 && i > endSectionIndex)
                    break;

                var nextSection = _sections.ElementAt(i);
                nextBreadcrumbIndex = IndexOfFirstBreadcrumb(nextSection);
                if (nextBreadcrumbIndex >= 0)
                {
                    if (i == endSectionIndex && endPointIndex > 0)
                    {
                        if (nextBreadcrumbIndex > endPointIndex)
                            return null;
                    }

                    return nextSection.PointAt(nextBreadcrumbIndex);
                }
            }

            return null;
        }

        private int IndexOfBreadcrumbAfter(int pointIndex, RouteLegSection section)
        {
            // The search starts just after the given point, and j keeps the absolute index because
            // Skip drops the earlier points. For pointIndex 2, the first index tested is 3.
            int indexOfHit = 1 + pointIndex;
            int j = indexOfHit;
            foreach (RoutePointFeatureSet p in section.AllPoints.Skip(indexOfHit))
            {
                if (section.ShouldDrawPathPoint(p))
                    return j;
                j++;
            }

            return -1;
        }

        private int IndexOfFirstBreadcrumb(RouteLegSection section)
        {
            int j = 0;
            foreach (RoutePointFeatureSet p in section.AllPoints)
            {
                if (section.ShouldDrawPathPoint(p))
                    return j;
                j++;
            }

            return -1;
        }

        private void GetEndBreadcrumbIndeces(out int endSectionIndex, out int endPointIndex)
        {
            var animation = _animation;
            if (animation == null)
            {
                // Without an animation there is no end breadcrumb, and -1 marks both indexes as
                // unset.
                endSectionIndex = endPointIndex = -1;
                return;
            }

            endSectionIndex = animation.EndSectionIndex;
            endPointIndex = animation.EndPointIndex;
        }

        private int? IndexOfBreadcrumb(RoutePointFeatureSet breadcrumb)
        {
            // The position is counted over the whole leg's breadcrumbs, matched by reference, not
            // only the visible ones.
            int j = 0;
            foreach (RoutePointFeatureSet p in AllBreadcrumbs)
            {
                if (ReferenceEquals(p, breadcrumb))
                    return j;
                j++;
            }

            return default(int?);
        }

        public RoutePointFeatureSet BreadcrumbByIndex(int index)
        {
            // The breadcrumbs are materialized once so the count and the indexing see the same
            // list.
            var breadcrumbs = AllBreadcrumbs.ToList();
            if (breadcrumbs.Count == 0)
                return null;

            // A negative index counts from the end and is clamped to the first breadcrumb, and a
            // large index is clamped to the last. With 5 breadcrumbs: -1 gives index 4, -7 gives
            // -2 and then 0, and 9 gives 4.
            if (index < 0)
            {
                index += breadcrumbs.Count;
                if (index < 0)
                    index = 0;
            }
            else
            {
                if (index >= breadcrumbs.Count)
                    index = breadcrumbs.Count - 1;
            }

            return breadcrumbs[index];
        }

        public event EventHandler<RouteEventArgs> RouteEventOccurred;

        protected virtual void OnRouteEventOccurred(RouteEventArgs e)
        {
            RouteEventOccurred?.Invoke(this, e);
        }
        #endregion

        #region BREADCRUMB HIT TESTING
        public BreadcrumbHitTestInfo HitTestBreadcrumb(System.Windows.Point hitTestPosition)
        {
            // Without a path-point appearance no markers are drawn, so nothing can be hit.
            if (Container.PathPointAppearance == null)
                return null;

            foreach (var breadcrumb in VisibleBreadcrumbs)
            {
                // The breadcrumb's device location is converted to content coordinates so it can
                // be compared with hitTestPosition against the same point appearance used for
                // drawing.
                var renderPosition = Container.DeviceToContent(DeviceLocation(breadcrumb));
                if (PointRenderer.IsPositionWithinPoint(hitTestPosition, renderPosition, Container.PathPointAppearance))
                {
                    // The first visible breadcrumb that contains the position wins. Its reported
                    // index counts over all breadcrumbs of the leg.
                    return new BreadcrumbHitTestInfo(breadcrumb)
                    {
                        BreadcrumbIndex = IndexOfBreadcrumb(breadcrumb)
                    };
                }
            }

            return null;
        }

        private IEnumerable<RoutePointFeatureSet> VisibleBreadcrumbs
        {
            get
            {
                // Only points shown in revealed sections, up to each section's EndIndex, that pass
                // the section's breadcrumb filter.
                return VisibleSections.SelectMany(section => section.VisiblePoints.Where(p => section.ShouldDrawPathPoint(p)));
            }
        }

        private IEnumerable<RoutePointFeatureSet> AllBreadcrumbs
        {
            get
            {
                // Every breadcrumb of every section, whether revealed or not.
                return _sections.SelectMany(section => section.AllPoints.Where(p => section.ShouldDrawPathPoint(p)));
            }
        }
        #endregion

        #region MANAGING ANIMATION
        public event EventHandler AnimationCompleted;

        protected virtual void OnAnimationCompleted(EventArgs e)
        {
            AnimationCompleted?.Invoke(this, e);
        }

        public void StopAnimation()
        {
            // The animation is detached before it is stopped, so a stop never raises
            // AnimationCompleted from this leg.
            var animation = RemoveAnimationManager();
            if (animation != null)
                animation.Stop();
        }

        private RouteLegAnimation RemoveAnimationManager()
        {
            // The field is cleared and both handlers are removed. The previous animation is
            // returned, or null if there was none.
            var animation = _animation;
            _animation = null;

            if (animation != null)
            {
                animation.Completed -= AnimationManager_Completed;
                animation.SectionAnimationStarted -= AnimationManager_SectionAnimationStarted;
            }
            return animation;
        }
        #endregion

        #region PRIVATE
        private readonly RouteArrowhead _arrowhead;
        private readonly RouteLegSectionList _sections;
        /// <summary>
        /// Null whenever no leg animation is attached. IsAnimating and the pause, resume and
        /// breadcrumb logic all depend on this.
        /// </summary>
        private RouteLegAnimation _animation;
        #endregion
    }
}
