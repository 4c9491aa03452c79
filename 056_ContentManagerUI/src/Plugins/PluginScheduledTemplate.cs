using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    /// <summary>
    /// Plugin-facing wrapper for a ScheduledFormatTemplate: its regions, and the player, playlist and location it
    /// hangs under (null where it hangs under none), resolved lazily.
    /// </summary>
    internal class PluginScheduledTemplate : PluginNetworkTreeItem, IScheduledTemplate
    {
        private readonly ScheduledFormatTemplate _scheduledTemplate;
        private readonly Lazy<IEnumerable<PluginScheduledRegion>> _scheduledRegions;
        private readonly Lazy<PluginScheduledPlayer> _parentPlayer;
        private readonly Lazy<PluginPlaylist> _parentPlaylist;
        private readonly Lazy<PluginLocation> _parentLocation;

        public PluginScheduledTemplate(ScheduledFormatTemplate scheduledTemplate) : base(scheduledTemplate)
        {
            _scheduledTemplate = scheduledTemplate;
            _scheduledRegions = new Lazy<IEnumerable<PluginScheduledRegion>>(() => _scheduledTemplate.ScheduledContents.OfType<ScheduledFormatTemplateRegion>().Select(r => new PluginScheduledRegion(r)).ToList());
            _parentPlayer = new Lazy<PluginScheduledPlayer>(() =>
            {
                var channel = _scheduledTemplate.FindParentChannel();
                return channel != null ? new PluginScheduledPlayer(channel) : null;
            });
            _parentPlaylist = new Lazy<PluginPlaylist>(() =>
            {
                var playlist = _scheduledTemplate.FindParentPlaylist();
                return playlist != null ? new PluginPlaylist(playlist) : null;
            });
            _parentLocation = new Lazy<PluginLocation>(() =>
            {
                var location = _scheduledTemplate.FindFirstAncestor<Location>();
                return location != null ? new PluginLocation(location) : null;
            });
        }

        public IEnumerable<IScheduledRegion> ScheduledRegions
        {
            get { return _scheduledRegions.Value; }
        }

        public IScheduledPlayer ParentPlayer
        {
            get { return _parentPlayer.Value; }
        }

        public IPlaylist ParentPlaylist
        {
            get { return _parentPlaylist.Value; }
        }

        public ILocation ParentLocation
        {
            get { return _parentLocation.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _scheduledTemplate.Variables; }
            set { _scheduledTemplate.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _scheduledTemplate.Name;
        }
    }
}
