// Stand-in for System.Drawing.Html.InitialContainer (an HTML renderer library that no registry serves). Called members
// only, written from BuiltinHtmlComponent. It renders the document's text (tags stripped, entities decoded) wrapped
// inside its bounds with the default font; it does no HTML layout or CSS.
using System.Net;
using System.Text.RegularExpressions;

namespace System.Drawing.Html
{
    public class InitialContainer
    {
        private static readonly Regex LineBreakTags = new Regex(@"<\s*(br|/p|/div|/li|/h[1-6])\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tags = new Regex(@"<[^>]*>");

        private RectangleF _bounds;
        private SizeF _measuredSize;

        public InitialContainer(string documentSource)
        {
            DocumentSource = documentSource;
        }

        public string DocumentSource { get; }

        public SizeF MeasuredSize => _measuredSize;

        public void SetBounds(RectangleF bounds)
        {
            _bounds = bounds;
        }

        public void MeasureBounds(Graphics g)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 12f))
            {
                _measuredSize = g.MeasureString(PlainText(), font, (int)_bounds.Width);
            }
        }

        public void Paint(Graphics g)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 12f))
            {
                g.DrawString(PlainText(), font, Brushes.Black, _bounds);
            }
        }

        private string PlainText()
        {
            var text = LineBreakTags.Replace(DocumentSource ?? string.Empty, "\n");
            return WebUtility.HtmlDecode(Tags.Replace(text, string.Empty)).Trim();
        }
    }
}
