// Stand-in for AxEDOfficeLib.AxEDOffice, the ActiveX wrapper of a third-party Office viewer control (no registry
// serves it). Called members only, shaped from OfficeViewerHost in ZalvaTro.PlayerViewOffice. No Office program is
// behind it and nothing is drawn. The viewer's licence (name and code) can't be checked here, so Open always
// refuses, as the control does without a valid licence.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AxEDOfficeLib
{
    public class AxEDOffice : Control, ISupportInitialize
    {
        private string _documentFullName;
        private bool _menubarVisible = true;
        private bool _ribbonTitlebarVisible = true;

        public int BorderStyle { get; set; }

        public bool Toolbars { get; set; } = true;

        public string LicenseName { get; set; }

        public string LicenseCode { get; set; }

        public event EventHandler DocumentOpened;

        public event EventHandler WindowActivate;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void ShowMenubar(bool show)
        {
            _menubarVisible = show;
        }

        public void ShowRibbonTitlebar(bool show)
        {
            _ribbonTitlebarVisible = show;
        }

        /// <summary>Opens the document at <paramref name="document"/>, closing any open one first.</summary>
        public void Open(string document)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (string.IsNullOrEmpty(document))
                throw new ArgumentException("No document given.", nameof(document));
            string fullName = Path.GetFullPath(document);
            if (!File.Exists(fullName))
                throw new FileNotFoundException("The document does not exist.", fullName);

            throw new LicenseException(GetType(), this, "The viewer's licence is not valid.");
        }

        /// <summary>Closes the open document, if any; nothing is ever edited here, so there is nothing to save.</summary>
        public void CloseDoc(bool saveChanges)
        {
            _documentFullName = null;
        }

        /// <summary>The Office program's object for the open document: none without an Office program.</summary>
        public object ActiveDocument()
        {
            return null;
        }

        /// <summary>The full path of the open document, or null when none is open.</summary>
        public string GetDocumentFullName()
        {
            return _documentFullName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CloseDoc(false);
            base.Dispose(disposing);
        }
    }
}
