/*
 * Parses a report definition XML string into collections describing its parameters, the parameters
 * fed by datasets, its data sources, its datasets with their queries, and a version custom
 * property. Assigning XmlSource drives everything. It parses the text once into an XDocument with
 * a prefix-to-namespace map, then runs each private reader against that shared state and stores
 * its result in a public property. After that the object is marked loaded and refuses another
 * source. Datasets are read separately with XmlDocument and XPath, and every reader logs a failure
 * with the report name and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class ReportInfo
    {
        /// <summary>
        /// Leaves every collection null and Loaded false until XmlSource is assigned.
        /// </summary>
        internal ReportInfo() { }

        public ReportInfo(string Name)
        {
            this.Name = Name;
        }

        /// <summary>
        /// Assigning through the XmlSource property runs the full parse, so a malformed definition
        /// makes this constructor throw after logging.
        /// </summary>
        public ReportInfo(string Name, string XmlSource)
        {
            this.Name = Name;
            this.XmlSource = XmlSource;
        }

        private const string _reportVersionName = "ZalvaTro_Version";

        /// <summary>
        /// Parsed form of XmlSource, shared by every reader except GetDataSetInfo; the setter
        /// resets it to null so LoadXDocument parses again.
        /// </summary>
        private XDocument _xDoc;
        /// <summary>
        /// Maps each namespace prefix to its namespace, with the default namespace under the empty
        /// key that every element lookup uses.
        /// </summary>
        private Dictionary<string, XNamespace> _ns;

        /// <summary>
        /// Set only after all readers succeed; once true, XmlSource can't be reassigned.
        /// </summary>
        private bool _loaded = false;
        private string _xmlSource;

        public string Name { get; set; }
        public string Version { get; set; }
        public DataSet ReportDataSet { get; set; }
        public ReportDataSetInfoCollection ReportDataSetInfoCollection { get; set; }
        public ReportDataSourceInfoCollection ReportDataSourceInfoCollection { get; set; }
        public object ReportParameterCollection { get; set; }
        public HybridReportParameterInfoCollection HybridReportParameterInfoCollection { get; set; }
        public List<string> QueryBasedReportParameterList { get; set; }
        public bool Loaded { get { return _loaded; } }

        public string XmlSource
        {
            get { return _xmlSource; }
            set
            {
                // A second assignment throws, so one instance describes one definition.
                if (_loaded) throw new ApplicationException("Report xml is already loaded.");

                _xmlSource = value;
                _xDoc = null;

                // This call must come first because every reader below depends on _xDoc and _ns.
                // If any step throws, _loaded stays false and the setter can be called again,
                // while _xmlSource and any properties already assigned keep their new values.
                LoadXDocument();

                Version = GetReportVersion();

                HybridReportParameterInfoCollection = GetHybridParameterInfo();

                QueryBasedReportParameterList = GetQueryParameterList();

                ReportDataSourceInfoCollection = GetDataSourceInfo();

                ReportDataSetInfoCollection = GetDataSetInfo();

                _loaded = true;
            }
        }

        /// <summary>
        /// Update ReportParameterInfoCollection property based on the mapping to HybridReportParameterInfoCollection
        /// </summary>
        public void UpdateReportParameterInfoCollection(dynamic ReportParameterInfoCollection)
        {
            // The argument is dynamic, so the item members are bound at run time. Each viewer
            // parameter is attached to the hybrid parameter of the same name.
            foreach (var item in ReportParameterInfoCollection)
            {
                // The string indexer matches names ordinally ignoring case, so a viewer parameter
                // named startdate attaches to a hybrid parameter named StartDate.
                HybridReportParameterInfoCollection[item.Name].ssrsReportParameterInfo = item;
            }
        }

        /// <summary>
        /// Builds one entry per ReportParameter element at any depth, in document order. Each
        /// dataset field is the first matching element under ValidValues/DataSetReference or
        /// DefaultValue/DataSetReference, cast to string, so it is null when that reference is
        /// absent. A parameter with literal valid values therefore gets null for all three
        /// ValidValues fields. A ReportParameter without a Name attribute throws, and duplicate
        /// names are all kept.
        /// </summary>
        private HybridReportParameterInfoCollection GetHybridParameterInfo()
        {
            try
            {
                var result = _xDoc.Descendants(_ns[""] + "ReportParameter")
                    .Select(reportParameter => new HybridReportParameterInfo()
                    {
                        Name = reportParameter.Attribute("Name").Value,

                        ValidValuesDataSetName = (string)reportParameter.Descendants(_ns[""] + "ValidValues").Descendants(_ns[""] + "DataSetReference").Descendants(_ns[""] + "DataSetName").FirstOrDefault(),
                        ValidValuesLabelField = (string)reportParameter.Descendants(_ns[""] + "ValidValues").Descendants(_ns[""] + "DataSetReference").Descendants(_ns[""] + "LabelField").FirstOrDefault(),
                        ValidValuesValueField = (string)reportParameter.Descendants(_ns[""] + "ValidValues").Descendants(_ns[""] + "DataSetReference").Descendants(_ns[""] + "ValueField").FirstOrDefault(),

                        DefaultValueDataSetName = (string)reportParameter.Descendants(_ns[""] + "DefaultValue").Descendants(_ns[""] + "DataSetReference").Descendants(_ns[""] + "DataSetName").FirstOrDefault(),
                        DefaultValueLabelField = (string)reportParameter.Descendants(_ns[""] + "DefaultValue").Descendants(_ns[""] + "DataSetReference").Descendants(_ns[""] + "LabelField").FirstOrDefault(),
                        DefaultValueValueField = (string)reportParameter.Descendants(_ns[""] + "DefaultValue").Descendants(_ns[""] + "DataSetReference").Descendants(_ns[""] + "ValueField").FirstOrDefault()
                    }).ToList();

                HybridReportParameterInfoCollection hrpic = new HybridReportParameterInfoCollection();
                foreach (var item in result) hrpic.Add(item);

                return hrpic;
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception, with its stack trace, after the report
                // name has been logged.
                Logging.Logger.Error("Error generating hybrid report parameter list. ReportName:" + this.Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Keeps a parameter when any DataSetReference sits below it, whether under ValidValues or
        /// DefaultValue. Example: A (default from a dataset), B (literal values), then A again
        /// gives a list holding A once, because Distinct drops the repeat.
        /// </summary>
        private List<string> GetQueryParameterList()
        {
            try
            {
                return _xDoc
                    .Descendants(_ns[""] + "ReportParameter")
                    .Where(item => item.Descendants(_ns[""] + "DataSetReference").Count() > 0)
                    .Select(name => name.Attribute("Name").Value)
                    .Distinct()
                    .ToList();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error getting report query parameter list. ReportName:" + this.Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Keeps CustomProperty elements whose direct Name child equals the version constant and
        /// returns the text of the first Value below them. When there is no such property, the cast
        /// of null yields null instead of throwing.
        /// </summary>
        private string GetReportVersion()
        {
            try
            {
                return (string)_xDoc.Descendants(_ns[""] + "CustomProperty")
                    .Where(prop => (string)prop.Element(_ns[""] + "Name") == _reportVersionName)
                    .Descendants(_ns[""] + "Value")
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error reading report version property. ReportName:" + this.Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Parses only while _xDoc is null. Only declarations on the root are mapped: the
        /// unprefixed xmlns gets the empty key and xmlns:p gets p, so a root with xmlns="A" and
        /// xmlns:p="B" yields {"": A, "p": B}. Without a default xmlns there is no empty key, and
        /// the readers' _ns[""] lookups throw KeyNotFoundException.
        /// </summary>
        private void LoadXDocument()
        {
            try
            {
                if (_xDoc == null)
                {
                    _xDoc = XDocument.Parse(XmlSource);
                    _ns = _xDoc.Root.Attributes()
                        .Where(a => a.IsNamespaceDeclaration)
                        .GroupBy(a => a.Name.Namespace == XNamespace.None ? string.Empty : a.Name.LocalName, a => XNamespace.Get(a.Value))
                        .ToDictionary(g => g.Key, g => g.First());
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error loading Report XDocument. ReportName:" + this.Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one entry per DataSource element; the three settings are the first matching
        /// descendant's text, or null when missing.
        /// </summary>
        private ReportDataSourceInfoCollection GetDataSourceInfo()
        {
            try
            {
                var result = _xDoc.Descendants(_ns[""] + "DataSource")
                .Select(dataSource => new ReportDataSourceInfo()
                {
                    Name = dataSource.Attribute("Name").Value,
                    Provider = (string)dataSource.Descendants(_ns[""] + "DataProvider").FirstOrDefault(),
                    ConnectString = (string)dataSource.Descendants(_ns[""] + "ConnectString").FirstOrDefault(),
                    IntegratedSecurity = (string)dataSource.Descendants(_ns[""] + "IntegratedSecurity").FirstOrDefault()
                }).ToList();

                ReportDataSourceInfoCollection rdsic = new ReportDataSourceInfoCollection();
                foreach (var item in result) rdsic.Add(item);

                return rdsic;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error parsing report data sources. ReportName:" + this.Name, ex);
                throw;
            }
        }

        /// <summary>
        /// The prefix r is bound to the root's own namespace URI, so these paths work whatever
        /// default namespace the definition declares. Only DataSet elements under the top-level
        /// Report/DataSets are read, in document order.
        /// </summary>
        private ReportDataSetInfoCollection GetDataSetInfo()
        {
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(XmlSource);

                var root = xd.DocumentElement;
                var nsmgr = new XmlNamespaceManager(xd.NameTable);

                nsmgr.AddNamespace("r", root.NamespaceURI);
                nsmgr.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");

                //Get dataset collection
                var dataSets = new ReportDataSetInfoCollection();

                //Check for missing DataSets element
                var datasetsNode = xd.SelectSingleNode("r:Report/r:DataSets", nsmgr);
                // A definition with no DataSets element yields an empty collection rather than an
                // error.
                if (datasetsNode == null) return dataSets;

                foreach (XmlNode dataSetNode in datasetsNode.SelectNodes("r:DataSet", nsmgr))
                {
                    var dataSetName = dataSetNode.Attributes.GetNamedItem("Name").InnerText;

                    var queryNode = dataSetNode.SelectSingleNode("r:Query", nsmgr);

                    // CommandType is optional and stays null when absent. The Query element,
                    // CommandText, DataSourceName and each parameter's Value are expected to
                    // exist; if one is missing, the member access throws and the catch logs and
                    // rethrows.
                    var commandTypeNode = queryNode.SelectSingleNode("r:CommandType", nsmgr);
                    string commandType = null;
                    if (commandTypeNode != null) commandType = commandTypeNode.InnerText;

                    var commandText = queryNode.SelectSingleNode("r:CommandText", nsmgr).InnerText;

                    var queryParametersNode = queryNode.SelectSingleNode("r:QueryParameters", nsmgr);

                    // Created for every dataset, so a query without QueryParameters still gets an
                    // empty, non-null collection.
                    var queryParameters = new QueryParameterInfoCollection();
                    if (queryParametersNode != null)
                    {
                        foreach (XmlNode parameterNode in queryParametersNode.SelectNodes("r:QueryParameter", nsmgr))
                        {
                            var parameterName = parameterNode.Attributes.GetNamedItem("Name").InnerText;
                            // The Value text is stored unevaluated, as an expression string.
                            var parameterValue = parameterNode.SelectSingleNode("r:Value", nsmgr).InnerText;
                            QueryParameterInfo queryParam = new QueryParameterInfo(parameterName)
                            {
                                ValueExpression = parameterValue
                            };
                            queryParameters.Add(queryParam);
                        }
                    }

                    var dataSourceName = queryNode.SelectSingleNode("r:DataSourceName", nsmgr).InnerText;

                    ReportDataSetInfo rdsi = new ReportDataSetInfo(dataSetName)
                    {
                        Query = commandText,
                        QueryType = commandType,
                        QueryParameterInfoCollection = queryParameters,
                        DataSourceName = dataSourceName
                    };

                    dataSets.Add(rdsi);
                }
                return dataSets;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error geting report dataset collection. ReportName:" + this.Name, ex);
                throw;
            }
        }
    }
}
