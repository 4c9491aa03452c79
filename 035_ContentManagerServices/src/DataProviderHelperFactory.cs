/*
 * Builds the full data-provider helper for a connection, but only when both the connection details
 * and the data-access factory are supplied; otherwise the caller gets null and must check for it.
 */
using ContentManager.DataModel;
using ContentManager.Services.DataAccess;
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.Services
{
    public class DataProviderHelperFactory : IDataProviderHelperFactory
    {
        public IDataProviderHelper GetHelperForConnectionInfo(ConnectionInfo connectionInfo, IDataAccessFactory dataAccessFactory, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory)
        {
            IDataProviderHelper result = null;
            // Only these two arguments are checked; null notification, directory, token or HTTP
            // dependencies are passed on as they are.
            if (null != connectionInfo && null != dataAccessFactory)
            {
                result = new DataProviderHelper(connectionInfo, dataAccessFactory, notificationService, directoryLookupHelper, accessTokenContainer, httpClientFactory);
            }

            return result;
        }
    }
}
