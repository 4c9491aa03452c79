using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ZalvaTro.PlayerViewPdf;

namespace ZalvaTro.PlayerViewWpf.Pdf
{
	/// <summary>
	/// Document paginator to be used with a <see cref="Printer"/> to print
	/// a <see cref="PdfPlayer"/> to an XPS document writer or a physical printer.
	/// </summary>
	/// <seealso cref="PdfPlayerView.Print"/>
	class PdfDocumentPaginator : PlayerViewDocumentPaginator
	{
		private PdfStreamReader _reader;

		/// <summary>Initializes a new instance of the <see cref="PdfDocumentPaginator" /> class.</summary>
		/// <param name="path">The path of the document to be printed.</param>
		/// <param name="printer">The printer to which this pager will send print jobs.</param>
		public PdfDocumentPaginator(string path, Printer printer)
			: base(printer)
		{
			// The file stream is handed to the reader and released when the reader is disposed.
			var stream = File.OpenRead(path);
			_reader = new PdfStreamReader(stream);
		}

		/// <summary>Gets a value indicating whether <see cref="PageCount"/> is accurate.</summary>
		/// <value>Always <see langword="true"/>.</value>
		public override bool IsPageCountValid
		{
			get { return true; }
		}

		/// <summary>Gets a count of the number of pages currently formatted.
		/// <see cref="IsPageCountValid"/> indicates whether <see cref="PageCount"/> is accurate.</summary>
		/// <value>The count of formatted pages.</value>
		public override int PageCount
		{
			get { return _reader.PageCount; }
		}

		/// <summary>When overridden in a derived class, returns the <see cref="DocumentPage"/> for the specified
		/// page number.</summary>
		/// <param name="pageNumber">The zero-based page number of the document page that is needed.</param>
		/// <returns>The <see cref="DocumentPage"/> for the specified <paramref name="pageNumber"/>.</returns>
		public override DocumentPage GetPage(int pageNumber)
		{
			var imageSource = _reader.GetImage(pageNumber);
			var box = ContentBox;

			// The page image is capped at both the content box and its own pixel size, so Uniform
			// stretch can shrink a page to fit but never enlarge it.
			UIElement content = new Image
			{
				Source = imageSource,
				MaxWidth = Math.Min(box.Width, imageSource.Width),
				MaxHeight = Math.Min(box.Height, imageSource.Height),
				HorizontalAlignment = HorizontalAlignment.Center,
				Stretch = Stretch.Uniform
			};

			return CreateDocumentPage(content, PageSize);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The field is cleared before disposing, so a repeated Dispose skips the reader.
				// An error while disposing is logged and does not stop base cleanup.
				var reader = _reader;
				_reader = null;
				if (reader != null)
				{
					try
					{
						reader.Dispose();
					}
					catch (Exception ex)
					{
						Logging.Logger.Error("PDF Printer: Error disposing of PDF image source.", ex);
					}
				}
			}

			base.Dispose(disposing);
		}
	}
}
