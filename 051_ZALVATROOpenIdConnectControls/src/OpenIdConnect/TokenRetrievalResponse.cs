using System;

namespace ZALVATRO.OpenIdConnect
{
    /// <summary>
    /// Tokens from an IOidcTokenRetriever, or the exception that stopped it. ExpiresIn is in seconds,
    /// 0 when not given.
    /// </summary>
    public class TokenRetrievalResponse
    {
        public TokenRetrievalResponse(string idToken, string accessToken, long expiresIn)
        {
            IdToken = idToken;
            AccessToken = accessToken;
            ExpiresIn = expiresIn;
        }

        public TokenRetrievalResponse(string accessToken)
            : this(null, accessToken, 0)
        {
        }

        public TokenRetrievalResponse(Exception exception)
        {
            Exception = exception;
        }

        public string IdToken { get; }
        public string AccessToken { get; }
        public long ExpiresIn { get; }
        public Exception Exception { get; }
        public bool IsError => Exception != null;
    }
}
