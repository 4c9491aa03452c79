/*
 * Resolves which content manager User, if any, is signed in for a database connection. The public
 * resolve methods pass an administrator flag to one private resolver. That resolver opens the
 * database's security info and signs the user on only when the info reports the database as
 * secured. Sign-on takes the cloud path (OIDC login, then a user lookup in the admin center) when
 * the database settings mark it as a cloud database. Otherwise it matches the Windows principal
 * against Active Directory users and groups and falls back to a credentials dialog. Error messages
 * are moved onto the owner's UI thread before they are shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.OpenIdConnect;
using ContentManager.UI.Shared;
using PInvoke = ContentManager.Util.PInvoke;

namespace ContentManager.UI
{
    /// <summary>
    /// Immutable outcome of a resolve call. ResolvedUser is null both for an unsecured database and
    /// when no user could be signed on, so callers need IsSecured to tell these apart.
    /// </summary>
    public class ResolveUserResult
    {
        public ResolveUserResult(User user, bool isSecured, bool isZalvatroCloudDatabase)
        {
            ResolvedUser = user;
            IsSecured = isSecured;
            IsZalvatroCloudDatabase = isZalvatroCloudDatabase;
        }

        public User ResolvedUser { get; }
        public bool IsSecured { get; }
        public bool IsZalvatroCloudDatabase { get; }
    }

    public static class Authentication
    {

        /// <summary>
        /// Resolve the user for the system administrator.
        /// If the database is not secured it will return null.
        /// If the database is secured and the integrated user is an administrator it will return that user.
        /// Otherwise ask for credentials for an administrator.
        /// </summary>
        public static async Task<ResolveUserResult> ResolveAdministratorUserAsync(Form owner,
            IDataProviderService dataProvider, ConnectionInfo connInfo, CurrentUserInfo userInfo, OidcSession oidcSession,
            bool disableAdAutoLogon)
        {
            // Passing true makes the resolver drop any signed-on user who is not an administrator,
            // so the returned user is either an administrator or null.
            return await ResolveCurrentUserAsync(owner, dataProvider, connInfo, userInfo, oidcSession, true, disableAdAutoLogon);
        }


        /// <summary>
        /// Resolve the current user.
        /// If the database is not secured it will return null.
        /// If the database is secured and the integrated user exists, it will authenticate against that user and return the User object.
        /// Otherwise ask for credentials and return the User object of those credentials.
        /// </summary>
        public static async Task<ResolveUserResult> ResolveCurrentUserAsync(Form owner, IDataProviderService dataProvider,
            ConnectionInfo connInfo, CurrentUserInfo userInfo, OidcSession oidcSession, bool disableAdAutoLogon)
        {
            // Passing false accepts any signed-on user, administrator or not.
            return await ResolveCurrentUserAsync(owner, dataProvider, connInfo, userInfo, oidcSession, false, disableAdAutoLogon);
        }

        private static async Task<ResolveUserResult> ResolveCurrentUserAsync(Form owner, IDataProviderHelper dataProvider,
            ConnectionInfo connInfo, CurrentUserInfo userInfo, OidcSession oidcSession, bool promptForAdministrator, bool disableAdAutoLogon)
        {
            User resolvedUser = null;
            bool secured = false;
            bool isZalvatroCloudDatabase = false;

            IDataLookupHelper securityInfo = null;
            try
            {
                // When OpenInfo returns null, the result reports an unsecured, non-cloud database
                // with no user.
                securityInfo = dataProvider.OpenInfo(connInfo, null);

                if (securityInfo != null)
                {
                    secured = securityInfo.IsSecured;

                    if (secured)
                    {
                        // Sign-on is awaited inside the try, so the security info stays open for
                        // the whole sign-on, including any dialog, and is disposed only
                        // afterwards.
                        resolvedUser = await SignOnUserAsync(userInfo, securityInfo, owner, connInfo, oidcSession, promptForAdministrator, disableAdAutoLogon);
                    }
                }

                // Read for every database, secured or not; a missing settings object yields false.
                isZalvatroCloudDatabase = securityInfo?.Settings?.IsZalvatroCloudDatabase ?? false;
            }
            finally
            {
                // Disposal depends on the runtime type of the security info, and runs even when
                // sign-on throws.
                if (securityInfo is IDisposable id)
                {
                    id.Dispose();
                }
            }

            return new ResolveUserResult(resolvedUser, secured, isZalvatroCloudDatabase);
        }

        private static async Task<User> SignOnUserAsync(CurrentUserInfo userInfo, IDataLookupHelper securityInfo, Form owner,
             ConnectionInfo connInfo, OidcSession oidcSession, bool promptForAdministrator, bool disableAdAutoLogon)
        {
            User resolvedUser;

            // If this is a zalvatro cloud database, use the configured settings
            DatabaseSettings settings = securityInfo.Settings;
            // The cloud path uses the company id from the settings and ignores both the Windows
            // principal and disableAdAutoLogon.
            if (settings != null && settings.IsZalvatroCloudDatabase)
            {
                Guid zalvatroCloudCompanyId = securityInfo.Settings.ZalvatroCloudCompanyId;
                resolvedUser = await SignOnUserZalvatroCloudAsync(userInfo, zalvatroCloudCompanyId, owner, connInfo.ToString(), oidcSession, promptForAdministrator);
            }
            else
            {
                resolvedUser = SignOnUser(userInfo.WindowsUserPrincipal, securityInfo, owner, promptForAdministrator, disableAdAutoLogon);
            }

            // when the administrator is required, and the user is not an administrator, requre them to put in their credentials
            if (promptForAdministrator && resolvedUser != null && !resolvedUser.IsAdministrator)
            {
                resolvedUser = null;
            }

            return resolvedUser;
        }

        private static User SignOnUser(IPrincipal principal, IDataLookupHelper securityInfo, Control owner,
            bool promptForAdministrator, bool disableAdAutoLogon)
        {
            User user = null;
            // With auto logon disabled the Windows identity is never matched, so the credentials
            // dialog always appears.
            if (!disableAdAutoLogon)
            {
                user = CurrentUserAsContentManagerUser(principal, securityInfo.Users, securityInfo.Groups);
            }

            // The dialog's answer is returned without further checks; it is null when the user
            // cancels.
            if (user == null || (promptForAdministrator && !user.IsAdministrator))
            {
                user = CheckCredentials(owner, securityInfo);
            }

            return user;
        }

        /// <summary>
        /// Given a principal (windows user), and collections of users and groups, attempt to resolve the user as a content manager user.
        /// </summary>
        /// <param name="principal"></param>
        /// <param name="users"></param>
        /// <param name="groups"></param>
        /// <returns>User if found; Otherwise null</returns>
        public static User CurrentUserAsContentManagerUser(
            IPrincipal principal, IEnumerable<User> users, IEnumerable<Group> groups)
        {
            User user = null;
            // Matching is tried only when at least one user or group is an Active Directory
            // object. A database with only local accounts returns null without consulting the
            // principal.
            if (users.FirstOrDefault(u => u.IsActiveDirectoryObject) != null || groups.FirstOrDefault(g => g.IsActiveDirectoryObject) != null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Auth: Attempting to authenticate current user \"" + principal?.Identity?.Name + "\"");
                }

                user = FindActiveDirectoryUser(principal, users, groups);

                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug(user == null
                                             ? "Auth: Current user not found in CM database. Failure."
                                             : "Auth: Current user found in CM database. Success.");
                }
            }
            return user;
        }

        private static List<Group> GroupsContainingAdUser(IPrincipal principal, IEnumerable<Group> groups)
        {
            var groupsContainingUser = new List<Group>();
            // Only Active Directory groups are tested, each with one IsInRole call on the
            // principal.
            var adGroups = groups.Where(s => s.IsActiveDirectoryObject);
            try
            {
                foreach (var g in adGroups)
                {
                    if (IsPrincipalInRole(principal, g))
                    {
                        groupsContainingUser.Add(g);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on any group stops the scan, but the groups matched before it are
                // still returned, so the user may get fewer memberships rather than an error.
                Logging.Logger.Info("Exception when getting groups for Active Directory User", ex);
            }

            return groupsContainingUser;
        }

        private static bool IsPrincipalInRole(IPrincipal principal, Subject group)
        {
            // The group's stored directory path is turned into the Windows account name that
            // IsInRole expects.
            var adsPath = new AdsPathInfo(group.AdsPath);
            return principal.IsInRole(adsPath.WindowsIdentityName);
        }

        /// <summary>
        /// Returns the unique ids of the groups containing an Active Directory user. The list is
        /// empty for a non-directory user or when the user's domain is already in problemDomains,
        /// which is also handed to the shared lookup.
        /// </summary>
        public static IEnumerable<Guid> ActiveDirectoryGroupsForUser(
            User user, IEnumerable<Group> groups, ISet<string> problemDomains)
        {
            var groupList = new List<Guid>();

            if (user.IsActiveDirectoryObject)
            {
                var info = new AdsPathInfo(user.AdsPath);
                if (!problemDomains.Contains(info.ServerOrDomainName))
                {
                    groupList = ZALVATRO.CmCpWebShared.Security.GroupsContainingADUser(info.ServerOrDomainName, true,
                        groups, info.WindowsIdentityName, problemDomains).Select(s => s.UniqueId).ToList();
                }
                else
                {
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.DebugFormat("Skipping retrieval active directory groups for domain {0} and user {1}.",
                            info.ServerOrDomainName, user.Name);
                    }
                }
            }

            return groupList;

        }

        private static User FindActiveDirectoryUser(IPrincipal principal, IEnumerable<User> users, IEnumerable<Group> groups)
        {
            var identity = principal.Identity;

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Auth: Searching CM database for matching AD user \"" + identity?.Name + "\"");
            }

            var user = ZALVATRO.CmCpWebShared.Security.FindMatchingActiveDirectoryUser(identity?.Name, users);

            // at the end of this, the user must be an individual AD user; not a placeholder and not a placebo
            if (user == null || user.IsActiveDirectoryObject)
            {
                // Group membership is gathered when there is no direct match or the match is
                // itself a directory object, and the shared helper builds or updates the user from
                // those groups; it may still give null. A matched user that is not a directory
                // object is returned unchanged.
                List<Group> groupMatches = GroupsContainingAdUser(principal, groups);
                user = ZALVATRO.CmCpWebShared.Security.CreateOrUpdateUserWithMemberGroups(identity?.Name, user, groupMatches);
            }

            if (user == null && Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Auth: Failed to find matching AD user \"" + identity?.Name +
                               "\" in CM database");
            }

            return user;
        }

        public static async Task<User> SignOnUserZalvatroCloudAsync(CurrentUserInfo userInfo, Guid zalvatroCloudCompanyId, Form owner,
            string connectionInfoString, OidcSession oidcSession, bool promptForAdministrator = false)
        {
            // Logs in through OIDC first, but only when no OIDC user is known yet. If that login
            // is skipped or fails, OidcUserInfo stays null and this method returns null without a
            // further message.
            await SignOnUserZalvatroCloudAsync(userInfo, owner, connectionInfoString, oidcSession);

            User user = null;

            if (userInfo.OidcUserInfo != null)
            {
                user = await oidcSession.GetUserFromAdminCenter(userInfo.OidcUserInfo.UserId, zalvatroCloudCompanyId);
            }

            // An error is shown only when an OIDC user exists but is unknown or, in administrator
            // mode, is not an administrator. That non-administrator user is still returned, and
            // SignOnUserAsync nulls it. The name in the message falls back to the OIDC user id.
            if ((user == null || (promptForAdministrator && !user.IsAdministrator)) && userInfo.OidcUserInfo != null)
            {
                // We are logged into OIDC as a user, but we could not find the user. 
                var userName = user?.Name ?? userInfo.OidcUserInfo.UserId.ToString();
                ShowErrorMessage(owner, $"User (id='{userName}') is not authorized.");
            }
            else if (user != null && userInfo.OidcUserInfo != null)
            {
                // We are logged into OIDC as a user, and we found the user. 
                // Refresh the username so it reflects the new username, if the name was changed on the server.
                userInfo.SetOidcUserName(user.Name);
            }

            return user;
        }

        public static async Task SignOnUserZalvatroCloudAsync(CurrentUserInfo userInfo, Form owner,
            string connectionInfoString, OidcSession oidcSession)
        {
            // Nothing happens when an OIDC user is already present. A null return URL from
            // PreLoginOidc ends the method silently, and invalid SSO settings produce an error
            // message instead of a login attempt.
            if (userInfo.OidcUserInfo == null)
            {
                string returnUrl = oidcSession.PreLoginOidc(connectionInfoString, owner, out ISsoSettings ssoSettings);
                if (returnUrl != null)
                {
                    if (ssoSettings.IsValid)
                    {
                        bool success = await oidcSession.LoginOidcAsync(userInfo, returnUrl);
                        if (!success)
                        {
                            ShowErrorMessage(owner, "Error when attempting to log into ZALVATRO Cloud. See log file for details.");
                        }
                    }
                    else
                    {
                        ShowErrorMessage(owner, "Settings are not configured to open this ZALVATRO Cloud database.");
                    }
                }
            }
        }
        
        /// <summary>
        /// Initialize the structure used to represent the logged in user.
        /// WARNING: Do not cache the result of this method.
        /// </summary>
        public static CurrentUserInfo InitializeLoggedInUser()
        {
            // A new principal is built from the current Windows identity on every call.
            var identity = WindowsIdentity.GetCurrent();
            return new CurrentUserInfo(new WindowsPrincipal(identity));
        }

        /// <summary>
        /// Gets the logon background image
        /// </summary>
        private static Bitmap LogonBackground
        {
            get
            {
                // The banner is loaded from an embedded resource on each access. A missing
                // resource gives null, and the caller owns and disposes the returned bitmap.
                var asmbly = Assembly.GetExecutingAssembly();

                using (Stream stream = asmbly.GetManifestResourceStream("ContentManager.UI.splash_image_logon.png"))
                {
                    return stream == null ? null : (Bitmap)Image.FromStream(stream);
                }
            }
        }

        /// <summary>
        /// Checks credentials of a user name /password combination against
        /// User and Group UserDefinedAttributes.
        /// WARNING:
        /// While this is fine for desktop usage it is NOT SECURE for ASP.NET Applications
        /// since passwords are authenticated unencrypted in plain text against the
        /// CM database.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="securityInfo"></param>
        /// <returns></returns>
        private static User CheckCredentials(Control owner, IDataLookupHelper securityInfo)
        {
            // The bitmap is disposed after the dialog closes; the dialog works from its own GDI
            // handle made from it.
            using (var image = LogonBackground)
            {
                return CheckCredentials(owner, image, securityInfo);
            }
        }

        private static void ShowErrorMessage(Control control, string message)
        {
            // Callers may run after awaits on another thread, so the method re-invokes itself on
            // the control's UI thread and returns.
            if (control != null && control.InvokeRequired)
            {
                control.Invoke((Action<Control, string>) ShowErrorMessage, control, message);
                return;
            }

            if (control != null)
            {
                // The owner is brought to the foreground so the message box is not hidden behind
                // other windows.
                PInvoke.SetForegroundWindow(control.Handle);
            }

            // With a null control the message box has no owner window.
            MessageBox.Show(control, message, "Content Experience Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static User CheckCredentials(Control owner, Bitmap bannerImage, IDataLookupHelper securityInfo)
        {
            User user = null;
            using (var dialog = new CredentialsDialog())
            {
                dialog.Caption = "Login";
                dialog.Message = "Welcome to Content Experience Builder";
                dialog.BannerImage = bannerImage;

                // The parent handle is set only when there is an owner; otherwise the dialog keeps
                // IntPtr.Zero.
                if (owner != null)
                    dialog.ParentHandle = owner.Handle;

                bool reprompt = false;
                string error = null;
                // The loop repeats only after a failed authentication; a successful login or a
                // cancel ends it. The shared check's own error text is shown when it gives one,
                // and a generic wrong-credentials message is shown otherwise.
                do
                {
                    dialog.ShowDialog();
                    if (dialog.Accepted)
                    {
                        User matchedUser = ZALVATRO.CmCpWebShared.Security.AuthenticatedUser(
                            dialog.UserName, dialog.Password, securityInfo.Users, securityInfo.Groups, out error);

                        if (matchedUser == null)
                        {
                            reprompt = true;

                            if (string.IsNullOrEmpty(error))
                            {
                                error = "The user name or password is incorrect. Please check that your user name is correct, and retype your password.\n" +
                                        "Letters in passwords must be typed using the correct case.";
                            }

                            ShowErrorMessage(owner, error);
                        }
                        else
                        {
                            reprompt = false;
                        }
                        // This is null after a failure, but the loop then reprompts, so the method
                        // returns null only on cancel.
                        user = matchedUser;
                    }
                    else
                    {
                        user = null;
                        reprompt = false;
                    }
                } while (reprompt);
            }

            return user;
        }

    }
}
