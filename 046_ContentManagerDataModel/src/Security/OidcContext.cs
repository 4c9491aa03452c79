/*
 * Holds the current OIDC user for the process as one shared instance and exposes that user's
 * tokens and extra headers. On the first call Create builds the instance; on later calls it swaps
 * in the new user, both under a lock. Token changes on the current user are relayed through
 * AccessTokenUpdated, and each user switch raises the event once as well.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel.Security
{
    public sealed class OidcContext
    {
        OidcUser _user;
        static readonly object SyncRoot = new();

        OidcContext(OidcUser user)
        {
            SetUser(user);
        }

        void SetUser(OidcUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            // Unsubscribing from the previous user stops its token updates from reaching this
            // context's listeners after the swap.
            if (_user != null)
                _user.AccessTokenUpdated -= User_AccessTokenUpdated;
            _user = user;
            _user.AccessTokenUpdated += User_AccessTokenUpdated;
            // When this runs from the constructor, no handler can be attached yet. Only a switch
            // made through Create reaches listeners.
            OnAccessTokenUpdated(EventArgs.Empty);
        }

        void User_AccessTokenUpdated(object sender, EventArgs e)
        {
            OnAccessTokenUpdated(e);
        }

        public string AccessToken
        {
            get
            {
                return _user.AccessToken;
            }
        }

        public DateTime AccessTokenExpiration 
        {
            get
            {
                return _user.AccessTokenExpiration;
            }
        }

        public string RefreshToken
        {
            get
            {
                return _user.RefreshToken;
            }
        }
        
        public IEnumerable<(string name, string value)> AdditionalHeaders
        {
            get { return _user.AdditionalHeaders; }
        }

        public void UpdateAccessToken(string value, DateTime expiration)
        {
            _user.UpdateAccessToken(value, expiration);
        }

        public void UpdateAccessToken(string value)
        {
            _user.UpdateAccessToken(value);
        }

        void OnAccessTokenUpdated(EventArgs e)
        {
            // Copying the delegate before invoking avoids a race with a handler being removed
            // between the null check and the call.
            var handler = AccessTokenUpdated;
            handler?.Invoke(this, e);
        }

        public event EventHandler AccessTokenUpdated;

        public static OidcContext Instance { get; private set; }

        public static OidcContext Create(OidcUser user)
        {
            lock (SyncRoot)
            {
                if (Instance == null)
                {
                    Instance = new OidcContext(user);
                }
                else
                {
                    Instance.SetUser(user);
                }
            }
            return Instance;
        }

        public static void Destroy()
        {
            lock (SyncRoot)
            {
                // After this, the next Create builds a new context with no subscribers.
                Instance = null;
            }
        }
    }
}
