/*
 * Keeps an evicted document's key, temporary local copy and last check time. A later document with
 * the same key can take them back through Reactivate, or DiscardLocalCopy can dispose the copy.
 */
using System;
using ContentManager.Util;
using ZalvaTro.Download.Cache;

namespace ZALVATRO.PlayerCache
{
    internal class InactiveCachedDocument
    {
        public InactiveCachedDocument(CachedDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            _key = new CachedDocumentKey(doc);
            _tempCopy = doc.GiveTemporaryLocalCopy();
            _lastCheckTime = doc.LastCheckTime;
            if (Logging.Logger.IsDebugEnabled)
                Logging.Logger.Debug("Inactivated cached document at " + doc.DynamicUrl + "\ttemp path = " + _tempCopy?.SourcePath);
        }

        public bool Matches(CachedDocument doc)
        {
            return _key.Matches(doc);
        }

        public void Reactivate(CachedDocument doc)
        {
            // The field is cleared before handing over, so the copy has one owner and a later
            // DiscardLocalCopy does nothing.
            TemporaryLocalCopy tempCopy = _tempCopy;
            _tempCopy = null;
            doc.TakeTemporaryLocalCopy(tempCopy, _lastCheckTime);
        }

        public void DiscardLocalCopy()
        {
            TemporaryLocalCopy copy = _tempCopy;
            _tempCopy = null;
            // Null when no copy was ever given, or after Reactivate or an earlier discard, so
            // repeated calls are harmless.
            if (copy == null)
                return;
            copy.Dispose();
        }
        
        private readonly CachedDocumentKey _key;
        private TemporaryLocalCopy _tempCopy;
        private readonly DateTime _lastCheckTime;
    }
}
