/*
 * Holds the location and hash details of a file already on the player, and compares them
 * case-insensitively against a wanted file name, relative folder and hash; ToString renders them
 * for logs.
 */
using System;
using System.IO;
using ContentManager.DataModel;

namespace ContentPlayerService
{
    /// <summary>
    /// Simple data structure describing a file already on a player, for use during downloads.
    /// </summary>
    internal class LocalContentFile
    {
        private readonly string _path;
        private readonly string _relativeDir;
        private readonly string _hashValue;
        private readonly ContentManifestEntry.HashValueMethod _hashMethod;
        private readonly long _hashByteCount;

        /// <summary>
        /// Filled by FileName on first read and reused afterwards.
        /// </summary>
        private string _fileName;

        public LocalContentFile(string path, string relativeDir, string hashValue, ContentManifestEntry.HashValueMethod hashMethod, long hashByteCount)
        {
            _path = path;
            _relativeDir = relativeDir;
            _hashValue = hashValue;
            _hashMethod = hashMethod;
            _hashByteCount = hashByteCount;
        }

        /// <summary>
        /// Derived from _path on first access; a path that makes GetFileName throw yields an empty
        /// string, which is cached like any other result.
        /// </summary>
        public string FileName
        {
            get
            {
                if (null == _fileName)
                {
                    try
                    {
                        _fileName = Path.GetFileName(_path);
                    }
                    catch
                    {
                        _fileName = String.Empty;
                    }
                }
                return _fileName;
            }
        }

        public string RelativeDir
        {
            get { return _relativeDir; }
        }

        public bool Matches(string fileName, string relativeDir, string hashValue)
        {
            // The hash is compared first and evaluation stops at the first mismatch; all three
            // must match.
            return HashValueEquals(hashValue) && FileNameEquals(fileName) && RelativeDirEquals(relativeDir);
        }

        public bool HashValueEquals(string hashValue)
        {
            return _hashValue.Equals(hashValue, StringComparison.OrdinalIgnoreCase);
        }

        public bool FileNameEquals(string fileName)
        {
            return String.Equals(FileName, fileName, StringComparison.OrdinalIgnoreCase);
        }

        public bool RelativeDirEquals(string relativeDir)
        {
            // Null and empty relative folders count as equal: null against "" matches, but ""
            // against "sub" does not.
            return (String.IsNullOrEmpty(_relativeDir) && String.IsNullOrEmpty(relativeDir)) || String.Equals(_relativeDir, relativeDir, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            // Example: relative dir "a" and file "b.mp4" render as "a\b.mp4, Hash=...,
            // HashMethod=..., HashByteCount=...".
            return String.Format("{0}\\{1}, Hash={2}, HashMethod={3}, HashByteCount={4}", _relativeDir, FileName, _hashValue, _hashMethod, _hashByteCount);
        }
    }
}
