/*
 * Describes one data source by name with its provider, connection string and integrated security
 * setting, all kept as raw strings.
 */
using System;

namespace ZalvaTro.Reporting.HybridReport
{
    [Serializable]
    public sealed class ReportDataSourceInfo
    {
        internal ReportDataSourceInfo() { }

        public ReportDataSourceInfo(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; set; }
        public string Provider { get; set; }
        public string ConnectString { get; set; }
        public string IntegratedSecurity { get; set; }
    }
}
