/*
 * Wraps the Windows credential prompt in an object. Callers set the caption, message, banner and
 * parent, call ShowDialog, then read Accepted, UserName, Password and WantsSave. The banner bitmap
 * is turned into a GDI bitmap handle that this object owns until the banner is replaced or the
 * object is disposed. When ConfirmCredentials is set, the typed credentials are tried as a network
 * connection to ConfirmationPath and reported back to the credential UI only if that connection
 * succeeds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.Util;

namespace ContentManager.UI
{
    public class CredentialsDialog : IDisposable
    {
        private IntPtr _parentHandle = IntPtr.Zero;

        /// <summary>
        /// A GDI handle created from the banner bitmap. It is deleted when the banner is replaced
        /// or cleared, and it is what the prompt actually receives.
        /// </summary>
        private IntPtr _bannerImageHandle = IntPtr.Zero;

        /// <summary>
        /// These are passed by reference to the prompt, which prefills its fields from them and
        /// overwrites them with what the user typed.
        /// </summary>
        private string _userName = String.Empty;
        private string _password = String.Empty;
        private string _caption = null;  // CredUI sets the default appropriately.
        private string _message = null;  // CredUI sets the default appropriately.
        private bool _showSaveCheckBox = false;
        private Bitmap _bannerImage = null;  // CredUI sets the default appropriately.
        private bool _accepted = false;
        private bool _wantsSave = false;
        private bool _confirmCredentials = false;  // provide temporary credentials to UNC path to user.
        private string _confirmationPath = string.Empty;

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public System.IntPtr ParentHandle
        {
            get { return _parentHandle; }
            set { _parentHandle = value; }
        }

        public bool ShowSaveCheckBox
        {
            get { return _showSaveCheckBox; }
            set { _showSaveCheckBox = value; }
        }

        public Bitmap BannerImage
        {
            get { return _bannerImage; }
            set 
            {
                // The previous handle is deleted before the new one is made, so repeated
                // assignments do not accumulate GDI objects.
                if(_bannerImageHandle != IntPtr.Zero)
                {
                    PInvoke.DeleteObject(_bannerImageHandle);
                    _bannerImageHandle = IntPtr.Zero;
                }

                _bannerImage = value;

                if(_bannerImage != null)
                {
                    // GetHbitmap creates a separate GDI bitmap, so the handle stays valid after
                    // the Bitmap object itself is disposed.
                    _bannerImageHandle = BannerImage.GetHbitmap();
                }
            }
        }

        /// <summary>
        /// Set only by ShowDialog; it is true only when the prompt returned NO_ERROR.
        /// </summary>
        public bool Accepted
        {
            get { return _accepted; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public bool WantsSave
        {
            get { return _wantsSave; }
            set { _wantsSave = value; }
        }

        public bool ConfirmCredentials
        {
            get { return _confirmCredentials; }
            set { _confirmCredentials = value; }
        }

        /// <summary>
        /// The confirmation path for the UNC credentials.
        /// </summary>
        public string ConfirmationPath
        {
            get { return _confirmationPath; }
            set { _confirmationPath = value; }
        }

        public  void ShowDialog()
        {
            CREDUI_INFO info = new CREDUI_INFO();
            info.hwndParent = ParentHandle;
            info.pszCaptionText = Caption;
            info.pszMessageText = Message;
            // Interesting enough: CREDUI_FLAGS.COMPLETE_USERNAME and CREDUI_FLAGS.SHOW_SAVE_CHECK_BOX wont work together.
            CREDUI_FLAGS flags = CREDUI_FLAGS.DO_NOT_PERSIST | CREDUI_FLAGS.ALWAYS_SHOW_UI | CREDUI_FLAGS.GENERIC_CREDENTIALS;

            // The save check box is shown only on request, and the chosen state comes back through
            // WantsSave.
            if (ShowSaveCheckBox)
            {
                flags |= CREDUI_FLAGS.SHOW_SAVE_CHECK_BOX;
            }

            if (ConfirmCredentials)
            {
                flags |= CREDUI_FLAGS.EXPECT_CONFIRMATION;
            }

            info.hbmBanner = _bannerImageHandle;
            // UserName, Password and WantsSave are updated in place from the prompt, even when the
            // user cancels.
            CredUIReturnCodes resultCode = CredUI.PromptForCredentials(ref info, "Content Experience Builder",
                0, ref _userName, ref _password, ref _wantsSave, flags);

            // Every return code other than NO_ERROR leaves Accepted false.
            if (resultCode == CredUIReturnCodes.NO_ERROR)
            {
                _accepted = true;
            }
            else if (resultCode == CredUIReturnCodes.ERROR_CANCELLED)
            {
                _accepted = false;
            }
            else
            {
                _accepted = false;
            }

            // Confirmation runs whenever it is requested, independent of whether the prompt was
            // accepted.
            if (ConfirmCredentials)
            {
                PerformConfirmation();
            }

        }

        private void PerformConfirmation()
        {
            bool confirmed;
            try
            {
                NETRESOURCE ns = new NETRESOURCE();
                ns.RType = 1;
                ns.LocalName = String.Empty;
                ns.Provider = String.Empty;
                ns.RemoteName = ConfirmationPath;

                // The typed user name and password are tried against ConfirmationPath as a network
                // connection. A zero result counts as success, and any exception counts as
                // failure.
                var result = Net.WNetAddConnection3(ParentHandle, ns, Password, UserName, 0u);

                confirmed = (result == 0);
            }
            catch (Exception)
            {
                confirmed = false;
            }

            // The credential UI is told only about a successful confirmation; a failed one is not
            // reported.
            if (confirmed)
            {
                CredUI.ConfirmCredentials(ConfirmationPath, confirmed);
            }
        }

        /// <summary>
        /// Clearing BannerImage deletes the GDI handle through its setter. The Bitmap itself is not
        /// disposed here and stays with whoever supplied it.
        /// </summary>
        public void Dispose()
        {
            Password = null;
            BannerImage = null;
        }
    }
}
