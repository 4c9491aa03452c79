/*
 * Static helpers for Windows version and privilege checks and for building an elevated process
 * launch.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ZalvaTro.ContentPlayerShared
{
    public static class WindowsUtils
    {
        [DllImport("kernel32.dll", EntryPoint = "ApplicationRecoveryFinished")]
        public static extern uint ApplicationRecoveryFinished(bool bSuccess);
        
        public static bool IsVistaOrHigher
        {
            // Major version 6 and above covers Vista and every later release.
            get { return (Environment.OSVersion.Version.Major >= 6); }
        }

        public static bool IsAdmin
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    if (identity == null)
                        return false;
                    var principal = new WindowsPrincipal(identity);
                    // Under UAC a filtered token is not in the Administrator role, so this returns
                    // false until the process runs elevated.
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        public static bool IsUacRequired
        {
            // Elevation is needed only on Vista or later, when the process is neither an
            // administrator nor running as LocalSystem.
            get { return IsVistaOrHigher && !IsAdmin && !IsSystem; }
        }

        public static bool IsSystem
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                    return identity != null && identity.IsSystem;
            }
        }

        public static ProcessStartInfo NewElevatedProcessInfo(string path, string arguments)
        {
            // The runas verb needs UseShellExecute set to true and makes the shell ask for
            // elevation.
            return new ProcessStartInfo(path, arguments)
            {
                UseShellExecute = true,
                FileName = path,
                Arguments = arguments,
                Verb = "runas"
            };
        }
    }
}
