// Stand-in for the paid Aspose.Pdf library (not its code): PngDevice and Resolution. No renderer:
// a page comes out as a blank white PNG of the page's size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Aspose.Pdf.Devices {
	public class Resolution {
		public Resolution(int value) {
			X = value;
			Y = value;
		}

		public int X { get; }
		public int Y { get; }
	}

	public class PngDevice {
		private const double PointsPerInch = 72;
		private readonly int _width;
		private readonly int _height;
		private readonly Resolution _resolution;

		/// <summary>Sized from the page at 150 dpi.</summary>
		public PngDevice() : this(0, 0, new Resolution(150)) {
		}

		public PngDevice(int width, int height, Resolution resolution) {
			_width = width;
			_height = height;
			_resolution = resolution ?? throw new ArgumentNullException("resolution");
		}

		public void Process(Page page, Stream output) {
			if (page == null)
				throw new ArgumentNullException("page");
			if (output == null)
				throw new ArgumentNullException("output");

			int w = _width > 0 ? _width : Math.Max(1, (int)Math.Round(page.TrimBox.Width * _resolution.X / PointsPerInch));
			int h = _height > 0 ? _height : Math.Max(1, (int)Math.Round(page.TrimBox.Height * _resolution.Y / PointsPerInch));

			using (var bitmap = new Bitmap(w, h)) {
				bitmap.SetResolution(_resolution.X, _resolution.Y);
				using (var g = Graphics.FromImage(bitmap))
					g.Clear(Color.White);
				bitmap.Save(output, ImageFormat.Png);
			}
		}
	}
}
