using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using IdentityModel;
using IdentityModel.Client;
using ZalvaTro.Base;
using ZALVATRO.OpenIdConnect.WebView;
using Protocol = IdentityModel.OidcClient;

namespace ZALVATRO.OpenIdConnect
{
    /// <summary>
    /// OpenID Connect sign-in for a desktop app. IdentityModel.OidcClient loads the discovery document
    /// and builds the authorize request (state, nonce, PKCE) and the end-session URL; the page runs in
    /// the options' IWebView; the options' IOidcTokenRetriever redeems the code and refreshes tokens.
    /// Continuations stay on the caller's context, since the web view must be built on the UI thread.
    /// </summary>
    public class OidcClient
    {
        // How long a silent (hidden) login may run before its window is shown.
        private static readonly TimeSpan SilentLoginTimeout = TimeSpan.FromSeconds(10);

        private readonly OidcClientOptions _options;
        private readonly Protocol.OidcClient _protocol;

        public OidcClient(OidcClientOptions options)
        {
            _options = options;
            _protocol = new Protocol.OidcClient(new Protocol.OidcClientOptions
            {
                Authority = options.Authority,
                ClientId = options.ClientId,
                ClientSecret = options.ClientSecret,
                Scope = options.Scope,
                RedirectUri = options.RedirectUri,
                LoadProfile = false,
                // The identity token comes straight from the token retriever over the back channel.
                IdentityTokenValidator = new Protocol.NoValidationIdentityTokenValidator()
            });
        }

        /// <summary>
        /// Loads the discovery document and returns the authorize URL a login would start at.
        /// </summary>
        public async Task<string> PrepareLoginAsync(string prompt, IDictionary<string, string> extraParameters)
        {
            var state = await _protocol.PrepareLoginAsync(CreateParameters(prompt, extraParameters));
            return state.StartUrl;
        }

        /// <summary>
        /// A silent login starts with the window hidden; it is shown if the login does not end in time.
        /// </summary>
        public async Task<LoginResult> LoginAsync(string prompt, bool trySilent, IDictionary<string, string> extraParameters)
        {
            var state = await _protocol.PrepareLoginAsync(CreateParameters(prompt, extraParameters));
            var result = new LoginResult { AuthorizeUrl = state.StartUrl };

            var invokeResult = await _options.WebView.InvokeAsync(new InvokeOptions(state.StartUrl, OperationType.Login)
            {
                InitialDisplayMode = trySilent ? DisplayMode.Hidden : DisplayMode.Visible,
                InvisibleModeTimeout = SilentLoginTimeout,
                ResponseMode = _options.UseFormPost ? ResponseMode.FormPost : ResponseMode.Redirect
            });
            if (invokeResult.ResultType == InvokeResultType.Canceled)
            {
                result.Canceled = true;
                return result;
            }
            if (invokeResult.ResultType != InvokeResultType.Success)
            {
                result.Error = invokeResult.Error ?? invokeResult.ResultType.ToString();
                return result;
            }

            var response = new AuthorizeResponse(invokeResult.Response);
            if (response.IsError)
            {
                result.Error = response.Error;
                result.ErrorDescription = response.ErrorDescription;
                return result;
            }
            if (response.State != state.State)
            {
                result.Error = "invalid_state";
                result.ErrorDescription = "The response's state does not match the request's.";
                return result;
            }

            var tokens = await _options.TokenRetriever.RedeemCodeAsync(response.Code, state.RedirectUri, state.CodeVerifier, _options.Scope);
            if (tokens.IsError)
            {
                result.Error = tokens.Exception.Message;
                return result;
            }
            if (!String.IsNullOrEmpty(tokens.IdToken))
            {
                var validation = await _protocol.Options.IdentityTokenValidator.ValidateAsync(tokens.IdToken, _protocol.Options);
                if (validation.IsError)
                {
                    result.Error = validation.Error;
                    return result;
                }
                result.User = validation.User;
            }

            result.Success = true;
            result.IdentityToken = tokens.IdToken;
            result.AccessToken = tokens.AccessToken;
            result.AccessTokenExpiration = GetExpiration(tokens);
            return result;
        }

        /// <summary>
        /// Opens the provider's end-session page. Failures are reported in the result, never thrown.
        /// </summary>
        public async Task<LogoutResult> LogoutAsync(string identityToken, bool trySilent)
        {
            try
            {
                var endSessionUrl = await _protocol.PrepareLogoutAsync(new Protocol.LogoutRequest { IdTokenHint = identityToken });
                var invokeResult = await _options.WebView.InvokeAsync(new InvokeOptions(endSessionUrl, OperationType.Logout)
                {
                    InitialDisplayMode = trySilent ? DisplayMode.Hidden : DisplayMode.Visible
                });
                if (invokeResult.ResultType == InvokeResultType.Success)
                {
                    return new LogoutResult { Success = true };
                }
                return new LogoutResult { Error = invokeResult.Error ?? invokeResult.ResultType.ToString() };
            }
            catch (Exception ex)
            {
                return new LogoutResult { Error = ex.Message };
            }
        }

        /// <summary>
        /// Gets a new access token through the token retriever, which authenticates with the
        /// container's current token. The audience is not sent: the retriever takes none.
        /// </summary>
        public async Task<RefreshTokenResult> ExchangeRefreshTokenAsync(IAccessTokenContainer accessTokenContainer, string refreshToken, string audience)
        {
            var tokens = await _options.TokenRetriever.ExchangeRefreshTokenAsync(accessTokenContainer, refreshToken);
            if (tokens.IsError)
            {
                return new RefreshTokenResult { Error = tokens.Exception.Message };
            }
            return new RefreshTokenResult { Success = true, AccessToken = tokens.AccessToken, AccessTokenExpiration = GetExpiration(tokens) };
        }

        private static Parameters CreateParameters(string prompt, IDictionary<string, string> extraParameters)
        {
            var parameters = new Parameters();
            if (!String.IsNullOrEmpty(prompt))
            {
                parameters.Add(OidcConstants.AuthorizeRequest.Prompt, prompt);
            }
            if (extraParameters != null)
            {
                foreach (var parameter in extraParameters)
                {
                    parameters.Add(parameter.Key, parameter.Value);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Local time from ExpiresIn, else from the access token's "exp" claim when it is a JWT, else
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime GetExpiration(TokenRetrievalResponse tokens)
        {
            if (tokens.ExpiresIn > 0)
            {
                return DateTime.Now.AddSeconds(tokens.ExpiresIn);
            }
            var parts = tokens.AccessToken?.Split('.');
            if (parts?.Length == 3)
            {
                try
                {
                    using (var payload = JsonDocument.Parse(Encoding.UTF8.GetString(Base64Url.Decode(parts[1]))))
                    {
                        if (payload.RootElement.TryGetProperty(JwtClaimTypes.Expiration, out var exp) && exp.TryGetInt64(out var seconds))
                        {
                            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
                        }
                    }
                }
                catch (Exception)
                {
                    // Not a JWT after all: the expiry stays unknown.
                }
            }
            return DateTime.MinValue;
        }
    }
}
