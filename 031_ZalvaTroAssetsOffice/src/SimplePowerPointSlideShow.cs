/*
 * Runs a slide show over a loaded presentation: each seek records the new current index and starts
 * a background task that renders that slide scaled to the size given by SetSlideSize, reads its
 * advance time, and raises SlideChanged. The event's bitmap is disposed once handlers return, and
 * any failure in the task is reported through Error instead of being thrown. A process-wide
 * license setup runs before the first presentation loads. Rendering is serialized by a lock, but
 * events from queued seeks are not guaranteed to follow call order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Aspose.Slides;

namespace ZalvaTro.Assets.Office {
	public class SimplePowerPointSlideEventArgs : EventArgs {
		/// <summary>
		/// Handlers that keep the bitmap must copy it or set this field to null, since the show
		/// disposes whatever it still holds afterwards.
		/// </summary>
		public Bitmap Image;
		public readonly TimeSpan Duration;
		public readonly int SlideIndex;

		public SimplePowerPointSlideEventArgs(Bitmap image, TimeSpan duration, int slideIndex) {
			Image = image;
			Duration = duration;
			SlideIndex = slideIndex;
		}
	}

	public class SimplePowerPointSlideShow {
		private static readonly object _licenseLock = new object();
		private static bool _isLicensed;

		private readonly string _path;
		private readonly PowerPointPresentationWrapper _pres;
		private readonly object _renderLock = new object();

		/// <summary>
		/// Zero until SetSlideSize is called, which makes the computed thumbnail size 0 by 0.
		/// </summary>
		private double _slideHeight;
		/// <summary>
		/// -1 means nothing seeked yet, so the first SeekNextSlideAsync goes to slide 0.
		/// </summary>
		private int _slideIndex = -1;
		private double _slideWidth;

		public TimeSpan DefaultSlideDuration { get; set; } = TimeSpan.FromSeconds(10);

		public SimplePowerPointSlideShow(Stream stream, string path, bool isStreamManaged) {
			if (stream == null)
				throw new ArgumentNullException("stream");

			_path = path;
			SetLicense();

			_pres = new PowerPointPresentationWrapper(stream, path, isStreamManaged);
		}

		public string Path {
			get { return _path; }
		}

		public int SlideCount {
			get { return _pres.SlideCount; }
		}

		public void SetSlideSize(double width, double height) {
			_slideWidth = width;
			_slideHeight = height;
		}

		public void SeekFirstSlideAsync() {
			SeekSlideIndexAsync(0);
		}

		public void SeekLastSlideAsync() {
			SeekSlideIndexAsync(SlideCount - 1);
		}

		/// <summary>
		/// At index 0 with canWrap true, this seeks SlideCount - 1; without wrapping it returns
		/// false and nothing changes.
		/// </summary>
		public bool SeekPrevSlideAsync(bool canWrap) {
			int slideIndex = _slideIndex - 1;

			if (slideIndex < 0) {
				if (!canWrap)
					return false;

				slideIndex = SlideCount - 1;
			}

			return SeekSlideIndexAsync(slideIndex);
		}

		public bool SeekNextSlideAsync(bool canWrap) {
			int slideIndex = _slideIndex + 1;

			if (slideIndex >= SlideCount) {
				if (!canWrap)
					return false;

				slideIndex = 0;
			}

			return SeekSlideIndexAsync(slideIndex);
		}

		/// <summary>
		/// Returns true as soon as the index is accepted; rendering errors arrive later through
		/// Error.
		/// </summary>
		public bool SeekSlideIndexAsync(int slideIndex) {
			if (slideIndex < 0 || slideIndex >= SlideCount)
				return false;

			_slideIndex = slideIndex;

			// The tuple snapshots the size at call time, so a later SetSlideSize does not change
			// an already queued render.
			Task.Factory.StartNew(SeekSlideTask, Tuple.Create(slideIndex, _slideWidth, _slideHeight));

			return true;
		}

		private void SeekSlideTask(object arg) {
			try {
				var tuple = (Tuple<int, double, double>)arg;

				int slideIndex = tuple.Item1;
				double desiredWidth = tuple.Item2;
				double desiredHeight = tuple.Item3;

				Bitmap image;
				TimeSpan duration;

				// Serializes access to the shared presentation across concurrently running seek
				// tasks.
				lock (_renderLock) {
					var slide = GetSlide(slideIndex);
					image = CreateSlideImage(slide, desiredWidth, desiredHeight);
					duration = GetSlideDuration(slide);
				}

				var e = new SimplePowerPointSlideEventArgs(image, duration, slideIndex);

				try {
					OnSlideChanged(e);
				}
				finally {
					// Reads the field after handlers run, so a handler that nulls Image takes
					// ownership of the bitmap.
					e.Image?.Dispose();
				}
			}
			catch (Exception ex) {
				// Also catches exceptions thrown by SlideChanged handlers.
				OnError(ContentManager.Util.FieldEventArgs.Create(ex));
			}
		}

		private static TimeSpan GetSlideDuration(PowerPointSlideWrapper slide) {
			var duration = slide.AdvanceTime;

			// Times under 100 ms count as no auto-advance, e.g. 50 ms becomes zero.
			if (duration < TimeSpan.FromMilliseconds(100))
				duration = TimeSpan.Zero;

			return duration;
		}

		public TimeSpan GetSlideDuration(int slideIndex) {
			// Throws ArgumentOutOfRangeException for a bad index and runs outside the render lock.
			return GetSlideDuration( GetSlide(slideIndex) );
		}

		private PowerPointSlideWrapper GetSlide(int slideIndex) {
			if (Logging.IsDebugEnabled)
				Logging.Logger.DebugFormat("SimplePowerPointSlideShow.GetSlide(slideIndex={0})", slideIndex);

			if (slideIndex < 0 || slideIndex >= SlideCount)
				throw new ArgumentOutOfRangeException("slideIndex", "Slide index " + slideIndex + " out of range.");

			return _pres.Slide(slideIndex);
		}

		private Bitmap CreateSlideImage(PowerPointSlideWrapper slide, double desiredWidth, double desiredHeight) {
			SizeF size = _pres.SlideSize;

			// Fits the slide inside the target keeping aspect ratio: a 720x540 slide into
			// 1920x1080 gives ratios 2.667 and 2.0, so 2.0 is used and the thumbnail is 1440x1080.
			double horzRatio = desiredWidth / size.Width;
			double vertRatio = desiredHeight / size.Height;
			double ratio = Math.Min(horzRatio, vertRatio);

			var thumbSize = new Size( (int)Math.Round(ratio * size.Width), (int)Math.Round(ratio * size.Height) );

			return slide.GetThumbnail(thumbSize);
		}

		public event EventHandler<SimplePowerPointSlideEventArgs> SlideChanged;

		protected virtual void OnSlideChanged(SimplePowerPointSlideEventArgs e) {
			SlideChanged?.Invoke(this, e);
		}

		public event EventHandler<ContentManager.Util.FieldEventArgs<Exception>> Error;

		protected virtual void OnError(ContentManager.Util.FieldEventArgs<Exception> e) {
			Error?.Invoke(this, e);
		}

		/// <summary>
		/// Renders synchronously with the current size, without the render lock, and the caller
		/// owns the returned bitmap.
		/// </summary>
		public Bitmap GenerateSingleSlideImage(int slideIndex) {
			var slide = GetSlide(slideIndex);

			return CreateSlideImage(slide, _slideWidth, _slideHeight);
		}

		/// <summary>
		/// Uses raw advance times without the 100 ms threshold; a zero time becomes
		/// DefaultSlideDuration (10000 by default), and fractional milliseconds are truncated.
		/// </summary>
		public int[] GetSlideDurations() {
			var slideDurations = new int[_pres.SlideCount];

			for (int i = 0; i < _pres.SlideCount; i++) {
				slideDurations[i] = (int)_pres.Slide(i).AdvanceTime.TotalMilliseconds;

				if (slideDurations[i] == 0)
					slideDurations[i] = (int)DefaultSlideDuration.TotalMilliseconds;
			}

			return slideDurations;
		}

		private static void SetLicense() {
			// Set the license only once
			lock (_licenseLock) {
				if (_isLicensed)
					return;

				try {
					var lic = new License();

					using (var licenseStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalvaTro.Assets.Aspose.Slides.lic")) {
						lic.SetLicense(licenseStream);
					}

					_isLicensed = true;
				}
				catch (Exception ex) {
					// The failure is only logged and _isLicensed stays false, so the next
					// constructed show tries again.
					Logging.Logger.Error("Error while unlocking Aspose.Slides.", ex);
				}
			}
		}
	}
}
