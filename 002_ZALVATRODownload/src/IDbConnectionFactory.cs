/*
 * Creates OLE DB or ODBC connections from connection strings.
 */
using System.Data.Common;

namespace ZalvaTro.Download
{
    public interface IDbConnectionFactory
    {
        DbConnection CreateOleDbConnection(string connectionString);
        DbConnection CreateOdbcConnection(string connectionString);
    }
}
