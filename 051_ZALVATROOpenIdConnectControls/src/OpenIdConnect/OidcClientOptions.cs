using ZALVATRO.OpenIdConnect.WebView;

namespace ZALVATRO.OpenIdConnect
{
    /// <summary>
    /// Settings for one OidcClient. A struct: a copy changed after construction does not change the
    /// original.
    /// </summary>
    public struct OidcClientOptions
    {
        public enum AuthenticationStyle
        {
            AuthorizationCode
        }

        public OidcClientOptions(string authority, string clientId, string clientSecret, string scope, string redirectUri,
            IWebView webView, IOidcTokenRetriever tokenRetriever)
        {
            Authority = authority;
            ClientId = clientId;
            ClientSecret = clientSecret;
            Scope = scope;
            RedirectUri = redirectUri;
            WebView = webView;
            TokenRetriever = tokenRetriever;
            UseFormPost = false;
            Style = AuthenticationStyle.AuthorizationCode;
        }

        public string Authority { get; }
        public string ClientId { get; }
        public string ClientSecret { get; }
        public string Scope { get; }
        public string RedirectUri { get; }
        public IWebView WebView { get; }
        public IOidcTokenRetriever TokenRetriever { get; }
        /// <summary>
        /// Asks the provider for response_mode=form_post; the response is then read from the posted body.
        /// </summary>
        public bool UseFormPost { get; set; }
        public AuthenticationStyle Style { get; set; }
    }
}
