/*
 * Defines which data providers a connection dialog may offer and the fields that describe a chosen
 * connection.
 */
using Microsoft.Data.ConnectionUI;
using System.Windows.Forms;

namespace ContentManager.UI
{
    public enum DataConnectionLoadOptions
    {
        All,
        SqlServerOnly,
        OleDbOnly
    }

    public struct DataConnectionProperties
    {
        public string DataSourceName;
        public string DataProviderName;
        public string ConnectionString;
        public string ConnectionStringWithProvider;
    }
}
