// Stand-in for the paid Aspose.Slides library (not its code): reads a .pptx as a zip for its
// slides, slide size and advance times; renders a slide as a plain white image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Aspose.Slides.Export;

namespace Aspose.Slides {
	public class Presentation : IDisposable {
		private static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
		private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		private static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";
		private const float EmuPerPoint = 12700f;

		private readonly byte[] _data;

		public Presentation(Stream stream, LoadOptions options) {
			using (var copy = new MemoryStream()) {
				stream.CopyTo(copy);
				_data = copy.ToArray();
			}

			var slides = new List<ISlide>();

			// Only the zip-based formats are read; a .ppt (or anything else) is not a zip and throws here.
			using (var zip = new ZipArchive(new MemoryStream(_data), ZipArchiveMode.Read)) {
				var pres = ReadXml(zip, "ppt/presentation.xml");
				var rels = ReadXml(zip, "ppt/_rels/presentation.xml.rels").Root.Elements(Rel + "Relationship")
					.ToDictionary(e => (string)e.Attribute("Id"), e => (string)e.Attribute("Target"));

				var sz = pres.Root.Element(P + "sldSz");
				SlideSize = new SlideSize(sz == null
					? new SizeF(720, 540)
					: new SizeF((float)(long)sz.Attribute("cx") / EmuPerPoint, (float)(long)sz.Attribute("cy") / EmuPerPoint));

				var ids = pres.Root.Element(P + "sldIdLst");
				foreach (var id in ids == null ? Enumerable.Empty<XElement>() : ids.Elements(P + "sldId")) {
					string target = rels[(string)id.Attribute(R + "id")].TrimStart('/');
					string entry = target.StartsWith("ppt/") ? target : "ppt/" + target;

					var transition = ReadXml(zip, entry).Descendants(P + "transition").FirstOrDefault();
					slides.Add(new Slide(new SlideShowTransition((long?)transition?.Attribute("advTm") ?? 0)));
				}
			}

			Slides = new SlideCollection(slides);
		}

		private static XDocument ReadXml(ZipArchive zip, string entryName) {
			var entry = zip.GetEntry(entryName) ?? throw new InvalidDataException("Missing part \"" + entryName + "\".");

			using (var s = entry.Open())
				return XDocument.Load(s);
		}

		public ISlideCollection Slides { get; }

		public ISlideSize SlideSize { get; }

		/// <summary>
		/// Only the package as loaded can be written back; no other format is made by the stand-in.
		/// </summary>
		public void Save(string fname, SaveFormat format) {
			if (format != SaveFormat.Pptx)
				throw new NotSupportedException("Saving as " + format + " is not available.");

			File.WriteAllBytes(fname, _data);
		}

		public void Dispose() {
		}
	}
}
