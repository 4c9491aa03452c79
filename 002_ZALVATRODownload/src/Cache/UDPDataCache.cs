/*
 * A process-wide, thread-safe map from document name to a stream and its update time. Every access
 * goes through static methods that lock the dictionary. Failures are logged and reported as false
 * or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalvaTro.Download.Cache
{
    /// <summary>
    /// An immutable pair of the stored stream and the time the caller gave for it.
    /// </summary>
    internal class CachedUDPDocument {
        public CachedUDPDocument(Stream data, DateTime updateTime) {
            this.Data = data;
            this.UpdateTime = updateTime;
        }

        public Stream Data { get; }
        public DateTime UpdateTime { get; }
    }

    internal static class UDPDataCache
    {
        /// <summary>
        /// Keys use the default case-sensitive string comparison, and the dictionary itself is the
        /// lock object.
        /// </summary>
        private static readonly Dictionary<string, CachedUDPDocument> _documents = new();

        public static int DocumentCount
        {
            get
            {
                lock (_documents)
                {
                    return _documents.Count;
                }
            }
        }

        /// <summary>
        /// A null name or a null stream stores nothing and returns false. The stream is kept by
        /// reference and is not copied.
        /// </summary>
        public static bool AddOrReplaceDocument(string docName, Stream data, DateTime updateTime)
        {
            bool result = false;
            if (docName != null && data != null)
            {
                try
                {
                    lock (_documents)
                    {
                        // Removing first makes Add act as a replace, so a name that already exists
                        // does not throw.
                        _documents.Remove(docName);
                        var doc = new CachedUDPDocument(data, updateTime);
                        _documents.Add(docName, doc);
                    }
                    result = true;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error adding document to UDPDataCache", ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false both for a null name and for a name that is not present.
        /// </summary>
        public static bool RemoveDocument(string docName)
        {
            bool result = false;
            if (docName != null)
            {
                try
                {
                    lock (_documents)
                    {
                        result = _documents.Remove(docName);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error removing document from UDPDataCache", ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for a null name, an unknown name or a failed lookup; callers must check.
        /// </summary>
        public static CachedUDPDocument GetDocument(string docName)
        {
            CachedUDPDocument result = null;
            if (docName != null)
            {
                try
                {
                    lock (_documents)
                    {
                        _documents.TryGetValue(docName, out result);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error getting document from UDPDataCache", ex);
                }
            }
            return result;
        }
    }
}
