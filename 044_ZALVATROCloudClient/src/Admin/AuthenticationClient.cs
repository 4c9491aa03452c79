/*
 * Calls the authentication API to look up a user's identity provider, exchange an authorization
 * code for tokens and refresh an access token. Each method returns null when the token is already
 * cancelled, before any request is made; otherwise the request goes through the CloudClientBase
 * helpers.
 */
using ZALVATRO.UtilWebApiClient;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.CloudClient.Admin
{
    public class AuthenticationClient : CloudClientBase, IAuthenticationClient
    {
        public AuthenticationClient(string baseUrlString,
                                    int? port,
                                    ZalvaTro.Base.IAccessTokenContainer accessTokenContainer,
                                    IHttpClientFactory httpClientFactory)
            : base(baseUrlString, accessTokenContainer, port, httpClientFactory)
        {
        }

        /// <summary>
        /// The user name is appended to the path unescaped. The method returns the response's
        /// IdpId, or null when the response itself is null. Failures are logged with the user name
        /// and endpoint, then rethrown unchanged.
        /// </summary>
        public async Task<string?> GetIdpIdForUserNameAsync(string userName, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;
            var endpoint = "authentication/v1/idps/" + userName;
            try
            {
                var idResponse = await this.GetObjectJsonAsync<IdpResponse>(endpoint, string.Empty, cancelToken);
                return idResponse?.IdpId;
            }
            catch (Exception e)
            {
                Logging.Logger.Error($"Error getting identity provider ID from Cloud for user \"{userName}\" using endpoint \"{endpoint}\".", e);
                throw;
            }
        }

        /// <summary>
        /// Packs the authorization code, redirect URI, client id, PKCE code verifier and scope into
        /// one exchange request; unlike the IdP lookup, errors are not logged here.
        /// </summary>
        public async Task<AuthTokensResponse?> GetTokensForAuthCodeAsync(string code,
                                                                         string redirectUri,
                                                                         string clientId,
                                                                         string codeVerifier,
                                                                         string scope,
                                                                         CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;

            var endpoint = "authentication/v1/tokens/exchange";
            var request = new AuthTokensExchangeRequest
            {
                ClientId = clientId,
                Code = code,
                CodeVerifier = codeVerifier,
                RedirectUri = redirectUri,
                Scope = scope
            };

            return await this.PostObjectAsync<AuthTokensExchangeRequest, AuthTokensResponse>(endpoint, request, cancelToken);
        }

        /// <summary>
        /// Sends a refresh request with cookies set to false and returns only the access token,
        /// discarding the rest of the response.
        /// </summary>
        public async Task<string?> GetRefreshedAccessTokenAsync(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested) return null;

            var endpoint = "authentication/v1/tokens/refresh";
            var request = new AuthTokensRefreshRequest();

            var response = await this.PostObjectAsync<AuthTokensRefreshRequest, AuthTokensResponse>(endpoint, request, cancelToken);
            return response.AccessToken;
        }
    }
}
