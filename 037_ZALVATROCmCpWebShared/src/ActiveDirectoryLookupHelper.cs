/*
 * Looks up a user's email address in the Windows domain named by the user's directory path. It
 * returns an empty string when not running on Windows, when the user is not a directory object, or
 * when any lookup step throws; such failures are logged at info level.
 */
using System;
using System.DirectoryServices.AccountManagement;
using ContentManager.DataModel;
using static Logging;

namespace ZALVATRO.CmCpWebShared;

public class ActiveDirectoryLookupHelper : IDirectoryLookupHelper
{
    public string GetEmailAddress(User user)
    {
        var email = string.Empty;
        if (OperatingSystem.IsWindows() && user.IsActiveDirectoryObject)
        {
            try
            {
                // Parsing yields the domain used for the context and a SERVER\name or DOMAIN\name
                // identity. An unsupported or malformed path throws here and ends in the catch
                // below.
                var pathInfo = new AdsPathInfo(user.AdsPath);
                using var context = new PrincipalContext(ContextType.Domain, pathInfo.DomainName);
                if (context != null)
                {
                    using var account = UserPrincipal.FindByIdentity(context, pathInfo.WindowsIdentityName);
                    email = account.EmailAddress;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Error while retrieving email address from Active Directory.", ex);
            }
        }
        return email;
    }
}
