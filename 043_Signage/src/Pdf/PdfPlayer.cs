/*
 * Plays a PDF by retrieving it as a file asset, then paging through it with page timers; page
 * turns are requested from subscribers of SeekRequested and PageCountRequested. Without an out
 * transition, the base duration timer and a fixed page timer started in OnAfterStart drive
 * playback, and HandlePageElapsed asks for the next page each time it fires. With an out
 * transition, HandleDurationElapsedForOutTransition splits the content duration into full page
 * timers plus one shorter final timer. HandlePageElapsedForOutTransition then counts those down,
 * advancing pages until the out transition begins.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using static Logging;
using Signage.Assets;
using Signage.Contents;
using Signage.LiveData;

namespace Signage.Pdf
{
    public class PdfPlayer : TypedContentPlayer<PdfContent>
    {
        //  THIS CLASS EXPECTS TO ONLY USE ONE or THE OTHER of these duration mechanisms, not both at once.

        /*  1. Timer per page. Essentially, this delegates timing to the PDF control, and this class merely toggles
         * page count. */
        //  2. This class tracks page count & time, and initiates advancement. Per PDF timing spec.

        private int _countFullPageTimers;
        /// <summary>
        /// Length in milliseconds of the shorter timer that ends the last page before the out transition;
        /// zero once used.
        /// </summary>
        private int _durationForFinalPageTimer;
        /// <summary>
        /// Set once the page counts are settled for content without a page duration, either in the
        /// exact branch or from the page count in HandlePageElapsedForOutTransition.
        /// </summary>
        private bool _isCountedPagesComputedForNoPageDuration;
        /// <summary>
        /// Marks that the most recent page timer was the shorter final one, which makes
        /// HandlePageElapsedForOutTransition skip its extra page advance.
        /// </summary>
        private bool _lastPageTimerWasPartial;

        public PdfPlayer(PdfContent content, InitialState state) : base(content, state)
        {
        }

        #region Duration Timer

        protected override void StartDurationTimer(bool isExact)
        {
            if (IsDisposed)
                return;

            // With a positive content duration and a real out transition,
            // ExecuteDurationTimerElapsed runs at once instead of the base timer being started.
            if ((ContentDuration > TimeSpan.Zero))
            {
                if (HasOutTransitionPhase && (OutTransitionDuration > TimeSpan.Zero))
                {
                    ExecuteDurationTimerElapsed(isExact);
                    return;
                }

                base.StartDurationTimer(isExact);
                return;
            }

            // With a zero ContentDuration, ExecuteDurationTimerElapsed still runs at once when
            // ActualContentDuration is positive and an out transition follows; otherwise nothing
            // is started.
            if (((ActualContentDuration > TimeSpan.Zero) && HasOutTransitionPhase) &&
                (OutTransitionDuration > TimeSpan.Zero))
                ExecuteDurationTimerElapsed(isExact);
        }

        #endregion

        #region Asset loading

        private FileBasedAssets TypedAssets => (FileBasedAssets)Assets;

        /// <summary>
        /// Returns true with a FileInfo only when the cached entry has content and its local file
        /// still exists; otherwise it returns false with null.
        /// </summary>
        public bool TryGetSlideInfo(DynamicUrl slideCacheKey, out FileInfo slideFileInfo)
        {
            slideFileInfo = null;

            var request = Settings.DownloadService.RequestCachedDocument(
                slideCacheKey, Context, StrategyInfo.File, TypedContent.UpdateInterval);

            if (request.TryGetDocument(out var cd) && cd.HasContent && File.Exists(cd.LocalPath))
            {
                slideFileInfo = new FileInfo(cd.LocalPath);
                return true;
            }

            return false;
        }

        public void StoreSlide(DynamicUrl slideCacheKey, Stream imageStream)
        {
            var request = Settings.DownloadService.RequestCachedDocument(
                slideCacheKey, Context, StrategyInfo.File, TypedContent.UpdateInterval);

            try
            {
                // Failures are logged and swallowed, and the stream is then not rewound.
                request.StoreDocument(slideCacheKey, Context, StrategyInfo.File, imageStream);

                //  Reset stream position if seekable.
                if (imageStream.CanSeek)
                    imageStream.Position = 0;
            }
            catch (Exception e)
            {
                Logger.Warn($"Error while manually storing slide image in cache using key \"{slideCacheKey}\"", e);
            }
        }

        public FileInfo DocumentInfo { get; private set; }

        protected override PlayRequestResult HandlePlayRequested()
        {
            // A non-exact positive Duration becomes a per-page time here: the content duration is
            // overridden to zero and PageDuration returns it instead, so a Duration of 10 s gives
            // each page its own 10 s timer.
            if (!HasExplicitPageDuration && !TypedContent.UseExactDuration &&
                (TypedContent.Duration > TimeSpan.Zero))
                OverrideContentDuration(TimeSpan.Zero);

            SetAssets(new FileBasedAssets(TypedContent, Context));
            TypedAssets.RetrieveAsync(Arguments);
            return PlayRequestResult.Wait;
        }

        protected override void HandleAssetsChanging()
        {
            if (TypedAssets != null)
                TypedAssets.FileRetrieved -= TypedAssets_FileRetrieved;
            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.CanDirectlyAccessUri = false;
                TypedAssets.FileRetrieved += TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanged();
        }

        private void TypedAssets_FileRetrieved(object sender, FieldEventArgs<FileBasedAssetsInfo> e)
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<FileBasedAssetsInfo>(HandleFileRetrieved), new object[] { e.Value });
                return;
            }

            HandleFileRetrieved(e.Value);
        }

        private void HandleFileRetrieved(FileBasedAssetsInfo fileInfo)
        {
            if (IsDisposed)
                return;

            // Only the first retrieval starts playback; later FileRetrieved events leave
            // DocumentInfo unchanged.
            if (DocumentInfo == null)
            {
                DocumentInfo = fileInfo.IoFileInfo;
                Start();
            }
        }

        protected override void OnAfterStart(AfterStartEventArgs e)
        {
            base.OnAfterStart(e);
            TimeSpan? pageDuration = PageDuration;
            // This runs only without an out transition; with one, page timers come from the
            // out-transition handlers.
            if (OutTransitionDuration == TimeSpan.Zero && pageDuration.HasValue)
                StartPageTimer(pageDuration.Value);
        }

        #endregion

        #region Page duration

        private TimeSpan? PageDuration
        {
            // The checks run in this order: an explicit page duration, then a non-exact positive
            // Duration reused per page, then a 30 s default when page duration is on but both
            // values are zero. Anything else gives null and no page timer.
            get
            {
                if (HasExplicitPageDuration)
                    return TypedContent.PageDuration;

                if (!TypedContent.UseExactDuration && (TypedContent.Duration > TimeSpan.Zero))
                    return TypedContent.Duration;

                if (TypedContent.UsePageDuration && (TypedContent.Duration == TimeSpan.Zero) &&
                    (TypedContent.PageDuration == TimeSpan.Zero))
                    return TimeSpan.FromSeconds(30);

                return null;
            }
        }

        protected TimeSpan ActualPageDuration
        {
            get
            {
                TimeSpan result = TimeSpan.Zero;
                // Zero means no page duration; the out-transition code divides by this only after
                // checking that it is positive.
                if (TypedContent.UsePageDuration && (TypedContent.PageDuration > TimeSpan.Zero))
                    result = TypedContent.PageDuration;
                return result;
            }
        }

        private bool HasExplicitPageDuration => TypedContent.UsePageDuration && (TypedContent.PageDuration > TimeSpan.Zero);

        #endregion

        #region PageDurationTimerElapsed

        protected override void HandleDurationElapsed(bool isExact, out bool wantStop)
        {
            wantStop = false;
            if (HasOutTransitionPhase && (OutTransitionDuration > TimeSpan.Zero))
            {
                HandleDurationElapsedForOutTransition(isExact);
                return;
            }

            // _stopRequested also arms a stop for the next page elapse, because HandlePageElapsed
            // starts from it; an explicit page duration sets it when the next candidate differs or
            // this is a sequence region.
            wantStop = isExact;
            _stopRequested = wantStop || (HasExplicitPageDuration && IsNextCandidateDifferentOrIsSequenceRegion);
        }

        private void HandleDurationElapsedForOutTransition(bool isExact)
        {
            if (ActualPageDuration > TimeSpan.Zero)
            {
                if (isExact)
                {
                    // The exact case splits the time before the out transition into whole pages
                    // plus a remainder. Content 70 s, out 5 s and page 20 s leave 65 s, giving 3
                    // full timers and a 5000 ms final timer. Content shorter than the out
                    // transition yields zero or negative values, and the out transition begins at
                    // once.
                    TimeSpan remaining = ActualContentDuration - OutTransitionDuration;
                    // Ticks are divided as long values; the final timer is kept in milliseconds.
                    _countFullPageTimers = (int)Math.DivRem(remaining.Ticks, ActualPageDuration.Ticks,
                                                       out long finalTicks);
                    _durationForFinalPageTimer = (int)TimeSpan.FromTicks(finalTicks).TotalMilliseconds;
                }
                else
                {
                    // The non-exact case drops a trailing whole page so that the final timer
                    // covers it. Content 60 s, page 20 s and out 5 s give 3 timers with remainder
                    // 0, so 2 full timers and a final timer of 20 - 5 = 15 s; content 70 s keeps
                    // all 3 full timers.
                    int numberOfTimers = (int)Math.DivRem(ActualContentDuration.Ticks, ActualPageDuration.Ticks, out long remainder);
                    _countFullPageTimers = (remainder > 0) ? numberOfTimers : Math.Max(0, numberOfTimers - 1);
                    _durationForFinalPageTimer = Math.Max(0, (int)(ActualPageDuration - OutTransitionDuration).TotalMilliseconds);
                }

                if (_countFullPageTimers > 0)
                {
                    StartPageTimer(ActualPageDuration);
                }
                else if (_durationForFinalPageTimer > 0)
                {
                    var finalDuration = TimeSpan.FromMilliseconds(_durationForFinalPageTimer);
                    // Clearing the final duration keeps it from being started a second time by the
                    // page handler.
                    _durationForFinalPageTimer = 0;
                    _lastPageTimerWasPartial = true;
                    StartPageTimer(finalDuration);
                }
                else
                {
                    BeginTransitionOutOrStop();
                }
            }
            else
            {
                if (isExact)
                {
                    // No page count is needed here, so the flag keeps
                    // HandlePageElapsedForOutTransition from computing one.
                    _countFullPageTimers = 0;
                    _durationForFinalPageTimer = 0;
                    _isCountedPagesComputedForNoPageDuration = true;

                    //  Duration - OutTransition = Remaining seconds
                    long eachPageDuration = (ActualContentDuration - OutTransitionDuration).Ticks;
                    if (eachPageDuration == 0)
                    {
                        //  We have displayed all pages and now can end.
                        BeginTransitionOutOrStop();
                        return;
                    }

                    _lastPageTimerWasPartial = true;
                    StartPageTimer(TimeSpan.FromTicks(eachPageDuration));
                }
                else
                {
                    // One timer covers the whole content duration and the flag stays unset, so
                    // when it elapses the counts are derived from the page count.
                    _countFullPageTimers = 1;
                    _durationForFinalPageTimer = 0;
                    StartPageTimer(ActualContentDuration);
                }
            }
        }

        #endregion

        internal bool DefaultCanWrap
        {
            get
            {
                // With an out transition, wrapping is allowed when the content has an actual
                // duration, or when pages are timed only by an explicit page duration. Without
                // one, use of the duration timer replaces the first test.
                if (OutTransitionDuration > TimeSpan.Zero)
                    return (ActualContentDuration > TimeSpan.Zero) ||
                           ((TypedContent.Duration == TimeSpan.Zero) && HasExplicitPageDuration);
                else
                    return IsUsingDurationTimer || ((TypedContent.Duration == TimeSpan.Zero) && HasExplicitPageDuration);
            }
        }

        #region Script: Seek

        protected override bool SeekFromScript(string[] args)
        {
            if (IsDisposed)
                return false;

            // Returns true whenever the arguments parse, even if no page can be reached; WantStop
            // is read back after the event and stops play as user interaction.
            var scriptHandler = new SeekScriptHandler(this);
            if (scriptHandler.TryCreate(args, out SeekEventArgs eventArgs))
            {
                OnSeekRequested(eventArgs);

                if (eventArgs.WantStop)
                    Stop(ContentPlayerStopReason.UserInteraction);

                return true;
            }

            return false;
        }

        public event EventHandler<SeekEventArgs> SeekRequested;

        protected virtual void OnSeekRequested(SeekEventArgs e)
        {
            SeekRequested?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<int>> PageCountRequested;

        protected virtual void OnPageCountRequested(FieldEventArgs<int> e)
        {
            // Handlers fill in Value with the page count; HandlePageElapsedForOutTransition
            // subtracts one from it.
            PageCountRequested?.Invoke(this, e);
        }

        #endregion

        #region PagePlayedToEnd

        protected override void HandlePageElapsed(out bool wantStop)
        {
            // Starts from _stopRequested, so a stop armed in HandleDurationElapsed is reported
            // even if the player was disposed meanwhile.
            wantStop = _stopRequested;
            if (IsDisposed)
                return;

            if (Logging.IsDebugEnabled)
                Logger.Debug("PDF page duration elapsed. Show next page.");

            if (HasOutTransitionPhase && (OutTransitionDuration > TimeSpan.Zero))
            {
                HandlePageElapsedForOutTransition();
            }
            else
            {
                // Wrapping is also allowed when the next candidate is not different and this is
                // not a sequence region.
                bool canWrap = (DefaultCanWrap || !IsNextCandidateDifferentOrIsSequenceRegion);
                SeekEventArgs e = new SeekEventArgs(SeekOperation.NextPage) { CanWrap = canWrap };

                OnSeekRequested(e);

                if (e.WantStop)
                {
                    if (Logging.IsDebugEnabled)
                        Logger.Debug("PDF page duration elapsed and there are no more pages. Stopping play.");

                    wantStop = true;
                }
            }
        }

        private void HandlePageElapsedForOutTransition()
        {
            // This is entered when there is no page duration and the counts are not yet set: one
            // timer per further page, then the time before the out transition. With 4 pages,
            // content 20 s and out 5 s, this gives 3 full timers and a 15000 ms final timer.
            if ((ActualPageDuration == TimeSpan.Zero) && !_isCountedPagesComputedForNoPageDuration)
            {
                //  In case file wasn't loaded when we started to display.

                FieldEventArgs<int> pageCountE = new FieldEventArgs<int>();
                OnPageCountRequested(pageCountE);
                _countFullPageTimers = pageCountE.Value - 1;
                _durationForFinalPageTimer = (int)(ActualContentDuration - OutTransitionDuration).TotalMilliseconds;
                _isCountedPagesComputedForNoPageDuration = true;
            }

            //  HandlePageElapsed precedes HandleDurationElapsed.
            _countFullPageTimers--;

            bool canWrap = (DefaultCanWrap || !IsNextCandidateDifferentOrIsSequenceRegion);
            SeekEventArgs e = new SeekEventArgs(SeekOperation.NextPage) { CanWrap = canWrap };

            // When the full timers run out, a pending final timer first advances a page and then
            // runs; otherwise the out transition begins.
            if (_countFullPageTimers <= 0)
            {
                if (_durationForFinalPageTimer > 0)
                {
                    //  We haven't set advancing nextPage event on final page timer because edge
                    // cases. Everything is simpler if we do it now.
                    OnSeekRequested(e);
                    StartPageTimer(TimeSpan.FromMilliseconds(_durationForFinalPageTimer));
                    _durationForFinalPageTimer = 0;
                    _lastPageTimerWasPartial = true;
                }
                else
                {
                    // The extra advance is skipped after a partial timer, except when the page
                    // length equals the out transition, or, without a page length, when the
                    // content length does.
                    if (!_lastPageTimerWasPartial || (ActualPageDuration == OutTransitionDuration) ||
                        ((ActualPageDuration == TimeSpan.Zero) && (ActualContentDuration == OutTransitionDuration)))
                    {
                        OnSeekRequested(e);
                    }
                    BeginTransitionOutOrStop();
                }
            }
            else
            {
                OnSeekRequested(e);

                if (ActualPageDuration > TimeSpan.Zero)
                    StartPageTimer(ActualPageDuration);
                else
                    StartPageTimer(ActualContentDuration);
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Cleared so that a disposed player holds no file reference.
                DocumentInfo = null;
            }

            base.Dispose(disposing);
        }
    }
}
