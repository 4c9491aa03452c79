/*
 * Gives each conventional content feed row a Guid that stays the same across refreshes. It keeps a
 * dictionary from a row's hash code to an ID in the player context's shared Objects store, under a
 * key built from the scheduled content's ID. The constructor adopts the dictionary already stored
 * there or stores a new one, so every instance for the same scheduled content and context shares
 * one map. Set pre-assigns IDs when data changes, and Get mints an ID on a miss. Rows with equal
 * hash codes share an ID.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
namespace Signage.Contents
{
    /// <summary>
    /// Assigns stable unique IDs to rows in content feed content.
    /// </summary>
    /// <remarks>
    /// This is only used for conventional feeds. Mixer feeds provide unique IDs in their rows already.
    /// </remarks>
    internal class ContentFeedCache
    {
        private readonly ScheduledContent _scheduledContent;
        private readonly IPlayerContext _context;
        private readonly IDictionary<int, Guid> _cache;

        public ContentFeedCache(ScheduledContent sc, IPlayerContext context)
        {
            _scheduledContent = sc ?? throw new ArgumentNullException(nameof(sc));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            // The type check also catches a value of another type stored under the key; that case
            // falls through and overwrites it with a new dictionary.
            if (_context.Objects.TryGetValue(CacheKey, out var dictionaryObject) &&
                dictionaryObject is IDictionary<int, Guid> dictionary)
            {
                IsNew = false;
            }
            else
            {
                IsNew = true;
                dictionary = new Dictionary<int, Guid>();
                _context.Objects[CacheKey] = dictionary;
            }
            _cache = dictionary;
        }

        public bool IsNew { get; }

        /// <summary>
        /// Context object key.
        /// </summary>
        private string CacheKey => _scheduledContent.UniqueId + "-EventRowCache";

        private int HashCode(Event feedItem)
        {
            return feedItem.GetHashCodeWithRow();
        }

        public Guid Get(Event feedItem)
        {
            var key = HashCode(feedItem);
            if (!_cache.TryGetValue(key, out var id))
            {
                Logging.Logger.Warn($"Content feed row did not have cached ID. Cursors will not work if this is an app. Data: {feedItem}");
                id = _cache[key] = Guid.NewGuid();
            }
            return id;
        }

        public void Set(IEnumerable<Event> data)
        {
            foreach (var d in data)
            {
                var key = HashCode(d);
                if (!_cache.ContainsKey(key))
                {
                    _cache[key] = Guid.NewGuid();
                }
            }
        }
    }
}
