/*
 * Name-indexed list of data sources; the string indexer scans in order, matches ordinally ignoring
 * case, and returns the first hit or null when absent.
 */
using System;
using System.Collections.ObjectModel;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class ReportDataSourceInfoCollection : Collection<ReportDataSourceInfo>
    {
        public new ReportDataSourceInfo this[string name]
        {
            get
            {
                foreach (var item in this)
                {
                    if (string.Compare(item.Name, name, StringComparison.OrdinalIgnoreCase) == 0) return item;
                }
                return null;
            }
        }
    }
}
