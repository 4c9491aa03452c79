/*
 * Declares a factory that turns connection info into a DbConnection.
 */
using System.Data.Common;

namespace ZALVATRO.CmCpWebShared
{
    public interface ISqlDbConnectionFactory
    {
        DbConnection CreateConnection(ConnectionInfo ci);
    }
}
