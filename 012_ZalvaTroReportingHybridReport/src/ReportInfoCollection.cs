/*
 * Name-indexed list of reports; the string lookup is ordinal and case-insensitive and returns the
 * first match, but throws ApplicationException instead of returning null when no report has that
 * name.
 */
using System;
using System.Collections.ObjectModel;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class ReportInfoCollection : Collection<ReportInfo>
    {
        public new ReportInfo this[string name]
        {
            get
            {
                foreach (var item in this)
                {
                    if (string.Compare(item.Name, name, StringComparison.OrdinalIgnoreCase) == 0) return item;
                }

                throw new ApplicationException("The requested report does not exist.");
            }
        }
    }
}
