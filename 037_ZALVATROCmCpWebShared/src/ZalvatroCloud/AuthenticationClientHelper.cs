/*
 * Asks the cloud authentication service which identity provider id belongs to a user name. A new
 * authentication client is created for each call from the URL given at construction, and it is
 * called with no second argument.
 */
using System;
using ZALVATRO.CloudClient;
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.Util;
using System.Threading.Tasks;
using System.Threading;

namespace ZALVATRO.CmCpWebShared.ZalvatroCloud
{
    public class AuthenticationClientHelper
    {
        #region ***  constructors & destructor ***
        /// <summary>
        /// authClientUrl is required, and a null value throws ArgumentNullException.
        /// </summary>
        public AuthenticationClientHelper(string authClientUrl, IAuthenticationClient authClient = null)
        {
            AuthClientUrl = authClientUrl ?? throw new ArgumentNullException(nameof(authClientUrl));
            AuthClient = authClient;
        }
        #endregion

        #region ***  functions                ***
        public async Task<string> GetIdpIdForUsernameAsync(string userName, CancellationToken cancelToken = default)
        {
            string idpId = string.Empty;

            var authClient = CloudClientFactory.CreateAuthenticationClient(AuthClientUrl, null);
            idpId = await authClient.GetIdpIdForUserNameAsync(userName, cancelToken);

            return idpId;
        }

        #endregion

        #region ***  properties               ***
        private string AuthClientUrl { get; }
        private IAuthenticationClient AuthClient { get; }
        #endregion
    }
}
