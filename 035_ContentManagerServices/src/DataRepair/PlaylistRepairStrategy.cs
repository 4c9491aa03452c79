/*
 * Removes null subscriptions and null scheduled items from a playlist, logging one repair per null
 * entry. Each remaining scheduled item is then repaired by its own strategy.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Services.DataRepair
{
    public class PlaylistRepairStrategy : RepairStrategy
    {
        private Playlist _playlist;

        public PlaylistRepairStrategy(Playlist playlist, RepairStrategySession session) : base(session)
        {
            _playlist = playlist;
        }

        public override void Execute()
        {
            // Copies the list first because DeleteSubscription changes it. Real subscriptions get
            // no further repair.
            foreach (var subscription in new List<Subscription>(_playlist.Subscriptions))
            {
                if (subscription == null)
                {
                    _playlist.DeleteSubscription(subscription);
                    Session.AddRepair(new RemoveListGapsRepairItem(_playlist, "Subscriptions"));
                }
            }

            foreach (var schedItem in new List<ScheduledContent>(_playlist.ScheduledItems))
            {
                if (schedItem == null)
                {
                    _playlist.DeleteScheduledItem(schedItem);
                    Session.AddRepair(new RemoveListGapsRepairItem(_playlist, "Scheduled Items"));
                }
                else
                {
                    // ScheduledContentRepairStrategy then checks the item's own children and the
                    // content they refer to.
                    RepairExecutor.ExecuteStrategy(schedItem, Session);
                }
            }
        }
    }
}
