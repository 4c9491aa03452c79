using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.Pdf;

namespace ZalvaTro.PlayerViewPdf
{
	/// <summary>
	/// Renders PDF pages on a background task and raises SlideChanged or Error on the thread
	/// captured by the synchronization helper.
	/// </summary>
	public class PdfSlideShow : IDisposable
	{
		private static readonly object LicenseLock = new object();
		private static bool _isLicensed;

		readonly object _lock = new object();
		readonly SynchronizationHelper _syncHelper;
		PdfPlayer _player;
		Stream _stream;
		Document _document;
		/// <summary>
		/// Minus one means no page is selected yet, so the first SeekNextPageAsync call goes to
		/// page 0.
		/// </summary>
		int _pageIndex = -1;
		readonly object _readLock = new object();
		bool _isReading;
		bool _isDisposed;

		public PdfSlideShow(PdfPlayer pdfPlayer, bool isStreamManaged)
		{
			_player = pdfPlayer ?? throw new ArgumentNullException("pdfPlayer");
			_stream = File.OpenRead(pdfPlayer.DocumentInfo.FullName);
			_syncHelper = new SynchronizationHelper();

			SetLicense();

			// The license is set before the first document opens so that this document is not read
			// unlicensed.
			_document = new Document(_stream);
			PageCount = _document.Pages.Count;
		}

		public int PageCount { get; }

		public void SeekFirstPageAsync()
		{
			SeekPageIndexAsync(0);
		}

		public void SeekLastPageAsync()
		{
			lock (_lock)
			{
				SeekPageIndexAsync(PageCount - 1);
			}
		}

		public void SeekPrevPageAsync(bool canWrap)
		{
			// ReSharper disable once InconsistentlySynchronizedField
			lock (_lock)
			{
				if (_isDisposed) return;

				// From the initial index of minus one this gives minus two, which wraps to the
				// last page or does nothing.
				int newIndex = (_pageIndex - 1);
				if (newIndex < 0)
				{
					if (!canWrap) return;
					newIndex = PageCount - 1;
				}

				SeekPageIndexAsync(newIndex);
			}
		}

		public bool SeekNextPageAsync(bool canWrap)
		{
			// ReSharper disable once InconsistentlySynchronizedField
			lock (_lock)
			{
				if (_isDisposed) return false;

				int newIndex = (_pageIndex + 1);
				if (newIndex >= PageCount)
				{
					if (!canWrap) return false;
					newIndex = 0;
				}

				return SeekPageIndexAsync(newIndex);
			}
		}

		public bool SeekPageIndexAsync(int pageIndex)
		{
			lock (_lock)
			{
				if (_isDisposed) return false;
				if (pageIndex < 0 || pageIndex >= PageCount) return false;

				if (Logging.IsDebugEnabled) Logging.Logger.DebugFormat("PdfSlideShow.SeekPageIndexAsync(pageIndex={0})", pageIndex);

				_pageIndex = pageIndex;

				// Each seek starts its own task, and a task reads _pageIndex only when it runs, so
				// fast seeks can render the latest page more than once.
				Task.Factory.StartNew(ReadCurrentPageSerialized);

				return true;
			}
		}

		private void ReadCurrentPageSerialized()
		{
			// Renders run one at a time so they never share the document or the reading flag.
			lock (_readLock)
			{
				ReadCurrentPage();
			}
		}

		private void ReadCurrentPage()
		{
			int pageIndex;
			Stream stream;
			Document document;

			lock (_lock)
			{
				// The task may start after Dispose, and then there is no document left to read.
				if (_isDisposed) return; // Already disposed.

				pageIndex = _pageIndex;
				stream = _stream;
				document = _document;

				// This flag tells Dispose to leave the stream and document to this thread while it
				// renders without holding the lock.
				_isReading = true;
			}

			Stream imageStream = null;
			Exception readException = null;

			try
			{
				// This is the new code for the printing of PDFs.  You would think we could just use this for general rendering, however, 
				// when preformed a rendering many times, aspose seems to run out of memory, thus it blows up.  Thus we just cache it to disk and
				// run it through the old code less often.
				var key = (DynamicUrl)_player.TypedContent.DynamicUrl.Clone();
				// The page index is added to the content URL so each page gets its own cache
				// entry.
				key.Query.Add("␈_pageIndex", new DynamicUrlLiteral(pageIndex.ToString()));

				FileInfo slideInfo;
				// A cached image is reused only if it is newer than the PDF, so an edited document
				// is rendered again.
				if (_player.TryGetSlideInfo(key, out slideInfo) && (slideInfo.LastWriteTime > _player.DocumentInfo.LastWriteTime))
				{
					// This slide has been used before.  Use it.
					imageStream = File.OpenRead(slideInfo.FullName);
				}
				else
				{
					// Generate an image stream and use it.
					imageStream = GetImageStream(document, pageIndex, false);

					// StoreSlide is only given a seekable stream.
					if (imageStream.CanSeek)
						_player.StoreSlide(key, imageStream);
				}
			}
			catch (Exception ex)
			{
				readException = ex;
			}

			bool isDisposed;

			lock (_lock)
			{
				_isReading = false;
				isDisposed = _isDisposed;
			}

			// Dispose saw _isReading set and skipped cleanup, so this thread has to release the
			// stream and document.
			if (isDisposed)
			{
				// Caller is not interested in the data.  We can discard it here.
				DisposeStreamAndDocument(stream, document);
			}
			else if (readException != null)
			{
				// This runs the event callback in the main thread.
				Logging.Logger.Error("Error reading PDF page.", readException);
				_syncHelper.Post(OnError, FieldEventArgs.Create(readException));
			}
			else
			{
				// This runs the event callback in the main thread.
				_syncHelper.Post(RaiseSlideChanged, imageStream);
			}
		}

		internal static Stream GetImageStream(Document document, int pageIndex, bool forPrint)
		{
			// Aspose page collections start at 1, while pageIndex starts at 0.
			var page = document.Pages[pageIndex + 1];

			// The view image is sized to the trim box in points, rounded, for example 612 by 792
			// for a Letter page.
			int w = (int)Math.Round(page.TrimBox.Width);
			int h = (int)Math.Round(page.TrimBox.Height);

			Stream imageStream = new MemoryStream();

			if (forPrint)
			{
				// If we are printing the image, just use the full resolution for this page.
				var primDevice = new PngDevice();
				primDevice.Process(page, imageStream);
			}
			else
			{    // If we are using the version for view, we limit the resolution so it works faster by using 96 dpi.
				var print96Device = new PngDevice(w, h, new Resolution(96));
				print96Device.Process(page, imageStream);
			}

			imageStream.Position = 0;
			return imageStream;
		}

		private void RaiseSlideChanged(Stream imageStream)
		{
			// The event args, and with them the image stream, are disposed once the handlers
			// return.
			using (var e = new PdfSlideEventArgs(imageStream))
			{
				OnSlideChanged(e);
			}
		}

		public event EventHandler<PdfSlideEventArgs> SlideChanged;

		protected virtual void OnSlideChanged(PdfSlideEventArgs e)
		{
			var handler = SlideChanged;
			handler?.Invoke(this, e);
		}

		public event EventHandler<FieldEventArgs<Exception>> Error;

		protected virtual void OnError(FieldEventArgs<Exception> e)
		{
			var handler = Error;
			handler?.Invoke(this, e);
		}

		//++ IDisposable

		~PdfSlideShow()
		{
			Dispose(false);
		}

		/// <summary>
		/// Release the resources consumed by this class.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The finalizer path does nothing, since the stream and document may already have been
			// finalized.
			if (!disposing)
				return;

			bool isReading;
			Stream stream;
			Document document;

			lock (_lock)
			{
				if (_isDisposed)
					return;

				isReading = _isReading;
				stream = _stream;
				_stream = null;
				document = _document;
				_document = null;
				_isDisposed = true;
			}

			if (!isReading)
			{
				// NOTE: If we are reading, we defer the disposal.  We don't want to violently tear a reader down
				// since it would throw a potentially difficult to diagnose exception in the reader thread since 
				// we will be releasing resources out from under it.  We don't want to use bad coding practices to get 
				// around the problem like Catch-Try (Throw.) since it would swallow the original source of the 
				// problem and just give an unexpected exception somewhere else.  This makes the code a little more 
				// complicated in the reader thread since it needs to check if we are disposed or not and release the 
				// resources when it is done. However, this is bit a trade-off since otherwise we may be crashing
				// because of an existing problem that may be difficult to track down.
				DisposeStreamAndDocument(stream, document);
			}
		}

		private void DisposeStreamAndDocument(IDisposable stream, IDisposable document)
		{
			// The file stream opened by the constructor and the document are always disposed.
			if (stream != null)
			{
				try
				{
					stream.Dispose();
				}
				catch (Exception ex)
				{
					Logging.Logger.Warn("PdfSlideShow: Error disposing stream.", ex);
				}
			}

			if (document != null)
			{
				try
				{
					document.Dispose();
				}
				catch (Exception ex)
				{
					Logging.Logger.Warn("PdfSlideShow: Error disposing document.", ex);
				}
			}
		}

		private static void SetLicense()
		{
			lock (LicenseLock)
			{
				// The license is set once per process; after a failure every new slide show tries
				// again.
				if (_isLicensed)
					return;

				try
				{
					// #FF-10542 - Use the embedded license file.
					var license = new License();
					using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalvaTro.PlayerViewPdf.Aspose.Pdf.lic"))
					{
						license.SetLicense(stream);
					}

					_isLicensed = true;
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Error while unlocking Aspose.PDF.", ex);
				}
			}
		}
	}
}
