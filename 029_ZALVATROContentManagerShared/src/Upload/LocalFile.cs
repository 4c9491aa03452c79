/*
 * Wraps a local file path as an upload source whose read stream is opened on first access to
 * InputStream and then reused, so all callers share one stream and its position. Dispose or the
 * finalizer closes that stream, and _lock keeps opening and closing from racing.
 */
using System;
using System.IO;

namespace ZALVATRO.ContentManagerShared.Upload
{
	using ContentManager.DataModel;

	/// <summary>
	/// Represted a Local File used in the upload process.
	/// </summary>
	public class LocalFile : IUploadFile, IDisposable
	{
		private readonly string _fileName;
		private readonly DynamicUrl _downloadUrl;
		private Stream _inputStream;
		private long _contentLength = -1L;
		private object _lock = new object();

		public LocalFile(string filePath)
		{
			_fileName = filePath;
		}

		~LocalFile()
		{
			Dispose(false);
		}

		public LocalFile(string filePath, DynamicUrl downloadUrl)
		{
			_fileName = filePath;
			_downloadUrl = downloadUrl;
		}

		#region IUploadFile Members

		public string FileName
		{
			get { return _fileName; }
		}

		public long ContentLength
		{
			get { return _contentLength; }
		}

		public DynamicUrl DownloadUrl
		{
			get { return _downloadUrl; }
		}

		public Stream InputStream
		{
			get
			{
				lock (_lock)
				{
					// A failed open throws here and leaves _inputStream null, so a later access
					// tries again.
					if (_inputStream == null)
					{
						_inputStream = new FileStream(_fileName, FileMode.Open, FileAccess.Read);
					}
					return _inputStream;
				}
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			Stream tobeDisposedInputStream = null;

			lock (_lock)
			{
				tobeDisposedInputStream = _inputStream;
				_inputStream = null;
			}

			if (tobeDisposedInputStream != null)
			{
				tobeDisposedInputStream.Close();
			}
		}

		#endregion
	}
}
