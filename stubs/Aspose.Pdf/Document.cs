// Stand-in for the paid Aspose.Pdf library (not its code): Document, its pages and their boxes.
// Pages are found by a plain scan of the file (and of its Flate-compressed streams) for
// "/Type /Page" dictionaries; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Pdf {
	public class Document : IDisposable {
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private static readonly Regex PageType = new Regex(@"/Type\s*/Page(?![A-Za-z])");
		private static readonly Regex FlateStream = new Regex(@"/FlateDecode[^>]*>>\s*stream\r?\n", RegexOptions.Compiled);
		private static readonly Rectangle Letter = new Rectangle(0, 0, 612, 792);

		private PageCollection _pages;

		/// <summary>Reads the PDF from the stream's current position; the stream stays open.</summary>
		public Document(Stream stream) {
			if (stream == null)
				throw new ArgumentNullException("stream");

			byte[] data;
			using (var copy = new MemoryStream()) {
				stream.CopyTo(copy);
				data = copy.ToArray();
			}

			string text = Latin1.GetString(data);
			if (!text.StartsWith("%PDF-", StringComparison.Ordinal))
				throw new InvalidDataException("The stream does not hold a PDF document.");

			var pages = new List<Page>();
			var texts = new List<string> { text };
			foreach (Match m in FlateStream.Matches(text))
				texts.Add(Inflate(data, m.Index + m.Length));

			// A page without a box of its own inherits it; the first MediaBox of the file stands in for the page tree's.
			Rectangle fallback = null;
			foreach (string t in texts)
				fallback = fallback ?? FindBox(t, "MediaBox");
			fallback = fallback ?? Letter;

			foreach (string t in texts) {
				foreach (Match m in PageType.Matches(t)) {
					string dict = EnclosingDictionary(t, m.Index);
					pages.Add(new Page(FindBox(dict, "TrimBox") ?? FindBox(dict, "MediaBox") ?? fallback));
				}
			}

			_pages = new PageCollection(pages);
		}

		public PageCollection Pages {
			get {
				if (_pages == null)
					throw new ObjectDisposedException("Document");
				return _pages;
			}
		}

		public void Dispose() {
			_pages = null;
		}

		private static string Inflate(byte[] data, int start) {
			try {
				// Skips the two-byte zlib header; DeflateStream reads the raw deflate data after it.
				using (var input = new MemoryStream(data, start + 2, data.Length - start - 2))
				using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
				using (var output = new MemoryStream()) {
					deflate.CopyTo(output);
					return Latin1.GetString(output.ToArray());
				}
			}
			catch (Exception) {
				// Not every compressed stream holds objects (images, fonts): one that does not inflate is skipped.
				return string.Empty;
			}
		}

		private static string EnclosingDictionary(string text, int index) {
			int depth = 0, start = 0;
			for (int i = index; i > 0; i--) {
				if (text[i] == '>' && text[i - 1] == '>') { depth++; i--; }
				else if (text[i] == '<' && text[i - 1] == '<') {
					if (depth == 0) { start = i - 1; break; }
					depth--; i--;
				}
			}

			depth = 0;
			for (int i = index; i < text.Length - 1; i++) {
				if (text[i] == '<' && text[i + 1] == '<') { depth++; i++; }
				else if (text[i] == '>' && text[i + 1] == '>') {
					if (depth == 0) return text.Substring(start, i + 2 - start);
					depth--; i++;
				}
			}

			return text.Substring(start);
		}

		private static Rectangle FindBox(string text, string name) {
			var m = Regex.Match(text, "/" + name + @"\s*\[\s*([-+\d.]+)\s+([-+\d.]+)\s+([-+\d.]+)\s+([-+\d.]+)\s*\]");
			if (!m.Success)
				return null;

			double[] v = new double[4];
			for (int i = 0; i < 4; i++)
				v[i] = double.Parse(m.Groups[i + 1].Value, CultureInfo.InvariantCulture);
			return new Rectangle(v[0], v[1], v[2], v[3]);
		}
	}

	/// <summary>The pages of a document, numbered from 1.</summary>
	public class PageCollection {
		private readonly List<Page> _pages;

		internal PageCollection(List<Page> pages) {
			_pages = pages;
		}

		public int Count => _pages.Count;

		public Page this[int number] {
			get {
				if (number < 1 || number > _pages.Count)
					throw new IndexOutOfRangeException("Page number " + number + " is not in 1.." + _pages.Count + ".");
				return _pages[number - 1];
			}
		}
	}

	public class Page {
		internal Page(Rectangle trimBox) {
			TrimBox = trimBox;
		}

		/// <summary>In points.</summary>
		public Rectangle TrimBox { get; }
	}

	public class Rectangle {
		public Rectangle(double llx, double lly, double urx, double ury) {
			LLX = llx; LLY = lly; URX = urx; URY = ury;
		}

		public double LLX { get; }
		public double LLY { get; }
		public double URX { get; }
		public double URY { get; }
		public double Width => Math.Abs(URX - LLX);
		public double Height => Math.Abs(URY - LLY);
	}
}
