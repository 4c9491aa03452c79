using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.IO;
using System.Security.Cryptography;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Builds manifest entries whose hash is full, or sparse for large files when the options allow
    /// it.
    /// </summary>
    public class ContentManifestEntryBuilder : IContentManifestEntryBuilder
    {
        private readonly ContentManifestOptions _options;

        public ContentManifestEntryBuilder(ContentManifestOptions options)
        {
            _options = options ?? throw new ArgumentNullException("options");
        }

        public ContentManifestEntry NewEntry(string path, string relativeDir,
            DynamicUrl originalLocation, string etag, DateTime? lastModifiedDate)
        {
            var entry = new ContentManifestEntry
            {
                Path = path,
                OriginalLocation = originalLocation,
                ETag = etag,
                LastModifiedDate = lastModifiedDate,
            };
            entry.AddNewRelativeDir(relativeDir);
            // FileShare.ReadWrite lets the file be hashed while another writer still has it open.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                ContentManifestEntry.HashValueMethod method;
                long byteCount;
                // The method and byte count are kept on the entry so the same hash can be rebuilt
                // later by the static overload.
                entry.HashValue = ComputeHashValue(fs, path, out method, out byteCount);
                entry.HashMethod = method;
                entry.HashByteCount = byteCount;
                return entry;
            }
        }
        /// <summary>
        /// Compute the hash to be saved in the manifest entry.
        /// </summary>
        /// <param name="stream">Must be open and positioned at the beginning of the data.</param>
        /// <param name="path">Path to the file, used to determine file type.</param>
        public string ComputeHashValue(Stream stream, string path)
        {
            ContentManifestEntry.HashValueMethod method;
            long byteCount;
            return ComputeHashValue(stream, path, out method, out byteCount);
        }

        /// <summary>
        /// Compute the hash to be saved in the manifest entry.
        /// </summary>
        /// <param name="stream">Must be open and positioned at the beginning of the data.</param>
        /// <param name="path">Path to the file, used to determine file type.</param>
        public string ComputeHashValue(Stream stream, string path,
            out ContentManifestEntry.HashValueMethod method, out long byteCount)
        {
            byte[] hashValue;

            if (ShouldComputeSparseHash(stream, path))
            {
                method = ContentManifestEntry.HashValueMethod.Sparse;
                // Sparse hashes record MaxBytesToHash, not the file length, so later checks sample
                // the same amount.
                byteCount = _options.MaxBytesToHash;
                hashValue = SparseHashValue(stream, byteCount);
            }
            else
            {
                method = ContentManifestEntry.HashValueMethod.EntireFile;
                byteCount = stream.Length;
                hashValue = FullHashValue(stream);
            }
            return FormatHashValue(hashValue);
        }

        /// <summary>
        /// Sparse only when enabled, the file is larger than MaxBytesToHash, and its extension is
        /// not marked for full hashing.
        /// </summary>
        private bool ShouldComputeSparseHash(Stream stream, string path)
        {
            return
                _options.ComputeSparseHashValues && 
                stream.Length > _options.MaxBytesToHash &&
                !_options.HasFullHashExtension(path);
        }

        /// <summary>
        /// Compute the hash stored in the given manifest entry for the given file.
        /// </summary>
        /// <param name="stream">Must be open and positioned at the beginning of the data.</param>
        public static string ComputeHashValue(Stream stream, ContentManifestEntry entry)
        {
            byte[] hashValue;
            switch (entry.HashMethod)
            {
                case ContentManifestEntry.HashValueMethod.EntireFile:
                    hashValue = FullHashValue(stream);
                    break;
                case ContentManifestEntry.HashValueMethod.Sparse:
                    hashValue = SparseHashValue(stream, entry.HashByteCount);
                    break;
                default:
                    throw new InvalidOperationException($"Unknown HashValueMethod: {entry.HashMethod.ToString()}");
            }

            return FormatHashValue(hashValue);
        }

        private static byte[] FullHashValue(Stream stream)
        {
            return CryptNew.HashValue(stream);
        }

        private static byte[] SparseHashValue(Stream stream, long byteCount)
        {
            return CryptNew.SparseHashValue(stream, byteCount, null);
        }

        /// <summary>
        /// The values saved in Manifest.xml should be formatted consistently as follows.
        /// </summary>
        private static string FormatHashValue(byte[] hashValue)
        {
            return CryptNew.HashToString(hashValue);
        }
    }
}
