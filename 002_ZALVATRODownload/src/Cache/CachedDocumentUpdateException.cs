/*
 * Exception for cached document updates, with only empty and message constructors.
 */
using System;

namespace ZalvaTro.Download.Cache
{
    public class CachedDocumentUpdateException : Exception
    {
        public CachedDocumentUpdateException()
        {
        }

        public CachedDocumentUpdateException(string message)
            : base(message)
        {
        }
    }
}
