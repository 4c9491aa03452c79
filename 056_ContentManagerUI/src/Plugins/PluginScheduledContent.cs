/*
 * Adapts a scheduled content item to IScheduledContent for plug-ins, giving its content, its
 * owning region and its enclosing category. The content wrapper is made once in the constructor,
 * while region and category are Lazy values built on first read and cached.
 */
using IContent = ZalvaTro.Contracts.Contents.IContent;
using ContentManager.DataModel;
using ZalvaTro.ManagerContracts.Contents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.Plugins
{
    internal class PluginScheduledContent : PluginNetworkTreeItem, IScheduledContent
    {
        private readonly ScheduledContent _scheduledContent;
        private readonly Lazy<PluginScheduledRegion> _parentRegion;
        private readonly Lazy<PluginScheduledCategory> _parentCategory;

        public PluginScheduledContent(ScheduledContent scheduledContent) : base(scheduledContent)
        {
            if (scheduledContent == null)
            {
                throw new ArgumentNullException("scheduledContent");
            }

            _scheduledContent = scheduledContent;
            // Built eagerly, so Content is never null even when the model's content is, because
            // PluginContent doesn't check its argument.
            Content = new PluginContent(_scheduledContent.Content);
            _parentRegion = new Lazy<PluginScheduledRegion>(() => new PluginScheduledRegion(_scheduledContent.FindParentRegion()));
            // Follows the same rule as the category wrapper: only a ScheduledCategory container
            // gives a parent, and anything else gives null.
            _parentCategory = new Lazy<PluginScheduledCategory>(() =>
            {
                var category = _scheduledContent.FindNearestContainer() as ScheduledCategory;
                if (category != null)
                {
                    return new PluginScheduledCategory(category);
                }
                return null;
            });
        }

        public IContent Content { get; }

        public IScheduledRegion ParentRegion
        {
            get { return _parentRegion.Value; }
        }

        public IScheduledCategory ParentCategory
        {
            get { return _parentCategory.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _scheduledContent.Variables; }
            // Copied into a new dictionary with Event.Comparer; null stays null.
            set { _scheduledContent.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _scheduledContent.Name;
        }
    }
}
