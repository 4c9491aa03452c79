using System;
using System.IO;
using System.Security.AccessControl;

namespace ContentManager.Util;

/// <summary>
/// Makes a file take the permissions of its folder: the explicit rules on the file are removed and
/// inheritance is turned back on. A file moved from another folder keeps the rules it had there,
/// which is what this undoes.
/// </summary>
public class WindowsFilePermissionsHandler : IFilePermissionsHandler
{
    /// <summary>
    /// A file that does not exist yet gets its folder's permissions when it is created, so nothing
    /// is done for it. Systems without Windows ACLs are left alone as well.
    /// </summary>
    public void InheritPermissions(string filePath)
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT || !File.Exists(filePath))
            return;

        var security = File.GetAccessControl(filePath);
        security.SetAccessRuleProtection(false, false);
        foreach (FileSystemAccessRule rule in security.GetAccessRules(true, false, typeof(System.Security.Principal.SecurityIdentifier)))
            security.RemoveAccessRuleSpecific(rule);
        File.SetAccessControl(filePath, security);
    }
}
