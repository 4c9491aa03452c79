/*
 * Adapts a scheduled category to IScheduledCategory, linking it to its region, its enclosing
 * category if any, and its scheduled contents. Each link is a Lazy filled on first read and then
 * cached. Walking up the parent chain therefore builds one new wrapper per level, and only as far
 * as a plug-in asks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    internal class PluginScheduledCategory : PluginNetworkTreeItem, IScheduledCategory
    {
        private readonly ScheduledCategory _scheduledCategory;
        private readonly Lazy<PluginScheduledRegion> _parentRegion;
        private readonly Lazy<PluginScheduledCategory> _parentCategory;
        private readonly Lazy<IEnumerable<PluginScheduledContent>> _scheduledContents;

        public PluginScheduledCategory(ScheduledCategory scheduledCategory) : base(scheduledCategory)
        {
            if (scheduledCategory == null)
            {
                throw new ArgumentNullException("scheduledCategory");
            }

            _scheduledCategory = scheduledCategory;

            _parentRegion = new Lazy<PluginScheduledRegion>(() => new PluginScheduledRegion(_scheduledCategory.FindParentRegion()));
            _parentCategory = new Lazy<PluginScheduledCategory>(FindParentScheduledCategory);
            // Contents are captured once as a list; later additions to the model are not
            // reflected.
            _scheduledContents = new Lazy<IEnumerable<PluginScheduledContent>>(() => _scheduledCategory.ScheduledContents.Select(sc => new PluginScheduledContent(sc)).ToList());
        }

        /// <summary>
        /// Returns a wrapper only when the nearest container is itself a ScheduledCategory; any
        /// other container, or none, gives null, which ParentCategory then reports.
        /// </summary>
        private PluginScheduledCategory FindParentScheduledCategory()
        {
            var category = _scheduledCategory.FindNearestContainer() as ScheduledCategory;
            if (category != null)
            {
                return new PluginScheduledCategory(category);
            }
            return null;
        }

        public IScheduledRegion ParentRegion
        {
            get { return _parentRegion.Value; }
        }

        public IScheduledCategory ParentCategory
        {
            get { return _parentCategory.Value; }
        }

        public IEnumerable<IScheduledContent> ScheduledContents
        {
            get { return _scheduledContents.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _scheduledCategory.Variables; }
            // A new dictionary keyed by Event.Comparer replaces the model's variables; assigning
            // null stores null.
            set { _scheduledCategory.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _scheduledCategory.Name;
        }
    }
}
