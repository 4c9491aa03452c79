using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.CloudClient.Admin;

namespace ZALVATRO.CloudClient;

/// <summary>
/// Sign-in token exchange. The code verifier passed with an authorization code must be the one
/// whose challenge was used to obtain that code, and the redirect URI and client ID must match that
/// request too. The refreshed access token call takes no refresh token, so the client keeps it
/// itself.
/// </summary>
public interface IAuthenticationClient
{
    /// <summary>
    /// Gets the IdP ID for the user name.
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="cancelToken"></param>
    Task<string> GetIdpIdForUserNameAsync(string userName, CancellationToken cancelToken);

    /// <summary>
    /// Gets the refresh and access token for the given authentication code and other parameters used to obtain the access code.
    /// </summary>
    Task<AuthTokensResponse> GetTokensForAuthCodeAsync(string code, string redirectUri, string clientId, string codeVerifier, string scope,
        CancellationToken cancelToken);

    /// <summary>
    /// Gets an access token from the server using the refresh token.
    /// </summary>
    Task<string> GetRefreshedAccessTokenAsync(CancellationToken cancelToken);
}
