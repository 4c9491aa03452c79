/*
 * Collection of report parameter descriptions indexed by name; the string indexer scans in order,
 * compares ordinally ignoring case, and returns the first match or null.
 */
using System;
using System.Collections.ObjectModel;

namespace ZalvaTro.Reporting.HybridReport;

[Serializable]
public sealed class HybridReportParameterInfoCollection : Collection<HybridReportParameterInfo>
{
    public new HybridReportParameterInfo this[string name]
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
