/*
 * Abstract base for a local file copy of a cached document. It records the source path, whether
 * that path is a temp file, and the validators, extension and MIME type. Open gives read access to
 * the file. Subclasses decide what Dispose does with the file, because the base only marks itself
 * disposed.
 */
using System;
using System.IO;

namespace ZalvaTro.Download.Cache
{
    public abstract class LocalCopy : IDisposable
    {
        protected LocalCopy(string sourcePath, bool isTempFile, DateTime? lastModifiedDate, string eTag,
            string desiredExtension, string mimeType)
        {
            SourcePath = sourcePath;
            IsTempFile = isTempFile;
            LastModifiedDate = lastModifiedDate;
            ETag = eTag;
            DesiredExtension = desiredExtension;
            MimeType = mimeType;
        }
        
        public DateTime? LastModifiedDate { get; }
        
        public string ETag { get; }
        
        public string DesiredExtension { get; }
        
        public string MimeType { get; }
        
        public string SourcePath { get; }
        
        public bool IsTempFile { get; }
 
        /// <summary>
        /// The finalizer calls Dispose(false), so overrides must not touch other managed objects on
        /// that path.
        /// </summary>
        ~LocalCopy()
        {
            Dispose(false);
        }
 
        public Stream Open()
        {
            // FileShare.ReadWrite lets other handles keep reading from or writing to the same file
            // while this stream is open. Each call opens a new stream, which the caller must
            // dispose.
            return new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
 
        /// <summary>
        /// Overrides should still call this base method so that IsDisposed becomes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Do nothing.
            IsDisposed = true;
        }
    }
}
