/*
 * Runs the OpenID Connect sign-in for the cloud service and keeps the resulting access token
 * fresh. PreLoginOidc asks for a username and loads the SSO settings, which LoginOidcAsync then
 * requires. The login builds an OidcClient with an embedded browser window, looks up the user's
 * identity provider, and waits on a static TaskCompletionSource until that window is disposed. A
 * successful login stores the user in OidcContext and starts a ten-second timer. The timer
 * refreshes the access token shortly before expiry, with limited retries, and raises
 * RefreshTokenExpired once it has expired. LogoutOidcAsync ends the session and tears down the
 * client, timer and context.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Shared;
using ZALVATRO.CmCpWebShared.ZalvatroCloud;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.OpenIdConnect;
using ZALVATRO.OpenIdConnect.WebView;
using ZALVATRO.OpenIdConnectControls;
using ZALVATRO.OpenIdConnectControls.WinForms;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace ContentManager.UI
{
    public class OidcSession : IAccessTokenContainer
    {
        /// <summary>
        /// Number of failed refresh exchanges allowed before UpdateAccessToken pauses for at least
        /// a minute.
        /// </summary>
        const int AccessMaxRefreshAttempts = 3;
        const int AppSsoWindowWidth = 600;
        const int AppSsoWindowHeight = 525;
        /// <summary>
        /// Static, so all instances share it; the login window's Disposed handler completes
        /// whichever source was created last.
        /// </summary>
        static TaskCompletionSource<Object> _loginTcs = null;

        ISsoSettings Settings { get; set; }
        OidcClient OpenIdConnectClient { get; set; }
        Form Owner { get; }
        ICmSettingFactory SsoSettingFactory { get; }
        ISettingsWriter SettingsWriter { get; }
        System.Timers.Timer TokenExpirationTimer { get; set; }
        int AccessRefreshAttempts { get; set; } = 0;
        DateTime TokenRefreshLastAttempt { get; set; } = DateTime.MinValue;
        /// <summary>
        /// The tolerance is how long before access token expiry a refresh starts.
        /// SetTokenUpdateTolerance picks between these two values and a quarter of the token's
        /// remaining lifetime.
        /// </summary>
        TimeSpan MinTokenTolerance { get; } = TimeSpan.FromMinutes(3);
        TimeSpan DefaultTokenTolerance { get; } = TimeSpan.FromMinutes(15);
        TimeSpan TokenUpdateTolerance { get; set; } 

        /// <summary>
        /// Raised from the timer's Elapsed handler, which runs off the UI thread because no
        /// synchronizing object is set. The timer is stopped before the event is raised.
        /// </summary>
        public event EventHandler RefreshTokenExpired;
        /// <summary>
        /// The user's access token
        /// </summary>
        public string AccessToken => OidcContext.Instance?.AccessToken;

        public OidcSession(Form owner, ICmSettingFactory settingsFactory, ISettingsWriter settingsWriter)
        {
            Owner = owner;
            SsoSettingFactory = settingsFactory;
            SettingsWriter = settingsWriter;
            TokenUpdateTolerance = DefaultTokenTolerance; 
        }

        /// <summary>
        /// Returns null, and leaves settings null, when the dialog is not confirmed with OK.
        /// Otherwise the dialog's values are written before Settings is reloaded from the factory,
        /// so Settings reflects what the user chose.
        /// </summary>
        public string PreLoginOidc(string connectionInfoName, Form owner, out ISsoSettings settings)
        {
            string oidcUsername = null;
            settings = null;

            using (var ssoUsernameDialog = new SsoUsernameDialog(connectionInfoName, SsoSettingFactory, SettingsWriter))
            {
                if (ssoUsernameDialog.ShowDialog(owner) == DialogResult.OK)
                {
                    oidcUsername = ssoUsernameDialog.Username;
                    ssoUsernameDialog.WriteToSettings();
                    Settings = SsoSettingFactory.CreateCloudAuthSettings();
                    settings = Settings;
                }
                return oidcUsername;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException unless Settings exists and is valid, so PreLoginOidc
        /// must have succeeded first. A null username skips login and returns true. Otherwise the
        /// result is true when login succeeded or was cancelled, and false on failure or when the
        /// identity provider lookup throws.
        /// </summary>
        public async Task<bool> LoginOidcAsync(CurrentUserInfo userInfo, string oidcUserName)
        {
            bool result = false;

            if (Settings?.IsValid != true)
            {
                throw new InvalidOperationException("Cannot login with invalid settings.");
            }

            if (oidcUserName != null)
            {
                // Build OidcClient options
                var webView = new WebView(() => CreateOidcWindow(Owner), CreateOidcBrowser);
                // The window and browser are created through the factories above; the window
                // factory hooks Form_Disposed, which later completes _loginTcs.
                var options = CreateOidcOptions(webView, Settings);

                // Create OidcClient
                OpenIdConnectClient = new OidcClient(options);

                // Construct the AUTHORIZE URL with PKCE.
                // We will be able to retrieve the URL before logging in.
                await OpenIdConnectClient.PrepareLoginAsync(String.Empty, null);

                string idpId;
                try
                {
                    // An empty result means no idp parameter is sent. A thrown exception is logged
                    // and ends the login with false.
                    idpId = await GetIdpIdForUsername(oidcUserName, Settings.ZalvatroCloudUrl);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error calling OidcSession.GetIdpIdForUsername.", ex);
                    return result;
                }

                var customParams = new Dictionary<string, string>();

                bool userHasIdp = !String.IsNullOrWhiteSpace(idpId);
                if (userHasIdp)
                {
                    customParams["idp"] = idpId;
                }

                // login_hint is added only for a non-blank name; a blank but non-null name still
                // goes through login without it.
                if (!String.IsNullOrWhiteSpace(oidcUserName))
                {
                    customParams["login_hint"] = oidcUserName;
                }

                // Create new TaskCompletionSource used to keep track of when the login window is closed.
                _loginTcs = new TaskCompletionSource<Object>();
                // Records that LoginAsync threw, so the failure log after the wait is not written
                // a second time for that case.
                bool exceptionCaught = false;

                // Starts as a failed result so the checks after the wait still work when
                // LoginAsync throws.
                LoginResult loginResult = new() { Success = false }; 
                try
                {
                    loginResult = await OpenIdConnectClient.LoginAsync(String.Empty, false, customParams);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Unexpected exception during OpenID Connect login.", ex);
                    Logger.Info("OpenID Connect AuthorizeUrl is " + loginResult.AuthorizeUrl + ".");
                    exceptionCaught = true;
                    // Completes the wait below directly, so after an exception the await does not
                    // depend on the login window being disposed.
                    _loginTcs.TrySetResult(false);
                }

                // Wait until the login window is closed before continuing. Make login synchronous.
                await _loginTcs.Task;

                // Cancellation counts as a good result for the caller, but only a real success
                // creates a user.
                result = loginResult.Success || loginResult.Canceled;

                if (loginResult.Success)
                {
                    var activeUser = new OidcUser(loginResult.User, loginResult.AccessToken, loginResult.IdentityToken, loginResult.RefreshToken, loginResult.AccessTokenExpiration, userHasIdp);
                    // The context is created before the timer starts, so the first tick already
                    // finds the new token's expiration.
                    OidcContext.Create(activeUser);
                    StartTokenExpirationTimer();
                    userInfo.UpdateOidcUserInfo(activeUser);
                }
                else if (!loginResult.Canceled && !exceptionCaught)
                {
                    Logger.Warn($"OpenID Connect login failed. Error: {loginResult.Error}: {loginResult.ErrorDescription}.");
                    Logger.Info("OpenID Connect AuthorizeUrl is " + loginResult.AuthorizeUrl + ".");
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        public async Task LogoutOidcAsync(CurrentUserInfo userInfo)
        {
            if ((userInfo.OidcUserInfo != null) && (OpenIdConnectClient != null))
            {
                // The user is cleared even when logout fails; only a warning is logged.
                var logoutResult = await OpenIdConnectClient.LogoutAsync(userInfo.OidcUserInfo.IdentityToken, false);
                if (!logoutResult.Success)
                {
                    Logger.WarnFormat("Logout from Oidc failed. Error: {0}.", logoutResult.Error);
                }
                ClearActiveUser(userInfo);
            }
        }

        /// <summary>
        /// Drops the client and timer first so ticks stop refreshing, then removes the shared
        /// context and the user's OIDC info.
        /// </summary>
        private void ClearActiveUser(CurrentUserInfo userInfo)
        {
            OpenIdConnectClient = null;
            DisposeTokenExpirationTimer();
            OidcContext.Destroy();
            userInfo.UpdateOidcUserInfo(null);
        }

        private static async Task<string> GetIdpIdForUsername(string userName, string ssoGetIdpService)
        {
            string idpId = String.Empty;
            // Returns an empty string without a network call when either the service URL or the
            // username is blank.
            if (String.IsNullOrWhiteSpace(ssoGetIdpService) || String.IsNullOrWhiteSpace(userName))
            {
                return idpId;
            }
            
            using var ctSource = new CancellationTokenSource();
            var helper = new AuthenticationClientHelper(ssoGetIdpService);
            idpId = await helper.GetIdpIdForUsernameAsync(userName, ctSource.Token);
            return idpId;
        }

        /// <summary>
        /// Returns null for empty ids, or on any exception, which is logged. This session is passed
        /// as the access token source, and the three license flags are combined into one request
        /// value.
        /// </summary>
        public async Task<User> GetUserFromAdminCenter(Guid userId, Guid companyId)
        {
            User userInfo = null;
            if (userId == Guid.Empty || companyId == Guid.Empty)
            { // May be unnecessary due to calling code check, but want to guard
                return null;
            }

            try
            {
                using (var ctSource = new CancellationTokenSource())
                {
                    var helper = new AdministrationClientHelper(Settings.ZalvatroCloudUrl);
                    userInfo = await helper.GetUserAsync(userId, companyId, this, AdministrationClientHelper.LicenseType.Author | AdministrationClientHelper.LicenseType.Contributor | AdministrationClientHelper.LicenseType.Viewer, ctSource.Token);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error calling AdministrationClientHelper.GetUserAsync.", ex);
            }

            return userInfo;
        }

        #region Private methods
        private OidcClientOptions CreateOidcOptions(IWebView webView, ISsoSettings settings)
        {
            // The token retriever is built from the session's Settings, while the remaining
            // options come from the settings argument.
            IOidcTokenRetriever tokenRetriever = new ZalvatroCloudTokenRetriever(Settings.ZalvatroCloudUrl, Settings.ClientId);
            // No client secret is set. The offline_access scope asks the provider for a refresh
            // token, which UpdateAccessToken later exchanges.
            var options = new OidcClientOptions(
                settings.Url,
                settings.ClientId,
                clientSecret:null,
                scope:"openid offline_access",
                settings.RedirectUrl,
                webView,
                tokenRetriever);

            // Update options after construction
            // NOTE: OidcClientOptions changed from class (reference) to struct (value) semantics in V3.
            // Update this block if more setting need to be modified.
            options.UseFormPost = false;
            options.Style = OidcClientOptions.AuthenticationStyle.AuthorizationCode;

            return options;
        }

        private static WinFormsWindow CreateOidcWindow(Form owner)
        {
            var win = new WinFormsWindow();
            var win32Form = win.Form;
            // The owner supplies the icon, parent and centering position, and Escape closes the
            // window.
            win32Form.Icon = owner.Icon;
            win32Form.Name = "WebAuthentication";
            win32Form.Text = "Authenticating...";
            win32Form.Width = AppSsoWindowWidth;
            win32Form.Height = AppSsoWindowHeight;
            win32Form.ShowInTaskbar = false;
            win32Form.Owner = owner;

            win32Form.CloseOnEscape = true;
            CommonUiUtil.CenterNonModalForm(win32Form, owner);
            // Disposal of this window is the signal that ends the await on _loginTcs in
            // LoginOidcAsync.
            win32Form.Disposed += Form_Disposed;
            return win;
        }

        private static void Form_Disposed(object sender, EventArgs e)
        {
            if (sender is Form form)
            {
                form.Disposed -= Form_Disposed;
            }

            // TrySetResult makes a second completion harmless, for example after an exception has
            // already set false.
            _loginTcs?.TrySetResult(new Object());
        }

        private static IWebBrowser CreateOidcBrowser()
        {
            // Create a web browser for logging in.
            // Tell the web browser to leave out the footer from the application start page.
            var browser = new WinFormsEdgeWebBrowser();

            // List of items to remove from the web page.
            var itemsToRemove = new List<Tuple<string, IEnumerable<string>>>
            {
                    new Tuple<string, IEnumerable<string>>("div", new List<String>() { "footer" })
            };
            // Asks the browser to strip div elements identified as footer from the pages it loads.
            browser.AddItemsToRemove(itemsToRemove);
            browser.SetDockStyle(DockStyle.Fill);
            return browser;
        }

        private void StartTokenExpirationTimer()
        {
            // Any earlier timer is disposed first, so only one timer handles ticks and the refresh
            // attempt count restarts at zero.
            DisposeTokenExpirationTimer();
            // Polls every ten seconds rather than scheduling once at expiry, so a new expiration
            // or tolerance takes effect on the next tick.
            TokenExpirationTimer = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
            TokenExpirationTimer.Elapsed += TokenExpirationTimer_Elapsed;
            TokenExpirationTimer.Start();
        }

        private void TokenExpirationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Skips ticks after logout, when the client or the timer has been cleared.
            if ((OpenIdConnectClient != null) && (TokenExpirationTimer != null))
            {
                try
                {
                    DateTime? expiration = OidcContext.Instance?.AccessTokenExpiration;
                    if (expiration.HasValue)
                    {
                        // A past expiration stops polling and raises the event; otherwise a
                        // refresh starts inside the tolerance window. Example: with a 15-minute
                        // tolerance and 10 minutes left, a refresh is requested; with 20 minutes
                        // left, nothing happens.
                        if (expiration < DateTime.Now)
                        {
                            // Refresh token expired
                            TokenExpirationTimer.Stop();
                            OnRefreshTokenExpired(EventArgs.Empty);
                        }
                        else if (expiration <= DateTime.Now + TokenUpdateTolerance)
                        {
                            // Access token expires soon. Get a new one.
                            _ = UpdateAccessToken().ContinueWith(t =>
                            {
                                // Runs only if UpdateAccessToken faulted. That method never
                                // reached its own Start call, so the timer is restarted here.
                                Logger.Error("Unexpected error in UpdateAccessToken.", t.Exception);
                                TokenExpirationTimer?.Start();
                            }, TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error in TokenExpirationTimer_Elapsed.", ex);
                }
            }
        }

        private async Task UpdateAccessToken()
        {
            // Stop runs before the first await, so no tick starts a second exchange while this one
            // is pending.
            TokenExpirationTimer?.Stop();
            
            // Example: after three failures TokenRefreshLastAttempt is set, and ticks within the
            // next minute skip the exchange. The first tick after that resets the count and tries
            // again.
            if (AccessRefreshAttempts >= AccessMaxRefreshAttempts && DateTime.Now > TokenRefreshLastAttempt + TimeSpan.FromMinutes(1))
            {
                AccessRefreshAttempts = 0; // Service may have returned after an outage, reset attempts
            }

            if (AccessRefreshAttempts < AccessMaxRefreshAttempts)
            {
                var oidcContext = OidcContext.Instance;
                // Exchanges the refresh token from the current context for the settings' audience,
                // passing this session as the token container.
                var result = await OpenIdConnectClient.ExchangeRefreshTokenAsync(this, oidcContext.RefreshToken, Settings.Audience);
                if (result.Success)
                {
                    oidcContext.UpdateAccessToken(result.AccessToken, result.AccessTokenExpiration);
                    // The tolerance is recomputed from each new token's lifetime.
                    SetTokenUpdateTolerance(result.AccessTokenExpiration);
                    Logger.Info($"New access token returned (expiration = {result.AccessTokenExpiration}).");
                }
                else
                {
                    // Only the failure that reaches the limit records the time, which starts the
                    // one-minute pause.
                    if (++AccessRefreshAttempts >= AccessMaxRefreshAttempts)
                    {
                        TokenRefreshLastAttempt = DateTime.Now;
                    }

                    Logger.Error($"Error getting a new access token (attempt {AccessRefreshAttempts} of {AccessMaxRefreshAttempts}): {result.Error}.");
                }
            }

            TokenExpirationTimer?.Start();
        }

        private void SetTokenUpdateTolerance(DateTime accessTokenExpiration)
        {
            // DefaultTokenTolerance is 15 min.
            // MinTokenTolerance is 3 min.
            // Calculate remaining time
            TokenUpdateTolerance = DefaultTokenTolerance;
            var remaining = accessTokenExpiration - DateTime.Now;
            // The shrink applies only when less than twice the default, 30 minutes, remains. The
            // tolerance then becomes a quarter of the remaining time, but never below the minimum.
            // Examples: 60 minutes left keeps 15; 20 minutes left gives 5; 8 minutes left gives 3,
            // because a quarter would be 2.
            if (TokenUpdateTolerance.TotalSeconds * 2 > remaining.TotalSeconds)
            {
                double secondsAllowed = Math.Max(MinTokenTolerance.TotalSeconds, remaining.TotalSeconds / 4);
                TokenUpdateTolerance = TimeSpan.FromSeconds(secondsAllowed);
                Logger.Info($"Updating {nameof(TokenUpdateTolerance)} to {TokenUpdateTolerance}.");
            }
        }

        private void DisposeTokenExpirationTimer()
        {
            // The property is cleared before the timer is stopped, so a tick already running sees
            // null and skips its work. The attempt count is also reset for the next session.
            var timer = TokenExpirationTimer;
            if (timer != null)
            {
                TokenExpirationTimer = null;
                timer.Stop();
                timer.Elapsed -= TokenExpirationTimer_Elapsed;
                timer.Dispose();
            }
            AccessRefreshAttempts = 0;
        }

        private void OnRefreshTokenExpired(EventArgs e)
        {
            RefreshTokenExpired?.Invoke(this, e);
        }

        #endregion
    }
}
