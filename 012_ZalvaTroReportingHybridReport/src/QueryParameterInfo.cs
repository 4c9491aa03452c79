/*
 * Describes one dataset query parameter: its name and the value expression text assigned to it.
 */
using System;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class QueryParameterInfo
    {
        internal QueryParameterInfo() { }

        public QueryParameterInfo(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; set; }
        public string ValueExpression { get; set; }
    }
}
