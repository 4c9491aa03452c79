/*
 * Name-indexed list of datasets; the string indexer scans in order, matches ordinally ignoring
 * case, and returns the first hit or null when absent.
 */
using System;
using System.Collections.ObjectModel;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class ReportDataSetInfoCollection : Collection<ReportDataSetInfo>
    {
        public new ReportDataSetInfo this[string name]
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
