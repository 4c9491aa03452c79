/*
 * Builds report categories for one node of a level tree and renders the content-inspector results
 * as HTML. The constructor gathers playlists from the node and from each ancestor that is a
 * Location, then builds a ContentLookup over them. Data creates one ReportCategory per ReportType
 * from that shared state and caches it until Clear discards the cache. ToHtml reads the
 * content-inspector category's component references and writes them out as headed tables. XML
 * serialization writes Name and the cached categories and leaves out the root node, lookup and
 * options.
 */
using System.Text;
using System.Xml.Serialization;
using ContentManager.Services;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
    [Serializable]
    [XmlInclude(typeof(ReportOptions))]
    [XmlInclude(typeof(VariableReportCategory))]
    [XmlInclude(typeof(UrlReportCategory))]
    [XmlInclude(typeof(InspectorReportCategory))]
    public class Report : IReport
    {
        /// <summary>
        /// This value is shared by all instances and is exposed only through the get-only Version
        /// property.
        /// </summary>
        private static string _version = "1.0.0";
        [XmlIgnore]
        public ILevel RootNode;
        /// <summary>
        /// LoadPlaylists fills this once, in the constructor. The same list instance is passed to
        /// each category constructor and to ContentLookup.
        /// </summary>
        private readonly List<Playlist> _playlists = new List<Playlist> ();
        private readonly List<ReportType> _reportTypes = new List<ReportType> ();
        private IDataProviderService _dataProvider;

        /// <summary>
        /// Data fills this cache on demand. Clear replaces it with a fresh dictionary rather than
        /// emptying this one.
        /// </summary>
        private Dictionary<ReportType, ReportCategory> _categoriesByType = new Dictionary<ReportType, ReportCategory>();

        public virtual string Version
        {
            get => _version;
        }

        public string Name { get; set; }

        [XmlIgnore]
        public ContentLookup ContentLookup { get; private set; }

        [XmlIgnore]
        public ReportOptions ReportOptions { get; set; }

        /// <summary>
        /// XmlSerializer uses this constructor. It leaves RootNode, the data provider,
        /// ContentLookup and ReportOptions null and ReportTypes empty, so categories built through
        /// Data on such an instance receive null arguments.
        /// </summary>
        public Report()
        {
        }

        public Report (ILevel rootNode, IDataProviderService dataProvider)
        {
            Name = rootNode.Name;
            RootNode = rootNode;
            _dataProvider = dataProvider;
            // This list replaces the empty one from the field initializer.
            _reportTypes = new List<ReportType> {ReportType.VariableListing, ReportType.ResourceListing, ReportType.ContentInspector};
            ReportOptions = ReportOptions.DefaultOptions();
            LoadPlaylists (rootNode);
            // ContentLookup is built from the playlists gathered just above, so LoadPlaylists must
            // run first.
            ContentLookup = new ContentLookup(_playlists);
        }

        [XmlArray("Categories")]
        public virtual ReportCategory[] SerializableCategories
        {
            // Only categories already requested through Data appear here, so a report whose Data
            // was never called writes an empty Categories array.
            get => _categoriesByType.Values.ToArray();
            // Incoming values are discarded, so a deserialized report starts with an empty cache
            // and rebuilds its categories on demand.
            set { }
        }

        private List<ComponentReference> AggregateReferences()
        {
            var references = new List<ComponentReference>();
            // Builds the content-inspector category through Data if it is not cached yet,
            // including after Clear.
            foreach (Component componentA in (Data(ReportType.ContentInspector)).Components)
            {
                references.AddRange(componentA.AggregateReferences());
            }
            return references;
        }

        public string ToHtml()
        {
            var references = AggregateReferences();
            StringBuilder htmlBuilderA = new StringBuilder();
            StringBuilder htmlBuilderB = new StringBuilder();
            string groupContext = string.Empty;
            // Groups are runs of consecutive references with the same ReferenceContext, and the
            // references are not sorted. Contexts A, A, B, A therefore give three tables: A with
            // two rows, B with one row, then A again with one row.
            foreach (ComponentReference componentReference in references)
            {
                if (!groupContext.Equals(componentReference.ReferenceContext))
                {
                    // This skips the flush on the first reference, when nothing has been collected
                    // yet.
                    if (!string.IsNullOrEmpty(groupContext))
                    {
                        htmlBuilderA.AppendFormat("<h4>{0}</h4><table><tr><th>Context</th><th>Location</th></tr>{1}</table>", groupContext, htmlBuilderB);
                        htmlBuilderB = new StringBuilder();
                    }
                    groupContext = componentReference.ReferenceContext;
                }
                StringBuilder refHtmlBuilder = new StringBuilder();
                refHtmlBuilder.AppendFormat("<td>{0}</td>", componentReference.PrimaryLocationContext);
                refHtmlBuilder.AppendFormat("<td>{0}</td>", componentReference.Location);
                htmlBuilderB.AppendFormat("<tr>{0}</tr>", refHtmlBuilder);
            }
            // This flushes the last group. With no references at all it still writes one heading
            // with an empty name and a table holding only its header row.
            htmlBuilderA.AppendFormat("<h4>{0}</h4><table><tr><th>Context</th><th>Location</th></tr>{1}</table>", groupContext, htmlBuilderB);
            return htmlBuilderA.ToString();
        }

        [XmlIgnore]
        public List<ReportType> ReportTypes => _reportTypes;

        public ReportCategory Data(ReportType reportType)
        {
            // Each category is built on its first request and reused afterward. A ReportType
            // without a case below is never added, so the indexer at the end throws
            // KeyNotFoundException.
            if (!_categoriesByType.ContainsKey(reportType))
            {
                switch (reportType)
                {
                    case ReportType.VariableListing:
                        _categoriesByType.Add(reportType, new VariableReportCategory(RootNode, _playlists, _dataProvider));
                        break;
                    case ReportType.ResourceListing:
                        _categoriesByType.Add(reportType, new UrlReportCategory(RootNode, _playlists));
                        break;
                    case ReportType.ContentInspector:
                        _categoriesByType.Add(reportType, new InspectorReportCategory(RootNode, _playlists, ReportOptions, ContentLookup));
                        break;
                }
            }
            return _categoriesByType[reportType];
        }

        public void Clear()
        {
            // The next Data call rebuilds each category from the current root node, playlists and
            // options.
            _categoriesByType = new Dictionary<ReportType, ReportCategory>();
        }

        /// <summary>
        /// Walks from the given node up through Parent to the root and appends the playlists of
        /// each Location on the way. The node's own playlists come first, then the nearest
        /// ancestor's, and so on.
        /// </summary>
        private void LoadPlaylists (ILevel node)
        {
            if (node is Location location)
            {
                _playlists.AddRange (location.Playlists);
            }
            if (node.Parent != null)
            {
                LoadPlaylists(node.Parent);
            }
        }

        [XmlIgnore]
        public bool IsFilterable
        {
            get
            {
                return true;
            }
        }
    }
}
