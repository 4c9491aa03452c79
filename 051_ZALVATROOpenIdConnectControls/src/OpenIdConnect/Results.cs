using System;
using System.Security.Claims;

namespace ZALVATRO.OpenIdConnect
{
    public class LoginResult
    {
        public bool Success { get; set; }
        /// <summary>
        /// The user closed the window before sign-in ended.
        /// </summary>
        public bool Canceled { get; set; }
        public string AuthorizeUrl { get; set; }
        public ClaimsPrincipal User { get; set; }
        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime AccessTokenExpiration { get; set; }
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class LogoutResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    public class RefreshTokenResult
    {
        public bool Success { get; set; }
        public string AccessToken { get; set; }
        public DateTime AccessTokenExpiration { get; set; }
        public string Error { get; set; }
    }
}
