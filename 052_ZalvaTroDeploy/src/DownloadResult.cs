/*
 * Holds the outcome of a download: the local file path, plus an optional ETag, an optional
 * last-modified time and a flag saying the content was not modified.
 */
using System;

namespace ZalvaTro.Deploy;

public class DownloadResult
{
    /// <summary>
    /// Path-only form: no ETag or time is set, and WasNotModified is false.
    /// </summary>
    public DownloadResult(string localPath)
        : this(localPath, null, null, false)
    {
    }

    public DownloadResult(string localPath, string? etag, DateTime? lastModified, bool wasNotModified)
    {
        LocalPath = localPath;
        ETag = etag;
        LastModified = lastModified;
        WasNotModified = wasNotModified;
    }

    public string LocalPath { get; }
    public string? ETag { get; }
    public DateTime? LastModified { get; }
    public bool WasNotModified { get; }
}
