/*
 * Mirrors the Win32 credential-prompt information structure so it can be passed to native code by
 * P/Invoke.
 */
using Microsoft.Data.ConnectionUI;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ContentManager.UI
{
    public struct CREDUI_INFO
    {

        /// <summary>
        /// Set to the structure's marshaled size before the native call.
        /// </summary>
        public int cbSize;


        public System.IntPtr hwndParent;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszMessageText;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszCaptionText;

        public System.IntPtr hbmBanner;
    }
}
