using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Encapsulates multipart/form-data POST parameters (http://www.w3.org/TR/html401/interact/forms.html#h-17.13.4.2)
	/// </summary>
	public class PostData
	{
		/// <summary>
		/// A list of POST data parameters.
		/// </summary>
		public IList<PostDataParam> Params
		{
			get { return _params; }
			set { _params = value; }
		}

		/// <summary>
		/// Write the POST data to the passed stream.
		/// </summary>
		/// <param name="encoding">The encoding to use for text in the stream.</param>
		/// <param name="stream">THe stream to write to.</param>
		public void ToStream(Encoding encoding, Stream stream)
		{
			// Each part is preceded by Delimiter and the body ends with EndBoundary.
			// ContentStoreUploader computes Content-Length from this same layout, so the two must
			// change together.
			foreach (PostDataParam param in _params)
			{
				// write delimiter
				byte[] buffer = encoding.GetBytes(Delimiter);
				stream.Write(buffer, 0, buffer.Length);

				// write parameter
				param.ToStream(encoding, stream);
			}

			byte[] endBoundaryBytes = encoding.GetBytes(EndBoundary);
			stream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
		}

		/// <summary>
		/// Returns the byte array representing the post data request.
		/// </summary>
		/// <param name="encoding">The encoding to use for text in the stream.</param>
		/// <returns></returns>
		public byte[] GetBytes(Encoding encoding)
		{
			// Buffers the entire body, including any file parts, in memory.
			using (MemoryStream mem = new MemoryStream())
			{
				foreach (PostDataParam param in _params)
				{
					byte[] buf = encoding.GetBytes(Delimiter);
					mem.Write(buf, 0, buf.Length);

					buf = param.GetBytes(encoding);
					mem.Write(buf, 0, buf.Length);
				}

				byte[] endBoundaryBytes = encoding.GetBytes(EndBoundary);
				mem.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);

				return mem.ToArray();
			}
		}


		/// <summary>
		/// One GUID per process, shared by every PostData. The request's Content-Type header must
		/// name this same value.
		/// </summary>
		public static readonly string Boundary = Guid.NewGuid().ToString();
		/// <summary>
		/// Always 40 bytes: "--", 36 GUID characters, CRLF. EndBoundary is 42.
		/// </summary>
		public static readonly string Delimiter = "--" + Boundary + "\r\n";
		public static readonly string EndBoundary = "--" + Boundary + "--\r\n";

		private IList<PostDataParam> _params = new List<PostDataParam>();
	}
}
