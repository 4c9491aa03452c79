using System;
using System.Runtime.InteropServices;
using System.Text;
using ContentManager.Util;

namespace ContentManager.UI
{
    /// <summary>
    /// Provides the ability to prompt for, parse and confirm credentials through the Windows credential UI. 
    /// See Platform SDK for details of the API calls.
    /// </summary>
    public static class CredUI
    {
        // For more information regarding the standard credential user interface , see CREDUI_INFO, CredUIPromptForCredentials, and CredUIReadSSOCredW.
        public static readonly int CREDUI_MAX_MESSAGE_LENGTH = 32767;
        // Maxium length for pszCaption in CREDUI_INFO is 128 characters
        public static readonly int CREDUI_MAX_CAPTION_LENGTH = 128;
        /// <summary>
        /// Buffer sizes in characters for the native calls. Longer input is truncated by the API.
        /// </summary>
        private const int MAX_USER_NAME = 100;
        private const int MAX_PASSWORD = 100;
        private const int MAX_DOMAIN = 100;

        [DllImport("credui.dll", EntryPoint = "CredUIPromptForCredentialsW", CharSet=CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO creditUR, string targetName, IntPtr 
            reserved1, int iError, StringBuilder userName, int maxUserName, StringBuilder password, int maxPassword, ref bool iSave,  
            CREDUI_FLAGS flags
            );

        [DllImport("credui.dll", EntryPoint = "CredUIParseUserNameW", CharSet=CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIParseUserName(string userName, StringBuilder user, int userMaxChars, StringBuilder 
            domain, int domainMaxChars
            );

        [DllImport("credui.dll", EntryPoint = "CredUIConfirmCredentialsW", CharSet=CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIConfirmCredentials(string targetName, bool confirm);

        [DllImport("Gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Prompts for credentials
        /// </summary>
        /// <param name="creditUI"></param>
        /// <param name="targetName"></param>
        /// <param name="netError"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="save"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static CredUIReturnCodes PromptForCredentials(ref CREDUI_INFO creditUI, string targetName, int netError, 
            ref string userName, ref string password, ref bool save, 
            CREDUI_FLAGS flags
            )
        {
            // Caption and message may be null; when set, they are measured before
            // truncation.
            if(creditUI.pszCaptionText != null && creditUI.pszCaptionText.Length > CREDUI_MAX_CAPTION_LENGTH)
            {
                creditUI.pszCaptionText = creditUI.pszCaptionText.Substring(0, CREDUI_MAX_CAPTION_LENGTH);
            }
            if(creditUI.pszMessageText != null && creditUI.pszMessageText.Length > CREDUI_MAX_MESSAGE_LENGTH)
            {
                creditUI.pszMessageText = creditUI.pszMessageText.Substring(0, CREDUI_MAX_MESSAGE_LENGTH);
            }

            // The buffers are prefilled with the current values, so the prompt opens with them and
            // returns the edited text.
            StringBuilder usernameBuf = new StringBuilder(userName, MAX_USER_NAME);
            StringBuilder passwordBuf = new StringBuilder(password, MAX_PASSWORD);
            // cbSize must hold the struct's marshalled size, or the native call rejects the
            // struct.
            creditUI.cbSize = Marshal.SizeOf<CREDUI_INFO>(creditUI);
            CredUIReturnCodes returnCode = CredUIPromptForCredentials(ref creditUI, targetName, IntPtr.Zero, netError, usernameBuf, MAX_USER_NAME, passwordBuf, MAX_PASSWORD, ref save, flags);

            userName = usernameBuf.ToString();
            password = passwordBuf.ToString();

            return returnCode;
        }

        /// <summary>
        /// Parses a user name, and determines if it is a domain user, or local machince user
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userPart"></param>
        /// <param name="domainPart"></param>
        /// <returns></returns>
        public static CredUIReturnCodes ParseUserName(string userName, ref string userPart, ref string domainPart)
        {
            StringBuilder userBuf = new StringBuilder(MAX_USER_NAME);
            StringBuilder domainBuf = new StringBuilder(MAX_DOMAIN);

            // The buffers receive the user part and the domain part. Both are returned even when
            // the call fails.
            CredUIReturnCodes returnCode = CredUIParseUserName(userName, userBuf, MAX_USER_NAME, domainBuf, MAX_DOMAIN);

            userPart = userBuf.ToString();
            domainPart = domainBuf.ToString();

            return returnCode;
        }

        /// <summary>
        /// Save the credentials for a target to a user if confirm is true
        /// </summary>
        /// <param name="target"></param>
        /// <param name="confirm"></param>
        /// <returns>if succeeded, returns errorNum = NO_ERROR. Otherwise see ReadSSOCredW error codes from the platform sdk</returns>
        public static CredUIReturnCodes ConfirmCredentials(string target, bool confirm)
        {
            return CredUIConfirmCredentials(target, confirm);
        }
    }
}
