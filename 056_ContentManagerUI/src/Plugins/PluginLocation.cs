/*
 * Adapts a data-model location to ILocation for plug-ins, linking it to its company, its parent
 * and child locations, and its channels as players. Every link is a Lazy built on first read and
 * then cached, so wrappers are created only as a plug-in walks the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    internal class PluginLocation : PluginNetworkTreeItem, ILocation
    {
        private readonly Location _location;
        private readonly Lazy<IEnumerable<PluginLocation>> _childLocations;
        private readonly Lazy<PluginCompany> _parentCompany;
        private readonly Lazy<PluginLocation> _parentLocation;
        private readonly Lazy<IEnumerable<PluginScheduledPlayer>> _players;

        public PluginLocation(Location location) : base(location)
        {
            _location = location;
            // Each wrapper made here is a new object, so going to a child and back to its parent
            // yields a different instance than this one; compare by UniqueId, not by reference.
            _childLocations = new Lazy<IEnumerable<PluginLocation>>(() => _location.Locations.Select(loc => new PluginLocation(loc)).ToList());
            // If FindCompany gives null, the base constructor throws ArgumentNullException on
            // first read, and Lazy caches that exception for later reads.
            _parentCompany = new Lazy<PluginCompany>(() => new PluginCompany(_location.FindCompany()));
            // For a location with no parent location, the value is null.
            _parentLocation = new Lazy<PluginLocation>(() => _location.ParentLocation == null ? null : new PluginLocation(_location.ParentLocation));
            _players = new Lazy<IEnumerable<PluginScheduledPlayer>>(() => _location.Channels.Select(channel => new PluginScheduledPlayer(channel)).ToList());
        }

        public IEnumerable<ILocation> ChildLocations
        {
            get { return _childLocations.Value; }
        }

        public ICompany ParentCompany
        {
            get { return _parentCompany.Value; }
        }

        public ILocation ParentLocation
        {
            get { return _parentLocation.Value; }
        }

        public IEnumerable<IScheduledPlayer> Players
        {
            get { return _players.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _location.Variables; }
            // Copies into a new dictionary keyed by Event.Comparer; assigning null stores null.
            set { _location.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _location.ToString();
        }
    }
}
