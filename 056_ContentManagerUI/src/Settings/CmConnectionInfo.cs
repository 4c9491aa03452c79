/*
 * Holds one saved connection's settings as an XML-serializable record. Recent company IDs are
 * stored internally as Guids but exposed as a string array, which is the form the serializer reads
 * and writes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.UI.Settings
{
    [XmlType("ConnectionInfo")]
    public class CmConnectionInfo
    {
        public string DatabaseDataSourceName { get; set; }

        public string DatabaseDataProviderName { get; set; }

        public virtual string FullPathInfo { get; set; }

        public virtual string FullPathInfo1 { get; set; }

        /// <summary>
        /// The getter builds a new array on each call, so editing the returned array leaves the
        /// stored list unchanged. The setter clears the list first; null leaves it empty. A string
        /// that Guid cannot parse throws after the list has already been cleared and partly
        /// refilled.
        /// </summary>
        public string[] RecentCompanyIds
        {
            get
            {
                var result = new string[_recentCompanyIds.Count];
                int i = 0;
                foreach (var id in _recentCompanyIds)
                {
                    result[i++] = id.ToString();
                }
                return result;
            }
            set
            {
                _recentCompanyIds.Clear();
                if (value != null)
                {
                    foreach (var guidString in value)
                    {
                        _recentCompanyIds.Add(new Guid(guidString));
                    }
                }
            }
        }

        public string RemoteConnectionKey { get; set; }

        public string RemoteConnectionName { get; set; }

        public ZALVATRO.CmCpWebShared.StorageType StorageType { get; set; }

        public ZALVATRO.CmCpWebShared.Vendor Vendor { get; set; }

        private List<Guid> _recentCompanyIds = new List<Guid>();
    }  
}
