/*
 * Plain holder for a data source name and a provider name; DataConnectionConfiguration reads them
 * to preselect the dialog and overwrites them when a selection is saved.
 */
using System;

namespace ContentManager.UI
{
    public class DataSourceConfiguration : IDataSourceConfiguration
    {
        public DataSourceConfiguration()
        {
            
        }

        public DataSourceConfiguration(String dataSourceName, String dataProviderName)
        {
            DataSource = dataSourceName;
            DataProvider = dataProviderName;
        }


        public string DataSource
        {
            get;
            set;
        }

        public string DataProvider
        {
            get;
            set;
        }
    }
}
