/*
 * Describes a file that seeds a cached document's local copy, along with its optional shortcut,
 * MIME type, extension and validators. DocumentDisposed is an overridable hook that does nothing
 * here.
 */
using System;

namespace ZalvaTro.Download.Cache;

public class InitialLocalCopyInfo
{
    public InitialLocalCopyInfo(string sourcePath, string shortcutPath = null, string mimeType = null, string extension = null, DateTime? lastModifiedDate = null, string eTag = null)
    {
        // The source path is required: a null or empty value throws. Every other argument is
        // optional and may stay null.
        ArgumentException.ThrowIfNullOrEmpty(sourcePath, nameof(sourcePath));
        SourcePath = sourcePath;
        ShortcutPath = shortcutPath;
        MimeType = mimeType;
        Extension = extension;
        LastModifiedDate = lastModifiedDate;
        ETag = eTag;
    }
    
    public string SourcePath { get; }
    
    public string ShortcutPath { get; }
    
    public string MimeType { get; }
    
    public string Extension { get; }
    
    public DateTime? LastModifiedDate { get; }
    
    public string ETag { get; }
    
    /// <summary>
    /// Called with the document's final path and validators when the document is disposed, so a
    /// subclass can update its own record.
    /// </summary>
    public virtual void DocumentDisposed(string docPath, string shortcutPath, DateTime? lastModifiedDate, string eTag)
    {
        
    }
}
