using System.Text;
using System.IO;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Defines a POST parameter
	/// </summary>
	public abstract class PostDataParam
	{
		/// <summary>
		/// Multipart headers and parts are separated by CRLF. ToStream and GetBytes must yield
		/// identical bytes, because one may be used to size the body the other writes.
		/// </summary>
		public const string NewLine = "\r\n";

		private string _name;

		/// <summary>
		/// Initializes a new instance of PostDataParam with the specified parameters
		/// </summary>
		/// <param name="name">The name of the POST parameter.</param>
		public PostDataParam(string name)
		{
			_name = name;
		}

		/// <summary>
		/// The name of the POST parameter.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// The string representing the POST parameter.
		/// </summary>
		public abstract string Header { get; }

		/// <summary>
		/// Writes the POST parameter to the passed stream.
		/// </summary>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="stream">The stream to use.</param>
		public abstract void ToStream(Encoding encoding, Stream stream);

		/// <summary>
		/// Returns the POST parameter represented as bytes.
		/// </summary>
		/// <param name="encoding">The encoding to use.</param>
		/// <returns>The array of bytes representing the POST parameter.</returns>
		public abstract byte[] GetBytes(Encoding encoding);
	}
}
