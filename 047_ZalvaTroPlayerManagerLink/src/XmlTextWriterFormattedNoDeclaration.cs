using System.IO;
using System.Xml;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// The XML writer <see cref="ErrorLog"/> appends its entries with: indented output and no XML
    /// declaration, so that one log file can hold entry after entry, day after day.
    /// </summary>
    public class XmlTextWriterFormattedNoDeclaration : XmlTextWriter
    {
        public XmlTextWriterFormattedNoDeclaration(TextWriter w)
            : base(w)
        {
            Formatting = Formatting.Indented;
        }

        /// <summary>
        /// Writes nothing: no declaration, and each entry stays a top-level element of its own.
        /// </summary>
        public override void WriteStartDocument()
        {
        }

        /// <summary>
        /// Writes nothing, as <see cref="WriteStartDocument()"/>.
        /// </summary>
        public override void WriteStartDocument(bool standalone)
        {
        }
    }
}
