/*
 * Repairs a location and everything under it. Null entries in child locations, machines, channels
 * and playlists are removed and logged, and each real entry goes back to RepairExecutor, which
 * recurses into sub-locations. Resources and their joins are then cleaned with FindNullChildren.
 * All repairs go into the one shared session.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Services.DataRepair
{
    public class LocationRepairStrategy : RepairStrategy
    {
        private Location _location;

        public LocationRepairStrategy(Location location, RepairStrategySession session) : base(session)
        {
            _location = location;
        }

        public override void Execute()
        {
            bool nullChildrenFound;
            // Loops over a copy because the delete calls change the location's own list, which
            // would break iteration over the live list.
            foreach (var l in new List<Location>(_location.Locations))
            {
                if (l == null)
                {
                    // Each null entry adds its own repair item, so a list with two nulls gives two
                    // identical "Locations" items. The resources below get one item per list
                    // instead.
                    _location.DeleteLocation(l);
                    Session.AddRepair(new RemoveListGapsRepairItem(_location, "Locations"));
                }
                else
                {
                    RepairExecutor.ExecuteStrategy(l, Session);
                }
            }

            foreach (var m in new List<Machine>(_location.Machines))
            {
                if (m == null)
                {
                    _location.DeletePlayer(m);
                    Session.AddRepair(new RemoveListGapsRepairItem(_location, "Machines"));
                }
                else
                {
                    // Machines are dispatched too. If GetStrategyForLevel matches none of its
                    // types, nothing runs.
                    RepairExecutor.ExecuteStrategy(m, Session);
                }
            }

            foreach (var c in new List<Channel>(_location.Channels))
            {
                if (c == null)
                {
                    _location.DeleteChannel(c);
                    Session.AddRepair(new RemoveListGapsRepairItem(_location, "Channels"));
                }
                else
                {
                    RepairExecutor.ExecuteStrategy(c, Session);
                }
            }

            foreach (var p in new List<Playlist>(_location.Playlists))
            {
                if (p == null)
                {
                    _location.DeletePlaylist(p);
                    Session.AddRepair(new RemoveListGapsRepairItem(_location, "Playlists"));
                }
                else
                {
                    RepairExecutor.ExecuteStrategy(p, Session);
                }
            }

            var resources = FindNullChildren(_location.Resources, out nullChildrenFound);
            if (nullChildrenFound)
            {
                _location.Resources = resources;
                Session.AddRepair(new RemoveListGapsRepairItem(_location, "Resources"));
            }

            // Uses the filtered resources, so a null resource is not dereferenced.
            foreach (var resource in resources)
            {
                var joins = FindNullChildren(resource.Joins, out nullChildrenFound);
                if (nullChildrenFound)
                {
                    resource.Joins = joins;
                    Session.AddRepair(new RemoveListGapsRepairItem(resource, "Joins"));
                }
            }
        }
    }
}
