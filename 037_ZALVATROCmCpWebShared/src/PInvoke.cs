using System;
using System.Runtime.InteropServices;

namespace ZALVATRO.CmCpWebShared
{
    // We use PInvoke to call functions in Advapi32.dll and others.
    public static class PInvoke
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Ends impersonation so the thread runs under the process identity again.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool RevertToSelf();

        // Calling LogonUserA: valid or invalid passwords return 1 or 0, but other situation return 
        // any of a large set of error codes. The function parameter declaration is verbatim what is 
        // stated in the API doc.   Notice the pointer usage.
        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(
            String lpszUserName, //[in] string
            String lpszDomain,   //[in] string
            String lpszPassword, //[in] string
            int dwLogonType, //[in] DWORD
            int dwLogonProvider, //[in] DWORD
            ref IntPtr phToken);//[out] pointer

        /// <summary>
        /// Passed as dwLogonProvider and dwLogonType to LogonUserA.
        /// </summary>
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        public const int LOGON32_LOGON_INTERACTIVE = 2;
    }
}
