/*
 * Presents a channel to plug-ins as an IScheduledPlayer, with its location and the scheduled
 * templates of the channel's playlist, both built on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    internal class PluginScheduledPlayer : PluginNetworkTreeItem, IScheduledPlayer
    {
        private readonly Channel _channel;
        private readonly Lazy<PluginLocation> _parentLocation;
        private readonly Lazy<IEnumerable<PluginScheduledTemplate>> _scheduledTemplates;

        public PluginScheduledPlayer(Channel channel) : base(channel)
        {
            _channel = channel;
            _parentLocation = new Lazy<PluginLocation>(() => new PluginLocation(_channel.Location));
            // Templates come from the channel's Playlist as read at first access; a later change
            // of playlist is not reflected in this wrapper.
            _scheduledTemplates = new Lazy<IEnumerable<PluginScheduledTemplate>>(() => _channel.Playlist.ScheduledFormatTemplates.Select(st=> new PluginScheduledTemplate(st)).ToList());
        }

        public ILocation ParentLocation
        {
            get { return _parentLocation.Value; }
        }

        public IEnumerable<IScheduledTemplate> ScheduledTemplates
        {
            get { return _scheduledTemplates.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _channel.Variables; }
            // Variables are copied into a dictionary keyed by Event.Comparer, or set to null.
            set { _channel.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _channel.Name;
        }
    }
}
