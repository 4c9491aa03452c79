/*
 * Presents a data-model company to plug-ins as an ICompany, with its child locations wrapped on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    internal class PluginCompany : PluginNetworkTreeItem, ICompany
    {
        private readonly Company _company;
        private readonly Lazy<IEnumerable<PluginLocation>> _childLocations;

        public PluginCompany(Company company) : base(company)
        {
            _company = company;
            // Wrapped once into a list on first read, so later reads return the same wrappers and
            // don't see locations added afterwards.
            _childLocations = new Lazy<IEnumerable<PluginLocation>>(() => _company.Locations.Select(location => new PluginLocation(location)).ToList());
        }

        public IEnumerable<ILocation> ChildLocations
        {
            get { return _childLocations.Value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Variables
        {
            get { return _company.Variables; }
            // Copies into a new dictionary keyed by Event.Comparer. Null stays null, and keys the
            // comparer counts as equal make ToDictionary throw.
            set { _company.Variables = value?.ToDictionary(kv => kv.Key, kv => kv.Value, Event.Comparer); }
        }

        public override string ToString()
        {
            return _company.ToString();
        }
    }
}
