using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ContentManager.Util;

namespace ZalvaTro.PlayerViewPdf
{
	/// <summary>
	/// Represents the event arguments for the <see cref="PdfSlideShow.SlideChanged"/> event.  Also a convenient factory
	/// place to create an <see cref="ImageSource"/> from a PDF slide image.
	/// </summary>
	/// <remarks>
	/// Unlike other players' SlideChanged event arguments, this one returns a stream and a factory method to create
	/// the actual image.  Sometimes a power point will hang trying to render a slide for printing.  Thus the enhanced
	/// print process uses generates a stream for the upcoming page.  Thus returning a stream will allow the slide to
	/// be rendered once without changing our long-standing architecture ... or waiting weeks for that.
	/// </remarks>
	public class PdfSlideEventArgs : EventArgs, IDisposable
	{
		/// <summary>
		/// The stream is owned by this instance and disposed with it, so any image must be created
		/// before the event handlers return.
		/// </summary>
		readonly Stream _imageStream;

		public PdfSlideEventArgs(Stream imageStream)
		{
			_imageStream = imageStream ?? throw new ArgumentNullException("imageStream");
		}

		public ImageSource CreateImage()
		{
			return CreateImage(_imageStream);
		}

		internal static ImageSource CreateImage(Stream imageStream)
		{
			var source = new BitmapImage();

			source.BeginInit();
			// OnLoad decodes the whole stream during EndInit, so the returned image stays valid
			// after the stream is disposed.
			source.CacheOption = BitmapCacheOption.OnLoad;
			// Decode failures are only logged; the caller still gets an image, but it may be
			// empty.
			source.DecodeFailed += (_, e) => { Logging.Logger.Warn("Error decoding PDF page image.", e.ErrorException); };
			source.StreamSource = imageStream;
			source.EndInit();

			return source;
		}

		/// <summary>
		/// Dispose of the <see cref="PdfSlideEventArgs" />'s <see cref="Stream" />.
		/// </summary>
		public void Dispose()
		{
			_imageStream?.Dispose();
		}
	}
}
