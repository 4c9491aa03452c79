using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;

namespace ZALVATRO.OpenIdConnect
{
    /// <summary>
    /// Back-channel token calls. Implementations report failures in the response rather than throw.
    /// </summary>
    public interface IOidcTokenRetriever
    {
        Task<TokenRetrievalResponse> RedeemCodeAsync(string code, string redirectUrl, string codeVerifier, string scope,
            CancellationToken cancelToken = default);

        Task<TokenRetrievalResponse> ExchangeRefreshTokenAsync(IAccessTokenContainer accessTokenContainer, string refreshToken,
            CancellationToken cancelToken = default);
    }
}
