/*
 * Creates unopened OLE DB or ODBC connections from a connection string, returning each through the
 * common DbConnection base type.
 */
using System.Data.Common;
using ZalvaTro.Download;

namespace ContentManager.UI
{
    public class DbConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateOleDbConnection(string connectionString)
        {
            return new System.Data.OleDb.OleDbConnection(connectionString);
        }

        public DbConnection CreateOdbcConnection(string connectionString)
        {
            return new System.Data.Odbc.OdbcConnection(connectionString);
        }
    }
}
