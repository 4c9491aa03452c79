/*
 * Picks the data-access implementation from the connection's storage type, which can be database,
 * filesystem or hosted; any other value throws. The token container and HTTP client factory are
 * used only in the hosted case.
 */
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;
using System;

namespace ContentManager.Services.DataAccess
{
    public class DataAccessFactory : IDataAccessFactory
    {
        public IDataAccess GetDataAccessForConnectionInfo(ConnectionInfo connectionInfo, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory)
        {
            IDataAccess retVal = null;

            // A null connectionInfo returns null instead of throwing.
            if (connectionInfo != null)
            {
                if (connectionInfo.StorageType == StorageType.Database)
                {
                    retVal = new NHibernateDataAccess();
                }
                else if (connectionInfo.StorageType == StorageType.Filesystem)
                {
                    retVal = new XmlDataAccess();
                }
                else if(connectionInfo.StorageType == StorageType.Hosted)
                {
                    retVal = new HostedDataAccess(accessTokenContainer, httpClientFactory, null);
                }
                else
                {
                    throw new InvalidOperationException("Unknown storage type: " + connectionInfo.StorageType.ToString());
                }
            }
            return retVal;
        }
    }
}
