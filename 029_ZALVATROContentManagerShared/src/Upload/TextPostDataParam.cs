using System.Text;
using System.IO;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Defines a POST text parameter.
	/// </summary>
	public class TextPostDataParam : PostDataParam
	{
		private string _value;

		/// <summary>
		/// Initializes a new instance of TextPostDataParam using specified parameters.
		/// </summary>
		/// <param name="name">The name of the POST parameter.</param>
		/// <param name="value">The text value of the POST parameter.</param>
		public TextPostDataParam(string name, string value)
			: base(name)
        {
            _value = value;
        }

        /// <summary>
        /// The POST parameter text value.
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

		/// <summary>
		/// The string representing the POST parameter.
		/// </summary>
		public override string Header
		{
			// The empty line after the Content-Disposition line separates the header from the
			// value.
			get { return "Content-Disposition: form-data; name=\"" + Name + "\"" + NewLine + NewLine; }
		}

        /// <summary>
        /// Returns the POST text parameter in text form.
        /// </summary>
        /// <returns></returns>
        public virtual string GetText()
		{
			// ContentStoreUploader counts these exact characters for Content-Length. An override
			// must keep GetBytes and ToStream consistent with it. A null Value contributes
			// nothing.
			return Header + Value + NewLine;
		}

		/// <summary>
		/// Writes the POST parameter to the passed stream.
		/// </summary>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="stream">The stream to use.</param>
		public override void ToStream(Encoding encoding, Stream stream)
		{
			// Writes exactly GetBytes, so the measured and sent sizes agree.
			byte[] buf = GetBytes(encoding);
			stream.Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// Returns the POST parameter represented as bytes.
		/// </summary>
		/// <param name="encoding">The encoding to use.</param>
		/// <returns>The array of bytes representing the POST parameter.</returns>
		public override byte[] GetBytes(Encoding encoding)
		{
			return encoding.GetBytes(GetText());
		}
	}
}
