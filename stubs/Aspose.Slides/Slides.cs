// Stand-in for the paid Aspose.Slides library (not its code): slides, their collection, size
// and transition, as part 031 calls them.
using System.Collections.Generic;
using System.Drawing;

namespace Aspose.Slides {
	public interface ISlideCollection {
		int Count { get; }
		ISlide this[int index] { get; }
	}

	public interface ISlideSize {
		SizeF Size { get; }
	}

	public interface ISlideShowTransition {
		/// <summary>Time in milliseconds before the slide advances.</summary>
		long AdvanceAfterTime { get; set; }
	}

	public interface ISlide {
		ISlideShowTransition SlideShowTransition { get; }
		Bitmap GetThumbnail(Size imageSize);
	}

	internal class SlideCollection : ISlideCollection {
		private readonly IList<ISlide> _slides;

		public SlideCollection(IList<ISlide> slides) {
			_slides = slides;
		}

		public int Count {
			get { return _slides.Count; }
		}

		public ISlide this[int index] {
			get { return _slides[index]; }
		}
	}

	internal class SlideSize : ISlideSize {
		public SlideSize(SizeF size) {
			Size = size;
		}

		public SizeF Size { get; }
	}

	internal class SlideShowTransition : ISlideShowTransition {
		public SlideShowTransition(long advanceAfterTime) {
			AdvanceAfterTime = advanceAfterTime;
		}

		public long AdvanceAfterTime { get; set; }
	}

	internal class Slide : ISlide {
		public Slide(ISlideShowTransition transition) {
			SlideShowTransition = transition;
		}

		public ISlideShowTransition SlideShowTransition { get; }

		/// <summary>
		/// No renderer here: the image has the asked size and a white background.
		/// </summary>
		public Bitmap GetThumbnail(Size imageSize) {
			var bitmap = new Bitmap(imageSize.Width, imageSize.Height);

			using (var g = Graphics.FromImage(bitmap))
				g.Clear(Color.White);

			return bitmap;
		}
	}
}
