/*
 * Loads a stream into an XmlDocument and exposes the stored content as one.
 */
using System.IO;
using System.Xml;

namespace ZalvaTro.Download.Cache
{
    using ContentManager.DataModel;

    public class XmlStrategy : BaseStrategy
    {
        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            var xmlDoc = new XmlDocument();
            // Malformed XML throws here instead of returning partial content.
            xmlDoc.Load(stream);
            return xmlDoc;
        }

        /// <summary>
        /// The cast throws if Content holds another type; a null Content gives null.
        /// </summary>
        public XmlDocument XmlDocument() => (XmlDocument)this.Content;
    }
}
