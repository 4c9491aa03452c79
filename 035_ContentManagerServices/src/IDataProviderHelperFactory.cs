/*
 * Creates an IDataProviderHelper for a ConnectionInfo from a data access factory, a notification
 * service, a directory lookup, an access token container and an HTTP client factory; the last two
 * are the same kinds that IDataAccessFactory takes.
 */
using ContentManager.DataModel;
using ContentManager.Services.DataAccess;

using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

using ZalvaTro.Base;

namespace ContentManager.Services
{
    public interface IDataProviderHelperFactory
    {
        IDataProviderHelper GetHelperForConnectionInfo(ConnectionInfo connectionInfo,
            IDataAccessFactory dataAccessFactory,
            INotificationService notificationService,
            IDirectoryLookupHelper directoryLookupHelper,
            IAccessTokenContainer accessTokenContainer,
            IHttpClientFactory httpClientFactory);
    }
}
