/*
 * Holds the current user's Windows principal and optional OIDC details. A null principal is
 * replaced by a GenericPrincipal with an empty name and no roles, so WindowsUserPrincipal is never
 * null. The OIDC user and name are set separately. Passing null to UpdateOidcUserInfo also clears
 * the name, but a non-null update keeps the existing name.
 */
using ContentManager.DataModel.Security;
using System;
using System.Security.Principal;

namespace ContentManager.Services
{
   /// <summary>
   /// Holds information about the current user
   /// </summary>
   public class CurrentUserInfo
   {
      public CurrentUserInfo(IPrincipal windowsUserPrincipal)
         : this(windowsUserPrincipal, null)
      {
      }

      private CurrentUserInfo(IPrincipal windowsUserPrincipal, OidcUser oidcUserInfo)
      {
         WindowsUserPrincipal = windowsUserPrincipal ?? new GenericPrincipal(new GenericIdentity(String.Empty), new String[0]);
         OidcUserInfo = oidcUserInfo;
      }

      public IPrincipal WindowsUserPrincipal { get; }

      public OidcUser OidcUserInfo { get; private set; }

      public string OidcUserName { get; private set; }

      public void UpdateOidcUserInfo(OidcUser oidcUser)
      {
         OidcUserInfo = oidcUser;

         if (oidcUser == null)
         {
            OidcUserName = null;
         }
      }

      public void SetOidcUserName(string userName)
      {
         OidcUserName = userName;
      }
   }
}
