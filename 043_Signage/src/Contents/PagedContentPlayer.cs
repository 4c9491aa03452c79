/*
 * Plays content that is shown as a series of pages, advancing pages by raising SeekRequested with
 * NextPage each time a page timer elapses. When the content has an out transition, the
 * duration-elapsed path splits the content time into a count of full page timers and one shorter
 * final timer, kept in private fields. Each later page tick counts that plan down until the out
 * transition begins. Without an out transition, each page tick seeks once and restarts the page
 * timer only when TryGetPageDurationOverride supplies a duration. Descendants tune the behaviour
 * through the protected flags and the virtual page-duration properties.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.LiveData;
using System;
namespace Signage.Contents
{
    public abstract class PagedContentPlayer<T> : TypedContentPlayer<T> where T : Content
    {
        #region Constructors

        /// <summary>
        /// All five behaviour flags start false; descendants can set them to opt into duration
        /// overrides, stopping on a missing override, or skipping the out-transition paths.
        /// </summary>
        public PagedContentPlayer(T content, InitialState state)
            : base(content, state)
        {
            HasPossibleDurationOverride = false;
            StopPagingIfHasDurationOverrideAndNoDuration = false;
            IgnoreContentDurationOverride = false;
            IgnoreElapsedOutTransition = false;
            IgnorePageElapsedOutTransition = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// When true, OnBeforeStart may zero the content duration, every page timer can come from
        /// TryGetPageDurationOverride, and page counting for the out transition asks
        /// PageCountRequested even when a page duration exists.
        /// </summary>
        protected bool HasPossibleDurationOverride { get; set; }

        internal abstract bool DefaultCanWrap { get; }

        /// <summary>
        /// When set, the paging stops if there is a duration override and no duration (playlist or playlist region scenario).
        /// Otherwise, a duration of 30 seconds is used per page.
        /// </summary>
        protected bool StopPagingIfHasDurationOverrideAndNoDuration { get; set; }

        protected bool IgnoreContentDurationOverride { get; set; }

        protected bool IgnoreElapsedOutTransition { get; set; }

        protected bool IgnorePageElapsedOutTransition { get; set; }

        /// <summary>
        /// Descendants may indicate that their content always consists of a single page.
        /// </summary>
        protected virtual bool IsAlwaysSinglePage => false;

        /// <summary>
        /// Descendants may indicate that they have an explicit page duration.
        /// </summary>
        protected virtual bool HasExplicitPageDuration => false;

        protected virtual TimeSpan? PageDuration => null;

        /// <summary>
        /// Zero means there is no fixed page length, so the out-transition paths fall back to the
        /// whole content duration or to the page count from listeners.
        /// </summary>
        protected virtual TimeSpan ActualPageDuration => TimeSpan.Zero;

        #endregion Properties

        #region Events

        public event EventHandler<SeekEventArgs> SeekRequested;

        public event EventHandler<FieldEventArgs<int>> PageCountRequested;

        #endregion Events

        #region Override

        /// <summary>
        /// With an out transition in play, the base timer is skipped and the elapsed handling runs
        /// at once so the page plan can be computed up front; a ContentDuration of zero or less
        /// starts nothing here.
        /// </summary>
        protected override void StartDurationTimer(bool isExact)
        {
            if (IsDisposed) return;

            if (ContentDuration > TimeSpan.Zero)
            {
                if (OutTransitionDuration > TimeSpan.Zero && !IgnoreElapsedOutTransition)
                {
                    ExecuteDurationTimerElapsed(isExact);
                }
                else
                {
                    base.StartDurationTimer(isExact);
                }
            }
        }
        protected override void OnBeforeStart(BeforeStartEventArgs e)
        {
            base.OnBeforeStart(e);

            if (IsDisposed) return;

            // The override applies only when overrides are possible, the content does not demand
            // exact duration and the descendant has not opted out.
            if (HasPossibleDurationOverride
                && !TypedContent.UseExactDuration && !IgnoreContentDurationOverride)
            {
                OverrideContentDuration(TimeSpan.Zero);
            }
        }


        protected override void OnAfterStart(AfterStartEventArgs e)
        {
            base.OnAfterStart(e);

            if (IsDisposed) return;

            if (IsAlwaysSinglePage)
            {
                return;
            }

            var pageDuration = this.PageDuration;
            // With an out transition and no possible override, no page timer is started here; the
            // duration-elapsed handling schedules page timers instead.
            if (OutTransitionDuration == TimeSpan.Zero || HasPossibleDurationOverride)
            {
                if (pageDuration.HasValue)
                {
                    StartPageTimer(pageDuration.Value);
                }
            }
        }
        /// <summary>
        /// Returns false when overrides are impossible, or when no PageDuration exists and
        /// StopPagingIfHasDurationOverrideAndNoDuration is set; otherwise returns true with
        /// PageDuration or a 30-second default.
        /// </summary>
        protected virtual bool TryGetPageDurationOverride(out TimeSpan pageDuration)
        {
            pageDuration = TimeSpan.Zero;

            if (HasPossibleDurationOverride)
            {
                var pageDurationOverrideOrNull = PageDuration;
                if (pageDurationOverrideOrNull.HasValue)
                {
                    pageDuration = pageDurationOverrideOrNull.Value;
                }
                else if (StopPagingIfHasDurationOverrideAndNoDuration)
                {
                    return false;
                }
                else
                {
                    pageDuration = TimeSpan.FromSeconds(30);
                }
                return true;
            }

            return false;
        }
        #endregion Override

        #region Event Handlers

        protected override void HandleDurationElapsed(bool isExact, out bool wantStop)
        {
            wantStop = false;
            if (OutTransitionDuration > TimeSpan.Zero && !IgnoreElapsedOutTransition)
            {
                HandleDurationElapsedForOutTransition(isExact);
            }
            else if (IsAlwaysSinglePage)
            {
                wantStop = true;
            }
            else
            {
                // An exact elapse stops at once; otherwise the stop is only recorded in
                // _stopRequested, which the next plain NextPage seek passes on as WantStop.
                wantStop = isExact;
                this._stopRequested = wantStop || (HasExplicitPageDuration && IsNextCandidateDifferentOrIsSequenceRegion);
            }
        }
        private void HandleDurationElapsedForOutTransition(bool isExact)
        {
            #region Compute

            // With a page length, the time before the out transition becomes _countFullPageTimers
            // full pages plus a final partial timer of _durationForFinalPageTimer ticks.
            var actualPageDuration = this.ActualPageDuration;
            if (actualPageDuration > TimeSpan.Zero)
            {
                if (isExact)
                {
                    var durationOfContentWithoutFinalTransition = ActualContentDuration - OutTransitionDuration;
                    // Example: a 65 s content with a 5 s out transition and 20 s pages leaves 60
                    // s, giving 3 full page timers and a final timer of 0 ticks.
                    _countFullPageTimers = (int)Math.DivRem(durationOfContentWithoutFinalTransition.Ticks, actualPageDuration.Ticks, out _durationForFinalPageTimer);
                }
                else if (this.IsAlwaysSinglePage && !IsNextCandidateDifferentOrIsSequenceRegion)
                {
                    // A single page that does not hand over to different content gets one full
                    // page timer.
                    _countFullPageTimers = 1;
                    _durationForFinalPageTimer = actualPageDuration.Ticks;
                }
                else
                {
                    long remainder = 0;

                    var whole = Math.DivRem(ActualContentDuration.Ticks, actualPageDuration.Ticks, out remainder);
                    // Example: 60 s content with 20 s pages gives whole 3 and remainder 0, so 2
                    // full timers; the final timer is 20 − 5 = 15 s, clamped to 0 if the
                    // transition outlasts a page.
                    _countFullPageTimers = (int)(remainder > 0 ? whole : Math.Max(0, whole - 1));

                    var finalPageTimerDuration = Math.Max(0, (actualPageDuration - OutTransitionDuration).Ticks);
                    _durationForFinalPageTimer = finalPageTimerDuration;
                }
            }
            else
            {
                // Without a page length, an exact run plays one timer for the content minus its
                // transition, or begins the transition at once when nothing is left.
                if (isExact)
                {
                    _countFullPageTimers = 0;
                    _durationForFinalPageTimer = 0;

                    _isCountedPagesComputedForNoPageDuration = true;

                    var durationOfContentWithoutFinalTransition = ActualContentDuration - OutTransitionDuration;
                    var ticks = durationOfContentWithoutFinalTransition.Ticks;
                    if (ticks == 0)
                    {
                        BeginTransitionOutOrStop();
                        return;
                    }
                    else
                    {
                        _lastPageTimerWasPartial = true;
                        StartPageTimer(TimeSpan.FromTicks(ticks));
                        return;
                    }

                }
                else
                {
                    _countFullPageTimers = 1;
                    _durationForFinalPageTimer = 0;

                    StartPageTimer(ActualContentDuration);
                    return;
                }

            }


            #endregion Compute

            // The first timer follows the plan: a full page if any remain, else the partial final
            // page, else the out transition.
            if (_countFullPageTimers > 0)
            {
                StartPageTimer(actualPageDuration);
            }
            else if (_durationForFinalPageTimer > 0)
            {
                var ticks = TimeSpan.FromTicks(_durationForFinalPageTimer);
                _durationForFinalPageTimer = 0;
                _lastPageTimerWasPartial = true;

                StartPageTimer(ticks);
            }
            else
            {
                this.BeginTransitionOutOrStop();
            }
        }
        /// <summary>
        /// Set once counting is done, so HandlePageElapsedForOutTransition asks PageCountRequested
        /// at most once.
        /// </summary>
        private bool _isCountedPagesComputedForNoPageDuration;

        /// <summary>
        /// Records that the final timer was shorter than a page, which decides whether a last seek
        /// is needed before the transition.
        /// </summary>
        private bool _lastPageTimerWasPartial;


        /// <summary>
        /// Remaining full page timers, decremented on each out-transition page tick.
        /// </summary>
        private int _countFullPageTimers;
        /// <summary>
        /// Ticks for the final shorter timer; zero means no final timer remains.
        /// </summary>
        private long _durationForFinalPageTimer;

        protected override void HandlePageElapsed(out bool wantStop)
        {
            wantStop = false;
            // A single page whose next candidate is the same content stops on its first page tick.
            if (IsAlwaysSinglePage && !IsNextCandidateDifferentOrIsSequenceRegion)
            {
                this.Stop(ContentPlayerStopReason.Elapsed);
            }
            else if (HasOutTransitionPhase && OutTransitionDuration > TimeSpan.Zero && !IgnorePageElapsedOutTransition)
            {
                HandlePageElapsedForOutTransition();
            }
            else
            {
                // CanWrap lets paging return to the first page when the descendant allows it or
                // the next candidate is not different; a listener may change WantStop.
                var se = new SeekEventArgs(SeekOperation.NextPage)
                {
                    CanWrap = DefaultCanWrap || !IsNextCandidateDifferentOrIsSequenceRegion,
                    WantStop = _stopRequested,
                };
                this.OnSeekRequested(se);

                wantStop = se.WantStop;

                if (!wantStop && TryGetPageDurationOverride(out TimeSpan pageDuration))
                {
                    StartPageTimer(pageDuration);
                }
            }
        }

        private void HandlePageElapsedForOutTransition()
        {
            var actualPageDurationOrZero = ActualPageDuration;

            // Without a page length, or with a possible override, the plan comes from the page
            // count: for 3 pages, 2 full timers, then a final timer lasting the content minus the
            // transition.
            if (!_isCountedPagesComputedForNoPageDuration)
            {
                if (actualPageDurationOrZero == TimeSpan.Zero || HasPossibleDurationOverride)
                {
                    var e2 = new FieldEventArgs<int>();
                    this.OnPageCountRequested(e2);

                    _countFullPageTimers = e2.Value - 1;
                    _durationForFinalPageTimer = (ActualContentDuration - OutTransitionDuration).Ticks;

                    if (HasPossibleDurationOverride)
                    {
                        // One tick only marks that a final timer is due; it is replaced by the
                        // override page duration minus the transition when one is available.
                        this._durationForFinalPageTimer = 1;
                    }

                    _isCountedPagesComputedForNoPageDuration = true;
                }
            }
            // Counts down the timer that just elapsed.
            _countFullPageTimers--;

            var se = new SeekEventArgs(SeekOperation.NextPage) { CanWrap = DefaultCanWrap || !IsNextCandidateDifferentOrIsSequenceRegion };
            if (_countFullPageTimers <= 0)
            {
                if (_durationForFinalPageTimer > 0)
                {
                    OnSeekRequested(se);

                    if (TryGetPageDurationOverride(out TimeSpan pageDuration))
                    {
                        _durationForFinalPageTimer = (pageDuration - OutTransitionDuration).Ticks;
                    }

                    StartPageTimer(TimeSpan.FromTicks(_durationForFinalPageTimer));
                    _durationForFinalPageTimer = 0;

                    _lastPageTimerWasPartial = true;
                }
                else
                {
                    // The last seek is skipped after a partial final timer unless the page length
                    // equals the transition, or there is no page length and the content length
                    // equals the transition.
                    if (!_lastPageTimerWasPartial || actualPageDurationOrZero == OutTransitionDuration || (actualPageDurationOrZero == TimeSpan.Zero && ActualContentDuration == OutTransitionDuration))
                    {
                        OnSeekRequested(se);
                    }


                    BeginTransitionOutOrStop();
                }
            }
            else
            {
                OnSeekRequested(se);

                if (TryGetPageDurationOverride(out TimeSpan pageDuration))
                {
                    actualPageDurationOrZero = pageDuration;
                }

                // With no page length, the next page timer runs for the whole content duration.
                if (actualPageDurationOrZero > TimeSpan.Zero)
                {
                    StartPageTimer(actualPageDurationOrZero);
                }
                else
                {
                    StartPageTimer(ActualContentDuration);
                }
            }
        }

        protected virtual void OnSeekRequested(SeekEventArgs e)
        {

            SeekRequested?.Invoke(this, e);

        }

        protected virtual void OnPageCountRequested(FieldEventArgs<int> e)
        {
            PageCountRequested?.Invoke(this, e);
        }
        #endregion Event Handlers
    }
}
