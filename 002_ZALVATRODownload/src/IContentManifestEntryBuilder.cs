/*
 * Declares stream hashing and the construction of content manifest entries. One hashing overload
 * also reports the method used and the number of bytes hashed.
 */
using System;
using System.IO;
using ContentManager.DataModel;

namespace ZalvaTro.Download
{
    public interface IContentManifestEntryBuilder
    {
        string ComputeHashValue(Stream stream, string path);

        string ComputeHashValue(Stream stream, string path, out ContentManifestEntry.HashValueMethod method, out long byteCount);

        ContentManifestEntry NewEntry(string path, string relativeDir, DynamicUrl originalLocation, string etag, DateTime? lastModifiedDate);
    }
}
