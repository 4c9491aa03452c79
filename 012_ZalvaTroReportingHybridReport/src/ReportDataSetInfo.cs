/*
 * Describes one dataset: its name, query text and type, data source name, and its query
 * parameters, which start as an empty, non-null collection.
 */
using System;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class ReportDataSetInfo
    {
        internal ReportDataSetInfo() { }

        public ReportDataSetInfo(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; set; }
        public string Query { get; set; }
        public string QueryType { get; set; }
        public string DataSourceName { get; set; }
        public QueryParameterInfoCollection QueryParameterInfoCollection = new QueryParameterInfoCollection();
    }
}
