/*
 * Strategy that loads the downloaded stream as an XmlDocument kept in memory. It extracts the URLs
 * of its file entries, and it reports that a new version was detected.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Cache
{
    /// <summary>
    /// Expects the cached document's content to be an <c>XmlDocument</c>.
    /// </summary>
    public class FileListStrategy : BaseStrategy
    {
        public FileListStrategy()
        {
        }

        public override bool? WantStoreOnDisk => false;
        public override bool? NewVersionDetected => true;

        /// <summary>
        /// Reads the version and the paths under the same lock, so the returned version matches the
        /// content the paths came from.
        /// </summary>
        public IEnumerable<string> Paths(out int version)
        {
            lock (_lock)
            {
                version = Version;
                return Paths();
            }
        }

        public IEnumerable<string> Paths()
        {
            var doc = (XmlDocument)Content;
            // Matches URL children of root-level Entry elements whose Type child is 'File'. For
            // example, Entry with Type File and URL a.png yields "a.png", while an Entry with
            // another Type is skipped.
            string xpath = "Entry[Type='File']/URL";
            XmlNodeList nodes = doc.DocumentElement.SelectNodes(xpath);
            var result = new List<string>(nodes.Count);
            foreach (XmlNode node in nodes)
            {
                result.Add(node.InnerText);
            }
            return result;
        }
        
        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            var doc = new XmlDocument();
            doc.Load(stream);
            return doc;
        }
    }
}
