/*
 * XmlDataFormat preset for syndicated feeds, whose XPath is fixed at construction and defaults to
 * the RSS item path. The constants spell out node names, prefixes and namespaces for RSS, Atom and
 * RDF feeds. The XPath strings are composed from them.
 */
namespace ContentManager.DataModel
{
    [ExternalProperty(140)]
    public class RssDataFormat : XmlDataFormat
    {
        public const string RssNodeName = "rss";
        public const string ChannelNodeName = "channel";
        public const string ItemNodeName = "item";
        /// <summary>
        /// Expands to "//channel/item".
        /// </summary>
        public const string RssXPath = "//" + RssDataFormat.ChannelNodeName + "/" + RssDataFormat.ItemNodeName;
        public const string AtomPrefix = "atom";
        public const string AtomDefaultNamespace = "http://www.w3.org/2005/Atom";
        public const string AtomRootName = "feed";
        public const string AtomXPath = AtomPrefix + ":entry";
        public const string RdfPrefix = "rdf";
        public const string RdfRootName = RdfPrefix + ":RDF";
        public const string RdfDefaultNamespace = "http://purl.org/rss/1.0/";
        public const string RdfXPath = "//" + RdfPrefix + ":item";

        #region Constructors

        public RssDataFormat()
            : base(RssXPath)
        { }

        public RssDataFormat(string xPath)
            : base(xPath)
        { }
        #endregion

        #region Public properties

        /// <summary>
        /// The setter discards its value, so assignment, Assign and XML reading all leave the XPath
        /// chosen by the constructor. The base constructor writes the field directly, which is how
        /// it gets set at all.
        /// </summary>
        public override string XPath
        {
            get => base.XPath;
            set
            {
                // ignore values passed in
            }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            return "Syndicated Feed";
        }

        /// <summary>
        /// Replaces the XML comparison, so any two feed formats are equal regardless of XPath,
        /// stylesheet or flags.
        /// </summary>
        public override bool Equals(object that)
        {
            return (that is RssDataFormat);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

    }
}
