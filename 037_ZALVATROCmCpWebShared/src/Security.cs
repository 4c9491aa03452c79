/*
 * Authenticates and authorizes users for the content manager. A user name is first matched against
 * stored users, local ones before Active Directory ones, and an AD name can turn into a new
 * AdGroupUser when the person belongs to a stored AD group. The password is then checked locally
 * or by a Windows logon against the domain. Federated users are matched by name, or built from
 * pipe-separated group names. The class also issues CSRF tokens stamped with an expiry and the
 * assembly version, and it finds out whether a failed call needs single sign-on.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZALVATRO.OpenIdConnect;

namespace ZALVATRO.CmCpWebShared
{
    public static class Security
    {
        /// <summary>
        /// The token encrypts "expiryTicks;major.minor", where the expiry is now plus
        /// MaxOfflineTime (30 days). The major-minor version is also passed as the second argument
        /// to the cipher, so a change in the application's major or minor version gives different
        /// tokens.
        /// </summary>
        public static string GetCsrfToken()
        {
            var ticks = DateTime.Now.Ticks + (long)MaxOfflineTime.TotalMilliseconds * TimeSpan.TicksPerMillisecond;
            return CryptNew.Encrypt(ticks + ";" + MajorMinorVersion, MajorMinorVersion);
        }

        public static readonly string ApplicationVersion = Assembly.GetAssembly(typeof(Constants))?.GetName().Version?.ToString();
        public static readonly string ShortApplicationVersion = ApplicationVersion.Substring(0, ApplicationVersion.LastIndexOf(".", StringComparison.InvariantCulture));
        public static readonly string MajorMinorVersion = ShortApplicationVersion.Substring(0, ShortApplicationVersion.LastIndexOf(".", StringComparison.InvariantCulture));
        public static readonly TimeSpan MaxOfflineTime = TimeSpan.FromDays(30);

        /// <summary>
        /// Returns null on non-Windows, when the name is blank, or when the context can't be built
        /// (the error is logged at Info). Callers treat null as an unreachable domain.
        /// </summary>
        private static PrincipalContext GetPrincipalContext(string domainOrMachineName, bool useDomainContext)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"GetPrincipalContext({domainOrMachineName}, {useDomainContext})");
            }

            PrincipalContext principalContext = null;
            if (OperatingSystem.IsWindows() && !string.IsNullOrWhiteSpace(domainOrMachineName))
            {
                try
                {
                    // A machine context ignores domainOrMachineName. The name only has to be
                    // non-blank to get this far.
                    if (useDomainContext)
                    {
                        principalContext = new PrincipalContext(ContextType.Domain, domainOrMachineName);
                    }
                    else
                    {
                        principalContext = new PrincipalContext(ContextType.Machine);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Info("Error while creating PrincipalContext.", ex);
                }
            }

            return principalContext;
        }

        /// <summary>
        /// Finds an active directory user with the given "DOMAIN\USER" or USER string in the set of users and groups.  Creates a new AdGroupUser if necessary.
        /// </summary>
        /// <param name="domainAndUserName"></param>
        /// <param name="users"></param>
        /// <param name="groups"></param>
        private static User FindActiveDirectoryUser(string domainAndUserName, IEnumerable<User> users, IEnumerable<Group> groups)
        {
            User user = null;
            // "CORP\alice" gives two parts and is looked up in that domain only. A bare "alice"
            // falls through the machine, then the current AD domain, then the process user's
            // domain. Three or more parts match nothing and return null.
            var splits = domainAndUserName.Split('\\');
            if (splits.Length == 2)
            {
                var domainName = splits[0];
                var userName = splits[1];
                user = FindActiveDirectoryUser(domainName, userName, true, users, groups);
            }
            else if (splits.Length == 1)
            {
                var userName = splits[0];
                // The local machine is tried first, with a machine context rather than a domain
                // context.
                user = FindActiveDirectoryUser(Environment.MachineName, userName, false, users, groups);
                if (user == null)
                {
                    var currentDomainName = CurrentDomainName();
                    if (!string.IsNullOrEmpty(currentDomainName))
                        user = FindActiveDirectoryUser(currentDomainName, userName, true, users, groups);
                    if (user == null)
                    {
                        var userDomainName = Environment.UserDomainName;
                        // The last lookup is skipped when the process user's domain is the same
                        // string as the current AD domain, so the same domain is not queried
                        // twice.
                        if (userDomainName != currentDomainName)
                            user = FindActiveDirectoryUser(userDomainName, userName, true, users, groups);
                    }
                }
            }
            if (user == null && Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Auth: Failed to find any AD user matching \"{domainAndUserName}\" in CM database");
            }
            return user;
        }

        private static User FindActiveDirectoryUser(string domain, string userName, bool useDomainContext, IEnumerable<User> users, IEnumerable<Group> groups)
        {
            var identityName = $@"{domain}\{userName}";

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Auth: Searching CM database for matching AD user \"{identityName}\"");
            }

            User user = FindMatchingActiveDirectoryUser(identityName, users);
            if (user == null || user.IsActiveDirectoryObject)
            {
                var memberGroups = GroupsContainingADUser(domain, useDomainContext, groups, identityName);
                user = CreateOrUpdateUserWithMemberGroups(identityName, user, memberGroups);
            }

            if (user == null && Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Auth: Failed to find matching AD user \"{identityName}\" in CM database");
            }

            return user;
        }

        private static List<Group> GroupsContainingADUser(string domain, bool useDomainContext, IEnumerable<Group> groups, string identityName)
        {
            return GroupsContainingADUser(domain, useDomainContext, groups, identityName, new HashSet<string>());
        }

        /// <summary>
        /// Resolves the user and each stored AD group in one principal context and keeps the groups
        /// the user belongs to, directly or through nested groups. If the context can't be created,
        /// the domain is added to problemDomains and an empty list is returned, so callers can tell
        /// "no groups" apart from "domain unreachable". An empty list also comes back on
        /// non-Windows or when no stored group is an AD group.
        /// </summary>
        public static List<Group> GroupsContainingADUser(string domain, bool useDomainContext, IEnumerable<Group> groups, string identityName, ISet<string> problemDomains)
        {
            List<Group> returned = new List<Group>();

            // This is a deferred query: Any() and the foreach below each run the filter over
            // groups again.
            var activeDirectoryGroups = groups.Where(delegate (Group g) { return g.IsActiveDirectoryObject; });

            if (OperatingSystem.IsWindows() && activeDirectoryGroups.Any())
            {
                using (PrincipalContext pc = GetPrincipalContext(domain, useDomainContext))
                {
                    if (pc != null)
                    {
                        using (UserPrincipal p = UserPrincipal.FindByIdentity(pc, identityName))
                        {
                            if (p != null)
                                foreach (Group group in activeDirectoryGroups)
                                {
                                    // The group's stored ADS path is turned into a Windows
                                    // identity name, so it can be resolved in the same context as
                                    // the user.
                                    var adsPathInfo = new AdsPathInfo(group.AdsPath);
                                    using (GroupPrincipal g = GroupPrincipal.FindByIdentity(pc, adsPathInfo.WindowsIdentityName))
                                    {
                                        // find whether p is member of g, directly or indirectly
                                        if (g != null && IsMemberOfRecursive(g, p))
                                        {
                                            returned.Add(group);
                                        }
                                        else
                                        if (g == null)
                                        {
                                            Logging.Logger.Info($"Unable to create GroupPrincipal for \"{adsPathInfo.WindowsIdentityName}\".");
                                        }
                                    }
                                }
                            else
                            {
                                Logging.Logger.Info($"Unable to create UserPrincipal for \"{identityName}\".");
                            }
                        }
                    }
                    else
                    {
                        problemDomains.Add(domain);
                    }
                }
            }

            return returned;
        }

        /// <summary>
        /// Only security groups count. First it checks direct membership, then it walks depth-first
        /// through the nested security-group members and stops at the first hit. A distribution
        /// group as parent always gives false, even when the user is a member of it.
        /// </summary>
        private static bool IsMemberOfRecursive(GroupPrincipal parent, UserPrincipal userPrincipal)
        {
            bool returned = false;
            if (OperatingSystem.IsWindows())
            {
                if (parent.IsSecurityGroup == true)
                {

                    returned = userPrincipal.IsMemberOf(parent);
                    if (!returned)
                    {
                        foreach (var p in parent.Members)
                        {
                            var gp = p as GroupPrincipal;
                            if (gp != null)
                            {
                                if (gp.IsSecurityGroup == true)
                                {
                                    returned = IsMemberOfRecursive(gp, userPrincipal);
                                    if (returned)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return returned;
        }

        /// <summary>
        /// Check whether <paramref name="user"/> is null. If so, create a new AdGroupUser using <paramref name="memberGroups"/>.
        /// If user is non-null and <paramref name="memberGroups"/> is populated, update user.GroupIds with memberGroup Ids
        /// </summary>
        /// <param name="identityName"></param>
        /// <param name="user"></param>
        /// <param name="memberGroups"></param>
        /// <returns></returns>
        public static User CreateOrUpdateUserWithMemberGroups(string identityName, User user, List<Group> memberGroups)
        {
            // Null or empty memberGroups leaves user as it was, so a null user stays null.
            // Otherwise a new AdGroupUser is built from the groups, or an existing user's GroupIds
            // are replaced by the groups' UniqueIds.
            if (memberGroups != null && memberGroups.Count > 0)
            {
                if (user == null)
                {
                    user = new AdGroupUser(identityName, memberGroups);
                    if (Logging.IsDebugEnabled)
                    {
                        string[] groupNames = memberGroups.Select(s => s.Name).ToArray();
                        string joined = string.Join(",", groupNames);
                        Logging.Logger.Debug($"Auth: Found matching AD group(s) (\"{joined}\") for user \"{identityName}\".");
                    }
                }
                else
                {
                    user.GroupIds = memberGroups.Select(s => s.UniqueId);
                }
            }

            return user;
        }

        /// <summary>
        /// Same pattern as CreateOrUpdateUserWithMemberGroups, but it builds a FederatedUser or
        /// replaces FederatedGroupIds.
        /// </summary>
        private static FederatedUser CreateOrUpdateFederatedUser(string identityName, FederatedUser user, List<Group> memberGroups)
        {
            if (memberGroups != null && memberGroups.Count > 0)
            {
                if (user == null)
                {
                    user = new FederatedUser(identityName, memberGroups);
                    if (Logging.IsDebugEnabled)
                    {
                        string[] groupNames = memberGroups.Select(s => s.Name).ToArray();
                        string joined = string.Join(",", groupNames);
                        Logging.Logger.Debug($"Auth: Found matching group(s) (\"{joined}\") for federated user \"{identityName}\".");
                    }
                }
                else
                {
                    user.FederatedGroupIds = memberGroups.Select(s => s.UniqueId);
                }
            }

            return user;
        }

        /// <summary>
        /// Null on non-Windows or when the machine's AD domain can't be retrieved. The caller then
        /// skips the current-domain lookup.
        /// </summary>
        private static string CurrentDomainName()
        {
            string returned = null;
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
                    {
                        returned = domain.Name;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Info("Error while retrieving Active Directory domain.", ex);
                    returned = null;
                }
            }
            return returned;
        }

        public static User FindMatchingActiveDirectoryUser(string userName, IEnumerable<User> users)
        {
            User user = users.Where(u => u.IsActiveDirectoryObject && MatchesWindowsIdentityName(u, userName)).FirstOrDefault();
            if (Logging.IsDebugEnabled && user != null)
            {
                Logging.Logger.Debug($"Auth: Found matching AD user \"{user.AdsPath}\" in CM users");
            }
            return user;
        }

        private static bool MatchesWindowsIdentityName(User user, string userName)
        {
            var adsPathInfo = new AdsPathInfo(user.AdsPath);
            return adsPathInfo.WindowsIdentityName.Equals(userName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds a matching name, BasicName user in the set of users.  Returns null if no matches are found.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="users"></param>
        private static User FindContentManagerUser(string userName, IEnumerable<User> users)
        {
            // Local accounts are matched on Name, ignoring case, and AD objects are excluded so an
            // AD user with the same short name can't be picked up here.
            User user = users.Where(delegate (User u) { return !u.IsActiveDirectoryObject && u.Name.Equals(userName, StringComparison.OrdinalIgnoreCase); }).FirstOrDefault();
            if (Logging.IsDebugEnabled)
            {
                if (user == null)
                {
                    Logging.Logger.DebugFormat("Auth: Failed to find matching non-AD user \"{0}\" in CM database", userName);
                }
                else
                {
                    Logging.Logger.DebugFormat("Auth: Found matching non-AD user \"{0}\" in CM database", user.Name);
                }
            }
            return user;
        }


        /// <summary>
        /// Finds a matching name, BasicName user in the set of users.  Returns null if no matches are found.
        /// </summary>
        /// <param name="userName">The name of the user we're looking up</param>
        /// <param name="groupName">The name of the group we use to look up the user.  This is actually used only if
        /// we can't find a matching user.  In that case, we look up the group, create a new federated user and return it,
        /// so as to "ensure" that the user is in the database.</param>
        /// <param name="users">the current user list</param>
        private static User FindFederatedUser(string userName, string groupName, IEnumerable<User> users, IEnumerable<Group> groups)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentException("userName is required in order to find a federated user.");
            }

            // A stored non-AD user with this name is returned as it is. Its groups are not
            // re-checked against groupName.
            User user = users.FirstOrDefault(s => !s.IsActiveDirectoryObject && s.Name.Equals(userName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                var memberGroups = new List<Group>();
                // groupName can list several groups separated by '|'. With "Editors|Viewers", each
                // name is matched, ignoring case, against the stored non-AD groups and unknown
                // names are skipped. A new FederatedUser is created only if at least one group
                // matched.
                var federatedGroupNames = groupName.Split('|');
                foreach (var federatedGroupName in federatedGroupNames)
                {
                    var memberGroup = groups.FirstOrDefault(s => !s.IsActiveDirectoryObject && s.Name.Equals(federatedGroupName, StringComparison.OrdinalIgnoreCase));
                    if (memberGroup != null)
                    {
                        memberGroups.Add(memberGroup);
                    }
                }
                if (memberGroups.Count > 0)
                {
                    user = CreateOrUpdateFederatedUser(userName, null, memberGroups);
                }
            }

            if (Logging.IsDebugEnabled)
            {
                if (user == null)
                {
                    Logging.Logger.Debug($"Auth: Failed to find matching non-ad federated user by user name \"{userName}\" or group name \"{groupName}\" in CM database");
                }
                else
                {
                    Logging.Logger.Debug($"Auth: Found matching non-ad federated user \"{user.Name}\" in CM database");
                }
            }
            return user;
        }

        /// <summary>
        /// Runs in two phases. The name is resolved to a user (authorization), and only a resolved
        /// user has its password checked. Any exception is logged and turned into null with an
        /// empty message, so callers get null and not an exception.
        /// </summary>
        public static User AuthenticatedUser(string userName, string password, IEnumerable<User> users, IEnumerable<Group> groups, out string message)
        {
            try
            {
                User returned = null;
                if (string.IsNullOrEmpty(userName))
                {
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug("Auth: Null or empty user passed to AuthenticatedUser.");
                    }
                    message = string.Empty;
                    return null;
                }

                returned = AuthorizeUser(userName, users, groups, out message);
                if (returned == null)
                {
                    // The authorization message is reset, so an unknown user gives null with an
                    // empty message.
                    message = string.Empty;
                    return null;
                }
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug($"Auth: Attempting to authenticate user \"{userName}\"");
                }
                // On a failed domain logon, message carries the exception text from
                // IsDomainUserAuthenticated. Otherwise it is empty.
                return IsUserAuthenticated(returned, password, out message) ? returned : null;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error in AuthenticatedUser.", ex);
                message = string.Empty;
                return null;
            }
        }

        /// <summary>
        /// Local accounts take precedence. The AD search, which may query domains and create an
        /// AdGroupUser, runs only when no local user matches. message is always empty.
        /// </summary>
        public static User AuthorizeUser(string userName, IEnumerable<User> users, IEnumerable<Group> groups, out string message)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Auth: Attempting to authorize user \"{userName}\"");
            }

            var user = FindContentManagerUser(userName, users);
            if (user == null)
            {
                user = FindActiveDirectoryUser(userName, users, groups);
            }

            message = string.Empty;
            return user;
        }

        /// <summary>
        /// Resolves the user only and checks no password. Federated sign-in is authenticated
        /// elsewhere. FindFederatedUser throws ArgumentException for a blank user name.
        /// </summary>
        public static User AuthorizeFederatedUser(string userName, string groupName, IEnumerable<User> users, IEnumerable<Group> groups, out string message)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Auth: Attempting to authorize user \"{userName}\"");
            }

            var user = FindFederatedUser(userName, groupName, users, groups);
            message = string.Empty;
            return user;
        }

        public static bool IsUserAuthenticated(User user, string password, out string message)
        {
            bool returned;

            // Users created from AD groups carry their own DomainName, because they have no stored
            // ADS path. Stored AD users take the domain from their AdsPath, and all other users
            // are checked against their stored password.
            AdGroupUser adGroupUser = user as AdGroupUser;
            if (adGroupUser != null)
            {
                returned = IsDomainUserAuthenticated(adGroupUser.DomainName, adGroupUser.Name, password, out message);
            }
            else
            if (user.IsActiveDirectoryObject)
            {
                var adsPathInfo = new AdsPathInfo(user.AdsPath);
                returned = IsDomainUserAuthenticated(adsPathInfo.ServerOrDomainName, user.Name, password, out message);
            }
            else
            {
                returned = user.IsPasswordValid(password);
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug($"Auth: Authentication of non-AD user \"{user.Name}\" {(returned ? "succeeded" : "failed")}");
                }
                message = string.Empty;
            }

            return returned;
        }

        private static bool UncheckedIsDomainUserAuthenticated(string domainName, string userName, string password)
        {
            bool returned = false;
            IntPtr tokenHandle = IntPtr.Zero;

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Auth: About to perform impersonation authentication for \"{domainName}\\{userName}\"");
            }

            // RevertToSelf drops any impersonation on the thread first, so LogonUserA runs as the
            // process identity. If it fails, the logon is never tried and the result is false.
            if (PInvoke.RevertToSelf())
            {
                try
                {
                    // LogonUserA returns nonzero on success. The token is used only as proof that
                    // the credentials are valid and is closed straight after, in the finally
                    // block.
                    if (PInvoke.LogonUserA(userName, domainName, password, PInvoke.LOGON32_LOGON_INTERACTIVE, PInvoke.LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0)
                    {
                        if (Logging.IsDebugEnabled)
                        {
                            Logging.Logger.Debug("Auth: LogonUserA successful.");
                        }
                        returned = true;
                    }
                }
                finally
                {
                    if (tokenHandle != IntPtr.Zero)
                    {
                        PInvoke.CloseHandle(tokenHandle);
                    }
                }
            }

            return returned;
        }

        /// <summary>
        /// Turns an exception from the native logon path into false, with the exception's message
        /// in message. A plain wrong password gives false with an empty message.
        /// </summary>
        private static bool IsDomainUserAuthenticated(string domainName, string userName, string password, out string message)
        {
            message = string.Empty;
            bool returned;
            try
            {
                returned = UncheckedIsDomainUserAuthenticated(domainName, userName, password);
            }
            catch (Exception e)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Auth: Impersonation failed: " + e);
                }
                returned = false;
                message = e.Message;
            }

            return returned;
        }

        public static void SetUserPassword(User user, string value)
        {
            user.SetPassword(value);
        }

        /// <summary>
        /// Walks AggregateException trees recursively. It is true if any BasicHttpResponseException
        /// inside them has SsoRequired set. For example, an aggregate holding an aggregate that
        /// holds such an exception gives true, and an empty aggregate gives false.
        /// </summary>
        public static bool IsSsoRequired(Exception ex)
        {
            if (ex is AggregateException aggregateException)
            {
                var ssoCheckResults = new List<bool>(aggregateException.InnerExceptions.Count);
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    ssoCheckResults.Add(IsSsoRequired(innerException));
                }
                return ssoCheckResults.Any(r => r);
            }

            return ex is BasicHttpResponseException httpResponseException && httpResponseException.SsoRequired;
        }
    }
}
