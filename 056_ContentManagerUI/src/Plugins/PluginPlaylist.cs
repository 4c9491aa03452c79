/*
 * Adapts a data-model playlist to IPlaylist, exposing its location and scheduled templates as
 * wrappers created on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    internal class PluginPlaylist : PluginNetworkTreeItem, IPlaylist
    {
        private readonly Playlist _playlist;
        private readonly Lazy<PluginLocation> _parentLocation;
        private readonly Lazy<IEnumerable<PluginScheduledTemplate>> _scheduledTemplates;

        public PluginPlaylist(Playlist playlist) : base(playlist)
        {
            _playlist = playlist;
            // A null Location makes the base constructor throw when ParentLocation is first read.
            _parentLocation = new Lazy<PluginLocation>(() => new PluginLocation(_playlist.Location));
            // The list is taken once, so templates added later are not seen by this wrapper.
            _scheduledTemplates = new Lazy<IEnumerable<PluginScheduledTemplate>>(() => _playlist.ScheduledFormatTemplates.Select(st => new PluginScheduledTemplate(st)).ToList());
        }

        public ILocation ParentLocation
        {
            get { return _parentLocation.Value; }
        }

        public IEnumerable<IScheduledTemplate> ScheduledTemplates
        {
            get { return _scheduledTemplates.Value; }
        }

        public override string ToString()
        {
            // Shows the playlist's Name rather than the model's ToString text, unlike the company
            // and location wrappers.
            return _playlist.Name;
        }
    }
}
