// Stand-in for the cloud REST API, a service that is not here: sign-in (identity provider look-up, PKCE code
// exchange, token refresh), the bearer-token check every signed-in route goes through, and service discovery.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        private const int AccessTokenSeconds = 3600;

        private readonly Dictionary<string, AuthorizationCode> _codes = new Dictionary<string, AuthorizationCode>();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Dictionary<string, JsonObject> _idpsByDomain = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        private readonly byte[] _signingKey = RandomBytes(32);

        /// <summary>
        /// What discovery (common/v1/endpoints) lists: name -> value.
        /// </summary>
        public IDictionary<string, string> Endpoints { get; } = new Dictionary<string, string>();

        public class Session
        {
            public Guid CompanyId { get; set; }
            public string UserId { get; set; } = string.Empty;
            public string AccessToken { get; set; } = string.Empty;
            public string RefreshToken { get; set; } = string.Empty;
            public DateTime Expires { get; set; }
        }

        private class AuthorizationCode
        {
            public Guid CompanyId;
            public string Email = string.Empty;
            public string ClientId = string.Empty;
            public string RedirectUri = string.Empty;
            public string CodeChallenge = string.Empty;
        }

        /// <summary>
        /// Stands in for the sign-in page: the user (made an active administrator author of the company when new)
        /// signs in, and the code handed to the redirect URI is returned. It is redeemed once, by tokens/exchange with
        /// the same client ID and redirect URI and the verifier whose S256 challenge is given here.
        /// </summary>
        public string SignIn(Guid companyId, string email, string clientId, string redirectUri, string codeChallenge)
        {
            lock (_lock)
            {
                var company = Company(companyId);
                var user = company.Users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    user = new UserData { Email = email, LicenseType = "AUTHOR", IsAdministrator = true };
                    company.Users[user.Id] = user;
                }
                user.Status = "ACTIVE";
                user.LastAccess = DateTime.UtcNow;

                string code = NewToken();
                _codes[code] = new AuthorizationCode
                {
                    CompanyId = companyId, Email = email, ClientId = clientId, RedirectUri = redirectUri, CodeChallenge = codeChallenge
                };
                return code;
            }
        }

        /// <summary>
        /// Users whose e-mail domain is emailDomain sign in through this identity provider.
        /// </summary>
        public void AddIdentityProvider(string emailDomain, string idpId, string idpType)
        {
            lock (_lock)
            {
                _idpsByDomain[emailDomain] = new JsonObject { ["idpId"] = idpId, ["idpType"] = idpType, ["emailDomain"] = emailDomain };
            }
        }

        /// <summary>
        /// The S256 code challenge of a PKCE code verifier.
        /// </summary>
        public static string CodeChallengeOf(string codeVerifier)
        {
            using (var sha = SHA256.Create())
            {
                return Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }
        }

        private void AddAuthRoutes()
        {
            Map("GET", "authentication/v1/idps/{userName}", GetIdp, signedIn: false);
            Map("POST", "authentication/v1/tokens/exchange", ExchangeCode, signedIn: false);
            Map("POST", "authentication/v1/tokens/refresh", RefreshToken, signedIn: false);
            Map("GET", "common/v1/endpoints", r => CloudResponse.Json(new JsonObject(
                Endpoints.Select(e => new KeyValuePair<string, JsonNode?>(e.Key, e.Value)))), signedIn: false);
        }

        private CloudResponse GetIdp(CloudRequest request)
        {
            string userName = request["userName"];
            int at = userName.LastIndexOf('@');
            if (at < 0 || !_idpsByDomain.TryGetValue(userName.Substring(at + 1), out var idp))
            {
                return CloudResponse.Error(404, "IdpNotFound", $"No identity provider for \"{userName}\".");
            }
            return CloudResponse.Json(idp.DeepClone());
        }

        private CloudResponse ExchangeCode(CloudRequest request)
        {
            var body = request.Json();
            string code = (string?)body["code"] ?? string.Empty;
            if (!_codes.TryGetValue(code, out var grant))
            {
                return CloudResponse.Error(400, "InvalidGrant", "The authorization code is unknown or already used.");
            }
            _codes.Remove(code);
            if (grant.ClientId != (string?)body["clientId"]
                || WebUtility.UrlDecode(grant.RedirectUri) != WebUtility.UrlDecode((string?)body["redirectUri"] ?? string.Empty))
            {
                return CloudResponse.Error(400, "InvalidGrant", "The client ID or redirect URI does not match the sign-in.");
            }
            if (CodeChallengeOf((string?)body["codeVerifier"] ?? string.Empty) != grant.CodeChallenge)
            {
                return CloudResponse.Error(400, "InvalidGrant", "The code verifier does not match the code challenge.");
            }

            var user = Company(grant.CompanyId).Users.Values.First(u => u.Email == grant.Email);
            var session = new Session { CompanyId = grant.CompanyId, UserId = user.Id, RefreshToken = NewToken() };
            _sessions.Add(session);
            var response = IssueAccessToken(session);
            response["refreshToken"] = session.RefreshToken;
            response["idToken"] = IdToken(session, user, grant.ClientId);
            return CloudResponse.Json(response);
        }

        /// <summary>
        /// The caller's bearer token (its refresh token, or its access token even when expired) gets the session a
        /// new access token; the old access token stops working.
        /// </summary>
        private CloudResponse RefreshToken(CloudRequest request)
        {
            request.Json(); // {"cookies": false}: the tokens come back in the body
            string token = BearerToken(request);
            var session = _sessions.FirstOrDefault(s => token.Length > 0 && (s.RefreshToken == token || s.AccessToken == token));
            if (session == null)
            {
                return CloudResponse.Error(401, "Unauthorized", "The refresh credentials are not valid.");
            }
            return CloudResponse.Json(IssueAccessToken(session));
        }

        private JsonObject IssueAccessToken(Session session)
        {
            session.AccessToken = NewToken();
            session.Expires = DateTime.UtcNow.AddSeconds(AccessTokenSeconds);
            return new JsonObject { ["accessToken"] = session.AccessToken, ["expiresIn"] = AccessTokenSeconds, ["tokenType"] = "Bearer" };
        }

        /// <summary>
        /// A signed JWT naming the user, its company and the client it was issued to.
        /// </summary>
        private string IdToken(Session session, UserData user, string clientId)
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            var payload = new JsonObject
            {
                ["iss"] = BaseUrl, ["aud"] = clientId, ["sub"] = user.Id, ["email"] = user.Email,
                ["companyId"] = session.CompanyId.ToString(), ["iat"] = now, ["exp"] = now + AccessTokenSeconds
            };
            string unsigned = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." +
                              Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            using (var hmac = new HMACSHA256(_signingKey))
            {
                return unsigned + "." + Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(unsigned)));
            }
        }

        /// <summary>
        /// Signed-in routes need a live access token, and a "{company}" in the path must be the token's company.
        /// </summary>
        private CloudResponse? Authorise(CloudRequest request)
        {
            string token = BearerToken(request);
            var session = _sessions.FirstOrDefault(s => token.Length > 0 && s.AccessToken == token);
            if (session == null || session.Expires < DateTime.UtcNow)
            {
                return CloudResponse.Error(401, "Unauthorized", "A valid access token is required.");
            }
            if (request.Values.TryGetValue("company", out var company)
                && (!Guid.TryParse(company, out var companyId) || companyId != session.CompanyId))
            {
                return CloudResponse.Error(403, "Forbidden", "The access token is not valid for this company.");
            }
            request.Session = session;
            return null;
        }

        private static string BearerToken(CloudRequest request)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : string.Empty;
        }

        private static string NewToken() => Base64Url(RandomBytes(24));

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }

        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
