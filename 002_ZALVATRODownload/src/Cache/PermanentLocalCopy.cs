/*
 * A local copy kept as a cache entry, which records the file name the copy was stored under, its
 * current and legacy path info, and whether an independent file was required. NeedShortcut is
 * worked out once, in the constructor. Dispose deletes the source file only when it is a temporary
 * file.
 */
using ZalvaTro.Base;
using System;
using System.IO;

namespace ZalvaTro.Download.Cache
{
    public class PermanentLocalCopy : LocalCopy
    {
        public string LocalFileName { get; }
        public bool NeedShortcut { get; }
        public CachedDocumentPathInfo PathInfo { get; }
        public CachedDocumentPathInfo LegacyPathInfo { get; }
        public bool IndependentFileRequired { get; }

        internal PermanentLocalCopy(bool independentFileRequired, string localFileName, CachedDocumentPathInfo pathInfo, CachedDocumentPathInfo legacyPathInfo, string sourcePath, bool isTempFile, DateTime? lastModifiedDate, string eTag, string desiredExtension, string mimeType)
            : base(sourcePath, isTempFile, lastModifiedDate, eTag, desiredExtension, mimeType)
        {
            this.LocalFileName = localFileName;
            this.PathInfo = pathInfo;
            this.LegacyPathInfo = legacyPathInfo;
            // Compared case-insensitively, so "Logo.PNG" against a unique name "logo.png" gives
            // false and "a.png" against "b.png" gives true; pathInfo must not be null because it
            // is read here.
            this.NeedShortcut = !string.Equals(pathInfo.UniqueFileName, localFileName, StringComparison.OrdinalIgnoreCase);
            this.IndependentFileRequired = independentFileRequired;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early once disposed, so the temporary file is deleted at most once.
            if (IsDisposed) return;
            base.Dispose(disposing);
            if (IsTempFile)
            {
                try
                {
                    File.Delete(SourcePath);
                }
                catch (Exception ex)
                {
                    // A failed delete is logged and swallowed, so Dispose does not throw because
                    // of the file system.
                    Logging.Logger.Warn("PermanentLocalCopy: Error deleting temporary file \"" + SourcePath + "\".", ex);
                }
            }
        }

    }
}
