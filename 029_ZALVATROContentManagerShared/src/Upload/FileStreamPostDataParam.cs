using System;
using System.IO;
using System.Text;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Defines a POST parameter which uses a Stream.
	/// </summary>
	public class FileStreamPostDataParam : PostDataParam
	{
		private string _fileName;
		private Stream _fileStream;

		/// <summary>
		/// Initializes a new instance of FileStreamPostDataParam using specified parameters.
		/// </summary>
		/// <param name="name">The name of the POST parameter.</param>
		/// <param name="fileName">The name of the file.</param>
		/// <param name="fileStream">The FileStream being uploaded.</param>
		public FileStreamPostDataParam(string name, string fileName, Stream fileStream)
			: base(name)
		{
			_fileName = fileName;
			_fileStream = fileStream;
		}


		/// <summary>
		/// The filename of the POST file parameter.
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
		}

		/// <summary>
		/// The string representing the POST file parameter header.
		/// </summary>
		public override string Header
		{
			get
			{
				// Always declares application/octet-stream. The blank line ending the header
				// separates it from the file bytes.
				return String.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"" + NewLine + "Content-Type: application/octet-stream" + NewLine + NewLine, Name, FileName);
			}
		}

		/// <summary>
		/// Writes the POST file parameter to the passed stream.
		/// </summary>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="stream">The stream to use.</param>
		public override void ToStream(Encoding encoding, Stream stream)
		{
			// Reads from the stream's current position to its end and does not rewind, so a second
			// call sends no file bytes.
			byte[] buf = encoding.GetBytes(Header);
			stream.Write(buf, 0, buf.Length);
			int len = 0;

			// 2 << 15 = 65,536 bytes per read.
			buf = new byte[2 << 15];
			while ((len = _fileStream.Read(buf, 0, buf.Length)) > 0)
			{
				stream.Write(buf, 0, len);
			}

			buf = encoding.GetBytes(NewLine);
			stream.Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// Returns the POST file parameter represented as bytes.
		/// </summary>
		/// <param name="encoding">The encoding to use.</param>
		/// <returns>The array of bytes representing the POST file parameter.</returns>
		public override byte[] GetBytes(Encoding encoding)
		{
			using (MemoryStream mem = new MemoryStream())
			{
				byte[] buf = encoding.GetBytes(Header);
				mem.Write(buf, 0, buf.Length);

				int len = 0;
				// The whole file is held in memory here, in both the MemoryStream and the returned
				// array.
				buf = new byte[2 << 15];
				while ((len = _fileStream.Read(buf, 0, buf.Length)) > 0)
				{
					mem.Write(buf, 0, len);
				}

				// Rewinds so ToStream can send the file after it has been measured. The stream
				// must support seeking, or this throws.
				_fileStream.Seek(0, SeekOrigin.Begin);

				buf = encoding.GetBytes(NewLine);
				mem.Write(buf, 0, buf.Length);

				return mem.ToArray();
			}
		}
	}
}
