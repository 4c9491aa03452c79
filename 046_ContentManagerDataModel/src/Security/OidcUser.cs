/*
 * Holds a signed-in user's identity, tokens and extra request headers. The public constructors
 * each supply some values and pass defaults to one private constructor that sets everything: null
 * tokens, a DateTime.MinValue expiry, no IdP and no extra headers. After construction, only the
 * access token and its expiry can change, through UpdateAccessToken, which then raises
 * AccessTokenUpdated. OidcUserId and UserId are read from the principal's claims on every access,
 * and only when the principal is a ClaimsPrincipal.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;

namespace ContentManager.DataModel.Security
{
    public class OidcUser
    {
        /// <summary>
        /// Token-only user with no principal, so OidcUserId is null and UserId is Guid.Empty.
        /// </summary>
        public OidcUser(string accessToken, IEnumerable<(string Property, string Value)> additionalHeaders)
            : this(principal: null, 
                accessToken: accessToken, 
                identityToken: null, 
                refreshToken: null, 
                accessTokenExpiration: DateTime.MinValue, 
                hasIdp: false,
                additionalHeaders: additionalHeaders)
        { }
        
        /// <summary>
        /// Token pair without identity; HasIdp is false and the header list starts empty.
        /// </summary>
        public OidcUser(string accessToken, string refreshToken, DateTime accessTokenExpiration)
            : this(principal: null, 
                accessToken: accessToken, 
                identityToken: null, 
                refreshToken: refreshToken,
                accessTokenExpiration: accessTokenExpiration,
                hasIdp: false,
                additionalHeaders: null)
        { }

        /// <summary>
        /// Identity-only user: all tokens are null and the expiry is DateTime.MinValue.
        /// </summary>
        public OidcUser(IPrincipal principal)
            : this(principal, accessToken: null, identityToken: null, refreshToken: null, accessTokenExpiration: DateTime.MinValue, hasIdp: false, additionalHeaders: null)
        { }

        public OidcUser(IPrincipal principal, string accessToken, string identityToken, string refreshToken, DateTime accessTokenExpiration, bool hasIdp)
            : this(principal, accessToken, identityToken, refreshToken, accessTokenExpiration, hasIdp, null)
        { }

        /// <summary>
        /// Every public constructor ends here, so all defaults are applied in one place.
        /// </summary>
        private OidcUser(IPrincipal principal, string accessToken, string identityToken, string refreshToken, DateTime accessTokenExpiration, bool hasIdp, IEnumerable<(string Property, string Value)> additionalHeaders)
        {
            Principal = principal;
            AccessToken = accessToken;
            IdentityToken = identityToken;
            RefreshToken = refreshToken;
            AccessTokenExpiration = accessTokenExpiration;
            HasIdp = hasIdp;
            // The headers are copied into a new list, so later changes to the caller's sequence
            // don't show here. A null input becomes an empty list, never null.
            AdditionalHeaders = additionalHeaders != null
                ? new List<(string Property, string Value)>(additionalHeaders)
                : new List<(string Property, string Value)>();
        }

        /// <summary>
        /// Both token and expiry are set before the event fires, so handlers see a matching pair.
        /// </summary>
        public void UpdateAccessToken(string accessToken, DateTime accessTokenExpiration)
        {
            AccessToken = accessToken;
            AccessTokenExpiration = accessTokenExpiration;
            OnAccessTokenUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// Keeps the current AccessTokenExpiration; only the token changes before subscribers are
        /// notified.
        /// </summary>
        public void UpdateAccessToken(string accessToken)
        {
            AccessToken = accessToken;
            OnAccessTokenUpdated(EventArgs.Empty);
        }

        public IPrincipal Principal { get; }
        public string AccessToken { get; private set; }
        public string IdentityToken { get; }
        public string RefreshToken { get; }
        public bool HasIdp { get; }
        public IEnumerable<(string Property, string Value)> AdditionalHeaders { get; }
        /// <summary>
        /// Null when there is no claims principal or no "sub" claim.
        /// </summary>
        public string OidcUserId
        {
            get {
                return GetClaimValue("sub");
            }
        }
        /// <summary>
        /// A missing claim, a non-claims principal or a value that isn't a GUID all give
        /// Guid.Empty, because TryParse leaves the out value at its default on failure and the
        /// result is not checked.
        /// </summary>
        public Guid UserId
        {
            get {
                Guid.TryParse(GetClaimValue("entityId"), out Guid userId);
                return userId;
            }
        }
        public DateTime AccessTokenExpiration { get; private set; }

        /// <summary>
        /// Returns the first matching claim's value, or null if Principal is null, is not a
        /// ClaimsPrincipal, or lacks the claim.
        /// </summary>
        private string GetClaimValue(string claimName)
        {
            string claimValue = null;
            if (Principal is ClaimsPrincipal claims)
            {
                claimValue = claims.FindFirst(claimName)?.Value;
            }

            return claimValue;
        }

        private void OnAccessTokenUpdated(EventArgs e)
        {
            // The null-conditional call skips raising the event when nobody has subscribed.
            AccessTokenUpdated?.Invoke(this, e);
        }

        public event EventHandler AccessTokenUpdated;
    }
}
