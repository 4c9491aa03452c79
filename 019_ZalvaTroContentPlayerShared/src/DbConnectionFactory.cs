/*
 * Creates unopened OLE DB or ODBC connections from a connection string and returns them through
 * the IDbConnectionFactory interface as plain DbConnection objects.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;

using ZalvaTro.Download;

namespace ZalvaTro.ContentPlayerShared
{
    public class DbConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateOleDbConnection(string connectionString)
        {
            return new OleDbConnection(connectionString);
        }

        public DbConnection CreateOdbcConnection(string connectionString)
        {
            return new OdbcConnection(connectionString);
        }
    }
}
