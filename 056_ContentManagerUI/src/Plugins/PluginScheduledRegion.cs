using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    /// <summary>
    /// Plugin-facing wrapper for a ScheduledFormatTemplateRegion, with its contents and parent template resolved
    /// lazily.
    /// </summary>
    internal class PluginScheduledRegion : PluginNetworkTreeItem, IScheduledRegion
    {
        private readonly ScheduledFormatTemplateRegion _scheduledRegion;
        private readonly Lazy<IEnumerable<PluginScheduledContent>> _scheduledContents;
        private readonly Lazy<PluginScheduledTemplate> _parentTemplate;

        public PluginScheduledRegion(ScheduledFormatTemplateRegion scheduledRegion) : base(scheduledRegion)
        {
            _scheduledRegion = scheduledRegion;
            _scheduledContents = new Lazy<IEnumerable<PluginScheduledContent>>(() => _scheduledRegion.ScheduledContents.Select(sc => new PluginScheduledContent(sc)).ToList());
            _parentTemplate = new Lazy<PluginScheduledTemplate>(() =>
            {
                var template = _scheduledRegion.FindParentTemplate();
                return template != null ? new PluginScheduledTemplate(template) : null;
            });
        }

        public IEnumerable<IScheduledContent> ScheduledContents
        {
            get { return _scheduledContents.Value; }
        }

        public IScheduledTemplate ParentTemplate
        {
            get { return _parentTemplate.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _scheduledRegion.Variables; }
            set { _scheduledRegion.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _scheduledRegion.Name;
        }
    }
}
