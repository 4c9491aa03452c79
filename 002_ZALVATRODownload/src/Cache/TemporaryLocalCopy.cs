/*
 * A local copy that is always marked as temporary and must have a source path. Disposing it
 * deletes that file and logs, rather than throws, any error.
 */
using System;
using System.IO;

namespace ZalvaTro.Download.Cache
{
    public class TemporaryLocalCopy : LocalCopy
    {
        internal TemporaryLocalCopy(string sourcePath, DateTime? lastModifiedDate, string eTag, string desiredExtension, string mimeType)
            : base(sourcePath, true, lastModifiedDate, eTag, desiredExtension, mimeType)
        {
            // Runs after the base constructor, so a null or empty path is rejected only once the
            // base object has been built.
            if (string.IsNullOrEmpty(sourcePath))
            {
                throw new ArgumentException("TemporaryLocalCopy: given downloader args do not have a temp path.", nameof(sourcePath));
            }
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("TemporaryLocalCopy: retaining file at " + sourcePath);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The guard stops a second deletion attempt after disposal.
            if (IsDisposed) return;
            base.Dispose(disposing);
            try
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("TemporaryLocalCopy: deleting temp file at " + SourcePath);
                }
                // Deletes without checking the temporary flag, unlike PermanentLocalCopy, because
                // this type always passes true to the base.
                File.Delete(SourcePath);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("TemporaryLocalCopy: Error deleting temporary file \"" + SourcePath + "\".", ex);
            }
        }
    }
}
