/*
 * Describes one file in the local content store: its path, the directory relative to the content
 * root, and the hash recorded for it. Matches decides whether this file is the one a request
 * describes by comparing hash, file name and relative directory, all case-insensitively. The hash
 * method and byte count are stored only so they can appear in ToString.
 */
using System;
using System.IO;
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks
{
    class LocalContentFile
    {
        private readonly string _path;
        private string _cachedFileName;
        private readonly string _hashValue;
        private readonly ContentManifestEntry.HashValueMethod _hashMethod;
        private readonly long _hashByteCount;

        public LocalContentFile(string path, string relativeDir, string hashValue,
            ContentManifestEntry.HashValueMethod hashMethod, long hashByteCount)
        {
            _path = path;
            RelativeDir = relativeDir;
            _hashValue = hashValue;
            _hashMethod = hashMethod;
            _hashByteCount = hashByteCount;
        }

        /// <summary>
        /// The name is computed on first access and cached. If Path.GetFileName throws, an empty
        /// string is cached instead, so the call is not repeated and the name will not match a real
        /// file name.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_cachedFileName == null)
                {
                    try
                    {
                        _cachedFileName = Path.GetFileName(_path);
                    }
                    catch
                    {
                        _cachedFileName = string.Empty;
                    }
                }
                return _cachedFileName;
            }
        }

        public string RelativeDir { get; }

        public bool Matches(string fileName, string relativeDir, string hashValue)
        {
            // The hash is compared first. Because the checks short-circuit, the name and directory
            // are compared only when the hashes agree.
            return HashValueEquals(hashValue) && FileNameEquals(fileName) && RelativeDirEquals(relativeDir);
        }

        public bool HashValueEquals(string hashValue)
        {
            return _hashValue.Equals(hashValue, StringComparison.OrdinalIgnoreCase);
        }

        public bool FileNameEquals(string fileName)
        {
            return string.Equals(FileName, fileName, StringComparison.OrdinalIgnoreCase);
        }

        public bool RelativeDirEquals(string relativeDir)
        {
            // Null and empty are treated as the same root directory. For example, a RelativeDir of
            // null matches a requested "", while "a" matches "A".
            return string.IsNullOrEmpty(RelativeDir) && string.IsNullOrEmpty(relativeDir) || string.Equals(RelativeDir, relativeDir, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return string.Format("{0}\\{1}, Hash={2}, HashMethod={3}, HashByteCount={4}", RelativeDir, FileName, _hashValue, _hashMethod, _hashByteCount);
        }
    }
}
