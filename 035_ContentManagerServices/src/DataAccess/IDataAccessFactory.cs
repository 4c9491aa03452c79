/*
 * Builds an IDataAccess for one ConnectionInfo, handing it an access token container and an HTTP
 * client factory.
 */
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

using ZalvaTro.Base;

namespace ContentManager.Services.DataAccess
{
    public interface IDataAccessFactory
    {
        IDataAccess GetDataAccessForConnectionInfo(ConnectionInfo connectionInfo, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory);
    }
}
