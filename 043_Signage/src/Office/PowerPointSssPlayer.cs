using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Assets.Office;
using static Logging;
using Signage.Assets;
using Signage.Contents;
using Signage.LiveData;

namespace Signage.Office
{
    /// <summary>
    /// Revan players backed by SimpleSlideShow.
    /// </summary>
    public class PowerPointSssPlayer : PagedContentPlayer<PowerPointContent>
    {
        #region Fields

        /// <summary>
        /// If true, <see cref="HandleSlideShowCreated"/> can Start the player.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Access to complex office documents as a series of images.
        /// </summary>
        private SimplePowerPointSlideShow _slideShow;

        /// <summary>
        /// Compound document file stream. Holds an exclusive lock on the file.
        /// </summary>
        private Stream _stream;

        /// <summary>
        /// Width to present the document as a series of images. From 0 to infinity.
        /// </summary>
        private double _slideWidth;

        /// <summary>
        /// Height to present the document as a series of image frames.
        /// From 0 to infinity.
        /// </summary>
        private double _slideHeight;

        /// <summary>
        /// Tracks the index of the current slide being presented (for script support.)
        /// </summary>
        private int _currentSlideIndex;

        /// <summary>
        /// Tracks Slide History (for Loop Once)
        /// </summary>
        private List<int> _slideHistory;

        /// <summary>
        /// Test Full Range (for Loop Once)
        /// </summary>
        private IEnumerable<int> _testFullRange;

        #region Property CurrentImage

        /// <summary>
        /// #CurrentImage property name.
        /// </summary>
        public const string CurrentImagePropertyName = "CurrentImage";

        /// <summary>
        /// The current slide image of slide show document.
        /// </summary>
        private Bitmap _currentImage;

        #endregion

        /// <summary>
        /// Duration override specified by associate slide, or zero if no override was available.
        /// </summary>
        private TimeSpan _currentDuration;

        #endregion

        #region .Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerPointSssPlayer"/> class.
        /// </summary>
        /// <param name="content">Reference to PowerPoint content panel.</param>
        /// <param name="state">Parameters passed to the player by its host.</param>
        public PowerPointSssPlayer(PowerPointContent content, InitialState state)
            : base(content, state)
        {
            // Starts at the host region size. SetSlideSize can replace it later, but only with
            // positive values.
            _slideWidth = HostRegionPlayer.RuntimeProperties.Width;
            _slideHeight = HostRegionPlayer.RuntimeProperties.Height;

            // Test wrapping for duration overrides
            HasPossibleDurationOverride = true;
            // With UseExactDuration the elapsed timer does not wait for an out transition.
            IgnoreElapsedOutTransition = Content.UseExactDuration;
            // A LoopTimes of 0 means loop forever, so there is no final page whose out transition
            // needs waiting for.
            IgnorePageElapsedOutTransition = TypedContent.LoopTimes == 0;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the typed viewmodel.
        /// </summary>
        /// <value>The typed viewmodel.</value>
        private FileBasedAssets TypedAssets
        {
            get
            {
                return (FileBasedAssets) Assets;
            }
        }

        /// <summary>
        /// Flags if this player's content can be wrapped back to player again if there
        /// are), at the end, more content available.
        /// </summary>
        internal override bool DefaultCanWrap
        {
            get
            {
                // Wrapping to slide 0 is allowed when looping forever, when exact duration is
                // used, or while fewer loops than LoopTimes have completed.
                return TypedContent.LoopTimes == 0 ||
                    Content.UseExactDuration ||
                    !CompletedLoops;
            }
        }

        #region Property CompletedLoops
        /// <summary>
        /// Counts full in-order passes through the slides in the history. Each window of SlideCount
        /// entries that reads 0..SlideCount-1 counts as one loop. With 3 slides and history
        /// [0,1,2,0,1,2], windows 0 and 3 match, giving 2. Needs _slideHistory and _slideShow,
        /// which HandleSlideShowCreated assigns.
        /// </summary>
        private bool CompletedLoops
        {
            get
            {
                if (_slideHistory.Count >= _slideShow.SlideCount)
                {
                    int countLoops = 0;
                    // The last window starts at Count - SlideCount, so it ends on the newest
                    // entry.
                    for (int i = 0; i <= _slideHistory.Count - _slideShow.SlideCount; i++)
                    {
                        IEnumerable<int> testRange = _slideHistory.GetRange(i, _slideShow.SlideCount);
                        if (_testFullRange.SequenceEqual(testRange))
                        {
                            countLoops++;
                        }
                    }

                    // True only when the count equals LoopTimes exactly.
                    return countLoops == TypedContent.LoopTimes;
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// Gets the start of the page-level duration timer.
        /// </summary>
        protected override TimeSpan? PageDuration
        {
            get
            {
                return _currentDuration;
            }
        }

        /// <summary>
        /// Adjusts <see cref="PageDuration"/> and computes result.
        /// </summary>
        protected override TimeSpan ActualPageDuration
        {
            get
            {
                // This is the next slide, wrapping to the start. With 5 slides and current index
                // 4, (4 + 1) % 5 = 0 reads slide 0.
                return GetDuration(_slideShow.GetSlideDuration((_currentSlideIndex + 1) % _slideShow.SlideCount));
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Prepares player for playing. This part is called right after Play is called,
        /// and it can start preparing the temporary files right away. Once all assets
        /// have been prepared, <see cref="BasePlayer{T}.Start"/> it to continue the
        /// playback operation.
        /// </summary>
        /// <returns>Information about preparation having commenced.</returns>
        protected override PlayRequestResult HandlePlayRequested()
        {
            // Results come back through TypedAssets_FileRetrieved, which HandleAssetsChanged
            // attaches.
            SetAssets(new FileBasedAssets(Content, Context));
            TypedAssets.RetrieveAsync(Arguments);

            // Playback starts later. HandleSlideChanged calls Start once the first slide image
            // arrives.
            return PlayRequestResult.Wait;
        }

        /// <summary>
        /// Handles the assets changing event.
        /// </summary>
        /// <remarks>
        /// <para>Assets may be changed even if controller is in play mode. For
        /// example when changing view model.</para>
        /// </remarks>
        protected override void HandleAssetsChanging()
        {
            // Detach from the outgoing asset set, so a replaced set can no longer drive this
            // player.
            if (TypedAssets != null)
            {
                TypedAssets.FileRetrieved -= TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanging();
        }

        /// <summary>
        /// Handles the assets changed event.
        /// </summary>
        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                // For now we use copies so that we can safely rename what we need to locally
                // to comply with this office document API.
                TypedAssets.CanDirectlyAccessUri = false;

                // Bind to get notification when data model content is available.
                TypedAssets.FileRetrieved += TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanged();
        }

        /// <summary>
        /// Handles the <see cref="FileBasedAssets.FileRetrieved"/> event.
        /// </summary>
        /// <param name="sender">Event sender. Unused.</param>
        /// <param name="e">Event arguments.</param>
        private void TypedAssets_FileRetrieved(object sender, ContentManager.Util.FieldEventArgs<FileBasedAssetsInfo> e)
        {
            // Retrieval can finish after the player has been disposed.
            if (IsDisposed)
            {
                return;
            }

            HandleDocumentRetrieved(e.Value);
        }

        /// <summary>
        /// Parse content specifically, using the consistent retrieved file.
        /// </summary>
        /// <param name="fileInfo">Local asset file information.</param>
        private void HandleDocumentRetrieved(FileBasedAssetsInfo fileInfo)
        {
            if (IsDisposed)
            {
                return;
            }

            string path = fileInfo.Path;

            // Create a slide show from the retrieved document
            try
            {
                // Lock the stream for the time being.
                _stream = File.OpenRead(path);

                SimplePowerPointSlideShow slideShow =
                    new SimplePowerPointSlideShow(_stream, path, true);

                // Hands off to the player's thread. IsDisposed is checked again there because
                // disposal may happen in between.
                BeginInvoke(new Action<SimplePowerPointSlideShow>(HandleSlideShowCreated), slideShow);
            }
            catch (Exception ex)
            {
                InvokeUnableToPlay(ex);
                return;
            }
        }

        /// <summary>
        /// Set the slide size of the simple slide show.
        /// </summary>
        /// <param name="width">Desired width. Non-zero.</param>
        /// <param name="height">Desired height. Non-zero.</param>
        public void SetSlideSize(double width, double height)
        {
            // Any non-positive value discards the whole call and keeps the previous size. For
            // example, (0, 1080) changes nothing.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            _slideWidth = width;
            _slideHeight = height;

            // This slide show may not be ready yet, but it will be initialized with the
            // specified dimensions when it gets created.
            UpdateSlideShowSlideSize();
        }

        /// <summary>
        /// Sets the estimated size of the layout frame in the presentation.
        /// </summary>
        /// <remarks>
        /// <para>This may cause the returned imageto look better. Is it used when initializing
        /// the player (so not before).</para>
        /// <para>Values may be zero (unknown) or any value larger than zero.</para>
        /// </remarks>
        private void UpdateSlideShowSlideSize()
        {
            // Before the slide show exists, the size is only stored. HandleSlideShowCreated
            // applies it.
            if (_slideShow != null)
            {
                _slideShow.SetSlideSize(_slideWidth, _slideHeight);
            }
        }

        /// <summary>
        /// Gets the current slide image, or null and sets the object reference to null
        /// so that it won't be deleted.
        /// </summary>
        /// <returns>Image object that need to be disposed.</returns>
        public Bitmap TakeCurrentImage()
        {
            // Ownership passes to the caller, who must dispose the bitmap. Later
            // DisposeCurrentImage calls no longer touch it, and a second call returns null until
            // the next slide arrives.
            Bitmap bitmap = _currentImage;
            _currentImage = null;

            return bitmap;
        }
        #endregion
        
        #region Event Handling

        /// <summary>
        /// Handles the creation of the slide show.
        /// </summary>
        /// <param name="slideShow">The newly created document's slide show.</param>
        private void HandleSlideShowCreated(SimplePowerPointSlideShow slideShow)
        {
            if (IsDisposed)
            {
                // Not sure we can do much about disposing just now.
                return;
            }

            try
            {
                // Only the first slide show is kept. A later one is logged and ignored.
                if (_slideShow != null)
                {
                    Logger.Error("PowerPointSssPlayer.HandleSlideShowCreated: _slideShow already set.");
                    return;
                }

                _slideShow = slideShow;
                // The size is applied before the first seek so the first image is rendered at the
                // target size.
                UpdateSlideShowSlideSize();

                _slideShow.SlideChanged += SlideShow_SlideChanged;
                _slideShow.Error += SlideShow_Error;

                // _loading, the history and the full range must all exist before the seek below,
                // because SlideChanged adds to the history and the first slide triggers Start.
                _loading = true;

                _slideHistory = new List<int>();
                // The expected order of one full pass. With 4 slides it is 0,1,2,3.
                _testFullRange = Enumerable.Range(0, _slideShow.SlideCount);

                _slideShow.SeekFirstSlideAsync();
            }
            catch (Exception ex)
            {
                InvokeUnableToPlay(ex);
                return;
            }
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Responds to a page count request from the host.
        /// </summary>
        /// <param name="e">Event argument that is a reference to the value.</param>
        protected override void OnPageCountRequested(ContentManager.Util.FieldEventArgs<int> e)
        {
            if (IsDisposed || _slideShow == null)
            {
                return;
            }

            // Slides times loops, so 10 slides and LoopTimes 3 give 30. Looping forever (0)
            // reports 0.
            e.Value = _slideShow.SlideCount * TypedContent.LoopTimes;
        }

        /// <summary>
        /// Respond to requests coming in from a host over multiple pages of data, usually scrolling.
        /// </summary>
        /// <param name="e">Arguments that must contain the new current ordinal and wants stop flag.</param>
        protected override void OnSeekRequested(SeekEventArgs e)
        {
            // Only NextPage is handled. Other operations leave the arguments untouched.
            if (e.Operation == SeekOperation.NextPage)
            {
                if (IsDisposed || _slideShow == null)
                {
                    e.WantStop = true;
                    return;
                }

                // Stop when the slide show cannot advance, for example on the last slide once
                // wrapping is no longer allowed.
                e.WantStop = !_slideShow.SeekNextSlideAsync(DefaultCanWrap);
            }
        }

        /// <summary>
        /// Handles the error event of a slide show.
        /// </summary>
        /// <param name="sender">Event sender. Unused.</param>
        /// <param name="e">Contains the exception thrown by the slide show object.</param>
        private void SlideShow_Error(object sender, ContentManager.Util.FieldEventArgs<Exception> e)
        {
            InvokeUnableToPlay(e.Value);
        }

        /// <summary>
        /// Handles the SlideChanged event of the _slideShow object.
        /// </summary>
        /// <param name="sender">Event sender. Unused.</param>
        /// <param name="e">Contains the slide image and information.</param>
        private void SlideShow_SlideChanged(object sender, SimplePowerPointSlideEventArgs e)
        {
            if (IsDisposed)
            {
                // Not sure we can do much about disposing just now.
                return;
            }

            // A null image ends playback as unable to play.
            if (e.Image == null)
            {
                InvokeUnableToPlay("Slide show returned null image.", null, true);
                return;
            }

            // This has two effects:
            // 1 - We dispose the bitmap ourselves when done
            // 2 - The presenter disposes it if FW doesn't handle it.
            Bitmap receivedBitmap = e.Image;
            e.Image = null;

            // Every delivered slide is recorded, including script jumps, and CompletedLoops counts
            // from this list.
            _currentSlideIndex = e.SlideIndex;

            // Add current to history
            _slideHistory.Add(_currentSlideIndex);

            // Ensure thread synchronization.
            if (InvokeRequired)
            {
                // The duration is resolved here, before the hand-off, and passed along with the
                // bitmap.
                BeginInvoke(
                    new Action<Bitmap, TimeSpan>(HandleSlideChanged),
                    receivedBitmap, GetDuration(e.Duration));
            }
            else
            {
                HandleSlideChanged(receivedBitmap, GetDuration(e.Duration));
            }
        }

        /// <summary>
        /// Retrieves operative slide duration.
        /// </summary>
        /// <param name="slideDuration">Slide duration. May be zero.</param>
        /// <returns>Actual slide duration.</returns>
        private TimeSpan GetDuration(TimeSpan slideDuration)
        {
            // Content.Duration applies when the slide has no duration of its own or
            // OverrideSlideDurations is set. A slide with 7 s and no override keeps 7 s, while a
            // slide with zero gets Content.Duration.
            return slideDuration == TimeSpan.Zero || TypedContent.OverrideSlideDurations
                ? Content.Duration
                : slideDuration;
        }

        /// <summary>
        /// Adjusts <see cref="PageDuration"/> and computes result.
        /// </summary>
        /// <param name="pageDuration">Passes back the content duration, if any.</param>
        /// <returns>True if <paramref name="pageDuration"/> was specified.</returns>
        protected override bool TryGetPageDurationOverride(out TimeSpan pageDuration)
        {
            // Always reports an override, computed for the next slide index with wrap-around.
            pageDuration = GetDuration(_slideShow.GetSlideDuration((_currentSlideIndex + 1) % _slideShow.SlideCount));
            return true;
        }
        #endregion
        #region Event Invoking

        /// <summary>
        /// Invoked when we get a new slide from the slide show.
        /// </summary>
        /// <param name="image">The image rendered.</param>
        /// <param name="duration">Operative duration of the slide.</param>
        private void HandleSlideChanged(Bitmap image, TimeSpan duration)
        {
            // Nobody else owns the bitmap now, so it must be disposed here or it leaks.
            if (IsDisposed || _slideShow == null)
            {
                image.Dispose();
                return;
            }

            // Get rid of the one we have and replace it with the new one.
            DisposeCurrentImage();

            _currentImage = image;

            // This is used by the duration stack
            _currentDuration = duration;

            // Only the first slide starts the player. Later slides only notify CurrentImage
            // listeners.
            if (_loading)
            {
                // Let host start playback, now that we have content. This step may take time.
                _loading = false;
                Start();
            }
            else
            {
                InvokePropertyChanged(CurrentImagePropertyName);
            }
        }
        #endregion
        #region Script Handling

        /// <summary>
        /// Performs script commands for this player.
        /// </summary>
        /// <param name="args">Command line string array.</param>
        protected override bool SeekFromScript(string[] args)
        {
            if (IsDisposed || _slideShow == null)
            {
                return false;
            }

            if (args == null || args.Length == 0)
            {
                return false;
            }

            // The first argument is the command. ParseCanWrap reads any remaining arguments,
            // falling back to DefaultCanWrap.
            string argument = args[0];

            bool canWrap = ScriptHandler.ParseCanWrap(args, DefaultCanWrap);

            // Commands are matched case-insensitively.
            switch (argument.ToLowerInvariant())
            {
                case "first":
                    _slideShow.SeekFirstSlideAsync();
                    break;

                case "last":
                    _slideShow.SeekLastSlideAsync();
                    break;

                case "prev":
                case "back":
                case "rew":
                    // Drops the current slide and the one before it, because the seek re-adds the
                    // previous slide when it arrives. History [0,1,2] becomes [0], then [0,1]
                    // after slide 1 is delivered. At least one entry must exist, which the first
                    // delivered slide supplies.
                    _slideHistory.RemoveAt(_slideHistory.Count - 1);
                    if (_slideHistory.Count > 0)
                    {
                        _slideHistory.RemoveAt(_slideHistory.Count - 1);
                    }
                    _slideShow.SeekPrevSlideAsync(canWrap);
                    break;

                case "forth":
                case "next":
                case "ff":
                    if (!_slideShow.SeekNextSlideAsync(canWrap))
                    {
                        // A refused forward seek ends playback as a user interaction.
                        Stop(ContentPlayerStopReason.UserInteraction);
                    }
                    break;

                default:
                    int slideNumber;
                    if (!int.TryParse(argument, out slideNumber))
                    {
                        Logger.Warn(
                            "Simple slide show player Seek: Didn't understand slide number argument \"" +
                            argument + "\". Expected a positive integer. Ignoring request.");
                        return false;
                    }

                    // "3" seeks index 2. The slide show decides whether the index is in range.
                    if (!_slideShow.SeekSlideIndexAsync(slideNumber - 1))   // Script operates in 1-based indexes
                    {
                        Logger.Warn(
                            "Simple slide show player Seek: Slide number argument \"" +
                            slideNumber + "\". out of range. Ignoring request.");

                        return false;
                    }

                    break;
            }

            // Reset slide effect, just as a regular show,
            if (TryGetPageDurationOverride(out TimeSpan pageDuration))
            {
                StartPageTimer(pageDuration);
            }

            return true;
        }
        #endregion

        #region Dispose Support

        /// <summary>
        /// Disposes resource used by the player.
        /// </summary>
        /// <param name="disposing">True if objects are to be managed, too.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated disposal does nothing.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The current image and the file stream are released before the slide show is
                // dropped.
                DisposeCurrentImage();
                DisposeStream();

                if (_slideShow != null)
                {
                    // Detached so later slide show events cannot reach a disposed player.
                    _slideShow.SlideChanged -= SlideShow_SlideChanged;
                    _slideShow.Error -= SlideShow_Error;
                    _slideShow = null;
                }
            }

            // Call base to complete graceful disposal of any remains.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Dispose the current image and release references.
        /// </summary>
        private void DisposeCurrentImage()
        {
            if (_currentImage != null)
            {
                _currentImage.Dispose();
                // Cleared so repeat calls, and TakeCurrentImage, never see a disposed bitmap.
                _currentImage = null;
            }
        }

        /// <summary>
        /// Dispose the current document stream if any.
        /// </summary>
        private void DisposeStream()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }
        #endregion
    }
}
