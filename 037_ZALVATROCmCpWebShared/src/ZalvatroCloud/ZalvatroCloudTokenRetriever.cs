/*
 * Implements the OIDC token retriever by handing the work to a cloud authentication client created
 * on each call from the stored auth URL. RedeemCodeAsync trades an authorization code and code
 * verifier for an ID token, an access token and an expiry. ExchangeRefreshTokenAsync asks for a
 * fresh access token. Both methods catch every exception and return it wrapped in a
 * TokenRetrievalResponse, so callers inspect the response instead of handling throws.
 */
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZalvaTro.Base;
using ZALVATRO.OpenIdConnect;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.CmCpWebShared.ZalvatroCloud
{
    public class ZalvatroCloudTokenRetriever : IOidcTokenRetriever
    {
        public ZalvatroCloudTokenRetriever(string authClientUrl, string clientId)
        {
            AuthClientUrl = authClientUrl;
            ClientId = clientId;
        }

        public async Task<TokenRetrievalResponse> RedeemCodeAsync(
            string code, 
            string redirectUrl,
            string codeVerifier, 
            string scope,
            CancellationToken cancelToken = default)
        {
            // The redirect URL is URL-encoded here, before it reaches the client; for example,
            // spaces become '+' and '/' becomes %2F.
            var encodedRedirectUrl = WebUtility.UrlEncode(redirectUrl);
            IAuthenticationClient client = CloudClientFactory.CreateAuthenticationClient(AuthClientUrl);
            try
            {
                AuthTokensResponse authTokens = await client.GetTokensForAuthCodeAsync(
                    code,
                    encodedRedirectUrl,
                    ClientId,
                    codeVerifier,
                    scope,
                    cancelToken);
                return new TokenRetrievalResponse(authTokens.IdToken, authTokens.AccessToken, 
                    authTokens.ExpiresIn);
            }
            catch (Exception ex)
            {
                // Any failure ends here as an error response rather than propagating, and that
                // includes cancellation through the token.
                return new TokenRetrievalResponse(ex);
            }
        }

        public async Task<TokenRetrievalResponse> ExchangeRefreshTokenAsync(
            IAccessTokenContainer accessTokenContainer,
            string refreshToken,
            CancellationToken cancelToken = default)
        {
            // Unlike code redemption, the client is built with the caller's access token
            // container, and no client ID is passed.
            var client = CloudClientFactory.CreateAuthenticationClient(AuthClientUrl, accessTokenContainer);
            try
            {
                string cloudAccessToken = await client.GetRefreshedAccessTokenAsync(cancelToken);
                // If successful, there is only one token to consider: the access token.
                return new TokenRetrievalResponse(cloudAccessToken);
            }
            catch (Exception ex)
            {
                return new TokenRetrievalResponse(ex);
            }
        }

        private string AuthClientUrl { get; }

        private string ClientId { get; }
    }
}
