/*
 * Name-indexed list of query parameters; lookup walks items in order, matches ordinally ignoring
 * case, and returns the first hit or null when none matches.
 */
using System;
using System.Collections.ObjectModel;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class QueryParameterInfoCollection : Collection<QueryParameterInfo>
    {
        public new QueryParameterInfo this[string name]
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
