/*
 * Removes null entries from a channel's resource list and from each resource's join list,
 * recording one repair per cleaned list. It then runs the repair for the channel's playlist.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.DataRepair
{
    public class ChannelRepairStrategy : RepairStrategy
    {
        private readonly Channel _channel;

        public ChannelRepairStrategy(Channel channel, RepairStrategySession session) : base(session)
        {
            _channel = channel;
        }

        public override void Execute()
        {
            bool nullChildrenFound;

            // The filtered list is written back only when a null was found, so a channel without
            // gaps is left untouched.
            var resources = FindNullChildren(_channel.Resources, out nullChildrenFound);
            if (nullChildrenFound)
            {
                _channel.Resources = resources;
                Session.AddRepair(new RemoveListGapsRepairItem(_channel, "Resources"));
            }

            // Loops over the filtered list rather than the channel's own, so a null resource is
            // never dereferenced here.
            foreach (var resource in resources)
            {
                var joins = FindNullChildren(resource.Joins, out nullChildrenFound);
                if (nullChildrenFound)
                {
                    resource.Joins = joins;
                    Session.AddRepair(new RemoveListGapsRepairItem(resource, "Joins"));
                }
            }

            // A null playlist matches no strategy, so it is skipped.
            RepairExecutor.ExecuteStrategy(_channel.Playlist, Session);
        }
    }
}
