/*
 * Opens a PDF from a caller-supplied stream and renders single pages on demand as WPF images,
 * reusing the slide show's print render path and the event-args image factory. The reader owns the
 * stream and releases it with the document.
 */
using System.IO;
using System.Windows.Media;
using Aspose.Pdf;

namespace ZalvaTro.PlayerViewPdf
{
	public class PdfStreamReader : IDisposable
	{
		private readonly Document _document;
		private readonly Stream _stream;

		public PdfStreamReader(Stream stream)
		{
			_stream = stream ?? throw new ArgumentNullException(nameof(stream));
			_document = new Document(stream);
		}

		public int PageCount => _document.Pages.Count;

		public ImageSource GetImage(int pageNumber)
		{
			// Page numbers are zero-based: for three pages, 0 to 2 are valid, and GetImageStream
			// adds one for the one-based page collection.
			if (pageNumber < 0 || pageNumber >= PageCount)
				throw new ArgumentException($"Invalid page number. Maximum number of pages is {PageCount}.");

			// Disposing this stream is fine because CreateImage's OnLoad cache decodes the image
			// during EndInit.
			using (var stream = PdfSlideShow.GetImageStream(_document, pageNumber, true))
			{
				return PdfSlideEventArgs.CreateImage(stream);
			}
		}

		~PdfStreamReader()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool IsDisposed { get; set; }

		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			// Only explicit Dispose releases the stream and document; finalization just marks the
			// reader disposed.
			if (disposing)
			{
				try
				{
					_stream.Dispose();
				}
				catch (Exception ex)
				{
					Logging.Logger.Warn("PdfStreamReader: Error disposing of stream.", ex);
				}

				try
				{
					_document.Dispose();
				}
				catch (Exception ex)
				{
					Logging.Logger.Warn("PdfStreamReader: Error disposing of document.", ex);
				}
			}

			IsDisposed = true;
		}
	}
}
