// Stand-in for SharpVectors (SharpVectors.Renderers.Wpf.WpfDrawingSettings, SharpVectors.Converters.FileSvgReader),
// an SVG renderer that no registry serves. Called members only, written from WpfImageConverter. A renderer: plain
// stand-in. Read parses the SVG root's size (width/height, else viewBox) and returns a drawing of that size with a
// transparent rectangle, so layout sees the right size; the SVG's shapes are not drawn.
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool EnsureViewboxSize { get; set; }
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader : IDisposable
    {
        private readonly WpfDrawingSettings _settings;

        public FileSvgReader(WpfDrawingSettings settings, bool useFileCulture)
        {
            _settings = settings ?? new WpfDrawingSettings();
        }

        public DrawingGroup Read(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            var size = ReadSize(root);
            var drawing = new DrawingGroup();
            if (_settings.EnsureViewboxSize || size.Width > 0)
            {
                drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null,
                    new RectangleGeometry(new Rect(0, 0, size.Width, size.Height))));
            }
            return drawing;
        }

        private static Size ReadSize(XElement root)
        {
            var width = ParseLength((string)root?.Attribute("width"));
            var height = ParseLength((string)root?.Attribute("height"));
            if (width > 0 && height > 0)
                return new Size(width, height);

            var viewBox = ((string)root?.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (viewBox != null && viewBox.Length == 4
                && double.TryParse(viewBox[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var w)
                && double.TryParse(viewBox[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var h))
                return new Size(w, h);

            return new Size(0, 0);
        }

        private static double ParseLength(string value)
        {
            if (string.IsNullOrEmpty(value) || value.EndsWith("%"))
                return 0;
            value = value.Trim();
            if (value.EndsWith("px"))
                value = value.Substring(0, value.Length - 2);
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        }

        public void Dispose()
        {
        }
    }
}
