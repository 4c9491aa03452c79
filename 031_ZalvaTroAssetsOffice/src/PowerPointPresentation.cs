/*
 * Loads a PowerPoint file from a stream with Aspose.Slides and exposes slide count, slide size,
 * saving, and per-slide wrappers that render a thumbnail and report the slide's advance time. The
 * constructor accepts only the four listed extensions, and disposes the stream once loading
 * succeeds if the caller hands over ownership.
 */
using System;
using System.Drawing;
using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace ZalvaTro.Assets.Office {
	internal class PowerPointPresentationWrapper {
		public PowerPointPresentationWrapper(Stream stream, string path, bool isStreamManaged) {
			// The extension includes the dot and is lowercased, so "Deck.PPTX" yields ".pptx" and
			// passes the check.
			string ext = Path.GetExtension(path).ToLower();

			var opt = new LoadOptions(LoadFormat.Auto);

			if (ext == ".ppt" || ext == ".pps" || ext == ".pptx" || ext == ".ppsx") {
				try {
					Pres = new Presentation(stream, opt);
				}
				catch {
					// A non-seekable stream cannot be rewound after the first attempt consumed
					// bytes, so the original exception is rethrown.
					if (!stream.CanSeek)
						throw;

					Logging.Logger.Warn("Simple slide show: Failed to open file with extension \"" + ext + "\".");

					// The failed load is retried once from the stream start; a second failure
					// propagates.
					stream.Seek(0, SeekOrigin.Begin);
					Pres = new Presentation(stream, opt);
				}
			}
			else
				throw new ArgumentException("Unknown PowerPoint file extension \"" + ext + "\".");

			// Disposal happens only after a successful load; when loading throws, the stream is
			// left open here.
			if (isStreamManaged) {
				stream.Dispose();
			}
		}

		private Presentation Pres { get; }

		public void Save(string outputPath, SaveFormat format) {
			Pres.Save(outputPath, format);
		}

		public int SlideCount {
			get { return Pres.Slides.Count; }
		}

		public SizeF SlideSize {
			get { return Pres.SlideSize.Size; }
		}

		public PowerPointSlideWrapper Slide(int index) {
			return new PowerPointSlideWrapper(Pres.Slides[index]);
		}
	}

	internal class PowerPointSlideWrapper {
		public PowerPointSlideWrapper(ISlide slide) {
			Slide = slide;
		}

		private ISlide Slide { get; }

		public Bitmap GetThumbnail(Size imageSize) {
			return Slide.GetThumbnail(imageSize);
		}

		public TimeSpan AdvanceTime {
			get {
				// AdvanceAfterTime is taken as milliseconds.
				return TimeSpan.FromMilliseconds(Slide.SlideShowTransition.AdvanceAfterTime);
			}
		}

	}

}
