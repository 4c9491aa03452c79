/*
 * Plays a leg's sections one after another. Start animates section 0, and each section's
 * AnimationCompleted advances CurrentSectionIndex and starts the next section. This continues
 * until the last section, or the section holding the end breadcrumb, is done, and then Completed
 * is raised. Unless the timing is fixed-speed, each section receives a share of the total duration
 * in proportion to its length. The end breadcrumb is resolved once, in the constructor, to a
 * section index and a point index, and the point index is passed only to the end section. Pause,
 * Resume and Stop are forwarded to the section at CurrentSectionIndex.
 */
using System;
using System.Linq;

using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Download.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class RouteLegAnimation
    {
        /// <summary>
        /// Both are -1 when no end breadcrumb was given or it was not found in any section.
        /// </summary>
        public int EndSectionIndex { get; }
        public int EndPointIndex { get; }

        public RouteLegAnimation(RouteLegSectionList sections, RouteAnimationTiming timing, TimeSpan breadcrumbPauseDuration, RoutePointFeatureSet endBreadcrumb)
        {
            _sections = sections;
            _timing = timing;
            _breadcrumbDelay = breadcrumbPauseDuration;

            if (endBreadcrumb == null)
                EndSectionIndex = EndPointIndex = -1;
            else
                (EndSectionIndex, EndPointIndex) = ComputeEndBreadcrumbIndeces(endBreadcrumb);
        }

        private Tuple<int, int> ComputeEndBreadcrumbIndeces(RoutePointFeatureSet endBreadcrumb)
        {
            // The first section containing the breadcrumb by reference wins, which matters when a
            // point is shared by two adjacent sections.
            foreach (RouteLegSection section in _sections.Paths)
            {
                int pointIndex = section.IndexOfPoint(endBreadcrumb);
                if (pointIndex >= 0)
                    return Tuple.Create(_sections.IndexOf(section), pointIndex);
            }

            Logging.Logger.Error("RouteLegAnimationManager.ComputeEndBreadcrumbIndeces: failed to match breadcrumb.");
            return Tuple.Create(-1, -1);
        }

        private bool HasEndSectionIndex
        {
            get { return EndSectionIndex >= 0; }
        }

        public void Start()
        {
            // Only a stopped animation can start, so once it has completed it cannot be restarted.
            if (_state != (RouteLegAnimationState.Stopped))
            {
                Logging.Logger.Error("RouteLegAnimation.Start: cannot start, _state = " + _state);
                return;
            }

            CurrentSectionIndex = 0;
            AnimateCurrentSection();
        }

        private void AnimateCurrentSection()
        {
            _state = RouteLegAnimationState.Running;
            var section = _sections.ElementAt(CurrentSectionIndex);
            // The event is raised before the section starts, so the leg reveals the section and
            // moves its arrowhead first.
            OnSectionAnimationStarted(EventArgs.Empty);
            section.AnimationCompleted += Section_AnimationCompleted;
            // Only the end section gets an end point index. -1 lets a section run to its last
            // point.
            int endPointIndex = (HasEndSectionIndex && CurrentSectionIndex == EndSectionIndex) ? EndPointIndex : -1;
            section.StartAnimation(SectionAnimationTiming(section), _breadcrumbDelay, endPointIndex);
        }

        private RouteAnimationTiming SectionAnimationTiming(RouteLegSection section)
        {
            if (_timing.Basis == RouteAnimationTimingBasis.FixedSpeed)
                return _timing;

            // The duration is split by length. For example, a 30-unit section in a 120-unit leg
            // with an 8 s duration gets 2 s.
            double sectionFactor = section.Length / LegLength;
            return new RouteAnimationTiming(ContentManager.Util.TimeUtil.TimeSpanMultiply(_timing.Duration, sectionFactor));
        }

        public int CurrentSectionIndex { get; private set; } = -1;

        public event EventHandler SectionAnimationStarted;

        protected virtual void OnSectionAnimationStarted(EventArgs e)
        {
            SectionAnimationStarted?.Invoke(this, e);
        }

        private double LegLength
        {
            get { return _sections.Sum(x => x.Length); }
        }

        private void Section_AnimationCompleted(object sender, EventArgs e)
        {
            var section = (RouteLegSection)sender;
            UnhookAnimationHandler(section);

            // CurrentSectionIndex is -1 after a stop or a completion, so a late completion is
            // ignored.
            if (CurrentSectionIndex < 0) return;

            CurrentSectionIndex++;
            // For example, with 5 sections and EndSectionIndex 2, finishing section 2 makes the
            // index 3, which is greater than 2, so the leg completes. Without an end, the leg
            // completes after index 4.
            if ((HasEndSectionIndex && CurrentSectionIndex > EndSectionIndex) || CurrentSectionIndex >= _sections.Count())
            {
                _state = RouteLegAnimationState.Completed;
                // The index is reset to -1, so Pause, Resume and Stop find no section to forward
                // to.
                CurrentSectionIndex = -1;
                OnCompleted(e);
                return;
            }

            AnimateCurrentSection();
        }

        public event EventHandler Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        private void UnhookAnimationHandler(RouteLegSection section)
        {
            section.AnimationCompleted -= Section_AnimationCompleted;
        }

        public void Pause()
        {
            int p = CurrentSectionIndex;
            if (0 <= p && p < _sections.Count())
                _sections.ElementAt(p).PauseAnimation();
        }

        public void Resume()
        {
            int p = CurrentSectionIndex;
            if (0 <= p && p < _sections.Count())
                _sections.ElementAt(p).ResumeAnimation();
        }

        public void Stop()
        {
            if (_state == RouteLegAnimationState.Running || _state == RouteLegAnimationState.Paused)
            {
                _state = RouteLegAnimationState.Stopped;


                int j = CurrentSectionIndex;
                // The index is cleared and the handler is removed before the section is stopped,
                // so any completion the section raises does not advance to the next section.
                CurrentSectionIndex = -1;

                if (0 <= j && j < _sections.Count())
                {
                    var section = _sections.ElementAt(j);
                    UnhookAnimationHandler(section);
                    section.StopAnimation();
                }
            }
        }

        private RouteLegAnimationState _state = RouteLegAnimationState.Stopped;
        private readonly RouteLegSectionList _sections;
        private readonly RouteAnimationTiming _timing;
        private readonly TimeSpan _breadcrumbDelay;
    }
}
