using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.LiveData;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Signage.Contents
{
    /// <summary>
    /// Additional filtering and bookkeeping for a list of content feed items. 
    /// </summary>
    internal class ContentFeedData
    {
        private readonly IEnumerable<Event> _feedItems;
        private readonly LiveDataCursor _cursor;
        private readonly ShuffleProperties _shuffleProperties;
        private readonly IPlayerContext _context;
        private readonly IConditionEvaluator _conditionEvaluator;

        public ContentFeedData(LiveDataEventArgs retrieverArgs, ScheduledContent scheduledContent, LiveDataCursor cursor, ShuffleProperties shuffleProperties, IPlayerContext context, IConditionEvaluator conditionEvaluator)
        {
            if (retrieverArgs == null)
            {
                throw new ArgumentNullException(nameof(retrieverArgs));
            }
            _feedItems = retrieverArgs.Data;
            _cursor = cursor;
            _shuffleProperties = shuffleProperties;
            _context = context;
            _conditionEvaluator = conditionEvaluator;
            // Specific known columns within the first row
            // This restricts the mixer format to documents created by the built in blocks, which is fine.
            var columnNames = _feedItems.FirstOrDefault()?.FieldNames;
            // Mixer detection only inspects the first row's column names; an empty feed is never
            // treated as mixer data.
            LooksLikeMixerData = columnNames != null && (columnNames.Contains("id") && columnNames.Contains("docVersion") && columnNames.Contains("itemsList"));
            // IDs are assigned only when data changed, so repeated identical data costs nothing.
            if (!LooksLikeMixerData && retrieverArgs.DidChange)
            {
                // New data. Cache IDs for each set of columns but only if not mixer as they'll already have an ID.
                new ContentFeedCache(scheduledContent, _context).Set(_feedItems);
            }
        }

        public bool LooksLikeMixerData { get; }

        /// <summary>
        /// Apply additional filtering and bookkeeping for content feeds.
        /// </summary>
        /// <param name="isContentItemLooping">Whether the currently playing item's loop is in progress.</param>
        /// <returns>Usable items.</returns>
        public IList<Event> ProcessedItems(Event currentItem, IList<Event> currentItems, bool isContentItemLooping)
        {
            var items = FilteredItems();
            if (_cursor != null)
            {
                var itemsHashCode = HashHelper.GetHashCode(items);
                // Use already-calculated cursed items instead of consuming more data.
                // This is done if we're looping a given item from the shared cache.
                // Quick instance & content ID check not done first because LoopBehavior is NextItem by default. 
                items = (isContentItemLooping && itemsHashCode == _cursor.DataHashCode) ? currentItems : CursedItems(items, currentItem, itemsHashCode);
            }
            else if (_shuffleProperties != null && !isContentItemLooping)
            {
                ShuffleItems(items, currentItem);
            }
            return items;
        }

        private IList<Event> FilteredItems()
        {
            var okItems = new List<Event>();
            var now = _context.TimeSource.Now;
            foreach (var item in _feedItems)
            {
                var properties = ContentFeedItemProperties.FromJson(item.Value("Properties"));
                // Is the time in one of the (optional) recurring blocks?
                var itemRecurrences = ContentFeedUtil.GetRecurrences(item, properties, out _);
                // Rows without recurrences are always in schedule; rows with them are dropped
                // outside every recurrence.
                if (itemRecurrences != null && itemRecurrences.Any() &&
                    !Recurrence.ScheduleOccursOn(itemRecurrences, now))
                {
                    // Not it that time of day
                    continue;
                }
                var itemCondition = ContentFeedUtil.GetCondition(item, properties?.Condition);
                // Rows failing their condition are dropped, so the result may be empty.
                if (_conditionEvaluator.ConditionResult(itemCondition, _context))
                {
                    okItems.Add(item);
                }
            }
            return okItems;
        }

        private int? MaybeItemHashCode(Event item)
        {
            if (item == null)
            {
                return null;
            }
            // Null current item passes null so cursor and shuffle have no item to relate to.
            return item.GetHashCode();
        }

        private IList<Event> CursedItems(IEnumerable<Event> items, Event currentItem, int itemsHashCode)
        {
            LiveDataPlayer.CurseData(items, itemsHashCode, _cursor, _shuffleProperties, MaybeItemHashCode(currentItem));
            return _cursor.Fetch().EventList;
        }

        private void ShuffleItems(IList<Event> items, Event currentItem)
        {
            // Shuffles the list in place.
            LiveDataRetriever.Shuffle(items, _shuffleProperties, MaybeItemHashCode(currentItem));
        }
    }
}
